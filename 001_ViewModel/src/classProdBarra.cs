/*
 * Links one barcode string to a product through id_prod, with padrao flagging a default; nothing
 * here keeps only one default per product.
 */
namespace ViewModel
{
    public class classProdBarra
    {
        public int id { get; set; }
        public int id_prod { get; set; }
        public string cod_barra { get; set; }
        public bool padrao { get; set; }


        public classProdBarra(int id, int id_prod, string cod_barra, bool padrao)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.cod_barra = cod_barra;
            this.padrao = padrao;
        }
    }
}
