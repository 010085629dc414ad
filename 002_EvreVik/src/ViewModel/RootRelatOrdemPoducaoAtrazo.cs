/*
 * Two plain shapes for a production-order report: a root holding a rows array, and a row type in
 * which every field is a string, ids, quantities and dates included. Any numeric or date parsing
 * therefore has to happen wherever these rows are consumed.
 */
namespace EvreVik.ViewModel
{
    public class RootRelatOrdemPoducaoAtrazo
    {
        /// <summary>
        /// rows has no initializer, so it is null until something assigns it.
        /// </summary>
        public RowRelatOrdemPoducaoAtrazo[] rows { get; set; }
    }

    public class RowRelatOrdemPoducaoAtrazo
    {
        public string fase_pedido { get; set; }
        public string id_pedido { get; set; }
        public string id_clifor { get; set; }
        public string razaosocial { get; set; }
        public string fone { get; set; }
        public string id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string qtd_pedido { get; set; }
        public string unid_uso { get; set; }
        public string data_pedido { get; set; }
        public string data_entrega { get; set; }
        public string produzir { get; set; }
        public string qtd_produzida { get; set; }
        public string qtd_faltante { get; set; }
    }
}
