/*
 * RootProdutoInsert wraps an array of RowProdutoInsert rows, each holding product fields (ids,
 * codigo, cod_cliente, descricao, aliq_ipi, sale values, qtd_min_venda, unid_uso, ax_padrao,
 * em_estoq) as strings; there is no typed counterpart here, so readers parse each field where it
 * is used.
 */
namespace EvreVik.ViewModel
{
    public class RootProdutoInsert
    {
        public RowProdutoInsert[] rows { get; set; }
    }

    public class RowProdutoInsert
    {
        public string id { get; set; }
        public string id_prod { get; set; }
        public string codigo { get; set; }
        public string cod_cliente { get; set; }
        public string descricao { get; set; }
        public string aliq_ipi { get; set; }
        /// <summary>
        /// valor_venda and vlr_venda_cliente are separate strings, and nothing here chooses between
        /// them.
        /// </summary>
        public string valor_venda { get; set; }
        public string qtd_min_venda { get; set; }
        public string unid_uso { get; set; }
        public string vlr_venda_cliente { get; set; }
        public string ax_padrao { get; set; }
        public string em_estoq { get; set; }
    }
}
