/*
 * Wraps a single string value, set once through the constructor and readable or replaceable
 * through valor.
 */
namespace ViewModel
{
    public class classValorVazio
    {
        public string valor { get; set; }

        public classValorVazio(string valor)
        {
            this.valor = valor;
        }
    }
}
