/*
 * Builds the whole import window in code, not in markup, and defines two small row classes.
 * InitializeComponent puts a drop-enabled root Grid around a DockPanel: an XML tree panel on the
 * right and a TabControl with an "import" tab and an "imported notes" tab. Two modal overlays and
 * a full-screen loading overlay sit in the same root cell; later children draw on top, and all
 * three start collapsed. Each Montar method stores the controls it creates in the fields, so the
 * named event handlers can reach them once InitializeComponent has run. classListaErro rows feed
 * the pending-issues list through the template NovoModeloErro builds.
 */
using System;
using System.Security.Policy;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Xps.Serialization;
using System.Xml.Schema;
using static EvreVik.Custom_Control.ColunaGrade;

namespace EvreVik
{
    /// <summary>
    /// One row of the pending-issues list. img_erro, ref_fornec, desc_redu_erro, desc_erro and tag
    /// are the binding paths NovoModeloErro uses. num_item is not bound there.
    /// </summary>
    public class classListaErro
    {
        public string img_erro { get; set; }
        public string ref_fornec { get; set; }
        public string desc_redu_erro { get; set; }
        public string desc_erro { get; set; }
        public string tag { get; set; }
        public int num_item { get; set; }

        /// <summary>
        /// Copies each argument into the property of the same name. No argument is checked, so
        /// nulls and duplicates are stored as given.
        /// </summary>
        public classListaErro(string img_erro, string ref_fornec, string desc_redu_erro, string desc_erro, string tag, int num_item)
        {
            this.img_erro = img_erro;
            this.ref_fornec = ref_fornec;
            this.desc_redu_erro = desc_redu_erro;
            this.desc_erro = desc_erro;
            this.tag = tag;
            this.num_item = num_item;
        }
    }

    public partial class ImportNFe : Window
    {
        /// <summary>
        /// Every field below is assigned while InitializeComponent builds the tree. Each stays null
        /// until that call has run.
        /// </summary>
        internal TabControl TabLateral;
        internal TabItem abaImpNFe;
        internal DataGrid GridProduto;
        internal ContextMenu gridMenu;
        internal MenuItem mnCopiar;
        internal MenuItem mnTrocaUnidade;
        internal MenuItem mnTrocarCodigoForne;
        internal MenuItem mnVincularMeuCodigo;
        internal MenuItem mnVincCodBarra;
        internal MenuItem mnVincCliente;
        internal MenuItem mnVincCFOP;
        internal MenuItem mn_cfopPadrao;
        internal MenuItem mnControlarEstoque;
        internal MenuItem mnFracionamento;
        internal System.Windows.Controls.Image imgMmNumeros;
        internal Grid GridPendencias;
        internal Grid gidList;
        internal Button btnUP;
        internal Button btnDown;
        internal ListView myErros;
        internal Grid CarregaProgresBar;
        internal TextBox edtNumNFe;
        internal TextBox edtSerie;
        internal TextBox edtChave;
        internal TextBox edtCNPJ;
        internal StackPanel PanelInsEstad;
        internal TextBox edtInsEstad;
        internal StackPanel PanelRG;
        internal TextBox edtRG;
        internal StackPanel GridInscMunip;
        internal TextBox edtInsMunicipal;
        internal StackPanel gridCliTerc;
        internal TextBox edtCliTerc;
        internal TextBlock txtRazaoNome;
        internal TextBox edtRazao;
        internal TextBlock txtFantazia;
        internal TextBox edtFantasia;
        internal TextBlock txtEmisao;
        internal TextBox edtEmisao;
        internal Grid Endereco;
        internal TextBox edtEndereco;
        internal TextBox edtNumero;
        internal TextBox edtComp;
        internal TextBox edtBairo;
        internal TextBox edtCep;
        internal TextBox edtEstado;
        internal TextBox edtCidade;
        internal ComboBox cbxContaContabil;
        /// <summary>
        /// A TextBlock despite its prefix: it shows the "Sim"/"Não" text beside the first switch.
        /// </summary>
        internal TextBlock chkTitulosStatus;
        internal Grid checkTitulos;
        internal Border back;
        internal System.Windows.Shapes.Rectangle Fundo;
        internal Border Toggle;
        internal TextBlock chkMovStatus;
        internal Grid checkMovimentos;
        internal System.Windows.Shapes.Rectangle Fundo1;
        internal Border Toggle1;
        internal TextBlock chkGuardXml;
        internal Grid checkGuardar;
        internal System.Windows.Shapes.Rectangle Fundo2;
        internal Border Toggle2;
        internal DataGrid GridTitulos;
        internal Button btnAjuda;
        internal Button btnImportarNFe;
        internal System.Windows.Controls.Image imgBaixar;
        internal Button btnOk;
        internal System.Windows.Controls.Image imgOk;
        internal Button btnCancelar;
        internal System.Windows.Controls.Image imgCancelar;
        internal TextBlock TipTilCancelar;
        internal TextBlock TipDetalheCalcelar;
        internal Button btnAtualizar;
        internal System.Windows.Controls.Image imgAtualizar;
        internal Button btnConvUnid;
        internal System.Windows.Controls.Image imgConvUnid;
        internal Button btnUnidPadrao;
        internal System.Windows.Controls.Image imgUnidPadrao;
        internal Button btnFracEmb;
        internal System.Windows.Controls.Image imgFracEmb;
        internal TreeView tv;
        internal DataGrid GridNotaFiscal;
        internal ContextMenu gridNFeImp;
        internal MenuItem mnSalvarXML;
        internal System.Windows.Controls.Image mnImgSalvarXML;
        internal MenuItem mnExcluir;
        internal DataGrid GridProdutoNFe;
        internal ContextMenu gridMenuNFe;
        internal MenuItem mnCopiarNFePod;
        internal MenuItem mnAbrirCadProd;
        internal MenuItem mnCorrigir;
        internal Grid gridCorrigeEntrada;
        internal TextBlock edtDescProd;
        internal TextBox edtQtdAtualEntrada;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtCalcNovaQtd;
        internal Button btnCalcNovaQtd;
        internal TextBox edtUndAtualEntrada;
        internal ComboBox cbxUniUso;
        internal Button btnOKCorrigEntrada;
        internal Button btnCancelCorrigEntrada;
        internal Grid gridTrocaUnidade;
        internal TextBox edtQtdAtual;
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtCalcConv;
        internal Button btnCalcConv;
        internal TextBox edtUnidadeAtual;
        internal ComboBox cbxUniCompra;
        internal TextBlock edtExemp;
        internal Button btnOK_Unid;
        internal Button btnCancelarUN;
        internal Grid GridNotasImport;
        internal Border GridAba;
        internal StackPanel stFechar;
        internal StackPanel stAbrir;
        internal TreeView tvXML;
        internal Grid CarregaProgresBarTodaTela;

