/*
 * Pairs a payment method code with the amount paid. RowFechamento mirrors both as strings, grouped
 * under RootFechamento's rows array.
 */
namespace EvreVik.ViewModel
{
    public class pdvfechamento
    {
        public string metodpag_nfe { set; get; }
        public decimal vpago { set; get; }

        public pdvfechamento(string metodpag_nfe, decimal vpago)
        {
            this.metodpag_nfe = metodpag_nfe;
            this.vpago = vpago;
        }
    }
    public class RootFechamento
    {
        public RowFechamento[] rows { set; get; }
    }

    public class RowFechamento
    {
        public string metodpag_nfe { set; get; }
        public string vpago { set; get; }

    }

}
