/*
 * Declares the shared fields of a partial WPF window: identifiers, codes, names, dates, a timer, a
 * discount percentage and an observable list of error entries.
 */
using EvreVik.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Selects;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace EvreVik.NFSe
{
    /// <summary>
    /// Interação lógica para CadNFSe.xaml
    /// </summary>
    public partial class CadNFSe : Window
    {
        #region variaveis globais..

        int ind_ie_dest = 9;
        int id_nfse;
        int id_nfServico;
        int id_dest;

        int emi_ibge, cuf, emi_crt, emi_cnae, modelo, emi_cpais, dest_id, dest_cmun, dest_cpais,
            transp_id, emi_cmun;

        string cnfs_e, dest_xnome;

        /// <summary>
        /// An ObservableCollection notifies bound WPF controls when entries are added or removed,
        /// so the list shown on screen follows it.
        /// </summary>
        private ObservableCollection<classListaErroNFe> ListaErros = new ObservableCollection<classListaErroNFe>();

        DateTime data_emissao, data_saida;
        /// <summary>
        /// DispatcherTimer raises its ticks on the UI thread; it is created with the window but not
        /// started here.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        decimal percDesconto;

        #endregion
    }
}
