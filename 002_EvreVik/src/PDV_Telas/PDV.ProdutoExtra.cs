/*
 * Partial PDV window code that handles the operator login, numeric-only entry fields, extra
 * products attached to a sale item, and the Pix QR code panel. Extra products are chosen with a
 * product dialog and a quantity dialog, stored against the selected sale item, then shown in that
 * item's row details grid. The details grid only appears after WPF builds the row details, so a
 * short one-shot timer fills it later. Whichever row was last expanded is kept in the shared field
 * row, and the context menu, copy and delete handlers search that row for its inner DataGrid.
 * CriaPix builds the Pix payload through URL.URLPIX, draws it as a QR image, and shows GridPix.
 */
using EvreVik.Custom_Dialog;
using EvreVik.Enumeradores;
using EvreVik.PDV_Telas.ClassesAux;
using EvreVik.Properties;
using EvreVik.Selects;
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ViewModel;

namespace EvreVik.PDV_Telas
{
    public partial class PDV : Window
    {
        private void edtCpf_KeyUp(object sender, KeyEventArgs e)
        {
            // Backspace leaves right away, so a separator the user deletes is not added back on
            // the next key release.
            if (e.Key == Key.Back)
            {
                return;
            }
            else
            {
                // Enter moves focus like Tab. The mask check below still runs after either key.
                if (e.Key == Key.Return)
                {
                    var uie = sender as UIElement;
                    uie?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                if (e.Key == Key.Tab)
                {
                    var uie = sender as UIElement;
                    uie?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                // Adds a separator when the text reaches a fixed length. For example "12" becomes
                // "12.", "12.345" becomes "12.345.", "12.345.678" gets "/", and "12.345.678/0001"
                // gets "-". The caret is then moved to the end so typing carries on after the
                // separator.
                if (edtCpf.Text.Length == 2)
                {
                    edtCpf.Text = edtCpf.Text + ".";
                    edtCpf.Select(edtCpf.Text.Length, 0);
                }
                else if (edtCpf.Text.Length == 6)
                {
                    edtCpf.Text = edtCpf.Text + ".";
                    edtCpf.Select(edtCpf.Text.Length, 0);
                }
                else if (edtCpf.Text.Length == 10)
                {
                    edtCpf.Text = edtCpf.Text + "/";
                    edtCpf.Select(edtCpf.Text.Length, 0);
                }
                else if (edtCpf.Text.Length == 15)
                {
                    edtCpf.Text = edtCpf.Text + "-";
                    edtCpf.Select(edtCpf.Text.Length, 0);
                }
            }
        }

        private void edtCpf_KeyDown(object sender, KeyEventArgs e)
        {
            // Only top-row digits, keypad digits and Backspace reach the box. Every other key,
            // including a separator typed by hand, is marked handled and dropped, so the
            // separators come only from edtCpf_KeyUp.
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Back)
            {
                e.Handled = false;
            }
            else e.Handled = true;
        }

        private void EdtNumCaixa_KeyDown(object sender, KeyEventArgs e)
        {
            // Same digit-only filter as edtCpf_KeyDown: keys other than digits and Backspace are
            // swallowed.
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Back)
            {
                e.Handled = false;
            }
            else e.Handled = true;
        }

