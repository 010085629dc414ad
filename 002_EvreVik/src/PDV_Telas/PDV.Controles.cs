/*
 * Builds the code side of the point-of-sale window. The fields create every control of the screen
 * along with the window, and MontaLayout then attaches their event handlers, fills their context
 * menus, sets row and item templates, and adds a few locally built elements (input and item grids,
 * shortcut boxes, the status image) to the panels held in fields. Atalho styles a Border as a
 * captioned shortcut box and is used by both shortcut sets, the row on TelaInicial and the longer
 * list in Atalhos. MontaLayout must run exactly once and before the window loads. Otherwise Loaded
 * is missed, or each handler is attached twice.
 */
using Newtonsoft.Json;
using Npgsql;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Style = System.Windows.Style;
using FontFamily = System.Windows.Media.FontFamily;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Lógica interna para PDV.xaml
    /// </summary>
    public partial class PDV : System.Windows.Window
    {
        #region /// VARIAVEIS DO ITENS ///
  
        /// <summary>
        /// These five styles start as null. Assigning a null Style to an element drops it back to
        /// its default look, so any code that applies them needs them set first.
        /// </summary>
        Style leftStyle = null;
        Style RightStyle = null;
        Style CenterStyle = null;
        Style StyleRedCenter = null;
        Style StyleGreenCenter = null;

        #endregion

        #region /// CONTROLES DA TELA ///

        /// <summary>
        /// Field initializers run when the window instance is constructed, so every control below
        /// exists before MontaLayout wires it. Being internal, they can be reached from any class
        /// in the assembly.
        /// </summary>
        internal Grid TelaInicial = new Grid();
        internal Button ButtonOpenMenu = new Button();
        internal Grid gridMenu = new Grid();
        internal MenuItem nmConfigImpre = new MenuItem();
        internal MenuItem nmConfigMetodo = new MenuItem();
        internal MenuItem nmConfigModTrab = new MenuItem();
        internal MenuItem nmMin = new MenuItem();
        internal MenuItem nmMax = new MenuItem();
        internal MenuItem nmSair = new MenuItem();
        internal TextBlock NomeFantasia = new TextBlock();
        internal TextBox edtBarra = new TextBox();
        internal Button btnAddProduto = new Button();
        internal TextBox edtQtd = new TextBox();
        internal TextBox edtValor = new TextBox();
        internal TextBox edtDescProd = new TextBox();
        internal DataGrid GridProduto = new DataGrid();
        internal ContextMenu MenuProduto = new ContextMenu();
        internal MenuItem DetalheProduto = new MenuItem();
        internal MenuItem mnExcluir = new MenuItem();
        internal MenuItem mnComplemento = new MenuItem();
        internal MenuItem mnImpPedCz = new MenuItem();
        internal TextBox edtValUnit = new TextBox();
        internal TextBlock txtQtd = new TextBlock();
        internal TextBox edtQuantidade = new TextBox();
        internal StackPanel GridTotalSemDesc = new StackPanel();
        internal TextBox edtTotalSemDesc = new TextBox();
        internal TextBox edtDeconto = new TextBox();
        internal TextBox edtSubTotal = new TextBox();
        internal Border bordaImage = new Border();
        internal System.Windows.Shapes.Rectangle myImgProduto = new System.Windows.Shapes.Rectangle();
        internal TextBlock txtPromocao = new TextBlock();
        internal TextBlock txtNomeProd = new TextBlock();
        internal TextBox edtValTotNota = new TextBox();
        internal Grid TelaCobanca = new Grid();
        internal TextBox edtTotalFinal = new TextBox();
        internal TextBox edtAcrecimo = new TextBox();
        internal TextBox edtDescTotal = new TextBox();
        internal TextBox edtTotPagar = new TextBox();
        internal DataGrid GridPagamentos = new DataGrid();
        internal ContextMenu MenuPagamentos = new ContextMenu();
        internal MenuItem mnExcluirPagamento = new MenuItem();
        internal MenuItem mnMostrarQrcode = new MenuItem();
        internal TextBox edtCpf = new TextBox();
        internal TextBox edtEmail = new TextBox();
        internal TextBox edtValPago = new TextBox();
        internal TextBox edtFaltante = new TextBox();
        internal TextBox edtTroco = new TextBox();
        internal System.Windows.Shapes.Rectangle myImgLogo = new System.Windows.Shapes.Rectangle();
        internal ListView ListOpcaoPag = new ListView();
        internal Grid gridStatusCaixa = new Grid();
        internal TextBlock txtAberturaCaixa = new TextBlock();
        internal Grid gdBarraStatus = new Grid();
        internal TextBlock txtAmb = new TextBlock();
        internal TextBlock txtAtalhos = new TextBlock();
        internal TextBlock txtNomeOperador = new TextBlock();
        internal TextBlock txtNomeCaixa = new TextBlock();
        internal TextBlock txtRelogio = new TextBlock();
        internal Grid GridMenuLateral = new Grid();
        internal ListView ListViewMenu = new ListView();
        internal ListViewItem ItemHome = new ListViewItem();
        internal TextBlock txtPendencia = new TextBlock();
        internal ListViewItem ItemOrcamento = new ListViewItem();
        internal System.Windows.Controls.Image imgOrcamento = new System.Windows.Controls.Image();
        internal ListViewItem ItemMostrXML = new ListViewItem();
        internal System.Windows.Controls.Image imgMostXML = new System.Windows.Controls.Image();
        internal ListViewItem ItemSangria = new ListViewItem();
        internal System.Windows.Controls.Image imgSangria = new System.Windows.Controls.Image();
        internal ListViewItem ItemAporte = new ListViewItem();
        internal System.Windows.Controls.Image imgAporte = new System.Windows.Controls.Image();
        internal ListViewItem ItemArtFecha = new ListViewItem();
        internal System.Windows.Controls.Image imgArtFecha = new System.Windows.Controls.Image();
        internal TextBlock txtMnAberCaixa = new TextBlock();
        internal ListViewItem ItemNovoCliente = new ListViewItem();
        internal System.Windows.Controls.Image imgNovoCliente = new System.Windows.Controls.Image();
        internal ListViewItem ItemNotasEmitidas = new ListViewItem();
        internal ListViewItem ItemPesquisaPreco = new ListViewItem();
        internal ListViewItem ItemTEF = new ListViewItem();
        internal ListViewItem ItemAjuda = new ListViewItem();
        internal ListView myErros = new ListView();
        internal Grid Atalhos = new Grid();
        internal Grid CarregaProgresBar = new Grid();
        internal Grid gridDefNomeCaixa = new Grid();
        internal TextBlock txtInfoNumeTerm = new TextBlock();
        internal TextBlock txtNumterminal = new TextBlock();
        internal TextBox edtNumCaixa = new TextBox();
        internal TextBox edtDescCaixa = new TextBox();
        internal Button btnOK_NomeCaixa = new Button();
        internal Button btnCancelarNomeCaixa = new Button();
        internal Grid GridAberturaCaixa = new Grid();
        internal TextBlock txtAberFecha = new TextBlock();
        internal TextBox edtVlrCaixa = new TextBox();
        internal GroupBox grpEspecie = new GroupBox();
        internal RadioButton rdCheque = new RadioButton();
        internal RadioButton rdDinheiro = new RadioButton();
        internal StackPanel gridObsCaixa = new StackPanel();
        internal TextBox edtObsCaixa = new TextBox();
        internal StackPanel gridResumo = new StackPanel();
        internal ListView myListFechamento = new ListView();
        internal TextBlock txtTotalEntradas = new TextBlock();
        internal TextBlock txtTotalEmVendas = new TextBlock();
        internal Button btnOKAbre = new Button();
        internal Button btnCancelAbre = new Button();
        internal Grid GridLogin = new Grid();
        internal TextBox edtUser = new TextBox();
        internal StackPanel GridConfSenha = new StackPanel();
        internal PasswordBox edSenhaAtual = new PasswordBox();
        internal Button btnOKSenha = new Button();
        internal Button btnCancelSenha = new Button();
        internal Grid GridAutoPermi = new Grid();
        internal TextBox edtUserAutorizacao = new TextBox();
        internal PasswordBox edSenhaAutorizacao = new PasswordBox();
        internal Button btnOKSAutorizacao = new Button();
        internal Button btnCancelAutorizacao = new Button();
        internal Grid GridPix = new Grid();
        internal System.Windows.Controls.Image imgPIX = new System.Windows.Controls.Image();
        internal Button btnImpPix = new Button();
        internal Button btnFecharPix = new Button();
        internal TextBlock txtPixValor = new TextBlock();
        internal TextBlock txtChavePix = new TextBlock();
        internal Grid gridProdPref = new Grid();
        internal ListView myListaGrupos = new ListView();
        internal ListBox myListaPreferencial = new ListBox();

        #endregion

        /// <summary>
        /// Only wires and fills; it sets no sizes or grid positions. Each "+=" adds one more
        /// subscription, so calling this a second time would make every event below run its handler
        /// twice.
        /// </summary>
        private void MontaLayout()
        {
            // Window-level events are attached first. Loaded fires only once per showing, so it
            // has to be subscribed before the window is displayed.
            Loaded += Window_Loaded;
            StateChanged += Window_StateChanged;
            PreviewKeyDown += Window_PreviewKeyDown;
            Closing += Window_Closing;

            // Menu superior
            ButtonOpenMenu.Click += ButtonOpenMenu_Click;
            // Right-clicking gridMenu opens its ContextMenu directly. Left clicks reach
            // Grid_MouseUp instead.
            gridMenu.MouseUp += Grid_MouseUp;
            nmConfigImpre.Click += nmConfigImpre_Click;
            nmConfigMetodo.Click += nmConfigMetodo_Click;
            nmConfigModTrab.Click += nmConfigModTrab_Click;
            nmMin.Click += nmMin_Click;
            nmMax.Click += nmMax_Click;
            nmSair.Click += nmSair_Click;
            // Grid_MouseUp opens the grid's own context menu, so the items go there.
            nmConfigImpre.Header = "Configurar Impressora";
            nmConfigMetodo.Header = "Métodos de Pagamento";
            nmConfigModTrab.Header = "Modo de Trabalho";
            nmMin.Header = "Minimizar";
            nmMax.Header = "Maximizar";
            nmSair.Header = "Sair";
            // The order of the Add calls below is the order the entries appear in the menu, from
            // top to bottom.
            ContextMenu menuConfig = new ContextMenu();
            menuConfig.Items.Add(nmConfigImpre);
            menuConfig.Items.Add(nmConfigMetodo);
            menuConfig.Items.Add(nmConfigModTrab);
            menuConfig.Items.Add(nmMin);
            menuConfig.Items.Add(nmMax);
            menuConfig.Items.Add(nmSair);
            gridMenu.ContextMenu = menuConfig;
            // The label gets the same handler as its parent grid. MouseUp bubbles, so a click on
            // the label raises Grid_MouseUp for txtMenu and then again for gridMenu, unless the
            // first call marks the event handled.
            TextBlock txtMenu = new TextBlock { Text = "Configurações", Margin = new Thickness(8, 4, 8, 4), Cursor = Cursors.Hand };
            txtMenu.MouseUp += Grid_MouseUp;
            gridMenu.Children.Add(txtMenu);

            // Entrada de produtos
            Grid gridEntrada = new Grid();
            gridEntrada.PreviewMouseLeftButtonUp += Grid_PreviewMouseLeftButtonUp;
            TelaInicial.Children.Add(gridEntrada);

            // edtBarra gets both PreviewKeyDown and TextChanged. The key handler runs before the
            // TextBox inserts the character, and TextChanged runs after the text has changed,
            // including when code sets Text.
            edtBarra.PreviewKeyDown += edtBarra_PreviewKeyDown;
            edtBarra.TextChanged += edtBarra_TextChanged;
            edtBarra.PreviewMouseLeftButtonUp += edtBarra_PreviewMouseLeftButtonUp;
            edtBarra.GotFocus += edtBarra_GotFocus;
            btnAddProduto.PreviewMouseLeftButtonUp += btnAddProduto_PreviewMouseLeftButtonUp;

            // PreviewKeyDown runs before the TextBox processes the key. KeyDown comes after, and
            // only if the key was not marked handled along the way, so a key consumed in the
            // Preview handler never reaches edtQtd_KeyDown.
            edtQtd.KeyDown += edtQtd_KeyDown;
            edtQtd.LostFocus += edtQtd_LostFocus;
            edtQtd.PreviewMouseUp += edtQtd_PreviewMouseUp;
            edtQtd.GotFocus += edtQtd_GotFocus;
            edtQtd.PreviewKeyDown += edtQtd_PreviewKeyDown;

            // edtValor has no GotFocus handler. Unlike edtQtd and edtDescProd, it reacts only to
            // leaving focus, keys and mouse release.
            edtValor.LostFocus += edtValor_LostFocus;
            edtValor.PreviewKeyDown += edtValor_PreviewKeyDown;
            edtValor.PreviewMouseUp += edtValor_PreviewMouseUp;
            edtValor.KeyDown += edtValor_KeyDown;

            edtDescProd.KeyDown += edtDescProd_KeyDown;
            edtDescProd.PreviewKeyDown += edtDescProd_PreviewKeyDown;
            edtDescProd.PreviewMouseUp += edtDescProd_PreviewMouseUp;
            edtDescProd.GotFocus += edtDescProd_GotFocus;
            edtDescProd.LostFocus += edtDescProd_LostFocus;

            // Like gridEntrada, gridItens is only reachable through TelaInicial.Children once this
            // method ends.
            Grid gridItens = new Grid();
            gridItens.MouseUp += Grid_MouseUp_2;
            TelaInicial.Children.Add(gridItens);

            // Grade de produtos
            GridProduto.PreviewMouseWheel += GridProduto_PreviewMouseWheel;
            GridProduto.SelectionChanged += GridProduto_SelectionChanged;
            GridProduto.ContextMenuOpening += GridProduto_ContextMenuOpening;

            // DataGridRow objects are generated and recycled by the grid, so a handler can't be
            // attached to them one by one. The EventSetter in RowStyle attaches RowDoubleClick to
            // every generated row. Assigning RowStyle here replaces any row style set before this
            // point.
            Style estiloLinha = new Style(typeof(DataGridRow));
            estiloLinha.Setters.Add(new EventSetter(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(RowDoubleClick)));
            GridProduto.RowStyle = estiloLinha;

            MenuItem mnCopiarProd = new MenuItem { Header = "Copiar..." };
            mnCopiarProd.Click += MnCopiarProd_Click;
            MenuItem mnDetalheAbreProd = new MenuItem { Header = "Detalhe do Produto" };
            mnDetalheAbreProd.Click += mnDetalheAbreProd_Click;
            MenuItem mnExcluirProdExtra = new MenuItem { Header = "Excluir Complemento" };
            mnExcluirProdExtra.Click += mnExcluirProdExtra_Click;
            // A single ContextMenu instance is created here, and every details grid built from the
            // template below points at it.
            ContextMenu menuProdExtra = new ContextMenu();
            menuProdExtra.Items.Add(mnCopiarProd);
            menuProdExtra.Items.Add(mnDetalheAbreProd);
            menuProdExtra.Items.Add(mnExcluirProdExtra);

            // The factory describes one DataGrid per row's details area. Each instance made from
            // it gets its own wheel and context-menu-opening handlers, while all of them share
            // menuProdExtra.
            FrameworkElementFactory gridProdutoExtra = new FrameworkElementFactory(typeof(DataGrid));
            gridProdutoExtra.AddHandler(UIElement.PreviewMouseWheelEvent, new MouseWheelEventHandler(GridProdutoExtra_PreviewMouseWheel));
            gridProdutoExtra.AddHandler(FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(GridProdutoExtra_ContextMenuOpening));
            gridProdutoExtra.SetValue(FrameworkElement.ContextMenuProperty, menuProdExtra);
            GridProduto.RowDetailsTemplate = new DataTemplate { VisualTree = gridProdutoExtra };

            // mnCadProduto is local, while the other four items are fields. Only the field items
            // can be reached directly once setup is done; mnCadProduto can be found only through
            // MenuProduto.Items.
            MenuItem mnCadProduto = new MenuItem { Header = "Cadastro do Produto" };
            mnCadProduto.Click += CadProduto_Click;
            DetalheProduto.Header = "Detalhe do Produto";
            mnExcluir.Header = "Excluir Produto";
            mnComplemento.Header = "Adicionar Complemento";
            mnImpPedCz.Header = "Imprimir Pedido na Cozinha";
            DetalheProduto.Click += DetalheProduto_Click;
            mnExcluir.Click += mnExcluir_Click;
            mnComplemento.Click += mnComplemento_Click;
            mnImpPedCz.Click += mnImpPedCz_Click;
            // These five items make up the product grid's context menu, top to bottom.
            // GridProduto_ContextMenuOpening runs before it appears.
            MenuProduto.Items.Add(mnCadProduto);
            MenuProduto.Items.Add(DetalheProduto);
            MenuProduto.Items.Add(mnExcluir);
            MenuProduto.Items.Add(mnComplemento);
            MenuProduto.Items.Add(mnImpPedCz);
            GridProduto.ContextMenu = MenuProduto;

            // Botoes da tela inicial
            Border btnAdicionar = new Border();
            btnAdicionar.PreviewMouseLeftButtonUp += btnAddProduto_PreviewMouseLeftButtonUp;
            Border btnQuantidade = new Border();
            // The "C – Cliente / CPF" box calls Border_MouseLeftButtonUp. The same handler is used
            // for atalhoQuantidade in the Atalhos list.
            btnQuantidade.MouseLeftButtonUp += Border_MouseLeftButtonUp;
            Border btnEsc = new Border();
            btnEsc.MouseLeftButtonUp += Border_ESC_MouseLeftButtonUp;
            Border btnFinalizar = new Border();
            btnFinalizar.MouseLeftButtonUp += Border_Finalizar_MouseLeftButtonUp;
            Border btnLogin = new Border();
            btnLogin.MouseLeftButtonUp += BorderLogin_MouseLeftButtonUp;
            Border btnMenu = new Border();
            btnMenu.MouseLeftButtonUp += Border_Menu_MouseLeftButtonUp;
            Border btnRecibo = new Border();
            btnRecibo.MouseLeftButtonUp += Border_Recibo_MouseLeftButtonUp;
            Border btnNovaNFCe = new Border();
            btnNovaNFCe.MouseLeftButtonUp += Border_NovaNFCe_MouseLeftButtonUp;
            // Each shortcut shows its action and key (Window_PreviewKeyDown); PDV.Montagem places them
            // in a row under the items.
            Atalho(btnAdicionar, "Enter\nAdicionar");
            Atalho(btnQuantidade, "C\nCliente / CPF");
            Atalho(btnEsc, "Esc\nCancelar");
            Atalho(btnFinalizar, "F\nFinalizar");
            Atalho(btnLogin, "Ctrl+L\nOperador");
            Atalho(btnMenu, "Ctrl+M\nMenu");
            Atalho(btnRecibo, "R\nRecibo");
            Atalho(btnNovaNFCe, "Ctrl+N\nNova Venda");
            // In a Grid, children added later are drawn above earlier ones wherever they overlap,
            // so this Add order sets their stacking.
            TelaInicial.Children.Add(btnAdicionar);
            TelaInicial.Children.Add(btnQuantidade);
            TelaInicial.Children.Add(btnEsc);
            TelaInicial.Children.Add(btnFinalizar);
            TelaInicial.Children.Add(btnLogin);
            TelaInicial.Children.Add(btnMenu);
            TelaInicial.Children.Add(btnRecibo);
            TelaInicial.Children.Add(btnNovaNFCe);

            // Cobranca
            edtAcrecimo.PreviewMouseLeftButtonUp += edtAcrecimo_PreviewMouseLeftButtonUp;
            edtDescTotal.PreviewMouseLeftButtonUp += edtDescTotal_PreviewMouseLeftButtonUp;

            // The payments grid follows the same pattern as GridProduto: a wheel handler, a
            // handler run before its context menu opens, and a menu built from field items.
            GridPagamentos.PreviewMouseWheel += GridPagamentos_PreviewMouseWheel;
            GridPagamentos.ContextMenuOpening += GridPagamentos_ContextMenuOpening;
            mnExcluirPagamento.Click += mnExcluirPagamento_Click;
            mnMostrarQrcode.Click += mnMostrarQrcode_Click;
            mnExcluirPagamento.Header = "Excluir Pagamento";
            mnMostrarQrcode.Header = "Mostrar QR Code do Pix";
            MenuPagamentos.Items.Add(mnExcluirPagamento);
            MenuPagamentos.Items.Add(mnMostrarQrcode);
            GridPagamentos.ContextMenu = MenuPagamentos;

            // edtCpf listens to KeyDown and KeyUp separately. KeyUp comes after the key's
            // character is in the text, and KeyDown before it.
            edtCpf.LostFocus += edtCpf_LostFocus;
            edtCpf.KeyUp += edtCpf_KeyUp;
            edtCpf.KeyDown += edtCpf_KeyDown;
            edtCpf.PreviewMouseLeftButtonUp += edtCpf_PreviewMouseLeftButtonUp;
            edtEmail.LostFocus += EdtEmail_LostFocus;

            // Every generated item in ListOpcaoPag, whatever payment option it holds, sends
            // MouseUp to ItemDinheiro_MouseUp. The handler gets the clicked ListViewItem as sender
            // and has to tell the options apart itself.
            Style estiloOpcaoPag = new Style(typeof(ListViewItem));
            estiloOpcaoPag.Setters.Add(new EventSetter(UIElement.MouseUpEvent, new MouseButtonEventHandler(ItemDinheiro_MouseUp)));
            ListOpcaoPag.ItemContainerStyle = estiloOpcaoPag;

            // Barra de status
            txtAberturaCaixa.MouseLeftButtonUp += txtAberturaCaixa_MouseLeftButtonUp;
            // The status image is created here and added to gridStatusCaixa. It is held in no
            // field, so only its MouseUp handler and the grid's Children list reach it.
            System.Windows.Controls.Image imgStatusCaixa = new System.Windows.Controls.Image();
            imgStatusCaixa.MouseUp += Image_MouseUp;
            gridStatusCaixa.Children.Add(imgStatusCaixa);
            txtAmb.MouseUp += txtAmb_MouseUp;
            txtAtalhos.PreviewMouseLeftButtonUp += txtAtalhos_PreviewMouseLeftButtonUp;
            txtNomeOperador.MouseUp += TxtNomeOperador_MouseUp;

            // Menu lateral
            ItemHome.MouseUp += ItemHome_MouseUp;
            ItemOrcamento.MouseUp += ItemOrcamento_MouseUp;
            ItemMostrXML.MouseUp += ItemMostrXML_MouseUp;
            ItemSangria.MouseUp += ItemSangria_MouseUp;
            ItemAporte.MouseUp += ItemAporte_MouseUp;
            ItemArtFecha.MouseUp += ItemArtFecha_MouseUp;
            ItemNovoCliente.MouseUp += ItemNovoCliente_MouseUp;
            ItemNotasEmitidas.MouseUp += ItemNotasEmitidas_MouseUp;
            ItemPesquisaPreco.MouseUp += ItemPesquisaPreco_MouseUp;
            ItemTEF.MouseUp += ItemTEF_MouseUp;
            ItemAjuda.MouseUp += ItemAjuda_MouseUp;
            ListViewMenu.Items.Add(ItemHome);
            ListViewMenu.Items.Add(ItemOrcamento);
            ListViewMenu.Items.Add(ItemMostrXML);
            ListViewMenu.Items.Add(ItemSangria);
            ListViewMenu.Items.Add(ItemAporte);
            ListViewMenu.Items.Add(ItemArtFecha);
            ListViewMenu.Items.Add(ItemNovoCliente);
            ListViewMenu.Items.Add(ItemNotasEmitidas);
            ListViewMenu.Items.Add(ItemPesquisaPreco);
            ListViewMenu.Items.Add(ItemTEF);
            ListViewMenu.Items.Add(ItemAjuda);
            GridMenuLateral.Children.Add(ListViewMenu);

            // Lista de erros
            myErros.MouseDoubleClick += myErros_MouseDoubleClick;
            // Each error entry is shown as a Button. Its caption is bound to desc_redu_erro and
            // its tooltip to desc_erro of the item it displays. A missing property leaves that
            // binding empty rather than throwing.
            FrameworkElementFactory botaoErro = new FrameworkElementFactory(typeof(Button));
            botaoErro.AddHandler(Button.ClickEvent, new RoutedEventHandler(Button_Click));
            botaoErro.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding("desc_redu_erro"));
            // ToolTipProperty resolves through the window's base classes to
            // FrameworkElement.ToolTipProperty, which is the same property the Button has.
            botaoErro.SetBinding(ToolTipProperty, new System.Windows.Data.Binding("desc_erro"));
            myErros.ItemTemplate = new DataTemplate { VisualTree = botaoErro };

            // Atalhos
            Border atalhoAdicionar = new Border();
            atalhoAdicionar.PreviewMouseLeftButtonUp += btnAddProduto_PreviewMouseLeftButtonUp;
            Border atalhoBusca = new Border();
            atalhoBusca.MouseLeftButtonUp += Border_Busca_MouseLeftButtonUp;
            Border atalhoQuantidade = new Border();
            atalhoQuantidade.MouseLeftButtonUp += Border_MouseLeftButtonUp;
            Border atalhoEsc = new Border();
            atalhoEsc.MouseLeftButtonUp += Border_ESC_MouseLeftButtonUp;
            Border atalhoFinalizar = new Border();
            atalhoFinalizar.MouseLeftButtonUp += Border_Finalizar_MouseLeftButtonUp;
            Border atalhoLogin = new Border();
            atalhoLogin.MouseLeftButtonUp += BorderLogin_MouseLeftButtonUp;
            Border atalhoMenu = new Border();
            atalhoMenu.MouseLeftButtonUp += Border_Menu_MouseLeftButtonUp;
            Border atalhoNovaNFCe = new Border();
            atalhoNovaNFCe.MouseLeftButtonUp += Border_NovaNFCe_MouseLeftButtonUp;
            Border atalhoRecibo = new Border();
            atalhoRecibo.MouseLeftButtonUp += Border_Recibo_MouseLeftButtonUp;
            // Atalhos.Children below uses a different order from these Atalho calls; placing
            // Recibo last follows the Add calls, not the calls to Atalho.
            Atalho(atalhoAdicionar, "Enter - Adicionar produto");
            Atalho(atalhoBusca, "Produtos preferenciais");
            Atalho(atalhoQuantidade, "C - Cliente / CPF na nota");
            Atalho(atalhoEsc, "Esc - Cancelar");
            Atalho(atalhoFinalizar, "F - Finalizar");
            Atalho(atalhoLogin, "Ctrl+L - Trocar operador");
            Atalho(atalhoMenu, "Ctrl+M - Menu");
            Atalho(atalhoNovaNFCe, "Ctrl+N - Nova venda");
            Atalho(atalhoRecibo, "R - Recibo");
            Atalhos.Children.Add(atalhoAdicionar);
            Atalhos.Children.Add(atalhoBusca);
            Atalhos.Children.Add(atalhoQuantidade);
            Atalhos.Children.Add(atalhoEsc);
            Atalhos.Children.Add(atalhoFinalizar);
            Atalhos.Children.Add(atalhoLogin);
            Atalhos.Children.Add(atalhoMenu);
            Atalhos.Children.Add(atalhoNovaNFCe);
            Atalhos.Children.Add(atalhoRecibo);

            // Nome do caixa
            edtNumCaixa.KeyDown += EdtNumCaixa_KeyDown;
            btnOK_NomeCaixa.Click += BtnOK_NomeCaixa_Click;
            btnCancelarNomeCaixa.Click += BtnCancelarNomeCaixa_Click;

            // Abertura e fechamento do caixa
            edtVlrCaixa.LostFocus += EdtVlrCaixa_LostFocus;
            edtVlrCaixa.KeyDown += EdtVlrCaixa_KeyDown;
            btnOKAbre.Click += BtnOKAbre_Click;
            btnCancelAbre.Click += BtnCancelAbre_Click;

            // Login e autorizacao
            btnOKSenha.Click += BtnOKSenha_Click;
            btnCancelSenha.Click += BtnCancelSenha_Click;
            btnOKSAutorizacao.Click += btnOKSAutorizacao_Click;
            btnCancelAutorizacao.Click += btnCancelAutorizacao_Click;

            // PIX
            btnImpPix.Click += btnImpPix_Click;
            btnFecharPix.Click += btnFecharPix_Click;

            // Produtos preferenciais
            myListaGrupos.MouseDoubleClick += myListaGrupos_MouseDoubleClick;
            myListaGrupos.SelectionChanged += myListaGrupos_SelectionChanged;
            myListaGrupos.PreviewMouseWheel += myListaGrupos_PreviewMouseWheel;
            myListaPreferencial.MouseDoubleClick += myListaPreferencial_MouseDoubleClick;
        }

        /// <summary>A clickable shortcut: a bordered box with its caption.</summary>
        private static void Atalho(Border borda, string texto)
        {
            borda.Child = new TextBlock { Text = texto, TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            borda.BorderBrush = System.Windows.Media.Brushes.Gray;
            borda.BorderThickness = new Thickness(1);
            borda.Background = System.Windows.Media.Brushes.WhiteSmoke;
            // 6 px of horizontal and 4 px of vertical padding keep the caption off the gray 1 px
            // border. The 2 px margin keeps a 4 px gap between two neighbouring boxes.
            borda.Padding = new Thickness(6, 4, 6, 4);
            borda.Margin = new Thickness(2);
            borda.Cursor = Cursors.Hand;
        }
    }
}
