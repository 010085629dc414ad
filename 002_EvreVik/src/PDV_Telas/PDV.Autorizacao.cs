/*
 * Handles the user actions of the point-of-sale window: the supervisor authorization panel, the
 * product grid and its context menus, the side menu, and the dialogs for issued notes, quotes,
 * price lookup and product details. Most handlers open a modal dialog owned by this window's owner
 * and, when it returns true, reload the current note, whose id passes from apps.id_nfe into the
 * id_nfe field. CarregaNFCeEscolhida is the shared loader: it fills the product grid and header
 * fields, recalculates totals, then either returns focus to the barcode field or loads payments,
 * depending on pdv_modo. The authorization panel depends on TipoPermicao being set before it is
 * shown; the OK handler reads it to pick the action and clears it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ViewModel;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using ESC_POS_USB_NET.Printer;

using SharedVariables;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Lógica interna para PDV.xaml
    /// </summary>
    public partial class PDV : Window
    {
        #region EVENTOS

        /// <summary>
        /// Checks the typed user and password (the password goes to the query as its MD5 hash),
        /// then checks the screen permission named by TipoPermicao. Exactly one matching user row
        /// is required; zero rows, several rows or a null list all fall into the rejection branch.
        /// TemPermicao starts true, so a user with no permission row for that screen is treated as
        /// allowed.
        /// </summary>
        private async void btnOKSAutorizacao_Click(object sender, RoutedEventArgs e)
        {
            bool TemPermicao = true;
            Selects.SelectSenha s_user = new Selects.SelectSenha();
            await s_user.ListaUsuarioSenha(apps.StrConn, s_user.MD5(edSenhaAutorizacao.Password.Trim()), edtUserAutorizacao.Text.Trim());
            if (s_user.ListUsuarioSenha != null && s_user.ListUsuarioSenha.Count == 1)
            {
                //TEM O USUARIO E SENHA .....
                //o Usuário e a Senha conferem! 

                int idUserAutorizacao = 0;

                // With exactly one row, the loop only picks up that row's id for the permission
                // lookup and for the aut_desc column.
                foreach (classUsuarioSenha c in s_user.ListUsuarioSenha)
                {
                    idUserAutorizacao = c.id;
                }

                ObservableCollection<PermissaoTelas> uPermissaoPDV = await sPermissao.ListaPermissaoTelas(apps.StrConn, idUserAutorizacao);

                if (uPermissaoPDV != null)
                {
                    // Only rows whose cod_tela equals TipoPermicao count; if several match, the
                    // last one decides.
                    foreach (PermissaoTelas c in uPermissaoPDV.Where(x => x.cod_tela.Equals(TipoPermicao)))
                    {
                        TemPermicao = c.permissao;
                    }

                    // Only the discount action records who authorized it, by writing the
                    // authorizing user's id into aut_desc of the current note's header.
                    if (TipoPermicao.Equals("PDV_DESCONTO"))
                    {
                        if (TemPermicao)
                            await Update.ExcSql(apps.StrConn, "update nfe_cabecalho set aut_desc ='" + idUserAutorizacao.ToString() + "' where id='" + id_nfe.ToString() + "';");
                        else
                        {
                            // On refusal the panel stays open and the password is cleared so
                            // another user can try, and the method returns before anything else
                            // runs.
                            edtUserAutorizacao.Focus();
                            edSenhaAutorizacao.SelectAll();
                            edSenhaAutorizacao.Password = "";

                            MessageBox.Show("Seu usuário não tem as permissões necessárias!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                }
                else
                {
                    // With a null permission list the user counts as allowed, so the discount
                    // authorizer is still written to the header.
                    if (TipoPermicao.Equals("PDV_DESCONTO"))
                        await Update.ExcSql(apps.StrConn, "update nfe_cabecalho set aut_desc ='" + idUserAutorizacao.ToString() + "' where id='" + id_nfe.ToString() + "';");
                }

                // The panel closes here even when a non-discount permission was refused; in that
                // case nothing below runs and only the reset takes effect.
                GridAutoPermi.Visibility = Visibility.Hidden;

                if (TemPermicao)
                {
                    // A discount authorized while the payment screen is visible opens the
                    // sale-wide discount dialog. If it is not visible, the per-item discount field
                    // is unlocked instead.
                    if (TipoPermicao.Equals("PDV_DESCONTO") && TelaCobanca.IsVisible)
                    {
                        // This early return skips the reset at the end, so TipoPermicao and the
                        // typed credentials keep their values.
                        if (!RecebendoCrediario && s_NFeProduto.ListProduto == null && TelaCobanca.IsVisible) return;

                        DialogoDesconto();
                    }

                    if (TipoPermicao.Equals("PDV_DESCONTO") && !TelaCobanca.IsVisible)
                    {
                        edtDescProd.IsReadOnly = false;
                        edtDescProd.Focus();
                        edtDescProd.SelectAll();
                    }

                    // Product removal still asks its own Yes/No confirmation before deleting
                    // anything.
                    if (TipoPermicao.Equals("PDV_EXCL_PROD"))
                    {
                        ExcluirPoduto();
                    }
                }

                // Clearing the pending action keeps the next opening of the panel from repeating
                // this one.
                TipoPermicao = "";
                edtUserAutorizacao.Text = "";
                edSenhaAutorizacao.Password = "";
            }
            else
            {
                // Wrong credentials keep TipoPermicao as it is, so a retry still targets the same
                // action.
                MessageBox.Show("O Nome de Usuário e/ou a Senha informada não confere!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                edSenhaAutorizacao.Focus();
                edSenhaAutorizacao.SelectAll();
            }
        }

        /// <summary>
        /// Cancelling drops the pending action and hides the panel without running anything.
        /// </summary>
        private void btnCancelAutorizacao_Click(object sender, RoutedEventArgs e)
        {
            TipoPermicao = "";
            edtUserAutorizacao.Text = "";
            edSenhaAutorizacao.Password = "";
            GridAutoPermi.Visibility = Visibility.Hidden;
        }

        private void ItemNotasEmitidas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BuscaNotaJaEmitidas();
        }

        /// <summary>
        /// Opens the client form straight in insert mode with the "C" tag, a fixed width, no
        /// resizing and the service tab hidden. Habilit is set false during setup and back to true
        /// before the dialog is shown. The dialog's result is not used.
        /// </summary>
        private void CadNovoCliente()
        {
            try
            {
                cad_clifor windows = new cad_clifor() { Owner = this.Owner };
                windows.Habilit = false;
                windows._myTag("C");
                windows.HabilitaInsert();
                windows.Width = 570;
                windows.myCadCifor.Title = "Cadastro de Cliente";
                windows.ResizeMode = ResizeMode.NoResize;
                windows.Habilit = true;
                windows.TabDadosServico.Visibility = Visibility.Hidden;

                if (windows.ShowDialog() == true)
                {
                                        
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the issued-notes search for the current cash register and control id. After it
        /// closes, flags in apps set by that dialog decide what follows: converting a receipt into
        /// a fiscal coupon and/or loading the chosen note.
        /// </summary>
        private async void BuscaNotaJaEmitidas()
        {
            BuscaNotaNFCe windows = new BuscaNotaNFCe(idDoCaixa, id_controle) { Owner = this.Owner };

            if (windows.ShowDialog() == true)
            {
                MenuLateral();
            }

            // SSL-26 - OK
            if (apps.ConvertReciboParaCupom)
                ConverterReciboParaCupomFiscal();

            // The chosen note's id is already in apps.id_nfe, which CarregaNFCeEscolhida copies
            // into id_nfe.
            if (apps.NovaNotaCriada)
            {
                apps.id_nfe = apps.id_nfe;
                await CarregaNFCeEscolhida();
            }
        }

        /// <summary>
        /// Loads the chosen note first, so id_nfe and the grid match apps.id_nfe. Then it sets the
        /// header's environment and CSC token to the current configuration and nulls chave_nfe so
        /// the note can be issued again as a fiscal coupon. Payments are reloaded before
        /// finalization.
        /// </summary>
        private async void ConverterReciboParaCupomFiscal()
        {
            await CarregaNFCeEscolhida();
            await Update.ExcSql(apps.StrConn, "update nfe_cabecalho set tpamb=" + tpamb.ToString() + ",csc_token='" + csc_token + "', chave_nfe =null where id='" + apps.id_nfe.ToString() + "';");
            await CarregaPagamentos();
            await FINALIZAR_NFCe();
        }

        private void ItemPesquisaPreco_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ConsultaPreco();
        }

        /// <summary>
        /// Payment methods are reloaded only when the configuration dialog is confirmed.
        /// </summary>
        private void nmConfigMetodo_Click(object sender, RoutedEventArgs e)
        {
            ConfigMetodoPag windows = new ConfigMetodoPag() { Owner = this.Owner };

            if (windows.ShowDialog() == true)
            {
                BuscaMetodosPagamento();
            }
        }

        /// <summary>
        /// Opens the product table for lookup only: the OK button is hidden and the search runs in
        /// mode "P" with the current barcode-search setting.
        /// </summary>
        private void ConsultaPreco()
        {
            Tabela_Produto windows = new Tabela_Produto() { Owner = this.Owner };
            windows.Width = 900;
            windows.Height = 400;
            windows.btnOk.Visibility = Visibility.Hidden;
            windows.ResizeMode = ResizeMode.NoResize;
            windows.BuscaApenProdPDV("P", BuscaPorCodigoBarra);
            windows.DefineTipoTelaChamada("CUPOM_FISCAL");

            //SSL-7
            if (pdv_hab_filtro_forne)
            {
                // When supplier filtering is enabled for this PDV, the dialog opens with the
                // supplier filter checked and its filter panel shown.
                windows.chkProdForne.IsChecked = true;
                windows.gridFiltrosForn.Visibility = Visibility.Visible;                
            }

            // This sets the global flag when the grid has items. Nothing in this method sets it
            // back.
            if (GridProduto.Items.Count > 0)
                apps.UsarNFCeOuNFeAtual = true;

            if (windows.ShowDialog() == true)
            {
                
            }
        }

        private void GridPagamentos_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel handling is passed to the shared mouse helper for this grid.
            mouse.PreviewMouseWheel(GridPagamentos, e);
        }

        private void ItemAjuda_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AjudaSistema();
        }

        /// <summary>
        /// Opens the help video address through the shell. Any exception from launching it is
        /// caught and dropped.
        /// </summary>
        private void AjudaSistema()
        {
            try
            {
                System.Diagnostics.Process.Start("https://youtu.be/KzVdeefqIwM");
            }
            catch (Exception ex)
            {
            }
        }

        private void GridPagamentos_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {            
            // With no payment selected the whole context menu is hidden. Otherwise the QR code
            // item is shown only for payment method code "17".
            ViewModel.Pagamentos c = GridPagamentos.SelectedItem as ViewModel.Pagamentos;
            if (c == null)
            {
                MenuPagamentos.Visibility = Visibility.Hidden;
                return;
            }
            else
            {
                MenuPagamentos.Visibility = Visibility.Visible;

                //MOSTRA QRCODE PIX
                if (!c.metodpag_nfe.Equals("17"))
                {
                    mnMostrarQrcode.Visibility = Visibility.Hidden;                    
                }
                else
                {
                    mnMostrarQrcode.Visibility = Visibility.Visible;
                }


            }

        }

        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridProduto, e);
        }

        /// <summary>
        /// Copies the selected item into the edit fields. Quantities use CasasDecimais decimal
        /// places; for example, with 3 the format is "{0:N3}" and 2.5 prints with three decimals in
        /// the cultura culture. Money fields use currency with two decimals, and the subtotal is
        /// valor_total minus vdesc, so 30.00 with a 5.00 discount shows 25.00.
        /// </summary>
        private async void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object item = GridProduto.SelectedItem;
            ViewModel.classNFeProduto item_selecionado = item as ViewModel.classNFeProduto;
            if (item_selecionado == null)
                return;

            edtBarra.Text = item_selecionado.cod_barra;
            edtQtd.Text = String.Format(cultura, "{0:N" + CasasDecimais.ToString() + "}", item_selecionado.qtd);
            // QtdInicial keeps the quantity as it was when the row was selected.
            QtdInicial = Aux.ConverterParaDecimal(item_selecionado.qtd.ToString());
            edtValor.Text = String.Format(cultura, "{0:C2}", item_selecionado.val_unit);
            edtDescProd.Text = String.Format(cultura, "{0:C2}", item_selecionado.vdesc);

            edtValUnit.Text = String.Format(cultura, "{0:C2}", item_selecionado.val_unit);
            txtQtd.Text = "Quantidade: (" + item_selecionado.unid + ")";
            edtQuantidade.Text = String.Format(cultura, "{0:N" + CasasDecimais.ToString() + "}", item_selecionado.qtd);
            edtDeconto.Text = String.Format(cultura, "{0:C2}", item_selecionado.vdesc);
            edtTotalSemDesc.Text = String.Format(cultura, "{0:C2}", item_selecionado.valor_total);
            edtSubTotal.Text = String.Format(cultura, "{0:C2}", (item_selecionado.valor_total - item_selecionado.vdesc));
            txtNomeProd.Text = item_selecionado.descricao;

            // The promotion label depends on a database check of the item's product id.
            if (await sProduto.ProdutoEmPromocao(apps.StrConn, item_selecionado.id_prod))
                txtPromocao.Visibility = Visibility.Visible;
            else
                txtPromocao.Visibility = Visibility.Hidden;

            gridMenu.Visibility = Visibility.Visible;

            // The photo is loaded by posting work from a background thread back onto the
            // application dispatcher. The image brush is therefore built and assigned on the UI
            // thread, and the handler does not wait for the photo. When the product has no photo,
            // the company logo is shown instead.
            await Task.Run(() =>
            {
                Thread newWindowThread = new Thread(new ThreadStart(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(async () =>
                        {
                            ImageBrush ib = new ImageBrush();
                            ib.ImageSource = (ImageSource)await auxFoto.SelectFoto(item_selecionado.id_prod, apps.StrConn);

                            myImgProduto.Fill = ib;

                            if (ib.ImageSource == null)
                            {
                                ib.ImageSource = auxFoto.DecodificarFoto(await auxFoto.SelectLogo(apps.StrConn));
                                myImgProduto.Fill = ib;
                            }
                        }));
                }));

                // Start the thread
                newWindowThread.Start();
            });

            
        }

        private void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            // Deletion goes ahead only when VerificaSePodeExcluirProduto returns true; otherwise
            // this handler does nothing more.
            bool TemPermicao = VerificaSePodeExcluirProduto();
            if (TemPermicao)
                ExcluirPoduto();
        }

        /// <summary>
        /// Deletes the selected grid item after a Yes/No confirmation. For stock-controlled items,
        /// the stock movement is reversed before the row is deleted. The in-memory list, totals,
        /// fields and image are reset only when the database delete reports success.
        /// </summary>
        private async void ExcluirPoduto()
        {
            object item = GridProduto.SelectedItem;
            ViewModel.classNFeProduto classe = item as ViewModel.classNFeProduto;
            if (classe != null)
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar este produto? \r\n\r\n" + classe.codigo_prod + " - " + classe.descricao, "SSL - Info", MessageBoxButton.YesNo,
                        MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        {
                            //SSL-20
                            if (classe.controlar_estoque)
                                await movEstoque.EstornoEstoqueNFeNFCe(StrCnn, classe.id_prod, classe.ax_padrao, id_nfe, apps.id_user_pdv);

                            if (await s_AuxNFe.DeletarItem(StrCnn, classe.id))
                            {
                                // The item is removed from the bound list, and Items.Refresh below
                                // redraws the grid from it.
                                s_NFeProduto.ListProduto.Remove(classe);
                                txtPromocao.Visibility = Visibility.Hidden;

                                await rTotais();

                                edtBarra.Text = "";
                                edtValUnit.Text = "0";
                                edtQuantidade.Text = "0";
                                edtQtd.Text = "0";
                                edtDeconto.Text = "0";
                                edtValor.Text = "0";
                                edtSubTotal.Text = "0";
                                edtTotalSemDesc.Text = "0";
                                edtDescProd.Text = "0";

                                // After a deletion no item is selected, so the logo takes the
                                // place of the product photo.
                                ImageBrush ib = new ImageBrush();
                                ib.ImageSource = auxFoto.DecodificarFoto(await auxFoto.SelectLogo(apps.StrConn));
                                myImgProduto.Fill = ib;

                                GridProduto.Items.Refresh();
                                edtBarra.Focus();
                            }
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.None:
                        break;
                    default:
                        break;
                }
            }
        }

        private void DetalheProduto_Click(object sender, RoutedEventArgs e)
        {
            // The item id goes to apps.id_prod_nfe for the detail dialog, which opens even when
            // nothing is selected.
            ViewModel.classNFeProduto selectedCar = GridProduto.SelectedItem as ViewModel.classNFeProduto;
            if (selectedCar != null)
            {
                apps.id_prod_nfe = selectedCar.id;
            }
            AbreDetalheProduto();
        }

        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = (MenuItem)sender;
            //Finding the ContextMenu.
            ContextMenu cms = (ContextMenu)m.Parent;
            // The grid is taken from the context menu's placement target, and the product from its
            // first selected cell, so at least one cell must be selected.
            DataGrid dg = (DataGrid)cms.PlacementTarget;
            ViewModel.classNFeProduto selectedCar = (ViewModel.classNFeProduto)dg.SelectedCells[0].Item;
            apps.id_produto = selectedCar.id_prod;
            AbreCadastro(false);
        }

        /// <summary>
        /// Opens product registration for apps.id_produto, optionally already in edit mode. In both
        /// outcomes apps.id_produto is reset to 0 so the next opening does not reuse the id.
        /// </summary>
        private void AbreCadastro(bool ColocarEmEdicao)
        {
            cad_produto windows = new cad_produto() { Owner = this.Owner };
            if (ColocarEmEdicao)
                windows.ClickEditar();

            if (windows.ShowDialog() == true)
            {
                int id_produto = apps.id_produto;

                Thread newWindowThread = new Thread(new ThreadStart(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {
                        }));
                }));
                newWindowThread.Start();

                apps.id_produto = 0;
            }
            else
            {
                apps.id_produto = 0;
            }
        }

        /// <summary>
        /// Fills the global apps state the detail dialog reads: the item's CFOP (defaulting to
        /// "5102" when empty), its CST, the note id, and TipoNFe set to 1. It then loads the note
        /// header and opens the dialog with type "1" and "S". On confirmation it reloads the items,
        /// reselects the edited one and recalculates totals.
        /// </summary>
        private async void AbreDetalheProduto()
        {
            ViewModel.classNFeProduto selectedCar = GridProduto.SelectedItem as ViewModel.classNFeProduto;
            if (selectedCar != null)
            {
                // The id_produto field here holds the note-item id, not the product id; it is used
                // to find the same row after the reload.
                id_produto = selectedCar.id;

                // SSL-7
                apps.CFOPCod = selectedCar.cfop_nfe.ToString();
                if (string.IsNullOrEmpty(apps.CFOPCod))
                    apps.CFOPCod = "5102";

            }

            apps.id_nfe = id_nfe;
            apps.TipoNFe = 1;

            //SSL-7 
            if (selectedCar != null)
                apps.CST = selectedCar.icms_cst;


            //SSL-9
            ViewModel.classNFeCabecalho cab = null;
            // If the query returns several headers, the last one is passed to the dialog; with
            // none, the dialog receives null.
            await sNfeCab.ListaNFeCab(apps.StrConn, "ID", id_nfe.ToString());
            foreach (ViewModel.classNFeCabecalho nc in sNfeCab.ListNFeCab)
            {
                cab = nc;
            }


            NFeProdutoDetalhe DetalheProduto = new NFeProdutoDetalhe(cab) { Owner = this.Owner };
            DetalheProduto.tipoNotaFiscal("1", "S");

            if (DetalheProduto.ShowDialog() == true)
            {
                GridProduto.ItemsSource = await s_NFeProduto.ListaNFeProduto(StrCnn, id_nfe.ToString(), "ID_NFE", 0, "", "");
                // The loop stops at the first row whose id matches, then selects it, scrolls it
                // into view and focuses the grid.
                foreach (ViewModel.classNFeProduto drv in GridProduto.ItemsSource)
                {
                    if (drv.id == id_produto)
                    {
                        GridProduto.SelectedItem = (object)drv;
                        GridProduto.ScrollIntoView(drv);
                        GridProduto.Focus();
                        break;
                    }
                }

                await RecalculaTotais();
            }
        }

        /// <summary>
        /// Adding is ignored while the payment screen is visible. When the grid already has items,
        /// CalcTotalItem runs before the new product is inserted.
        /// </summary>
        private async void btnAddProduto_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Atalhos.Visibility = Visibility.Hidden;

            if (TelaCobanca.IsVisible)
            {
                return;
            }

            if (GridProduto.Items.Count > 0)
                await CalcTotalItem();

            await InsertPodutoNFE();
        }

        private void BorderLogin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Login();
        }

        private void Border_ESC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TrataTelcaESC();
        }

        private void Border_NovaNFCe_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            NovaNFCe();
        }

        private void Border_Menu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MenuLateral();
        }

        private void Border_Finalizar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FinalizarAcaoNoPDV();
        }

        private void Border_Recibo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RotinaRecibo();
        }

        private void myListaPreferencial_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PdvProdPreferencial item = myListaPreferencial.SelectedItem as PdvProdPreferencial;
            if (item == null)
                return;
            BuscaProdutoPreferencial(item.id_prod);
        }


        /// <summary>
        /// Looks up the product by id and adds it only when exactly one row comes back; it then
        /// selects and focuses the quantity field for editing.
        /// </summary>
        private async void BuscaProdutoPreferencial(int id_prod)
        {
            gridProdPref.Visibility = Visibility.Hidden;
            app.Produto = await s_prod.ListaProduto(apps.StrConn, id_prod.ToString(), "ID", 0, false);
            if (app.Produto != null)
            {
                if (app.Produto.Count == 1)
                {
                    await AddProduto(false);
                    edtQtd.SelectAll();
                    edtQtd.Focus();
                }
            }
        }

        private void Border_Busca_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Shows the preferred-products panel with its first entry selected, so keyboard
            // navigation can start right away.
            Atalhos.Visibility = Visibility.Hidden;

            gridProdPref.Visibility = Visibility.Visible;

            if (myListaPreferencial.Items.Count > 0) myListaPreferencial.SelectedIndex = 0;

            myListaPreferencial.Focus();
        }

        #endregion        

        /// <summary>
        /// Turns the vertical wheel into horizontal scrolling: wheel up moves left and wheel down
        /// moves right. Marking the event handled stops the default vertical scroll.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = sender as ScrollViewer;
            if (e.Delta > 0)
                scv.LineLeft();
            else
                scv.LineRight();
            e.Handled = true;
        }

        /// <summary>
        /// A double-click on a group loads that group's preferred products; an empty selection is
        /// ignored.
        /// </summary>
        private void myListaGrupos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel.ListGrupoComImagem grupo = myListaGrupos.SelectedItem as ViewModel.ListGrupoComImagem;
            if (grupo == null)
                return;

            BuscaProdutosPreferenciais(grupo.id_grupo);
        }

        private void myListaGrupos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the newly selected group visible, including selections made by the wheel
            // handler.
            myListaGrupos.ScrollIntoView(myListaGrupos.SelectedItem);
        }

        private async void ItemTEF_MouseUp(object sender, MouseButtonEventArgs e)
        {            
            // Starts the TEF library's custom configuration transaction with zero values.
            await sCTef.NewTransacExecute(Muxx.Lib.ValueObjects.Enums.PWOPER.CUSTOM_CONFIG, "CONFIG", 0, 0);
        }

        /// <summary>
        /// The wheel moves the group selection by one and stops at both ends. For example, with no
        /// selection (-1), wheel down gives 0, and wheel up gives -2, which the clamp raises to 0.
        /// </summary>
        private void myListaGrupos_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            int i = myListaGrupos.SelectedIndex;
            if (e.Delta > 0)
            {
                if (myListaGrupos.SelectedIndex != 0)
                    i--;
            }
            else
            {
                if (myListaGrupos.SelectedIndex != myListaGrupos.Items.Count - 1)
                    i++;
            }

            if (i < 0) i = 0;

            myListaGrupos.SelectedIndex = i;
        }


        /// <summary>
        /// Opens system configuration at list item 1 and reloads the configuration whatever the
        /// dialog returns.
        /// </summary>
        private async void txtAmb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // SSL-23
            ConfigSistema ConfigSistema = new ConfigSistema() { Owner = this.Owner };
            ConfigSistema.SelectItemNaLista(1);

            if (ConfigSistema.ShowDialog() == true)
            {

            }
            await BuscaConfiguracao();
        }




        private void ButtonOpenMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuLateral();
        }

        /// <summary>
        /// Toggles the side menu by its width: 300 means open, 0 means closed. On opening it hides
        /// the cash-closing item in "pdv" mode and refreshes the cash status. It tags imgMostXML
        /// "A" when the grid has items and "D" otherwise, which AbrirXML checks, and refreshes the
        /// pending-note count.
        /// </summary>
        private async void MenuLateral()
        {
            Atalhos.Visibility = Visibility.Hidden;

            if (GridMenuLateral.Width == 300)
            {
                GridMenuLateral.Width = 0;
            }
            else
            {
                if (pdv_modo.Equals("pdv"))
                    ItemArtFecha.Visibility = Visibility.Hidden;
                else
                    ItemArtFecha.Visibility = Visibility.Visible;

                //TRATA CARREGAR ULTIMO STATS DO CAIXA .......
                AberturaFechamentoCaixa();

                if (GridProduto.Items.Count > 0) imgMostXML.Tag = "A"; else imgMostXML.Tag = "D";

                txtPendencia.Text = (await s_AuxNFe.PendenciasNFCe(apps.StrConn)).ToString();

                ListViewMenu.SelectedIndex = 0;
                ListViewMenu.Focus();

                GridMenuLateral.Width = 300;
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Client or CPF can be added only when a note exists, meaning id_nfe is above 0.
            if (id_nfe > 0)
                AddClientOuCPFnaNota();

        }

        private void ItemHome_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AbreAsPendencias();
        }

        /// <summary>
        /// Opens pending sales of type "V". On confirmation the chosen note is loaded; on cancel
        /// with no grid selection id_nfe goes back to 0. The pending count is refreshed in both
        /// cases.
        /// </summary>
        private async void AbreAsPendencias()
        {
            NFCePendencias windows = new NFCePendencias() { Owner = this.Owner };
            windows.TipoBusca("V");

            if (windows.ShowDialog() == true)
            {
                await CarregaNFCeEscolhida();
            }
            else
            {
                if (GridProduto.SelectedIndex == -1)
                {
                    id_nfe = 0;
                }
            }

            txtPendencia.Text = (await s_AuxNFe.PendenciasNFCe(apps.StrConn)).ToString();
        }





        /// <summary>
        /// Loads the note in apps.id_nfe into id_nfe: its items, the header fields, the totals and
        /// the payment screen state. An empty CPF shows the mask placeholder. The method always
        /// returns true.
        /// </summary>
        private async Task<bool> CarregaNFCeEscolhida()
        {
            ListOpcaoPag.SelectedIndex = -1;
            id_nfe = apps.id_nfe;

            GridProduto.ItemsSource = await s_NFeProduto.ListaNFeProduto(StrCnn, id_nfe.ToString(), "ID_NFE", 0, "", "");

            await sNfeCab.ListaNFeCab(StrCnn, "ID", id_nfe.ToString());
            foreach (ViewModel.classNFeCabecalho ncab in sNfeCab.ListNFeCab)
            {
                data_emissao = ncab.data_emissao;

                if (!ncab.dest_cnpj_cpf.Equals(""))
                    edtCpf.Text = ncab.dest_cnpj_cpf;
                else
                    edtCpf.Text = "___.___.___-__";

                if (!ncab.dest_email.Equals(""))
                    edtEmail.Text = ncab.dest_email;
                else
                    edtEmail.Text = "";

                // Header discount and other charges are formatted with the thread's current
                // culture, not cultura.
                edtDescTotal.Text = String.Format("{0:C2}", ncab.tot_vdesc);
                edtAcrecimo.Text = String.Format("{0:C2}", ncab.tot_voutros);
            }

            if (GridProduto.ItemsSource != null)
            {
                if (GridProduto.Items.Count > 0)
                {
                    GridProduto.SelectedIndex = 0;
                }
            }

            // Closes the side menu, since this loader is mostly reached from it.
            GridMenuLateral.Width = 0;

            await rTotais();

            // In "caixa" mode the payment screen is kept and payments are loaded. In other modes
            // it is hidden and the barcode field gets focus.
            if (!pdv_modo.Equals("caixa"))
            {
                TelaCobanca.Visibility = Visibility.Hidden;
                edtBarra.SelectAll();
                edtBarra.Focus();
            }
            else
                await CarregaPagamentos();

            return true;
        }

        private void ItemOrcamento_MouseUp(object sender, MouseButtonEventArgs e)
        {
            BuscaOrcamentos();
        }

        /// <summary>
        /// Loads a chosen quote like CarregaNFCeEscolhida, but also sets TipoOperacao to "O" and
        /// appends " - Orçamento" to the title once. If the header's pdv_tipo is "V", it switches
        /// back to sale and removes that suffix. It does not select the first row or focus the
        /// barcode field.
        /// </summary>
        private async void BuscaOrcamentos()
        {
            NFCePendencias windows = new NFCePendencias() { Owner = this.Owner };
            windows.TipoBusca("O");

            if (windows.ShowDialog() == true)
            {
                ListOpcaoPag.SelectedIndex = -1;
                id_nfe = apps.id_nfe;

                TipoOperacao = "O";
                if (!NomeFantasia.Text.Contains("Orçamento")) NomeFantasia.Text += " - Orçamento";
                GridProduto.ItemsSource = await s_NFeProduto.ListaNFeProduto(StrCnn, id_nfe.ToString(), "ID_NFE", 0, "", "");

                await sNfeCab.ListaNFeCab(StrCnn, "ID", id_nfe.ToString());
                foreach (ViewModel.classNFeCabecalho ncab in sNfeCab.ListNFeCab)
                {
                    data_emissao = ncab.data_emissao;

                    if (!ncab.dest_cnpj_cpf.Equals(""))
                        edtCpf.Text = ncab.dest_cnpj_cpf;
                    else
                        edtCpf.Text = "___.___.___-__";

                    if (!ncab.dest_email.Equals(""))
                        edtEmail.Text = ncab.dest_email;
                    else
                        edtEmail.Text = "";

                    if (ncab.pdv_tipo.Equals("V"))
                    {
                        TipoOperacao = "V";
                        string a = NomeFantasia.Text.Replace(" - Orçamento", "");
                        NomeFantasia.Text = a;
                    }

                    edtDescTotal.Text = String.Format("{0:C2}", ncab.tot_vdesc);
                    edtAcrecimo.Text = String.Format("{0:C2}", ncab.tot_voutros);
                }

                GridMenuLateral.Width = 0;

                await rTotais();

                if (!pdv_modo.Equals("caixa")) TelaCobanca.Visibility = Visibility.Hidden; else await CarregaPagamentos();
            }
        }

        private void ItemMostrXML_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AbrirXML();
        }

        /// <summary>
        /// Runs only when imgMostXML is tagged "A". The file path is PathMeusDocumentos, then the
        /// recipient name, a backslash, the access key and ".xml". One browser dialog opens for
        /// each header row returned.
        /// </summary>
        private async void AbrirXML()
        {
            if (imgMostXML.Tag.Equals("D"))
                return;

            GridMenuLateral.Width = 0;
            TelaCobanca.Visibility = Visibility.Hidden;
            ListOpcaoPag.SelectedIndex = -1;

            await sNfeCab.ListaNFeCab(StrCnn, "ID", id_nfe.ToString());
            foreach (ViewModel.classNFeCabecalho cab in sNfeCab.ListNFeCab)
            {
                string Caminho = PathMeusDocumentos + cab.dest_razao_social + "\\" + cab.chave_nfe + ".xml";

                SSL_WebBrowser windows = new SSL_WebBrowser() { Owner = this.Owner };
                windows.txtAjuda.Visibility = Visibility.Hidden;
                windows.Browser.Source = new Uri(Caminho);

                if (windows.ShowDialog() == true)
                {

                }
            }
        }

        private void ItemArtFecha_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the cash opening or closing routine from the side menu item.
            AberturaOuFechamentoCaixa();
        }
    }
}
