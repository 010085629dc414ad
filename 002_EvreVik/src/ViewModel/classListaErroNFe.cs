/*
 * Holds a record of four strings and the integer id_prod. The constructor copies each argument
 * unchanged into the public property of the same name, with no null or content checks.
 */
namespace EvreVik.ViewModel
{
    public class classListaErroNFe
    {
        public string img_erro { get; set; }
        public string desc_redu_erro { get; set; }
        public string desc_erro { get; set; }
        public string tag { get; set; }
        public int id_prod { get; set; }

        public classListaErroNFe(string img_erro, string desc_redu_erro, string desc_erro, string tag, int id_prod)
        {
            this.img_erro = img_erro;
            this.desc_redu_erro = desc_redu_erro;
            this.desc_erro = desc_erro;
            this.tag = tag;
            this.id_prod = id_prod;
        }
    }
}
