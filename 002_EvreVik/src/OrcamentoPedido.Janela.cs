/*
 * Builds the quote and order window entirely in code, with no markup. The controls are internal
 * fields created with the instance. InitializeComponent then attaches their handlers, fills the
 * two context menus, the combos and the grid columns, sets sizes and nests everything into panels.
 * The static helpers below build the repeated pieces: a caption over an input, an icon with text,
 * a centred white box, a dimmed overlay and a loader. The root grid puts the main layout, four
 * dialog overlays and three loader overlays in one cell, so each later one covers the earlier.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CalculatorUpDown = Xceed.Wpf.Toolkit.CalculatorUpDown;
using ProgressLoader = EvreVik.Custom_Control.ProgressLoader;
using ToggleSwitch = EvreVik.Custom_Control.ToggleSwitch;
using static EvreVik.Custom_Control.ColunaGrade;

namespace EvreVik
{
    public partial class OrcamentoPedido : Window
    {
        #region CONTROLES DA JANELA
        /// <summary>
        /// A WPF element can have only one parent, so InitializeComponent places each field once.
        /// Images used as button content or menu icons are not also added to a panel.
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
        /// Runs in order: handlers, menus, tags, combo items, grid columns, captions, sizes, then
        /// layout. No field refers to the photo buttons or to the menu items dfEntParcial,
        /// dfEnviado and mnCadProduto, so they exist only inside their menus and panels. Each entry
        /// in the NF-e choice list is drawn as a new RadioButton from the factory, and its Click
        /// goes to CheckUsar_Click. In the row loop only GridCliente and GridProduto are DataGrids,
        /// so rows 1 and 3 get one star each and split the leftover height equally.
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
            mnFiltrarPor.Header = "Filtrar por...";
            mnCopiarPedido.Header = "Copiar...";
            mnConfirmaPedido.Header = "Mudar Status do Orçamento";
            mnSolicitaProd.Header = "Solicitar Produção";
            mnExcluirOrdem.Header = "Excluir";
            MnDigitacao.Header = "Definir como Em Digitação";
            dfAguradando.Header = "Definir como Aguardando Aprovação";
            dfEntParcial.Header = "Definir como Entrega Parcial";
            dfEnviado.Header = "Definir como Enviado";
            mnCriarNFe.Header = "Criar NF-e";
            MnNFeEntradaCab.Header = "Vincular NF-e de Entrada";

            mnLancarEntrega.Icon = imgLancaProd;
            mnCancelar.Icon = imgCacelProd;
            mnExcluir.Icon = imgExcProd;
            mnEscolherProdNFe.Icon = imgEscolherNFeProd;
            mnCriarNFeProd.Icon = imgCriarNFeProd;
            AdicionarItens(gridMenuProd, MnCopiar, mnCadProduto, mnLancarEntrega, mnCancelar, mnExcluir,
                mnEscolherProdNFe, mnCriarNFeProd, MnNFeEntrada);
            GridProduto.ContextMenu = gridMenuProd;
            MnCopiar.Header = "Copiar...";
            mnCadProduto.Header = "Cadastro do Produto";
            mnLancarEntrega.Header = "Lançar Entrega";
            mnCancelar.Header = "Cancelar Item";
            mnExcluir.Header = "Excluir Item";
            mnEscolherProdNFe.Header = "Escolher Produtos para a NF-e";
            mnCriarNFeProd.Header = "Criar NF-e com os Produtos Marcados";
            MnNFeEntrada.Header = "Vincular NF-e de Entrada";

            // Starting state of the action images, as a search with no order selected leaves it
            // (Restaurar, btnOk_Click): only "Novo" is available. Nothing disables "Criar NF-e".
            imgAdd.Tag = imgCriarNFe.Tag = "A";
            imgEditar.Tag = imgOk.Tag = imgAddProd.Tag = imgAddEmail.Tag = imgAddCliente.Tag = "D";
            imgCancelar.Tag = "ED";

            // Combos read by index (cbxTipoBusca_SelectionChanged) and by the code that starts the
            // text (tipo_frete; code 9 at index 5, as Restaurar selects it).
            foreach (string tipo in new[] { "Em Digitação", "Em Cotação", "Em Aberto", "Em Atraso", "Em Produção", "Entregues", "Todos" })
                cbxTipoBusca.Items.Add(tipo);
            foreach (string frete in new[] { "0 - Por conta do Remetente (CIF)", "1 - Por conta do Destinatário (FOB)",
                "2 - Por conta de Terceiros", "3 - Transporte Próprio por conta do Remetente",
                "4 - Transporte Próprio por conta do Destinatário", "9 - Sem Ocorrência de Transporte" })
                cbxTipFrete.Items.Add(frete);

            // Grades. The filter takes a column's SortMemberPath as the query's column and its
            // Header as the caption; copying skips column 0.
            GridCliente.AutoGenerateColumns = false;
            GridCliente.Columns.Add(Coluna("Fase", "fase_pedido"));
            GridCliente.Columns.Add(Coluna("Nº Pedido", "id_pedido", "000000"));
            GridCliente.Columns.Add(Coluna("Tipo", "tipo"));
            GridCliente.Columns.Add(Coluna("Cliente", "razaosocial"));
            GridCliente.Columns.Add(Coluna("CNPJ/CPF", "cnpj_cpf"));
            GridCliente.Columns.Add(Coluna("UF", "uf"));
            GridCliente.Columns.Add(Coluna("Fone", "fone"));
            GridCliente.Columns.Add(Coluna("Data", "data_pedido", "dd/MM/yyyy"));
            GridCliente.Columns.Add(Coluna("Nº OC", "num_oc_cliente"));
            GridCliente.Columns.Add(Coluna("Prazo de Pagamento", "desc_prazo"));
            GridCliente.Columns.Add(Coluna("R$ Total", "vlr_tot_ped", "N2"));
            GridCliente.Columns.Add(Coluna("Dias de Atraso", "dias_atrazo"));
            GridCliente.Columns.Add(Coluna("Observação", "ped_obs"));

            // Column 0 is the tick-box shown while products are chosen for an NF-e:
            // GridProduto_MouseLeftButtonUp toggles Check on a click on the image named imgCheck.
            var imgCheck = ImagemMarcada("Check", "T");
            imgCheck.Name = "imgCheck";
            GridProduto.AutoGenerateColumns = false;
            GridProduto.Columns.Add(new DataGridTemplateColumn
            {
                Header = "NF-e",
                CellTemplate = new DataTemplate { VisualTree = imgCheck },
                Visibility = Visibility.Hidden
            });
            GridProduto.Columns.Add(Coluna("Item", "num_item_cli"));
            GridProduto.Columns.Add(Coluna("Código", "codigo"));
            GridProduto.Columns.Add(Coluna("Cód. do Cliente", "cod_cliente"));
            GridProduto.Columns.Add(Coluna("Descrição", "descricao"));
            GridProduto.Columns.Add(Coluna("Qtd", "qtd"));
            GridProduto.Columns.Add(Coluna("Unid.", "unid_uso"));
            GridProduto.Columns.Add(Coluna("R$ Valor Unit.", "vlr_unit", "N2"));
            GridProduto.Columns.Add(Coluna("R$ Desconto", "vlr_desc", "N2"));
            GridProduto.Columns.Add(Coluna("R$ Total", "vlr_total", "N2"));
            GridProduto.Columns.Add(Coluna("Qtd. Entregue", "qtd_entregue"));
            GridProduto.Columns.Add(Coluna("Data da Entrega", "data_entrega"));

            // Botões: the image stays the button's own image field, with a caption beside it.
            btnSalvarFoto.Content = "Salvar foto";
            btnApagarFoto.Content = "Apagar foto";
            btnPesquisa.Content = "Pesquisar";
            chkColunaBusca.Content = "Filtrar pela coluna";
            btnAddCliente.Content = imgAddCliente;
            btnAddCliente.ToolTip = "Cadastrar/buscar cliente";
            btnAddEmail.Content = imgAddEmail;
            btnAddEmail.ToolTip = "Cadastrar e-mail";
            btnAddPrazo.Content = "+";
            btnAddPrazo.ToolTip = "Cadastrar prazo de pagamento";
            btnBuscaProd.Content = imgAddProd;
            btnBuscaProd.ToolTip = "Buscar produto";
            btnCalcQtd.Content = "...";
            btnCalcValor.Content = "...";
            btnCalcDesconto.Content = "...";
            btnTotal.Content = "...";
            btnAjuda.Content = "Ajuda";
            btnAdd.Content = ComTexto(imgAdd, "Novo");
            btnAdd.ToolTip = Empilhar(Orientation.Vertical, TipTitulo, TipDetalhe);
            btnEditar.Content = ComTexto(imgEditar, "Editar");
            btnOk.Content = ComTexto(imgOk, "Gravar");
            btnCancelar.Content = ComTexto(imgCancelar, "Cancelar/Excluir");
            btnCancelar.ToolTip = Empilhar(Orientation.Vertical, TipTilCancelar, TipDetalheCalcelar);
            btnAtualizar.Content = ComTexto(imgAtualizar, "Atualizar");
            btnEmail.Content = ComTexto(imgEmail, "E-mail");
            btnImprimir.Content = ComTexto(imgImprimir, "Imprimir");
            btnOkEscolha.Content = ComTexto(imgOkEscolha, "OK");
            btnCancelEscolha.Content = ComTexto(imgCancelEscolha, "Cancelar");
            btnOkImp.Content = "Imprimir";
            btnCancelImp.Content = "Cancelar";
            btnCalcQtdEntregue.Content = "...";
            btnOKLancaEntrega.Content = "OK";
            btnCancelEntregua.Content = "Cancelar";
            btnCalcQtdEnviar.Content = "...";
            btnOKQtdNFe.Content = "OK";
            btnCancelQtdNFe.Content = "Cancelar";
            txtQtd.Text = "Qtd:";

            // Tamanhos
            Title = "Orçamentos e Pedidos";
            Width = 1100;
            Height = 760;
            cbxTipoBusca.Width = 150;
            edtBusca.Width = 200;
            edtNOrdeCompra.Width = 140;
            edtCliente.Width = 300;
            cbxEmail.Width = 220;
            cbxPrazoPag.Width = 180;
            cbxTipFrete.Width = 200;
            cbxTrans.Width = 220;
            edtCodProd.Width = 120;
            edtNumItem.Width = 60;
            edtDescProd.Width = 460;
            edtQtd.Width = 110;
            edtValor.Width = 110;
            edtDesconto.Width = 110;
            edtTotal.Width = 120;
            edtObsPedido.MinHeight = 120;
            myFoto.Width = 140;
            myFoto.Height = 140;
            prgbar.Height = 6;
            ListEscolhaProduzir.Height = 200;
            ListEscolhaProduzir.Width = 420;
            imgInfo.Width = 32;
            imgInfo.Height = 32;

            // Painéis
            LoaderImage2.Children.Add(Loader);
            LoaderImage2.Visibility = Visibility.Hidden;
            AdicionarFilhos(gridFiltrar, chkColunaBusca, edtBusca, btnPesquisa);
            gridFiltrar.Orientation = Orientation.Horizontal;
            gridNumOC.Children.Add(Campo("Nº Ordem de Compra", edtNOrdeCompra));
            AdicionarFilhos(GridPrazoPagamento, Campo("Prazo de Pagamento", cbxPrazoPag, btnAddPrazo));
            gridTipoFrete.Children.Add(Campo("Modalidade do Frete", cbxTipFrete));
            gridTransportador.Children.Add(Campo("Transportador", cbxTrans));

            var filtro = new WrapPanel();
            AdicionarFilhos(filtro, Campo("Data Inicial", cbxDtInicial), Campo("Data Final", cbxDatafinal),
                Campo("Buscar por", cbxTipoBusca), Campo("Pesquisa", gridFiltrar));

            var dadosPedido = new WrapPanel();
            AdicionarFilhos(dadosPedido, gridNumOC, Campo("Cliente", edtCliente, btnAddCliente),
                Campo("E-mail", cbxEmail, btnAddEmail), GridPrazoPagamento, txtDescDias, gridTipoFrete, gridTransportador);
            txtDescDias.VerticalAlignment = VerticalAlignment.Bottom;
            txtDescDias.Margin = new Thickness(4);

            gbProduto.Header = "Detalhe Orçamento";
            var linhaProduto = new WrapPanel();
            AdicionarFilhos(linhaProduto, Campo("Código", edtCodProd, btnBuscaProd), Campo("Nº Item", edtNumItem),
                Campo("Data Prevista da Entrega", cbxDataEntrega));
            var linhaValores = new WrapPanel();
            var qtd = Empilhar(Orientation.Vertical, txtQtd, Empilhar(Orientation.Horizontal, edtQtd, btnCalcQtd));
            qtd.Margin = new Thickness(4, 2, 4, 2);
            AdicionarFilhos(linhaValores, qtd, Campo("R$ Valor Unit.", edtValor, btnCalcValor),
                Campo("Desconto", edtDesconto, btnCalcDesconto), Campo("R$ Total", edtTotal, btnTotal));
            txtTipoDesconto.Margin = new Thickness(4);
            gbProduto.Content = Empilhar(Orientation.Vertical, linhaProduto, Campo("Descrição", edtDescProd),
                linhaValores, txtTipoDesconto);

            gbObs.Header = "Obs. do Orçamento";
            gbObs.Content = edtObsPedido;

            // The photo's loader sits over the photo, in the same cell.
            var areaFoto = new Grid();
            AdicionarFilhos(areaFoto, myFoto, LoaderImage2);
            var foto = Empilhar(Orientation.Vertical, areaFoto, Empilhar(Orientation.Horizontal, btnSalvarFoto, btnApagarFoto));
            foto.Margin = new Thickness(4);

            var detalhe = new Grid();
            detalhe.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            detalhe.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            detalhe.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(gbObs, 1);
            Grid.SetColumn(foto, 2);
            AdicionarFilhos(detalhe, gbProduto, gbObs, foto);

            var botoes = new WrapPanel();
            AdicionarFilhos(botoes, btnAjuda, btnAdd, btnEditar, btnOk, btnCancelar, btnAtualizar, btnEmail, btnImprimir);
            foreach (UIElement botao in botoes.Children)
                ((Button)botao).Margin = new Thickness(4);

            // Rows: filter, orders, progress, items, order data, item detail, buttons. The two
            // lists share the free height.
            var principal = new Grid();
            var linhas = new UIElement[] { filtro, GridCliente, prgbar, GridProduto, dadosPedido, detalhe, botoes };
            for (int i = 0; i < linhas.Length; i++)
            {
                bool lista = linhas[i] is DataGrid;
                principal.RowDefinitions.Add(new RowDefinition
                {
                    Height = lista ? new GridLength(1, GridUnitType.Star) : GridLength.Auto
                });
                Grid.SetRow(linhas[i], i);
                principal.Children.Add(linhas[i]);
            }
            GridCliente.Margin = new Thickness(4);
            GridProduto.Margin = new Thickness(4);

            // Janelas sobrepostas: hidden until the code shows them.
            gridEscolhaNFe.Children.Add(CaixaModal(Empilhar(Orientation.Vertical,
                Empilhar(Orientation.Horizontal, imgInfo, new TextBlock
                {
                    Text = "Escolha a NF-e em digitação que vai receber os produtos:",
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(4)
                }),
                ListEscolhaProduzir,
                Empilhar(Orientation.Horizontal, btnOkEscolha, btnCancelEscolha))));
            gridEscolhaNFe.Visibility = Visibility.Hidden;

            gridEscolhaRelatorio.Children.Add(CaixaModal(Empilhar(Orientation.Vertical,
                new TextBlock { Text = "Relatórios", FontWeight = FontWeights.Bold, Margin = new Thickness(4) },
                Empilhar(Orientation.Horizontal, tgOrçamento, Rotulo("Orçamento/Pedido selecionado")),
                Empilhar(Orientation.Horizontal, tgPedidosPendentes, Rotulo("Pedidos pendentes")),
                Empilhar(Orientation.Horizontal, btnOkImp, btnCancelImp))));
            gridEscolhaRelatorio.Visibility = Visibility.Hidden;

            gdQuebra.Children.Add(Empilhar(Orientation.Horizontal, tgFinalizar, Rotulo("Finalizar item (entrega total)")));
            GridLancarProdutos.Children.Add(CaixaModal(Empilhar(Orientation.Vertical,
                new TextBlock { Text = "Lançar Entrega", FontWeight = FontWeights.Bold, Margin = new Thickness(4) },
                txtDescProd,
                Campo("Qtd. do Pedido", edtQtdPedido),
                Campo("Qtd. já Entregue", edtQtdJaEntregue),
                Campo("Qtd. Entregue", edtQtdEntregue, btnCalcQtdEntregue),
                gdQuebra,
                Empilhar(Orientation.Horizontal, btnOKLancaEntrega, btnCancelEntregua))));

            GridQtdProdutosNFe.Children.Add(CaixaModal(Empilhar(Orientation.Vertical,
                new TextBlock { Text = "Quantidade para a NF-e", FontWeight = FontWeights.Bold, Margin = new Thickness(4) },
                txtDescProdNFe,
                Campo("Qtd. do Pedido", edtQtdPedidoEnvioNFe),
                Campo("Qtd. já Enviada", edtQtdJaEnviadaNFe),
                Campo("Qtd. a Enviar", edtQtdEnviarNFe, btnCalcQtdEnviar),
                Empilhar(Orientation.Horizontal, btnOKQtdNFe, btnCancelQtdNFe))));
            Escurecer(gridEscolhaNFe, gridEscolhaRelatorio, GridLancarProdutos, GridQtdProdutosNFe);

            // Loaders: dim and block the window while the code shows them.
            Escurecer(LoaderNFe, LoaderNFeAll, GridLoader);
            AdicionarFilhos(LoaderNFe, NovaCarga());
            AdicionarFilhos(LoaderNFeAll, NovaCarga());
            AdicionarFilhos(GridLoader, NovaCarga());
            LoaderNFe.Visibility = Visibility.Hidden;
            LoaderNFeAll.Visibility = Visibility.Hidden;

            // Later children of the root are drawn on top: dialogs above the window, the loaders
            // above everything.
            var raiz = new Grid();
            AdicionarFilhos(raiz, principal, gridEscolhaNFe, gridEscolhaRelatorio, GridLancarProdutos, GridQtdProdutosNFe,
                LoaderNFe, LoaderNFeAll, GridLoader);
            Content = raiz;
        }

        /// <summary>
        /// Caption placed to the right of a toggle switch. It is centred vertically so it lines up
        /// with the switch, with 4 units of space on each side.
        /// </summary>
        private static TextBlock Rotulo(string texto)
        {
            return new TextBlock { Text = texto, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
        }

        /// <summary>
        /// A caption above its input (and the input's buttons, side by side).
        /// </summary>
        private static StackPanel Campo(string legenda, params UIElement[] controles)
        {
            // Nests twice: a vertical stack holding the caption, then a horizontal stack of the
            // controls in the order given. For example, Campo("Cliente", edtCliente,
            // btnAddCliente) puts the button to the right of the text box, below the caption.
            var campo = Empilhar(Orientation.Vertical, new TextBlock { Text = legenda },
                Empilhar(Orientation.Horizontal, controles));
            campo.Margin = new Thickness(4, 2, 4, 2);
            return campo;
        }

        private static StackPanel ComTexto(Image imagem, string texto)
        {
            // Sets the size on the passed image itself, so each button image is 16 by 16 whatever
            // its source. The text follows 4 units to the right.
            imagem.Width = 16;
            imagem.Height = 16;
            return Empilhar(Orientation.Horizontal, imagem, new TextBlock
            {
                Text = texto,
                Margin = new Thickness(4, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
        }

        /// <summary>
        /// A white box centred on a dimmed overlay grid; the overlay's background makes it take
        /// the clicks meant for the window underneath.
        /// </summary>
        private static UIElement CaixaModal(UIElement conteudo)
        {
            // Centring keeps the box only as large as its content instead of stretching across the
            // overlay. The caller adds the result to an overlay grid that Escurecer dims.
            return new Border
            {
                Background = Brushes.White,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = conteudo
            };
        }

        /// <summary>
        /// Gives overlay grids (dialogs and loaders) a dimmed background.
        /// </summary>
        private static void Escurecer(params Grid[] grades)
        {
            // Alpha 0x80 is 128 of 255, about half-opaque black, and each grid gets its own brush.
            // Giving the grid any background is what lets its empty area receive mouse clicks.
            foreach (var grade in grades)
                grade.Background = new SolidColorBrush(Color.FromArgb(0x80, 0x00, 0x00, 0x00));
        }

        /// <summary>
        /// Returns a fresh loader on each call, since LoaderNFe, LoaderNFeAll and GridLoader each
        /// need their own element. Centring leaves it at its own size in the middle of the overlay.
        /// </summary>
        private static ProgressLoader NovaCarga()
        {
            return new ProgressLoader
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        private static StackPanel Empilhar(Orientation orientacao, params UIElement[] itens)
        {
            // Children keep the order of the arguments, top to bottom or left to right.
            var painel = new StackPanel { Orientation = orientacao };
            AdicionarFilhos(painel, itens);
            return painel;
        }

        private static void AdicionarFilhos(Panel painel, params UIElement[] itens)
        {
            // Adds children in argument order. In a Grid with no rows or columns set, later
            // children are drawn over earlier ones, which the overlays and the photo loader rely
            // on. Adding an element that already has a parent throws.
            foreach (var item in itens)
                painel.Children.Add(item);
        }

        private static void AdicionarItens(ItemsControl menu, params MenuItem[] itens)
        {
            // Menu entries appear in argument order, so the order in the calls in
            // InitializeComponent is the order users see.
            foreach (var item in itens)
                menu.Items.Add(item);
        }
        #endregion
    }
}
