/*
 * Builds the NF-e window in code instead of from markup. Each field holds one control, and
 * InitializeComponent creates it (mostly through Cria, which sets its Name) and hooks its event
 * handlers. MontaLayout, called at the end of InitializeComponent, then places those same objects
 * into panels, grids and tabs. InitializeComponent must therefore run before any field is read.
 * Small static helpers (Add, Pos, Campo, Abaixo, Botao, Texto, Dica, Aba) build the repeated
 * pieces: a captioned input, an icon button, a tool tip, a tab. Tab indexes, grid column indexes
 * and combo list indexes all follow the order in which things are added here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static EvreVik.Custom_Control.ColunaGrade;

namespace EvreVik
{
    public partial class cadNFe
    {
        /// <summary>
        /// Refers to the window itself once InitializeComponent has run, and is null before that.
        /// </summary>
        internal cadNFe cadNFEtela;
        internal Grid grid;
        internal TextBox edtBusca;
        internal Button btnPesquisa;
        internal DataGrid GridNFe;
        internal ContextMenu gridOpcNFe;
        internal MenuItem mnCancelNF4_0;
        internal Image imgMnCancelaNfe;
        internal MenuItem mncartaCorrecao;
        internal Image imgMnCarta;
        internal MenuItem mnImpCartaCorrecao;
        internal Image imgMnImpCarta;
        internal MenuItem mnVisualizarXML;
        internal Image imgMnXML;
        internal MenuItem mnReservarNumero;
        internal Image imgNumeroReserv;
        internal ListView myErros;
        internal Grid gdBarraStatus;
        internal TextBlock txtAmb;
        internal StackPanel gridBotoes;
        internal Button btnAdd;
        internal Image imgAdd;
        internal TextBlock TipTitulo;
        internal TextBlock TipDetalhe;
        internal Button btnEditar;
        internal Image imgEditar;
        internal Button btnOk;
        internal Image imgOk;
        internal Button btnCancelar;
        internal TextBlock TipTilCancelar;
        internal TextBlock TipDetalheCalcelar;
        internal Image imgCancelar;
        internal Button btnAtualizar;
        internal Image imgAtualizar;
        internal Button btnXML;
        internal Image imgXML;
        internal Button btnEmail;
        internal Image imgEmail;
        internal Button btnEnvNFe;
        internal Image imgEnv;
        internal Button btnImprimir;
        internal Image imgImprimir;
        internal TextBox edtNNFiscal;
        internal TextBox edtNSerie;
        internal TextBox edtChave;
        internal TextBox edtCliente;
        internal ComboBox cbxCliente;
        internal TextBlock txtAjuda;
        internal Grid GridCliente;
        internal Button btnAtulizarCliente;
        internal Image imgCadTipo;
        internal ComboBox cbxTipoNf;
        internal ComboBox cbxTipoFinalidade;
        /// <summary>
        /// A TextBlock despite its name; it shows myMsgCFOP while the CFOP code is empty and wraps
        /// at 420 pixels.
        /// </summary>
        internal TextBlock GridCfop;
        internal TextBox edtCFOPCod;
        internal TextBlock txtcfop;
        internal Button _btnCFOP;
        internal DatePicker cbxDtEmisao;
        internal DatePicker cbxDataSaida;
        internal Xceed.Wpf.Toolkit.TimePicker cbxHora;
        internal TextBox edtCPFCNPJ;
        internal TextBox edtCidade;
        internal TextBox edtUF_dest;
        internal TextBox edtSituacao;
        internal Image imgSituacao;
        internal TextBox edtNatOper;
        internal TabControl TabControlPoduto;
        internal TextBox edtPesqProd;
        internal TextBlock TextAjudaCod;
        internal TextBlock TextAjudaDesc;
        internal Grid LoaderImage;
        internal EvreVik.Custom_Control.ProgressLoader Loader;
        internal Image myFoto;
        internal Button btnBuscaProd;
        internal Image imgAddProd;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtQtd;
        internal Button btnCalcQtd;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtValor;
        internal Button btnCalcValor;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtDesconto;
        internal Button btnCalcDesconto;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtTotal;
        internal Button btnTotal;
        internal DataGrid GridProduto;
        internal ContextMenu gridMenu;
        internal MenuItem DetalheProduto;
        internal MenuItem mnExcluir;
        internal ComboBox cbxTipFrete;
        internal Button btnLocalEntrega;
        internal Image imgEntrega;
        internal Button btnRetirada;
        internal Image imgRetirada;
        internal TabControl TabInfoTransport;
        internal ComboBox cbxTrans;
        internal Button btnAtTrans;
        internal TextBox edtCidade_TR;
        internal TextBox edtUF_TR;
        internal TextBox edtCPFCNPJ_TR;
        internal TextBox edtTransIE;
        internal TextBox edtxEnder;
        internal TabItem TabInfoVolume;
        internal DataGrid GridVolumes;
        internal ContextMenu gridMenuVol;
        internal MenuItem mnAddVolume;
        internal Image mnImgAddVol;
        internal MenuItem mnEditarVolume;
        internal Image mnImgEdtVol;
        internal MenuItem mnExcluirVolume;
        internal Image mnImgExcluirVolume;
        internal Button btnAddVolGrid;
        internal TextBox edtPlaca;
        internal ComboBox cbxUF;
        internal TextBox edtRNTRC;
        internal TextBox edtBCFrete;
        internal TextBox edtAliquota;
        internal TextBox edtValServiso;
        internal TextBox edtICMSRetido;
        internal Grid PainelVolume;
        internal TextBox edtQtdVolume;
        internal TextBox edtPesoBruto;
        internal TextBox edtMarca;
        internal ComboBox cbxEmbalagem;
        internal TextBox edtPesoLiquido;
        internal TextBox edtNumVolume;
        internal Button btnAddVolume;
        internal Image imgAddVolume;
        internal Button btnEditarVolume;
        internal Image imgEditarVolume;
        internal Button btnOkVolume;
        internal Image imgOkVolume;
        internal Button btnCancVolume;
        internal Image imgCancVolume;
        internal TextBox edtRepresentante;
        internal Button btnAddExcluirRep;
        internal Image imgAddExcluirRep;
        internal TextBlock txtTipTitulo;
        internal TextBlock txtTipMsg;
        internal TextBox edtComissao;
        internal TextBox edtValorOrignal;
        internal TextBox edtDescTitulo;
        internal TextBox edtValLiq;
        internal Button btnCalcTitulo;
        internal Image imgAddTitulo;
        internal TextBlock txtBtnAdd;
        internal DataGrid GridTitulo;
        internal ContextMenu gridMenuDuplicata;
        internal MenuItem DetalheDuplicata;
        internal MenuItem mnExcluirDup;
        /// <summary>
        /// Created with new instead of Cria, so it has no Name. It is added to GridTitulo before
        /// any other column, which makes it column 0.
        /// </summary>
        internal DataGridTemplateColumn columGerarBoleto;
        internal TextBox edtEmailDest;
        internal Button btnAtualEmail;
        internal Image imgAtuaEmail;
        internal TextBox edtDestFone;
        internal ComboBox cbxIndPresenca;
        internal ComboBox cbxIndFinal;
        internal TextBox edtPesqChave;
        internal Button btnBuscaChave;
        internal Image imgAddChave;
        internal Button btnShowListaChave;
        internal TextBox edtInfoComple;
        internal TextBox edtInfoFisco;
        internal Grid OpenListaChave;
        /// <summary>
        /// Every Button inside this list routes its Click to btnExcluirChave_Click, which deletes
        /// the referenced key the Button stands for.
        /// </summary>
        internal ListBox myListChaves;
        internal TextBox edtBCICMS;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtTDesconto;
        internal Button btnCalcDesctoGeral;
        internal TextBox edtValICMS;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtFrete;
        internal Button btnCalcFrete;
        internal TextBox edtICMS_ST;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtSeguro;
        internal Button btnCalcSeguro;
        internal TextBox edtValICMS_ST;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtOutrasDesp;
        internal Button btnCalcOutrasDesp;
        internal StackPanel gridIPI_Normal;
        internal TextBox edtValIPI;
        internal StackPanel gridIPI_Devolvido;
        internal TextBox edtValIPIDevol;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtValorICMSDeson;
        internal Button btnValorICMSDeson;
        internal TextBox edtValTotProd;
        internal TextBox edtValTotNota;
        internal TextBox edtValTotII;
        internal TextBox edtValTotPIS;
        internal TextBox edtValTotCOFINS;
        internal TextBox edtValTotCredICMS;
        internal TextBox edtValTotTributos;
        internal TextBox edtValRetPis;
        internal TextBox edtValRetCofins;
        internal TextBox edtValIRRF;
        internal TextBox edtValRetIRRF;
        internal TextBox edtValPrevSocial;
        internal TextBox edtValRetPrevSocial;
        internal TextBox edtValCSLL;
        internal TextBox edtvFCPUFDest;
        internal TextBox edtICMS_UF_Dest;
        internal TextBox edtICMS_UF_Remet;
        /// <summary>
        /// The overlay that spans the whole window at z-index 100; its content is LoadingRect.
        /// </summary>
        internal Grid CarregaProgresBar;
        internal Button btnAddChave;
        internal Button btnAddProduto;
        internal Button btnAdvanced_Calc;
        internal Button btnBuscarImposto;
        internal Button btnCPF_CNPJ;
        internal Button btnCalcTotalNota;
        internal Button btnDevolucao;
        internal Button btnExcluirNFe;
        internal Button btnImpBoleto;
        internal Button btnMySelecionarDestinatario;
        internal Button btnOpenConhecimento;
        internal Button btnRetornoMercadorias;
        internal TabItem TabProdManual;
        internal TextBox edtPerDesc;
        internal ComboBox cbxPerfilFiscal;
        internal TextBlock txtNomeCfop;
        internal TextBlock txtNumPedido;
        internal TextBlock txtMessage1;
        internal TextBlock txtMessageStatus;
        internal Grid nDest;
        internal TextBlock nforum;
        internal TextBlock nfilial;
        internal TextBlock nfilial2;
        internal ComboBox cbxTipoNota;
        internal TabItem TabFrete;
        internal GroupBox BoxFrete;
        internal ComboBox txtTipoFrete;
        internal TextBox edtValorFrete;
        internal CheckBox chkFreteGratis;
        internal TextBlock txtIdentVolume;
        internal TextBox autoMarca;
        internal TextBox autoEspecie;
        internal TabItem TabCobranca;
        internal ComboBox cbxFormaPagto;
        internal TextBox edtTotalTitulos;
        internal DataGrid dgvDuplicata;
        internal DataGrid dgvServico;
        /// <summary>
        /// Container of the Totais group box below the tabs, so its visibility and size act on the
        /// whole totals block.
        /// </summary>
        internal Grid varsp2;
        /// <summary>
        /// Semi-transparent black fill of the overlay, set in MontaLayout.
        /// </summary>
        internal System.Windows.Shapes.Rectangle LoadingRect;

        /// <summary>
        /// The window declares the markup connector interfaces (cadNFe.Volumes.cs), but no markup
        /// is loaded for it: InitializeComponent creates each control and wires its handlers, so
        /// there is no connection id to hand a target to.
        /// </summary>
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
        }

        /// <summary>
        /// Also empty. The only style handlers are the EventSetters that InitializeComponent puts
        /// into the resources of myErros and myListChaves, so no connection id ever arrives here.
        /// </summary>
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
        }

        /// <summary>
        /// Uses the parameterless constructor and sets Name. Setting Name in code does not register
        /// the element in a name scope, so FindName on the window will not return it; the fields
        /// are the way to reach the controls.
        /// </summary>
        private static T Cria<T>(string nome) where T : FrameworkElement, new()
        {
            return new T { Name = nome };
        }

        /// <summary>
        /// Builds the controls and wires their handlers in code. Several handlers are shared:
        /// edtMarca and edtNumVolume use edtPesoBruto_LostFocus, and btnCancelar calls
        /// btnExcluir_Click. Context menu items
        /// appear in the order they are added. The first item of the product menu and the
        /// information tab control are unnamed locals, so no field reaches them.
        /// </summary>
        public void InitializeComponent()
        {
            cadNFEtela = this;
            Name = "cadNFEtela";

            grid = Cria<Grid>("grid");
            Content = grid;

            edtBusca = Cria<TextBox>("edtBusca");
            edtBusca.KeyUp += new KeyEventHandler(edtBusca_KeyUp);

            btnPesquisa = Cria<Button>("btnPesquisa");
            btnPesquisa.Click += new RoutedEventHandler(btnpesquisa_Click);

            GridNFe = Cria<DataGrid>("GridNFe");
            GridNFe.PreviewMouseWheel += new MouseWheelEventHandler(GridNFe_PreviewMouseWheel);
            GridNFe.SelectionChanged += new SelectionChangedEventHandler(GridNFe_SelectionChanged);
            GridNFe.ContextMenuOpening += new ContextMenuEventHandler(GridNFe_ContextMenuOpening);

            gridOpcNFe = Cria<ContextMenu>("gridOpcNFe");

            mnCancelNF4_0 = Cria<MenuItem>("mnCancelNF4_0");
            mnCancelNF4_0.Click += new RoutedEventHandler(Cancela_Nfe);
            imgMnCancelaNfe = Cria<Image>("imgMnCancelaNfe");
            mnCancelNF4_0.Icon = imgMnCancelaNfe;

            mncartaCorrecao = Cria<MenuItem>("mncartaCorrecao");
            mncartaCorrecao.Click += new RoutedEventHandler(cartaCorrecao_Click);
            imgMnCarta = Cria<Image>("imgMnCarta");
            mncartaCorrecao.Icon = imgMnCarta;

            mnImpCartaCorrecao = Cria<MenuItem>("mnImpCartaCorrecao");
            mnImpCartaCorrecao.Click += new RoutedEventHandler(mnImpCartaCorrecao_Click);
            imgMnImpCarta = Cria<Image>("imgMnImpCarta");
            mnImpCartaCorrecao.Icon = imgMnImpCarta;

            mnVisualizarXML = Cria<MenuItem>("mnVisualizarXML");
            mnVisualizarXML.Click += new RoutedEventHandler(mnVisualizarXML_Click);
            imgMnXML = Cria<Image>("imgMnXML");
            mnVisualizarXML.Icon = imgMnXML;

            mnReservarNumero = Cria<MenuItem>("mnReservarNumero");
            mnReservarNumero.Click += new RoutedEventHandler(mnReservarNumero_Click);
            imgNumeroReserv = Cria<Image>("imgNumeroReserv");
            mnReservarNumero.Icon = imgNumeroReserv;

            gridOpcNFe.Items.Add(mnCancelNF4_0);
            gridOpcNFe.Items.Add(mncartaCorrecao);
            gridOpcNFe.Items.Add(mnImpCartaCorrecao);
            gridOpcNFe.Items.Add(mnVisualizarXML);
            gridOpcNFe.Items.Add(mnReservarNumero);
            GridNFe.ContextMenu = gridOpcNFe;

            myErros = Cria<ListView>("myErros");
            myErros.MouseDoubleClick += new MouseButtonEventHandler(myErros_MouseDoubleClick);
            var estiloBotaoErros = new Style(typeof(Button));
            estiloBotaoErros.Setters.Add(new EventSetter(Button.ClickEvent, new RoutedEventHandler(Button_Click)));
            myErros.Resources.Add(typeof(Button), estiloBotaoErros);

            gdBarraStatus = Cria<Grid>("gdBarraStatus");

            txtAmb = Cria<TextBlock>("txtAmb");
            txtAmb.MouseUp += new MouseButtonEventHandler(txtAmb_MouseUp);

            gridBotoes = Cria<StackPanel>("gridBotoes");

            btnAdd = Cria<Button>("btnAdd");
            btnAdd.Click += new RoutedEventHandler(btnAdd_Click);
            imgAdd = Cria<Image>("imgAdd");
            TipTitulo = Cria<TextBlock>("TipTitulo");
            TipDetalhe = Cria<TextBlock>("TipDetalhe");

            btnEditar = Cria<Button>("btnEditar");
            btnEditar.Click += new RoutedEventHandler(btnEditar_Click);
            imgEditar = Cria<Image>("imgEditar");

            btnOk = Cria<Button>("btnOk");
            btnOk.Click += new RoutedEventHandler(btnOk_Click);
            imgOk = Cria<Image>("imgOk");

            btnCancelar = Cria<Button>("btnCancelar");
            btnCancelar.Click += new RoutedEventHandler(btnExcluir_Click);
            TipTilCancelar = Cria<TextBlock>("TipTilCancelar");
            TipDetalheCalcelar = Cria<TextBlock>("TipDetalheCalcelar");
            imgCancelar = Cria<Image>("imgCancelar");

            btnAtualizar = Cria<Button>("btnAtualizar");
            btnAtualizar.Click += new RoutedEventHandler(btnAtualizar_Click);
            imgAtualizar = Cria<Image>("imgAtualizar");

            btnXML = Cria<Button>("btnXML");
            btnXML.Click += new RoutedEventHandler(btnXML_Click);
            imgXML = Cria<Image>("imgXML");

            btnEmail = Cria<Button>("btnEmail");
            btnEmail.Click += new RoutedEventHandler(btnEML_Click);
            imgEmail = Cria<Image>("imgEmail");

            btnEnvNFe = Cria<Button>("btnEnvNFe");
            btnEnvNFe.Click += new RoutedEventHandler(btnEnvNFe_Click);
            imgEnv = Cria<Image>("imgEnv");

            btnImprimir = Cria<Button>("btnImprimir");
            btnImprimir.Click += new RoutedEventHandler(btnImprimir_Click);
            imgImprimir = Cria<Image>("imgImprimir");

            edtNNFiscal = Cria<TextBox>("edtNNFiscal");
            edtNSerie = Cria<TextBox>("edtNSerie");
            edtChave = Cria<TextBox>("edtChave");
            edtCliente = Cria<TextBox>("edtCliente");
            cbxCliente = Cria<ComboBox>("cbxCliente");
            cbxCliente.KeyUp += new KeyEventHandler(cbxCliente_KeyUp);
            cbxCliente.DropDownClosed += new System.EventHandler(cbxCliente_DropDownClosed);
            txtAjuda = Cria<TextBlock>("txtAjuda");
            GridCliente = Cria<Grid>("GridCliente");

            btnAtulizarCliente = Cria<Button>("btnAtulizarCliente");
            btnAtulizarCliente.Click += new RoutedEventHandler(btnAtulizarCliente_Click);
            imgCadTipo = Cria<Image>("imgCadTipo");

            cbxTipoNf = Cria<ComboBox>("cbxTipoNf");

            cbxTipoFinalidade = Cria<ComboBox>("cbxTipoFinalidade");
            cbxTipoFinalidade.SelectionChanged += new SelectionChangedEventHandler(cbxTipoFinalidade_SelectionChanged);
            cbxTipoFinalidade.DropDownClosed += new System.EventHandler(cbxTipoFinalidade_DropDownClosed);

            GridCfop = Cria<TextBlock>("GridCfop");
            edtCFOPCod = Cria<TextBox>("edtCFOPCod");
            edtCFOPCod.TextChanged += new TextChangedEventHandler(edtCFOPCod_TextChanged);
            edtCFOPCod.GotFocus += new RoutedEventHandler(edtCFOPCod_GotFocus);
            txtcfop = Cria<TextBlock>("txtcfop");

            _btnCFOP = Cria<Button>("_btnCFOP");
            _btnCFOP.Click += new RoutedEventHandler(btnCFOP_Click);

            cbxDtEmisao = Cria<DatePicker>("cbxDtEmisao");
            cbxDtEmisao.SelectedDateChanged += new System.EventHandler<SelectionChangedEventArgs>(cbxEmisão_SelectedDateChanged);
            cbxDataSaida = Cria<DatePicker>("cbxDataSaida");
            cbxHora = Cria<Xceed.Wpf.Toolkit.TimePicker>("cbxHora");

            edtCPFCNPJ = Cria<TextBox>("edtCPFCNPJ");
            edtCidade = Cria<TextBox>("edtCidade");
            edtUF_dest = Cria<TextBox>("edtUF_dest");
            edtSituacao = Cria<TextBox>("edtSituacao");
            imgSituacao = Cria<Image>("imgSituacao");
            edtNatOper = Cria<TextBox>("edtNatOper");

            TabControlPoduto = Cria<TabControl>("TabControlPoduto");
            TabControlPoduto.SelectionChanged += new SelectionChangedEventHandler(TabControlPoduto_SelectionChanged);

            edtPesqProd = Cria<TextBox>("edtPesqProd");
            TextAjudaCod = Cria<TextBlock>("TextAjudaCod");
            TextAjudaDesc = Cria<TextBlock>("TextAjudaDesc");
            LoaderImage = Cria<Grid>("LoaderImage");
            Loader = Cria<EvreVik.Custom_Control.ProgressLoader>("Loader");
            myFoto = Cria<Image>("myFoto");

            btnBuscaProd = Cria<Button>("btnBuscaProd");
            btnBuscaProd.Click += new RoutedEventHandler(btnBuscaProd_Click);
            imgAddProd = Cria<Image>("imgAddProd");

            edtQtd = Cria<Xceed.Wpf.Toolkit.CalculatorUpDown>("edtQtd");
            btnCalcQtd = Cria<Button>("btnCalcQtd");
            btnCalcQtd.Click += new RoutedEventHandler(btnCalcQtd_Click);

            edtValor = Cria<Xceed.Wpf.Toolkit.CalculatorUpDown>("edtValor");
            btnCalcValor = Cria<Button>("btnCalcValor");
            btnCalcValor.Click += new RoutedEventHandler(btnCalcValor_Click);

            edtDesconto = Cria<Xceed.Wpf.Toolkit.CalculatorUpDown>("edtDesconto");
            btnCalcDesconto = Cria<Button>("btnCalcDesconto");
            btnCalcDesconto.Click += new RoutedEventHandler(btnCalcdesconto_Click);

            edtTotal = Cria<Xceed.Wpf.Toolkit.CalculatorUpDown>("edtTotal");
            btnTotal = Cria<Button>("btnTotal");
            btnTotal.Click += new RoutedEventHandler(btnTotal_Click);

            GridProduto = Cria<DataGrid>("GridProduto");
            GridProduto.PreviewMouseWheel += new MouseWheelEventHandler(GridProduto_PreviewMouseWheel);
            GridProduto.SelectionChanged += new SelectionChangedEventHandler(GridProduto_SelectionChanged);
            GridProduto.MouseDoubleClick += new MouseButtonEventHandler(GridProduto_MouseDoubleClick);
            GridProduto.ContextMenuOpening += new ContextMenuEventHandler(GridProduto_ContextMenuOpening);

            gridMenu = Cria<ContextMenu>("gridMenu");
            var mnCadProduto = new MenuItem { Header = "Cadastro do Produto" };
            mnCadProduto.Click += new RoutedEventHandler(CadProduto_Click);
            DetalheProduto = Cria<MenuItem>("DetalheProduto");
            DetalheProduto.Click += new RoutedEventHandler(DetalheProduto_Click);
            mnExcluir = Cria<MenuItem>("mnExcluir");
            mnExcluir.Click += new RoutedEventHandler(mnExcluir_Click);
            gridMenu.Items.Add(mnCadProduto);
            gridMenu.Items.Add(DetalheProduto);
            gridMenu.Items.Add(mnExcluir);
            GridProduto.ContextMenu = gridMenu;

            cbxTipFrete = Cria<ComboBox>("cbxTipFrete");
            cbxTipFrete.SelectionChanged += new SelectionChangedEventHandler(cbxTipFrete_SelectionChanged);

            btnLocalEntrega = Cria<Button>("btnLocalEntrega");
            btnLocalEntrega.Click += new RoutedEventHandler(btnLocalEntrega_Click);
            imgEntrega = Cria<Image>("imgEntrega");

            btnRetirada = Cria<Button>("btnRetirada");
            btnRetirada.Click += new RoutedEventHandler(btnRetirada_Click);
            imgRetirada = Cria<Image>("imgRetirada");

            TabInfoTransport = Cria<TabControl>("TabInfoTransport");

            cbxTrans = Cria<ComboBox>("cbxTrans");
            cbxTrans.SelectionChanged += new SelectionChangedEventHandler(cbxTrans_SelectionChanged);

            btnAtTrans = Cria<Button>("btnAtTrans");
            btnAtTrans.Click += new RoutedEventHandler(btnAtTrans_Click);

            edtCidade_TR = Cria<TextBox>("edtCidade_TR");
            edtUF_TR = Cria<TextBox>("edtUF_TR");
            edtCPFCNPJ_TR = Cria<TextBox>("edtCPFCNPJ_TR");
            edtTransIE = Cria<TextBox>("edtTransIE");
            edtxEnder = Cria<TextBox>("edtxEnder");

            TabInfoVolume = Cria<TabItem>("TabInfoVolume");

            GridVolumes = Cria<DataGrid>("GridVolumes");
            GridVolumes.PreviewMouseWheel += new MouseWheelEventHandler(GridVolumes_PreviewMouseWheel);
            GridVolumes.ContextMenuOpening += new ContextMenuEventHandler(GridVolumes_ContextMenuOpening);
            GridVolumes.MouseEnter += new MouseEventHandler(GridVolumes_MouseEnter);
            GridVolumes.MouseLeave += new MouseEventHandler(GridVolumes_MouseLeave);
            GridVolumes.SelectionChanged += new SelectionChangedEventHandler(GridVolumes_SelectionChanged);

            gridMenuVol = Cria<ContextMenu>("gridMenuVol");

            mnAddVolume = Cria<MenuItem>("mnAddVolume");
            mnAddVolume.Click += new RoutedEventHandler(mnAddVolume_Click);
            mnImgAddVol = Cria<Image>("mnImgAddVol");
            mnAddVolume.Icon = mnImgAddVol;

            mnEditarVolume = Cria<MenuItem>("mnEditarVolume");
            mnEditarVolume.Click += new RoutedEventHandler(mnEditarVolume_Click);
            mnImgEdtVol = Cria<Image>("mnImgEdtVol");
            mnEditarVolume.Icon = mnImgEdtVol;

            mnExcluirVolume = Cria<MenuItem>("mnExcluirVolume");
            mnExcluirVolume.Click += new RoutedEventHandler(mnExcluirVolume_Click);
            mnImgExcluirVolume = Cria<Image>("mnImgExcluirVolume");
            mnExcluirVolume.Icon = mnImgExcluirVolume;

            gridMenuVol.Items.Add(mnAddVolume);
            gridMenuVol.Items.Add(mnEditarVolume);
            gridMenuVol.Items.Add(mnExcluirVolume);
            GridVolumes.ContextMenu = gridMenuVol;

            btnAddVolGrid = Cria<Button>("btnAddVolGrid");
            btnAddVolGrid.Click += new RoutedEventHandler(btnAddVolGrid_Click);
            btnAddVolGrid.MouseEnter += new MouseEventHandler(btnAddVolGrid_MouseEnter);

            edtPlaca = Cria<TextBox>("edtPlaca");
            cbxUF = Cria<ComboBox>("cbxUF");
            edtRNTRC = Cria<TextBox>("edtRNTRC");
            edtBCFrete = Cria<TextBox>("edtBCFrete");
            edtAliquota = Cria<TextBox>("edtAliquota");
            edtValServiso = Cria<TextBox>("edtValServiso");
            edtICMSRetido = Cria<TextBox>("edtICMSRetido");

            PainelVolume = Cria<Grid>("PainelVolume");

            edtQtdVolume = Cria<TextBox>("edtQtdVolume");
            edtQtdVolume.KeyDown += new KeyEventHandler(edtQtdVolume_KeyDown);
            edtQtdVolume.LostFocus += new RoutedEventHandler(edtQtdVolume_LostFocus);

            edtPesoBruto = Cria<TextBox>("edtPesoBruto");
            edtPesoBruto.LostFocus += new RoutedEventHandler(edtPesoBruto_LostFocus);
            edtPesoBruto.KeyDown += new KeyEventHandler(edtPesoBruto_KeyDown);

            edtMarca = Cria<TextBox>("edtMarca");
            edtMarca.LostFocus += new RoutedEventHandler(edtPesoBruto_LostFocus);

            cbxEmbalagem = Cria<ComboBox>("cbxEmbalagem");
            cbxEmbalagem.SelectionChanged += new SelectionChangedEventHandler(cbxEmbalagem_SelectionChanged);

            edtPesoLiquido = Cria<TextBox>("edtPesoLiquido");
            edtPesoLiquido.LostFocus += new RoutedEventHandler(edtPesoLiquido_LostFocus);
            edtPesoLiquido.KeyDown += new KeyEventHandler(edtPesoLiquido_KeyDown);

            edtNumVolume = Cria<TextBox>("edtNumVolume");
            edtNumVolume.LostFocus += new RoutedEventHandler(edtPesoBruto_LostFocus);

            btnAddVolume = Cria<Button>("btnAddVolume");
            btnAddVolume.Click += new RoutedEventHandler(btnAddVolume_Click);
            imgAddVolume = Cria<Image>("imgAddVolume");

            btnEditarVolume = Cria<Button>("btnEditarVolume");
            btnEditarVolume.Click += new RoutedEventHandler(btnEditarVolume_Click);
            imgEditarVolume = Cria<Image>("imgEditarVolume");

            btnOkVolume = Cria<Button>("btnOkVolume");
            btnOkVolume.Click += new RoutedEventHandler(btnOkVolume_Click);
            imgOkVolume = Cria<Image>("imgOkVolume");

            btnCancVolume = Cria<Button>("btnCancVolume");
            btnCancVolume.Click += new RoutedEventHandler(btnCancVolume_Click);
            imgCancVolume = Cria<Image>("imgCancVolume");

            edtRepresentante = Cria<TextBox>("edtRepresentante");

            btnAddExcluirRep = Cria<Button>("btnAddExcluirRep");
            btnAddExcluirRep.Click += new RoutedEventHandler(BtnExcluirRep_Click);
            imgAddExcluirRep = Cria<Image>("imgAddExcluirRep");
            txtTipTitulo = Cria<TextBlock>("txtTipTitulo");
            txtTipMsg = Cria<TextBlock>("txtTipMsg");

            edtComissao = Cria<TextBox>("edtComissao");

            edtValorOrignal = Cria<TextBox>("edtValorOrignal");
            edtValorOrignal.LostFocus += new RoutedEventHandler(edtValorOrignal_LostFocus);
            edtDescTitulo = Cria<TextBox>("edtDescTitulo");
            edtDescTitulo.LostFocus += new RoutedEventHandler(edtDescTitulo_LostFocus);
            edtValLiq = Cria<TextBox>("edtValLiq");
            edtValLiq.LostFocus += new RoutedEventHandler(edtValLiq_LostFocus);

            btnCalcTitulo = Cria<Button>("btnCalcTitulo");
            btnCalcTitulo.Click += new RoutedEventHandler(btnCalcTitulo_Click);
            imgAddTitulo = Cria<Image>("imgAddTitulo");
            txtBtnAdd = Cria<TextBlock>("txtBtnAdd");

            GridTitulo = Cria<DataGrid>("GridTitulo");
            GridTitulo.PreviewMouseWheel += new MouseWheelEventHandler(GridTitulo_PreviewMouseWheel);
            GridTitulo.ContextMenuOpening += new ContextMenuEventHandler(GridTitulo_ContextMenuOpening);
            GridTitulo.MouseDoubleClick += new MouseButtonEventHandler(GridTitulo_MouseDoubleClick);
            GridTitulo.LoadingRow += new System.EventHandler<DataGridRowEventArgs>(GridTitulo_LoadingRow);
            GridTitulo.MouseLeftButtonUp += new MouseButtonEventHandler(GridTitulo_MouseLeftButtonUp);

            gridMenuDuplicata = Cria<ContextMenu>("gridMenuDuplicata");
            DetalheDuplicata = Cria<MenuItem>("DetalheDuplicata");
            DetalheDuplicata.Click += new RoutedEventHandler(DetalheDuplicata_Click);
            mnExcluirDup = Cria<MenuItem>("mnExcluirDup");
            mnExcluirDup.Click += new RoutedEventHandler(mnExcluirDup_Click);
            gridMenuDuplicata.Items.Add(DetalheDuplicata);
            gridMenuDuplicata.Items.Add(mnExcluirDup);
            GridTitulo.ContextMenu = gridMenuDuplicata;

            columGerarBoleto = new DataGridTemplateColumn();
            GridTitulo.Columns.Add(columGerarBoleto);

            edtEmailDest = Cria<TextBox>("edtEmailDest");

            btnAtualEmail = Cria<Button>("btnAtualEmail");
            btnAtualEmail.Click += new RoutedEventHandler(btnAtualEmail_Click);
            imgAtuaEmail = Cria<Image>("imgAtuaEmail");

            edtDestFone = Cria<TextBox>("edtDestFone");
            cbxIndPresenca = Cria<ComboBox>("cbxIndPresenca");

            cbxIndFinal = Cria<ComboBox>("cbxIndFinal");
            cbxIndFinal.SelectionChanged += new SelectionChangedEventHandler(cbxIndFinal_SelectionChanged);

            edtPesqChave = Cria<TextBox>("edtPesqChave");

            btnBuscaChave = Cria<Button>("btnBuscaChave");
            btnBuscaChave.Click += new RoutedEventHandler(btnBuscaChave_Click);
            imgAddChave = Cria<Image>("imgAddChave");

            btnShowListaChave = Cria<Button>("btnShowListaChave");
            btnShowListaChave.Click += new RoutedEventHandler(btnShowListaChave_Click);

            var abasInformacoes = new TabControl();
            abasInformacoes.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TabControl_PreviewMouseLeftButtonDown);

            edtInfoComple = Cria<TextBox>("edtInfoComple");
            edtInfoComple.KeyDown += new KeyEventHandler(edtInfoComple_KeyDown);

            edtInfoFisco = Cria<TextBox>("edtInfoFisco");
            edtInfoFisco.KeyDown += new KeyEventHandler(edtInfoFisco_KeyDown);

            OpenListaChave = Cria<Grid>("OpenListaChave");

            myListChaves = Cria<ListBox>("myListChaves");
            myListChaves.SelectionChanged += new SelectionChangedEventHandler(myListChaves_SelectionChanged);
            var estiloBotaoChaves = new Style(typeof(Button));
            estiloBotaoChaves.Setters.Add(new EventSetter(Button.ClickEvent, new RoutedEventHandler(btnExcluirChave_Click)));
            myListChaves.Resources.Add(typeof(Button), estiloBotaoChaves);

            edtBCICMS = Cria<TextBox>("edtBCICMS");

            edtTDesconto = Cria<Xceed.Wpf.Toolkit.CalculatorUpDown>("edtTDesconto");
            btnCalcDesctoGeral = Cria<Button>("btnCalcDesctoGeral");
            btnCalcDesctoGeral.Click += new RoutedEventHandler(btnCalcDesctoGeral_Click);

            edtValICMS = Cria<TextBox>("edtValICMS");

            edtFrete = Cria<Xceed.Wpf.Toolkit.CalculatorUpDown>("edtFrete");
            btnCalcFrete = Cria<Button>("btnCalcFrete");
            btnCalcFrete.Click += new RoutedEventHandler(btnCalcFrete_Click);

            edtICMS_ST = Cria<TextBox>("edtICMS_ST");

            edtSeguro = Cria<Xceed.Wpf.Toolkit.CalculatorUpDown>("edtSeguro");
            btnCalcSeguro = Cria<Button>("btnCalcSeguro");
            btnCalcSeguro.Click += new RoutedEventHandler(btnCalcSeguro_Click);

            edtValICMS_ST = Cria<TextBox>("edtValICMS_ST");

            edtOutrasDesp = Cria<Xceed.Wpf.Toolkit.CalculatorUpDown>("edtOutrasDesp");
            btnCalcOutrasDesp = Cria<Button>("btnCalcOutrasDesp");
            btnCalcOutrasDesp.Click += new RoutedEventHandler(btnCalcOutrasDesp_Click);

            gridIPI_Normal = Cria<StackPanel>("gridIPI_Normal");
            edtValIPI = Cria<TextBox>("edtValIPI");
            gridIPI_Devolvido = Cria<StackPanel>("gridIPI_Devolvido");
            edtValIPIDevol = Cria<TextBox>("edtValIPIDevol");

            edtValorICMSDeson = Cria<Xceed.Wpf.Toolkit.CalculatorUpDown>("edtValorICMSDeson");
            btnValorICMSDeson = Cria<Button>("btnValorICMSDeson");
            btnValorICMSDeson.Click += new RoutedEventHandler(btnValorICMSDeson_Click);

            edtValTotProd = Cria<TextBox>("edtValTotProd");
            edtValTotNota = Cria<TextBox>("edtValTotNota");
            edtValTotII = Cria<TextBox>("edtValTotII");
            edtValTotPIS = Cria<TextBox>("edtValTotPIS");
            edtValTotCOFINS = Cria<TextBox>("edtValTotCOFINS");
            edtValTotCredICMS = Cria<TextBox>("edtValTotCredICMS");
            edtValTotTributos = Cria<TextBox>("edtValTotTributos");
            edtValRetPis = Cria<TextBox>("edtValRetPis");
            edtValRetCofins = Cria<TextBox>("edtValRetCofins");
            edtValIRRF = Cria<TextBox>("edtValIRRF");
            edtValRetIRRF = Cria<TextBox>("edtValRetIRRF");
            edtValPrevSocial = Cria<TextBox>("edtValPrevSocial");
            edtValRetPrevSocial = Cria<TextBox>("edtValRetPrevSocial");
            edtValCSLL = Cria<TextBox>("edtValCSLL");
            edtvFCPUFDest = Cria<TextBox>("edtvFCPUFDest");
            edtICMS_UF_Dest = Cria<TextBox>("edtICMS_UF_Dest");
            edtICMS_UF_Remet = Cria<TextBox>("edtICMS_UF_Remet");

            CarregaProgresBar = Cria<Grid>("CarregaProgresBar");

            btnAddChave = Cria<Button>("btnAddChave");
            btnAddProduto = Cria<Button>("btnAddProduto");
            btnAdvanced_Calc = Cria<Button>("btnAdvanced_Calc");
            btnBuscarImposto = Cria<Button>("btnBuscarImposto");
            btnCPF_CNPJ = Cria<Button>("btnCPF_CNPJ");
            btnCalcTotalNota = Cria<Button>("btnCalcTotalNota");
            btnDevolucao = Cria<Button>("btnDevolucao");
            btnExcluirNFe = Cria<Button>("btnExcluirNFe");
            btnImpBoleto = Cria<Button>("btnImpBoleto");
            btnMySelecionarDestinatario = Cria<Button>("btnMySelecionarDestinatario");
            btnOpenConhecimento = Cria<Button>("btnOpenConhecimento");
            btnRetornoMercadorias = Cria<Button>("btnRetornoMercadorias");

            TabProdManual = Cria<TabItem>("TabProdManual");
            edtPerDesc = Cria<TextBox>("edtPerDesc");
            cbxPerfilFiscal = Cria<ComboBox>("cbxPerfilFiscal");
            txtNomeCfop = Cria<TextBlock>("txtNomeCfop");
            txtNumPedido = Cria<TextBlock>("txtNumPedido");
            txtMessage1 = Cria<TextBlock>("txtMessage1");
            txtMessageStatus = Cria<TextBlock>("txtMessageStatus");

            nDest = Cria<Grid>("nDest");
            nforum = Cria<TextBlock>("nforum");
            nfilial = Cria<TextBlock>("nfilial");
            nfilial2 = Cria<TextBlock>("nfilial2");
            cbxTipoNota = Cria<ComboBox>("cbxTipoNota");

            TabFrete = Cria<TabItem>("TabFrete");
            BoxFrete = Cria<GroupBox>("BoxFrete");
            txtTipoFrete = Cria<ComboBox>("txtTipoFrete");
            edtValorFrete = Cria<TextBox>("edtValorFrete");
            chkFreteGratis = Cria<CheckBox>("chkFreteGratis");
            txtIdentVolume = Cria<TextBlock>("txtIdentVolume");
            autoMarca = Cria<TextBox>("autoMarca");
            autoEspecie = Cria<TextBox>("autoEspecie");

            TabCobranca = Cria<TabItem>("TabCobranca");
            cbxFormaPagto = Cria<ComboBox>("cbxFormaPagto");
            edtTotalTitulos = Cria<TextBox>("edtTotalTitulos");
            dgvDuplicata = Cria<DataGrid>("dgvDuplicata");
            dgvServico = Cria<DataGrid>("dgvServico");

            varsp2 = Cria<Grid>("varsp2");
            LoadingRect = Cria<System.Windows.Shapes.Rectangle>("LoadingRect");

            MontaLayout(abasInformacoes);
        }

        /// <summary>
        /// Puts the controls created in InitializeComponent into the window: the tool bar on top,
        /// the list of invoices on the left, the invoice on the right (header, recipient, the tabs
        /// and the totals) and the status bar at the bottom. TabControlPoduto keeps the order the
        /// code selects by index: 0 products, 1 transport (TabInfoTransport: 0 carrier,
        /// 1 volumes), 2 billing, 3 recipient contact, operation and referenced keys.
        /// CarregaProgresBar is added last so that it covers the whole window when shown.
        /// abasInformacoes is the unnamed information tab control of InitializeComponent.
        /// </summary>
        private void MontaLayout(TabControl abasInformacoes)
        {
            //********************/ Barra de botões /***************************//
            gridBotoes.Orientation = Orientation.Horizontal;
            // Botao moves imgAdd into the button's content. A WPF element can have only one
            // parent, so each Image can go through Botao once; adding it to a second panel throws.
            Botao(btnAdd, imgAdd, "Novo");
            // The tool tip is made of the TipTitulo and TipDetalhe fields themselves, so changing
            // their Text changes the tip.
            Dica(btnAdd, TipTitulo, TipDetalhe);
            Botao(btnEditar, imgEditar, "Editar");
            Botao(btnOk, imgOk, "Salvar");
            Botao(btnCancelar, imgCancelar, "Cancelar");
            Dica(btnCancelar, TipTilCancelar, TipDetalheCalcelar);
            Botao(btnAtualizar, imgAtualizar, "Atualizar");
            Botao(btnXML, imgXML, "XML");
            Botao(btnEmail, imgEmail, "E-mail");
            Botao(btnEnvNFe, imgEnv, "Enviar NF-e");
            Botao(btnImprimir, imgImprimir, "Imprimir");
            // A horizontal StackPanel lays its children out left to right in the order added,
            // which is the order of the buttons on screen.
            Add(gridBotoes, btnAdd, btnEditar, btnOk, btnCancelar, btnAtualizar, btnXML, btnEmail, btnEnvNFe, btnImprimir);

            Texto(btnExcluirNFe, "Excluir NF-e");
            Texto(btnDevolucao, "Devolução");
            Texto(btnRetornoMercadorias, "Retorno de Mercadorias");
            Texto(btnOpenConhecimento, "Conhecimento");
            // The four plain-text actions get their own panel, set 12 pixels to the right of the
            // icon buttons.
            var acoesNota = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(12, 0, 0, 0) };
            Add(acoesNota, btnExcluirNFe, btnDevolucao, btnRetornoMercadorias, btnOpenConhecimento);

            var topo = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            Add(topo, gridBotoes, acoesNota);

            //********************/ Lista de NF-e /***************************//
            Texto(btnPesquisa, "Pesquisar");
            var busca = new DockPanel { Margin = new Thickness(2) };
            // btnPesquisa is docked right and added before edtBusca. A DockPanel stretches its
            // last child over the remaining space, so the search box fills the line and the button
            // stays at the right. Swapping the order would make the button the one that stretches.
            DockPanel.SetDock(btnPesquisa, Dock.Right);
            Add(busca, btnPesquisa, edtBusca);

            // Fixed at 120 so the error list never takes height away from GridNFe.
            myErros.Height = 120;
            var lista = new Grid { Margin = new Thickness(2) };
            lista.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lista.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Row 2 is the only star row, so GridNFe gets whatever height the two labels, the
            // search line and the error list leave.
            lista.RowDefinitions.Add(new RowDefinition());
            lista.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            lista.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Pos returns the element it positions, so it can sit inside Add's argument list; all
            // Pos calls run before Add adds anything.
            Add(lista,
                Pos(new Label { Content = "Pesquisar NF-e", Padding = new Thickness(2, 2, 2, 0) }, 0, 0),
                Pos(busca, 1, 0),
                Pos(GridNFe, 2, 0),
                Pos(new Label { Content = "Erros", Padding = new Thickness(2, 4, 2, 0) }, 3, 0),
                Pos(myErros, 4, 0));

            //********************/ Cabeçalho /***************************//
            Texto(_btnCFOP, "...");
            txtNomeCfop.VerticalAlignment = VerticalAlignment.Center;
            GridCfop.TextWrapping = TextWrapping.Wrap;
            // Wrapping with a 420-pixel maximum breaks a long CFOP message into lines instead of
            // widening its row of the WrapPanel.
            GridCfop.MaxWidth = 420;
            GridCfop.VerticalAlignment = VerticalAlignment.Center;
            txtcfop.Margin = new Thickness(4, 0, 0, 0);
            txtcfop.VerticalAlignment = VerticalAlignment.Center;
            imgSituacao.Height = 16;
            imgSituacao.Margin = new Thickness(3, 0, 0, 0);
            txtNumPedido.VerticalAlignment = VerticalAlignment.Center;
            // A WrapPanel flows the fields left to right and moves the next one down when the row
            // runs out of width, so a narrow window gives more header lines instead of clipping
            // them.
            var cabecalho = new WrapPanel();
            // A width of 0, as for txtNomeCfop and txtNumPedido, lets the TextBlock size to its
            // text. The CFOP field puts _btnCFOP and txtcfop on the same line after its 60-pixel
            // box.
            Add(cabecalho,
                Campo("Nº NF-e", 90, edtNNFiscal),
                Campo("Série", 50, edtNSerie),
                Campo("Chave de Acesso", 330, edtChave),
                Campo("Tipo da NF", 110, cbxTipoNf),
                Campo("Finalidade", 170, cbxTipoFinalidade),
                Campo("Tipo da Nota", 150, cbxTipoNota),
                Campo("CFOP", 60, edtCFOPCod, _btnCFOP, txtcfop),
                Campo("Nome do CFOP", 0, txtNomeCfop),
                Campo("Perfil Fiscal", 80, cbxPerfilFiscal),
                Campo("Natureza da Operação", 260, edtNatOper),
                Campo("Data de Emissão", 120, cbxDtEmisao),
                Campo("Data de Saída", 120, cbxDataSaida),
                Campo("Hora de Saída", 90, cbxHora),
                Campo("Situação", 150, edtSituacao, imgSituacao),
                Campo("Nº Pedido", 0, txtNumPedido),
                GridCfop);

            //********************/ Destinatário /***************************//
            // cbxCliente, inside GridCliente, lies over edtCliente while the form is being edited.
            Add(GridCliente, cbxCliente);
            var celulaCliente = new Grid();
            // No Pos calls here, so both children sit in row 0, column 0; GridCliente, added
            // second, draws above edtCliente.
            Add(celulaCliente, edtCliente, GridCliente);
            Botao(btnAtulizarCliente, imgCadTipo, "Atualizar");
            Texto(btnMySelecionarDestinatario, "Selecionar");
            Texto(btnCPF_CNPJ, "Consultar");
            txtAjuda.VerticalAlignment = VerticalAlignment.Bottom;
            txtAjuda.Margin = new Thickness(3, 0, 3, 6);

            // Bottom alignment and a 6-pixel bottom margin keep this text level with the input
            // boxes of the Campo blocks beside it.
            var dadosDest = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(3, 0, 3, 6) };
            // nforum, nfilial and nfilial2 carry the values; the bold TextBlocks around them are
            // fixed captions that no field reaches.
            Add(dadosDest,
                new TextBlock { Text = "Tipo Fiscal: ", FontWeight = FontWeights.Bold },
                nforum,
                new TextBlock { Text = "   Filial: ", FontWeight = FontWeights.Bold },
                nfilial,
                new TextBlock { Text = " " },
                nfilial2);
            Add(nDest, dadosDest);

            var destinatario = new WrapPanel();
            // Campo receives celulaCliente, not edtCliente, so the 360-pixel width goes to the
            // shared cell and both overlaid children stretch to fill it.
            Add(destinatario,
                Campo("Destinatário", 360, celulaCliente, btnAtulizarCliente, btnMySelecionarDestinatario),
                txtAjuda,
                Campo("CPF/CNPJ", 140, edtCPFCNPJ, btnCPF_CNPJ),
                Campo("Cidade", 180, edtCidade),
                Campo("UF", 40, edtUF_dest),
                nDest);

            //********************/ Aba 0: Produtos /***************************//
            Botao(btnBuscaProd, imgAddProd, "Incluir");
            Texto(btnAddProduto, "Adicionar Produto");
            Texto(btnCalcQtd, "Calc");
            Texto(btnCalcValor, "Calc");
            Texto(btnCalcDesconto, "Calc");
            Texto(btnTotal, "Calc");
            // The two help lines stack vertically and sit at the bottom of their row, next to the
            // product box.
            var ajudaProduto = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(3, 0, 3, 3) };
            Add(ajudaProduto, TextAjudaCod, TextAjudaDesc);
            var entradaProduto = new WrapPanel();
            Add(entradaProduto,
                Campo("Produto (código ou descrição)", 260, edtPesqProd, btnBuscaProd, btnAddProduto),
                ajudaProduto,
                Campo("Quantidade", 90, edtQtd, btnCalcQtd),
                Campo("% Desconto", 60, edtPerDesc),
                Campo("Valor Unitário", 100, edtValor, btnCalcValor),
                Campo("Desconto", 90, edtDesconto, btnCalcDesconto),
                Campo("Valor Total", 100, edtTotal, btnTotal));

            // LoaderImage lies over the photo while it loads; the code shows it only then.
            Add(LoaderImage, Loader);
            LoaderImage.Visibility = Visibility.Collapsed;
            // A fixed 160 by 160 cell. myFoto and LoaderImage share it, and the loader, added
            // second, draws over the photo.
            var foto = new Grid { Width = 160, Height = 160, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(4) };
            Add(foto, myFoto, LoaderImage);

            var abaProdutos = new Grid();
            abaProdutos.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            abaProdutos.RowDefinitions.Add(new RowDefinition());
            abaProdutos.ColumnDefinitions.Add(new ColumnDefinition());
            // Column 1 is Auto and holds only the photo, so GridProduto in star column 0 gets the
            // full width minus 168 (160 plus a 4-pixel margin on each side).
            abaProdutos.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The entry line spans both columns (row 0, column 0, one row, two columns), so it is
            // not squeezed beside the photo.
            Add(abaProdutos,
                Pos(entradaProduto, 0, 0, 1, 2),
                Pos(GridProduto, 1, 0),
                Pos(foto, 1, 1));
            // The first tab added, so products are index 0 of TabControlPoduto.
            Aba(TabControlPoduto, TabProdManual, "Produtos", abaProdutos);

            //********************/ Aba 1: Transporte /***************************//
            Botao(btnLocalEntrega, imgEntrega, "Local de Entrega");
            Botao(btnRetirada, imgRetirada, "Local de Retirada");
            // The check box has no Campo caption; bottom alignment and margin keep it level with
            // the two captioned boxes beside it.
            chkFreteGratis.Content = "Frete Grátis";
            chkFreteGratis.VerticalAlignment = VerticalAlignment.Bottom;
            chkFreteGratis.Margin = new Thickness(3, 0, 3, 6);
            var valoresFrete = new StackPanel { Orientation = Orientation.Horizontal };
            Add(valoresFrete,
                Campo("Tipo de Frete", 160, txtTipoFrete),
                Campo("Valor do Frete", 100, edtValorFrete),
                chkFreteGratis);
            // BoxFrete's only Content is the row of fields, so its frame and "Frete" header
            // enclose all three.
            BoxFrete.Header = "Frete";
            BoxFrete.Content = valoresFrete;
            BoxFrete.Margin = new Thickness(3);

            // Abaixo lines the two location buttons up with the bottom of cbxTipFrete, which has a
            // caption above it.
            var modalidadeFrete = new WrapPanel();
            Add(modalidadeFrete,
                Campo("Modalidade do Frete", 280, cbxTipFrete),
                Abaixo(btnLocalEntrega),
                Abaixo(btnRetirada),
                BoxFrete);

            Texto(btnAtTrans, "Atualizar");
            var transportador = new WrapPanel();
            Add(transportador,
                Campo("Transportadora", 300, cbxTrans, btnAtTrans),
                Campo("CPF/CNPJ", 140, edtCPFCNPJ_TR),
                Campo("Inscrição Estadual", 120, edtTransIE),
                Campo("Endereço", 300, edtxEnder),
                Campo("Cidade", 180, edtCidade_TR),
                Campo("UF", 40, edtUF_TR),
                Campo("Placa do Veículo", 90, edtPlaca),
                Campo("UF do Veículo", 60, cbxUF),
                Campo("RNTRC", 100, edtRNTRC),
                Campo("BC do Frete", 90, edtBCFrete),
                Campo("Alíquota", 60, edtAliquota),
                Campo("Valor do Serviço", 90, edtValServiso),
                Campo("ICMS Retido", 90, edtICMSRetido));
            // The carrier tab is added first, so it is index 0 of TabInfoTransport; its TabItem is
            // unnamed and only the tab control holds it.
            Aba(TabInfoTransport, new TabItem(), "Transportador", transportador);

            Botao(btnAddVolume, imgAddVolume, "Novo");
            Botao(btnEditarVolume, imgEditarVolume, "Editar");
            Botao(btnOkVolume, imgOkVolume, "Salvar");
            Botao(btnCancVolume, imgCancVolume, "Cancelar");
            var botoesVolume = new WrapPanel();
            Add(botoesVolume, btnAddVolume, btnEditarVolume, btnOkVolume, btnCancVolume);
            // A vertical stack: each Campo sits below the previous one, with the four volume
            // buttons wrapping at the bottom.
            var camposVolume = new StackPanel();
            Add(camposVolume,
                Campo("Quantidade", 100, edtQtdVolume),
                Campo("Espécie", 200, cbxEmbalagem),
                Campo("Marca", 200, edtMarca),
                Campo("Numeração", 200, edtNumVolume),
                Campo("Peso Bruto", 100, edtPesoBruto),
                Campo("Peso Líquido", 100, edtPesoLiquido),
                botoesVolume);
            Add(PainelVolume, camposVolume);
            // With a fixed width of 260, the Auto column that holds it is 264 including the left
            // margin, and GridVolumes takes the rest.
            PainelVolume.Width = 260;
            PainelVolume.Margin = new Thickness(4, 0, 0, 0);

            Texto(btnAddVolGrid, "Adicionar Volume");
            txtIdentVolume.VerticalAlignment = VerticalAlignment.Bottom;
            txtIdentVolume.Margin = new Thickness(3, 0, 3, 6);
            var cabecalhoVolume = new WrapPanel();
            Add(cabecalhoVolume,
                Abaixo(btnAddVolGrid),
                txtIdentVolume,
                Campo("Marca", 150, autoMarca),
                Campo("Espécie", 150, autoEspecie));

            // Same shape as the products tab: a header across both columns, the grid in the star
            // column and the panel in the Auto column.
            var abaVolume = new Grid();
            abaVolume.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            abaVolume.RowDefinitions.Add(new RowDefinition());
            abaVolume.ColumnDefinitions.Add(new ColumnDefinition());
            abaVolume.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Add(abaVolume,
                Pos(cabecalhoVolume, 0, 0, 1, 2),
                Pos(GridVolumes, 1, 0),
                Pos(PainelVolume, 1, 1));
            // Added second, so volumes are index 1 of TabInfoTransport.
            Aba(TabInfoTransport, TabInfoVolume, "Info. Volume", abaVolume);

            var abaTransporte = new Grid();
            abaTransporte.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The inner TabInfoTransport gets the star row and fills the space below the freight
            // line.
            abaTransporte.RowDefinitions.Add(new RowDefinition());
            Add(abaTransporte,
                Pos(modalidadeFrete, 0, 0),
                Pos(TabInfoTransport, 1, 0));
            // TabFrete is the second tab added, so it is index 1 of TabControlPoduto.
            Aba(TabControlPoduto, TabFrete, "Transporte", abaTransporte);

            //********************/ Aba 2: Cobrança /***************************//
            Botao(btnAddExcluirRep, imgAddExcluirRep, "");
            // Botao was given an empty caption, so it added no TextBlock; the button shows only
            // imgAddExcluirRep, and this tool tip carries its text.
            Dica(btnAddExcluirRep, txtTipTitulo, txtTipMsg);
            var representante = new WrapPanel();
            Add(representante,
                Campo("Representante", 260, edtRepresentante, btnAddExcluirRep),
                Campo("Comissão %", 60, edtComissao),
                Campo("Forma de Pagamento", 200, cbxFormaPagto));

            // The caption of btnCalcTitulo is txtBtnAdd, which the code switches between
            // "Add.." and "Editar".
            imgAddTitulo.Height = 16;
            txtBtnAdd.Text = "Add..";
            txtBtnAdd.Margin = new Thickness(4, 0, 0, 0);
            txtBtnAdd.VerticalAlignment = VerticalAlignment.Center;
            var conteudoTitulo = new StackPanel { Orientation = Orientation.Horizontal };
            Add(conteudoTitulo, imgAddTitulo, txtBtnAdd);
            // Built by hand instead of through Botao, so the caption is the txtBtnAdd field and
            // not a new TextBlock that no code can reach.
            btnCalcTitulo.Content = conteudoTitulo;
            btnCalcTitulo.Padding = new Thickness(4, 1, 4, 1);
            // A plain text button placed on the title line with Abaixo.
            Texto(btnImpBoleto, "Imprimir Boleto");
            var titulo = new WrapPanel();
            Add(titulo,
                Campo("Valor Original", 100, edtValorOrignal),
                Campo("Desconto", 90, edtDescTitulo),
                Campo("Valor Líquido", 100, edtValLiq),
                Abaixo(btnCalcTitulo),
                Abaixo(btnImpBoleto),
                Campo("Total dos Títulos", 100, edtTotalTitulos));

            // The column-header handler (cadNFe.Boletos.cs) finds this column by its header text.
            // Its cell is the image GridTitulo_MouseLeftButtonUp acts on: one with a Tag, which
            // switches nfe_pode_gerar_boleto.
            columGerarBoleto.Header = "Gerar Boleto";
            columGerarBoleto.CellTemplate = new DataTemplate { VisualTree = ImagemMarcada("nfe_pode_gerar_boleto", true, "id") };
            // Habilitado finds "Vencimento" and "R$ Valor" by header and makes them editable only
            // while the NF-e is; GridTitulo_LoadingRow replaces column 4 with its currency column.
            GridTitulo.AutoGenerateColumns = false;
            // These columns come after columGerarBoleto, which InitializeComponent already added.
            // The indexes are 0 Gerar Boleto, 1 Parcela, 2 Vencimento, 3 Método de Pagamento, 4 R$
            // Valor. Inserting a column before R$ Valor would move it off index 4.
            GridTitulo.Columns.Add(Coluna("Parcela", "ndup"));
            GridTitulo.Columns.Add(Coluna("Vencimento", "dvenc", "dd/MM/yyyy", true));
            GridTitulo.Columns.Add(Coluna("Método de Pagamento", "metodpag_nfe"));
            GridTitulo.Columns.Add(Coluna("R$ Valor", "vdup", "N2", true));
            var outrasCobrancas = new Grid { Margin = new Thickness(4, 0, 0, 0) };
            outrasCobrancas.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            outrasCobrancas.RowDefinitions.Add(new RowDefinition());
            outrasCobrancas.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Rows 1 and 3 are both star rows, so dgvDuplicata and dgvServico split the remaining
            // height equally.
            outrasCobrancas.RowDefinitions.Add(new RowDefinition());
            Add(outrasCobrancas,
                Pos(new Label { Content = "Duplicatas", Padding = new Thickness(0, 2, 0, 1) }, 0, 0),
                Pos(dgvDuplicata, 1, 0),
                Pos(new Label { Content = "Serviços", Padding = new Thickness(0, 2, 0, 1) }, 2, 0),
                Pos(dgvServico, 3, 0));

            var abaCobranca = new Grid();
            abaCobranca.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            abaCobranca.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            abaCobranca.RowDefinitions.Add(new RowDefinition());
            // Two equal star columns: GridTitulo on the left, the two other grids on the right.
            abaCobranca.ColumnDefinitions.Add(new ColumnDefinition());
            abaCobranca.ColumnDefinitions.Add(new ColumnDefinition());
            // The representative and title lines span both columns; only row 2 is split.
            Add(abaCobranca,
                Pos(representante, 0, 0, 1, 2),
                Pos(titulo, 1, 0, 1, 2),
                Pos(GridTitulo, 2, 0),
                Pos(outrasCobrancas, 2, 1));
            // The third tab added, so billing is index 2.
            Aba(TabControlPoduto, TabCobranca, "Cobrança", abaCobranca);

            //********************/ Aba 3: Destinatário, operação e chaves /***************************//
            Botao(btnAtualEmail, imgAtuaEmail, "Atualizar");
            var contato = new WrapPanel();
            Add(contato,
                Campo("E-mail do Destinatário", 260, edtEmailDest, btnAtualEmail),
                Campo("Telefone do Destinatário", 130, edtDestFone),
                Campo("Indicador de Presença", 280, cbxIndPresenca),
                Campo("Consumidor Final", 120, cbxIndFinal));

            Botao(btnBuscaChave, imgAddChave, "Incluir");
            Texto(btnAddChave, "Adicionar Chave");
            Texto(btnShowListaChave, "Chaves Referenciadas");
            // One Campo whose line holds the key box and three buttons.
            var chaves = new WrapPanel();
            Add(chaves,
                Campo("Chave da NF-e Referenciada", 340, edtPesqChave, btnBuscaChave, btnAddChave, btnShowListaChave));

            // Wrapping with an automatic vertical scroll bar lets long texts grow downward inside
            // their tab.
            edtInfoComple.TextWrapping = TextWrapping.Wrap;
            edtInfoComple.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            edtInfoFisco.TextWrapping = TextWrapping.Wrap;
            edtInfoFisco.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // abasInformacoes comes from InitializeComponent, where only its
            // PreviewMouseLeftButtonDown was hooked; its two tabs are added here.
            Aba(abasInformacoes, new TabItem(), "Informações Complementares", edtInfoComple);
            Aba(abasInformacoes, new TabItem(), "Informações ao Fisco", edtInfoFisco);

            var abaInformacoes = new Grid();
            abaInformacoes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            abaInformacoes.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            abaInformacoes.RowDefinitions.Add(new RowDefinition());
            // The inner tab control takes the star row below the contact line and the key line.
            Add(abaInformacoes,
                Pos(contato, 0, 0),
                Pos(chaves, 1, 0),
                Pos(abasInformacoes, 2, 0));
            // The fourth tab, index 3, held by an unnamed TabItem.
            Aba(TabControlPoduto, new TabItem(), "Destinatário / Informações", abaInformacoes);

            // The list of referenced keys opens over the tabs and closes when the tab changes.
            Add(OpenListaChave, myListChaves);
            // Fixed size and top-left alignment make it a floating panel, set 8 pixels right and
            // 120 down from the corner of the cell it shares with the tabs.
            OpenListaChave.Width = 560;
            OpenListaChave.Height = 260;
            OpenListaChave.HorizontalAlignment = HorizontalAlignment.Left;
            OpenListaChave.VerticalAlignment = VerticalAlignment.Top;
            OpenListaChave.Margin = new Thickness(8, 120, 0, 0);
            // The opaque window-colour background keeps the tabs underneath from showing through.
            OpenListaChave.Background = System.Windows.SystemColors.WindowBrush;

            //********************/ Totais /***************************//
            Texto(btnCalcDesctoGeral, "Calc");
            Texto(btnCalcFrete, "Calc");
            Texto(btnCalcSeguro, "Calc");
            Texto(btnCalcOutrasDesp, "Calc");
            Texto(btnValorICMSDeson, "Calc");
            Texto(btnCalcTotalNota, "Calcular Total");
            Texto(btnAdvanced_Calc, "Cálculo Avançado");
            Texto(btnBuscarImposto, "Buscar Impostos");
            // Each IPI Campo sits inside its own named StackPanel, so hiding gridIPI_Normal or
            // gridIPI_Devolvido hides the caption and the box together.
            Add(gridIPI_Normal, Campo("Valor do IPI", 90, edtValIPI));
            Add(gridIPI_Devolvido, Campo("IPI Devolvido", 90, edtValIPIDevol));
            var totais = new WrapPanel();
            // The totals flow in this order and wrap to new lines as the width allows, with the
            // three action buttons last.
            Add(totais,
                Campo("BC do ICMS", 90, edtBCICMS),
                Campo("Valor do ICMS", 90, edtValICMS),
                Campo("BC do ICMS ST", 90, edtICMS_ST),
                Campo("Valor do ICMS ST", 90, edtValICMS_ST),
                Campo("Total dos Produtos", 100, edtValTotProd),
                Campo("Frete", 90, edtFrete, btnCalcFrete),
                Campo("Seguro", 90, edtSeguro, btnCalcSeguro),
                Campo("Desconto", 90, edtTDesconto, btnCalcDesctoGeral),
                Campo("Outras Despesas", 90, edtOutrasDesp, btnCalcOutrasDesp),
                gridIPI_Normal,
                gridIPI_Devolvido,
                Campo("ICMS Desonerado", 90, edtValorICMSDeson, btnValorICMSDeson),
                Campo("Total do II", 90, edtValTotII),
                Campo("Total do PIS", 90, edtValTotPIS),
                Campo("Total da COFINS", 90, edtValTotCOFINS),
                Campo("Crédito de ICMS", 90, edtValTotCredICMS),
                Campo("Total de Tributos", 90, edtValTotTributos),
                Campo("PIS Retido", 90, edtValRetPis),
                Campo("COFINS Retida", 90, edtValRetCofins),
                Campo("Valor do IRRF", 90, edtValIRRF),
                Campo("IRRF Retido", 90, edtValRetIRRF),
                Campo("Valor da Prev. Social", 90, edtValPrevSocial),
                Campo("Prev. Social Retida", 90, edtValRetPrevSocial),
                Campo("Valor da CSLL", 90, edtValCSLL),
                Campo("FCP UF Destino", 90, edtvFCPUFDest),
                Campo("ICMS UF Destino", 90, edtICMS_UF_Dest),
                Campo("ICMS UF Remetente", 90, edtICMS_UF_Remet),
                Campo("Total da Nota", 110, edtValTotNota),
                Abaixo(btnCalcTotalNota),
                Abaixo(btnAdvanced_Calc),
                Abaixo(btnBuscarImposto));
            // The group box is the only child of varsp2.
            Add(varsp2, new GroupBox { Header = "Totais", Content = totais, Margin = new Thickness(2) });

            //********************/ Formulário /***************************//
            var formulario = new Grid { Margin = new Thickness(2) };
            // Header, recipient and totals rows size to their content; row 2, the tabs, takes the
            // remaining height.
            formulario.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formulario.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formulario.RowDefinitions.Add(new RowDefinition());
            formulario.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // OpenListaChave is added after TabControlPoduto in the same cell, so it draws above
            // the tabs.
            Add(formulario,
                Pos(cabecalho, 0, 0),
                Pos(destinatario, 1, 0),
                Pos(TabControlPoduto, 2, 0),
                Pos(OpenListaChave, 2, 0),
                Pos(varsp2, 3, 0));

            var corpo = new Grid();
            // A fixed 330 pixels for the invoice list; the form gets the star column.
            corpo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(330) });
            corpo.ColumnDefinitions.Add(new ColumnDefinition());
            Add(corpo,
                Pos(lista, 0, 0),
                Pos(formulario, 0, 1));

            //********************/ Barra de status /***************************//
            gdBarraStatus.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 122, 204));
            // Auto, star, Auto: txtAmb at the left, txtMessageStatus at the right, and txtMessage1
            // stretched between them.
            gdBarraStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gdBarraStatus.ColumnDefinitions.Add(new ColumnDefinition());
            gdBarraStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // White text on the status bar's RGB 0, 122, 204 background, with the same margin for
            // all three.
            foreach (TextBlock status in new[] { txtAmb, txtMessage1, txtMessageStatus })
            {
                status.Foreground = System.Windows.Media.Brushes.White;
                status.Margin = new Thickness(6, 3, 6, 3);
            }
            Add(gdBarraStatus,
                Pos(txtAmb, 0, 0),
                Pos(txtMessage1, 0, 1),
                Pos(txtMessageStatus, 0, 2));

            //********************/ Grades /***************************//
            var imgSituacaoNFe = new FrameworkElementFactory(typeof(Image));
            // The first GridNFe column shows the row's img value as a 16 by 16 image under an
            // empty header.
            imgSituacaoNFe.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding("img"));
            imgSituacaoNFe.SetValue(WidthProperty, 16.0);
            imgSituacaoNFe.SetValue(HeightProperty, 16.0);
            // With automatic columns off, each grid shows only the columns added below, in that
            // order.
            GridNFe.AutoGenerateColumns = false;
            GridNFe.Columns.Add(new DataGridTemplateColumn { Header = "", CellTemplate = new DataTemplate { VisualTree = imgSituacaoNFe } });
            // The second argument is the data column shown. dd/MM/yyyy and N2 are standard .NET
            // format patterns; N2 shows 1234.5 as 1,234.50 under comma grouping.
            GridNFe.Columns.Add(Coluna("Nº NF-e", "num_nfe"));
            GridNFe.Columns.Add(Coluna("Série", "serie"));
            GridNFe.Columns.Add(Coluna("Emissão", "data_emissao", "dd/MM/yyyy"));
            GridNFe.Columns.Add(Coluna("Destinatário", "dest_razao_social"));
            GridNFe.Columns.Add(Coluna("R$ Total", "tot_vnf", "N2"));
            GridNFe.Columns.Add(Coluna("Situação", "status"));

            GridProduto.AutoGenerateColumns = false;
            GridProduto.Columns.Add(Coluna("Item", "num_item_nfe"));
            GridProduto.Columns.Add(Coluna("Código", "codigo_prod"));
            GridProduto.Columns.Add(Coluna("Descrição", "descricao"));
            GridProduto.Columns.Add(Coluna("NCM", "ncm"));
            GridProduto.Columns.Add(Coluna("CFOP", "cfop_nfe"));
            GridProduto.Columns.Add(Coluna("Unid.", "unid"));
            GridProduto.Columns.Add(Coluna("Qtd", "qtd"));
            GridProduto.Columns.Add(Coluna("R$ Valor Unit.", "val_unit", "N2"));
            GridProduto.Columns.Add(Coluna("R$ Desconto", "vdesc", "N2"));
            GridProduto.Columns.Add(Coluna("R$ Total", "valor_total", "N2"));

            // The grid lists Peso Líquido before Peso Bruto, the reverse of the input panel.
            GridVolumes.AutoGenerateColumns = false;
            GridVolumes.Columns.Add(Coluna("Quantidade", "qvol"));
            GridVolumes.Columns.Add(Coluna("Espécie", "especie"));
            GridVolumes.Columns.Add(Coluna("Marca", "marca"));
            GridVolumes.Columns.Add(Coluna("Numeração", "num_vol"));
            GridVolumes.Columns.Add(Coluna("Peso Líquido", "peso_liq"));
            GridVolumes.Columns.Add(Coluna("Peso Bruto", "peso_bruto"));

            //********************/ Menus /***************************//
            mnCancelNF4_0.Header = "Cancelar NF-e";
            // Headers are set here; InitializeComponent only named the items and hooked their
            // Click.
            mncartaCorrecao.Header = "Carta de Correção";
            mnImpCartaCorrecao.Header = "Imprimir Carta de Correção";
            mnVisualizarXML.Header = "Visualizar XML";
            mnReservarNumero.Header = "Reservar Número";
            DetalheProduto.Header = "Detalhe do Produto";
            mnExcluir.Header = "Excluir Produto";
            mnAddVolume.Header = "Adicionar Volume";
            mnEditarVolume.Header = "Editar Volume";
            mnExcluirVolume.Header = "Excluir Volume";
            DetalheDuplicata.Header = "Detalhe do Título";
            mnExcluirDup.Header = "Excluir Título";

            //********************/ Listas /***************************//
            // Read by index (the load maps each code to its position) and by the code before the
            // first "-": tipo_nf, fin_nfe (1 to 4, then the program's own 1.1 to 1.6 from index 5),
            // ind_pres (9 at index 6), modFrete (9 at index 5), ind_final by index.
            foreach (string tipo in new[] { "0 - Entrada", "1 - Saída" })
                cbxTipoNf.Items.Add(tipo);
            foreach (string finalidade in new[] { "1 - Normal", "2 - Complementar", "3 - Ajuste", "4 - Devolução de Mercadoria" })
                cbxTipoFinalidade.Items.Add(finalidade);
            // A disabled ComboBoxItem serves as a caption the user cannot pick; it pushes the six
            // 1.x entries to indexes 5 to 10.
            cbxTipoFinalidade.Items.Add(new ComboBoxItem { Content = "Outras finalidades:", IsEnabled = false });
            foreach (string finalidade in new[] { "1.1 - Garantia", "1.2 - Devolução de Bens", "1.3 - Referente a Cupom Fiscal",
                "1.4 - Retorno de Industrialização", "1.5 - Retorno de Industrialização não Utilizada", "1.6 - Cobrança de Industrialização" })
                cbxTipoFinalidade.Items.Add(finalidade);
            foreach (string presenca in new[] { "0 - Não se aplica", "1 - Operação presencial", "2 - Não presencial, pela Internet",
                "3 - Não presencial, teleatendimento", "4 - NFC-e com entrega a domicílio", "5 - Presencial, fora do estabelecimento",
                "9 - Não presencial, outros" })
                cbxIndPresenca.Items.Add(presenca);
            foreach (string final in new[] { "0 - Normal", "1 - Consumidor Final" })
                cbxIndFinal.Items.Add(final);
            foreach (string frete in new[] { "0 - Por conta do Remetente (CIF)", "1 - Por conta do Destinatário (FOB)",
                "2 - Por conta de Terceiros", "3 - Transporte Próprio por conta do Remetente",
                "4 - Transporte Próprio por conta do Destinatário", "9 - Sem Ocorrência de Transporte" })
                cbxTipFrete.Items.Add(frete);

            //********************/ Estado inicial /***************************//
            // Tags as Habilitado(false) and a list with no NF-e selected leave them ("A" on, "D"
            // off); DadosGridNFe, the context menus and HabilitarVolumes change them from there.
            imgEditar.Tag = imgAddVolume.Tag = imgEditarVolume.Tag = "A";
            imgOk.Tag = imgEmail.Tag = imgEnv.Tag = imgAtuaEmail.Tag = imgEntrega.Tag = imgRetirada.Tag = imgAddChave.Tag =
                imgAddProd.Tag = imgOkVolume.Tag = imgMnCancelaNfe.Tag = imgMnCarta.Tag = imgMnXML.Tag =
                mnImgAddVol.Tag = mnImgEdtVol.Tag = "D";
            imgCancelar.Tag = "EA";
            imgAddExcluirRep.Tag = imgAddTitulo.Tag = "AD";

            //********************/ Janela /***************************//
            // CarregaProgresBar covers the window while the code shows it.
            LoadingRect.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(110, 0, 0, 0));
            // The rectangle is black at alpha 110 of 255, about 43% opaque, so the window stays
            // visible but dimmed under the overlay.
            Add(CarregaProgresBar, LoadingRect);
            // Z-index 100 keeps the overlay above the other children of grid regardless of the
            // order they were added in.
            Panel.SetZIndex(CarregaProgresBar, 100);

            // The tool bar and status bar rows size to content; the body row takes the remaining
            // height.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // CarregaProgresBar starts at row 0 and spans all three rows (3, 1), covering tool
            // bar, body and status bar.
            Add(grid,
                Pos(topo, 0, 0),
                Pos(corpo, 1, 0),
                Pos(gdBarraStatus, 2, 0),
                Pos(CarregaProgresBar, 0, 0, 3, 1));
        }

        /// <summary>
        /// Adds in argument order, which is the flow order in stack and wrap panels and the drawing
        /// order among overlapping children, later on top. An element that already has a parent
        /// makes Children.Add throw.
        /// </summary>
        private static void Add(Panel pai, params UIElement[] filhos)
        {
            foreach (UIElement filho in filhos)
                pai.Children.Add(filho);
        }

        /// <summary>
        /// Sets all four Grid attached properties, so a span left by an earlier call is reset to 1
        /// unless given. The values take effect only inside a Grid; the same element is returned
        /// for inline use.
        /// </summary>
        private static T Pos<T>(T elemento, int linha, int coluna, int linhas = 1, int colunas = 1) where T : UIElement
        {
            Grid.SetRow(elemento, linha);
            Grid.SetColumn(elemento, coluna);
            Grid.SetRowSpan(elemento, linhas);
            Grid.SetColumnSpan(elemento, colunas);
            return elemento;
        }

        /// <summary>
        /// A caption over the control, and the controls that go with it (a search or calculator
        /// button) to its right. A width of 0 leaves the control's own width.
        /// </summary>
        private static StackPanel Campo(string titulo, double largura, FrameworkElement controle, params UIElement[] junto)
        {
            // For example, Campo("UF", 40, edtUF_dest) gives a label over a 40-pixel box. With
            // extra elements, as for CFOP, the box and the extras share a horizontal line under
            // the label.
            if (largura > 0)
                controle.Width = largura;
            var campo = new StackPanel { Margin = new Thickness(3, 0, 3, 3) };
            campo.Children.Add(new Label { Content = titulo, Padding = new Thickness(0, 2, 0, 1) });
            // With no extras the control goes straight under the label, with no horizontal panel
            // around it.
            if (junto.Length == 0)
            {
                campo.Children.Add(controle);
                return campo;
            }
            var linha = new StackPanel { Orientation = Orientation.Horizontal };
            linha.Children.Add(controle);
            Add(linha, junto);
            campo.Children.Add(linha);
            return campo;
        }

        /// <summary>
        /// A button with no caption of its own, placed to line up with the inputs of a row.
        /// </summary>
        private static Button Abaixo(Button botao)
        {
            // The 3-pixel bottom margin equals Campo's, so in a WrapPanel row the button's bottom
            // edge meets the bottom edge of the inputs.
            botao.VerticalAlignment = VerticalAlignment.Bottom;
            botao.Margin = new Thickness(3, 0, 3, 3);
            return botao;
        }

        /// <summary>
        /// Replaces the button's Content with the image, 16 high, plus a caption to its right when
        /// texto is not empty. Margin and padding match Texto, so icon buttons and text buttons
        /// line up.
        /// </summary>
        private static void Botao(Button botao, Image imagem, string texto)
        {
            imagem.Height = 16;
            var conteudo = new StackPanel { Orientation = Orientation.Horizontal };
            conteudo.Children.Add(imagem);
            if (texto.Length > 0)
                conteudo.Children.Add(new TextBlock { Text = texto, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
            botao.Content = conteudo;
            botao.Margin = new Thickness(2);
            botao.Padding = new Thickness(4, 1, 4, 1);
        }

        /// <summary>
        /// Replaces Content with the string and uses the same margin and padding as Botao.
        /// </summary>
        private static void Texto(Button botao, string texto)
        {
            botao.Content = texto;
            botao.Margin = new Thickness(2);
            botao.Padding = new Thickness(4, 1, 4, 1);
        }

        /// <summary>
        /// Makes both TextBlocks children of a new panel, so each pair can serve only one target; a
        /// second Dica with the same blocks would throw.
        /// </summary>
        private static void Dica(FrameworkElement alvo, TextBlock titulo, TextBlock detalhe)
        {
            titulo.FontWeight = FontWeights.Bold;
            var dica = new StackPanel();
            dica.Children.Add(titulo);
            dica.Children.Add(detalhe);
            alvo.ToolTip = dica;
        }

        /// <summary>
        /// Appends, so a tab's index follows the order of the Aba calls on that control.
        /// </summary>
        private static void Aba(TabControl abas, TabItem aba, string titulo, UIElement conteudo)
        {
            aba.Header = titulo;
            aba.Content = conteudo;
            abas.Items.Add(aba);
        }
    }
}
