using System;
using System.Data;
using EvreVik.ViewModel;
using System.Windows;

namespace EvreVik
{
    /// <summary>
    /// Fields that cadNFe.Consultas.cs reads and writes and no piece of the window declared, and
    /// two of the loads DadosGridNFe starts on their own threads for the selected invoice.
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

        /// <summary>
        /// Carriers CarregaTransportadora adds to.
        /// </summary>
        private System.Collections.Generic.List<classListClifor> cTransportadora = new System.Collections.Generic.List<classListClifor>();

        /// <summary>
        /// Loads the lines of invoice id_nfe into GridProduto. It runs on a worker thread, so
        /// the query and the grid update are queued on the UI dispatcher.
        /// </summary>
        private void CFOP(int id_nfe)
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
            {
                GridProduto.ItemsSource = await s_NfeProduto.ListaNFeProduto(StrConn, id_nfe.ToString(), "ID_NFE", 0, "", "");
            }));
        }

        /// <summary>
        /// Loads the keys the current invoice (id_nfe) references into myListChaves, on the UI
        /// dispatcher since it runs on a worker thread.
        /// </summary>
        private void PesquisarRefNFe()
        {
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
            {
                myListChaves.ItemsSource = await sAuxNFe.BuscaChavesReferenciadas(StrConn, id_nfe);
            }));
        }
    }
}
