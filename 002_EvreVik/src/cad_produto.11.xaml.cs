using EvreVik.Custom_Control;
using Npgsql;
using System;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para cad_produto.xaml
    /// </summary>
    public partial class cad_produto : Window
    {
        /// <summary>
        /// _NoCreate stops OnActivated from reloading the combos and the product.
        /// _CamposPreenchidos is true only after a complete successful fill.
        /// </summary>
        private Boolean resizing = false, StatusProd = true, cancelado = false,
            _CamposPreenchidos = false, _NoCreate = false, _MenuFixo = false, PararImagem = false;

        /// <summary>
        /// Holds the codauxiliar used as the search key. BuscaProd overwrites it with the stored
        /// value after a successful load.
        /// </summary>
        private string strCodProd;
        private PrintDialog _Impress = null;
        private acesso Conn = new acesso();

        #region Controles
        private TabControl myTab = new TabControl(), myTabOutros = new TabControl(), myTabImpostos = new TabControl();

        private TabItem tabAj = new TabItem();

        private TextBlock txtDescRedu = new TextBlock(), Status = new TextBlock(), txtUnidCompra = new TextBlock(), edtRa = new TextBlock(),
            labelUnidEstoque = new TextBlock(), txtUnidEstoq = new TextBlock(), txtAtacado = new TextBlock(), txtPromocao = new TextBlock(),
            txtncm = new TextBlock(), txtCFOP_Saida = new TextBlock(), txtCFOP_Entrada = new TextBlock(), txtIcms = new TextBlock(),
            txtcst = new TextBlock(), _txtEqIPI = new TextBlock(), txtEqIPI = new TextBlock(), txtDescprodC = new TextBlock(),
            txtUniLoteC = new TextBlock(), txtUniCompradaC = new TextBlock(), txtDescprod = new TextBlock(), txtUniLote = new TextBlock(),
            txtUniComprada = new TextBlock(), TipTitulo = new TextBlock(), TipDetalhe = new TextBlock(), TipTilCancelar = new TextBlock(),
            TipDetalheCalcelar = new TextBlock(), txtTituloObs = new TextBlock(), txtDesc = new TextBlock();

        internal ComboBox cbxGrupoProd = new ComboBox(), cbxTipoProd = new ComboBox(), cbxMarca = new ComboBox(), cbxEstoqPadrao = new ComboBox(),
            cbxUniCompra = new ComboBox(), cbxUniUso = new ComboBox(), cbxConvEnt = new ComboBox(), cbxUniPeso = new ComboBox(),
            cbxUniMedida = new ComboBox(), cbxOrigem = new ComboBox(), cbxModBC = new ComboBox(), cbxModBCST = new ComboBox(),
            cbxCST_IPI = new ComboBox(), cbxCST_PIS = new ComboBox(), cbxCST_Cofins = new ComboBox(), cbxEscala = new ComboBox(),
            cbxTipoPrazo = new ComboBox();

        private TextBox edtCodigo = new TextBox(), edtDesc = new TextBox(), edtDescRed = new TextBox(), edtCor = new TextBox(),
            edtValConv = new TextBox(), edtEmCompra = new TextBox(), edtPosicao = new TextBox(), edtEmEstoque = new TextBox(),
            edtEstoqMinimo = new TextBox(), edtAuxTamanho = new TextBox(), edtPeso = new TextBox(), edtAltura = new TextBox(),
            edtLargura = new TextBox(), edtCompr = new TextBox(), edtQtdAtacado = new TextBox(), edtCEAN = new TextBox(),
            edtCestCod = new TextBox(), edtNCMCod = new TextBox(), edtCFOPCodSaida = new TextBox(), edtNCMDesc = new TextBox(),
            edtCFOPDesc = new TextBox(), edtCFOPCodImpNFe = new TextBox(), edtCFOPDescImpNFe = new TextBox(), edtCSTDesc = new TextBox(),
            edtAliqICMsNormal = new TextBox(), edtAliqCerdICMS = new TextBox(), edtAliqReduBC = new TextBox(), edtAliqICMsRedu = new TextBox(),
            edtMVA = new TextBox(), edtAliqICMsReduST = new TextBox(), edtpST = new TextBox(), edtAliqICMSST = new TextBox(),
            edtpFCPST = new TextBox(), edtCodEnqIpi = new TextBox(), edtAliqIPI = new TextBox(), edtDescEnqIPI = new TextBox(),
            edtEXTIPI = new TextBox(), edtAliqPIS = new TextBox(), edtAliqCofins = new TextBox(), edtPesoL = new TextBox(),
            edtnFCI = new TextBox(), edtCnpjFab = new TextBox(), edtInfoAdd = new TextBox(), edtCodigoC = new TextBox(),
            edtRefCliente = new TextBox(), edtLoteC = new TextBox(), edtDataUtimaCompC = new TextBox(), edtValorPagoC = new TextBox(),
            edtQtdVendida = new TextBox(), edtCodigoF = new TextBox(), edtRefForn = new TextBox(), edtLote = new TextBox(),
            edtPrazo = new TextBox(), edtDataUtimaComp = new TextBox(), edtValorPago = new TextBox(), edtQtdComprado = new TextBox(),
            edtObs = new TextBox();

        private Border back = new Border(), Toggle = new Border();
        private Rectangle Fundo = new Rectangle();

        private Button btnBuscaServ = new Button(), btnAddPrazo = new Button(), btnImageAjuda = new Button(), btnFoto = new Button(),
            btnQRCode = new Button(), btnDescPrato = new Button(), btnReceita = new Button(), btnCalcCustoComImp = new Button(),
            btnCalcCustoSemImp = new Button(), btnCalcMarkap = new Button(), btnCalcVlrVenda = new Button(), btnPrcDescAvista = new Button(),
            btnCalcVlrVendaAvista = new Button(), btnCalcDescAtacado = new Button(), btnCalcVlrAtacado = new Button(), btnAddDesconto = new Button(),
            btnCancelarDesconto = new Button(), btnCalcMarDesc = new Button(), btnCalcNovoVlrVenda = new Button(), btnprodu = new Button(),
            btnNCM = new Button(), btnCFOP = new Button(), btnCFOPImpNFe = new Button(), btnCST = new Button(),
            btnEqIPI = new Button(), btnCalcCustoPadraoC = new Button(), btnAddCliente = new Button(), btnCalcCustoPadrao = new Button(),
            btnAddFornecedor = new Button(), ButtonOpenMenu = new Button(), btnAjuda = new Button(), btnAdd = new Button(),
            btnEditar = new Button(), btnCopiar = new Button(), btnOk = new Button(), btnCancelar = new Button(),
            btnEstoq = new Button(), btnAtualizar = new Button(), btnOKInfo = new Button(), btnCancelInfo = new Button();

        private Image imgPodAlt = new Image(), myFoto = new Image(), imgDelPrecoAtacado = new Image(), imgAddDesc = new Image(),
            imgCancelDesc = new Image(), imgBuscaBarra = new Image(), imgAddCliente = new Image(), imgDelPrecoCliente = new Image(),
            imgAddForn = new Image(), imgCancelItem = new Image(), imgAdd = new Image(), imgEditar = new Image(),
            imgCopiar = new Image(), imgOk = new Image(), imgCancelar = new Image(), imgEstoq = new Image(),
            imgAtualizar = new Image(), IconRestObs = new Image();

        private GroupBox grupEspeciais = new GroupBox(), GridEmEstoque = new GroupBox(), GrupoAtacado = new GroupBox();

        private CheckBox ckEtiqueta = new CheckBox(), ckContrEstoque = new CheckBox(), ckSomarEstoque = new CheckBox(), ckEstrutura = new CheckBox(),
            ckPdv = new CheckBox(), ckPreferencial = new CheckBox(), chkAtacado = new CheckBox(), chkEmPromocao = new CheckBox();

        private StackPanel gridPDV = new StackPanel(), gridRestaurante = new StackPanel(), gridVlrAvista = new StackPanel(),
            stpModBC = new StackPanel(), stpModBCST = new StackPanel(), imgMenu = new StackPanel();

        private Grid GridFoto = new Grid(), btnActionFoto = new Grid(), LoaderImage = new Grid(), BtnsAtacado = new Grid(),
            ST_Retido = new Grid(), GridMenuAba = new Grid(), gridObs = new Grid(), CarregaProgresBar = new Grid();

        private ProgressLoader Loader = new ProgressLoader();

        private Xceed.Wpf.Toolkit.CalculatorUpDown edtCustoComImp = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtCustoSemImp = new Xceed.Wpf.Toolkit.CalculatorUpDown(), edtMarkap = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtVlrVenda = new Xceed.Wpf.Toolkit.CalculatorUpDown(), edtPrcDescAvista = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtVlrVendaAvista = new Xceed.Wpf.Toolkit.CalculatorUpDown(), edtDescAtacado = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtVlrVendaAtacado = new Xceed.Wpf.Toolkit.CalculatorUpDown(), edtMarDesc = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtNovoVlrVenda = new Xceed.Wpf.Toolkit.CalculatorUpDown(), edtVlrVendaPadraoC = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtCustoPadraoF = new Xceed.Wpf.Toolkit.CalculatorUpDown();

        private Xceed.Wpf.Toolkit.CalculatorUpDown edtVlrCusto = new Xceed.Wpf.Toolkit.CalculatorUpDown();

        private DatePicker cbxAtacadoDtInicial = new DatePicker(), cbxAtacadoDtFinal = new DatePicker(),
            cbxDtInicial = new DatePicker(), cbxDatafinal = new DatePicker();

        private DataGrid GridAtacado = new DataGrid(), GridCliente = new DataGrid(), GridFornecedor = new DataGrid();

        private ContextMenu ContextMenuAtacado = new ContextMenu(), gridProdCliente = new ContextMenu(), gridProdFornecedor = new ContextMenu();

        private MenuItem mnExcluirItemAtacado = new MenuItem(), mnEditarAtacado = new MenuItem(), mnExcluirItemCliente = new MenuItem(),
            mnHistoricoPreco = new MenuItem(), mnExcluirItem = new MenuItem();

        private ListView ListErros = new ListView();
        #endregion

        #region Layout
        /// <summary>
        /// Attaches all event handlers and builds the root grid. Children added later draw on top,
        /// so CarregaProgresBar covers the tabs, the menu and the notes panel.
        /// </summary>
        private void InitializeComponent()
        {
            //********************/ Janela /***************************//
            Closing += Window_Closing;
            PreviewKeyDown += Window_PreviewKeyDown;

            //********************/ Principal /***************************//
            cbxGrupoProd.SelectionChanged += cbxGrupoProd_SelectionChanged;
            Button btnGrupo = new Button();
            btnGrupo.Click += btnGrupo_Click;
            cbxTipoProd.SelectionChanged += cbxTipoProd_SelectionChanged;

            Grid gridStatus = new Grid();
            gridStatus.MouseUp += Grid_MouseUp;

            edtDesc.KeyDown += edtDesc_KeyDown;
            btnBuscaServ.Click += btnBuscaServ_Click;
            edtDescRed.KeyDown += edtDescRed_KeyDown;
            Button btnMarca = new Button();
            btnMarca.Click += btnMarca_Click;

            //********************/ Unidades /***************************//
            cbxUniCompra.SelectionChanged += cbxUniCompra_SelectionChanged;
            cbxUniUso.SelectionChanged += cbxUniUso_SelectionChanged;
            Button btnUnidade = new Button();
            btnUnidade.Click += btnUnidade_Click;
            edtEmCompra.KeyDown += edtEmCompra_KeyDown;

            //********************/ Aba Especiais /***************************//
            ckEstrutura.Checked += ckEstrutura_Checked;

            GridFoto.Drop += GridFoto_Drop;
            GridFoto.MouseEnter += GridFoto_MouseEnter;
            GridFoto.MouseLeave += GridFoto_MouseLeave;
            btnImageAjuda.Click += btnImageAjuda_Click;
            Button btnSalvarFoto = new Button();
            btnSalvarFoto.Click += SalvarFoto_Click;
            Button btnApgFoto = new Button();
            btnApgFoto.Click += ApgFoto_Click;
            btnFoto.Click += btnAddFoto_Click;
            btnQRCode.Click += btnQRCode_Click;

            //********************/ Aba Ficha Técnica /***************************//
            btnDescPrato.Click += btnDescPrato_Click;
            btnReceita.Click += btnReceita_Click;

            //********************/ Aba Estoque /***************************//
            edtEmEstoque.KeyDown += edtEmEstoque_KeyDown;
            edtEstoqMinimo.KeyDown += edtEmEstoque_KeyDown;
            edtPeso.KeyDown += edtPeso_KeyDown;
            edtAltura.KeyDown += edtAltura_KeyDown;
            edtLargura.KeyDown += edtLargura_KeyDown;
            edtCompr.KeyDown += edtCompr_KeyDown;

            //********************/ Preços /***************************//
            edtCustoComImp.LostFocus += edtCustoComImp_LostFocus;
            btnCalcCustoComImp.Click += btnCalcCustoComImp_Click;
            edtCustoSemImp.LostFocus += edtCustoSemImp_LostFocus;
            btnCalcCustoSemImp.Click += btnCalcCustoSemImp_Click;
            edtMarkap.LostFocus += EdtMarkap_LostFocus;
            edtMarkap.KeyUp += EdtMarkap_KeyUp;
            btnCalcMarkap.Click += BtnCalcMarkap_Click;
            edtVlrVenda.LostFocus += edtVlrVenda_LostFocus;
            edtVlrVenda.KeyDown += edtVlrVenda_KeyDown;
            edtVlrVenda.KeyUp += edtVlrVenda_KeyUp;
            btnCalcVlrVenda.Click += btnCalcVlrVenda_Click;
            edtPrcDescAvista.LostFocus += edtPrcDescAvista_LostFocus;
            edtPrcDescAvista.KeyUp += edtPrcDescAvista_KeyUp;
            btnPrcDescAvista.Click += btnPrcDescAvista_Click;
            edtVlrVendaAvista.LostFocus += edtVlrVendaAvista_LostFocus;
            edtVlrVendaAvista.KeyDown += edtVlrVendaAvista_KeyDown;
            btnCalcVlrVendaAvista.Click += btnCalcVlrVendaAvista_Click;

            //-- Atacado --//
            chkAtacado.Checked += chkAtacado_Checked;
            chkAtacado.Unchecked += chkAtacado_Unchecked;
            edtDescAtacado.LostFocus += edtDescAtacado_LostFocus;
            edtDescAtacado.KeyUp += edtDescAtacado_KeyUp;
            btnCalcDescAtacado.Click += btnCalcDescAtacado_Click;
            edtVlrVendaAtacado.LostFocus += edtVlrVendaAtacado_LostFocus;
            edtVlrVendaAtacado.KeyUp += edtVlrVendaAtacado_KeyUp;
            btnCalcVlrAtacado.Click += btnCalcVlrAtacado_Click;

            GridAtacado.PreviewMouseWheel += GridAtacado_PreviewMouseWheel;
            GridAtacado.SelectionChanged += GridAtacado_SelectionChanged;
            GridAtacado.ContextMenuOpening += GridAtacado_ContextMenuOpening;
            mnExcluirItemAtacado.Icon = imgDelPrecoAtacado;
            mnExcluirItemAtacado.Click += mnExcluirItemAtacado_Click;
            mnEditarAtacado.Click += mnEditarAtacado_Click;
            ContextMenuAtacado.Items.Add(mnExcluirItemAtacado);
            ContextMenuAtacado.Items.Add(mnEditarAtacado);
            GridAtacado.ContextMenu = ContextMenuAtacado;

            btnAddDesconto.Click += btnAddDesconto_Click;
            btnCancelarDesconto.Click += btnCancelarDesconto_Click;

            //-- Desconto --//
            chkEmPromocao.Checked += chkEmPromocao_Checked;
            chkEmPromocao.Unchecked += chkEmPromocao_Unchecked;
            edtMarDesc.LostFocus += edtMarDesc_LostFocus;
            edtMarDesc.KeyUp += edtMarDesc_KeyUp;
            btnCalcMarDesc.Click += btnCalcMarDesc_Click;
            edtNovoVlrVenda.LostFocus += edtNovoVlrVenda_LostFocus;
            btnCalcNovoVlrVenda.Click += btnCalcNovoVlrVenda_Click;

            //********************/ Fiscal /***************************//
            edtCEAN.PreviewKeyDown += edtCEAN_PreviewKeyDown;
            edtCEAN.PreviewMouseLeftButtonUp += edtCEAN_PreviewMouseLeftButtonUp;
            btnprodu.Click += btnBarras_Click;
            btnNCM.Click += btnNCM_Click;
            btnCFOP.Click += btnCFOP_Click;
            btnCFOPImpNFe.Click += btnCFOPImpNFe_Click;
            btnCST.Click += btnCST_Click;
            btnEqIPI.Click += btnEqIPI_Click;
            edtAliqIPI.MouseLeftButtonUp += edtAliqIPI_MouseLeftButtonUp;
            cbxEscala.SelectionChanged += cbxEscala_SelectionChanged;
            edtCnpjFab.KeyDown += edtCnpjFab_KeyDown;
            edtCnpjFab.LostFocus += edtCnpjFab_LostFocus;

            //********************/ Clientes /***************************//
            btnAddCliente.Click += btnAddCliente_Click;
            GridCliente.PreviewMouseWheel += GridCliente_PreviewMouseWheel;
            GridCliente.SelectionChanged += GridCliente_SelectionChanged;
            GridCliente.ContextMenuOpening += GridCliente_ContextMenuOpening;
            mnExcluirItemCliente.Icon = imgDelPrecoCliente;
            mnExcluirItemCliente.Click += mnExcluirItemCliente_Click;
            mnHistoricoPreco.Click += mnHistoricoPreco_Click;
            gridProdCliente.Items.Add(mnExcluirItemCliente);
            gridProdCliente.Items.Add(mnHistoricoPreco);
            GridCliente.ContextMenu = gridProdCliente;

            //********************/ Fornecedor /***************************//
            edtPrazo.KeyDown += edtPrazo_KeyDown;
            btnAddFornecedor.Click += btnAddFornecedor_Click;
            GridFornecedor.PreviewMouseWheel += GridFornecedor_PreviewMouseWheel;
            GridFornecedor.SelectionChanged += GridFornecedor_SelectionChanged;
            GridFornecedor.MouseLeftButtonUp += GridFornecedor_MouseLeftButtonUp;
            GridFornecedor.ContextMenuOpening += GridFornecedor_ContextMenuOpening;
            mnExcluirItem.Icon = imgCancelItem;
            mnExcluirItem.Click += mnExcluirItem_Click;
            gridProdFornecedor.Items.Add(mnExcluirItem);
            GridFornecedor.ContextMenu = gridProdFornecedor;

            //********************/ Menu /***************************//
            ListErros.MouseUp += ListErros_MouseUp;
            ListErros.LostFocus += ListErros_LostFocus;
            // Each error (classListaErroNFe) shows its icon and short text, and a button that
            // removes that error from the list.
            FrameworkElementFactory itemErro = new FrameworkElementFactory(typeof(StackPanel));
            itemErro.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory imgErro = new FrameworkElementFactory(typeof(Image));
            imgErro.SetValue(Image.WidthProperty, 16.0);
            imgErro.SetValue(Image.HeightProperty, 16.0);
            imgErro.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding("img_erro"));
            itemErro.AppendChild(imgErro);
            FrameworkElementFactory txtErro = new FrameworkElementFactory(typeof(TextBlock));
            txtErro.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("desc_redu_erro"));
            txtErro.SetBinding(TextBlock.ToolTipProperty, new System.Windows.Data.Binding("desc_erro"));
            txtErro.SetValue(TextBlock.MarginProperty, new Thickness(4, 0, 4, 0));
            itemErro.AppendChild(txtErro);
            FrameworkElementFactory btnExcItemList = new FrameworkElementFactory(typeof(Button));
            btnExcItemList.SetValue(Button.ContentProperty, "X");
            btnExcItemList.AddHandler(Button.ClickEvent, new RoutedEventHandler(btnExcItemList_Click));
            itemErro.AppendChild(btnExcItemList);
            ListErros.ItemTemplate = new DataTemplate { VisualTree = itemErro };
            ButtonOpenMenu.Click += ButtonOpenMenu_Click;
            btnAjuda.Click += btnAjuda_Click;
            btnAdd.Click += btnAdd_Click;
            btnEditar.Click += btnEditar_Click;
            btnCopiar.Click += btnCopiar_Click;
            btnOk.Click += btnOk_Click;
            btnCancelar.Click += btnExcluirCancelar_Click;
            btnEstoq.Click += btnEstoq_Click;
            btnAtualizar.Click += btnAtualizar_Click;

            //********************/ Observação /***************************//
            edtObs.AddHandler(System.Windows.Controls.Primitives.ScrollBar.ScrollEvent,
                new System.Windows.Controls.Primitives.ScrollEventHandler(edtObs_Scroll));
            btnOKInfo.Click += btnOKInfo_Click;
            btnCancelInfo.Click += btnCancelInfo_Click;

            Grid raiz = new Grid();
            raiz.Children.Add(myTab);
            raiz.Children.Add(GridMenuAba);
            raiz.Children.Add(gridObs);
            raiz.Children.Add(CarregaProgresBar);
            Content = raiz;
        }
        #endregion

        /// <summary>
        /// Resets every tab to the defaults of a new product and hides the side menu.
        /// </summary>
        private void cPreenchidos()
        {
            // Marks the form as not filled before clearing, so nothing treats the half-cleared
            // form as loaded.
            _CamposPreenchidos = false;
            edtCodigo.Text = edtDesc.Text = edtDescRed.Text = edtCor.Text = edtPosicao.Text = "";
            edtCEAN.Text = edtAuxTamanho.Text = edtPeso.Text = edtAltura.Text = edtLargura.Text = edtCompr.Text = "";
            // Selects "UN" when the list contains that exact string, otherwise the first item,
            // otherwise an empty string. For example, items {"KG","UN"} select "UN" and
            // {"KG","CX"} select "KG". IndexOf compares whole items, so the items must be plain
            // strings.
            cbxUniMedida.SelectedValue = (cbxUniMedida.Items.Count > 0 & cbxUniMedida.Items.IndexOf("UN") >= 0) ? "UN" : ((cbxUniMedida.Items.Count > 0) ? cbxUniMedida.Items[0] : "");
            cbxUniMedida.SelectedValue = (cbxUniMedida.Items.Count > 0 & cbxUniMedida.Items.IndexOf("UN") >= 0) ? "UN" : ((cbxUniMedida.Items.Count > 0) ? cbxUniMedida.Items[0] : "");
            cbxUniCompra.SelectedValue = (cbxUniCompra.Items.Count > 0 & cbxUniCompra.Items.IndexOf("UN") >= 0) ? "UN" : ((cbxUniCompra.Items.Count > 0) ? cbxUniCompra.Items[0] : "");
            // The use unit starts out equal to whatever measure unit was just chosen above, so
            // this line must stay after the measure unit assignment.
            cbxUniUso.SelectedValue = cbxUniMedida.SelectedValue;
            // The chained assignment runs right to left: cbxOrigem.Text is cleared first, and its
            // "" result is then assigned as SelectedValue to all three combos.
            cbxOrigem.SelectedValue = cbxUniPeso.SelectedValue = cbxEscala.SelectedValue = cbxOrigem.Text = "";

            cbxConvEnt.SelectedIndex = -1;
            edtEstoqMinimo.Text = edtEmEstoque.Text = edtValConv.Text = edtEmCompra.Text = edtInfoAdd.Text = edtCnpjFab.Text = "";
            ckPdv.IsChecked = ckPreferencial.IsChecked = ckSomarEstoque.IsChecked = ckEstrutura.IsChecked = ckContrEstoque.IsChecked = ckEtiqueta.IsChecked = false;

            edtCodigoF.Text = edtRefForn.Text = edtDataUtimaComp.Text = edtValorPago.Text = edtPrazo.Text = edtLote.Text = edtQtdComprado.Text = "";
            edtCustoPadraoF.Value = 0;

            edtCodigoC.Text = edtRefCliente.Text = edtDataUtimaCompC.Text = edtValorPagoC.Text = edtQtdVendida.Text = "";
            edtVlrVendaPadraoC.Value = 0;
            // Delivery term type defaults to "D" after a reset.
            cbxTipoPrazo.SelectedValue = "D";

            // These three CST combos are set to a two-space value, which selects an item only if
            // one has exactly that value.
            cbxCST_PIS.SelectedValue = "  ";
            cbxCST_Cofins.SelectedValue = "  ";
            cbxCST_IPI.SelectedValue = "  ";
            cbxModBC.SelectedValue = "3";
            cbxModBCST.SelectedValue = "0";

            edtMarDesc.Value = 0;
            edtPesoL.Text = edtLargura.Text = edtAltura.Text = edtCompr.Text = edtnFCI.Text = edtEXTIPI.Text = "";
            edtAliqICMsNormal.Text = edtAliqReduBC.Text = edtAliqICMsRedu.Text = edtAliqCerdICMS.Text = edtMVA.Text = edtAliqICMsReduST.Text = edtpST.Text = "";
            edtAliqICMSST.Text = edtpFCPST.Text = edtCodEnqIpi.Text = edtAliqIPI.Text = edtAliqPIS.Text = edtAliqCofins.Text = edtPesoL.Text = "";
            edtCFOPCodSaida.Text = edtCFOPDesc.Text = edtCFOPCodImpNFe.Text = edtCFOPDescImpNFe.Text = "";
            edtCestCod.Text = edtNCMCod.Text = edtNCMDesc.Text = edtCSTDesc.Text = "";
            edtCustoComImp.Value = edtCustoSemImp.Value = edtMarkap.Value = edtVlrVenda.Value = edtVlrVendaAvista.Value = edtPrcDescAvista.Value =
                edtNovoVlrVenda.Value = edtDescAtacado.Value = edtVlrVendaAtacado.Value =
                edtVlrCusto.Value = 0;

            //********************/ Aba Especiais /***************************//
            edtAuxTamanho.IsReadOnly = true;

            //********************/ Aba Ficha Técnica /***************************//
            gridRestaurante.IsEnabled = btnDescPrato.IsEnabled = false;

            //********************/ Aba Estoque /***************************//
            GridFornecedor.ItemsSource = null;
            ckPreferencial.IsEnabled = false;

            //********************/ Aba Customizados /***************************//
            edtObs.Text = "";

            GridMenuAba.Visibility = Visibility.Hidden;
        }

        private void ModoDeTela()
        {
            this.Width = SystemParameters.PrimaryScreenWidth;
            this.Height = SystemParameters.PrimaryScreenHeight;
        }

    }
}
