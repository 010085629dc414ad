/*
 * Holds one extra product line tied to NFCe data: the ids id, id_nfe, id_pai and id_prod, plus
 * code, description, quantity, unit, ax_padrao, unit price, line total and a stock-control flag.
 * The constructor assigns its twelve arguments directly.
 */
namespace EvreVik.ViewModel
{
    public class ClassProdutoExtraNFCe
    {
        public int id { get; set; }
        public int id_nfe { get; set; }
        public int id_pai { get; set; }
        public int id_prod { get; set; }
        public string codigo_prod { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unid_uso { get; set; }
        public int ax_padrao { get; set; }
        public decimal vlr_uni_venda { get; set; }
        /// <summary>
        /// vlr_total is stored exactly as passed. The constructor does not derive it from qtd and
        /// vlr_uni_venda, so nothing here keeps those three values in step.
        /// </summary>
        public decimal vlr_total { get; set; }
        public bool controlar_estoque { get; set; }

        public ClassProdutoExtraNFCe(int id, int id_nfe, int id_pai, int id_prod, string codigo_prod, string descricao,
            decimal qtd, string unid_uso, int ax_padrao, decimal vlr_uni_venda, decimal vlr_total,
            bool controlar_estoque)
        {
            this.id = id;
            this.id_nfe = id_nfe;
            this.id_pai = id_pai;
            this.id_prod = id_prod;
            this.codigo_prod = codigo_prod;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unid_uso = unid_uso;
            this.ax_padrao = ax_padrao;
            this.vlr_uni_venda = vlr_uni_venda;
            this.vlr_total = vlr_total;
            this.controlar_estoque = controlar_estoque;
        }
    }
}
