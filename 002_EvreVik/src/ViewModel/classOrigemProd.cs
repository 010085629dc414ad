/*
 * Pairs an int code with a short description and a longer explanation; the constructor copies all
 * three without checks.
 */
namespace EvreVik.ViewModel
{
    public class classOrigemProd
    {
        public int id_codigo { get; set; }
        public string descricao { get; set; }
        public string explicacao { get; set; }

        public classOrigemProd(int id_codigo, string descricao, string explicacao)
        {
            this.id_codigo = id_codigo;
            this.descricao = descricao;
            this.explicacao = explicacao;
        }
    }
}
