namespace EvreVik.ViewModel
{
    /// <summary>
    /// An empty invoice header, as cadNFe creates for myCabecalho before any invoice is read.
    /// </summary>
    public partial class classNFeCabecalho
    {
        public classNFeCabecalho()
        {
        }
    }
}
