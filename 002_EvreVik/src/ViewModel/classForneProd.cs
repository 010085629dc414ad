/*
 * classForneProd pairs an int num_nfe with its chave text. RootForneProd wraps an array of
 * RowForneProd, where num_nfe is a string, so callers convert it to int when they build a
 * classForneProd from a row.
 */
namespace EvreVik.ViewModel
{
   public class classForneProd
    {
        public int num_nfe { get; set; }
        public string chave { get; set; }

        public classForneProd( int num_nfe, string chave)
        {
            this.num_nfe = num_nfe;
            this.chave = chave;
        }
    }

    public class RootForneProd
    {
        public RowForneProd[] rows { get; set; }

    }

    public class RowForneProd
    {
        public string num_nfe { get; set; }
        public string chave { get; set; }
    }
}
