/*
 * Holds one product-to-customer pairing with the customer's own code, last purchase details and
 * prices, in a typed form built by a constructor and in a text-only row form delivered in batches
 * through RootProdClienteNFe. The row keeps every value, including quantities, prices and
 * data_alt_preco, as a string, so filling the typed class from it means parsing those values.
 */
using System;

namespace ViewModel
{
    public class classProdCliente
    {
        public int id { get; set; }
        public int id_prod { get; set; }
        public string cod_cliente { get; set; }
        public int id_clifor { get; set; }
        public string razaosocial { get; set; }
        public string fone { get; set; }
        /// <summary>
        /// utima_compra stays a string in both forms, while data_alt_preco is a DateTime here.
        /// </summary>
        public string utima_compra { get; set; }
        public decimal utima_qtd_comp { get; set; }
        public string unid { get; set; }
        public decimal vlr_prod { get; set; }
        /// <summary>
        /// vlr_prod and vlr_venda_cliente are stored separately; no price or difference is derived
        /// from them.
        /// </summary>
        public decimal vlr_venda_cliente { get; set; }
        public decimal qtd_min_venda { get; set; }
        public DateTime data_alt_preco { get; set; }


        /// <summary>
        /// Arguments are stored as given; a null cod_cliente or a zero qtd_min_venda is kept
        /// without complaint.
        /// </summary>
        public classProdCliente(int id, int id_prod, string cod_cliente, int id_clifor, string razaosocial, string fone,
            string utima_compra, decimal utima_qtd_comp, string unid, decimal vlr_prod, decimal vlr_venda_cliente, 
            decimal qtd_min_venda, DateTime data_alt_preco)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.cod_cliente = cod_cliente;
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
            this.fone = fone;
            this.utima_compra = utima_compra;
            this.utima_qtd_comp = utima_qtd_comp;
            this.unid = unid;
            this.vlr_prod = vlr_prod;
            this.vlr_venda_cliente = vlr_venda_cliente;
            this.qtd_min_venda = qtd_min_venda;
            this.data_alt_preco = data_alt_preco;
        }
    }

    public class RootProdClienteNFe
    {
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public RowProdClienteNFe[] rows { get; set; }
    }

    public class RowProdClienteNFe
    {
        public string id { get; set; }
        public string id_prod { get; set; }
        public string cod_cliente { get; set; }
        public string id_clifor { get; set; }
        public string razaosocial { get; set; }
        public string fone { get; set; }
        public string utima_compra { get; set; }
        public string utima_qtd_comp { get; set; }
        public string unid { get; set; }
        public string vlr_prod { get; set; }
        public string vlr_venda_cliente { get; set; }
        public string qtd_min_venda { get; set; }
        /// <summary>
        /// Text form of the date; parsing it into the DateTime of classProdCliente depends on its
        /// format.
        /// </summary>
        public string data_alt_preco { get; set; }
    }
}
