/*
 * Holds one line of order and product data (id_ordem, cliente, num_nfe, num_oc, codigo, descricao,
 * qtd with unid, data_entrega and the nao_espec_data flag), filled once through a single
 * constructor and still settable afterwards.
 */
namespace EvreVik.ViewModel
{
    public class ProdutoEtiquetaExped
    {

        public string id_ordem { get; set; }
        public string cliente { get; set; }
        public string num_nfe { get; set; }
        public string num_oc { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unid { get; set; }
        /// <summary>
        /// data_entrega is a string, not a DateTime, so no date parsing happens here and whatever
        /// text the caller passes is kept as is.
        /// </summary>
        public string data_entrega { get; set; }

        /// <summary>
        /// nao_espec_data is a separate bool; nothing here ties it to the data_entrega text, so
        /// both can be set in any combination.
        /// </summary>
        public bool nao_espec_data { get; set; }

        /// <summary>
        /// Each parameter goes to the property of the same name, and nothing is checked, so null
        /// strings or a negative qtd are stored unchanged.
        /// </summary>
        public ProdutoEtiquetaExped(string id_ordem, string cliente, string num_nfe, string num_oc, string codigo, string descricao, decimal qtd, string unid, string data_entrega, bool nao_espec_data)
        {

            this.id_ordem = id_ordem;
            this.cliente = cliente;
            this.num_nfe = num_nfe;
            this.num_oc = num_oc;
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unid = unid;
            this.data_entrega = data_entrega;
            this.nao_espec_data = nao_espec_data;
        }




    }
}
