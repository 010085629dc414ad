/*
 * Holds one counter-reading row for an outsourcing client. It carries the product and serial data,
 * a colorida flag, start and end counters for a mes and ano, local and setor, the group's values,
 * and usage and payment figures. Only TotalFolhasUsadas is derived; every other value is stored
 * exactly as passed to the constructor.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassOutsourcingImp
    {
        public int id { get; set; }
        public int id_outsourcing_cli { get; set; }
        public int id_prod { get; set; }
        public string codigo_prod { get; set; }
        public string descricao { get; set; }
        public string num_serie { get; set; }
        public bool colorida { get; set; }
        public int contage_ini { get; set; }
        public int contagem_final { get; set; }
        public int mes { get; set; }
        public int ano { get; set; }
        public string local { get; set; }
        public string setor { get; set; }
        public DateTime data_baixa { get; set; }
        public int id_grupo { get; set; }
        public string desc_grupo { get; set; }
        public decimal qtd_franq { get; set; }
        public decimal vlr_franquia { get; set; }
        public decimal vlr_ex_imp { get; set; }
        /// <summary>
        /// utilizado, excedido, total_ex and total_pagar are passed in, not derived from
        /// TotalFolhasUsadas, so this class does not keep them consistent with the counters.
        /// </summary>
        public int utilizado { get; set; }
        public int excedido { get; set; }
        public decimal total_ex { get; set; }
        public decimal total_pagar { get; set; }
        /// <summary>
        /// Recomputed on every read as contagem_final minus contage_ini, with no clamping. Counters
        /// of 1200 and 1450 give 250, and an end count below the start count gives a negative
        /// result.
        /// </summary>
        public int TotalFolhasUsadas { get { return contagem_final - contage_ini; } }

        /// <summary>
        /// Takes 23 positional arguments; TotalFolhasUsadas is not among them.
        /// </summary>
        public ClassOutsourcingImp(int id, int id_outsourcing_cli, int id_prod, string codigo_prod, string descricao, string num_serie, bool colorida, int contage_ini, int contagem_final, int mes, int ano, string local, string setor, DateTime data_baixa, int id_grupo, string desc_grupo, decimal qtd_franq, decimal vlr_franquia, decimal vlr_ex_imp, int utilizado, int excedido,decimal total_ex,decimal total_pagar)
        {
            this.id = id;
            this.id_outsourcing_cli = id_outsourcing_cli;
            this.id_prod = id_prod;
            this.codigo_prod = codigo_prod;
            this.descricao = descricao;
            this.num_serie = num_serie;
            this.colorida = colorida;
            this.contage_ini = contage_ini;
            this.contagem_final = contagem_final;
            this.mes = mes;
            this.ano = ano;
            this.local = local;
            this.setor = setor;
            this.data_baixa = data_baixa;
            this.id_grupo = id_grupo;
            this.desc_grupo = desc_grupo;
            this.qtd_franq = qtd_franq;
            this.vlr_franquia = vlr_franquia;
            this.vlr_ex_imp = vlr_ex_imp;
            this.utilizado = utilizado;
            this.excedido = excedido;
            this.total_ex = total_ex;
            this.total_pagar = total_pagar;
        }
    }
}
