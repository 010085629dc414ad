using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CalculatorUpDown = Xceed.Wpf.Toolkit.CalculatorUpDown;
using ProgressLoader = EvreVik.Custom_Control.ProgressLoader;
using ToggleSwitch = EvreVik.Custom_Control.ToggleSwitch;

namespace EvreVik
{
    public partial class OrcamentoPedido : Window
    {
        #region CONTROLES DA JANELA
        /// <summary>
        /// Field initializers run before the constructor body, so every control exists before
        /// InitializeComponent wires events to it.
        /// </summary>
        internal Image myFoto = new Image();
        internal Grid LoaderImage2 = new Grid();
        internal ProgressLoader Loader = new ProgressLoader();
        internal DatePicker cbxDtInicial = new DatePicker();
        internal DatePicker cbxDatafinal = new DatePicker();
        internal ComboBox cbxTipoBusca = new ComboBox();
        internal StackPanel gridFiltrar = new StackPanel();
        internal CheckBox chkColunaBusca = new CheckBox();
        internal TextBox edtBusca = new TextBox();
        internal Button btnPesquisa = new Button();
        internal DataGrid GridCliente = new DataGrid();
        internal ContextMenu gridMenuOrdem = new ContextMenu();
        internal MenuItem mnFiltrarPor = new MenuItem();
        internal Image imgFiltrarPor = new Image();
        internal MenuItem mnCopiarPedido = new MenuItem();
        internal MenuItem mnConfirmaPedido = new MenuItem();
        internal Image imgConfPedido = new Image();
        internal MenuItem mnSolicitaProd = new MenuItem();
        internal Image imgSolicitaProd = new Image();
        internal MenuItem mnExcluirOrdem = new MenuItem();
        internal Image imgMnExcluir = new Image();
        internal MenuItem MnDigitacao = new MenuItem();
        internal Image imgMDigitacao = new Image();
        internal MenuItem dfAguradando = new MenuItem();
        internal Image imgMAguradando = new Image();
        internal MenuItem mnCriarNFe = new MenuItem();
        internal Image imgCriarNFe = new Image();
        internal MenuItem MnNFeEntradaCab = new MenuItem();
        internal DataGrid GridProduto = new DataGrid();
        internal ContextMenu gridMenuProd = new ContextMenu();
        internal MenuItem MnCopiar = new MenuItem();
        internal MenuItem mnLancarEntrega = new MenuItem();
        internal Image imgLancaProd = new Image();
        internal MenuItem mnCancelar = new MenuItem();
        internal Image imgCacelProd = new Image();
        internal MenuItem mnExcluir = new MenuItem();
        internal Image imgExcProd = new Image();
        internal MenuItem mnEscolherProdNFe = new MenuItem();
        internal Image imgEscolherNFeProd = new Image();
        internal MenuItem mnCriarNFeProd = new MenuItem();
        internal Image imgCriarNFeProd = new Image();
        internal MenuItem MnNFeEntrada = new MenuItem();
        internal ProgressBar prgbar = new ProgressBar();
        internal StackPanel gridNumOC = new StackPanel();
        internal TextBox edtNOrdeCompra = new TextBox();
        internal TextBox edtCliente = new TextBox();
        internal Button btnAddCliente = new Button();
        internal Image imgAddCliente = new Image();
        internal ComboBox cbxEmail = new ComboBox();
        internal Button btnAddEmail = new Button();
        internal Image imgAddEmail = new Image();
        internal TextBlock txtDescDias = new TextBlock();
        internal Grid GridPrazoPagamento = new Grid();
        internal ComboBox cbxPrazoPag = new ComboBox();
        internal Button btnAddPrazo = new Button();
        internal StackPanel gridTipoFrete = new StackPanel();
        internal ComboBox cbxTipFrete = new ComboBox();
        internal StackPanel gridTransportador = new StackPanel();
        internal ComboBox cbxTrans = new ComboBox();
        internal GroupBox gbProduto = new GroupBox();
        internal TextBox edtCodProd = new TextBox();
        internal Button btnBuscaProd = new Button();
        internal Image imgAddProd = new Image();
        internal TextBox edtNumItem = new TextBox();
        internal DatePicker cbxDataEntrega = new DatePicker();
        internal TextBox edtDescProd = new TextBox();
        internal TextBlock txtQtd = new TextBlock();
        internal CalculatorUpDown edtQtd = new CalculatorUpDown();
        internal Button btnCalcQtd = new Button();
        internal CalculatorUpDown edtValor = new CalculatorUpDown();
        internal Button btnCalcValor = new Button();
        internal CalculatorUpDown edtDesconto = new CalculatorUpDown();
        internal Button btnCalcDesconto = new Button();
        internal CalculatorUpDown edtTotal = new CalculatorUpDown();
        internal Button btnTotal = new Button();
        internal TextBlock txtTipoDesconto = new TextBlock();
        internal GroupBox gbObs = new GroupBox();
        internal RichTextBox edtObsPedido = new RichTextBox();
        internal Button btnAjuda = new Button();
        internal Button btnAdd = new Button();
        internal TextBlock TipTitulo = new TextBlock();
        internal TextBlock TipDetalhe = new TextBlock();
        internal Image imgAdd = new Image();
        internal Button btnEditar = new Button();
        internal Image imgEditar = new Image();
        internal Button btnOk = new Button();
        internal Image imgOk = new Image();
        internal Button btnCancelar = new Button();
        internal TextBlock TipTilCancelar = new TextBlock();
        internal TextBlock TipDetalheCalcelar = new TextBlock();
        internal Image imgCancelar = new Image();
        internal Button btnAtualizar = new Button();
        internal Image imgAtualizar = new Image();
        internal Button btnEmail = new Button();
        internal Image imgEmail = new Image();
        internal Button btnImprimir = new Button();
        internal Image imgImprimir = new Image();
        internal Grid LoaderNFeAll = new Grid();
        internal Grid gridEscolhaNFe = new Grid();
        internal Image imgInfo = new Image();
        internal ListView ListEscolhaProduzir = new ListView();
        internal Button btnOkEscolha = new Button();
        internal Image imgOkEscolha = new Image();
        internal Button btnCancelEscolha = new Button();
        internal Image imgCancelEscolha = new Image();
        internal Grid LoaderNFe = new Grid();
        internal Grid gridEscolhaRelatorio = new Grid();
        internal ToggleSwitch tgOrçamento = new ToggleSwitch();
        internal ToggleSwitch tgPedidosPendentes = new ToggleSwitch();
        internal Button btnOkImp = new Button();
        internal Button btnCancelImp = new Button();
        internal Grid GridLancarProdutos = new Grid();
        internal TextBlock txtDescProd = new TextBlock();
        internal TextBox edtQtdPedido = new TextBox();
        internal TextBox edtQtdJaEntregue = new TextBox();
        internal CalculatorUpDown edtQtdEntregue = new CalculatorUpDown();
        internal Button btnCalcQtdEntregue = new Button();
        internal Grid gdQuebra = new Grid();
        internal ToggleSwitch tgFinalizar = new ToggleSwitch();
        internal Button btnOKLancaEntrega = new Button();
        internal Button btnCancelEntregua = new Button();
        internal Grid GridQtdProdutosNFe = new Grid();
        internal TextBlock txtDescProdNFe = new TextBlock();
        internal TextBox edtQtdPedidoEnvioNFe = new TextBox();
        internal TextBox edtQtdJaEnviadaNFe = new TextBox();
        internal CalculatorUpDown edtQtdEnviarNFe = new CalculatorUpDown();
        internal Button btnCalcQtdEnviar = new Button();
        internal Button btnOKQtdNFe = new Button();
        internal Button btnCancelQtdNFe = new Button();
        internal Grid GridLoader = new Grid();
        #endregion

