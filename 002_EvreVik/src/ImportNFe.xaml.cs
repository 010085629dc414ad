/*
 * Code-behind for the NF-e import window. The constructor hides the correction and third-party
 * panels, narrows the imported-notes grid and builds two tree views. In between, Inicializa starts
 * background loads. One load fills the accounting-account combo box and the VerificarCFOP and
 * download_nfe flags from the system configuration. Another loads default taxes and third-party
 * stock CFOPs into their select objects. Nothing waits for these loads, so the flags and lists may
 * still be empty while the window first appears.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.Functions;
using EvreVik.NFe;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Xceed.Wpf.Toolkit;
namespace EvreVik
{
    /// <summary>
    /// Interaction logic for ImportNFe.xaml
    /// </summary>
    public partial class ImportNFe : Window
    {
        private ObservableCollection<ProdutoBarra> ListProdutoBarras { get; set; }
        global::ViewModel.ClassUpdate sql = new global::ViewModel.ClassUpdate();
        Selects.SelectFone s_Fone = new Selects.SelectFone();

        private List<ViewModel.classListClifor> Clifor;
        private List<global::ViewModel.classFone> Fone;

        App app = Application.Current as App;

        ObservableCollection<ViewModel.DetProd> prod = new ObservableCollection<ViewModel.DetProd>();
        ObservableCollection<ViewModel.classAnoEmissao> AnoEmissao;

        NFe.DownloadNFe DownNFe = new NFe.DownloadNFe();

        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();

        ObservableCollection<classListaErro> ListaErros = new ObservableCollection<classListaErro>();

        Selects.SelectProduto s_produ = new Selects.SelectProduto();
        Selects.SelectsClifor s_Clifor = new Selects.SelectsClifor();
        Selects.selectUnidades s_Unid = new Selects.selectUnidades();
        Selects.selectUnidades s_unidC = new Selects.selectUnidades();
        Selects.selectUnidades s_unidU = new Selects.selectUnidades();

        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        int Id_Produto = 0, id_clifor = 0, id_cli_tercerizado = 0, id_conta_contabil = 115, num_nfe = 0, serie = 0;
        int id_cab_nfe;
        string chave = "", fileName = "", razaosocial = "", NomeArquivo = "", UnidadeDaNota = "";
        EvreVik.sql_Insert.InsertEstoque inEstoque = new sql_Insert.InsertEstoque();
        Selects.SelectsTelaXml s_Selects = new Selects.SelectsTelaXml();

        classWebServiceRestFull.classWebImportNFe wImport = new classWebServiceRestFull.classWebImportNFe();

        sql_Insert.Inserts_ImportNFe inserts = new sql_Insert.Inserts_ImportNFe();
        Selects.SelectConfigGerais sConfig = new Selects.SelectConfigGerais();

        Selects.SelectFinanceiro s_Duplicata = new Selects.SelectFinanceiro();
        Selects.SelectConvUnidade s_ConvUnid = new Selects.SelectConvUnidade();
        Selects.SelectInfoXmlBaixar sInfoXML = new Selects.SelectInfoXmlBaixar();
        Selects.SelectOrdemCompra sOrdemCompra = new Selects.SelectOrdemCompra();
        Selects.SelectImpostoPadrao ImpPadrao = new Selects.SelectImpostoPadrao();
        Selects.SelectAuxDiversos s_AuxDiversos = new Selects.SelectAuxDiversos();
        Selects.SelectNFeXmlEntrada s_nfe_ent = new Selects.SelectNFeXmlEntrada();
        Selects.SelectContaContabil s_ContaContabil = new Selects.SelectContaContabil();
        Selects.SelectEstoqueTerceiros sEstoqTerceiros = new Selects.SelectEstoqueTerceiros();
        Selects.SelectsFracionamentoEmbalgem sFracEmb = new Selects.SelectsFracionamentoEmbalgem();

        /// <summary>
        /// Both flags start false and are changed only by the configuration loop in Inicializa, so
        /// any read before that asynchronous load finishes sees false.
        /// </summary>
        bool VerificarCFOP = false, download_nfe = false;

        byte[] XML_Imp = null;
        System.Windows.Media.Brush CorDaFonte = null;
        string[] ArrayTag = null, ArrayTagIdPai = null;
        string RefCodeTreeview = "", IdFilhoTreeview = "";

        DateTime DataEmisao;
        Selects.SelectNFeXmlEntrada s_NfeCab_E = new Selects.SelectNFeXmlEntrada();
        XElement Nfe;

        TreeViewItem NoPai, Nivel1, Nivel2, Nivel3, Nivel4;
        ContextMenu menu, menuXML;

        TreeViewItem XmlNoPai, XmlNivel1, XmlNivel2;

        int TabAnterior = 0, LarguraAba = 420;


        /// <summary>
        /// InitializeComponent has to run first because the named elements used below are only
        /// assigned by it. Inicializa returns as soon as its threads are started, so the tree views
        /// are built while the data is still loading.
        /// </summary>
        public ImportNFe()
        {
            InitializeComponent();

            gridCorrigeEntrada.Visibility = Visibility.Collapsed;
            GridNotasImport.Width = 20;
            Inicializa();
            gridCliTerc.Visibility = Visibility.Collapsed;

            MontaTreeView();
            MontaTreeViewXMLBaixar();
        }

        void Inicializa()
        {
            // This thread only marks itself background and posts work to the UI dispatcher. The
            // combo box and flags are therefore set on the UI thread, which WPF requires for
            // ItemsSource. Being a background thread, it does not keep the process alive on exit.
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(async () =>
                {
                    cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 3);//Compras           
                    // Leaves no account preselected after the list is replaced.
                    cbxContaContabil.SelectedIndex = -1;

                    await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);


                    // If the configuration returns several rows, the last row's values win. If it
                    // returns none, both flags keep false.
                    foreach (global::ViewModel.classConfigSistema c in sConfig.ListConfig)
                    {
                        VerificarCFOP = c.verificar_cfop_entrada;
                        download_nfe = c.download_nfe;
                    }
                }));
            }).Start();

            // An async lambda given as a ThreadStart becomes async void. The thread ends at the
            // first incomplete await, and the rest runs with no caller awaiting it. The tax
            // defaults load before the third-party stock CFOPs, but no other code is told when
            // either is ready.
            new Thread(new ThreadStart(async () =>
            {
                await ImpPadrao.BuscaImpPadrao(SharedVariables.apps.StrConn);
                await sEstoqTerceiros.BuscaEstoqueCFOP(SharedVariables.apps.StrConn);//Estoque de cliente em terceiro
            })).Start();
        }
    }
}
