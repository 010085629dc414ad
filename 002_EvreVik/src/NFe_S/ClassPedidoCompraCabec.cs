namespace EvreVik.NFe_S
{
    /// <summary>
    /// The purchase order an invoice refers to (SelectAuxNFe.BuscaPedidoCompra); the invoice
    /// window shows its document number.
    /// </summary>
    public class ClassPedidoCompraCabec
    {
        public int id { get; set; }
        public string n_documento { get; set; } = "";
    }
}
