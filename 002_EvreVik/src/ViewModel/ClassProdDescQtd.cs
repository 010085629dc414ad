/*
 * Discount row for a product with a quantity, unit, percentage and date window; status is its one
 * computed member.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassProdDescQtd
    {
        public int id { get; set; }

        public int id_prod { get; set; }

        public decimal qtd { get; set; }

        public string unid { get; set; }

        public decimal prc_desconto { get; set; }

        public DateTime data_ini { get; set; }

        public DateTime data_fim { get; set; }

        public bool desc_por_atacado { get; set; }

        /// <summary>
        /// Recomputed on every read from the local clock. It is true when today's date at midnight
        /// falls between data_ini and data_fim, both ends included. DateTime.Now.Date has no time
        /// part, so a data_ini of today with a time such as midday still gives false until the next
        /// day.
        /// </summary>
        public bool status
        {
            get
            {
                return ((DateTime.Compare(DateTime.Now.Date, this.data_ini) >= 0 &&
                    DateTime.Compare(DateTime.Now.Date, this.data_fim) <= 0));
            }
        }

        public ClassProdDescQtd(int id, int id_prod, decimal qtd, string unid, decimal prc_desconto,
                                DateTime data_ini, DateTime data_fim, bool desc_por_atacado)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.qtd = qtd;
            this.unid = unid;
            this.prc_desconto = prc_desconto;
            this.data_ini = data_ini;
            this.data_fim = data_fim;
            this.desc_por_atacado = desc_por_atacado;
        }
    }
}
