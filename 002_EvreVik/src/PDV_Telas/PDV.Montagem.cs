using System.Windows;
using System.Windows.Controls;
using static EvreVik.Custom_Control.ColunaGrade;

namespace EvreVik.PDV_Telas
{
    public partial class PDV : System.Windows.Window
    {
        #region /// MONTAGEM DA TELA ///
        /// <summary>
        /// Builds the window in code: MontaLayout hooks the handlers and fills the panels it owns,
        /// then every control of PDV.Controles is placed in the tree exactly once. A UIElement can have
        /// only one parent, so adding a control to a second panel throws.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "PDV";
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            MontaLayout();

            // MontaLayout adds the entry grid first and the item grid second to TelaInicial; the
            // entry boxes go into the first, so its tunnelling click handler sees their clicks.
            // TelaInicial: the entry boxes on top, the items below them and the eight shortcut
            // borders (children 2 to 9) in a row at the bottom.
            Grid gridEntrada = (Grid)TelaInicial.Children[0];
            Grid gridItens = (Grid)TelaInicial.Children[1];
            TelaInicial.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TelaInicial.RowDefinitions.Add(new RowDefinition());
            TelaInicial.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (int i = 2; i < TelaInicial.Children.Count; i++)
            {
                TelaInicial.ColumnDefinitions.Add(new ColumnDefinition());
                Grid.SetRow(TelaInicial.Children[i], 2);
                Grid.SetColumn(TelaInicial.Children[i], i - 2);
            }
            Grid.SetColumnSpan(gridEntrada, TelaInicial.ColumnDefinitions.Count);
            Grid.SetRow(gridItens, 1);
            Grid.SetColumnSpan(gridItens, TelaInicial.ColumnDefinitions.Count);

            btnAddProduto.Content = "Adicionar";
            edtBarra.Width = 360;
            foreach (TextBox caixa in new[] { edtQtd, edtValor, edtDescProd, edtQuantidade, edtValUnit, edtTotalSemDesc,
                edtDeconto, edtSubTotal, edtValTotNota })
                caixa.Width = 110;
            gridEntrada.Children.Add(Empilhar(Orientation.Horizontal,
                Rotulado("Código ou descrição do produto", Empilhar(Orientation.Horizontal, edtBarra, btnAddProduto)),
                Rotulado(txtQtd, edtQtd),
                Rotulado("Valor Unitário", edtValor),
                Rotulado("Desconto", edtDescProd)));

            // Items: the grid fills the space; the selected item's totals, photo and name beside it.
            GridTotalSemDesc.Children.Add(Rotulado("Total sem Desconto", edtTotalSemDesc));
            bordaImage.Child = myImgProduto;
            bordaImage.Width = 200;
            StackPanel itemSelecionado = Empilhar(Orientation.Vertical,
                Rotulado("Quantidade", edtQuantidade),
                Rotulado("Valor Unitário", edtValUnit),
                GridTotalSemDesc,
                Rotulado("Desconto", edtDeconto),
                Rotulado("Subtotal", edtSubTotal),
                Rotulado("Total", edtValTotNota),
                bordaImage,
                txtPromocao,
                txtNomeProd);
            DockPanel.SetDock(itemSelecionado, Dock.Right);
            DockPanel areaItens = new DockPanel();
            AdicionarFilhos(areaItens, itemSelecionado, GridProduto);
            gridItens.Children.Add(areaItens);
            txtPromocao.Text = "Produto em promoção";
            GridProduto.AutoGenerateColumns = false;
            GridProduto.Columns.Add(Coluna("Item", "num_item_nfe"));
            GridProduto.Columns.Add(Coluna("Código", "codigo_prod"));
            GridProduto.Columns.Add(Coluna("Descrição", "descricao"));
            GridProduto.Columns.Add(Coluna("Qtd", "qtd"));
            GridProduto.Columns.Add(Coluna("Unid.", "unid"));
            GridProduto.Columns.Add(Coluna("R$ Valor Unit.", "val_unit", "N2"));
            GridProduto.Columns.Add(Coluna("R$ Desconto", "vdesc", "N2"));
            GridProduto.Columns.Add(Coluna("R$ Total", "valor_total", "N2"));

            // Cobranca: the payment screen, with the list of transmission errors under the
            // payment options
            foreach (TextBox caixa in new[] { edtTotalFinal, edtAcrecimo, edtDescTotal, edtTotPagar, edtValPago, edtFaltante, edtTroco })
                caixa.Width = 120;
            edtCpf.Width = 160;
            edtEmail.Width = 260;
            GridPagamentos.AutoGenerateColumns = false;
            GridPagamentos.Columns.Add(Coluna("Método de Pagamento", "desc_metodo"));
            GridPagamentos.Columns.Add(Coluna("R$ Valor", "Valor", "N2"));
            GridPagamentos.Columns.Add(Coluna("Vencimento", "data_vencimento", "dd/MM/yyyy"));
            ListOpcaoPag.DisplayMemberPath = "descricao";
            TelaCobanca.Children.Add(Empilhar(Orientation.Vertical,
                Empilhar(Orientation.Horizontal, Rotulado("Total", edtTotalFinal), Rotulado("Acréscimo", edtAcrecimo),
                    Rotulado("Desconto", edtDescTotal), Rotulado("Total a Pagar", edtTotPagar)),
                GridPagamentos,
                Empilhar(Orientation.Horizontal, Rotulado("CPF/CNPJ na nota", edtCpf), Rotulado("E-mail", edtEmail)),
                Empilhar(Orientation.Horizontal, Rotulado("Valor Pago", edtValPago), Rotulado("Falta Pagar", edtFaltante),
                    Rotulado("Troco", edtTroco)),
                myImgLogo,
                Rotulado("Formas de Pagamento", ListOpcaoPag),
                myErros));

