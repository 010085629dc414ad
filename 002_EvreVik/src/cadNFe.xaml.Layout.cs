using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvreVik
{
    public partial class cadNFe
    {
        /// <summary>
        /// Set to this window in InitializeComponent.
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
        /// <summary>
        /// Every Button inside myErros has its Click routed to Button_Click through an implicit
        /// style added in InitializeComponent.
        /// </summary>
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
        /// <summary>
        /// METHODKEYDOWN matches on the Name given here, as it does for edtRepresentante and
        /// edtCFOPCod. Renaming one of them breaks that match.
        /// </summary>
        internal TextBox edtCliente;
        internal ComboBox cbxCliente;
        internal TextBlock txtAjuda;
        internal Grid GridCliente;
        internal Button btnAtulizarCliente;
        internal Image imgCadTipo;
        internal ComboBox cbxTipoNf;
        internal ComboBox cbxTipoFinalidade;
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
        /// <summary>
        /// Made visible by double-clicking a row in GridProduto.
        /// </summary>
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
        internal Grid varsp2;
        internal System.Windows.Shapes.Rectangle LoadingRect;

        /// <summary>
        /// The window declares the markup connector interfaces (cadNFe.6.xaml.cs), but no markup
        /// is loaded for it: InitializeComponent creates each control and wires its handlers, so
        /// there is no connection id to hand a target to.
        /// </summary>
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
        }

        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
        }

        /// <summary>
        /// Sets Name when the element is created. Handlers that switch on Name, such as
        /// METHODKEYDOWN, rely on it being the same as the field name.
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
            var mnCadProduto = new MenuItem();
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
        }
    }
}