        #region MONTAGEM DA JANELA
        /// <summary>
        /// Builds the whole window in code, so each control is placed in the tree exactly once. A
        /// UIElement can have only one parent, so adding a field to a second panel throws.
        /// </summary>
        private void InitializeComponent()
        {
            // Eventos
            var btnSalvarFoto = new Button();
            btnSalvarFoto.Click += SalvarFoto_Click;
            var btnApagarFoto = new Button();
            btnApagarFoto.Click += ApgFoto_Click;

            cbxDtInicial.SelectedDateChanged += cbxDtInicial_SelectedDateChanged;
            cbxDatafinal.SelectedDateChanged += cbxDatafinal_SelectedDateChanged;
            cbxTipoBusca.SelectionChanged += cbxTipoBusca_SelectionChanged;
            chkColunaBusca.Unchecked += chkColunaBusca_Unchecked;
            edtBusca.KeyUp += edtBusca_KeyUp;
            btnPesquisa.Click += btnPesquisa_Click;

            GridCliente.PreviewMouseWheel += GridCliente_PreviewMouseWheel;
            GridCliente.SelectionChanged += GridCliente_SelectionChanged;
            GridCliente.LoadingRow += GridCliente_LoadingRow;
            GridCliente.ContextMenuOpening += GridCliente_ContextMenuOpening;

            mnFiltrarPor.Click += mnFiltrarPor_Click;
            mnCopiarPedido.Click += mnCopiarPedido_Click;
            mnConfirmaPedido.Click += mnConfirmaPedido_Click;
            mnSolicitaProd.Click += mnSolicitaProd_Click;
            mnExcluirOrdem.Click += MenuItem_Click;
            MnDigitacao.Click += MnDigitacao_Click;
            dfAguradando.Click += DfAguradando_Click;
            var dfEntParcial = new MenuItem();
            dfEntParcial.Click += dfEntParcial_Click;
            var dfEnviado = new MenuItem();
            dfEnviado.Click += dfEnviado_Click;
            mnCriarNFe.Click += MnCriarNFe_Click;
            MnNFeEntradaCab.Click += MnNFeEntradaCab_Click;

            GridProduto.PreviewMouseWheel += GridProduto_PreviewMouseWheel;
            GridProduto.SelectionChanged += GridProduto_SelectionChanged;
            GridProduto.MouseDoubleClick += GridProduto_MouseDoubleClick;
            GridProduto.ContextMenuOpening += GridProduto_ContextMenuOpening;
            GridProduto.LoadingRow += GridProduto_LoadingRow;
            GridProduto.MouseLeftButtonUp += GridProduto_MouseLeftButtonUp;

            MnCopiar.Click += MnCopiar_Click;
            var mnCadProduto = new MenuItem();
            mnCadProduto.Click += CadProduto_Click;
            mnLancarEntrega.Click += mnLancarEntrada_Click;
            mnCancelar.Click += mnCancelar_Click;
            mnExcluir.Click += mnExcluir_Click;
            mnEscolherProdNFe.Click += mnEscolherProdNFe_Click;
            mnCriarNFeProd.Click += MnCriarNFeProd_Click;
            MnNFeEntrada.Click += MnNFeEntrada_Click;

            edtNOrdeCompra.KeyDown += EdtNOrdeCompra_KeyDown;
            edtNOrdeCompra.LostFocus += edtNOrdeCompra_LostFocus;
            btnAddCliente.Click += btnAddCliente_Click;
            btnAddEmail.Click += btnAddEmail_Click;
            cbxPrazoPag.SelectionChanged += cbxPrazoPag_SelectionChanged;
            btnAddPrazo.Click += btnAddPrazo_Click;
            cbxTrans.SelectionChanged += cbxTrans_SelectionChanged;

            btnBuscaProd.Click += btnBuscaProd_Click;
            edtNumItem.KeyDown += edtNumItem_KeyDown;
            edtNumItem.LostFocus += edtNumItem_LostFocus;
            edtQtd.LostFocus += edtQtd_LostFocus;
            edtQtd.KeyDown += edtQtd_KeyDown;
            btnCalcQtd.Click += btnCalcQtd_Click;
            edtValor.LostFocus += edtValor_LostFocus;
            btnCalcValor.Click += btnCalcValor_Click;
            edtDesconto.LostFocus += edtDesconto_LostFocus;
            edtDesconto.KeyDown += edtDesconto_KeyDown;
            btnCalcDesconto.Click += btnCalcDesc_Click;
            edtTotal.LostFocus += edtTotal_LostFocus;
            btnTotal.Click += btnTotal_Click;

            edtObsPedido.KeyDown += edtObsPedido_KeyDown;
            btnAjuda.Click += btnAjuda_Click;
            btnAdd.Click += btnAdd_Click;
            btnEditar.Click += btnEditar_Click;
            btnOk.Click += btnOk_Click;
            btnCancelar.Click += btnExcluir_Click;
            btnAtualizar.Click += btnAtualizar_Click;
            btnEmail.Click += btnEmail_Click;
            btnImprimir.Click += btnImprimir_Click;

            ListEscolhaProduzir.SelectionChanged += ListEscolhaProduzir_SelectionChanged;
            var radioUsar = new FrameworkElementFactory(typeof(RadioButton));
            radioUsar.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(CheckUsar_Click));
            ListEscolhaProduzir.ItemTemplate = new DataTemplate { VisualTree = radioUsar };
            btnOkEscolha.Click += BtnOkEscolha_Click;
            btnCancelEscolha.Click += BtnCancelEscolha_Click;

