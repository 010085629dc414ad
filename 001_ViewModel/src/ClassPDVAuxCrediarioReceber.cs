/*
 * Holds one receivable entry with its amount due, amount paid and due date, all set through the
 * constructor; no balance or overdue state is computed here.
 */
using System;

namespace ViewModel
{
    public class ClassPDVAuxCrediarioReceber
    {
        public int id { get; set; }
        public int id_nfe { get; set; }
        public string ndup { get; set; }
        /// <summary>
        /// valor_receber and valor_pago are stored side by side and never combined by this class;
        /// an open amount such as 100.00 - 40.00 = 60.00 is not derived here.
        /// </summary>
        public decimal valor_receber { get; set; }
        public decimal valor_pago { get; set; }
        public DateTime data_vencimento { get; set; }

        public ClassPDVAuxCrediarioReceber(int id, int id_nfe, string ndup, decimal valor_receber, decimal valor_pago, DateTime data_vencimento)
        {
            this.id = id;
            this.id_nfe = id_nfe;
            this.ndup = ndup;
            this.valor_receber = valor_receber;
            this.valor_pago = valor_pago;
            this.data_vencimento = data_vencimento;
        }
    }
}
