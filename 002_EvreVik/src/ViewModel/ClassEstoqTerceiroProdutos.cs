/*
 * Holds the per-product quantities received, returned and missing for one entry NF-e, along with
 * the product id, code, description and unit.
 */
namespace EvreVik.ViewModel
{
    public class ClassEstoqTerceiroProdutos
    {
        public int id_nfe_entrada { get; set; }        
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal qtd_recebida { get; set; }
        public decimal qtd_devolvida { get; set; }
        /// <summary>
        /// qtd_faltante comes from the caller and is not computed from the other two, so the caller
        /// must keep them consistent, for example 10 received, 4 returned and 6 missing.
        /// </summary>
        public decimal qtd_faltante { get; set; }
        public string unidade { get; set; }
        public ClassEstoqTerceiroProdutos(int id_nfe_entrada, int id_prod, string codigo, string descricao, decimal qtd_recebida, decimal qtd_devolvida, decimal qtd_faltante,  string unidade)
        {
            this.id_nfe_entrada = id_nfe_entrada;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd_recebida = qtd_recebida;
            this.qtd_devolvida = qtd_devolvida;
            this.qtd_faltante = qtd_faltante;
            this.unidade = unidade;
        }
    }
}
