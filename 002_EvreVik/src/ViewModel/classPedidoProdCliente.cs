/*
 * classPedidoProdCliente holds one item line of an id_pedido in typed form. Besides a Check string
 * and a WPF BitmapImage, it carries product codes, quantities, stock values, prices, delivery
 * data, two cancel flags, tax text, production fields and entry fields, all set by a 38-argument
 * constructor. RootPedidoProdCliente wraps an array of RowPedidoProdCliente, whose fields are
 * strings. The row has no Check, imgProd or peso, so those values must come from elsewhere when a
 * typed object is built. It also names the discount type TipoDesconto instead of tipo_desconto.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classPedidoProdCliente
    {
        /// <summary>
        /// Check is a string, not a bool, so what it means depends on the text callers put in; the
        /// row has no such field.
        /// </summary>
        public string Check { get; set; }
        /// <summary>
        /// A BitmapImage that is not frozen can only be used on the thread that created it, so
        /// create this on the UI thread or freeze it before sharing it.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage imgProd { get; set; }
        public int id { get; set; }
        public int id_pedido { get; set; }
        public string fase { get; set; }

        public string fase_pcp_prod { get; set; }

        public int id_prod { get; set; }
        public string cod_cliente { get; set; }

        public string codigo { get; set; }

        public string descricao { get; set; }
        /// <summary>
        /// qtd, usar_estoque and produzir are independent decimals; with qtd 10, usar_estoque 4 and
        /// produzir 6 they add up only because the caller computed them that way, and nothing here
        /// enforces it.
        /// </summary>
        public decimal qtd { get; set; }
        public decimal  usar_estoque { get; set; }
        public decimal  produzir { get; set; }
        public decimal em_estoq { get; set; }
        public string unid_uso { get; set; }
        /// <summary>
        /// peso has no field in RowPedidoProdCliente, so it has to be supplied separately when
        /// converting.
        /// </summary>
        public decimal peso { get; set; }
        public decimal vlr_unit { get; set; }
        public decimal vlr_desc { get; set; }
        /// <summary>
        /// vlr_total is stored as given and is not computed from qtd, vlr_unit, vlr_desc or
        /// prc_desc_promo here.
        /// </summary>
        public decimal vlr_total { get; set; }
        public decimal qtd_entregue { get; set; }
        public string data_entrega { get; set; }

        /// <summary>
        /// cancelado_pedido and cancelado_ordem are two separate flags, and neither one sets or
        /// checks the other.
        /// </summary>
        public bool cancelado_pedido { get; set; }

        public bool cancelado_ordem { get; set; }

        /// <summary>
        /// aliq_ipi is a string even on the typed class, so any calculation with it needs a parse
        /// first.
        /// </summary>
        public string aliq_ipi { get; set; }

        public int ax_padrao { get; set; }

        public decimal qtd_produzida { get; set; }

        public bool controlar_estoque { get; set; }

        public string obs_produto { get; set; }

        public int id_tipo_servico { get; set; }

        /// <summary>
        /// producao_auxiliar, id_prod_pai and aux_verificado are stored independently, and nothing
        /// here requires id_prod_pai to be set when producao_auxiliar is true.
        /// </summary>
        public bool producao_auxiliar { get; set; }

        public int id_prod_pai { get; set; }

        public bool aux_verificado { get; set; }

        /// <summary>
        /// prc_desc_promo and tipo_desconto are only stored; the class applies neither one to the
        /// value fields.
        /// </summary>
        public decimal prc_desc_promo { get; set; }

        public int num_item_cli { get; set; }

        public decimal qtd_envio_nfe { get; set; }

        public int id_nfe_entrada { get; set; }

        /// <summary>
        /// num_nfe_entrada is UInt32, so it holds 0 to 4,294,967,295, and a negative or larger row
        /// value cannot be stored.
        /// </summary>
        public UInt32 num_nfe_entrada { get; set; }

        public string tipo_desconto { get; set; }


        /// <summary>
        /// Parameters are assigned without checks, and id_prod comes before fase here, so
        /// positional calls must follow this list and not the property order.
        /// </summary>
        public classPedidoProdCliente(
            string Check,
            System.Windows.Media.Imaging.BitmapImage imgProd,
            int id,
            int id_pedido,
            int id_prod,
            string fase,
            string fase_pcp_prod,
            string cod_cliente,
            string codigo,
            string descricao,
            decimal qtd,
            decimal usar_estoque,
            decimal produzir,
            decimal em_estoq,
            string unid_uso,
            decimal peso,
            decimal vlr_unit,
            decimal vlr_desc,
            decimal vlr_total,
            decimal qtd_entregue,
            string data_entrega,
            bool cancelado_pedido,
            bool cancelado_ordem,
            string aliq_ipi,
            int ax_padrao,
            decimal qtd_produzida,
            bool controlar_estoque,
            string obs_produto,
            int id_tipo_servico,
            bool producao_auxiliar,
            int id_prod_pai,
            bool aux_verificado,
            decimal prc_desc_promo,
            int num_item_cli,
            decimal qtd_envio_nfe,
            int id_nfe_entrada,
            UInt32 num_nfe_entrada,
            string tipo_desconto
            )
        {

            this.Check = Check;
            this.imgProd = imgProd;
            this.id = id;
            this.id_pedido = id_pedido;
            this.id_prod = id_prod;
            this.fase = fase;
            this.fase_pcp_prod = fase_pcp_prod;
            this.cod_cliente = cod_cliente;
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd = qtd;
            this.usar_estoque = usar_estoque;
            this.produzir = produzir;
            this.em_estoq = em_estoq;
            this.unid_uso = unid_uso;
            this.peso = peso;
            this.vlr_unit = vlr_unit;
            this.vlr_desc = vlr_desc;
            this.vlr_total = vlr_total;
            this.qtd_entregue = qtd_entregue;
            this.data_entrega = data_entrega;
            this.cancelado_pedido = cancelado_pedido;
            this.cancelado_ordem = cancelado_ordem;
            this.aliq_ipi = aliq_ipi;
            this.ax_padrao = ax_padrao;
            this.qtd_produzida = qtd_produzida;
            this.controlar_estoque = controlar_estoque;
            this.obs_produto = obs_produto;
            this.id_tipo_servico = id_tipo_servico;
            this.producao_auxiliar = producao_auxiliar;
            this.id_prod_pai = id_prod_pai;
            this.aux_verificado = aux_verificado;
            this.prc_desc_promo = prc_desc_promo;
            this.num_item_cli = num_item_cli;
            this.qtd_envio_nfe = qtd_envio_nfe;
            this.id_nfe_entrada = id_nfe_entrada;
            this.num_nfe_entrada = num_nfe_entrada;
            this.tipo_desconto = tipo_desconto;
        }

    }

    public class RootPedidoProdCliente
    {
        public RowPedidoProdCliente[] rows { get; set; }

    }

    /// <summary>
    /// Every value in this row is text and the field order differs from the constructor, so a
    /// conversion parses each value and places it by parameter position.
    /// </summary>
    public class RowPedidoProdCliente
    {
        public string id { get; set; }
        public string id_pedido { get; set; }
        public string id_prod { get; set; }
        public string fase { get; set; }
        public string fase_pcp_prod { get; set; }
        public string cod_cliente { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string aliq_ipi { get; set; }
        public string qtd { get; set; }
        public string em_estoq { get; set; }
        public string usar_estoque { get; set; }
        public string produzir { get; set; }
        public string unid_uso { get; set; }
        public string vlr_unit { get; set; }
        public string vlr_desc { get; set; }
        public string vlr_total { get; set; }
        public string qtd_entregue { get; set; }
        public string data_entrega { get; set; }
        public string cancelado_pedido { get; set; }
        
        public string cancelado_ordem { get; set; }

        public string ax_padrao { get; set; }

        public string qtd_produzida { get; set; }

        public string controlar_estoque { get; set; }
        public string obs_produto { get; set; }
        public string id_tipo_servico { get; set; }
        public string producao_auxiliar { get; set; }
        public string id_prod_pai { get; set; }
        public string aux_verificado { get; set; }
        public string prc_desc_promo { get; set; }
        public string num_item_cli { get; set; }
        public string qtd_envio_nfe { get; set; }
        public string id_nfe_entrada { get; set; }
        public string num_nfe_entrada { get; set; }
        /// <summary>
        /// TipoDesconto corresponds to tipo_desconto on the typed class, so name-based mapping must
        /// pair these two by hand.
        /// </summary>
        public string TipoDesconto { get; set; }
    }
}
