/*
 * classMesEmissao pairs a month number imes with its text mes. RowMesEmissao keeps both as
 * strings, so imes must be parsed to int when a classMesEmissao is built from a row inside
 * RootMesEmissao.
 */
namespace EvreVik.ViewModel
{
    public class classMesEmissao
    {
        public int imes { get; set; }
        public string mes { get; set; }

        public classMesEmissao(int imes, string mes)
        {
            this.imes = imes;
            this.mes = mes;
        }
    }

    public class RootMesEmissao
    {
        public RowMesEmissao[] rows { get; set; }

    }

    public class RowMesEmissao
    {
        public string imes { get; set; }
        public string mes { get; set; }
    }


}
