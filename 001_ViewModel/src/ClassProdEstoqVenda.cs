/*
 * Holds a product's code, description, quantity, unit and valor_venda as set by its one
 * constructor; no total such as qtd times valor_venda is computed here.
 */
namespace ViewModel
{
    public class classProdEstoqVenda
    {
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unid_uso { get; set; }
        public decimal valor_venda { get; set; }

        /// <summary>
        /// Arguments are stored as given, with no check on negative quantities or prices.
        /// </summary>
        public classProdEstoqVenda(string codigo, string descricao, decimal qtd, string unid_uso, decimal valor_venda)
        {
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unid_uso = unid_uso;
            this.valor_venda = valor_venda;
        }
    }
}