        /// <summary>
        /// Chama login do Pdv, FAZ A IDENTIFICAÇÃO DO OPERADOR DE CAIXA E CARREGA A PERMISSÃO DE DESCONTO
        /// </summary>
        private async void BtnOKSenha_Click(object sender, RoutedEventArgs e)
        {
            // The password is hashed with s_user.MD5 before the lookup, so the query compares
            // hashes and never the typed text.
            SelectSenha s_user = new SelectSenha();
            await s_user.ListaUsuarioSenha(SharedVariables.apps.StrConn, s_user.MD5(edSenhaAtual.Password.Trim()), edtUser.Text.Trim());

            // Login succeeds only when exactly one user row matches. Zero rows, more than one row,
            // or a null list all go to the error message.
            if (s_user.ListUsuarioSenha != null && s_user.ListUsuarioSenha.Count == 1)
            {
                //EXISTE USUARIO COM ESSA SENHA, OBTEM ID DO USUARIO NA TABELA USARIO_PDV
                txtNomeOperador.Text = "Operador - " + new CultureInfo("pt-BR", false).TextInfo.ToTitleCase(edtUser.Text.Trim().ToLower());

                // The list holds a single entry here, so the loop just copies that user's id and
                // discount limits into the window state.
                foreach (classUsuarioSenha c in s_user.ListUsuarioSenha)
                {
                    SharedVariables.apps.id_user_pdv = c.id;

                    max_desc_venda = c.max_desc_venda;
                    max_desc_dia = c.max_desc_dia;
                    max_desc_mes = c.max_desc_mes;
                }

                // Loads the screen permissions for the logged-in PDV user. If several entries
                // carry the PDV_DESCONTO code, the last one decides whether the discount box is
                // editable.
                app.uPermissaoPDV = await sPermissao.ListaPermissaoTelas(SharedVariables.apps.StrConn, SharedVariables.apps.id_user_pdv);
                if (app.uPermissaoPDV != null)
                {
                    TipoPermicao = "PDV_DESCONTO";

                    foreach (PermissaoTelas c in app.uPermissaoPDV.Where(x => x.cod_tela.Equals(TipoPermicao)))
                    {
                        edtDescProd.IsReadOnly = !c.permissao; // se for true (tem permissão desativa o readonly)
                    }

                }

                // The credentials are cleared before the login panel is hidden, so reopening it
                // through Login() does not show the previous password.
                edtUser.Text = "";
                edSenhaAtual.Password = "";
                GridLogin.Visibility = Visibility.Hidden;

                AberturaFechamentoCaixa();
            }
            else
            {
                MessageBox.Show("O Nome de Usuário e/ou a Senha informada não confere!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edSenhaAtual.Focus();
                edSenhaAtual.SelectAll();
            }
        }

        private void BtnCancelSenha_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void TxtNomeOperador_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Login();
        }

        private void Login()
        {
            // Hides the shortcut, cash-opening and cash-status panels so the login grid is the
            // only one showing.
            Atalhos.Visibility = Visibility.Hidden;
            GridAberturaCaixa.Visibility = Visibility.Hidden;
            gridStatusCaixa.Visibility = Visibility.Hidden;
            GridLogin.Visibility = Visibility.Visible;

            // Fills in the last user name only when id_user is not -1.
            if (SharedVariables.apps.id_user != -1)
            {
                edtUser.Text = Settings.Default.ultimo_usuario;
            }
        }

        /// <summary>
        /// Adiciona Produto Extra
        /// </summary>
        private async void mnComplemento_Click(object sender, RoutedEventArgs e)
        {
            // An extra is always tied to a parent sale item, so nothing happens unless a row of
            // GridProduto is selected.
            classNFeProduto item = GridProduto.SelectedItem as classNFeProduto;
            if (item == null) return;

            Tabela_Produto TabelaDeProduto = new Tabela_Produto
            {
                Owner = Owner
            };

            TabelaDeProduto.Width = 900;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            // Sets up the product dialog as a fixed-size picker with an OK button, restricted to
            // PDV products, with the supplier filter turned on when pdv_hab_filtro_forne is set.
            TabelaDeProduto.BuscaApenProdPDV("P", BuscaPorCodigoBarra);

            TabelaDeProduto.DefineTipoTelaChamada("CUPOM_FISCAL");

            if (pdv_hab_filtro_forne)
            {
                TabelaDeProduto.chkProdForne.IsChecked = true;
                TabelaDeProduto.gridFiltrosForn.Visibility = Visibility.Visible;
            }

            if (GridProduto.Items.Count > 0)
                SharedVariables.apps.UsarNFCeOuNFeAtual = true;

            // Two dialogs must both return true: first the product pick, then the quantity. The
            // quantity comes back through SharedVariables.apps.DialogValor.
            if (TabelaDeProduto.ShowDialog() == true)
            {
                EntradaValores windows = new EntradaValores()
                {
                    Owner = Owner
                };
                windows.Icon.Tag = "Q";
                windows.edtValor.FormatString = "N2";
                windows.Title = "Adicionando um produto extra";
                windows.txtEntrada.Text = $"Informe a quantidade que deseja...";
                windows.Topmost = true;

                if (windows.ShowDialog() == true)
                {
                    // One nfe_produto_extra row is inserted for each product in app.Produto. Each
                    // row stores the parent item's id_nfe, the parent id as id_pai, and the
                    // quantity passed through Aux.ReplaceVirgula.
                    foreach (var c in app.Produto)
                    {
                        string SQL = "insert into nfe_produto_extra (id_nfe, id_pai, id_prod, qtd) values ('" + item.id_nfe.ToString() +
                            "','" + item.id.ToString() + "'," +
                            "'" + c.id_prod.ToString() + "','" + Aux.ReplaceVirgula(SharedVariables.apps.DialogValor.ToString()) + "');";
                        bool Result = await Update.ExcSql(SharedVariables.apps.StrConn, SQL);
                        // Stock is lowered and the totals recalculated only after the insert
                        // succeeds. A failed insert skips both steps for that product.
                        if (Result)
                        {

                            decimal valorTotal = c.valor_venda * SharedVariables.apps.DialogValor;

                            //CALCULA O ESTOQUE
                            await SubtraiEstoque(c.id_prod, SharedVariables.apps.DialogValor, c.ax_padrao, id_nfe); //Altera o estoque com a compra

                            await RecalculaTotais(); //CALCULA IMPOSTOS DE NOVO
                        }


                    }
                }

            }
        }

