/*
 * Holds one product-to-supplier pairing with the supplier's own product code, last purchase
 * details, prices, minimum quantity and a delivery lead time, all set through one constructor.
 */
namespace ViewModel
{
    public class classProdForncedor
    {
        public int id { get; set; }
        public int id_prod { get; set; }
        public string cod_fornecedor { get; set; }
        public int id_clifor { get; set; }
        public string razaosocial { get; set; }
        public string fone { get; set; }
        public string utima_compra { get; set; }
        public decimal utima_qtd_comp { get; set; }
        public string unid { get; set; }
        public decimal vlr_prod { get; set; }
        public decimal vlr_padrao_compra { get; set; }
        public decimal qtd_min_compra { get; set; }
        /// <summary>
        /// forne_padrao is a string, not a bool, so whatever value marks the default supplier is
        /// decided by the code that fills it.
        /// </summary>
        public string forne_padrao { get; set; }
        /// <summary>
        /// prazo_entrega is a bare int whose unit travels separately in tipo_prazo, so the two must
        /// be read together.
        /// </summary>
        public int prazo_entrega { get; set; }
        public string tipo_prazo { get; set; }


        /// <summary>
        /// Copies all fifteen arguments in property order; several neighbouring parameters share a
        /// type, so a positional swap compiles silently.
        /// </summary>
        public classProdForncedor(int id, int id_prod, string cod_fornecedor, int id_clifor, string razaosocial, string fone,
            string utima_compra, decimal utima_qtd_comp, string unid, decimal vlr_prod, decimal vlr_padrao_compra, 
            decimal qtd_min_compra, string forne_padrao, int prazo_entrega, string tipo_prazo)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.cod_fornecedor = cod_fornecedor;
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
            this.fone = fone;
            this.utima_compra = utima_compra;
            this.utima_qtd_comp = utima_qtd_comp;
            this.unid = unid;
            this.vlr_prod = vlr_prod;
            this.vlr_padrao_compra = vlr_padrao_compra;
            this.qtd_min_compra = qtd_min_compra;
            this.forne_padrao = forne_padrao;
            this.prazo_entrega = prazo_entrega;
            this.tipo_prazo = tipo_prazo;
        }
    }
}
