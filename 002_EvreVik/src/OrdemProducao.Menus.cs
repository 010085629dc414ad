/*
 * Implements the order-production window's context menus and popups for orders, their products,
 * their material demand and report choices; all actions run against the database through
 * `SharedVariables.apps.StrConn`. Removing a product from an order reverses its material demand,
 * its stock movements and its reserved stock before it either deletes the product or flags it as
 * cancelled. The two context-menu handlers enable or disable each menu item from the selected
 * order's `fase_pcp` and `fase_pedido` phases. Each enable or disable also writes a matching "A"
 * or "D" into the menu image's `Tag`. Demand actions reopen a dialog, reload
 * `s_PCP.ListDemandaOrdem` and reselect the edited row. The purchase-request popup shares
 * `IdProdCompra` and `forn_padrao` between the handler that fills it and `TelaDeCompra`, which
 * sends it.
 */
using Dropbox.Api;
using Dropbox.Api.Files;
using EvreVik.Custom_Dialog;
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Mime;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ServiceModel.Channels;
using ViewModel;

using System.Globalization;
using EvreVik.Selects;
using System.Windows.Documents;
using System.Threading;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para OrdemProducao.xaml
    /// </summary>
    public partial class OrdemProducao : Window
    {
        #region Botões de Menu

        #region MenuOrdemSplitButton

        /// <summary>
        /// Needs both a selected product in `GridProduto` and a selected order in `GridCliente`,
        /// otherwise it does nothing. Orders whose `fase_pedido` is above 1 can only have the
        /// product cancelled; the others have it deleted. In both paths, if `fase_pcp` is 3 or
        /// more, the product's material demand, stock movements and reserved stock are reversed
        /// first.
        /// </summary>
        private async void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            object ItemDrv = GridProduto.SelectedItem;
            classPedidoProdCliente Item = ItemDrv as classPedidoProdCliente;
            if (Item == null) return;

            ItemDrv = GridCliente.SelectedItem;
            classOrcamentoPedido ItemPedido = ItemDrv as classOrcamentoPedido;
            if (ItemPedido == null) return;

            // Example: `fase_pedido` "2" gives 2 > 1, so this branch only flags the product as
            // cancelled and leaves the row in the list.
            if (Aux.StringToInt(ItemPedido.fase_pedido) > 1)
            {
                MessageBoxResult result = MessageBox.Show("Um produto de uma Ordem de Produção gerada através de um Pedido de Compra" +
                                                          " só pode ser excluído pelo setor Comercial.\r\n\r\n Você pode apenas cancelar a" +
                                                          " produção deste item.\r\n\r\nDeseja realmente cancelar a produção deste item? Ele" +
                                                          " será cancelado e sua demanda excluida.", 
                                                          "SSL - Info",
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                    {
                        //Atualizando a demanda dos materiais não utilizados
                        CarregaProgresBar.Visibility = System.Windows.Visibility.Visible;

                        // Below phase 3 no demand or stock was recorded for the order, so only the
                        // cancelled flag further down is written.
                        if (Aux.StringToInt(ItemPedido.fase_pcp) >= 3)
                        {
                            Composicao op = new Composicao();
                            // Loads the first level of the product's structure, so each returned
                            // component carries the quantity that was added to demand for it.
                            List<classEstrutura> Nivel_1 = await op.Nivel_1(SharedVariables.apps.StrConn, Item.id_prod, true);

                            foreach (classEstrutura eItem in Nivel_1)
                            {
                                // Subtracts the component quantity from this order's demand row
                                // for that component. Example: demand qty 10 with a component qty
                                // 4 leaves 6. A row that drops to exactly 0 is removed by the
                                // delete further down.
                                await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_demanda set qtd = (qtd - " +
                                                                                  eItem.qtd + ") where id_pedido ='" + Item.id_pedido +
                                                                                  "' and id_prod = '" + eItem.id_prod + "'");

                                // Only stock-controlled components get the pair of "S" and "E"
                                // movements. The first movement passes a fixed 2 and the second
                                // passes the component's own `ax_padrao`. A failed movement is
                                // only written to the local SQLite error log with `ErrosSQL`, and
                                // the loop continues.
                                if (eItem.controlar_estoque)
                                {
                                    //Cancelando op
                                    if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S",
                                        eItem.id_prod, eItem.qtd, 2, "ORDEM PRODUCAO CANCELAMENTO DE PRODUTO",
                                        SharedVariables.apps.id_user, "OP", Item.id_pedido))
                                    {
                                        SQLite.InsertLogErroOP(Item.id_pedido, SharedVariables.apps.ErrosSQL);
                                    }

                                    if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S",
                                        eItem.id_prod, eItem.qtd, eItem.ax_padrao, "ORDEM PRODUCAO CANCELAMENTO DE PRODUTO",
                                        SharedVariables.apps.id_user, "OP", Item.id_pedido))
                                    {
                                        SQLite.InsertLogErroOP(Item.id_pedido, SharedVariables.apps.ErrosSQL);
                                    }
                                }
                            }

                            //Fazendo estorno de estoque

                            await s_PCP.ListaEstoqueReservado(SharedVariables.apps.StrConn, ItemPedido.id_pedido);
                            // The reserved-stock list is reloaded for this order first, so only
                            // its current reservations for stock-controlled products are reversed.
                            foreach (classEstoqueReservado EstoqueReservado in s_PCP.ListEstoqueReservado
                                .Where(x => x.controlar_estoque))
                            {
                                await inEstoque.EstornoEstoqueReservadoOrdem(SharedVariables.apps.StrConn, 
                                    EstoqueReservado.id_prod, EstoqueReservado.qtd,
                                    EstoqueReservado.ax_padrao, EstoqueReservado.id_pedido, 
                                    SharedVariables.apps.id_user, EstoqueReservado.producao_auxiliar);    
                            }

                            //Deletanto demanda zerada
                            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_demanda where qtd = '0'");

                            //Atualizando demanda do pedido

                            await s_PCP.ListaDemandaOrdem(SharedVariables.apps.StrConn, ItemPedido.id_pedido);

                            // Rebinds the demand grid from the reloaded list, keeping rows with no
                            // structure of their own or with `ax_padrao` 3. This is the same
                            // filter the other demand handlers use.
                            GridDemanda.ItemsSource = s_PCP.ListDemandaOrdem.Where(x => !x.contem_estrutura || x.ax_padrao == 3);
                        }

                        // The product row stays in `pedido_prod_cliente` and is only flagged with
                        // 'T' in `cancelado_ordem`.
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set cancelado_ordem = 'T' where id ='" + Item.id + "'");

                        // Sets the flag on the bound object as well and refreshes the grid, so the
                        // display matches the database without a reload.
                        Item.cancelado_ordem = true;
                        GridProduto.Items.Refresh();

                        // Hides the progress bar here because this path leaves the switch without
                        // reaching a shared hide step.
                        CarregaProgresBar.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }
                    // Choosing No returns before any change; the progress bar was never shown in
                    // this path.
                    case MessageBoxResult.No:
                    {
                        return;
                    }
                }
            }
            else
            {
                #region Excluindo Item de uma Ordem registrada no sistema
                // Same reversal as the cancel path, but the product is then physically deleted.
                if (Aux.StringToInt(ItemPedido.fase_pcp) >= 3)
                {
                    //Atualizando a demanda dos materiais não utilizados
                    CarregaProgresBar.Visibility = System.Windows.Visibility.Visible;

                    Composicao op = new Composicao();
                    List<classEstrutura> Nivel_1 = await op.Nivel_1(SharedVariables.apps.StrConn, Item.id_prod, true);

                    foreach (classEstrutura eItem in Nivel_1)
                    {
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_demanda set qtd = (qtd - " +
                                                                          eItem.qtd + ") where id_pedido ='" + Item.id_pedido +
                                                                          "' and id_prod = '" + eItem.id_prod + "'");

                        if (eItem.controlar_estoque)
                        {
                            // The movement description embeds the order number padded to five
                            // digits. Example: order 42 becomes "ORDEM PRODUCAO 00042 EXCLUSAO DE
                            // PRODUTO".
                            if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S",
                                eItem.id_prod, eItem.qtd, 2, "ORDEM PRODUCAO " + Item.id_pedido.ToString("00000") +
                                                             " EXCLUSAO DE PRODUTO",
                                SharedVariables.apps.id_user, "OP", Item.id_pedido))
                            {
                                SQLite.InsertLogErroOP(Item.id_pedido, SharedVariables.apps.ErrosSQL);
                            }

                            if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S",
                                eItem.id_prod, eItem.qtd, eItem.ax_padrao,
                                "ORDEM PRODUCAO " + Item.id_pedido.ToString("00000") + " EXCLUSAO DE PRODUTO",
                                SharedVariables.apps.id_user, "OP", Item.id_pedido))
                            {
                                SQLite.InsertLogErroOP(Item.id_pedido, SharedVariables.apps.ErrosSQL);
                            }
                        }
                    }

                    //Fazendo estorno de estoque

                    await s_PCP.ListaEstoqueReservado(SharedVariables.apps.StrConn, ItemPedido.id_pedido);
                    foreach (classEstoqueReservado EstoqueReservado in s_PCP.ListEstoqueReservado.Where(x => x.controlar_estoque))
                    {
                        await inEstoque.EstornoEstoqueReservadoOrdem(SharedVariables.apps.StrConn, EstoqueReservado.id_prod,
                            EstoqueReservado.qtd, EstoqueReservado.ax_padrao, EstoqueReservado.id_pedido, SharedVariables.apps.id_user,
                            EstoqueReservado.producao_auxiliar);
                    }

                    //Deletanto demanda zerada
                    await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_demanda where qtd = '0'");

                    //Atualizando demanda do pedido

                    await s_PCP.ListaDemandaOrdem(SharedVariables.apps.StrConn, ItemPedido.id_pedido);

                    GridDemanda.ItemsSource = s_PCP.ListDemandaOrdem.Where(x => !x.contem_estrutura || x.ax_padrao == 3);

                    // Deletes the row, then removes the same object from
                    // `s_pedido.ListPedidoProduto`, so the count check below sees the list without
                    // it.
                    await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pedido_prod_cliente where id ='" + Item.id + "'");
                    s_pedido.ListPedidoProduto.Remove(Item);
                    GridProduto.Items.Refresh();

                    //Se for o último item, retorna pedido para digitação
                    if (s_pedido.ListPedidoProduto.Count == 0)
                    {
                        // When the last product is gone, the order goes back to phase 2. The
                        // in-memory phase and `Restaurar` are only applied if the database update
                        // reports success.
                        if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_cliente set fase_pcp = '2' where id_pedido = '" + ItemPedido.id_pedido + "'"))
                        {
                            ItemPedido.fase_pcp = "2";

                            Restaurar();
                        }
                    }
                }
                else
                {
                    // Below phase 3 there is nothing to reverse, so the product is deleted and the
                    // grid is rebuilt from a fresh query for the order.
                    CarregaProgresBar.Visibility = Visibility.Visible;
                    await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pedido_prod_cliente where id ='" + Item.id + "'");
                    GridProduto.ItemsSource = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, Item.id_pedido, 0);
                    GridProduto.Items.Refresh();
                }
                #endregion
            }
            // Hides the progress bar for every path that reaches the end of the method.
            CarregaProgresBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Searches the visual tree depth first and returns the first element of type `T` whose
        /// `Name` equals `childName`, or simply the first `T` when `childName` is null or empty. It
        /// recurses only into children that are not `T`, so a `T` with the wrong name is skipped
        /// along with everything beneath it. It returns null when `parent` is null or nothing
        /// matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;
            T foundChild = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                T childType = child as T;
                if (childType == null)
                {
                    foundChild = FindVisualChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    if (child is FrameworkElement frameworkElement && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }

        #endregion

        #region MenuOrdemProducao

        /// <summary>
        /// Runs before the order grid's menu opens and hides the whole menu when no order is
        /// selected. Example trace: `fase_pcp` "0" disables Alterar, Finalizar, Gerar Demanda and
        /// Excluir. "2" leaves Gerar Demanda and Excluir enabled. "3" enables Alterar and
        /// Finalizar, and the later check turns off Gerar Demanda. "4" also disables Finalizar.
        /// </summary>
        private void GridCliente_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            classOrcamentoPedido ItemDrv = GridCliente.SelectedItem as classOrcamentoPedido;
            if (ItemDrv == null)
            {
                gridMenuOrdem.Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                gridMenuOrdem.Visibility = Visibility.Visible;
            }

            //Bloqueando botões caso a fase PCP seja inferior à 3
            if (Aux.StringToInt(ItemDrv.fase_pcp) <= 2)
            {
                // Each `IsEnabled` change is paired with a `Tag` of "D" or "A" on the item's
                // image; keep the two in step when adding cases.
                mnDigitacao.IsEnabled = false; imgMDigitacao.Tag = "D";
                mnFinalizaProd.IsEnabled = false; imgFinalizaProd.Tag = "D";

                //Gerar Demanda
                if (Aux.StringToInt(ItemDrv.fase_pcp) == 0)
                {
                    mnGerarDemanda.IsEnabled = false; imgGerarDemanda.Tag = "D";
                }
                else
                {
                    mnGerarDemanda.IsEnabled = true; imgGerarDemanda.Tag = "A";
                }
            }
            else
            {
                //Alterar produção
                mnDigitacao.IsEnabled = true; imgMDigitacao.Tag = "A";

                //Finalilzar Produção
                if (Aux.StringToInt(ItemDrv.fase_pedido) >= 4 && ItemDrv.cancelado)
                {
                    // A cancelled order with `fase_pedido` 4 or more can no longer be finished,
                    // whatever its PCP phase.
                    imgFinalizaProd.Tag = "D";
                    mnFinalizaProd.IsEnabled = false;
                }
                else
                {
                    if (Aux.StringToInt(ItemDrv.fase_pcp) >= 4)
                    {
                        mnFinalizaProd.IsEnabled = false; imgFinalizaProd.Tag = "D";
                    }
                    else
                    {
                        mnFinalizaProd.IsEnabled = true; imgFinalizaProd.Tag = "A";
                    }
                }
            }

            //Excluir Ordem
            if (ItemDrv.fase_pcp.Equals("0"))
            {
                mnExcluirOrdem.IsEnabled = false; imgMnExcluir.Tag = "D";
            }
            else
            {
                mnExcluirOrdem.IsEnabled = true; imgMnExcluir.Tag = "A";
            }

            // Runs after the earlier branches and overrides any enable they made: demand cannot be
            // generated again once `fase_pcp` reaches 3.
            if (Aux.StringToInt(ItemDrv.fase_pcp) >= 3)
            {
                mnGerarDemanda.IsEnabled = false; imgGerarDemanda.Tag = "D";
            }

            // If any product of the loaded order already has a produced quantity above zero, the
            // production can no longer be altered, even in phase 3 or later.
            if (s_pedido.ListPedidoProduto != null)
            {
                foreach (classPedidoProdCliente itemProduto in s_pedido.ListPedidoProduto)
                {
                    if (itemProduto.qtd_produzida > 0)
                    {
                        mnDigitacao.IsEnabled = false; imgMDigitacao.Tag = "D";
                    }
                }
            }

            // When `QuebraProducao` is set, the finish item is hidden rather than disabled. This
            // method never sets it visible again.
            if (QuebraProducao) mnFinalizaProd.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Takes no event arguments and only acts while `Habilit` is true. For each entry of
        /// `ListClifor` it stores `id_clifor` and selects the carrier whose id equals the entry's
        /// `transportadorpadrao`, so with several entries the last one wins. A null entry returns
        /// at once and skips the e-mail reload.
        /// </summary>
        private async void cbxCliente_SelectionChanged()
        {
            if (Habilit)
            {
                foreach (classListClifor item in ListClifor)
                {
                    if (item == null) return;
                    id_clifor = item.id_clifor;

                    // Clears the carrier first, so no carrier stays selected when none matches the
                    // default.
                    cbxTrans.SelectedIndex = -1;
                    foreach (classListClifor item2 in s_transp.ListClifor)
                    {
                        if (item2.id_clifor == item.transportadorpadrao)
                        {
                            id_transp = item2.id_clifor;
                            cbxTrans.SelectedItem = item2;
                            break;
                        }

                    }
                }

                // Loads the e-mails of the chosen client for sector 14, the same sector used by
                // the e-mail dialog below.
                cbxEmail.ItemsSource = await s_Email.ListaEmailSetor(SharedVariables.apps.StrConn, id_clifor, 14);
            }
        }

        private void edtObs_KeyDown(object sender, KeyEventArgs e)
        {
            // Reads the whole rich-text content as plain text to count its characters.
            TextRange textRange = new TextRange(edtObs.Document.ContentStart, edtObs.Document.ContentEnd);
            string copytext = textRange.Text;

            // The check runs before the pressed key is applied, so a key is still accepted at
            // exactly 200 characters. Once the text exceeds 200, every key reaching this handler
            // is marked handled.
            if (copytext.Length > 200)
            {
                e.Handled = true;
            }
        }

        private void btnCalcQtd_Click(object sender, RoutedEventArgs e)
        {
            // The quantity popup only opens while the window is in editing mode.
            if (Habilit) edtQtd.IsOpen = true;
        }

        /// <summary>
        /// Publishes the current client through `SharedVariables.apps.id_clifor` before opening the
        /// e-mail dialog fixed to sector 14. The current e-mail selection is saved in `Lista` so it
        /// can be restored after the reload.
        /// </summary>
        private async void btnAddEmail_Click(object sender, RoutedEventArgs e)
        {
            SharedVariables.apps.id_clifor = id_clifor;
            cad_email CadEmail = new cad_email
            {
                Owner = Owner
            };

            Lista = new List<object>();
            Lista.Add(cbxEmail.SelectedItem);

            CadEmail.FixaSetor(14);
            // Closing the dialog without confirming leaves the list and selection untouched.
            if (CadEmail.ShowDialog() == false) return;

            cbxEmail.ItemsSource = await s_Email.ListaEmailSetor(SharedVariables.apps.StrConn, id_clifor, 14);
            // Reselects by `id_email`, because the reloaded list holds different objects from the
            // saved one. A null saved selection is skipped.
            foreach (classEmail item in s_Email.ListEmailSetor)
            {
                foreach (classEmail item2 in Lista)
                {
                    if (item2 == null) continue;
                    if (item.id_email == item2.id_email)
                    {
                        cbxEmail.SelectedItem = item;
                    }
                }
            }
        }
        #endregion

        #region MenuDemanda
        /// <summary>
        /// Runs before the demand grid's menu opens. The demand menu is hidden when no demand row
        /// is selected. The other items are then set from the selected order's phase and the row's
        /// cancelled flag.
        /// </summary>
        private void GridDemanda_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            #region gridMenuDemanda
            classDemanda item = GridDemanda.SelectedItem as classDemanda;
            if (item == null)
            {
                gridMenuDemanda.Visibility = Visibility.Hidden;
                return;
            }
            else
            {
                gridMenuDemanda.Visibility = Visibility.Visible;
            }
            #endregion

            #region gridMenu        
            classOrcamentoPedido ItemPed = GridCliente.SelectedItem as classOrcamentoPedido;
            // Without a selected order the method returns here, so the item states below keep
            // whatever values they had from the last opening.
            if (ItemPed == null) return;

            try
            {
                gridMenu.Visibility = Visibility.Visible;
                mnCopiarDemanda.Visibility = Visibility.Visible;

                // Throws when there is no current cell or column, and the catch then hides the
                // copy item. Example: header "quantidade" gives "Copiar Quantidade...".
                // `ToTitleCase` leaves words that are fully upper case unchanged.
                string header = GridDemanda.CurrentCell.Column.Header.ToString();

                CultureInfo cultInfo = Thread.CurrentThread.CurrentCulture;
                TextInfo textInfo = cultInfo.TextInfo;

                mnCopiarDemanda.Header = "Copiar " + textInfo.ToTitleCase(header) + "...";
            }
            catch (Exception)
            {
                mnCopiarDemanda.Visibility = Visibility.Collapsed;
            }

            // Phase "4" locks every demand change. Adding a product is allowed in any other phase,
            // whatever the state of the selected row.
            if (ItemPed.fase_pcp.Equals("4"))
            {
                mnCancelarItem.IsEnabled = false; imgCancelItem.Tag = "D";
                mnAddProduto.IsEnabled = false; imgAddProduto.Tag = "D";
                mnEditProduto.IsEnabled = false; imgEditProduto.Tag = "D";
                mnSubstituir.IsEnabled = false; imgSubstituir.Tag = "D";
            }
            else
            {
                if (!item.cancelado)
                {
                    //Itens que não estão cancelados
                    mnCancelarItem.IsEnabled = true; imgCancelItem.Tag = "A";
                    mnEditProduto.IsEnabled = true; imgEditProduto.Tag = "A";
                    mnSubstituir.IsEnabled = true; imgSubstituir.Tag = "A";
                }
                else
                {
                    //Itens que estão cancelados
                    mnCancelarItem.IsEnabled = false; imgCancelItem.Tag = "D";
                    mnEditProduto.IsEnabled = false; imgEditProduto.Tag = "D";

                    mnSubstituir.IsEnabled = false; imgSubstituir.Tag = "D";
                }

                mnAddProduto.IsEnabled = true; imgAddProduto.Tag = "A";
            }
            #endregion
        }

        /// <summary>
        /// Marks the selected demand row as cancelled. The in-memory flag and the stock steps only
        /// run if that database update reports success.
        /// </summary>
        private async void mnCancelarItem_Click(object sender, RoutedEventArgs e)
        {
            object ItemDrv = GridDemanda.SelectedItem;
            classDemanda item = ItemDrv as classDemanda;
            if (item == null) return;

            MessageBoxResult result = MessageBox.Show("Deseja cancelar a utilização deste item para está demanda?", "SSL - Info",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                {
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_demanda set cancelado ='T' where id_demanda = '" + item.id_demanda + "'"))
                    {
                        item.cancelado = true;
                        GridDemanda.Items.Refresh();

                        // For stock-controlled items, writes the same "S" and "E" movement pair as
                        // product removal, then reverses the reserved stock with `false` as the
                        // last argument. Each failure is only logged to SQLite, and the remaining
                        // steps still run.
                        if (item.controlar_estoque)
                        {
                            //Cancelando op
                            if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S",
                                item.id_prod, item.qtd, 2, "ORDEM PRODUCAO " + item.id_pedido.ToString("00000") +
                                                             " EXCLUSAO DE PRODUTO",
                                SharedVariables.apps.id_user, "OP", item.id_pedido))
                            {
                                SQLite.InsertLogErroOP(item.id_pedido, SharedVariables.apps.ErrosSQL);
                            }

                            if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S",
                                item.id_prod, item.qtd, item.ax_padrao, "ORDEM PRODUCAO " + item.id_pedido.ToString("00000") + " EXCLUSAO DE PRODUTO",
                                SharedVariables.apps.id_user, "OP", item.id_pedido))
                            {
                                SQLite.InsertLogErroOP(item.id_pedido, SharedVariables.apps.ErrosSQL);
                            }

                            if (!await inEstoque.EstornoEstoqueReservadoOrdem(SharedVariables.apps.StrConn, item.id_prod,
                                item.qtd, item.ax_padrao, item.id_pedido,
                                SharedVariables.apps.id_user, false))
                            {
                                SQLite.InsertLogErroOP(item.id_pedido, SharedVariables.apps.ErrosSQL);
                            }
                        }

                    }
                    break;
                }
                case MessageBoxResult.No: { break; }
            }
        }

        /// <summary>
        /// Keeps `id_demanda` before opening the dialog, because the reload below replaces the row
        /// objects. The row is then found again by id.
        /// </summary>
        private async void mnSubstituir_Click(object sender, RoutedEventArgs e)
        {
            object ItemDrv = GridDemanda.SelectedItem;
            classDemanda item = ItemDrv as classDemanda;
            if (item == null) return;

            int id_atual = item.id_demanda;
            
            DialogSubstituirProduto SubstituiProduto = new DialogSubstituirProduto();
            SubstituiProduto.Owner = Owner;
            SubstituiProduto.InfoQtd(item.id_demanda, item);

            if (SubstituiProduto.ShowDialog() == true)
            {
                await s_PCP.ListaDemandaOrdem(SharedVariables.apps.StrConn, item.id_pedido);

                GridDemanda.ItemsSource = s_PCP.ListDemandaOrdem.Where(x => !x.contem_estrutura || x.ax_padrao == 3);

                foreach (classDemanda drv in GridDemanda.ItemsSource)
                {
                    if (drv.id_demanda == id_atual)
                    {
                        GridDemanda.SelectedItem = drv;
                        GridDemanda.ScrollIntoView(drv);
                        GridDemanda.Focus();
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// After an insert, the reloaded grid is searched for the first row of this order whose
        /// product equals `SharedVariables.apps.id_produto`. If no row matches, nothing is
        /// selected.
        /// </summary>
        private async void mnAddProduto_Click(object sender, RoutedEventArgs e)
        {
            object ItemDrv = GridDemanda.SelectedItem;
            classDemanda item = ItemDrv as classDemanda;
            if (item == null) return;

            int id_pedido = item.id_pedido;

            IncluiEditaNovoProduto x = new IncluiEditaNovoProduto();
            x.Owner = Owner;
            x.Title = "Adicionar novo produto";
            x.TipoEditOuInsert("I", item.id_pedido, null);

            if (x.ShowDialog() == true)
            {
                await s_PCP.ListaDemandaOrdem(SharedVariables.apps.StrConn, item.id_pedido);

                GridDemanda.ItemsSource = s_PCP.ListDemandaOrdem.Where(c => !c.contem_estrutura || c.ax_padrao == 3);

                foreach (classDemanda drv in GridDemanda.ItemsSource)
                {
                    if (drv.id_pedido == id_pedido && drv.id_prod == SharedVariables.apps.id_produto)
                    {
                        GridDemanda.SelectedItem = drv;
                        GridDemanda.ScrollIntoView(drv);
                        GridDemanda.Focus();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the same dialog in "E" mode, reduced to 180 pixels high. It then reselects the
        /// edited row by its `id_demanda` after the reload.
        /// </summary>
        private async void mnEditProduto_Click(object sender, RoutedEventArgs e)
        {
            classDemanda item = GridDemanda.SelectedItem as classDemanda;
            if (item == null) return;

            int id_pedido = item.id_pedido;
            int id_demanda = item.id_demanda;

            IncluiEditaNovoProduto x = new IncluiEditaNovoProduto();
            x.Owner = Owner;
            x.Title = "Editar quantidade deste produto";
            x.TipoEditOuInsert("E", item.id_pedido, item);
            x.Height = 180;

            if (x.ShowDialog() == true)
            {

                await s_PCP.ListaDemandaOrdem(SharedVariables.apps.StrConn, item.id_pedido);

                GridDemanda.ItemsSource = s_PCP.ListDemandaOrdem.Where(c => !c.contem_estrutura || c.ax_padrao == 3);

                foreach (classDemanda drv in GridDemanda.ItemsSource)
                {
                    if (drv.id_demanda == id_demanda)
                    {
                        GridDemanda.SelectedItem = drv;
                        GridDemanda.ScrollIntoView(drv);
                        GridDemanda.Focus();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the selected demand's product by id and fills the purchase popup. It also
        /// stores `IdProdCompra` and `forn_padrao`, which `TelaDeCompra` sends later.
        /// </summary>
        private async void mnSolicitaCompra_Click(object sender, RoutedEventArgs e)
        {
            Selects.SelectProduto sProduto = new Selects.SelectProduto();

            object ItemDrv = GridDemanda.SelectedItem;
            classDemanda item = ItemDrv as classDemanda;
            if (item == null) return;

            app.Produto = await sProduto.ListaProduto(SharedVariables.apps.StrConn, item.id_prod.ToString(), "ID", 0, false);

            // With several results the last one fills the fields. With none, the popup stays
            // closed, but the quantity box still gets focus.
            foreach (classProduto produto in app.Produto)
            {
                txtProduto.Text = produto.descricao;
                edtUnidPedCompra.Text = produto.unid_compra;
                IdProdCompra = produto.id_prod;
                forn_padrao = produto.forn_padrao;
                gridQtdCompra.Visibility = Visibility.Visible;                

            }
            edtQtdPedCompra.Focus();
            edtQtdPedCompra.SelectAll();


        }

        /// <summary>
        /// Enter in the quantity box and the OK button both send the request through
        /// `TelaDeCompra`.
        /// </summary>
        private void edtQtdPedCompra_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) TelaDeCompra();
        }

        private void btnOkQtdPedCompra_Click(object sender, RoutedEventArgs e)
        {
            TelaDeCompra();
        }

        /// <summary>
        /// Clears the quantity and closes the popup without sending anything.
        /// </summary>
        private void btnCancelQtdPedCompra_Click(object sender, RoutedEventArgs e)
        {
            edtQtdPedCompra.Text = "";
            gridQtdCompra.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rejects a quantity that converts to exactly zero and keeps the popup open for
        /// correction. Otherwise it sends the request with the stored supplier and product, reports
        /// it, and clears and closes the popup.
        /// </summary>
        private async void TelaDeCompra()
        {
            classSolicitarCompra sCompra = new classSolicitarCompra();
            
            if (Aux.ConverterParaDecimal(edtQtdPedCompra.Text) == decimal.Zero)
            {
                MessageBox.Show("Uma Quantidade maior que zero é Obrigatória", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            await sCompra.SolicitarCompra(forn_padrao, IdProdCompra, Aux.ConverterParaDecimal(edtQtdPedCompra.Text));
            MessageBox.Show("Solicitação de compra realizada!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
            edtQtdPedCompra.Text = "";
            gridQtdCompra.Visibility = Visibility.Collapsed;
        }
        #endregion

        #endregion

        #region Botões de Confirmar e Cancelar Impressão

        private void btnCancelImp_Click(object sender, RoutedEventArgs e)
        {
            RestauraBotoes();
        }

        /// <summary>
        /// Closes the report chooser and switches all seven report toggles off. It also resets
        /// `SharedVariables.apps.MultEstrutura` to 0, so the next report choice starts from a clean
        /// state.
        /// </summary>
        private void RestauraBotoes()
        {
            gridEscolhaRelatorio.Visibility = Visibility.Collapsed;

            tgListaMaterial.trocaStatus(false);
            tgEstrutura.trocaStatus(false);
            tgRoteiro.trocaStatus(false);
            tgRelAtraso.trocaStatus(false);
            tgRelPendente.trocaStatus(false);
            tgOrdemProducao.trocaStatus(false);
            tgEtiqueta.trocaStatus(false);

            SharedVariables.apps.MultEstrutura = 0;
        }

        #endregion


    }
}
