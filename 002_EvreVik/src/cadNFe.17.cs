using System.Data;

namespace EvreVik
{
    /// <summary>
    /// Fields that cadNFe.14.xaml.cs reads and writes and no piece of the window declared.
    /// </summary>
    public partial class cadNFe
    {
        /// <summary>
        /// Hint GridCfop shows while the CFOP box is empty (edtCFOPCod_TextChanged/GotFocus).
        /// </summary>
        private string myMsgCFOP = "Informe a CFOP";

        /// <summary>
        /// Index of the list item searchListView last selected.
        /// </summary>
        private int myIndexSelect;

        /// <summary>
        /// Invoice status rows loaded by CarregaNFeStatus.
        /// </summary>
        private DataTable myStatusNfe;

        /// <summary>
        /// Series read by BuscarFilial.
        /// </summary>
        private string nsNfeSerie;
    }
}
