/*
 * A WPF window for the product detail of an NFe document, built around the NFe header passed to
 * its constructor. The constructor shows the progress loader, runs Inicializa and starts a timer
 * that fires once. That delay lets the window appear before the tick handler runs
 * NFeAjustePreConfig, CarregaDados and NFePreConfiguracoes, in that order. Progress changes the
 * loader's visibility through the application dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Media;
using System.Data.SqlClient;
using EvreVik.Selects;
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using ViewModel;
using Dropbox.Api.Sharing;
using System.Net.Mail;
using System.Net.Sockets;
using System.Management;
using System.Windows.Threading;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para NFeProdutoDetalhe.xaml
    /// </summary>
    public partial class NFeProdutoDetalhe : Window
    {
        SelectNCM s_NCM = new SelectNCM();
        ClassUpdate sql = new ClassUpdate();
        SelectAuxNFe sAuxNFe = new SelectAuxNFe();
        EnviaEmailSSL email = new EnviaEmailSSL();
        SelectEnqIPI s_EnqIPI = new SelectEnqIPI();
        InsertEstoque eIEstoq = new InsertEstoque();
        SelectCST_ICMS s_ICMS = new SelectCST_ICMS();
        selectUnidades s_unidU = new selectUnidades();
        SelectCST_IPI s_CST_IPI = new SelectCST_IPI();
        SelectProduto s_Produto = new SelectProduto();
        /// <summary>
        /// Fixed Brazilian Portuguese culture, so the window's number and date formatting does not
        /// depend on the machine's regional settings.
        /// </summary>
        CultureInfo cultura = new CultureInfo("pt-BR");
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectOrigemProd s_origem = new SelectOrigemProd();
        SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        SelectCST_PIS_COFINS s_PIS = new SelectCST_PIS_COFINS();
        classWebNFeProduto wNFeProdu = new classWebNFeProduto();
        SelectCST_PIS_COFINS s_COFINS = new SelectCST_PIS_COFINS();
        SelectCentral_Imposto s_Central_Imp = new SelectCentral_Imposto();
        SelectRegraTribICMS_Resum s_RegraICMS_R = new SelectRegraTribICMS_Resum();
        private App app = System.Windows.Application.Current as App;
        private int id_prod, id_nfe, id_detalhe, Ax_Padrao;
        EvreVik.ViewModel.classNFeCabecalho NfeCab;
        string TipoDeNFe = "";
        string NFCe = "";
        decimal QtdInicial = 0;
        decimal vICMS_BC = 0;
        decimal prc_desconto = 0;
        bool IPI_CST_Calcular = true, PIS_CST_Calcular = true, COFINS_CST_Calcular = true, ICMS_BC_Calcular = true;
        System.Windows.Threading.DispatcherTimer dispatcherTimer;
        public NFeProdutoDetalhe(EvreVik.ViewModel.classNFeCabecalho cab)
        {
            InitializeComponent();
            // The loader is shown before any setup runs; nothing in this code hides it again.
            Progress(true);
            NfeCab = cab;
            tabUFDestito.Visibility = Visibility.Hidden;
            Inicializa();
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // With SharedVariables.apps.VersaoWeb set, loading waits 3 seconds after construction;
            // otherwise it waits 1 second.
            if (SharedVariables.apps.VersaoWeb)
                dispatcherTimer.Interval =new TimeSpan(0,0,3);
            else
                dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick run only once; without it the three loading calls
            // would repeat at every interval.
            dispatcherTimer.Stop();
            NFeAjustePreConfig();
            CarregaDados();
            NFePreConfiguracoes();
        }
        private void Progress(bool Visivel)
        {
            // The new thread only queues work with BeginInvoke, so the visibility change runs
            // later on the UI thread and may not have happened when Progress returns.
            new System.Threading.Thread(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // Hidden, unlike Collapsed, keeps the loader's layout space when it is not
                    // shown.
                    if (Visivel)                    
                        ProgresLoader.Visibility = Visibility.Visible;                    
                    else
                        ProgresLoader.Visibility = Visibility.Hidden;
                }));
            }).Start();
        }
    }
}
