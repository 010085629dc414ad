/*
 * Nine-property row per product whose constructor copies each argument. prc_faturamento and
 * classificacao are stored as passed: the percentage is not recomputed from vlr_total and the
 * classificacao text is not derived from it. Whoever builds the rows must keep them consistent.
 */
namespace EvreVik.ViewModel
{
    public class ClassProdMaisVendido
    {
        public int id { get; set; }

        public int id_prod { get; set; }

        public string codigo_prod { get; set; }

        public string descricao { get; set; }

        public decimal qtd { get; set; }

        public string unid { get; set; }

        public decimal vlr_total { get; set; }

        public decimal prc_faturamento { get; set; }

        public string classificacao { get; set; }

        public ClassProdMaisVendido(int id, int id_prod, string codigo_prod, string descricao, decimal qtd, string unid,
                                        decimal vlr_total, decimal prc_faturamento, string classificacao)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.codigo_prod = codigo_prod;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unid = unid;
            this.vlr_total = vlr_total;
            this.prc_faturamento = prc_faturamento;
            this.classificacao = classificacao;
        }
    }
}
