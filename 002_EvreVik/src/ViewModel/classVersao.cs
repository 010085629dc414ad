/*
 * Carries twelve values as plain read-write properties and has no behaviour of its own. The
 * constructor assigns each argument to the property of the same name, with no checks or defaults.
 */
using System;
using System.Management;
using System.Windows;

namespace EvreVik.ViewModel
{
    public class classVersao
    {
        public int id { set; get; }
        public string versao_app { set; get; }
        public int qtd_maq { set; get; }
        public int versao_banco { set; get; }
        public DateTime data_ultima_modificacao { set; get; }
        public string tipo_versao { set; get; }
        public int verif_ssl_net { set; get; }
        public int dias_backup { set; get; }
        public DateTime ultimo_backup { set; get; }
        public bool faz_backup { set; get; }
        public string comprado { set; get; }
        public string versao_ibpt { set; get; }
        /// <summary>
        /// Arguments are positional. Neighbouring parameters of the same type, such as qtd_maq and
        /// versao_banco, can be swapped without a compile error, so callers must follow the
        /// declared order.
        /// </summary>
        public classVersao(int id,
            string versao_app,
            int qtd_maq,
            int versao_banco,
            DateTime data_ultima_modificacao,
            string tipo_versao,
            int verif_ssl_net,
            int dias_backup,
            DateTime ultimo_backup,
            bool faz_backup,
            string comprado,
            string versao_ibpt)
        {
            this.id = id;
            this.versao_app = versao_app;
            this.qtd_maq = qtd_maq;
            this.versao_banco = versao_banco;
            this.data_ultima_modificacao = data_ultima_modificacao;
            this.tipo_versao = tipo_versao;
            this.verif_ssl_net = verif_ssl_net;
            this.dias_backup = dias_backup;
            this.ultimo_backup = ultimo_backup;
            this.faz_backup = faz_backup;
            this.comprado = comprado;
            this.versao_ibpt = versao_ibpt;
        }
    }
}