            // Barra de status. With no open register the status shows this question, and Enter
            // (PDV.Teclado) or a click opens one.
            txtAberturaCaixa.Text = "Caixa fechado. ABRIR UM NOVO CAIXA? (Enter)";
            txtAberturaCaixa.Cursor = System.Windows.Input.Cursors.Hand;
            gridStatusCaixa.Children.Add(txtAberturaCaixa);
            txtAtalhos.Text = "Atalhos (Ctrl+A)";
            foreach (TextBlock status in new[] { txtAberturaCaixa, txtAmb, txtAtalhos, txtNomeOperador, txtNomeCaixa, txtRelogio })
                status.Margin = new Thickness(6, 2, 6, 2);
            gdBarraStatus.Children.Add(Empilhar(Orientation.Horizontal,
                gridStatusCaixa, txtAmb, txtAtalhos, txtNomeOperador, txtNomeCaixa, txtRelogio));

            // Menu lateral: the images and captions of its entries, in the order PDV.Teclado's Enter
            // reads them. txtPendencia holds the count of pending NFC-e (MenuLateral).
            ItemHome.Content = Empilhar(Orientation.Horizontal, Texto("Pendências "), txtPendencia);
            ItemOrcamento.Content = Empilhar(Orientation.Horizontal, imgOrcamento, Texto("Orçamentos"));
            ItemMostrXML.Content = Empilhar(Orientation.Horizontal, imgMostXML, Texto("Mostrar XML"));
            ItemSangria.Content = Empilhar(Orientation.Horizontal, imgSangria, Texto("Sangria"));
            ItemAporte.Content = Empilhar(Orientation.Horizontal, imgAporte, Texto("Aporte"));
            txtMnAberCaixa.Text = "Abrir / Fechar Caixa";
            ItemArtFecha.Content = Empilhar(Orientation.Horizontal, imgArtFecha, txtMnAberCaixa);
            ItemNovoCliente.Content = Empilhar(Orientation.Horizontal, imgNovoCliente, Texto("Novo Cliente"));
            ItemNotasEmitidas.Content = "Notas Emitidas";
            ItemPesquisaPreco.Content = "Consulta de Preço";
            ItemTEF.Content = "TEF";
            ItemAjuda.Content = "Ajuda";
            foreach (Image imagem in new[] { imgOrcamento, imgMostXML, imgSangria, imgAporte, imgArtFecha, imgNovoCliente })
            {
                imagem.Width = imagem.Height = 24;
                imagem.Margin = new Thickness(0, 0, 6, 0);
            }
            // No register open and no item to show until AberturaFechamentoCaixa and MenuLateral
            // set them.
            imgArtFecha.Tag = "A";
            imgMostXML.Tag = "D";
            ButtonOpenMenu.Content = "Menu";
            ButtonOpenMenu.Margin = new Thickness(4);
            NomeFantasia.VerticalAlignment = VerticalAlignment.Center;
            NomeFantasia.Margin = new Thickness(8, 0, 8, 0);
            gridMenu.Background = System.Windows.Media.Brushes.Transparent;
            gridMenu.VerticalAlignment = VerticalAlignment.Center;

            // Nome do caixa
            btnOK_NomeCaixa.Content = btnOKSenha.Content = btnOKAbre.Content = "OK";
            btnCancelarNomeCaixa.Content = btnCancelSenha.Content = btnCancelAbre.Content = btnCancelAutorizacao.Content = "Cancelar";
            btnOKSAutorizacao.Content = "Autorizar";
            btnImpPix.Content = "Imprimir";
            btnFecharPix.Content = "Fechar";
            txtInfoNumeTerm.Text = "Este terminal ainda não tem número. Informe o número e a descrição do caixa:";
            txtNumterminal.Text = "Número:";
            gridDefNomeCaixa.Children.Add(Empilhar(Orientation.Vertical,
                txtInfoNumeTerm,
                Empilhar(Orientation.Horizontal, txtNumterminal, edtNumCaixa),
                Rotulado("Descrição", edtDescCaixa),
                Empilhar(Orientation.Horizontal, btnOK_NomeCaixa, btnCancelarNomeCaixa)));