        #region CRIA PIX

        private async void CriaPix(decimal Valor, int id_banco_contas, string Local = "Dialogo")
        {
            try
            {
                PixValor = Valor;

                // An id of 0 means no account was given, so the first configured Pix account is
                // used. With none configured it returns; the warning is shown only when called
                // from the menu ("Menu").
                if (id_banco_contas == 0)
                {
                    if (sPix.ListAuxPixPDV != null && sPix.ListAuxPixPDV.Count > 0)
                    {
                        foreach (var c in sPix.ListAuxPixPDV)
                        {
                            id_banco_contas = c.id_banco_contas;
                            break;
                        }
                    }
                    else
                    {
                        if (Local.Equals("Menu")) MessageBox.Show("Você não configurou uma conta com os dados do PIX", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                //Verifica se existe mais de uma conta para emissão de pix e se ele não existe
                if (sPix.ListAuxPixPDV != null)
                {
                    // Reached with id 0 only when the chosen account itself has id 0. With more
                    // than one account the payment is then refused.
                    if (sPix.ListAuxPixPDV.Count() > 1 && id_banco_contas == 0)
                    {
                        MessageBox.Show("Esse pagamento por Pix não é mais válido! Exclua ele e crie um novo pagamento.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return; // Saia caso haja mais de uma conta e não conseguiu localizar uma conta
                    }
                }

                // The QR image is 300x300 with no margin.
                ZXing.BarcodeWriter barcodeWriter = new ZXing.BarcodeWriter();
                barcodeWriter.Format = ZXing.BarcodeFormat.QR_CODE;
                barcodeWriter.Options = new ZXing.Common.EncodingOptions
                {
                    Height = 300,
                    Width = 300,
                    Margin = 0
                };

                txtPixValor.Text = "Valor do Pagamento " + string.Format("{0:C2}", Valor);


                // The account id is saved in shared state so that btnFecharPix_Click and
                // mnMostrarQrcode_Click later use the same account.
                SharedVariables.apps.id_banco_contas = id_banco_contas;
                await sPix.BuscaDadosPixIdContas(SharedVariables.apps.StrConn, id_banco_contas);

                foreach (var c in sPix.ListDadosPix)
                {
                    ChavePix = c.chave.Trim();
                    txtChavePix.Text = "Chave Pix: " + c.chave;

                    // The note sent with the payload is the sale id and the issuer's trade name
                    // joined by a hyphen, for example "1520-Loja".
                    string obs = id_nfe + "-" + emi_xfantasia;

                    PIX = await URL.URLPIX(c, Aux.ReplaceVirgula(Valor.ToString()), obs);

                    // The bitmap is disposed once it has been converted into an image source for
                    // imgPIX. If several Pix data rows come back, the last one stays on screen.
                    using (var bitmap = barcodeWriter.Write(PIX))
                    {
                        imgPIX.Source = auxFoto.ConvertBitmap(bitmap);
                    }

                    GridPix.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // Errors are not shown to the operator; they are only passed to email.EnviaErro.
                email.EnviaErro("CriaPix()", ex.ToString());
            }
        }
        #endregion

        #region IMPRIMIR PEDIDO
        private async void mnImpPedCz_Click(object sender, RoutedEventArgs e)
        {
            ImprimePedidoCozinha Imp = new ImprimePedidoCozinha();
            // If printing to the kitchen fails, the printer setup for this cash register opens,
            // and printing is tried once more only if that dialog is confirmed.
            bool Result = await Imp.ImprimeNaCosinha(id_nfe, idDoCaixa);

            if (!Result)
            {
                ConfigImpressoraPDV windows = new ConfigImpressoraPDV(idDoCaixa)
                {
                    Owner = Owner
                };
                if (windows.ShowDialog() == true)
                {
                    await Imp.ImprimeNaCosinha(id_nfe, idDoCaixa);
                }

            }
        }
        #endregion

        #region VIEW PRODUTO EXTRA NFCe

        private async void RowDoubleClick(object sender, RoutedEventArgs e)
        {
            // Expanding a row is only allowed for the restaurant/bar and pizzeria business types.
            if (SharedVariables.apps.TipoComercio != (int)ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete && SharedVariables.apps.TipoComercio != (int)ClassEnum.tipo_comercio.Pizzaria) return; //somente quando for tablet

            // Ocultar a linha anterior
            if (row != null)
            {
                // The row expanded before is always collapsed first. Double-clicking that same
                // item again returns here, so a second double-click closes the details.
                var NewRow = (DataGridRow)sender;
                var NewItem = NewRow.DataContext as classNFeProduto;
                
                var AnteriorItem = row.DataContext as classNFeProduto;
                row.DetailsVisibility = Visibility.Collapsed;
                row = null;

                if (AnteriorItem != null)
                {
                    if (AnteriorItem.id == NewItem.id) return;
                }
            }

            row = (DataGridRow)sender;
            classNFeProduto item = row.DataContext as classNFeProduto;
            if (item == null) return;

            // Toggles the new row's details. The extras are fetched whether the row ended up open
            // or closed.
            row.DetailsVisibility = row.DetailsVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;


            await sProdExtra.BuscaExtraProdNFCe(SharedVariables.apps.StrConn, item.id_nfe, item.id);

            if (row.DetailsVisibility == Visibility.Visible)
            {
                // The inner DataGrid does not exist in the visual tree until WPF lays out the row
                // details, so binding is delayed by a 10 ms timer instead of done here.
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimerProdExtra_Tick);
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
                dispatcherTimer.Start();
            }

        }

        private void dispatcherTimerProdExtra_Tick(object sender, EventArgs e)
        {
            // Stopped on the first tick, so the binding runs once per expansion.
            dispatcherTimer.Stop();

            var childGrid = FindVisualChildren<DataGrid>(row);

            try
            {
                foreach (var child in childGrid)
                {
                    // The shared extras list is assigned to every DataGrid inside the expanded
                    // row, then refreshed. Exceptions are ignored.
                    child.ItemsSource = sProdExtra.ListExtraProdNFCe;
                    child.Items.Refresh();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that yields every descendant of type T, nested
        /// ones included. Nothing is yielded for a null root.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(FrameworkElement depObj) where T : FrameworkElement
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = (FrameworkElement)VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }


        private void GridProdutoExtra_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                var childGridX = FindVisualChildren<DataGrid>(row);

                foreach (var child in childGridX)
                {
                    // The header of the first menu item is renamed after the clicked column, for
                    // example a column "descricao" gives "Copiar Descricao...". Any failure, such
                    // as there being no current cell, is ignored.
                    MenuItem m = (MenuItem)child.ContextMenu.Items.GetItemAt(0);
                    m.Visibility = Visibility.Visible;
                    String nomeColuna = child.CurrentCell.Column.Header.ToString();
                    var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                    var textInfo = cultureInfo.TextInfo;
                    m.Header = "Copiar " + textInfo.ToTitleCase(nomeColuna) + "...";
                }
            }
            catch (Exception)
            {

            }
        }

        private void GridProdutoExtra_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            DataGrid gridExtra = (DataGrid)sender;
            // Scrolling is handed to mouse.PreviewMouseWheel together with the inner grid.
            mouse.PreviewMouseWheel(gridExtra, e);
        }

        private void MnCopiarProd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var childGrid = FindVisualChildren<DataGrid>(row);

                foreach (var child in childGrid)
                {
                    // Copies the text of the current cell of the selected extra. This works only
                    // when the cell content is a TextBlock. Clipboard errors are ignored, and the
                    // method returns when there is no selection.
                    ClassProdutoExtraNFCe item = child.SelectedItem as ClassProdutoExtraNFCe;
                    if (item == null) return;

                    int Coluna = child.CurrentCell.Column.DisplayIndex;
                    if (Coluna < 0) return;
                    string tt = (child.CurrentCell.Column.GetCellContent(item) as TextBlock).Text;
                    try
                    {
                        Clipboard.SetDataObject(tt);
                    }
                    catch (Exception)
                    {

                    }

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Chama tela de detalhes do produto selecionado
        /// </summary>
        private void mnDetalheAbreProd_Click(object sender, RoutedEventArgs e)
        {
            var dependencyObject = (MenuItem)sender;
            var itemMenus = (ContextMenu)dependencyObject.Parent;
            // The grid is found through the context menu's PlacementTarget rather than the shared
            // row, and the item comes from the first selected cell.
            var alvo = (DataGrid)itemMenus.PlacementTarget;
            ClassProdutoExtraNFCe item = (ClassProdutoExtraNFCe)alvo.SelectedCells[0].Item;

            // The product id is passed to AbreCadastro through shared state.
            SharedVariables.apps.id_produto = item.id_prod;
            AbreCadastro(false);
        }

        /// <summary>
        /// Exclui Produto Extra
        /// </summary>
        private async void mnExcluirProdExtra_Click(object sender, RoutedEventArgs e)
        {
            classNFeProduto itemPai = GridProduto.SelectedItem as classNFeProduto;
            if (itemPai == null) return;

            // Deleting needs both a selected parent item and a pass from
            // VerificaSePodeExcluirProduto.
            bool TemPermicao = VerificaSePodeExcluirProduto();
            if (TemPermicao)
            {
                var childGrid = FindVisualChildren<DataGrid>(row);

                foreach (var child in childGrid)
                {
                    ClassProdutoExtraNFCe item = child.SelectedItem as ClassProdutoExtraNFCe;
                    if (item == null) break;


                    if (item != null)
                    {
                        MessageBoxResult result = MessageBox.Show("Deseja apagar este produto? \r\n\r\n" + item.codigo_prod + " - " + item.descricao, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        switch (result)
                        {
                            // For stock-controlled products, a stock movement for the extra's
                            // quantity is recorded before the row is deleted.
                            case MessageBoxResult.Yes: //Yes

                                //Exlcui produto no ESTOQUE(APENAS SE FOR A PRODUTO)
                                if (item.controlar_estoque)
                                    await movEstoque.InsertEstoqueMovimentos(StrCnn, "E", "S", item.id_prod, item.qtd, item.ax_padrao, "DEVOLUÇÃO NO ESTOQUE EXCLUSÃO ITEM NFCE", SharedVariables.apps.id_user_pdv, "NFE", item.id_nfe);

                                //PARA NFE PROD
                                bool ExcPordExtra = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_produto_extra where id='" + item.id.ToString() + "';");

                                // The local list, the totals and the grid are updated only when
                                // the database delete succeeds. The details are collapsed once no
                                // extras are left.
                                if (ExcPordExtra)
                                {
                                    sProdExtra.ListExtraProdNFCe.Remove(item);

                                    await RecalculaTotais();//FUNÇÃO PARA RECALCULO DE IMPOSTOS E BASE DE CALCULO DOS IMPOSTOS

                                    if (child.Items.Count == 0)
                                        row.DetailsVisibility = Visibility.Collapsed;

                                    child.Items.Refresh();
                                }

                                break;
                            default:
                                break;
                        }
                    }


                }
            }
        }

        #endregion

        #region FUNÇÔES PIX

        private void btnImpPix_Click(object sender, RoutedEventArgs e)
        {
            //VALIDA QUAL IMPRESSORA VAI IMPRIMIR
            ClassImprimeQRCodePix Imp = new ClassImprimeQRCodePix();

            // VerificaSeTemMaisDeUmaImpressora is called first, and then the print goes only to
            // the printer whose id matches SharedVariables.apps.id_impressora.
            VerificaSeTemMaisDeUmaImpressora();

            foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
            {
                Imp.ImprimeQRCodePix(PIX, PixValor, c.nome_impressora, c.tipo_papel, c.id);
            }

        }

        private void btnFecharPix_Click(object sender, RoutedEventArgs e)
        {
            GridPix.Visibility = Visibility.Hidden;
            // Clearing the image source drops the QR bitmap when the panel closes.
            imgPIX.Source = null;

            //Aqui ele valida se teve pagamento efetuado é coloca flg_consulta_pix como false
            foreach (var c in sPix.ListAuxPixPDV.Where(x => x.flg_consulta_pix == true && x.id_banco_contas == SharedVariables.apps.id_banco_contas))
            {
                pix.VerificaSeTevePagamento(c);
            }
        }

        private void mnMostrarQrcode_Click(object sender, RoutedEventArgs e)
        {
            Pagamentos item = GridPagamentos.SelectedItem as Pagamentos;
            if (item == null) return;

            // Rebuilds the QR for the selected payment's value using the last Pix account. "Menu"
            // makes a missing account setup show a warning instead of failing silently.
            CriaPix(item.Valor, SharedVariables.apps.id_banco_contas, "Menu");
        }


        #endregion
    }
}
