namespace EvreVik.ViewModel
{
    /// <summary>
    /// One problem found in a purchase order's products: icon, short and long text, the tag that
    /// names the field at fault ("Data", "Preco", "qtd", "unidade") and the id of the row it
    /// belongs to, which the window uses to select that row.
    /// </summary>
    public class classListaErroProd
    {
        public string img_erro { get; set; }
        public string desc_redu_erro { get; set; }
        public string desc_erro { get; set; }
        public string tag { get; set; }
        public int num_item { get; set; }

        public classListaErroProd(string img_erro, string desc_redu_erro, string desc_erro, string tag, int num_item)
        {
            this.img_erro = img_erro;
            this.desc_redu_erro = desc_redu_erro;
            this.desc_erro = desc_erro;
            this.tag = tag;
            this.num_item = num_item;
        }
    }
}
