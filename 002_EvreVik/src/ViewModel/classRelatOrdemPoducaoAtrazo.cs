/*
 * A typed report row that shares most columns with RowRelatOrdemPoducaoAtrazo: ids are int,
 * quantities decimal and dates DateTime. It adds status and status_img and has no fase_pedido,
 * produzir or qtd_produzida. The constructor assigns its fourteen arguments unchanged.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classRelatOrdemPoducaoAtrazo
    {
        public int status { get; set; }
        /// <summary>
        /// The constructor stores the byte array reference it receives, so later changes to that
        /// array through another reference show up in this row.
        /// </summary>
        public byte[] status_img { get; set; }
        public int id_pedido { get; set; }
        public int id_clifor { get; set; }
        public string razaosocial { get; set; }
        public string fone { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal qtd_pedido { get; set; }
        /// <summary>
        /// qtd_faltante is passed in directly and not derived from qtd_pedido, since no produced
        /// quantity is held here.
        /// </summary>
        public decimal qtd_faltante { get; set; }
        public string unid_uso { get; set; }
        public DateTime data_pedido { get; set; }
        public DateTime data_entrega { get; set; }

        public classRelatOrdemPoducaoAtrazo(int status, byte[] status_img, int id_pedido, int id_clifor, string razaosocial, string fone, int id_prod, string codigo, string descricao, decimal qtd_pedido, decimal qtd_faltante, string unid_uso, DateTime data_pedido, DateTime data_entrega)
        {
            this.status = status;
            this.status_img = status_img;
            this.id_pedido = id_pedido;
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
            this.fone = fone;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd_pedido = qtd_pedido;
            this.qtd_faltante = qtd_faltante;
            this.unid_uso = unid_uso;
            this.data_pedido = data_pedido;
            this.data_entrega = data_entrega;
        }
    }
}
