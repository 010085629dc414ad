/*
 * classOrdemProduto holds one item line of an id_ordem: product ids and codes, num_ra, descricao,
 * qtd with unid_compra, unit value, discount and total, qtd_entregue, data_entrega, a cancel flag,
 * usuario and obs. RootOrdemProduto wraps an array of RowOrdemProduto, which uses the same
 * eighteen names but holds them as strings. A conversion therefore parses the ids, quantities,
 * values and flag before calling the constructor.
 */
namespace EvreVik.ViewModel
{
    public class classOrdemProduto
    {
        public int id { get; set; }
        public int id_ordem { get; set; }

        public string fase { get; set; }
        public int id_prod { get; set; }
            
        public string cod_fornecedor { get; set; }
        
        public string codigo { get; set; }

        public string num_ra { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unid_compra { get; set; }
        public decimal vlr_unit { get; set; }
        public decimal vlr_desc { get; set; }
        /// <summary>
        /// vlr_total is stored as given and is not computed from qtd, vlr_unit and vlr_desc, so for
        /// qtd 10 at vlr_unit 2.50 with vlr_desc 0 it only reads 25.00 if the caller passes 25.00.
        /// </summary>
        public decimal vlr_total { get; set; }
        /// <summary>
        /// qtd_entregue is held apart from qtd, and nothing here limits it to qtd or keeps the two
        /// in step.
        /// </summary>
        public decimal qtd_entregue { get; set; }
        /// <summary>
        /// data_entrega is a string, so no date check happens when it is set.
        /// </summary>
        public string data_entrega { get; set; }

        public bool cancelado { get; set; }

        public string usuario { get; set; }

        public string obs { get; set; }

        /// <summary>
        /// The constructor takes id_prod before fase, the reverse of the property order, so
        /// positional calls must follow the parameter list; nothing is validated.
        /// </summary>
        public classOrdemProduto(int id, int id_ordem, int id_prod, string fase, string cod_fornecedor, string codigo, string num_ra, string descricao, decimal qtd, string unid_compra, decimal vlr_unit, decimal vlr_desc, decimal vlr_total, decimal qtd_entregue, string data_entrega, bool cancelado, string usuario, string obs)
        {
            this.id = id;
            this.id_ordem = id_ordem;
            this.id_prod = id_prod;
            this.fase = fase;
            this.cod_fornecedor = cod_fornecedor;
            this.codigo = codigo;
            this.num_ra = num_ra;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unid_compra = unid_compra;
            this.vlr_unit = vlr_unit;
            this.vlr_desc = vlr_desc;
            this.vlr_total = vlr_total;
            this.qtd_entregue = qtd_entregue;
            this.data_entrega = data_entrega;
            this.cancelado = cancelado;
            this.usuario = usuario;
            this.obs = obs;

        }


    }

    public class RootOrdemProduto
    {
        public RowOrdemProduto[] rows { get; set; }

    }


    /// <summary>
    /// Every field is a string and carries the same name as on classOrdemProduto, so a row maps
    /// field by field once each value is parsed.
    /// </summary>
    public class RowOrdemProduto
    {
        public string id { get; set; }
     
        public string id_ordem { get; set; }

        public string id_prod { get; set; }
        public string fase { get; set; }

        public string cod_fornecedor { get; set; }

        public string codigo { get; set; }

        public string num_ra { get; set; }
        public string descricao { get; set; }
        public string qtd { get; set; }
        public string unid_compra { get; set; }
        public string vlr_unit { get; set; }
        public string vlr_desc { get; set; }
        public string vlr_total { get; set; }
        public string qtd_entregue { get; set; }
        public string data_entrega { get; set; }

        public string cancelado { get; set; }

        public string usuario { get; set; }

        public string obs { get; set; }

    }

}
