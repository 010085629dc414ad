/*
 * Holds an NFe number as ulong, its data_saida and a decimal qtd, with no id or product key of its
 * own.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassPedidoProdNFe
    {
        public ulong num_nfe { get; set; }
        public DateTime data_saida { get; set; }
        public decimal qtd { get; set; }

        public ClassPedidoProdNFe(ulong num_nfe, DateTime data_saida, decimal qtd)
        {
            this.num_nfe = num_nfe;
            this.data_saida = data_saida;
            this.qtd = qtd;
        }
    }
}
