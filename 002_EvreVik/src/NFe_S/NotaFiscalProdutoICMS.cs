namespace EvreVik.NFe_S
{
    /// <summary>
    /// The ICMS base of one invoice item, matched to ClassListFrete by id.
    /// </summary>
    public class NotaFiscalProdutoICMS
    {
        public int id { get; set; }
        public double valor_base { get; set; }
    }
}