            // Abertura e fechamento do caixa
            grpEspecie.Header = "Espécie";
            rdDinheiro.Content = "Dinheiro (D)";
            rdCheque.Content = "Cheque (C)";
            grpEspecie.Content = Empilhar(Orientation.Horizontal, rdDinheiro, rdCheque);
            gridObsCaixa.Children.Add(Rotulado("Observação", edtObsCaixa));
            FrameworkElementFactory linhaFechamento = new FrameworkElementFactory(typeof(TextBlock));
            System.Windows.Data.MultiBinding metodoValor = new System.Windows.Data.MultiBinding { StringFormat = "{0}: {1:N2}" };
            metodoValor.Bindings.Add(new System.Windows.Data.Binding("metodpag_nfe"));
            metodoValor.Bindings.Add(new System.Windows.Data.Binding("vpago"));
            linhaFechamento.SetBinding(TextBlock.TextProperty, metodoValor);
            myListFechamento.ItemTemplate = new DataTemplate { VisualTree = linhaFechamento };
            AdicionarFilhos(gridResumo, myListFechamento, Rotulado("Total de Entradas", txtTotalEntradas),
                Rotulado("Total em Vendas", txtTotalEmVendas));
            GridAberturaCaixa.Children.Add(Empilhar(Orientation.Vertical,
                txtAberFecha, edtVlrCaixa, grpEspecie, gridObsCaixa, gridResumo,
                Empilhar(Orientation.Horizontal, btnOKAbre, btnCancelAbre)));

            // Login e autorizacao
            AdicionarFilhos(GridConfSenha, Rotulado("Senha", edSenhaAtual), Empilhar(Orientation.Horizontal, btnOKSenha, btnCancelSenha));
            GridLogin.Children.Add(Empilhar(Orientation.Vertical, Rotulado("Operador", edtUser), GridConfSenha));
            GridAutoPermi.Children.Add(Empilhar(Orientation.Vertical, Texto("Autorização de um supervisor"),
                Rotulado("Usuário", edtUserAutorizacao), Rotulado("Senha", edSenhaAutorizacao),
                Empilhar(Orientation.Horizontal, btnOKSAutorizacao, btnCancelAutorizacao)));

            // PIX
            GridPix.Children.Add(Empilhar(Orientation.Vertical, imgPIX, txtPixValor, txtChavePix,
                Empilhar(Orientation.Horizontal, btnImpPix, btnFecharPix)));

            // Produtos preferenciais: the groups scroll sideways with the mouse wheel
            ScrollViewer rolagemGrupos = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
            };
            rolagemGrupos.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
            rolagemGrupos.Content = myListaGrupos;
            myListaGrupos.DisplayMemberPath = "desc_grupo";
            myListaPreferencial.DisplayMemberPath = "desc_reduzida";
            // The shortcut list (Ctrl+A): one shortcut a line.
            for (int i = 0; i < Atalhos.Children.Count; i++)
            {
                Atalhos.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(Atalhos.Children[i], i);
            }
            Atalhos.HorizontalAlignment = HorizontalAlignment.Center;
            Atalhos.VerticalAlignment = VerticalAlignment.Center;
            Atalhos.Background = System.Windows.Media.Brushes.White;
            gridProdPref.Children.Add(Empilhar(Orientation.Vertical, rolagemGrupos, myListaPreferencial));

            // Topo da tela
            StackPanel topo = Empilhar(Orientation.Horizontal, ButtonOpenMenu, NomeFantasia, gridMenu);

            DockPanel principal = new DockPanel();
            DockPanel.SetDock(topo, Dock.Top);
            DockPanel.SetDock(gdBarraStatus, Dock.Bottom);
            DockPanel.SetDock(GridMenuLateral, Dock.Left);
            Grid centro = new Grid();
            AdicionarFilhos(centro, TelaInicial, TelaCobanca);
            AdicionarFilhos(principal, topo, gdBarraStatus, GridMenuLateral, centro);

            // The overlays come after the main panel, so they are drawn on top of it.
            Grid raiz = new Grid();
            AdicionarFilhos(raiz, principal, Atalhos, CarregaProgresBar, gridDefNomeCaixa, GridAberturaCaixa,
                GridLogin, GridAutoPermi, GridPix, gridProdPref);
            // Inicializa hides the other overlays itself and shows the till-number grid or the login
            // when their turn comes, and AberturaFechamentoCaixa shows the closed-till question after
            // the login, so these three start hidden.
            gridStatusCaixa.Visibility = gridDefNomeCaixa.Visibility = GridLogin.Visibility = Visibility.Collapsed;
            Content = raiz;
        }

        /// <summary>A caption above its control.</summary>
        private static StackPanel Rotulado(object legenda, UIElement controle)
        {
            UIElement titulo = legenda as UIElement ?? Texto(legenda.ToString());
            StackPanel campo = Empilhar(Orientation.Vertical, titulo, controle);
            campo.Margin = new Thickness(4, 2, 4, 2);
            return campo;
        }

        private static TextBlock Texto(string texto)
        {
            return new TextBlock { Text = texto, VerticalAlignment = VerticalAlignment.Center };
        }

        /// <summary>
        /// Stacks the items in argument order, so the order of the arguments is the on-screen order.
        /// </summary>
        private static StackPanel Empilhar(Orientation orientacao, params UIElement[] itens)
        {
            var painel = new StackPanel { Orientation = orientacao };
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
        #endregion
    }
}
