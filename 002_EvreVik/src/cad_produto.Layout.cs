/*
 * Builds the product registration window entirely in code and resets its fields. Every control is
 * created once as a field, so the handlers that InitializeComponent attaches can reach it.
 * InitializeComponent then places each control into tab pages through the small builders Campo,
 * Linha, Pilha, Conteudo and Aba. cPreenchidos puts the fields back to an empty starting state and
 * clears _CamposPreenchidos. ModoDeTela sizes the window to the primary screen.
 */
using EvreVik.Custom_Control;
using Npgsql;
using System;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using static EvreVik.Custom_Control.ColunaGrade;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para cad_produto.xaml
    /// </summary>
    public partial class cad_produto : Window
    {
        /// <summary>
        /// Window-wide state flags. StatusProd starts true, which matches the "Ativo" caption and
        /// the toggle knob drawn at the right of its track. cPreenchidos sets _CamposPreenchidos
        /// back to false.
        /// </summary>
        private Boolean resizing = false, StatusProd = true, cancelado = false,
            _CamposPreenchidos = false, _NoCreate = false, _MenuFixo = false, PararImagem = false;

        private string strCodProd;
        private PrintDialog _Impress = null;

        #region Controles
        /// <summary>
        /// Three nested tab controls. myTab holds the pages. myTabOutros sits below the fiscal
        /// classification group on the Fiscal page, and myTabImpostos is the first page of
        /// myTabOutros.
        /// </summary>
        private TabControl myTab = new TabControl(), myTabOutros = new TabControl(), myTabImpostos = new TabControl();

        /// <summary>
        /// The help page is built directly rather than through Aba, so its single button is not
        /// wrapped in a ScrollViewer.
        /// </summary>
        private TabItem tabAj = new TabItem();

        /// <summary>
        /// Most of these sit beside a field as a unit or description label. txtDesc, txtDescRedu,
        /// txtIcms and _txtEqIPI are instead passed to Campo as the caption itself, so setting
        /// their Text changes the visible field title.
        /// </summary>
        private TextBlock txtDescRedu = new TextBlock(), Status = new TextBlock(), txtUnidCompra = new TextBlock(), edtRa = new TextBlock(),
            labelUnidEstoque = new TextBlock(), txtUnidEstoq = new TextBlock(), txtAtacado = new TextBlock(), txtPromocao = new TextBlock(),
            txtncm = new TextBlock(), txtCFOP_Saida = new TextBlock(), txtCFOP_Entrada = new TextBlock(), txtIcms = new TextBlock(),
            txtcst = new TextBlock(), _txtEqIPI = new TextBlock(), txtEqIPI = new TextBlock(), txtDescprodC = new TextBlock(),
            txtUniLoteC = new TextBlock(), txtUniCompradaC = new TextBlock(), txtDescprod = new TextBlock(), txtUniLote = new TextBlock(),
            txtUniComprada = new TextBlock(), TipTitulo = new TextBlock(), TipDetalhe = new TextBlock(), TipTilCancelar = new TextBlock(),
            TipDetalheCalcelar = new TextBlock(), txtTituloObs = new TextBlock(), txtDesc = new TextBlock();

        /// <summary>
        /// Internal rather than private, unlike the other controls. Some are filled from data and
        /// show a column through DisplayMemberPath. Others get fixed string items in
        /// InitializeComponent and are read by index or by first letter.
        /// </summary>
        internal ComboBox cbxGrupoProd = new ComboBox(), cbxTipoProd = new ComboBox(), cbxMarca = new ComboBox(), cbxEstoqPadrao = new ComboBox(),
            cbxUniCompra = new ComboBox(), cbxUniUso = new ComboBox(), cbxConvEnt = new ComboBox(), cbxUniPeso = new ComboBox(),
            cbxUniMedida = new ComboBox(), cbxOrigem = new ComboBox(), cbxModBC = new ComboBox(), cbxModBCST = new ComboBox(),
            cbxCST_IPI = new ComboBox(), cbxCST_PIS = new ComboBox(), cbxCST_Cofins = new ComboBox(), cbxEscala = new ComboBox(),
            cbxTipoPrazo = new ComboBox();

        /// <summary>
        /// Plain text inputs; cPreenchidos empties all of them by setting Text to "".
        /// </summary>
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

        /// <summary>
        /// back wraps the status switch (gridStatus). Fundo is the green rounded track and Toggle
        /// is the white knob laid over it, aligned to the right.
        /// </summary>
        private Border back = new Border(), Toggle = new Border();
        private Rectangle Fundo = new Rectangle();

        /// <summary>
        /// Buttons that only need a click handler (group, brand, unit, photo save and delete) are
        /// created as locals in InitializeComponent instead of being fields.
        /// </summary>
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

        /// <summary>
        /// Each icon is 16×16. The action images carry a state letter in Tag ("A", "D", "ED",
        /// "EA"), which InitializeComponent sets at start.
        /// </summary>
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

        /// <summary>
        /// GridMenuAba, gridObs and CarregaProgresBar are overlays that span both rows of the root
        /// grid. LoaderImage covers the photo while it is hidden or shown.
        /// </summary>
        private Grid GridFoto = new Grid(), btnActionFoto = new Grid(), LoaderImage = new Grid(), BtnsAtacado = new Grid(),
            ST_Retido = new Grid(), GridMenuAba = new Grid(), gridObs = new Grid(), CarregaProgresBar = new Grid();

        /// <summary>
        /// Centred inside CarregaProgresBar, which draws last and so covers the rest of the window.
        /// </summary>
        private ProgressLoader Loader = new ProgressLoader();

        /// <summary>
        /// Numeric calculator inputs from the Xceed toolkit. They hold a Value rather than text,
        /// and cPreenchidos sets each of them to 0.
        /// </summary>
        private Xceed.Wpf.Toolkit.CalculatorUpDown edtCustoComImp = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtCustoSemImp = new Xceed.Wpf.Toolkit.CalculatorUpDown(), edtMarkap = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtVlrVenda = new Xceed.Wpf.Toolkit.CalculatorUpDown(), edtPrcDescAvista = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtVlrVendaAvista = new Xceed.Wpf.Toolkit.CalculatorUpDown(), edtDescAtacado = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtVlrVendaAtacado = new Xceed.Wpf.Toolkit.CalculatorUpDown(), edtMarDesc = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtNovoVlrVenda = new Xceed.Wpf.Toolkit.CalculatorUpDown(), edtVlrVendaPadraoC = new Xceed.Wpf.Toolkit.CalculatorUpDown(),
            edtCustoPadraoF = new Xceed.Wpf.Toolkit.CalculatorUpDown();

        /// <summary>
        /// Declared apart from the other price inputs; InitializeComponent gives it no handler and
        /// no calculate button.
        /// </summary>
        private Xceed.Wpf.Toolkit.CalculatorUpDown edtVlrCusto = new Xceed.Wpf.Toolkit.CalculatorUpDown();

        /// <summary>
        /// The first two dates bound the wholesale price; the last two bound the promotion.
        /// </summary>
        private DatePicker cbxAtacadoDtInicial = new DatePicker(), cbxAtacadoDtFinal = new DatePicker(),
            cbxDtInicial = new DatePicker(), cbxDatafinal = new DatePicker();

        /// <summary>
        /// Columns are added by hand with AutoGenerateColumns off, so only the listed row fields
        /// appear.
        /// </summary>
        private DataGrid GridAtacado = new DataGrid(), GridCliente = new DataGrid(), GridFornecedor = new DataGrid();

        /// <summary>
        /// Despite their names, gridProdCliente and gridProdFornecedor are context menus; they are
        /// attached to GridCliente and GridFornecedor.
        /// </summary>
        private ContextMenu ContextMenuAtacado = new ContextMenu(), gridProdCliente = new ContextMenu(), gridProdFornecedor = new ContextMenu();

        private MenuItem mnExcluirItemAtacado = new MenuItem(), mnEditarAtacado = new MenuItem(), mnExcluirItemCliente = new MenuItem(),
            mnHistoricoPreco = new MenuItem(), mnExcluirItem = new MenuItem();

        /// <summary>
        /// Rows are drawn by a template bound to img_erro, desc_redu_erro and desc_erro, with an
        /// "X" button in each row.
        /// </summary>
        private ListView ListErros = new ListView();
        #endregion

        #region Layout
        /// <summary>
        /// Attaches all event handlers and lays out every control: the action bar (imgMenu) above
        /// the tabs (myTab), then, on top of them, the error list (GridMenuAba), the notes panel
        /// (gridObs) and the progress overlay (CarregaProgresBar). Children added later draw on
        /// top, so CarregaProgresBar covers the tabs, the menu and the notes panel.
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

            //********************/ Layout /***************************//
            // Every control above is placed once below. myTab keeps the tab order the code selects
            // by index: 0 Produto, 1 Preços, 2 Fiscal (myTabOutros: 0 Impostos, 1 Outros;
            // myTabImpostos: 0 ICMS, 1 IPI, 2 PIS, 3 COFINS), 3 Clientes, 4 Fornecedores.
            Title = "Cadastro de Produto";

            // Small buttons beside the fields they act on.
            foreach (Button b in new[] { btnGrupo, btnMarca, btnUnidade, btnAddPrazo })
            {
                b.Content = "+";
                b.Width = 24;
            }
            foreach (Button b in new[] { btnBuscaServ, btnNCM, btnCFOP, btnCFOPImpNFe, btnCST, btnEqIPI })
            {
                b.Content = "...";
                b.Width = 24;
            }
            foreach (Button b in new[] { btnCalcCustoComImp, btnCalcCustoSemImp, btnCalcMarkap, btnCalcVlrVenda, btnPrcDescAvista,
                btnCalcVlrVendaAvista, btnCalcDescAtacado, btnCalcVlrAtacado, btnCalcMarDesc, btnCalcNovoVlrVenda,
                btnCalcCustoPadraoC, btnCalcCustoPadrao })
            {
                b.Content = "=";
                b.Width = 24;
            }
            foreach (Image i in new[] { imgPodAlt, imgDelPrecoAtacado, imgAddDesc, imgCancelDesc, imgBuscaBarra, imgAddCliente,
                imgDelPrecoCliente, imgAddForn, imgCancelItem, imgAdd, imgEditar, imgCopiar, imgOk, imgCancelar, imgEstoq,
                imgAtualizar, IconRestObs })
            {
                i.Width = 16;
                i.Height = 16;
            }
            // Starting state of the action images as Habilitado(false) and Restaurar with no
            // product (id 0) leave it: "A" available, "D" not; cancel "ED" has nothing to delete,
            // the wholesale cancel "EA" as RestauraVlrAtacado sets it outside an edit.
            imgAdd.Tag = imgBuscaBarra.Tag = imgAddDesc.Tag = "A";
            imgEditar.Tag = imgOk.Tag = imgCopiar.Tag = imgEstoq.Tag = imgAddForn.Tag = imgAddCliente.Tag =
                imgCancelItem.Tag = imgDelPrecoCliente.Tag = "D";
            imgCancelar.Tag = "ED";
            imgCancelDesc.Tag = "EA";
            // No CST ICMS chosen yet: the code reads "" as none.
            edtCSTDesc.Tag = "";

            //-- Aba Produto: identificação --//
            Fundo.Width = 40;
            Fundo.Height = 20;
            Fundo.RadiusX = Fundo.RadiusY = 10;
            Fundo.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 137, 6));
            Toggle.Width = Toggle.Height = 16;
            Toggle.CornerRadius = new CornerRadius(8);
            Toggle.Margin = new Thickness(2);
            Toggle.Background = System.Windows.Media.Brushes.White;
            Toggle.HorizontalAlignment = HorizontalAlignment.Right;
            gridStatus.Width = 40;
            gridStatus.Height = 20;
            gridStatus.Cursor = System.Windows.Input.Cursors.Hand;
            gridStatus.Children.Add(Fundo);
            gridStatus.Children.Add(Toggle);
            back.Child = gridStatus;
            back.Margin = new Thickness(0, 0, 6, 0);
            Status.Text = "Ativo";
            Status.VerticalAlignment = VerticalAlignment.Center;

            txtDesc.Text = "Descrição";
            txtDescRedu.Text = "Descrição Reduzida";
            cbxGrupoProd.DisplayMemberPath = "descricao";
            cbxTipoProd.DisplayMemberPath = "decriClassif";
            cbxMarca.DisplayMemberPath = "marca";
            cbxEstoqPadrao.DisplayMemberPath = "descricao";
            edtRa.VerticalAlignment = VerticalAlignment.Center;
            edtRa.Margin = new Thickness(4, 0, 0, 0);

            GroupBox grpIdentificacao = new GroupBox { Header = "Identificação", Margin = new Thickness(4) };
            grpIdentificacao.Content = Linha(
                Campo("Código", 160, edtCodigo, imgPodAlt),
                Campo("Situação", 0, back, Status),
                Campo(txtDesc, 420, edtDesc, btnBuscaServ),
                Campo(txtDescRedu, 300, edtDescRed),
                Campo("Grupo", 220, cbxGrupoProd, btnGrupo),
                Campo("Tipo de Produto", 180, cbxTipoProd),
                Campo("Marca", 180, cbxMarca, btnMarca),
                Campo("Cor", 120, edtCor),
                Campo("Estoque Padrão", 180, cbxEstoqPadrao, btnAddPrazo),
                Campo("Posição", 100, edtPosicao, edtRa));

            //-- Aba Produto: unidades --//
            cbxUniCompra.DisplayMemberPath = "sigla";
            cbxUniUso.DisplayMemberPath = "sigla";
            // The stored id_conv is the item index.
            cbxConvEnt.Items.Add("Multiplicar");
            cbxConvEnt.Items.Add("Dividir");
            txtUnidCompra.VerticalAlignment = VerticalAlignment.Center;
            txtUnidCompra.Margin = new Thickness(4, 0, 0, 0);

            GroupBox grpUnidades = new GroupBox { Header = "Unidades", Margin = new Thickness(4) };
            grpUnidades.Content = Linha(
                Campo("Unidade de Compra", 90, cbxUniCompra),
                Campo("Unidade de Uso", 90, cbxUniUso, btnUnidade),
                Campo("Conversão de Entrada", 110, cbxConvEnt),
                Campo("Fator de Conversão", 90, edtValConv),
                Campo("Quantidade na Compra", 90, edtEmCompra, txtUnidCompra));

            //-- Aba Produto: estoque, peso e dimensões --//
            labelUnidEstoque.VerticalAlignment = txtUnidEstoq.VerticalAlignment = VerticalAlignment.Center;
            labelUnidEstoque.Margin = txtUnidEstoq.Margin = new Thickness(4, 0, 0, 0);
            edtEmEstoque.Width = 90;
            GridEmEstoque.Header = "Em Estoque";
            GridEmEstoque.Margin = new Thickness(4);
            GridEmEstoque.Content = Linha(edtEmEstoque, labelUnidEstoque);
            cbxUniPeso.Items.Add("KG");
            cbxUniPeso.Items.Add("G");
            cbxUniPeso.Width = 60;
            cbxUniMedida.Items.Add("MM");
            cbxUniMedida.Items.Add("CM");
            cbxUniMedida.Items.Add("M");

            GroupBox grpEstoque = new GroupBox { Header = "Estoque", Margin = new Thickness(4) };
            grpEstoque.Content = Linha(
                GridEmEstoque,
                Campo("Estoque Mínimo", 90, edtEstoqMinimo, txtUnidEstoq));

            GroupBox grpDimensoes = new GroupBox { Header = "Peso e Dimensões", Margin = new Thickness(4) };
            grpDimensoes.Content = Linha(
                Campo("Peso", 80, edtPeso, cbxUniPeso),
                Campo("Altura", 80, edtAltura),
                Campo("Largura", 80, edtLargura),
                Campo("Comprimento", 80, edtCompr),
                Campo("Unidade de Medida", 80, cbxUniMedida));

            //-- Aba Produto: especiais --//
            ckEtiqueta.Content = "Imprimir Etiqueta";
            ckContrEstoque.Content = "Controlar Estoque";
            ckSomarEstoque.Content = "Somar no Estoque";
            ckEstrutura.Content = "Contém Estrutura";
            ckPdv.Content = "Vender no PDV";
            ckPreferencial.Content = "Preferencial";
            foreach (CheckBox c in new[] { ckEtiqueta, ckContrEstoque, ckSomarEstoque, ckEstrutura, ckPdv, ckPreferencial })
                c.Margin = new Thickness(4, 3, 4, 3);
            gridPDV.Children.Add(ckPdv);
            gridPDV.Children.Add(ckPreferencial);
            grupEspeciais.Header = "Especiais";
            grupEspeciais.Margin = new Thickness(4);
            grupEspeciais.Content = Pilha(ckEtiqueta, ckContrEstoque, ckSomarEstoque, ckEstrutura, gridPDV,
                Campo("Tamanho", 100, edtAuxTamanho));

            //-- Aba Produto: foto --//
            btnSalvarFoto.Content = "Salvar";
            btnApgFoto.Content = "Apagar";
            btnImageAjuda.Content = "?";
            btnFoto.Content = "Adicionar Foto";
            btnQRCode.Content = "QR Code";
            foreach (Button b in new[] { btnSalvarFoto, btnApgFoto, btnImageAjuda, btnFoto, btnQRCode })
                b.Margin = new Thickness(2);
            GridFoto.Width = GridFoto.Height = 180;
            GridFoto.AllowDrop = true;
            GridFoto.Background = System.Windows.Media.Brushes.WhiteSmoke;
            myFoto.Stretch = System.Windows.Media.Stretch.Uniform;
            btnActionFoto.VerticalAlignment = VerticalAlignment.Bottom;
            btnActionFoto.HorizontalAlignment = HorizontalAlignment.Center;
            btnActionFoto.Children.Add(Linha(btnSalvarFoto, btnApgFoto, btnImageAjuda));
            LoaderImage.Background = System.Windows.Media.Brushes.WhiteSmoke;
            LoaderImage.Visibility = Visibility.Hidden;
            LoaderImage.Children.Add(new TextBlock { Text = "Carregando foto...", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center });
            GridFoto.Children.Add(myFoto);
            GridFoto.Children.Add(btnActionFoto);
            GridFoto.Children.Add(LoaderImage);

            GroupBox grpFoto = new GroupBox { Header = "Foto", Margin = new Thickness(4) };
            grpFoto.Content = Pilha(GridFoto, Linha(btnFoto, btnQRCode));

            //-- Aba Produto: ficha técnica --//
            btnDescPrato.Content = "Descrição do Prato";
            btnReceita.Content = "Receita";
            btnDescPrato.Margin = btnReceita.Margin = new Thickness(2);
            gridRestaurante.Margin = new Thickness(4);
            gridRestaurante.Children.Add(new TextBlock { Text = "Ficha Técnica", FontWeight = FontWeights.Bold, Margin = new Thickness(2) });
            gridRestaurante.Children.Add(Linha(btnDescPrato, btnReceita));

            DockPanel pnlProduto = new DockPanel();
            StackPanel colDireita = Pilha(grupEspeciais, grpFoto, gridRestaurante);
            DockPanel.SetDock(colDireita, Dock.Right);
            pnlProduto.Children.Add(colDireita);
            pnlProduto.Children.Add(Pilha(grpIdentificacao, grpUnidades, grpEstoque, grpDimensoes));

            //-- Aba Preços --//
            GroupBox grpPrecos = new GroupBox { Header = "Custo e Venda", Margin = new Thickness(4) };
            gridVlrAvista.Orientation = Orientation.Horizontal;
            gridVlrAvista.Children.Add(Campo("Desconto à Vista (%)", 90, edtPrcDescAvista, btnPrcDescAvista));
            gridVlrAvista.Children.Add(Campo("Valor à Vista", 110, edtVlrVendaAvista, btnCalcVlrVendaAvista));
            grpPrecos.Content = Linha(
                Campo("Valor de Custo", 110, edtVlrCusto),
                Campo("Custo com Impostos", 110, edtCustoComImp, btnCalcCustoComImp),
                Campo("Custo sem Impostos", 110, edtCustoSemImp, btnCalcCustoSemImp),
                Campo("Margem (%)", 90, edtMarkap, btnCalcMarkap),
                Campo("Valor de Venda", 110, edtVlrVenda, btnCalcVlrVenda),
                gridVlrAvista);

            // Atacado: the code sets GrupoAtacado.Height (321 closed, 392 editing) and shows or
            // hides BtnsAtacado.
            txtAtacado.Text = "Preço de Atacado";
            chkAtacado.Content = txtAtacado;
            btnAddDesconto.Content = Conteudo(imgAddDesc, "Gravar");
            btnCancelarDesconto.Content = Conteudo(imgCancelDesc, "Cancelar");
            btnAddDesconto.Margin = btnCancelarDesconto.Margin = new Thickness(2);
            BtnsAtacado.Children.Add(Linha(btnAddDesconto, btnCancelarDesconto));
            DockPanel pnlAtacado = new DockPanel();
            WrapPanel camposAtacado = Linha(
                Campo("Data Inicial", 120, cbxAtacadoDtInicial),
                Campo("Data Final", 120, cbxAtacadoDtFinal),
                Campo("Quantidade Mínima", 90, edtQtdAtacado),
                Campo("Desconto (%)", 90, edtDescAtacado, btnCalcDescAtacado),
                Campo("Valor de Atacado", 110, edtVlrVendaAtacado, btnCalcVlrAtacado));
            DockPanel.SetDock(camposAtacado, Dock.Top);
            DockPanel.SetDock(BtnsAtacado, Dock.Top);
            pnlAtacado.Children.Add(camposAtacado);
            pnlAtacado.Children.Add(BtnsAtacado);
            pnlAtacado.Children.Add(GridAtacado);
            // Grades: a column for each field of the row the handlers read.
            GridAtacado.AutoGenerateColumns = false;
            GridAtacado.Columns.Add(Coluna("Qtd. Mínima", "qtd"));
            GridAtacado.Columns.Add(Coluna("Unid.", "unid"));
            GridAtacado.Columns.Add(Coluna("Desconto", "prc_desconto"));
            GridAtacado.Columns.Add(Coluna("Data Inicial", "data_ini", "dd/MM/yyyy"));
            GridAtacado.Columns.Add(Coluna("Data Final", "data_fim", "dd/MM/yyyy"));
            GrupoAtacado.Header = chkAtacado;
            GrupoAtacado.Margin = new Thickness(4);
            GrupoAtacado.Content = pnlAtacado;

            txtPromocao.Text = "Em Promoção";
            chkEmPromocao.Content = txtPromocao;
            GroupBox grpPromocao = new GroupBox { Header = chkEmPromocao, Margin = new Thickness(4) };
            grpPromocao.Content = Linha(
                Campo("Data Inicial", 120, cbxDtInicial),
                Campo("Data Final", 120, cbxDatafinal),
                Campo("Desconto (%)", 90, edtMarDesc, btnCalcMarDesc),
                Campo("Novo Valor de Venda", 110, edtNovoVlrVenda, btnCalcNovoVlrVenda));

            StackPanel pnlPrecos = Pilha(grpPrecos, GrupoAtacado, grpPromocao);

            //-- Aba Fiscal --//
            btnprodu.Content = Conteudo(imgBuscaBarra, "Códigos de Barras");
            btnprodu.Margin = new Thickness(4, 0, 0, 0);
            edtNCMDesc.Width = edtCFOPDesc.Width = edtCFOPDescImpNFe.Width = 260;
            foreach (TextBlock t in new[] { txtncm, txtCFOP_Saida, txtCFOP_Entrada, txtcst, txtEqIPI })
            {
                t.VerticalAlignment = VerticalAlignment.Center;
                t.Margin = new Thickness(4, 0, 0, 0);
            }
            GroupBox grpClassFiscal = new GroupBox { Header = "Classificação Fiscal", Margin = new Thickness(4) };
            grpClassFiscal.Content = Linha(
                Campo("Código de Barras (EAN)", 160, edtCEAN, btnprodu),
                Campo("CEST", 90, edtCestCod),
                Campo("NCM", 90, edtNCMCod, btnNCM, edtNCMDesc, txtncm),
                Campo("CFOP de Saída", 60, edtCFOPCodSaida, btnCFOP, edtCFOPDesc, txtCFOP_Saida),
                Campo("CFOP de Entrada (Importação de NF-e)", 60, edtCFOPCodImpNFe, btnCFOPImpNFe, edtCFOPDescImpNFe, txtCFOP_Entrada));

            // ICMS. cbxModBC/cbxModBCST are read and written by index (modbc, modbcst).
            cbxOrigem.DisplayMemberPath = "descricao";
            txtIcms.Text = "CST ICMS";
            foreach (string m in new[] { "0 - Margem Valor Agregado (%)", "1 - Pauta (Valor)", "2 - Preço Tabelado Máx. (valor)", "3 - Valor da Operação" })
                cbxModBC.Items.Add(m);
            foreach (string m in new[] { "0 - Preço tabelado ou máximo sugerido", "1 - Lista Negativa (valor)", "2 - Lista Positiva (valor)",
                "3 - Lista Neutra (valor)", "4 - Margem Valor Agregado (%)", "5 - Pauta (valor)", "6 - Valor da Operação" })
                cbxModBCST.Items.Add(m);
            cbxModBC.Width = 220;
            cbxModBCST.Width = 260;
            stpModBC.Margin = stpModBCST.Margin = new Thickness(4, 2, 4, 2);
            stpModBC.Children.Add(new Label { Content = "Modalidade da BC", Padding = new Thickness(0, 2, 0, 2) });
            stpModBC.Children.Add(cbxModBC);
            stpModBCST.Children.Add(new Label { Content = "Modalidade da BC ST", Padding = new Thickness(0, 2, 0, 2) });
            stpModBCST.Children.Add(cbxModBCST);
            ST_Retido.Children.Add(Linha(
                Campo("MVA (%)", 70, edtMVA),
                Campo("Redução da BC ST (%)", 70, edtAliqICMsReduST),
                Campo("Alíquota ICMS ST (%)", 70, edtAliqICMSST),
                Campo("Alíquota Consumidor Final (%)", 70, edtpST),
                Campo("FCP ST (%)", 70, edtpFCPST)));
            GroupBox grpST = new GroupBox { Header = "Substituição Tributária", Margin = new Thickness(4) };
            grpST.Content = Linha(stpModBCST, ST_Retido);
            StackPanel pnlICMS = Pilha(
                Linha(
                    Campo("Origem", 300, cbxOrigem),
                    Campo(txtIcms, 320, edtCSTDesc, btnCST, txtcst),
                    stpModBC,
                    Campo("Alíquota ICMS (%)", 70, edtAliqICMsNormal),
                    Campo("Alíquota Crédito ICMS (%)", 70, edtAliqCerdICMS),
                    Campo("Redução da BC (%)", 70, edtAliqReduBC),
                    Campo("Alíquota ICMS Reduzida (%)", 70, edtAliqICMsRedu)),
                grpST);

            // IPI, PIS and COFINS: CST IPI is read through Text.Substring(0, 2), so the text of an
            // item is its code; the list shows code and description.
            foreach (ComboBox c in new[] { cbxCST_IPI, cbxCST_PIS, cbxCST_Cofins })
            {
                FrameworkElementFactory itemCst = new FrameworkElementFactory(typeof(TextBlock));
                System.Windows.Data.MultiBinding codDesc = new System.Windows.Data.MultiBinding { StringFormat = "{0} - {1}" };
                codDesc.Bindings.Add(new System.Windows.Data.Binding("codigo"));
                codDesc.Bindings.Add(new System.Windows.Data.Binding("descricao"));
                itemCst.SetBinding(TextBlock.TextProperty, codDesc);
                c.ItemTemplate = new DataTemplate { VisualTree = itemCst };
                TextSearch.SetTextPath(c, "codigo");
                c.Width = 400;
            }
            _txtEqIPI.Text = "Enquadramento IPI";
            edtDescEnqIPI.Width = 300;
            StackPanel pnlIPI = Pilha(Linha(
                Campo("CST IPI", 0, cbxCST_IPI),
                Campo(_txtEqIPI, 60, edtCodEnqIpi, btnEqIPI, edtDescEnqIPI, txtEqIPI),
                Campo("Alíquota IPI (%)", 70, edtAliqIPI),
                Campo("EX TIPI", 60, edtEXTIPI)));
            StackPanel pnlPIS = Pilha(Linha(
                Campo("CST PIS", 0, cbxCST_PIS),
                Campo("Alíquota PIS (%)", 70, edtAliqPIS)));
            StackPanel pnlCofins = Pilha(Linha(
                Campo("CST COFINS", 0, cbxCST_Cofins),
                Campo("Alíquota COFINS (%)", 70, edtAliqCofins)));

            myTabImpostos.Margin = new Thickness(2);
            myTabImpostos.Items.Add(Aba("ICMS", pnlICMS));
            myTabImpostos.Items.Add(Aba("IPI", pnlIPI));
            myTabImpostos.Items.Add(Aba("PIS", pnlPIS));
            myTabImpostos.Items.Add(Aba("COFINS", pnlCofins));

            // Outros. cbxEscala is read by index (0 "S", 1 "N") and by its first letter.
            cbxEscala.Items.Add("S - Produzido em escala relevante");
            cbxEscala.Items.Add("N - Produzido em escala NÃO relevante");
            edtInfoAdd.AcceptsReturn = true;
            edtInfoAdd.TextWrapping = TextWrapping.Wrap;
            edtInfoAdd.Height = 60;
            StackPanel pnlOutros = Pilha(Linha(
                Campo("Indicador de Escala Relevante", 280, cbxEscala),
                Campo("CNPJ do Fabricante", 140, edtCnpjFab),
                Campo("Número da FCI", 280, edtnFCI),
                Campo("Peso Líquido", 80, edtPesoL),
                Campo("Informações Adicionais do Produto", 560, edtInfoAdd)));

            myTabOutros.Margin = new Thickness(4);
            myTabOutros.Items.Add(Aba("Impostos", myTabImpostos));
            myTabOutros.Items.Add(Aba("Outros", pnlOutros));

            DockPanel pnlFiscal = new DockPanel();
            DockPanel.SetDock(grpClassFiscal, Dock.Top);
            pnlFiscal.Children.Add(grpClassFiscal);
            pnlFiscal.Children.Add(myTabOutros);

            //-- Aba Clientes --//
            foreach (TextBlock t in new[] { txtDescprodC, txtUniLoteC, txtUniCompradaC, txtDescprod, txtUniLote, txtUniComprada })
            {
                t.VerticalAlignment = VerticalAlignment.Center;
                t.Margin = new Thickness(4, 0, 0, 0);
            }
            txtDescprodC.MinWidth = txtDescprod.MinWidth = 200;
            btnAddCliente.Content = Conteudo(imgAddCliente, "Adicionar Cliente");
            btnAddCliente.Margin = new Thickness(4);
            btnAddCliente.VerticalAlignment = VerticalAlignment.Bottom;
            DockPanel pnlClientes = new DockPanel();
            WrapPanel camposCliente = Linha(
                Campo("Código", 120, edtCodigoC),
                Campo("Produto", 0, txtDescprodC),
                Campo("Referência do Cliente", 140, edtRefCliente),
                Campo("Quantidade Mínima", 70, edtLoteC, txtUniLoteC),
                Campo("Valor de Venda", 110, edtVlrVendaPadraoC, btnCalcCustoPadraoC),
                Campo("Última Compra", 90, edtDataUtimaCompC),
                Campo("Valor Pago", 90, edtValorPagoC),
                Campo("Quantidade Vendida", 80, edtQtdVendida, txtUniCompradaC),
                btnAddCliente);
            DockPanel.SetDock(camposCliente, Dock.Top);
            pnlClientes.Children.Add(camposCliente);
            pnlClientes.Children.Add(GridCliente);
            GridCliente.AutoGenerateColumns = false;
            GridCliente.Columns.Add(Coluna("Cliente", "razaosocial"));
            GridCliente.Columns.Add(Coluna("Referência do Cliente", "cod_cliente"));
            GridCliente.Columns.Add(Coluna("Fone", "fone"));
            GridCliente.Columns.Add(Coluna("Última Compra", "utima_compra"));
            GridCliente.Columns.Add(Coluna("Qtd. Vendida", "utima_qtd_comp"));
            GridCliente.Columns.Add(Coluna("Unid.", "unid"));
            GridCliente.Columns.Add(Coluna("Valor Pago", "vlr_prod", "N2"));
            GridCliente.Columns.Add(Coluna("Valor de Venda", "vlr_venda_cliente", "N2"));
            GridCliente.Columns.Add(Coluna("Qtd. Mínima", "qtd_min_venda"));

            //-- Aba Fornecedores --//
            // cbxTipoPrazo is read by its first letter (D, S, M).
            cbxTipoPrazo.Items.Add("Dias");
            cbxTipoPrazo.Items.Add("Semanas");
            cbxTipoPrazo.Items.Add("Meses");
            cbxTipoPrazo.Width = 90;
            btnAddFornecedor.Content = Conteudo(imgAddForn, "Adicionar Fornecedor");
            btnAddFornecedor.Margin = new Thickness(4);
            btnAddFornecedor.VerticalAlignment = VerticalAlignment.Bottom;
            DockPanel pnlFornecedores = new DockPanel();
            WrapPanel camposFornecedor = Linha(
                Campo("Código", 120, edtCodigoF),
                Campo("Produto", 0, txtDescprod),
                Campo("Referência do Fornecedor", 140, edtRefForn),
                Campo("Lote Mínimo", 70, edtLote, txtUniLote),
                Campo("Custo Padrão", 110, edtCustoPadraoF, btnCalcCustoPadrao),
                Campo("Prazo de Entrega", 60, edtPrazo, cbxTipoPrazo),
                Campo("Última Compra", 90, edtDataUtimaComp),
                Campo("Valor Pago", 90, edtValorPago),
                Campo("Quantidade Comprada", 80, edtQtdComprado, txtUniComprada),
                btnAddFornecedor);
            DockPanel.SetDock(camposFornecedor, Dock.Top);
            pnlFornecedores.Children.Add(camposFornecedor);
            pnlFornecedores.Children.Add(GridFornecedor);
            // "Padrão": GridFornecedor_MouseLeftButtonUp acts on a click on an image that has a
            // Tag, which marks or clears the default supplier (forne_padrao "T").
            FrameworkElementFactory imgPadrao = ImagemMarcada("forne_padrao", "T", "id");
            imgPadrao.SetValue(Image.CursorProperty, System.Windows.Input.Cursors.Hand);
            GridFornecedor.AutoGenerateColumns = false;
            GridFornecedor.Columns.Add(new DataGridTemplateColumn { Header = "Padrão", CellTemplate = new DataTemplate { VisualTree = imgPadrao } });
            GridFornecedor.Columns.Add(Coluna("Fornecedor", "razaosocial"));
            GridFornecedor.Columns.Add(Coluna("Referência do Fornecedor", "cod_fornecedor"));
            GridFornecedor.Columns.Add(Coluna("Fone", "fone"));
            GridFornecedor.Columns.Add(Coluna("Última Compra", "utima_compra"));
            GridFornecedor.Columns.Add(Coluna("Qtd. Comprada", "utima_qtd_comp"));
            GridFornecedor.Columns.Add(Coluna("Unid.", "unid"));
            GridFornecedor.Columns.Add(Coluna("Valor Pago", "vlr_prod", "N2"));
            GridFornecedor.Columns.Add(Coluna("Custo Padrão", "vlr_padrao_compra", "N2"));
            GridFornecedor.Columns.Add(Coluna("Lote Mínimo", "qtd_min_compra"));
            GridFornecedor.Columns.Add(Coluna("Prazo de Entrega", "prazo_entrega"));
            GridFornecedor.Columns.Add(Coluna("Tipo de Prazo", "tipo_prazo"));

            //-- Aba Ajuda --//
            btnAjuda.Content = "Assistir ao vídeo de ajuda";
            btnAjuda.Margin = new Thickness(8);
            btnAjuda.HorizontalAlignment = HorizontalAlignment.Left;
            tabAj.Header = "Ajuda";
            tabAj.Content = btnAjuda;

            myTab.Items.Add(Aba("Produto", pnlProduto));
            myTab.Items.Add(Aba("Preços", pnlPrecos));
            myTab.Items.Add(Aba("Fiscal", pnlFiscal));
            myTab.Items.Add(Aba("Clientes", pnlClientes, false));
            myTab.Items.Add(Aba("Fornecedores", pnlFornecedores, false));
            myTab.Items.Add(tabAj);

            //-- Menu: barra de ações --//
            TipTitulo.FontWeight = TipTilCancelar.FontWeight = FontWeights.Bold;
            btnAdd.Content = Conteudo(imgAdd, "Novo");
            btnAdd.ToolTip = Pilha(TipTitulo, TipDetalhe);
            btnEditar.Content = Conteudo(imgEditar, "Editar");
            btnCopiar.Content = Conteudo(imgCopiar, "Copiar");
            btnOk.Content = Conteudo(imgOk, "Gravar");
            btnCancelar.Content = Conteudo(imgCancelar, "Cancelar");
            btnCancelar.ToolTip = Pilha(TipTilCancelar, TipDetalheCalcelar);
            btnEstoq.Content = Conteudo(imgEstoq, "Estoque");
            btnAtualizar.Content = Conteudo(imgAtualizar, "Atualizar");
            ButtonOpenMenu.Content = "Erros";
            foreach (Button b in new[] { btnAdd, btnEditar, btnCopiar, btnOk, btnCancelar, btnEstoq, btnAtualizar, ButtonOpenMenu })
                b.Margin = new Thickness(2);
            imgMenu.Orientation = Orientation.Horizontal;
            imgMenu.Margin = new Thickness(2);
            imgMenu.Children.Add(btnAdd);
            imgMenu.Children.Add(btnEditar);
            imgMenu.Children.Add(btnCopiar);
            imgMenu.Children.Add(btnOk);
            imgMenu.Children.Add(btnCancelar);
            imgMenu.Children.Add(btnEstoq);
            imgMenu.Children.Add(btnAtualizar);
            imgMenu.Children.Add(ButtonOpenMenu);

            //-- Menu: lista de erros (GridMenuAba.Width 0 closed, 450 open) --//
            GridMenuAba.HorizontalAlignment = HorizontalAlignment.Right;
            GridMenuAba.Background = System.Windows.Media.Brushes.White;
            GridMenuAba.Width = 0;
            Grid.SetRowSpan(GridMenuAba, 2);
            GridMenuAba.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridMenuAba.RowDefinitions.Add(new RowDefinition());
            TextBlock tituloErros = new TextBlock { Text = "Erros do Cadastro", FontWeight = FontWeights.Bold, Margin = new Thickness(6) };
            Grid.SetRow(ListErros, 1);
            GridMenuAba.Children.Add(tituloErros);
            GridMenuAba.Children.Add(ListErros);

            //-- Observação (descrição do prato / receita) --//
            IconRestObs.Margin = new Thickness(0, 0, 6, 0);
            txtTituloObs.FontWeight = FontWeights.Bold;
            edtObs.AcceptsReturn = true;
            edtObs.TextWrapping = TextWrapping.Wrap;
            edtObs.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            edtObs.Margin = new Thickness(0, 6, 0, 6);
            btnOKInfo.Content = "Gravar";
            btnCancelInfo.Content = "Cancelar";
            btnOKInfo.Margin = btnCancelInfo.Margin = new Thickness(2);
            btnOKInfo.Width = btnCancelInfo.Width = 90;
            DockPanel pnlObs = new DockPanel { Margin = new Thickness(10) };
            StackPanel tituloObs = new StackPanel { Orientation = Orientation.Horizontal };
            tituloObs.Children.Add(IconRestObs);
            tituloObs.Children.Add(txtTituloObs);
            StackPanel botoesObs = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            botoesObs.Children.Add(btnOKInfo);
            botoesObs.Children.Add(btnCancelInfo);
            DockPanel.SetDock(tituloObs, Dock.Top);
            DockPanel.SetDock(botoesObs, Dock.Bottom);
            pnlObs.Children.Add(tituloObs);
            pnlObs.Children.Add(botoesObs);
            pnlObs.Children.Add(edtObs);
            Border molduraObs = new Border
            {
                Width = 520,
                Height = 360,
                Background = System.Windows.Media.Brushes.White,
                BorderBrush = System.Windows.Media.Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = pnlObs
            };
            gridObs.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(96, 0, 0, 0));
            Grid.SetRowSpan(gridObs, 2);
            gridObs.Children.Add(molduraObs);

            //-- Carregando --//
            CarregaProgresBar.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(96, 255, 255, 255));
            Grid.SetRowSpan(CarregaProgresBar, 2);
            Loader.HorizontalAlignment = HorizontalAlignment.Center;
            Loader.VerticalAlignment = VerticalAlignment.Center;
            CarregaProgresBar.Children.Add(Loader);

            // Children added later draw on top: the menu bar and the tabs first, then the error
            // list, the notes panel and the progress overlay.
            Grid raiz = new Grid();
            raiz.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            raiz.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(myTab, 1);
            raiz.Children.Add(imgMenu);
            raiz.Children.Add(myTab);
            raiz.Children.Add(GridMenuAba);
            raiz.Children.Add(gridObs);
            raiz.Children.Add(CarregaProgresBar);
            Content = raiz;
        }

        /// <summary>
        /// A field with its caption above it: the caption (a string, or a TextBlock the code
        /// changes) and then the controls side by side; largura, when above 0, is the width of
        /// the first control.
        /// </summary>
        private static StackPanel Campo(object rotulo, double largura, params FrameworkElement[] controles)
        {
            StackPanel campo = new StackPanel { Margin = new Thickness(4, 2, 4, 2) };
            // A UIElement caption, such as a TextBlock field, is placed as-is so the code can
            // retitle it later. Any other value, such as a string like "Cor", is wrapped in a
            // Label.
            UIElement legenda = rotulo as UIElement;
            if (legenda == null)
                legenda = new Label { Content = rotulo, Padding = new Thickness(0, 2, 0, 2) };
            // Each element can have only one parent in WPF, so a caption or control passed here
            // must not already be placed elsewhere; adding it again throws.
            campo.Children.Add(legenda);

            // With largura 0 the first control keeps its natural size, as in Campo("Situação", 0,
            // back, Status). Above 0 the call needs at least one control, or indexing controles[0]
            // throws.
            if (largura > 0)
                controles[0].Width = largura;
            StackPanel linha = new StackPanel { Orientation = Orientation.Horizontal };
            // Controls go left to right in the order given, for example code box, "..." button,
            // description, then unit label.
            foreach (FrameworkElement c in controles)
                linha.Children.Add(c);
            campo.Children.Add(linha);
            return campo;
        }

        /// <summary>Items side by side, wrapping to the next line when the window is narrow.</summary>
        private static WrapPanel Linha(params UIElement[] itens)
        {
            // Wraps to the next line when the window is narrow. This works only because Aba
            // disables horizontal scrolling, which gives the panel a finite width.
            WrapPanel linha = new WrapPanel();
            foreach (UIElement i in itens)
                linha.Children.Add(i);
            return linha;
        }

        /// <summary>Items one below the other.</summary>
        private static StackPanel Pilha(params UIElement[] itens)
        {
            // A vertical stack that keeps the given order top to bottom.
            StackPanel pilha = new StackPanel();
            foreach (UIElement i in itens)
                pilha.Children.Add(i);
            return pilha;
        }

        /// <summary>A button's content: its image and its caption.</summary>
        private static StackPanel Conteudo(Image imagem, string texto)
        {
            // The given image becomes a child of this panel, so each image can serve as content
            // for only one button.
            StackPanel conteudo = new StackPanel { Orientation = Orientation.Horizontal };
            conteudo.Children.Add(imagem);
            conteudo.Children.Add(new TextBlock { Text = texto, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
            return conteudo;
        }

        /// <summary>
        /// A tab page; its content scrolls when it does not fit, unless rolar is false (pages
        /// whose grid fills the rest of the page).
        /// </summary>
        private static TabItem Aba(string titulo, UIElement conteudo, bool rolar = true)
        {
            TabItem aba = new TabItem { Header = titulo };
            // Horizontal scrolling is disabled so Linha's wrap panels get the page width and wrap.
            // Pages with rolar false, like Clientes and Fornecedores, skip the ScrollViewer so
            // their DataGrid gets a bounded height and scrolls by itself.
            if (rolar)
                aba.Content = new ScrollViewer
                {
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Content = conteudo
                };
            else
                aba.Content = conteudo;
            return aba;
        }
        #endregion

        /// <summary>
        /// Resets the form to a blank product, clearing text, numeric values, checks and
        /// selections, and disables the parts that need a product.
        /// </summary>
        private void cPreenchidos()
        {
            _CamposPreenchidos = false;
            edtCodigo.Text = edtDesc.Text = edtDescRed.Text = edtCor.Text = edtPosicao.Text = "";
            edtCEAN.Text = edtAuxTamanho.Text = edtPeso.Text = edtAltura.Text = edtLargura.Text = edtCompr.Text = "";
            // cbxUniMedida holds MM, CM and M, so IndexOf("UN") is -1 and Count is 3. The first
            // item, "MM", is therefore selected. With no items the value is "".
            cbxUniMedida.SelectedValue = (cbxUniMedida.Items.Count > 0 & cbxUniMedida.Items.IndexOf("UN") >= 0) ? "UN" : ((cbxUniMedida.Items.Count > 0) ? cbxUniMedida.Items[0] : "");
            cbxUniMedida.SelectedValue = (cbxUniMedida.Items.Count > 0 & cbxUniMedida.Items.IndexOf("UN") >= 0) ? "UN" : ((cbxUniMedida.Items.Count > 0) ? cbxUniMedida.Items[0] : "");
            // IndexOf finds "UN" only if an item equals that string. For data-bound items the
            // first item is chosen instead, and an empty list gets "".
            cbxUniCompra.SelectedValue = (cbxUniCompra.Items.Count > 0 & cbxUniCompra.Items.IndexOf("UN") >= 0) ? "UN" : ((cbxUniCompra.Items.Count > 0) ? cbxUniCompra.Items[0] : "");
            cbxUniUso.SelectedValue = cbxUniMedida.SelectedValue;
            // The chain runs right to left: cbxOrigem.Text is set to "", and that "" then goes to
            // each SelectedValue. A value that matches no item leaves those combo boxes with no
            // selection.
            cbxOrigem.SelectedValue = cbxUniPeso.SelectedValue = cbxEscala.SelectedValue = cbxOrigem.Text = "";

            // Index -1 leaves neither "Multiplicar" nor "Dividir" chosen.
            cbxConvEnt.SelectedIndex = -1;
            edtEstoqMinimo.Text = edtEmEstoque.Text = edtValConv.Text = edtEmCompra.Text = edtInfoAdd.Text = edtCnpjFab.Text = "";
            ckPdv.IsChecked = ckPreferencial.IsChecked = ckSomarEstoque.IsChecked = ckEstrutura.IsChecked = ckContrEstoque.IsChecked = ckEtiqueta.IsChecked = false;

            edtCodigoF.Text = edtRefForn.Text = edtDataUtimaComp.Text = edtValorPago.Text = edtPrazo.Text = edtLote.Text = edtQtdComprado.Text = "";
            edtCustoPadraoF.Value = 0;

            edtCodigoC.Text = edtRefCliente.Text = edtDataUtimaCompC.Text = edtValorPagoC.Text = edtQtdVendida.Text = "";
            edtVlrVendaPadraoC.Value = 0;
            cbxTipoPrazo.SelectedValue = "D";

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
            // One chained assignment sets every price calculator in the Preços page, and
            // edtVlrCusto, to 0.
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

            // Hides the error list panel; this works whether its Width is the closed 0 or the open
            // 450.
            GridMenuAba.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sizes the window to the primary screen's width and height, which SystemParameters
        /// reports in device-independent units. It does not move the window or change its
        /// WindowState.
        /// </summary>
        private void ModoDeTela()
        {
            this.Width = SystemParameters.PrimaryScreenWidth;
            this.Height = SystemParameters.PrimaryScreenHeight;
        }

    }
}
