/*
 * Pairs a descricao text with a decimal valor; both are set by the constructor and stay writable.
 */
namespace EvreVik.ViewModel
{
    public class ClassMovimentacaoCaixa
    {
        public string descricao { get; set; }
        public decimal valor { get; set; }

        public ClassMovimentacaoCaixa(string descricao, decimal valor)
        {
            this.descricao = descricao;
            this.valor = valor;           
        }
    }
}