            btnOkImp.Click += btnOkImp_Click;
            btnCancelImp.Click += btnCancelImp_Click;

            btnCalcQtdEntregue.Click += btnCalcQtdEntregue_Click;
            btnOKLancaEntrega.Click += btnOKLancaEntrega_Click;
            btnCancelEntregua.Click += btnCancelEntregua_Click;

            btnCalcQtdEnviar.Click += btnCalcQtdEnviar_Click;
            btnOKQtdNFe.Click += btnOKQtdNFe_Click;
            btnCancelQtdNFe.Click += btnCancelQtdNFe_Click;

            // Menus
            mnFiltrarPor.Icon = imgFiltrarPor;
            mnConfirmaPedido.Icon = imgConfPedido;
            mnSolicitaProd.Icon = imgSolicitaProd;
            mnExcluirOrdem.Icon = imgMnExcluir;
            MnDigitacao.Icon = imgMDigitacao;
            dfAguradando.Icon = imgMAguradando;
            mnCriarNFe.Icon = imgCriarNFe;
            AdicionarItens(gridMenuOrdem, mnFiltrarPor, mnCopiarPedido, mnConfirmaPedido, mnSolicitaProd, mnExcluirOrdem,
                MnDigitacao, dfAguradando, dfEntParcial, dfEnviado, mnCriarNFe, MnNFeEntradaCab);
            GridCliente.ContextMenu = gridMenuOrdem;

