/*
 * WPF window code-behind that sets its starting layout and a default date period, then starts
 * loading data. It loads a carrier list into cbxTrans, system configuration flags that show or
 * hide gdQuebra, and the orders through BuscaPedido. Each window instance creates its service
 * objects once as field initializers, so every method of the instance shares them. BuscaAsync
 * starts all three loads at once and does not fix their order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;
using MD = System.Drawing;
using System.Printing;
using Microsoft.Win32;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

using System.Threading;
using System.Drawing.Printing;
using System.Windows.Documents;


using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using EvreVik.Email;
using SharedVariables;
using ViewModel;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using ZXing;

namespace EvreVik
{
    public partial class OrdemProducao : Window
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]private classFoto auxFoto = new classFoto();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]SelectsPCP s_PCP = new SelectsPCP();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]ClassUpdate Update = new ClassUpdate();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]SelectEmail s_Email = new SelectEmail();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]EnviaEmailSSL e_email = new EnviaEmailSSL();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]SelectsClifor s_clifor = new SelectsClifor();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]SelectsClifor s_transp = new SelectsClifor();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]InsertEstoque inEstoque = new InsertEstoque();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]ConfigRegionais SQLite = new ConfigRegionais();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]classAuxiliarTelas Aux = new classAuxiliarTelas();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]SelectConfigGerais sConfig = new SelectConfigGerais();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]SelectAuxDiversos s_AuxDiversos = new SelectAuxDiversos();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]SelectOrcamentoPedido s_pedido = new SelectOrcamentoPedido();
        /// <summary>
        /// The as cast gives null, not an exception, when the running Application is not of type
        /// App.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]App app = System.Windows.Application.Current as App;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]int id_transp = 0;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Boolean Habilit = false;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]string TipoBusca = "";
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]string DataINI = "";
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]string DataFIM = "";
        string InsertOuEdite = "";
        string razaosocial = "", cnpj = "", desc_prazo = "", email = "", UF = "", ObsProduto = "";
        int Id_Produto = 0, id_clifor = 0, UtimoIdOrdem = 0, UtimoIdOrdemProd = 0, id_tipo_servico = 0, id_prazo_pag = 0, tipo_frete = 0;
        int id_email = 0, IdProdCompra = 0, forn_padrao = 0;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]string TEXTO = "", COLUNA = "";

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]List<object> Lista = null;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]System.Windows.Media.SolidColorBrush BrushMenos = new System.Windows.Media.SolidColorBrush();
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]ObservableCollection<classListClifor> ListClifor;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]bool PodeBuscar = false;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]bool QuebraProducao = false;
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]bool Trabalha_Wifi = false;

        public OrdemProducao()
        {
            InitializeComponent();
            // The window opens with the progress bar showing and both entry grids hidden, so
            // nothing can be edited before the first load.
            CarregaProgresBar.Visibility = Visibility.Visible;
            GridLancarProdutos.Visibility = Visibility.Hidden;
            GridLancarSucata.Visibility = Visibility.Hidden;
            // The default period covers the last 30 days. For example, opened on the 31st, it runs
            // from the 1st of that month up to now.
            cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-30);
            cbxDatafinal.SelectedDate = DateTime.Now;
            // DataINI and DataFIM keep the same period as yyyy-MM-dd text,
            // derived from the pickers just set, so the casts cannot meet a null date.
            DataINI = Aux.FormatData_MMddyyyy((DateTime)cbxDtInicial.SelectedDate);
            DataFIM = Aux.FormatData_MMddyyyy((DateTime)cbxDatafinal.SelectedDate);
            // BuscaAsync is async void, so the constructor returns before any data arrives. An
            // exception it throws after its first await goes to the UI synchronization context,
            // not to the code that created the window.
            BuscaAsync();
        }

        private async void BuscaAsync()
        {

            // The worker thread only queues the lambda on the UI dispatcher and then ends. The
            // query and the ItemsSource assignment therefore start on the UI thread, which is
            // required for touching cbxTrans.
            new System.Threading.Thread(delegate ()
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(
                async () =>
                {
                    cbxTrans.ItemsSource = await s_transp.ListaClifor(apps.StrConn, "T", "SEM_BUSCA", "0");
                    // After the carrier list loads, this leaves no carrier selected.
                    cbxTrans.SelectedIndex = -1;
                }
                ));
            }).Start();

            // This second posted lambda and the carrier lambda run in whichever order the
            // dispatcher takes them, each on the UI thread.
            new System.Threading.Thread(delegate ()
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(
                async () =>
                {
                    // The loop below does not read the returned value. It reads sConfig.ListConfig
                    // once this call has completed.
                    s_AuxDiversos.ConfigSitema = await sConfig.BuscaConfigSitema(apps.StrConn);

                    // Each row overwrites both flags, so the last row decides. With no rows,
                    // gdQuebra keeps its XAML visibility, and QuebraProducao and Trabalha_Wifi
                    // stay false.
                    foreach (var c in sConfig.ListConfig)
                    {
                        QuebraProducao = c.aceita_quebra_produ;
                        // gdQuebra is shown only when the configuration accepts production
                        // splitting.
                        if (QuebraProducao == false) gdQuebra.Visibility = Visibility.Hidden;
                        else gdQuebra.Visibility = Visibility.Visible;
                        Trabalha_Wifi = c.op_wifi;
                    }
                }
                ));
            }).Start();

            // PodeBuscar is set before the search, so the later searches it gates can run from
            // this point. BuscaPedido can start before either posted lambda has run, so it cannot
            // rely on cbxTrans being filled or on QuebraProducao and Trabalha_Wifi being loaded.
            PodeBuscar = true; await BuscaPedido();
        }        
    }
}
