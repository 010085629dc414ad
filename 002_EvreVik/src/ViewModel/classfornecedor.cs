/*
 * classfornecedor keeps an int id_clifor with its razaosocial. RootFornecedor wraps an array of
 * RowFornecedor, where id_clifor is a string that must be parsed to int before a classfornecedor
 * can be built from it.
 */
namespace EvreVik.ViewModel
{
    public class classfornecedor
    {
        public int id_clifor { get; set; }
        public string razaosocial { get; set; }

        public classfornecedor(int id_clifor, string razaosocial)
        {
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
        }
    }

    public class RootFornecedor
    {
        public RowFornecedor[] rows { get; set; }

    }

    public class RowFornecedor
    {
        public string id_clifor { get; set; }
        public string razaosocial { get; set; }
    }
}
