/*
 * Carries one product lot row: the NFe it belongs to (id and number), the partner (id, CNPJ/CPF,
 * name), the lot number, the lot quantity and used quantity, fabrication and expiry dates,
 * cod_anvisa, vlr_pcm, a finished flag, a day count, a status text, a notify flag and ax_padrao.
 * The constructor takes all twenty-one values in property order and assigns each one without
 * checks.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassProdutoRasto
    {
        public int id { get; set; }
        public int id_nfe { get; set; }
        public int num_nfe { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public int id_clifor { get; set; }
        public string cnpj_cpf { get; set; }
        public string razaosocial { get; set; }
        public string num_lote { get; set; }
        public decimal qtd_lote { get; set; }
        /// <summary>
        /// qtd_usada is kept separate from qtd_lote. Nothing here computes a remaining balance or
        /// checks that the used quantity stays within the lot quantity.
        /// </summary>
        public decimal qtd_usada { get; set; }
        public DateTime data_fabricacao { get; set; }
        public DateTime data_vencimento { get; set; }
        public string cod_anvisa { get; set; }
        public decimal vlr_pcm { get; set; }
        public bool finalizado { get; set; }
        /// <summary>
        /// dias_vencimento is an int passed in as it is, not recalculated from data_vencimento. If
        /// the date property is changed later, the two can disagree.
        /// </summary>
        public int dias_vencimento { get; set; }
        public string status { get; set; }
        public bool notificar { get; set; }
        public int ax_padrao { get; set; }

        /// <summary>
        /// Several neighbouring parameters share a type (ints, strings, decimals, two DateTimes),
        /// so swapped arguments still compile and fill the wrong properties.
        /// </summary>
        public ClassProdutoRasto(int id, int id_nfe, int num_nfe, int id_prod, string codigo, string descricao,
            int id_clifor, string cnpj_cpf, string razaosocial, string num_lote, decimal qtd_lote, decimal qtd_usada,
            DateTime data_fabricacao, DateTime data_vencimento, string cod_anvisa, decimal vlr_pcm, bool finalizado,
            int dias_vencimento, string status, bool notificar, int ax_padrao)

        {
            this.id = id;
            this.id_nfe = id_nfe;
            this.num_nfe = num_nfe;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.id_clifor = id_clifor;
            this.cnpj_cpf = cnpj_cpf;
            this.razaosocial = razaosocial;
            this.num_lote = num_lote;
            this.qtd_lote = qtd_lote;
            this.qtd_usada = qtd_usada;
            this.data_fabricacao = data_fabricacao;
            this.data_vencimento = data_vencimento;
            this.cod_anvisa = cod_anvisa;
            this.vlr_pcm = vlr_pcm;
            this.finalizado = finalizado;
            this.dias_vencimento = dias_vencimento;
            this.status = status;
            this.notificar = notificar;
            this.ax_padrao = ax_padrao;

        }
    }
}