            mnLancarEntrega.Icon = imgLancaProd;
            mnCancelar.Icon = imgCacelProd;
            mnExcluir.Icon = imgExcProd;
            mnEscolherProdNFe.Icon = imgEscolherNFeProd;
            mnCriarNFeProd.Icon = imgCriarNFeProd;
            AdicionarItens(gridMenuProd, MnCopiar, mnCadProduto, mnLancarEntrega, mnCancelar, mnExcluir,
                mnEscolherProdNFe, mnCriarNFeProd, MnNFeEntrada);
            GridProduto.ContextMenu = gridMenuProd;

            // Botões
            btnAddCliente.Content = imgAddCliente;
            btnAddEmail.Content = imgAddEmail;
            btnBuscaProd.Content = imgAddProd;
            btnAdd.Content = imgAdd;
            btnAdd.ToolTip = Empilhar(Orientation.Vertical, TipTitulo, TipDetalhe);
            btnEditar.Content = imgEditar;
            btnOk.Content = imgOk;
            btnCancelar.Content = imgCancelar;
            btnCancelar.ToolTip = Empilhar(Orientation.Vertical, TipTilCancelar, TipDetalheCalcelar);
            btnAtualizar.Content = imgAtualizar;
            btnEmail.Content = imgEmail;
            btnImprimir.Content = imgImprimir;
            btnOkEscolha.Content = imgOkEscolha;
            btnCancelEscolha.Content = imgCancelEscolha;

            // Painéis
            LoaderImage2.Children.Add(Loader);
            AdicionarFilhos(gridFiltrar, chkColunaBusca, edtBusca, btnPesquisa);
            gridNumOC.Children.Add(edtNOrdeCompra);
            AdicionarFilhos(GridPrazoPagamento, Empilhar(Orientation.Horizontal, cbxPrazoPag, btnAddPrazo));
            gridTipoFrete.Children.Add(cbxTipFrete);
            gridTransportador.Children.Add(cbxTrans);