        /// <summary>
        /// The order of steps matters. GridNotasImport is docked right and added before TabLateral,
        /// because a DockPanel lets its last child fill the remaining space, so the tabs take
        /// everything left of the side panel. principal is added to raiz first, then the two modal
        /// overlays, then the full-screen loading grid. Children of one Grid cell draw in insertion
        /// order, so each overlay covers everything added before it once it is made visible.
        /// stAbrir starts collapsed, so only the "»" arrow shows in the 24-pixel tab strip at
        /// first.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Importar NF-e";
            Width = 1200;
            Height = 720;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Grid raiz = new Grid { AllowDrop = true };
            raiz.Drop += Grid_Drop;

            DockPanel principal = new DockPanel();

            // Painel lateral com os XML disponíveis para importação
            GridNotasImport = new Grid { Background = Brushes.WhiteSmoke };
            DockPanel.SetDock(GridNotasImport, Dock.Right);
            DockPanel painelNotas = new DockPanel();
            GridAba = new Border { Background = Brushes.LightSteelBlue, Width = 24, Cursor = Cursors.Hand };
            GridAba.MouseLeftButtonUp += GridAba_MouseLeftButtonUp;
            Grid conteudoAba = new Grid();
            stFechar = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            stFechar.Children.Add(new TextBlock { Text = "»" });
            stAbrir = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
            stAbrir.Children.Add(new TextBlock { Text = "«" });
            conteudoAba.Children.Add(stFechar);
            conteudoAba.Children.Add(stAbrir);
            GridAba.Child = conteudoAba;
            DockPanel.SetDock(GridAba, Dock.Left);
            painelNotas.Children.Add(GridAba);
            tvXML = new TreeView { Width = 260 };
            tvXML.MouseDoubleClick += tvXML_MouseDoubleClick;
            tvXML.SelectedItemChanged += tvXML_SelectedItemChanged;
            tvXML.LostFocus += tvXML_LostFocus;
            tvXML.MouseUp += tvXML_MouseUp;
            painelNotas.Children.Add(tvXML);
            GridNotasImport.Children.Add(painelNotas);
            principal.Children.Add(GridNotasImport);

            TabLateral = new TabControl();
            TabLateral.Items.Add(MontarAbaImportacao());
            TabLateral.Items.Add(MontarAbaImportadas());
            principal.Children.Add(TabLateral);

            raiz.Children.Add(principal);
            raiz.Children.Add(MontarCorrecaoEntrada());
            raiz.Children.Add(MontarTrocaUnidade());

            CarregaProgresBarTodaTela = NovaCarga();
            raiz.Children.Add(CarregaProgresBarTodaTela);

            Content = raiz;
        }

