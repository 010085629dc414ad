/*
 * Holds one row of a sold-products listing: product and group ids, code, description, situation,
 * locator, purchase and use units, purchase quantity, stock, cost without and with tax, sale
 * price, quantity sold, a total and an issue date. The constructor takes seventeen arguments in
 * property order and copies each one unchanged.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassProdutosVendidos
    {
        public int id_prod { get; set; }
        public int id_grupo { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string situacao { get; set; }
        public string localizador { get; set; }
        public string unid_compra { get; set; }
        public string unid_uso { get; set; }
        public decimal qtd_compras { get; set; }
        public int ax_padrao { get; set; }
        public decimal qtd_estq { get; set; }
        public decimal custo_sem_imp { get; set; }
        public decimal custo_com_imp { get; set; }
        public decimal valor_venda { get; set; }
        public decimal qtd_vendida { get; set; }
        /// <summary>
        /// vtotal is stored as given, not computed from qtd_vendida and valor_venda, so the three
        /// can be set independently.
        /// </summary>
        public decimal vtotal { get; set; }
        public DateTime data_emissao { get; set; }

        /// <summary>
        /// The arguments match the properties only by position. Adjacent strings and decimals can
        /// be swapped without a compile error, so any caller change must keep this exact order.
        /// </summary>
        public ClassProdutosVendidos(int id_prod, int id_grupo, string codigo, string descricao, string situacao, string localizador, string unid_compra, string unid_uso, decimal qtd_compras, int ax_padrao, decimal qtd_estq, decimal custo_sem_imp, decimal custo_com_imp, decimal valor_venda, decimal qtd_vendida, decimal vtotal, DateTime data_emissao)
        {
            this.id_prod = id_prod;
            this.id_grupo = id_grupo;
            this.codigo = codigo;
            this.descricao = descricao;
            this.situacao = situacao;
            this.localizador = localizador;
            this.unid_compra = unid_compra;
            this.unid_uso = unid_uso;
            this.qtd_compras = qtd_compras;
            this.ax_padrao = ax_padrao;
            this.qtd_estq = qtd_estq;
            this.custo_sem_imp = custo_sem_imp;
            this.custo_com_imp = custo_com_imp;
            this.valor_venda = valor_venda;
            this.qtd_vendida = qtd_vendida;
            this.vtotal = vtotal;
            this.data_emissao = data_emissao;
        }
    }
}
