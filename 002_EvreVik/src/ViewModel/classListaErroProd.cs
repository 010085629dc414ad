namespace EvreVik.ViewModel
{
    /// <summary>
    /// One entry of the purchase order's product error list (OrdemCompra.VerificaProdutos). The
    /// list's item template binds img_erro, desc_redu_erro and desc_erro; tag says which field is
    /// wrong and num_item which product row (or product, for "unidade") it is.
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