        /// <summary>
        /// Builds the import tab in a DockPanel whose order decides the layout. The header is
        /// docked on top and the buttons at the bottom. GridTitulos is also docked at the bottom
        /// but added later, so it sits just above the buttons. The pending-issues panel is docked
        /// right, and areaProdutos, added last, fills the middle.
        /// </summary>
        private TabItem MontarAbaImportacao()
        {
            // Stored in a field as well as returned, so the tab's handler and other code can refer
            // to the same TabItem.
            abaImpNFe = new TabItem { Header = "Importar NF-e" };
            abaImpNFe.MouseLeftButtonUp += abaImpNFe_MouseLeftButtonUp;

            DockPanel painel = new DockPanel();

            // Dados da nota
            StackPanel cabecalho = new StackPanel();
            DockPanel.SetDock(cabecalho, Dock.Top);

            edtNumNFe = new TextBox { Width = 90 };
            edtSerie = new TextBox { Width = 50 };
            edtChave = new TextBox { Width = 320 };
            edtCNPJ = new TextBox { Width = 140 };
            edtInsEstad = new TextBox { Width = 120 };
            // Each optional field is wrapped in its own labeled panel and kept in a field, so
            // setting one panel's Visibility hides both the caption and the box.
            PanelInsEstad = NovoCampo("Insc. Estadual", edtInsEstad);
            edtRG = new TextBox { Width = 120 };
            PanelRG = NovoCampo("RG", edtRG);
            // Starts collapsed, so the row first shows state registration and not RG. A collapsed
            // panel takes no width, so the fields after it close up.
            PanelRG.Visibility = Visibility.Collapsed;
            edtInsMunicipal = new TextBox { Width = 120 };
            GridInscMunip = NovoCampo("Insc. Municipal", edtInsMunicipal);
            edtCliTerc = new TextBox { Width = 200 };
            gridCliTerc = NovoCampo("Cliente", edtCliTerc);
            // The client field also starts collapsed. Only number, series, key, CNPJ/CPF, state
            // and municipal registration are visible initially.
            gridCliTerc.Visibility = Visibility.Collapsed;
            cabecalho.Children.Add(NovaLinha(
                NovoCampo("Número", edtNumNFe),
                NovoCampo("Série", edtSerie),
                NovoCampo("Chave de acesso", edtChave),
                NovoCampo("CNPJ/CPF", edtCNPJ),
                PanelInsEstad,
                PanelRG,
                GridInscMunip,
                gridCliTerc));

            // These three captions are fields, unlike the labels made from strings by NovoCampo,
            // which cannot be reached after construction. That lets their text be changed later.
            txtRazaoNome = new TextBlock { Text = "Razão Social" };
            edtRazao = new TextBox { Width = 320 };
            txtFantazia = new TextBlock { Text = "Nome Fantasia" };
            edtFantasia = new TextBox { Width = 240 };
            txtEmisao = new TextBlock { Text = "Emissão" };
            edtEmisao = new TextBox { Width = 110 };
            cabecalho.Children.Add(NovaLinha(
                NovoCampo(txtRazaoNome, edtRazao),
                NovoCampo(txtFantazia, edtFantasia),
                NovoCampo(txtEmisao, edtEmisao)));

            // One Grid wraps the seven address fields, so a single Visibility change affects the
            // whole address row.
            Endereco = new Grid();
            edtEndereco = new TextBox { Width = 280 };
            edtNumero = new TextBox { Width = 60 };
            edtComp = new TextBox { Width = 120 };
            edtBairo = new TextBox { Width = 150 };
            edtCep = new TextBox { Width = 90 };
            edtEstado = new TextBox { Width = 40 };
            edtCidade = new TextBox { Width = 160 };
            Endereco.Children.Add(NovaLinha(
                NovoCampo("Endereço", edtEndereco),
                NovoCampo("Número", edtNumero),
                NovoCampo("Complemento", edtComp),
                NovoCampo("Bairro", edtBairo),
                NovoCampo("CEP", edtCep),
                NovoCampo("UF", edtEstado),
                NovoCampo("Cidade", edtCidade)));
            cabecalho.Children.Add(Endereco);

            // Items appear by their descricao property. The list starts empty here.
            cbxContaContabil = new ComboBox { Width = 240, DisplayMemberPath = "descricao" };
            cbxContaContabil.SelectionChanged += cbxContaContabil_SelectionChanged;

            // Each switch's status text shows "Sim"/"Não" and its Tag holds "S"/"N", which the
            // import reads; the caption sits above. All three start on "Sim", as the handlers set
            // it with the knob at the right.
            chkTitulosStatus = new TextBlock { Text = "Sim", Tag = "S", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
            // Toggle switch geometry: the 40x20 grid holds a track with corner radius 10, half of
            // 20, so both ends are round. The 18x18 knob plus a margin of 1 on each side is
            // exactly 20 high.
            checkTitulos = new Grid { Width = 40, Height = 20, Cursor = Cursors.Hand };
            // The handler is on the 40x20 grid, so a click on either the track or the knob bubbles
            // up to it.
            checkTitulos.MouseUp += checkTitulos_MouseUp;
            // On this first switch the track rectangle sits inside a Border. The other two
            // switches add their rectangle straight to the grid.
            back = new Border { CornerRadius = new CornerRadius(10) };
            Fundo = NovoFundo();
            back.Child = Fundo;
            Toggle = NovoToggle();
            // The track is added before the knob, so the knob draws above it in the same cell.
            checkTitulos.Children.Add(back);
            checkTitulos.Children.Add(Toggle);

            // Same switch layout as above, for stock movement, with its own rectangle, knob and
            // status text.
            chkMovStatus = new TextBlock { Text = "Sim", Tag = "S", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
            checkMovimentos = new Grid { Width = 40, Height = 20, Cursor = Cursors.Hand };
            checkMovimentos.MouseUp += checkMovimentos_MouseUp;
            Fundo1 = NovoFundo();
            Toggle1 = NovoToggle();
            checkMovimentos.Children.Add(Fundo1);
            checkMovimentos.Children.Add(Toggle1);

            // Third switch, for keeping the XML, built the same way.
            chkGuardXml = new TextBlock { Text = "Sim", Tag = "S", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
            checkGuardar = new Grid { Width = 40, Height = 20, Cursor = Cursors.Hand };
            checkGuardar.MouseUp += checkGuardar_MouseUp;
            Fundo2 = NovoFundo();
            Toggle2 = NovoToggle();
            checkGuardar.Children.Add(Fundo2);
            checkGuardar.Children.Add(Toggle2);

            // The switches are nested as one row of grid plus status text, placed inside a
            // captioned field, so the caption sits above the pair.
            cabecalho.Children.Add(NovaLinha(
                NovoCampo("Conta contábil", cbxContaContabil),
                NovoCampo("Gerar títulos", NovaLinha(checkTitulos, chkTitulosStatus)),
                NovoCampo("Movimentar estoque", NovaLinha(checkMovimentos, chkMovStatus)),
                NovoCampo("Guardar XML", NovaLinha(checkGuardar, chkGuardXml))));
            painel.Children.Add(cabecalho);

            // Botões
            WrapPanel botoes = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right };
            // Docked before GridTitulos, so the buttons take the very bottom edge.
            DockPanel.SetDock(botoes, Dock.Bottom);
            btnAjuda = new Button { Content = "?", Width = 28, Margin = new Thickness(4) };
            btnAjuda.Click += btnAjuda_Click;
            // NovaImagem gives only a 16x16 size, not a Source. Each button's icon is kept as a
            // field so its picture can be assigned later.
            imgConvUnid = NovaImagem();
            btnConvUnid = NovoBotao("Converter unidade", imgConvUnid, btnConvUnid_Click);
            imgUnidPadrao = NovaImagem();
            btnUnidPadrao = NovoBotao("Unidade padrão", imgUnidPadrao, btnUnidPadrao_Click);
            imgFracEmb = NovaImagem();
            btnFracEmb = NovoBotao("Fracionar embalagem", imgFracEmb, btnFracEmb_Click);
            imgAtualizar = NovaImagem();
            btnAtualizar = NovoBotao("Atualizar", imgAtualizar, btnAtualizar_Click);
            imgBaixar = NovaImagem();
            btnImportarNFe = NovoBotao("Importar NF-e", imgBaixar, btnImportarNFe_Click);
            // Nothing to import until a note is loaded: "D" until the load sets "A".
            imgOk = NovaImagem();
            imgOk.Tag = "D";
            btnOk = NovoBotao("Confirmar", imgOk, btnOk_Click);
            imgCancelar = NovaImagem();
            btnCancelar = NovoBotao("Cancelar", imgCancelar, btnCancelar_Click);
            // Both tooltip texts start empty. The tooltip on btnCancelar shows whatever is later
            // placed in them: a bold title over wrapped detail at most 250 wide.
            TipTilCancelar = new TextBlock { FontWeight = FontWeights.Bold };
            TipDetalheCalcelar = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 250 };
            StackPanel dicaCancelar = new StackPanel();
            dicaCancelar.Children.Add(TipTilCancelar);
            dicaCancelar.Children.Add(TipDetalheCalcelar);
            btnCancelar.ToolTip = dicaCancelar;
            // The WrapPanel is right-aligned, so the buttons hug the right edge in this order and
            // wrap to a new line when the window is too narrow.
            botoes.Children.Add(btnAjuda);
            botoes.Children.Add(btnConvUnid);
            botoes.Children.Add(btnUnidPadrao);
            botoes.Children.Add(btnFracEmb);
            botoes.Children.Add(btnAtualizar);
            botoes.Children.Add(btnImportarNFe);
            botoes.Children.Add(btnOk);
            botoes.Children.Add(btnCancelar);
            painel.Children.Add(botoes);

            // Títulos
            GridTitulos = new DataGrid { Height = 120, IsReadOnly = true, Margin = new Thickness(4) };
            GridTitulos.PreviewMouseWheel += GridTitulos_PreviewMouseWheel;
            // Only the listed columns appear, not one per property of the bound rows. Each Coluna
            // call passes a header and a field name, plus a pattern such as dd/MM/yyyy or N2 for
            // dates and amounts.
            GridTitulos.AutoGenerateColumns = false;
            GridTitulos.Columns.Add(Coluna("Parcela", "ndup"));
            GridTitulos.Columns.Add(Coluna("Vencimento", "dvenc", "dd/MM/yyyy"));
            GridTitulos.Columns.Add(Coluna("R$ Valor", "vdup", "N2"));
            GridTitulos.Columns.Add(Coluna("Método de Pagamento", "metodpag_nfe"));
            GridTitulos.Columns.Add(Coluna("Obs.", "obs"));
            // Docked at the bottom after the buttons, so this 120-high grid stacks directly above
            // them.
            DockPanel.SetDock(GridTitulos, Dock.Bottom);
            painel.Children.Add(GridTitulos);

            // Pendências
            GridPendencias = new Grid { Width = 300, Margin = new Thickness(4) };
            DockPanel.SetDock(GridPendencias, Dock.Right);
            gidList = new Grid();
            DockPanel listaPendencias = new DockPanel();
            StackPanel navegacao = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(navegacao, Dock.Top);
            btnUP = new Button { Content = "▲", Width = 28, Margin = new Thickness(2) };
            btnUP.Click += btnUP_Click;
            btnDown = new Button { Content = "▼", Width = 28, Margin = new Thickness(2) };
            btnDown.Click += btnDown_Click;
            navegacao.Children.Add(btnUP);
            navegacao.Children.Add(btnDown);
            listaPendencias.Children.Add(navegacao);
            // Each error row is drawn by the factory template. Double-clicking a row goes to
            // myErros_MouseDoubleClick.
            myErros = new ListView { ItemTemplate = NovoModeloErro() };
            myErros.MouseDoubleClick += myErros_MouseDoubleClick;
            listaPendencias.Children.Add(myErros);
            gidList.Children.Add(listaPendencias);
            GridPendencias.Children.Add(gidList);
            painel.Children.Add(GridPendencias);

            // Produtos
            DockPanel produtos = new DockPanel();
            // A 16x16 image docked above the product grid and pinned to the left. It has no source
            // until one is assigned.
            imgMmNumeros = NovaImagem();
            DockPanel.SetDock(imgMmNumeros, Dock.Top);
            imgMmNumeros.HorizontalAlignment = HorizontalAlignment.Left;
            produtos.Children.Add(imgMmNumeros);

            // The read-only product grid. It has handlers for row loading, wheel scrolling,
            // selection, left-click and context-menu opening.
            GridProduto = new DataGrid { IsReadOnly = true, Margin = new Thickness(4) };
            GridProduto.LoadingRow += GridProduto_LoadingRow;
            GridProduto.PreviewMouseWheel += GridProduto_PreviewMouseWheel;
            GridProduto.SelectionChanged += GridProduto_SelectionChanged;
            GridProduto.MouseLeftButtonUp += GridProduto_MouseLeftButtonUp;
            GridProduto.ContextMenuOpening += GridProduto_ContextMenuOpening;
            // Column 0 (the check mark) is never copied; column 1's image carries a Tag, so a
            // click on it links the supplier's code to one of ours. Each button column has its
            // value in the column before it, whose header mnCopiar reads.
            GridProduto.AutoGenerateColumns = false;
            // Column 0, the check-mark image, is made without Tag or hand cursor.
            GridProduto.Columns.Add(NovaColunaImagem("", "img_check", false));
            // With comTag true, this image gets num_item as its Tag and a hand cursor.
            GridProduto.Columns.Add(NovaColunaImagem("Vincular", "img_busca", true));
            GridProduto.Columns.Add(Coluna("Item", "num_item"));
            GridProduto.Columns.Add(Coluna("Cód. Fornecedor", "cProd"));
            GridProduto.Columns.Add(Coluna("Meu Código", "referencia"));
            GridProduto.Columns.Add(Coluna("Descrição", "xProd"));
            GridProduto.Columns.Add(Coluna("NCM", "nCM"));
            GridProduto.Columns.Add(Coluna("CFOP", "cFOP"));
            GridProduto.Columns.Add(Coluna("CFOP de Entrada", "cfop_entrada"));
            // A "..." button column, placed right after the cfop_entrada value it acts on. Every
            // row's button shares btnBuscaCFOP_Click.
            GridProduto.Columns.Add(NovaColunaBotao("CFOP", btnBuscaCFOP_Click));
            GridProduto.Columns.Add(Coluna("Cód. Barra", "cEAN"));
            GridProduto.Columns.Add(NovaColunaBotao("Cód. Barras", btnBuscaBarra_Click));
            GridProduto.Columns.Add(Coluna("Unid.", "uCom"));
            GridProduto.Columns.Add(Coluna("Qtd", "qCom"));
            GridProduto.Columns.Add(Coluna("R$ Valor Unit.", "vUnCom", "N2"));
            GridProduto.Columns.Add(Coluna("R$ Total", "vProd", "N2"));
            GridProduto.Columns.Add(Coluna("Unid. de Uso", "unid_uso"));
            GridProduto.Columns.Add(Coluna("Qtd. de Uso", "qtd_uso"));

            // Menu items kept in fields can be enabled, hidden or relabeled later. "Abrir cadastro
            // do produto" and "Novo produto" are created inline and cannot be reached after this.
            gridMenu = new ContextMenu();
            mnCopiar = NovoItem("Copiar", mnCopiar_Click);
            mnTrocaUnidade = NovoItem("Trocar unidade", mnTrocaUnidade_Click);
            mnTrocarCodigoForne = NovoItem("Trocar código do fornecedor", mnTrocarCodigoForne_Click);
            mnVincularMeuCodigo = NovoItem("Vincular ao meu código", mnVincularMeuCodigo_Click);
            mnVincCodBarra = NovoItem("Vincular código de barras", mnVincCodBarra_Click);
            mnVincCliente = NovoItem("Vincular cliente", mnVincCliente_Click);
            mnVincCFOP = NovoItem("Vincular CFOP", mnVincCFOP_Click);
            mn_cfopPadrao = NovoItem("CFOP padrão", cfopPadrao_Click);
            mnControlarEstoque = NovoItem("Controlar estoque", mnControlarEstoque_Click);
            mnFracionamento = NovoItem("Fracionamento", mnFracionamento_Click);
            gridMenu.Items.Add(mnCopiar);
            gridMenu.Items.Add(mnTrocaUnidade);
            gridMenu.Items.Add(mnTrocarCodigoForne);
            gridMenu.Items.Add(NovoItem("Abrir cadastro do produto", ABrirCadProduto_Click));
            gridMenu.Items.Add(NovoItem("Novo produto", NovoProduto_Click));
            gridMenu.Items.Add(mnVincularMeuCodigo);
            gridMenu.Items.Add(mnVincCodBarra);
            gridMenu.Items.Add(mnVincCliente);
            gridMenu.Items.Add(mnVincCFOP);
            gridMenu.Items.Add(mn_cfopPadrao);
            gridMenu.Items.Add(mnControlarEstoque);
            gridMenu.Items.Add(mnFracionamento);
            GridProduto.ContextMenu = gridMenu;
            produtos.Children.Add(GridProduto);

            // A private Grid stacks CarregaProgresBar over the product list in one cell. When
            // shown, this loading overlay covers only the products, unlike
            // CarregaProgresBarTodaTela.
            Grid areaProdutos = new Grid();
            areaProdutos.Children.Add(produtos);
            CarregaProgresBar = NovaCarga();
            areaProdutos.Children.Add(CarregaProgresBar);
            painel.Children.Add(areaProdutos);

            abaImpNFe.Content = painel;
            return abaImpNFe;
        }

        /// <summary>
        /// Builds the imported-notes tab. The tree is docked left at 220 wide and the notes grid is
        /// docked on top. GridProdutoNFe, added last, fills the rest, so a note's products appear
        /// below the note list.
        /// </summary>
        private TabItem MontarAbaImportadas()
        {
            TabItem aba = new TabItem { Header = "Notas importadas" };
            aba.MouseLeftButtonUp += TabItem_MouseLeftButtonUp;

            DockPanel painel = new DockPanel();

            tv = new TreeView { Width = 220, Margin = new Thickness(4) };
            tv.MouseDoubleClick += tv_MouseDoubleClick;
            tv.SelectedItemChanged += tv_SelectedItemChanged;
            tv.LostFocus += tv_LostFocus;
            tv.MouseUp += tv_MouseUp;
            DockPanel.SetDock(tv, Dock.Left);
            painel.Children.Add(tv);

            // A fixed 200-high list of imported notes, with a two-item context menu for saving the
            // XML and deleting.
            GridNotaFiscal = new DataGrid { Height = 200, IsReadOnly = true, Margin = new Thickness(4) };
            GridNotaFiscal.PreviewMouseWheel += GridNotaFiscal_PreviewMouseWheel;
            GridNotaFiscal.SelectionChanged += GridNotaFiscal_SelectionChanged;
            GridNotaFiscal.AutoGenerateColumns = false;
            GridNotaFiscal.Columns.Add(Coluna("Nº NF-e", "num_nfe"));
            GridNotaFiscal.Columns.Add(Coluna("Emissão", "data_emissao", "dd/MM/yyyy"));
            GridNotaFiscal.Columns.Add(Coluna("Fornecedor", "razaosocial"));
            GridNotaFiscal.Columns.Add(Coluna("CNPJ/CPF", "cnpj_cpf"));
            GridNotaFiscal.Columns.Add(Coluna("Cidade", "cidade"));
            GridNotaFiscal.Columns.Add(Coluna("UF", "uf"));
            GridNotaFiscal.Columns.Add(Coluna("R$ Total", "tot_vnf", "N2"));
            GridNotaFiscal.Columns.Add(Coluna("Chave de acesso", "chave"));
            gridNFeImp = new ContextMenu();
            mnImgSalvarXML = NovaImagem();
            mnSalvarXML = NovoItem("Salvar XML", mnSalvarXML_Click);
            // The icon image is kept as a field without a source, so a picture can be set on it
            // later.
            mnSalvarXML.Icon = mnImgSalvarXML;
            mnExcluir = NovoItem("Excluir", mnExcluir_Click);
            gridNFeImp.Items.Add(mnSalvarXML);
            gridNFeImp.Items.Add(mnExcluir);
            GridNotaFiscal.ContextMenu = gridNFeImp;
            // Docked after the tree, so it spans only the width to the right of the tree.
            DockPanel.SetDock(GridNotaFiscal, Dock.Top);
            painel.Children.Add(GridNotaFiscal);

            GridProdutoNFe = new DataGrid { IsReadOnly = true, Margin = new Thickness(4) };
            GridProdutoNFe.PreviewMouseWheel += GridProdutoNFe_PreviewMouseWheel;
            GridProdutoNFe.ContextMenuOpening += GridProdutoNFe_ContextMenuOpening;
            GridProdutoNFe.AutoGenerateColumns = false;
            GridProdutoNFe.Columns.Add(Coluna("Código", "codigo"));
            GridProdutoNFe.Columns.Add(Coluna("Cód. Fornecedor", "cProd"));
            GridProdutoNFe.Columns.Add(Coluna("Descrição", "xProd"));
            GridProdutoNFe.Columns.Add(Coluna("NCM", "nCM"));
            GridProdutoNFe.Columns.Add(Coluna("CFOP", "cFOP"));
            GridProdutoNFe.Columns.Add(Coluna("Unid.", "unid_uso"));
            GridProdutoNFe.Columns.Add(Coluna("Qtd", "qtd_uso"));
            GridProdutoNFe.Columns.Add(Coluna("R$ Valor Unit.", "val_unit", "N2"));
            GridProdutoNFe.Columns.Add(Coluna("R$ Total", "vProd", "N2"));
            // The product grid's menu. Its three items are fields so their state can be changed
            // when GridProdutoNFe_ContextMenuOpening runs.
            gridMenuNFe = new ContextMenu();
            mnCopiarNFePod = NovoItem("Copiar", mnCopiarNFePod_Click);
            mnAbrirCadProd = NovoItem("Abrir cadastro do produto", MnAbrirCadProd_Click);
            mnCorrigir = NovoItem("Corrigir entrada", mnCorrigir_Click);
            gridMenuNFe.Items.Add(mnCopiarNFePod);
            gridMenuNFe.Items.Add(mnAbrirCadProd);
            gridMenuNFe.Items.Add(mnCorrigir);
            GridProdutoNFe.ContextMenu = gridMenuNFe;
            painel.Children.Add(GridProdutoNFe);

            aba.Content = painel;
            return aba;
        }

        /// <summary>
        /// Builds the overlay for correcting an imported item's quantity and use unit. It returns a
        /// collapsed backdrop grid with the centered box inside. The caller adds it to raiz after
        /// principal, which puts it above the tabs.
        /// </summary>
        private Grid MontarCorrecaoEntrada()
        {
            gridCorrigeEntrada = NovoFundoModal();

            StackPanel caixa = new StackPanel { Margin = new Thickness(12) };
            edtDescProd = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
            caixa.Children.Add(edtDescProd);

            // The current values are read-only. Only the new quantity and the unit combo are meant
            // to be edited.
            edtQtdAtualEntrada = new TextBox { Width = 100, IsReadOnly = true };
            edtCalcNovaQtd = new Xceed.Wpf.Toolkit.CalculatorUpDown { Width = 120 };
            // An "=" button next to the calculator field, handled by btnCalcNovaQtd_Click.
            btnCalcNovaQtd = new Button { Content = "=", Width = 28, Margin = new Thickness(2, 0, 0, 0) };
            btnCalcNovaQtd.Click += btnCalcNovaQtd_Click;
            caixa.Children.Add(NovaLinha(
                NovoCampo("Quantidade atual", edtQtdAtualEntrada),
                NovoCampo("Nova quantidade", NovaLinha(edtCalcNovaQtd, btnCalcNovaQtd))));

            edtUndAtualEntrada = new TextBox { Width = 100, IsReadOnly = true };
            // Units appear by their sigla property. The list starts empty here.
            cbxUniUso = new ComboBox { Width = 150, DisplayMemberPath = "sigla" };
            caixa.Children.Add(NovaLinha(
                NovoCampo("Unidade atual", edtUndAtualEntrada),
                NovoCampo("Unidade de uso", cbxUniUso)));

            btnOKCorrigEntrada = new Button { Content = "OK", Width = 90, Margin = new Thickness(4) };
            btnOKCorrigEntrada.Click += btnOKCorrigEntrada_Click;
            btnCancelCorrigEntrada = new Button { Content = "Cancelar", Width = 90, Margin = new Thickness(4) };
            btnCancelCorrigEntrada.Click += btnCancelCorrigEntrada_Click;
            // OK and Cancel sit on one row, aligned to the right inside the box.
            StackPanel botoes = NovaLinha(btnOKCorrigEntrada, btnCancelCorrigEntrada);
            botoes.HorizontalAlignment = HorizontalAlignment.Right;
            caixa.Children.Add(botoes);

            gridCorrigeEntrada.Children.Add(NovaCaixaModal(caixa));
            return gridCorrigeEntrada;
        }

        /// <summary>
        /// Builds the unit-change overlay the same way as MontarCorrecaoEntrada. This one also
        /// reacts to the purchase-unit selection and has a wrapping text line, edtExemp, below the
        /// combos.
        /// </summary>
        private Grid MontarTrocaUnidade()
        {
            gridTrocaUnidade = NovoFundoModal();

            StackPanel caixa = new StackPanel { Margin = new Thickness(12) };

            edtQtdAtual = new TextBox { Width = 100, IsReadOnly = true };
            edtCalcConv = new Xceed.Wpf.Toolkit.CalculatorUpDown { Width = 120 };
            btnCalcConv = new Button { Content = "=", Width = 28, Margin = new Thickness(2, 0, 0, 0) };
            btnCalcConv.Click += BtnCalcConv_Click;
            caixa.Children.Add(NovaLinha(
                NovoCampo("Quantidade atual", edtQtdAtual),
                NovoCampo("Conversão", NovaLinha(edtCalcConv, btnCalcConv))));

            edtUnidadeAtual = new TextBox { Width = 100, IsReadOnly = true };
            cbxUniCompra = new ComboBox { Width = 150, DisplayMemberPath = "sigla" };
            // Selection changes in the purchase-unit combo go to cbxUniCompra_SelectionChanged.
            // The correction overlay's combo has no such handler.
            cbxUniCompra.SelectionChanged += cbxUniCompra_SelectionChanged;
            caixa.Children.Add(NovaLinha(
                NovoCampo("Unidade atual", edtUnidadeAtual),
                NovoCampo("Unidade de compra", cbxUniCompra)));

            // A TextBlock despite its prefix. It wraps, so a long text grows the box downward
            // instead of widening it.
            edtExemp = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
            caixa.Children.Add(edtExemp);

            btnOK_Unid = new Button { Content = "OK", Width = 90, Margin = new Thickness(4) };
            btnOK_Unid.Click += btnOK_Unid_Click;
            btnCancelarUN = new Button { Content = "Cancelar", Width = 90, Margin = new Thickness(4) };
            btnCancelarUN.Click += btnCancelarUN_Click;
            StackPanel botoes = NovaLinha(btnOK_Unid, btnCancelarUN);
            botoes.HorizontalAlignment = HorizontalAlignment.Right;
            caixa.Children.Add(botoes);

            gridTrocaUnidade.Children.Add(NovaCaixaModal(caixa));
            return gridTrocaUnidade;
        }

        /// <summary>
        /// Builds the list-item template with FrameworkElementFactory. Each row is a horizontal
        /// line: a 16x16 icon, the supplier reference, the short description with the full one as
        /// tooltip, and an "X" button. Every X button shares ExcluirErro_Click, and its Tag, bound
        /// to tag, is the only value there that tells the rows apart.
        /// </summary>
        private DataTemplate NovoModeloErro()
        {
            FrameworkElementFactory linha = new FrameworkElementFactory(typeof(StackPanel));
            linha.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            FrameworkElementFactory icone = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            icone.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding("img_erro"));
            // The value must be a double: the factory checks the type against the Width property,
            // and an int 16 would throw when SetValue is called.
            icone.SetValue(WidthProperty, 16.0);
            icone.SetValue(HeightProperty, 16.0);
            linha.AppendChild(icone);

            FrameworkElementFactory referencia = new FrameworkElementFactory(typeof(TextBlock));
            referencia.SetBinding(TextBlock.TextProperty, new Binding("ref_fornec"));
            referencia.SetValue(MarginProperty, new Thickness(4, 0, 4, 0));
            linha.AppendChild(referencia);

            FrameworkElementFactory descricao = new FrameworkElementFactory(typeof(TextBlock));
            descricao.SetBinding(TextBlock.TextProperty, new Binding("desc_redu_erro"));
            descricao.SetBinding(ToolTipProperty, new Binding("desc_erro"));
            linha.AppendChild(descricao);

            FrameworkElementFactory excluir = new FrameworkElementFactory(typeof(Button));
            excluir.SetValue(ContentControl.ContentProperty, "X");
            excluir.SetValue(MarginProperty, new Thickness(4, 0, 0, 0));
            excluir.SetBinding(TagProperty, new Binding("tag"));
            // AddHandler is used because a factory has no Click event to subscribe to. Each
            // generated button gets the same handler.
            excluir.AddHandler(Button.ClickEvent, new RoutedEventHandler(ExcluirErro_Click));
            linha.AppendChild(excluir);

            return new DataTemplate { VisualTree = linha };
        }

