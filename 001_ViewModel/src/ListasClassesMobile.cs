/*
 * Holds the typed in-memory forms of rows from the local settings file, plus a shared list of
 * them. ListConfigRegionais carries one ConfigGerais row after
 * ConfigRegionais.BuscaConfigRegionais has turned the logo bytes into a BitmapImage, VersaoWeb
 * into a bool and tipo_bobina into an int. ClassListLogErrosOP carries one LogErrosOP row. The
 * static appr.ListConfigSQLite is the process-wide collection the settings objects are appended
 * to.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ViewModel
{
    public class ListConfigRegionais
    {
        public int id { get; set; }
        public string NomeConexao { get; set; }
        public string DatabaseName { get; set; }
        public string IpServer { get; set; }
        public string Porta { get; set; }
        public string User_Id { get; set; }
        public string senha { get; set; }
        public string MonitorIp { get; set; }
        public string MonitorPorta { get; set; }
        public string caminho_certificado { get; set; }
        public string senha_certificado { get; set; }
        public string info_certificado { get; set; }
        public string mostrar_produto_inativo { get; set; }
        public string habilit_pdv { get; set; }
        public string NomeCliente { get; set; }
        public string CNPJ { get; set; }
        public string preferencial { get; set; }
        public BitmapImage imgLogo { get; set; }
        public string impressora_pdv { get; set; }
        public bool VersaoWeb { get; set; }
        public string chaveSecreta { get; set; }
        public int tipo_bobina { get; set; }

        /// <summary>
        /// Arguments are copied in order with no checks. BuscaConfigRegionais passes them
        /// positionally, so reordering the parameters changes which column lands in which property.
        /// </summary>
        public ListConfigRegionais(int id, string NomeConexao, string DatabaseName, string IpServer, string Porta, string User_Id,
            string senha, string MonitorIp, string MonitorPorta, string caminho_certificado, string senha_certificado, string info_certificado,
            string mostrar_produto_inativo, string habilit_pdv, string NomeCliente, string CNPJ, string preferencial, BitmapImage imgLogo, string impressora_pdv, bool VersaoWeb,
            string chaveSecreta, int tipo_bobina)
        {
            this.id = id; this.NomeConexao = NomeConexao; this.DatabaseName = DatabaseName; this.IpServer = IpServer;
            this.Porta = Porta; this.User_Id = User_Id; this.senha = senha; this.MonitorIp = MonitorIp;
            this.MonitorPorta = MonitorPorta; this.caminho_certificado = caminho_certificado; this.senha_certificado = senha_certificado; this.info_certificado = info_certificado;
            this.mostrar_produto_inativo = mostrar_produto_inativo; this.habilit_pdv = habilit_pdv;
            this.NomeCliente = NomeCliente; this.CNPJ = CNPJ; this.preferencial = preferencial; this.imgLogo = imgLogo; this.impressora_pdv = impressora_pdv;
            this.VersaoWeb = VersaoWeb; this.chaveSecreta = chaveSecreta; this.tipo_bobina = tipo_bobina;
        }
    }

    public class ClassListLogErrosOP
    {
        public int id { get; set; }
        public int num_op { get; set; }
        public string erro { get; set; }
        public DateTime data { get; set; }
        public bool transmitido { get; set; }

        /// <summary>
        /// Filled from one LogErrosOP row. BuscaLogErrosOPNaoTransmitidos uses num_op, erro and
        /// data to build the email and the server insert, and id to mark the local row.
        /// </summary>
        public ClassListLogErrosOP(int id, int num_op, string erro, DateTime data, bool transmitido)
        {
            this.id = id;
            this.num_op = num_op;
            this.erro = erro;
            this.data = data;
            this.transmitido = transmitido;
        }
    }

    public static class appr
    {
        /// <summary>
        /// Created once with the type and shared by every caller in the process.
        /// BuscaConfigRegionais only appends to it, so entries accumulate across calls.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<ListConfigRegionais> ListConfigSQLite = new System.Collections.ObjectModel.ObservableCollection<ListConfigRegionais>();
    }
}
