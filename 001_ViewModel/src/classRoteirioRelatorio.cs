/*
 * Describes one line of a product routing report in typed form and in a text-only form, with
 * RootRoteiroRelatorio carrying an array of rows. The two forms share every property name and only
 * id_prod differs in type, int here and string in the row, so converting a row needs just that one
 * parse.
 */
namespace ViewModel
{
    public class classRoteiroRelatorio
    {
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string nome_linha { get; set; }
        public string desc_prod { get; set; }
        public string nome_processo { get; set; }
        public string descricao_operacao { get; set; }

        public classRoteiroRelatorio(int id_prod, string codigo, string nome_linha, string desc_prod, string nome_processo, string descricao_operacao)
        {
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.nome_linha = nome_linha;
            this.desc_prod = desc_prod;
            this.nome_processo = nome_processo;
            this.descricao_operacao = descricao_operacao;
        }
    }

    public class RootRoteiroRelatorio
    {
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public RowRoteiroRelatorio[] rows { get; set; }
    }

    public class RowRoteiroRelatorio
    {
        public string id_prod { get; set; }
        public string codigo { get; set; }
        public string nome_linha { get; set; }
        public string desc_prod { get; set; }
        public string nome_processo { get; set; }
        public string descricao_operacao { get; set; }
    }
}