            gbProduto.Content = Empilhar(Orientation.Vertical,
                Empilhar(Orientation.Horizontal, edtCodProd, btnBuscaProd, edtNumItem, cbxDataEntrega),
                edtDescProd,
                Empilhar(Orientation.Horizontal, txtQtd, edtQtd, btnCalcQtd, edtValor, btnCalcValor),
                Empilhar(Orientation.Horizontal, edtDesconto, btnCalcDesconto, edtTotal, btnTotal, txtTipoDesconto));
            gbObs.Content = edtObsPedido;

            AdicionarFilhos(gridEscolhaNFe, Empilhar(Orientation.Vertical, imgInfo, ListEscolhaProduzir,
                Empilhar(Orientation.Horizontal, btnOkEscolha, btnCancelEscolha)));
            LoaderNFeAll.Children.Add(gridEscolhaNFe);

            AdicionarFilhos(gridEscolhaRelatorio, Empilhar(Orientation.Vertical, tgOrçamento, tgPedidosPendentes,
                Empilhar(Orientation.Horizontal, btnOkImp, btnCancelImp)));
            LoaderNFe.Children.Add(gridEscolhaRelatorio);

            gdQuebra.Children.Add(tgFinalizar);
            AdicionarFilhos(GridLancarProdutos, Empilhar(Orientation.Vertical, txtDescProd, edtQtdPedido, edtQtdJaEntregue,
                Empilhar(Orientation.Horizontal, edtQtdEntregue, btnCalcQtdEntregue), gdQuebra,
                Empilhar(Orientation.Horizontal, btnOKLancaEntrega, btnCancelEntregua)));

            AdicionarFilhos(GridQtdProdutosNFe, Empilhar(Orientation.Vertical, txtDescProdNFe, edtQtdPedidoEnvioNFe, edtQtdJaEnviadaNFe,
                Empilhar(Orientation.Horizontal, edtQtdEnviarNFe, btnCalcQtdEnviar),
                Empilhar(Orientation.Horizontal, btnOKQtdNFe, btnCancelQtdNFe)));

            var principal = Empilhar(Orientation.Vertical,
                Empilhar(Orientation.Horizontal, myFoto, btnSalvarFoto, btnApagarFoto, LoaderImage2),
                Empilhar(Orientation.Horizontal, cbxDtInicial, cbxDatafinal, cbxTipoBusca, gridFiltrar),
                GridCliente,
                GridProduto,
                prgbar,
                Empilhar(Orientation.Horizontal, gridNumOC, edtCliente, btnAddCliente, cbxEmail, btnAddEmail),
                Empilhar(Orientation.Horizontal, txtDescDias, GridPrazoPagamento, gridTipoFrete, gridTransportador),
                gbProduto,
                gbObs,
                Empilhar(Orientation.Horizontal, btnAjuda, btnAdd, btnEditar, btnOk, btnCancelar, btnAtualizar, btnEmail, btnImprimir));

            var raiz = new Grid();
            AdicionarFilhos(raiz, principal, LoaderNFeAll, LoaderNFe, GridLancarProdutos, GridQtdProdutosNFe, GridLoader);
            Content = raiz;
        }

        /// <summary>
        /// Stacks the items in argument order, so the order of the arguments is the on-screen
        /// order. With no items it returns an empty panel.
        /// </summary>
        private static StackPanel Empilhar(Orientation orientacao, params UIElement[] itens)
        {
            var painel = new StackPanel { Orientation = orientacao };
            // Throws if any item already belongs to another panel.
            AdicionarFilhos(painel, itens);
            return painel;
        }

        /// <summary>
        /// Appends items in array order, which sets both the layout order and, in a Grid, the
        /// drawing order.
        /// </summary>
        private static void AdicionarFilhos(Panel painel, params UIElement[] itens)
        {
            foreach (var item in itens)
                painel.Children.Add(item);
        }

        /// <summary>
        /// Appends menu entries in argument order, which is the order they appear in the menu. A
        /// MenuItem already held by another ItemsControl cannot be added again.
        /// </summary>
        private static void AdicionarItens(ItemsControl menu, params MenuItem[] itens)
        {
            foreach (var item in itens)
                menu.Items.Add(item);
        }
        #endregion
    }
}