        /// <summary>
        /// Every row gets a "..." button with the same click handler. No Tag or binding is set, so
        /// the only link to the row is the button's inherited DataContext, which is the row's item.
        /// </summary>
        private static DataGridTemplateColumn NovaColunaBotao(string cabecalho, RoutedEventHandler clique)
        {
            FrameworkElementFactory botao = new FrameworkElementFactory(typeof(Button));
            botao.SetValue(ContentControl.ContentProperty, "...");
            botao.AddHandler(Button.ClickEvent, clique);
            return new DataGridTemplateColumn { Header = cabecalho, CellTemplate = new DataTemplate { VisualTree = botao } };
        }

        /// <summary>
        /// A column whose cell is the image at the row's path; with comTag the image carries the
        /// item number as Tag, which is what GridProduto_MouseLeftButtonUp looks for.
        /// </summary>
        private static DataGridTemplateColumn NovaColunaImagem(string cabecalho, string propriedade, bool comTag)
        {
            FrameworkElementFactory imagem = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            imagem.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding(propriedade));
            imagem.SetValue(WidthProperty, 16.0);
            imagem.SetValue(HeightProperty, 16.0);
            if (comTag)
            {
                imagem.SetBinding(TagProperty, new Binding("num_item"));
                imagem.SetValue(CursorProperty, Cursors.Hand);
            }
            return new DataGridTemplateColumn { Header = cabecalho, CellTemplate = new DataTemplate { VisualTree = imagem } };
        }

        /// <summary>
        /// Creates a menu item with the given header and attaches the click handler. Used for every
        /// context-menu entry in this window.
        /// </summary>
        private static MenuItem NovoItem(string texto, RoutedEventHandler clique)
        {
            MenuItem item = new MenuItem { Header = texto };
            item.Click += clique;
            return item;
        }

        /// <summary>
        /// Lays out the given image and the caption side by side as the button content. The image
        /// comes from the caller, so a field still refers to it and its picture can be swapped
        /// after the button exists.
        /// </summary>
        private static Button NovoBotao(string texto, System.Windows.Controls.Image imagem, RoutedEventHandler clique)
        {
            StackPanel conteudo = new StackPanel { Orientation = Orientation.Horizontal };
            conteudo.Children.Add(imagem);
            conteudo.Children.Add(new TextBlock { Text = texto, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
            Button botao = new Button { Content = conteudo, Margin = new Thickness(4), Padding = new Thickness(6, 2, 6, 2) };
            botao.Click += clique;
            return botao;
        }

        /// <summary>
        /// Only the size is set, so the image is invisible until a Source is given.
        /// </summary>
        private static System.Windows.Controls.Image NovaImagem()
        {
            return new System.Windows.Controls.Image { Width = 16, Height = 16 };
        }

        /// <summary>
        /// Wraps the caption string in a new TextBlock that nothing else refers to.
        /// </summary>
        private static StackPanel NovoCampo(string rotulo, UIElement controle)
        {
            return NovoCampo(new TextBlock { Text = rotulo }, controle);
        }

        /// <summary>
        /// Stacks the caption above the control with a margin of 4. Each element can have only one
        /// parent, so passing a control that is already in the tree throws.
        /// </summary>
        private static StackPanel NovoCampo(TextBlock rotulo, UIElement controle)
        {
            StackPanel painel = new StackPanel { Margin = new Thickness(4) };
            painel.Children.Add(rotulo);
            painel.Children.Add(controle);
            return painel;
        }

        /// <summary>
        /// Lays the items out left to right in the order given. With no arguments it returns an
        /// empty panel. It has the same single-parent rule as NovoCampo.
        /// </summary>
        private static StackPanel NovaLinha(params UIElement[] itens)
        {
            StackPanel painel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (UIElement item in itens)
                painel.Children.Add(item);
            return painel;
        }

        /// <summary>
        /// RadiusX and RadiusY of 10 are half the 20-pixel toggle height, which turns the rectangle
        /// into a pill-shaped track. It starts in the "Sim" green the handlers give it.
        /// </summary>
        private static System.Windows.Shapes.Rectangle NovoFundo()
        {
            // Each call creates a new brush, so recoloring one switch's track does not change the
            // other two.
            return new System.Windows.Shapes.Rectangle { RadiusX = 10, RadiusY = 10, Fill = new SolidColorBrush(Color.FromArgb(255, 0, 137, 6)) };
        }

        /// <summary>
        /// CornerRadius 9 is half of 18, so the knob is a circle. 18 plus 1 + 1 of margin fills the
        /// 20-pixel height of the toggle grid. The knob starts at the right ("Sim").
        /// </summary>
        private static Border NovoToggle()
        {
            return new Border
            {
                Width = 18,
                Height = 18,
                CornerRadius = new CornerRadius(9),
                Background = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(1)
            };
        }

        /// <summary>
        /// A 40x20 grid is not involved here: this is a translucent black backdrop with alpha 96 of
        /// 255, about 38%, that starts collapsed. The indeterminate bar has a fixed size inside a
        /// stretching cell, so it sits centered over whatever the grid covers.
        /// </summary>
        private static Grid NovaCarga()
        {
            Grid carga = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(96, 0, 0, 0)),
                Visibility = Visibility.Collapsed
            };
            carga.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 200, Height = 16 });
            return carga;
        }

        /// <summary>
        /// The same translucent backdrop without a progress bar. Because it has a background it
        /// takes hit tests, so while visible, clicks never reach the controls beneath it.
        /// </summary>
        private static Grid NovoFundoModal()
        {
            return new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(96, 0, 0, 0)),
                Visibility = Visibility.Collapsed
            };
        }

        /// <summary>
        /// A white, gray-bordered box with rounded corners, centered over the backdrop. It sizes
        /// itself to its content.
        /// </summary>
        private static Border NovaCaixaModal(UIElement conteudo)
        {
            return new Border
            {
                Background = Brushes.White,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = conteudo
            };
        }
    }

    /// <summary>
    /// A plain four-property holder with a constructor. Nothing in this window binds or creates it.
    /// </summary>
    public class ProdutoBarra
    {
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public bool escolhido { get; set; }

        /// <summary>
        /// Stores the four arguments as given, with no checks.
        /// </summary>
        public ProdutoBarra(int id_prod, string codigo, string descricao, bool escolhido)
        {
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.escolhido = escolhido;
        }
    }
}
