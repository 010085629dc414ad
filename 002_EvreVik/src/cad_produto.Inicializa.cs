/*
 * Code-behind for the product registration window: it fills the lookup combos, applies the default
 * tax setup and switches the form between viewing, inserting and editing. The constructor calls
 * Inicializa. Inicializa loads the system configuration first, then the lookup lists, then either
 * restores the product in SharedVariables.apps.id_produto or clears the form. In the web version
 * the lookups are posted to the UI dispatcher without being awaited, and the restore waits for a
 * two-second timer. Small text codes in image Tags ("D", "CA") and in InsertOuEdite ("I", "E")
 * carry the button state and the save mode between NovoCadastro, ClickEditar and the handlers.
 */
using ClosedXML.Excel;
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.NFSe;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using Newtonsoft.Json.Linq;
using SharedVariables;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.Remoting.Messaging;
using System.Security.Policy;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Util = ViewModel.Util;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_produto.xaml
    /// </summary>
    public partial class cad_produto : Window
    {
        /// <summary>
        /// The lookup helpers hold the lists they load, and those lists are bound to the combos.
        /// s_unidC and s_unidU are separate instances, so the purchase unit and use unit combos
        /// each get their own list.
        /// </summary>
        SelectNCM s_NCM = new SelectNCM();
        global::ViewModel.classFoto auxFoto = new global::ViewModel.classFoto();
        SelectCFOP s_cfop = new SelectCFOP();
        global::ViewModel.ClassUpdate Update = new global::ViewModel.ClassUpdate();
        SelectEstoque adj = new SelectEstoque();
        EnviaEmailSSL email = new EnviaEmailSSL();
        SelectMarcas s_marcas = new SelectMarcas();
        SelectEnqIPI s_EnqIPI = new SelectEnqIPI();
        SelectEstoque s_Estoq = new SelectEstoque();
        SelectProduto sProduto = new SelectProduto();
        UpdateTabelas updateTb = new UpdateTabelas();
        SelectCST_ICMS s_ICMS = new SelectCST_ICMS();
        selectUnidades s_unidC = new selectUnidades();
        selectUnidades s_unidU = new selectUnidades();
        SelectCST_IPI s_CST_IPI = new SelectCST_IPI();
        /// <summary>
        /// Brazilian Portuguese culture, kept for formatting and parsing of numbers and currency in
        /// this window.
        /// </summary>
        private System.Globalization.CultureInfo cultura = new System.Globalization.CultureInfo("pt-BR");
        classWebProduto wProduto = new classWebProduto();
        public ObservableCollection<classListaErroNFe> Erros = new ObservableCollection<classListaErroNFe>();
        InsertEstoque insertEstoque = new InsertEstoque();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// app and StrCnn hold the same object: the running Application cast to App.
        /// </summary>
        App app = System.Windows.Application.Current as App;
        App StrCnn = System.Windows.Application.Current as App;

        SelectOrigemProd s_origem = new SelectOrigemProd();
        SelectConfigGerais sConfig = new SelectConfigGerais();
        SelectCST_PIS_COFINS s_PIS = new SelectCST_PIS_COFINS();
        SelectGrupoProduto s_gproduto = new SelectGrupoProduto();

        /// <summary>
        /// CasasDecimais (2) and QtdZerosNumSeq (4) are only defaults. Inicializa overwrites them
        /// from the system configuration, and the currency formats are built from CasasDecimais
        /// after that load.
        /// </summary>
        int Id_Produto = 0, ax_padrao = 0, CasasDecimais = 2, id_serv = 0, forn_padrao = 0,
            IncSequanecia = 0, QtdZerosNumSeq = 4;
        public bool Habilit = false;
        public bool PermirtGerarNovoCodigo = false;
        private bool AtualizarAoSair = false,
            cod_pai = false, UsarCodigoSequecial = false, contem_estrutura = false, ModoLite = false;
        /// <summary>
        /// InsertOuEdite and its product-supplier and product-client variants hold "I" for insert
        /// or "E" for edit. NovoCadastro and ClickEditar set them.
        /// </summary>
        string InsertOuEdite = "", InsertOuEditeProdForne = "",
            InsertOuEditeProdCliente = "", UnidadeUso = "";
        /// <summary>
        /// The default margin type, replaced by margem_venda_tipo from the configuration rows.
        /// </summary>
        string MargemVendaTipo = "CI";


        /// <summary>
        /// These tax fields start as the four-letter text "null", not as a null reference. The
        /// cost, unit and margin fields start as empty strings.
        /// </summary>
        private string prod_origem = "null", cst_ipi = "null", enq_ipi = "null", nfci = "null", cst_pis = "null", cst_cofins = "null",
            cfop_entrada = "null", cfop_saida = "null", modbc = "null", modbcst = "null",
            ind_escala = "null", cnpj_fab = "null", inf_adprod = "null", cst_icms = "null",
            aliq_icms = "null", aliq_icms_redu = "null", cod_barra_princ = "null",
            custo_com_imp = "", custo_sem_imp = "", UnidadeCompra = "", MargemVenda = "",
            TipoCadProd = "";

        int TipoProduto = 0, id_grupo = 0, id_marca = 0;
        string ext_foto = "PNG";
        /// <summary>
        /// The client default sale price as it stood when editing began. ClickEditar records it
        /// only when the product already has client rows.
        /// </summary>
        decimal bckPrecoVendaCliente = 0;

        SelectImpostoPadrao ImpPadrao = new SelectImpostoPadrao();
        SelectCST_PIS_COFINS s_COFINS = new SelectCST_PIS_COFINS();
        SelectClassifProduto s_clasifc = new SelectClassifProduto();
        classWebProdCliente wProdCliente = new classWebProdCliente();
        classWebProdFornecedor wProdForn = new classWebProdFornecedor();
        SelectAuxDiversos sAuxDiversos = new SelectAuxDiversos();
        SelectCodigosServicos s_CodigosServ = new SelectCodigosServicos();
        SelectRegraTribICMS_Resum s_RegraICMS_R = new SelectRegraTribICMS_Resum();

        System.Windows.Media.Imaging.BitmapFrame FotoParaSalvar = null;

        int idObs = 0;
        string Editando = "D";
        string InsertOrEditAtacado = "";

        /// <summary>
        /// Builds the window with the PDV, photo action and restaurant areas hidden. The restaurant
        /// area is shown only when TipoComercio is 2. The wholesale group starts collapsed to
        /// height 321 with its buttons hidden.
        /// </summary>
        public cad_produto()
        {
            InitializeComponent();
            gridObs.Visibility = Visibility.Hidden;
            btnActionFoto.Visibility = Visibility.Hidden;
            gridRestaurante.Visibility = Visibility.Hidden;

            if (SharedVariables.apps.TipoComercio == 2)
                gridRestaurante.Visibility = Visibility.Visible;

            GrupoAtacado.Height = 321;
            BtnsAtacado.Visibility = Visibility.Hidden;

            // Inicializa is async void, so the constructor continues as soon as Inicializa reaches
            // its first await, which is the configuration load.
            Inicializa();
            // In the web version the restore does not happen inside Inicializa. A timer fires once
            // after two seconds and calls Restaurar, which gives the lists posted to the
            // dispatcher time to arrive first.
            if (SharedVariables.apps.VersaoWeb)
            {
                delayRestaurar = new System.Windows.Threading.DispatcherTimer();
                delayRestaurar.Tick += new EventHandler(delayRestaurar_Tick);
                delayRestaurar.Interval = new TimeSpan(0, 0, 2);
                delayRestaurar.Start();
            }
        }

        /// <summary>
        /// Stores the registration type string in TipoCadProd without checking or converting it.
        /// </summary>
        public void TipoCadastro(string Tipo)
        {
            TipoCadProd = Tipo;
        }

        private async void Inicializa()
        {
            // The group SelectionChanged handler is detached while the lists are bound and the
            // indexes reset, so those steps do not trigger it. It is attached again just before
            // the product is restored or the fields are cleared.
            cbxGrupoProd.SelectionChanged -= cbxGrupoProd_SelectionChanged;
            Progress(true);
            Id_Produto = SharedVariables.apps.id_produto;
            GridMenuAba.Width = 0;
            ButtonOpenMenu.Visibility = Visibility.Hidden;

            // The system configuration loads on a worker and is awaited. CasasDecimais,
            // MargemVendaTipo and the other values keep their field defaults until this finishes.
            // With several config rows, the last one decides.
            await System.Threading.Tasks.Task.Run(async () =>
            {
                sAuxDiversos.ConfigSitema = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);

                foreach (global::ViewModel.classConfigSistema c in sConfig.ListConfig)
                {
                    CasasDecimais = c.casas_decimal;
                    MargemVendaTipo = c.margem_venda_tipo;
                    UsarCodigoSequecial = !c.prod_cod_estruturado;
                    QtdZerosNumSeq = c.qtd_zeros_num_seq;

                    // An empty or whitespace-only csc_token turns on ModoLite. A later row cannot
                    // turn it back off, because nothing sets the flag to false.
                    if (string.IsNullOrEmpty(c.csc_token.Trim()))
                        ModoLite = true;
                }

                // Version type "L" also forces ModoLite, whatever the configuration rows hold.
                if (SharedVariables.apps.TipoVersao.Equals("L"))
                    ModoLite = true;
            });

            // Only the preferred regional configurations are read. Each one overwrites the PDV
            // area visibility, so with several preferred entries the last one decides.
            foreach (global::ViewModel.ListConfigRegionais c in global::ViewModel.appr.ListConfigSQLite.Where(x => x.preferencial.Equals("S")))
            {
                if (c.habilit_pdv.Equals("S"))
                    gridPDV.Visibility = Visibility.Visible;
                else
                    gridPDV.Visibility = Visibility.Hidden;
            }

            // CRT 2 or 3 labels the field "CST ICMS", and any other positive CRT labels it "CSOSN
            // ICMS". With CRT 0 or below, the label keeps its XAML text.
            if (SharedVariables.apps.CRT > 0)
            {
                if (SharedVariables.apps.CRT == 3 || SharedVariables.apps.CRT == 2)
                    txtIcms.Text = "CST ICMS";
                else
                    txtIcms.Text = "CSOSN ICMS";
            }

            // The default taxes load on their own thread and nobody waits for them. ConfigImpostos
            // checks ListImpPadrao for null, so it fills nothing if it runs before this load has
            // finished.
            new Thread(async () =>
            {
                await ImpPadrao.BuscaImpPadrao(SharedVariables.apps.StrConn);
            }).Start();

            if (SharedVariables.apps.VersaoWeb)
            {
                // Each lookup is posted to the UI dispatcher from a short-lived thread. The async
                // lambda then runs on the UI thread and binds the combo when its query completes.
                // The order in which the combos fill is not fixed.
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxUniCompra.ItemsSource = await s_unidC.ListaUnidades(SharedVariables.apps.StrConn);
                    }));
                }).Start();
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxUniUso.ItemsSource = await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
                    }));
                }).Start();
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxMarca.ItemsSource = await s_marcas.ListaMarcas(SharedVariables.apps.StrConn);
                    }));
                }).Start();
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxTipoProd.ItemsSource = await s_clasifc.ListaClassificacaoProduto(SharedVariables.apps.StrConn);
                        cbxTipoProd.SelectedIndex = -1;
                        // For RamoAtividade "C", classification id 3 is selected here once its
                        // list arrives. The loop further down only sees the items that are already
                        // bound at that moment.
                        if (SharedVariables.apps.RamoAtividade.Equals("C"))
                            cbxTipoProd.SelectedItem = cbxTipoProd.Items.Cast<classClassificacaoProd>().FirstOrDefault(x => x.id == 3);
                    }));
                }).Start();
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxGrupoProd.ItemsSource = await s_gproduto.ListaGrupo(SharedVariables.apps.StrConn, "");
                        cbxGrupoProd.SelectedIndex = -1;
                    }));
                }).Start();
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxOrigem.ItemsSource = await s_origem.ListaOrigemProd(SharedVariables.apps.StrConn);
                    }));
                }).Start();
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxCST_IPI.ItemsSource = await s_CST_IPI.ListaCST_IPI(SharedVariables.apps.StrConn, 99);
                    }));
                }).Start();
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxCST_PIS.ItemsSource = await s_PIS.ListaCST_PIS_COFINS(SharedVariables.apps.StrConn);
                    }));
                }).Start();
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxCST_Cofins.ItemsSource = await s_COFINS.ListaCST_PIS_COFINS(SharedVariables.apps.StrConn);
                    }));
                }).Start();
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxEstoqPadrao.ItemsSource = await s_Estoq.ListaAx(SharedVariables.apps.StrConn);
                        // For RamoAtividade "C", the stock with id_ax 1 becomes the default as
                        // soon as the stock list arrives.
                        if (SharedVariables.apps.RamoAtividade.Equals("C"))
                            cbxEstoqPadrao.SelectedItem = cbxEstoqPadrao.Items.Cast<global::ViewModel.classAlmoxarifado>().FirstOrDefault(x => x.id_ax == 1);
                    }));
                }).Start();

                // These resets run right after the threads are started. A combo whose items have
                // not arrived yet is simply left with nothing selected.
                cbxGrupoProd.SelectedIndex = -1;
                cbxTipoProd.SelectedIndex = -1;
                cbxOrigem.SelectedIndex = -1;
                cbxCST_IPI.SelectedIndex = -1;
                cbxCST_PIS.SelectedIndex = -1;
                cbxCST_Cofins.SelectedIndex = -1;
            }
            else
            {
                // Desktop path: each list is awaited in turn, so every combo below is bound to a
                // fully loaded list.
                await s_unidC.ListaUnidades(SharedVariables.apps.StrConn);
                await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
                await s_marcas.ListaMarcas(SharedVariables.apps.StrConn);
                await s_clasifc.ListaClassificacaoProduto(SharedVariables.apps.StrConn);
                await s_gproduto.ListaGrupo(SharedVariables.apps.StrConn, "");
                await s_origem.ListaOrigemProd(SharedVariables.apps.StrConn);
                await s_CST_IPI.ListaCST_IPI(SharedVariables.apps.StrConn, 99);
                await s_PIS.ListaCST_PIS_COFINS(SharedVariables.apps.StrConn);
                await s_COFINS.ListaCST_PIS_COFINS(SharedVariables.apps.StrConn);
                await s_Estoq.ListaAx(SharedVariables.apps.StrConn);
                // The quantity discount (wholesale) rows for the current product are loaded in
                // ascending order through the dispatcher, without waiting for them.
                new Thread(() =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        GridAtacado.ItemsSource = await sProduto.BuscaDescontoPorQuantidade(SharedVariables.apps.StrConn, Id_Produto, "ASC");
                    }));
                }).Start();

                cbxUniCompra.ItemsSource = s_unidC.ListUnidades;
                cbxUniUso.ItemsSource = s_unidU.ListUnidades;
                cbxMarca.ItemsSource = s_marcas.ListMarcas;
                cbxTipoProd.ItemsSource = s_clasifc.ListClassificacao;
                cbxGrupoProd.ItemsSource = s_gproduto.ListGrupo;
                cbxOrigem.ItemsSource = s_origem.ListOrigemProd;
                cbxCST_IPI.ItemsSource = s_CST_IPI.ListCST_IPI;
                cbxCST_PIS.ItemsSource = s_PIS.ListCST_PIS_COFINS;
                cbxCST_Cofins.ItemsSource = s_COFINS.ListCST_PIS_COFINS;
                cbxEstoqPadrao.ItemsSource = s_Estoq.ListAx;

                cbxGrupoProd.SelectedIndex = -1;
                cbxTipoProd.SelectedIndex = -1;
                cbxOrigem.SelectedIndex = -1;
                cbxCST_IPI.SelectedIndex = -1;
                cbxCST_PIS.SelectedIndex = -1;
                cbxCST_Cofins.SelectedIndex = -1;

                // The spinner closes here only on the desktop path. The web path closes it in
                // delayRestaurar_Tick after Restaurar.
                Progress(false);
            }
            // The format is "C" plus the configured number of decimals. For example, CasasDecimais
            // 3 gives "C3", currency with three decimal places.
            edtCustoComImp.FormatString = "C" + CasasDecimais;
            edtCustoSemImp.FormatString = "C" + CasasDecimais;
            edtVlrVenda.FormatString = "C" + CasasDecimais;
            edtVlrVendaPadraoC.FormatString = "C" + CasasDecimais;
            edtCustoPadraoF.FormatString = "C" + CasasDecimais;
            edtVlrVendaAvista.FormatString = "C" + CasasDecimais;

            // For RamoAtividade "C", classification id 3 and stock 1 are selected and both combos
            // are locked. For any other value both combos stay editable and the cash price area is
            // hidden.
            if (SharedVariables.apps.RamoAtividade.Equals("C"))
            {
                foreach (classClassificacaoProd c in cbxTipoProd.Items)
                {
                    if (c.id == 3)
                    {
                        cbxTipoProd.SelectedItem = c;
                        break;
                    }
                }
                cbxTipoProd.IsEnabled = false;

                foreach (global::ViewModel.classAlmoxarifado c in cbxEstoqPadrao.Items)
                {
                    if (c.id_ax == 1)
                    {
                        cbxEstoqPadrao.SelectedItem = c;
                        break;
                    }
                }
                cbxEstoqPadrao.IsEnabled = false;
            }
            else
            {
                cbxTipoProd.IsEnabled = true;
                cbxEstoqPadrao.IsEnabled = true;
                gridVlrAvista.Visibility = Visibility.Hidden;
            }

            cbxGrupoProd.SelectionChanged += cbxGrupoProd_SelectionChanged;
            // A positive product id means an existing product. The desktop path restores it here,
            // and the web path leaves it to the timer. Id 0 clears the fields for a blank form.
            if (Id_Produto > 0)
            {
                if (!SharedVariables.apps.VersaoWeb)
                {
                    await Restaurar(Id_Produto);
                    Progress(false);
                }
            }
            else
            {
                LimpaCampos();
            }

            // The shared NovoCadastro flag is reset before it is acted on, so it opens one new
            // registration only once.
            if (SharedVariables.apps.NovoCadastro)
            {
                SharedVariables.apps.NovoCadastro = false;
                NovoCadastro();
            }
        }

        /// <summary>
        /// Stops the timer first, so the restore runs once and not every two seconds. It restores
        /// the product even when Id_Produto is 0, then closes the spinner.
        /// </summary>
        private async void delayRestaurar_Tick(object sender, EventArgs e)
        {
            delayRestaurar.Stop();
            await Restaurar(Id_Produto);
            Progress(false);
        }

        /// <summary>
        /// Shows the loader, fetches the stored photo for Id_Produto and puts it in myFoto. When no
        /// photo comes back, it shows the packaged "no photo" image. The work is posted from a
        /// background thread to the dispatcher, so the image controls are only touched on the UI
        /// thread.
        /// </summary>
        private void CarregaFoto()
        {
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;

                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(async () =>
                {
                    LoaderImage.Visibility = Visibility.Visible;
                    myFoto.Source = await auxFoto.SelectFoto(Id_Produto, SharedVariables.apps.StrConn);
                    if (myFoto.Source == null)
                    {
                        BitmapImage imageB = new BitmapImage();
                        imageB.BeginInit();
                        imageB.UriSource = new Uri("pack://application:,,,/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute);
                        imageB.EndInit();
                        myFoto.Source = imageB;
                    }
                    LoaderImage.Visibility = Visibility.Hidden;
                })); ;
            }).Start();
        }

        /// <summary>
        /// Clicking the status switch flips it between Ativo (knob right, green) and Inativo (knob
        /// left, grey). This only works while the form is editable. The knob alignment is the state
        /// itself, since the branch is chosen by reading it.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!Habilit)
                return;

            if (Toggle.HorizontalAlignment == System.Windows.HorizontalAlignment.Left)
            {
                Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Status.Text = "Ativo";
                Fundo.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 137, 6));
            }
            else
            {
                Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                Status.Text = "Inativo";
                Fundo.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 126, 126, 126));
            }
        }

        /// <summary>
        /// Sets the switch from a stored status code: "A" shows it as active, and any other value
        /// shows it as inactive.
        /// </summary>
        private void ProdutoAtivo(string _Status)
        {
            if (_Status.Equals("A"))
            {
                Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Status.Text = "Ativo";
                Fundo.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 137, 6));
            }
            else
            {
                Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                Status.Text = "Inativo";
                Fundo.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 126, 126, 126));
            }
        }

        /// <summary>
        /// A Tag of "D" marks the add button as disabled. NovoCadastro checks the same Tag again,
        /// because it can also be called directly.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D"))
                return;
            NovoCadastro();
        }

        /// <summary>
        /// Fills the tax fields from the default tax rows. Rows are applied in list order until one
        /// has utilizar false, and the loop stops there, so a later usable row overwrites an
        /// earlier one. The PIS, COFINS and IPI combos are set by matching codigo against the row's
        /// codes, and the CFOP and IPI framing descriptions come from fresh queries. Any exception
        /// is sent by error email and the user sees a generic message.
        /// </summary>
        public async void ConfigImpostos()
        {
            try
            {
                ClassImpostoPadrao imp = null;
                if (ImpPadrao.ListImpPadrao != null)
                    foreach (ClassImpostoPadrao item in ImpPadrao.ListImpPadrao)
                    {
                        imp = item;

                        if (!item.utilizar)
                            break;

                        edtEXTIPI.Text = imp.extipi;
                        edtCSTDesc.Tag = item.cst_icms;
                        edtCSTDesc.Text = item.cst_icms + " - " + item.desc_cst;

                        if (s_PIS.ListCST_PIS_COFINS != null)
                        {
                            foreach (classCST_PIS_COFINS c in s_PIS.ListCST_PIS_COFINS)
                            {
                                if (c.codigo.Equals(item.cst_pis))
                                {
                                    cbxCST_PIS.SelectedItem = c;
                                    break;
                                }
                            }
                        }
                        if (s_COFINS.ListCST_PIS_COFINS != null)
                        {
                            foreach (classCST_PIS_COFINS c in s_COFINS.ListCST_PIS_COFINS)
                            {
                                if (c.codigo.Equals(item.cst_cofins))
                                {
                                    cbxCST_Cofins.SelectedItem = c;
                                    break;
                                }
                            }
                        }
                        if (s_CST_IPI.ListCST_IPI != null)
                        {
                            foreach (classCST_IPI c in s_CST_IPI.ListCST_IPI)
                            {
                                if (c.codigo.Equals(item.cst_ipi))
                                {
                                    cbxCST_IPI.SelectedItem = c;
                                    break;
                                }
                            }
                        }

                        cbxModBC.SelectedIndex = imp.modbc;
                        cbxModBCST.SelectedIndex = imp.modbcst;

                        edtAliqReduBC.Text = imp.predbc.ToString();

                        edtAliqCerdICMS.Text = imp.pcredsn.ToString();

                        edtMVA.Text = imp.pmvast.ToString();

                        edtAliqICMSST.Text = imp.picmsst.ToString();

                        edtAliqICMsReduST.Text = imp.predbcst.ToString();

                        //CFOP
                        edtCFOPDescImpNFe.Text = "";
                        // The entry CFOP is looked up with direction "E". A null entry ends the
                        // scan. A code only counts when it equals the default and is above zero,
                        // so a default of 0 leaves the fields blank.
                        await s_cfop.ListaCFOP(SharedVariables.apps.StrConn, item.cfop_entrada.ToString(), "", "E", false);
                        foreach (classCFOP i in s_cfop.ListCFOP)
                        {
                            if (i == null)
                            {
                                break;
                            }
                            if (i.codigo == item.cfop_entrada && i.codigo > 0)
                            {
                                edtCFOPCodImpNFe.Text = item.cfop_entrada.ToString();
                                // Long descriptions are cut to fit the field. A 100-character text
                                // becomes its first 85 characters plus "...". The full text goes
                                // to txtCFOP_Entrada.
                                if (i.descricao.Length > 85)
                                    edtCFOPDescImpNFe.Text = i.descricao.Substring(0, 85) + "...";
                                else
                                    edtCFOPDescImpNFe.Text = i.descricao;
                                txtCFOP_Entrada.Text = i.descricao;
                                break;
                            }
                        }

                        // The exit CFOP works the same way, with direction "S" and a 57-character
                        // cut. Each non-matching entry before a match clears the description, so
                        // if nothing matches it ends up empty while the code field keeps its
                        // earlier text.
                        await s_cfop.ListaCFOP(SharedVariables.apps.StrConn, item.cfop_saida.ToString(), "", "S", false);
                        foreach (classCFOP i in s_cfop.ListCFOP)
                        {
                            if (i == null)
                            {
                                break;
                            }
                            if (i.codigo == item.cfop_saida && i.codigo > 0)
                            {
                                edtCFOPCodSaida.Text = item.cfop_saida.ToString();
                                if (i.descricao.Length > 57)
                                    edtCFOPDesc.Text = i.descricao.Substring(0, 57) + "...";
                                else
                                    edtCFOPDesc.Text = i.descricao;
                                txtCFOP_Saida.Text = i.descricao;
                                break;
                            }
                            else
                            {
                                edtCFOPDesc.Text = "";
                            }
                        }


                        // Each framing entry either writes both IPI framing fields or clears them,
                        // so the entry that comes last in the list decides what stays.
                        // Descriptions over 50 characters are cut to 50 plus "...".
                        await s_EnqIPI.ListaEnqIPI(SharedVariables.apps.StrConn, item.enq_ipi, "");
                        foreach (classEnqIPI c in s_EnqIPI.ListEnqIPI)
                        {
                            if (c != null)
                            {
                                if (item.enq_ipi == c.codigo)
                                {
                                    edtCodEnqIpi.Text = c.codigo;
                                    if (c.descricao.Length > 50)
                                    {
                                        edtDescEnqIPI.Text = c.descricao.Substring(0, 50) + "...";
                                    }
                                    else
                                    {
                                        edtDescEnqIPI.Text = c.descricao;
                                    }
                                }
                                else
                                {
                                    edtCodEnqIpi.Text = "";
                                    edtDescEnqIPI.Text = "";
                                }
                            }
                            else
                            {
                                edtCodEnqIpi.Text = "";
                                edtDescEnqIPI.Text = "";
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                email.EnviaErro("Cadastro de Produto - ConfigImpostos()", ex.ToString());
                System.Windows.MessageBox.Show("Houve um erro ao configurar os impostos.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Only works when adding is allowed and the form is not already being edited. It switches
        /// to insert mode, moves to the first tab and enables the fields. It marks add, stock,
        /// buy-barcode, supplier and client actions as "D" (disabled) and cancel as "CA".
        /// </summary>
        public async void NovoCadastro()
        {
            if (imgAdd.Tag.Equals("D"))
                return;

            if (!Habilit)
            {
                Habilit = true;
                myTab.SelectedIndex = 0;
                InsertOuEdite = "I";
                InsertOuEditeProdCliente = "I";
                Habilitado(true);
                imgBuscaBarra.Tag = "D";

                TipTitulo.Text = "Novo Cadastro";
                TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

                imgEstoq.Tag = "D";
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
                imgAddForn.Tag = "D";
                imgAddCliente.Tag = "D";

                LimpaCampos();
                edtCodigoC.Text = "";
                edtCodigoF.Text = "";

                // Supplier and client links from the product shown before are cleared, so they are
                // not saved with the new product.
                if (sProduto.ListProdForn != null)
                    sProduto.ListProdForn.Clear();

                if (sProduto.ListProdCliente != null)
                    sProduto.ListProdCliente.Clear();

                // ConfigImpostos is async void, so the default taxes fill in while the rest of
                // this method goes on.
                ConfigImpostos();
                // Wholesale pricing stays off and locked for a new product. The discount grid is
                // requested with product id -1 instead of Id_Produto.
                chkAtacado.IsChecked = false;
                chkAtacado.IsEnabled = false;
                txtAtacado.FontWeight = FontWeights.Normal;
                GridAtacado.ItemsSource = await sProduto.BuscaDescontoPorQuantidade(SharedVariables.apps.StrConn, -1, "ASC");
            }
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;
            ClickEditar();
        }

        /// <summary>
        /// Switches an existing product into edit mode, if editing is allowed and the form is not
        /// already editable. Client and supplier links that already exist are marked "E" so the
        /// save updates them, and the current client default price is kept in bckPrecoVendaCliente.
        /// A null list sets "I". A list that is present but empty leaves the earlier mode
        /// unchanged.
        /// </summary>
        public void ClickEditar()
        {
            if (imgEditar.Tag.Equals("D"))
                return;

            if (!Habilit)
            {
                if (sProduto.ListProdCliente != null)
                {
                    if (sProduto.ListProdCliente.Count > 0)
                    {
                        InsertOuEditeProdCliente = "E";
                        bckPrecoVendaCliente = edtVlrVendaPadraoC.Value.Value;
                    }
                }
                else
                {
                    InsertOuEditeProdCliente = "I";
                }

                if (sProduto.ListProdForn != null)
                {
                    if (sProduto.ListProdForn.Count > 0)
                        InsertOuEditeProdForne = "E";
                }
                else
                {
                    InsertOuEditeProdForne = "I";
                }

                InsertOuEdite = "E";
                Habilit = true;
                Habilitado(true);
                // When wholesale pricing is on, the group grows from 321 to 392 to show its action
                // buttons. The checkbox is unlocked in either case.
                if (chkAtacado.IsChecked.Value)
                {
                    GrupoAtacado.Height = 392;
                    BtnsAtacado.Visibility = Visibility.Visible;
                }
                chkAtacado.IsEnabled = true;

                // The quantity in stock stays read-only while editing, so this form cannot change
                // it.
                Util.TrocaCor(edtEmEstoque, false);
                edtEmEstoque.IsReadOnly = true;
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

                // Add is disabled while editing, and cancel switches to "CA" so it discards the
                // edit.
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
            }
        }
    }
}
