/*
 * Holds one product as sold to a customer: ids, code, description, costs with and without tax,
 * current and proposed customer price, last purchase date, flags and a margin. It also exposes
 * IsMyValueNegative, a derived flag for rows priced at or below cost or margin. The constructor
 * copies its thirteen arguments unchanged.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classProdutoDoCliente
    {
        public int id_prod { get; set; }
        public int id_grupo { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal custo_com_imp { get; set; }
        public decimal custo_sem_imp { get; set; }
        public decimal vlr_venda_cliente { get; set; }
        public decimal novo_vlr_venda_cliente { get; set; }
        public DateTime data_ultima_compra { get; set; }
        public bool venda_sem_cad { get; set; }
        public decimal margem { get; set; }
        public bool alterar { get; set; }
        public bool contem_estrutura { get; set; }

        /// <summary>
        /// True when margem is zero or less, or when the current customer price is below either
        /// cost. Example: costs 10 and 8 with a price of 9 gives true, because 9 &lt; 10.
        /// novo_vlr_venda_cliente plays no part, and the value is recomputed on each read.
        /// </summary>
        public bool IsMyValueNegative => 
            margem <= decimal.Zero || 
            (vlr_venda_cliente < custo_com_imp || vlr_venda_cliente < custo_sem_imp);

        public classProdutoDoCliente(int id_prod, int id_grupo, string codigo, string descricao, decimal custo_com_imp, decimal custo_sem_imp, decimal vlr_venda_cliente, 
                                     decimal novo_vlr_venda_cliente, DateTime data_ultima_compra, bool venda_sem_cad, decimal margem, bool alterar, bool contem_estrutura)
        {
            this.id_prod = id_prod;
            this.id_grupo = id_grupo;
            this.codigo = codigo;
            this.descricao = descricao;
            this.custo_com_imp = custo_com_imp;
            this.custo_sem_imp = custo_sem_imp;
            this.vlr_venda_cliente = vlr_venda_cliente;
            this.novo_vlr_venda_cliente = novo_vlr_venda_cliente;
            this.data_ultima_compra = data_ultima_compra;
            this.venda_sem_cad = venda_sem_cad;
            this.margem = margem;
            this.alterar = alterar;
            this.contem_estrutura = contem_estrutura;
        }
    }
}
