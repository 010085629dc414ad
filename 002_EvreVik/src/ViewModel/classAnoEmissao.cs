/*
 * classAnoEmissao holds a year as an int, while RootobjectAno wraps RowAno rows that keep ano as a
 * string, so each row value must be parsed to int before a classAnoEmissao can be built from it.
 */
namespace EvreVik.ViewModel
{
    public class classAnoEmissao
    {   public int ano { get; set; }

        public classAnoEmissao(int ano)
        {
            this.ano = ano;
        }
     }

    public class RootobjectAno
    {
        public RowAno[] rows { get; set; }

    }

    public class RowAno
    {
        public string ano { get; set; }
    }


}
