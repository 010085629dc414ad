/*
 * A plain data holder for one product row: stock quantities, two sale prices, a linked order id,
 * the quantity being produced and a delivery date. Its constructor copies all twelve arguments
 * into the same-named properties, and every property stays publicly settable after that.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassProdutoDetalheGram
    {
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public int ax_padrao { get; set; }
        public decimal qtd_estq_mp { get; set; }
        public decimal qtd_estq_pa { get; set; }
        public string unid_uso { get; set; }
        public decimal valor_venda { get; set; }
        public decimal vlr_venda_cliente { get; set; }
        public int id_pedido { get; set; }
        public decimal qtd_produzindo { get; set; }

        /// <summary>
        /// data_entrega is a non-nullable DateTime, so a row without a delivery date still has to
        /// carry some DateTime value.
        /// </summary>
        public DateTime data_entrega { get; set; }

        /// <summary>
        /// Nothing is validated or converted here: strings keep the value they were given, null
        /// included, and quantities may be zero or negative.
        /// </summary>
        public ClassProdutoDetalheGram(int id_prod, string codigo, string descricao, int ax_padrao, decimal qtd_estq_mp,
            decimal qtd_estq_pa, string unid_uso, decimal valor_venda, decimal vlr_venda_cliente, int id_pedido,
            decimal qtd_produzindo, DateTime data_entrega)
        {
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.ax_padrao = ax_padrao;
            this.qtd_estq_mp = qtd_estq_mp;
            this.qtd_estq_pa = qtd_estq_pa;
            this.unid_uso = unid_uso;
            this.valor_venda = valor_venda;
            this.vlr_venda_cliente = vlr_venda_cliente;
            this.id_pedido = id_pedido;
            this.qtd_produzindo = qtd_produzindo;
            this.data_entrega = data_entrega;
        }
    }
}
