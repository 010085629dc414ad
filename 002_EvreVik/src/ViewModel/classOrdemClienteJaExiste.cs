/*
 * RootOrdemClienteJaExiste wraps an array of rows that each carry only an id_pedido string.
 */
namespace EvreVik.ViewModel
{
    public class RootOrdemClienteJaExiste
    {
        public RowOrdemClienteJaExiste[] rows { get; set; }

    }

    public class RowOrdemClienteJaExiste
    {
        public string id_pedido { get; set; }

    }
}
