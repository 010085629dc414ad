using System.Windows;
using System.Windows.Controls;

namespace EvreVik.PDV_Telas
{
    public partial class PDV : System.Windows.Window
    {
        #region /// MONTAGEM DA TELA ///
        /// <summary>
        /// Builds the window in code: MontaLayout hooks the handlers and fills the panels it owns,
        /// then every control of PDV.11 is placed in the tree exactly once. A UIElement can have
        /// only one parent, so adding a control to a second panel throws.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "PDV";
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            MontaLayout();

            // MontaLayout adds the entry grid first and the item grid second to TelaInicial; the
            // entry boxes go into the first, so its tunnelling click handler sees their clicks.
            Grid gridEntrada = (Grid)TelaInicial.Children[0];
            Grid gridItens = (Grid)TelaInicial.Children[1];
            gridEntrada.Children.Add(Empilhar(Orientation.Vertical,
                Empilhar(Orientation.Horizontal, edtBarra, btnAddProduto),
                Empilhar(Orientation.Horizontal, txtQtd, edtQuantidade, edtQtd, edtValor, edtValUnit),
                edtDescProd));
            gridItens.Children.Add(Empilhar(Orientation.Vertical,
                GridProduto,
                Empilhar(Orientation.Horizontal, GridTotalSemDesc, edtDeconto, edtSubTotal, edtValTotNota),
                bordaImage,
                txtPromocao,
                txtNomeProd));
            GridTotalSemDesc.Children.Add(edtTotalSemDesc);
            bordaImage.Child = myImgProduto;

            // Cobranca: the payment screen, with the list of transmission errors under the
            // payment options
            TelaCobanca.Children.Add(Empilhar(Orientation.Vertical,
                Empilhar(Orientation.Horizontal, edtTotalFinal, edtAcrecimo, edtDescTotal, edtTotPagar),
                GridPagamentos,
                Empilhar(Orientation.Horizontal, edtCpf, edtEmail),
                Empilhar(Orientation.Horizontal, edtValPago, edtFaltante, edtTroco),
                myImgLogo,
                ListOpcaoPag,
                myErros));

            // Barra de status
            gridStatusCaixa.Children.Add(txtAberturaCaixa);
            gdBarraStatus.Children.Add(Empilhar(Orientation.Horizontal,
                gridStatusCaixa, txtAmb, txtAtalhos, txtNomeOperador, txtNomeCaixa, txtRelogio));

            // Menu lateral: the images and captions of its entries
            ItemOrcamento.Content = Empilhar(Orientation.Horizontal, imgOrcamento, txtPendencia);
            ItemMostrXML.Content = imgMostXML;
            ItemSangria.Content = imgSangria;
            ItemAporte.Content = imgAporte;
            ItemArtFecha.Content = Empilhar(Orientation.Horizontal, imgArtFecha, txtMnAberCaixa);
            ItemNovoCliente.Content = imgNovoCliente;

            // Nome do caixa
            gridDefNomeCaixa.Children.Add(Empilhar(Orientation.Vertical,
                txtInfoNumeTerm,
                Empilhar(Orientation.Horizontal, txtNumterminal, edtNumCaixa),
                edtDescCaixa,
                Empilhar(Orientation.Horizontal, btnOK_NomeCaixa, btnCancelarNomeCaixa)));

            // Abertura e fechamento do caixa
            grpEspecie.Content = Empilhar(Orientation.Horizontal, rdDinheiro, rdCheque);
            gridObsCaixa.Children.Add(edtObsCaixa);
            AdicionarFilhos(gridResumo, myListFechamento, txtTotalEntradas, txtTotalEmVendas);
            GridAberturaCaixa.Children.Add(Empilhar(Orientation.Vertical,
                txtAberFecha, edtVlrCaixa, grpEspecie, gridObsCaixa, gridResumo,
                Empilhar(Orientation.Horizontal, btnOKAbre, btnCancelAbre)));

            // Login e autorizacao
            AdicionarFilhos(GridConfSenha, edSenhaAtual, Empilhar(Orientation.Horizontal, btnOKSenha, btnCancelSenha));
            GridLogin.Children.Add(Empilhar(Orientation.Vertical, edtUser, GridConfSenha));
            GridAutoPermi.Children.Add(Empilhar(Orientation.Vertical, edtUserAutorizacao, edSenhaAutorizacao,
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
            Content = raiz;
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
