/*
 * Handles the events of the production order window: printing reports for the selected order,
 * colouring grid rows, refreshing the order search when its filters change, setting the product
 * context menu from the order and product phases, recording produced quantities with their stock
 * movements, and changing the order's client. Report windows take their parameters from fields of
 * SharedVariables.apps, so each handler sets those fields before it creates a window. Product
 * handlers read s_pedido.ListPedidoProduto, which each ListaPedidoProduto call reloads. Phases are
 * kept as text and compared either as strings or through Aux.StringToInt.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using EvreVik.ViewModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using EvreVik.Custom_Dialog;
using EvreVik.Relatorios;
using System.Printing;
using System.Windows.Media;
using System.Linq;
using ViewModel;
using System.Security.Policy;
using System.Data.Common;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para OrdemProducao.xam
    /// </summary>
    public partial class OrdemProducao : Window
    {
        #region BOTAO LANCAMENTO - Lanama classOrcamentoPedido de Orders-Of-Sale    
        /// <summary>
        /// Runs every report whose toggle is on, one after another in the order below, with no
        /// early exit after a report. RestauraBotoes is called on both the no-selection exit and
        /// the normal end.
        /// </summary>
        private async void btnOkImp_Click(object sender, RoutedEventArgs e)
        {
            // Clears the routing page label and the order id first, so a report opened on this run
            // never shows values left over from an earlier run.
            SharedVariables.apps.paginaRoteiro = "";
            SharedVariables.apps.id_OrdemProducao = 0;

            classOrcamentoPedido ItemPedido = this.GridCliente.SelectedItem as classOrcamentoPedido;
            // With no order selected, nothing is printed. The buttons are restored before
            // returning, as at the normal end.
            if (ItemPedido == null) { MessageBox.Show("Selecione um item para imprimir o relatório!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk); RestauraBotoes(); return; }
            SharedVariables.apps.id_OrdemProducao = ItemPedido.id_pedido;

            // ts1 keeps the selected order's id because id_OrdemProducao may be overwritten later;
            // the routing loop writes it back on every page.
            int ts1 = ItemPedido.id_pedido;

            //Relatrio de Ordens pendentes e Atrasadas

            if (tgRelAtraso.Toggled1)
            {
                // The overdue and pending reports use the same window class and differ only in
                // TipoRelatorio, which is set just before each window is built. With both toggles
                // on, two windows open.
                SharedVariables.apps.TipoRelatorio = "OrdemProducaoAtrazo";

                // Show does not wait for the window to close, so the handler moves straight on to
                // the next report.
                rlMainOrdemProducaoPendente windows = new rlMainOrdemProducaoPendente { Owner = this.Owner };
                windows.Show();
            }

            if (tgRelPendente.Toggled1)
            {
                SharedVariables.apps.TipoRelatorio = "OrdemProducaoPendente";

                rlMainOrdemProducaoPendente windows = new rlMainOrdemProducaoPendente { Owner = this.Owner };
                windows.Show();
            }

            //Relatrio Composico (Material p/ produzo)
            if (tgListaMaterial.Toggled1)
            {
                // The material list is allowed only when fase_pcp is exactly "3". Every other
                // phase, "4" included, gets the "demand not generated" message.
                if (!ItemPedido.fase_pcp.Equals("3"))
                {
                    MessageBox.Show("Não é possível imprimir o relatório, não foi gerado a demanda para está ordem!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    rlMainComposicao x = new rlMainComposicao { Owner = this.Owner };
                    // ShowDialog blocks until the window closes; its result is not used.
                    if (x.ShowDialog() == true) { }
                }
            }

            //Relatrio de Estrutura
            if (tgEstrutura.Toggled1)
            {
                // The loop below walks the list that this call leaves in
                // s_pedido.ListPedidoProduto, loaded for UtimoIdOrdem rather than for the selected
                // row's id_pedido.
                await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, this.UtimoIdOrdem, 0);

                foreach (classPedidoProdCliente x in s_pedido.ListPedidoProduto)
                {
                    // The product, line id and quantity multiplier are set for each product before
                    // its modal window opens. Because ShowDialog blocks, each window is shown
                    // while the shared values still hold its own product.
                    SharedVariables.apps.id_produto = x.id_prod;
                    SharedVariables.apps.id_tab_prod_ordem = x.id;
                    SharedVariables.apps.MultEstrutura = x.qtd;

                    rlEstruturaView windows = new rlEstruturaView { Owner = this.Owner };
                    if (windows.ShowDialog() == true) { }
                }

            }

            //Relatrio de Roteiro
            // A finished order (phase 4) gets its own message, so this check must stay ahead of
            // the phase-3 check. Either message skips only this report.
            if (tgRoteiro.Toggled1 && ItemPedido.fase_pcp.Equals("4"))
            {
                MessageBox.Show("Está ordem já foi finalizada e não pode mais ser impressa!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (tgRoteiro.Toggled1 && !ItemPedido.fase_pcp.Equals("3"))
            {
                MessageBox.Show("Não é possível imprimir o relatório, não foi gerado a demanda para está ordem!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (tgRoteiro.Toggled1)
            {
                // Loads the routing items once, before the per-product loop that adds more rows to
                // s_PCP.ListItensPreParaRoteiro.
                await s_PCP.ListaItensPreParaRoteiros(SharedVariables.apps.StrConn, this.UtimoIdOrdem);

                await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, this.UtimoIdOrdem, 0);

                // The page total comes from the first load and does not change while the loop
                // reloads the list. For example, 3 products give the labels "Relat. 1 de 3"
                // through "Relat. 3 de 3".
                int numPaginas = s_pedido.ListPedidoProduto.Count;

                int pg = 0;
                foreach (classPedidoProdCliente x in s_pedido.ListPedidoProduto)
                {

                    pg = pg + 1;

                    SharedVariables.apps.paginaRoteiro = "Relat. " + pg.ToString() + " de " + numPaginas.ToString();


                    SharedVariables.apps.id_produto = x.id_prod;
                    SharedVariables.apps.id_tab_prod_ordem = x.id;
                    // Restores the selected order's id, which the order or label steps of an
                    // earlier run may have replaced.
                    SharedVariables.apps.id_OrdemProducao = ts1;

                    // Reloads with this product's line id as the last argument. Each row returned
                    // is appended to the routing item list with false as its last value.
                    await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, this.UtimoIdOrdem, x.id);

                    foreach (classPedidoProdCliente c in s_pedido.ListPedidoProduto)
                    {
                        s_PCP.ListItensPreParaRoteiro.Add(new ItensPreParaRoteiro(c.id_prod, c.codigo, c.descricao, c.qtd, c.unid_uso, false));
                    }

                    rlMainRoteiroProducao windows = new rlMainRoteiroProducao { Owner = this.Owner };
                    // Show returns at once, so the loop opens one routing window per product
                    // without waiting.
                    windows.Show();
                }

            }

            //Relatrio de Ordem de Produo
            if (tgOrdemProducao.Toggled1)
            {
                // The order report and the label step both use UtimoIdOrdem, not the selected
                // row's id.
                SharedVariables.apps.id_OrdemProducao = this.UtimoIdOrdem;

                rlMainOrdemProducao windows = new rlMainOrdemProducao { Owner = this.Owner };
                windows.Show();
            }


            if (tgEtiqueta.Toggled1)
            {

                SharedVariables.apps.id_OrdemProducao = this.UtimoIdOrdem;

                //Relatrio de Etiqueta de Expedio
                await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, this.UtimoIdOrdem, 0);

                // Combines the selected order's header fields with each reloaded product's fields.
                // The order id is padded to five digits, so 42 becomes "00042".
                ObservableCollection<ProdutoEtiquetaExped> ListProduto = new ObservableCollection<ProdutoEtiquetaExped>();
                foreach (classPedidoProdCliente p in s_pedido.ListPedidoProduto)
                {
                    ListProduto.Add(new ProdutoEtiquetaExped(ItemPedido.id_pedido.ToString("00000"), ItemPedido.razaosocial, "", ItemPedido.num_oc_cliente, p.codigo, p.descricao, p.qtd, p.unid_uso, p.data_entrega, false));
                }

                // The label dialog gets its products through its constructor instead of the shared
                // variables.
                CustomDialogEtiquetaExped windows = new CustomDialogEtiquetaExped(ListProduto) { Owner = this.Owner };
                if (windows.ShowDialog() == true) { }
            }


            // Also runs when no toggle is on, in which case the handler does nothing else.
            RestauraBotoes();
        }

        #endregion

        private void GridDemanda_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void GridDemanda_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel scrolling over the demand grid is passed to mouse.PreviewMouseWheel together
            // with the grid.
            mouse.PreviewMouseWheel(this.GridDemanda, e);
        }
        private void GridDemanda_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Paints a demand row pink when the free quantity (stock plus quantity on purchase) cannot
        /// cover a product with no structure, or falls below minimum stock. For example, estoque 5
        /// and qtd_compras 3 give 8; with qtd 10 and no structure, 8 &lt;= 10 paints the row. The
        /// row is also painted when estoq_min is 10, whatever qtd is.
        /// </summary>
        private void GridDemanda_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            try
            {
                // If the row's DataContext is not a classDemanda, the next line throws. The catch
                // then reports the error through e_email.EnviaErro and the row keeps its default
                // background.
                classDemanda Demanda = e.Row.DataContext as classDemanda;
                decimal QtdLib = Demanda.estoque + Demanda.qtd_compras;

                if ((QtdLib <= Demanda.qtd && Demanda.contem_estrutura == false) || QtdLib < Demanda.estoq_min)
                { e.Row.Background = new SolidColorBrush(Color.FromRgb(255, 187, 236)); }

            }
            catch (Exception ex)
            {
                e_email.EnviaErro("ORDEM PRODUCAO - GridDemanda_LoadingRow()", ex.ToString());
            }

        }

        /// <summary>
        /// Rows with no classOrcamentoPedido context are skipped. An overdue row in fase_pedido "2"
        /// turns orange. The cancelled check comes second, so a cancelled row ends up red even when
        /// it is also overdue.
        /// </summary>
        private void GridCliente_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            classOrcamentoPedido Orc = e.Row.DataContext as classOrcamentoPedido;
            if (Orc == null) return;

            if (Orc.dias_atrazo > 0  && Orc.fase_pedido.Equals("2"))
            { e.Row.Background = new SolidColorBrush(Color.FromRgb(255, 176, 82)); }

            if (Orc.cancelado) //Cancelado
            { e.Row.Background = new SolidColorBrush(Color.FromRgb(255, 183, 183)); }
        }

        //Esse mtodo  atualizado fora pois a data no atualiza antes do mtodo no wpf.
        private async void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared date returns without touching DataINI and without searching.
            if (!this.cbxDtInicial.SelectedDate.HasValue) return;
            // Stores the date in the text form produced by Aux.FormatData_MMddyyyy, then repeats
            // the order search with the new start date.
            this.DataINI = Aux.FormatData_MMddyyyy(this.cbxDtInicial.SelectedDate.Value);
            await BuscaPedido();
        }


        //Abre o menu de contexto do grid de Produtos
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // An order and a product must both be selected. Otherwise the menu keeps whatever
            // states it had the last time it opened.
            classOrcamentoPedido ItemOrdem = GridCliente.SelectedItem as classOrcamentoPedido;
            if (ItemOrdem == null) return;
            classPedidoProdCliente ItemPedido = GridProduto.SelectedItem as classPedidoProdCliente;
            if (ItemPedido == null) return;

            //Controla o Menu do botao direito do Mouse
            try
            {
                // The copy item is titled after the current column header in the thread's title
                // case, so a header "qtd produzida" gives "Copiar Qtd Produzida...". Any exception
                // hides the item.
                string ColunaSelec = "";
                mnCopiar.Visibility = Visibility.Visible;

                if (GridProduto.CurrentCell.Column != null)
                {
                    ColunaSelec = GridProduto.CurrentCell.Column.Header.ToString();
                    System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                    System.Globalization.TextInfo textInfo = cultureInfo.TextInfo;
                    mnCopiar.Header = "Copiar " + textInfo.ToTitleCase(ColunaSelec) + "...";
                }
            }
            catch (Exception)
            {
                mnCopiar.Visibility = Visibility.Collapsed;
            }


            // Only fase_pedido "1" turns delete on and cancel off here. In any other phase these
            // two keep the states from the previous opening, unless the checks below change them.
            if (ItemOrdem.fase_pedido.Equals("1")) //Provavelmente est sendo digitado 
            {
                mnExcluir.IsEnabled = true;        //Ento pode Excluir os itens
                mnCancelar.IsEnabled = false;
                this.imgExcProd.Tag = "A";  //Muda o boto para Ativo
                this.imgCacelProd.Tag = "D"; //Muda o boto para Desativo

            }

            // The "A"/"D" text in an image's Tag acts as its enabled flag. MnLancarProducao reads
            // this Tag first and returns at once on "D".
            if (ItemPedido.Equals("1") || ItemPedido.Equals("4")) this.imgLancarProducao.Tag = "D"; //Muda o boto para Desativo;
            else this.imgLancarProducao.Tag = "A"; //Muda o boto para Ativo 
            // A product in production phase 3 cannot be cancelled.
            if (Aux.StringToInt(ItemPedido.fase_pcp_prod) == 3)
            {
                mnCancelar.IsEnabled = false;
                this.imgCacelProd.Tag = "D"; //Muda o boto para Desativo
            }
            // Scrap moving starts disabled on every opening and is turned back on below only for
            // orders in phase 3 or later.
            mnMoveSucata.IsEnabled = false;
            this.imgMoveSucata.Tag = "D"; //Muda o boto para Desativo

            //Se a ordem j estiver em produo
            if (Aux.StringToInt(ItemOrdem.fase_pcp) >= 3)
            {
                mnCancelar.IsEnabled = false;
                this.imgCacelProd.Tag = "D"; //Muda o boto para Desativo
                mnExcluir.IsEnabled = false;
                this.imgExcProd.Tag = "D";  //Muda o boto para Deativo
            }

            // This check is separate from the one above. For fase_pcp "4", cancel and delete end
            // up off and scrap moving ends up on.
            if (Aux.StringToInt(ItemOrdem.fase_pcp) >= 3)
            {
                mnMoveSucata.IsEnabled = true;
                this.imgMoveSucata.Tag = "A"; //Muda o boto para Ativo
            }


        }

        /// <summary>
        /// Copies the text of the current cell of the product grid. Nothing happens when no product
        /// is selected, when there is no current column, or when the column's display index is 0.
        /// </summary>
        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {

            classPedidoProdCliente ItemPedido = GridProduto.SelectedItem as classPedidoProdCliente;
            if (ItemPedido == null) return;

            if (GridProduto.CurrentCell.Column == null) return;

            int j;
            j = GridProduto.CurrentCell.Column.DisplayIndex;
            if (j == 0) return;
            // GetCellContent gives the element shown for this item. Cells that are not a TextBlock
            // give null, so nothing is copied from them.
            var celula = GridProduto.CurrentCell.Column.GetCellContent(ItemPedido) as TextBlock;
            if (celula == null) return;
            string tx = celula.Text;
            try
            {

                // Any clipboard failure is caught and ignored, and nothing is copied.
                Clipboard.SetDataObject(tx);
            }
            catch (Exception)
            {

            }
        }
        private async void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same flow as the start date, for DataFIM.
            if (!this.cbxDatafinal.SelectedDate.HasValue) return;
            this.DataFIM = Aux.FormatData_MMddyyyy(this.cbxDatafinal.SelectedDate.Value);
            await BuscaPedido();
        }

        #region PRODUCAO - LANCAMENTO - Lana ProduzDIMtodaCanceidoido no Grid
        /// <summary>
        /// Opens the production panel for the selected product after these checks, in order: menu
        /// Tag, cancelled order, order not yet in production, item already complete, reopen prompt,
        /// and unfinished auxiliary parts. The first check that fails stops the handler.
        /// </summary>
        private void MnLancarProducao(object sender, RoutedEventArgs e)
        {


            classPedidoProdCliente ItemPedido = GridProduto.SelectedItem as classPedidoProdCliente;
            if (ItemPedido == null) return;
            classOrcamentoPedido ItemOrdem = GridCliente.SelectedItem as classOrcamentoPedido;
            if (ItemOrdem == null) return;

            // The quantity field and calculator button are enabled before any check, so they stay
            // enabled even when a check returns early.
            edtQtdFabricado.IsEnabled = true;
            btnCalcQtdFabi.IsEnabled = true;

            if (this.imgLancarProducao.Tag.Equals("D")) return;


            // Phase "0" is tested before the numeric "< 3" test so that a cancelled order gets its
            // own message.
            if (ItemOrdem.fase_pcp.Equals("0")) //0 - Esse pedido j foi cancelado
            {
                MessageBox.Show("Essa Ordem de Produção já foi cancelada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (Aux.StringToInt(ItemOrdem.fase_pcp) < 3)  //Ordem de Producao
            {
                MessageBox.Show("A produção ainda não foi iniciada. Gere a demanda para iniciar a produção.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Without QuebraProducao, an item counts as complete when stock usage plus produced
            // quantity reaches the ordered quantity. For example, qtd 10, usar_estoque 4 and
            // qtd_produzida 6 give 10 >= 10, so the panel does not open.
            if (ItemPedido.usar_estoque + ItemPedido.qtd_produzida >= ItemPedido.qtd && QuebraProducao == false)
            {
                MessageBox.Show("A produção já foi finalizada para este item!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // With QuebraProducao, the quantity test is skipped. Instead, an item in phase "4"
            // asks to be reopened, and answering Yes opens the panel.
            if (ItemPedido.fase_pcp_prod.Equals("4") && QuebraProducao == true)
            {
                MessageBoxResult result = MessageBox.Show("A produção já foi finalizada para este item! Deseja reabrir esse item?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.No) return;
            }

            //Verifica se tem Sub-Producao; Verifica se o item atual contem sub-produao, se no em outro produto contem essa sub-poducao


            if (ItemPedido.producao_auxiliar == false) //Se o item no producao auxiliar, ento, v nas outras producoes
            {
                // Collects the auxiliary items below phase 4 whose id_prod_pai is this product's
                // id_prod. If any exist, they must be finished first. Auxiliary items themselves
                // skip this check.
                string listaItens = "";
                foreach (classPedidoProdCliente x in s_pedido.ListPedidoProduto.Where(x => x.producao_auxiliar == true && Aux.StringToInt(x.fase_pcp_prod) < 4))
                {
                    if (ItemPedido.id_prod == x.id_prod_pai)    //Se o item  parte do outro produto
                    {
                        // The quantity is followed directly by the unit, so code "A1", qtd 5 and
                        // unit "UN" give "● A1 - Qtd do Pedido: 5UN".
                        listaItens = listaItens + "● " + x.codigo + " - Qtd do Pedido: " + x.qtd.ToString() + x.unid_uso + "\r\n";
                    }
                }

                if (!listaItens.Equals(""))
                {
                    MessageBox.Show("Antes de Finalizar esse produto você precisa finalizar a produção dos seguintes produtos: \r\n\r\n" + listaItens, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    // After the message, the first row whose id_prod matches is reselected and
                    // scrolled into view.
                    foreach (classPedidoProdCliente dr in GridProduto.ItemsSource)
                    {
                        if (dr.id_prod == ItemPedido.id_prod)
                        {
                            GridProduto.SelectedItem = dr;
                            GridProduto.ScrollIntoView(dr);
                            break;
                        }
                    }
                    return;
                }
            }


            // btnOKLancaProd_Click and BtnCalcQtdFabi_Click read these fields back.
            // edtQtdJaFabricado holds usar_estoque plus qtd_produzida as of the moment the panel
            // opened.
            txtDescProd.Text = ItemPedido.codigo + " - " + ItemPedido.descricao;  //Codigo com descricao do pedido.
            edtQtdPedido.Text = ItemPedido.qtd.ToString();  //Qtd original do produto;                                                         
            edtQtdJaFabricado.Text = (ItemPedido.usar_estoque + ItemPedido.qtd_produzida).ToString(); //Quando j foram fabricados
            edtQtdFabricado.Value = 0;  //Zera essa variavel para quando abrir o calculator no ficar com valor das telas anterior.

            this.GridLancarProdutos.Visibility = Visibility.Visible; //Torna visvel o grid;
            // The finish toggle starts off each time. Only the QuebraProducao path of
            // btnOKLancaProd_Click reads it.
            tgFinalizar.trocaStatus(false);
        }

        /// <summary>
        /// Records the entered quantity for the selected product. It checks the quantity, writes
        /// the phase and the produced quantity, books stock, reloads the products, finishes the
        /// order once every product is done, and reselects the product.
        /// </summary>
        private async void btnOKLancaProd_Click(object sender, RoutedEventArgs e)
        {

            classPedidoProdCliente item = GridProduto.SelectedItem as classPedidoProdCliente;
            if (item == null) return;
            classOrcamentoPedido ItemOrdem = GridCliente.SelectedItem as classOrcamentoPedido;
            if (ItemOrdem == null) return;

            int IdProduto = item.id_prod;


            // Stays "3" unless the quantity reaches the ordered amount or, with QuebraProducao,
            // the finish toggle is on. In either case it becomes "4".
            string fase_pcp_prod = "3";     //1 - Preparando para Coleta / 3- Em Produo / 4 Finalizado

            // An empty quantity field counts as 0.
            if (!edtQtdFabricado.Value.HasValue) { edtQtdFabricado.Value = 0; }
            decimal QtdLancar = edtQtdFabricado.Value.Value; //Qtd que est sendo lanada agora

            // A zero or negative quantity is refused only when nothing has been produced yet and
            // usar_estoque differs from qtd. For example, usar_estoque 10 with qtd 10 lets 0 close
            // the item from stock alone. Once qtd_produzida is above 0, this check does not apply.
            if (item.usar_estoque != item.qtd) //Faz essa verificao por que se a qtd a usar do estoque for identicial a do pedido, ento a produo  zerada
            {
                if (QtdLancar <= 0 && item.qtd_produzida == 0)
                {
                    MessageBox.Show("Não é permitido informar quantidade igual ou menor que zero!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }

            //Aqui seta a qtd fabricada e muda o status do item para Finalizado.
            if (QuebraProducao == false)
            {
                // For example, qtd 10, usar_estoque 2 and qtd_produzida 5: entering 4 gives 11 >
                // 10 and is refused, while entering 3 gives exactly 10 and marks the item "4".
                if (item.usar_estoque + item.qtd_produzida + QtdLancar > item.qtd)
                {
                    MessageBox.Show("A quantidade informada excede a quantidade do pedido", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (item.usar_estoque + item.qtd_produzida + QtdLancar == item.qtd)
                {
                    fase_pcp_prod = "4";
                }
            }
            else
            {
                // With QuebraProducao, there is no upper limit, and the phase comes only from the
                // finish toggle.
                if (tgFinalizar.Toggled1) fase_pcp_prod = "4";
            }

            //Controla o estoque

            string SQL = "update pedido_prod_cliente set fase_pcp_prod='" + fase_pcp_prod + "', qtd_produzida = qtd_produzida+'"
                + Aux.ReplaceVirgula(QtdLancar.ToString()) + "' where id='" + item.id.ToString() + "'";

            // The statement sets the phase and adds QtdLancar, converted through
            // Aux.ReplaceVirgula, to qtd_produzida. Stock moves, reload and panel closing happen
            // only when ExcSql returns true. Otherwise the panel stays open.
            if (await Update.ExcSql(SharedVariables.apps.StrConn, SQL))
            {
                //Controla o estoque - S lana se o controle de estoque estiver setado
                if (item.controlar_estoque && QtdLancar > 0) //Tipo 2 - Controla estoque
                {
                    if (item.producao_auxiliar) //Se for item auxiliar, retira da qtd reservada
                    {
                        // An auxiliary item looks for a reservation already made for this product
                        // on this order.
                        int IDJaReservado = inEstoque.SelectIDProdReservado(item.id_prod, item.id_pedido);
                        if (IDJaReservado > 0) //tira da qtde reservada
                        {
                            // Quantities come from the panel fields. For example, order 10,
                            // already made 8, now 5: the total is 13 and the excess is 3. The
                            // reservation then grows by 2 and the 3 are booked as production
                            // surplus.
                            decimal DifQtdProd = 0;
                            decimal QtdPedido = Aux.ConverterParaDecimal(edtQtdPedido.Text);  //Qtd original do produto;                                                         
                            decimal QtdTotal = Aux.ConverterParaDecimal(edtQtdJaFabricado.Text) + QtdLancar; //Quando j foram fabricados
                            decimal QdtJaProdu = Aux.ConverterParaDecimal(edtQtdJaFabricado.Text); //Quando j foram fabricados
                            if (QtdTotal > QtdPedido)
                                DifQtdProd = QtdTotal - QtdPedido; //Verifica se a qtd fabricada foi maior que o pedido, verifica a diferenada para jogar na sobra de produaco = o que foi produzido a mais.

                            // The reservation is raised only when something was already made and
                            // it is still below the order. Otherwise the whole QtdLancar is booked
                            // as a surplus movement instead.
                            if (QdtJaProdu > 0 && QdtJaProdu < QtdPedido)  //Substitui qtd do que foi encontrado e lanado ao pedido na coluna qtd no estoque.
                            {
                                SQL = "update estoque_prod_reservado set qtd=qtd +'" + Aux.ReplaceVirgula((QtdLancar - DifQtdProd).ToString()) + "' where id='" + IDJaReservado.ToString() + "';";
                                await Update.ExcSql(SharedVariables.apps.StrConn, SQL);

                                if (DifQtdProd > 0)  //Se tiver sobru da qtd do pedido, lanar como sobra de produao
                                {
                                    // A failed stock movement shows no message. It is logged
                                    // through SQLite.InsertLogErroOP with
                                    // SharedVariables.apps.ErrosSQL, and the handler continues.
                                    if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", item.id_prod, DifQtdProd, item.ax_padrao,
                                                                     "ORDEM PRODUCAO LANCAMENTO SOBRA DE PRODUCAO OP-" + item.id_pedido.ToString("00000"), SharedVariables.apps.id_user, "OP", item.id_pedido))
                                    { SQLite.InsertLogErroOP(item.id_pedido, SharedVariables.apps.ErrosSQL); }
                                }
                            }
                            else
                            {
                                if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", item.id_prod, QtdLancar, item.ax_padrao,
                                                                     "ORDEM PRODUCAO LANCAMENTO SOBRA DE PRODUCAO OP-" + item.id_pedido.ToString("00000"), SharedVariables.apps.id_user, "OP", item.id_pedido))
                                { SQLite.InsertLogErroOP(item.id_pedido, SharedVariables.apps.ErrosSQL); }
                            }
                        }
                        else //Coloca no Estoque
                        {
                            // With no reservation yet, the quantity is booked into stock and then
                            // reserved for this order. Each call that fails is logged separately.
                            if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", item.id_prod, QtdLancar, item.ax_padrao,
                                                                     "ORDEM PRODUCAO LANCAMENTO DE PRODUCAO OP-" + item.id_pedido.ToString("00000"), SharedVariables.apps.id_user, "OP", item.id_pedido))
                            { SQLite.InsertLogErroOP(item.id_pedido, SharedVariables.apps.ErrosSQL); }

                            if (!await inEstoque.InsertEstoqueReservadosOrdem(SharedVariables.apps.StrConn, item.ax_padrao, item.id_prod, QtdLancar, SharedVariables.apps.id_user, item.id_pedido, true))
                            { SQLite.InsertLogErroOP(item.id_pedido, SharedVariables.apps.ErrosSQL); }
                        }
                    }
                    else //Se apenas um item produzido, ento coloca no estoque j.
                    {
                        // A non-auxiliary item only gets a stock entry marked as partial
                        // production.
                        if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", item.id_prod, QtdLancar, item.ax_padrao,
                                   "ORDEM PRODUCAO LANCAMENTO PARCIAL PRODUCAO OP-" + item.id_pedido.ToString("00000"), SharedVariables.apps.id_user, "OP", item.id_pedido))
                        { SQLite.InsertLogErroOP(item.id_pedido, SharedVariables.apps.ErrosSQL); }
                    }
                }


                //Recarrega grid Produto
                GridProduto.ItemsSource = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, item.id_pedido, 0); //Carrega o pedido

                // Refresh redraws the rows from the list just assigned to the grid.
                GridProduto.Items.Refresh();


                // The counts come from s_pedido.ListPedidoProduto as refilled by the reload. An
                // empty list gives 0 == 0 and also reaches FINALIZAR_PRODUCAO when the order phase
                // is below 4.
                int TotalProd = s_pedido.ListPedidoProduto.Count(); //Conta Total
                int TotalProdFinalizado = s_pedido.ListPedidoProduto.Where(x => x.fase_pcp_prod.Equals("4")).Count(); //Conta Finalizados

                if (TotalProdFinalizado == TotalProd) //Se todos os Produtos Finalizados
                {
                    if (Aux.StringToInt(ItemOrdem.fase_pcp) < 4) await FINALIZAR_PRODUCAO(); //Finaliza Producao
                }

                // Reselects by the IdProduto saved before the reload, because the grid now holds
                // newly loaded rows.
                foreach (classPedidoProdCliente dr in GridProduto.ItemsSource)
                {
                    if (dr.id_prod == IdProduto)
                    {
                        GridProduto.SelectedItem = dr;
                        GridProduto.ScrollIntoView(dr);
                        break;
                    }
                }

                //Fecha Tela de Lancamento de Producao
                this.GridLancarProdutos.Visibility = Visibility.Collapsed; //Esconde o grid;
            }
        }
        private void btnCancelLancProducao_Click(object sender, RoutedEventArgs e)
        {
            // Closing the panel this way saves nothing.
            this.GridLancarProdutos.Visibility = Visibility.Collapsed; //Esconde o grid;
        }

        private void QtdUsar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }


        #endregion

        private void MnCancelar_Click(object sender, RoutedEventArgs e)
        {
        }
        private void BtnCalucQtdSucata_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsOpen shows edtQtdSuacata.
            edtQtdSuacata.IsOpen = true;
        }

        #region  ABA PEDIDOS - TROCA O CLIENTE DO PEDIDO

        //CONTROLA OS EVENTOS NA ABA DE CADASTROS - INCLUSO AO PEDIDO - CLIENTE
        //Controla quando sai do TxtOrdemCompra
        private void edtNOrdeCompra_LostFocus(object sender, RoutedEventArgs e)
        {
            // The result of the check is not used here; the field is cleared when it fails.
            VerificaCampoOrdemCompra();
        }

        /// <summary>
        /// An empty or disabled field counts as valid. Text for which Aux.ContemNumeros returns
        /// false is refused: the field is cleared and false is returned.
        /// </summary>
        private bool VerificaCampoOrdemCompra()
        {
            if (!edtNOrdeCompra.Text.Equals("") && edtNOrdeCompra.IsEnabled)
            {
                if (!Aux.ContemNumeros(edtNOrdeCompra.Text))
                {
                    MessageBox.Show("O Campo \"Nº da Ordem de Compra\" " +
                            "é para ser usado para colocar o Número de uma Ordem de Compra " +
                            "do Cliente, e não para ser colocado alguma Observação! " +
                            "Coloque suas observações no Campo de Observações!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    edtNOrdeCompra.Text = "";                  
                    return false;
                }
            }

            return true;
        }
                        
        private void btnAddCliente_Click(object sender, RoutedEventArgs e)
        {
            AddCliente();
        }

        /// <summary>
        /// A "D" Tag on the image blocks the call. After a client is picked in BuscaClifor, the
        /// client is reloaded by SharedVariables.apps.id_clifor, and cbxCliente_SelectionChanged
        /// runs once the form fields are set.
        /// </summary>
        private async void AddCliente()
        {
            if (this.imgAddCliente.Tag.Equals("D")) return;

            BuscaClifor Cad_Clifor = new BuscaClifor { Owner = this.Owner };
            Cad_Clifor.ParametroInicial("C", "NFe", false); //registro = false para Pesq_Cad_Clifor

            if (Cad_Clifor.ShowDialog() == true)
            {
                // The null test is on app.Clifor, while the query uses
                // SharedVariables.apps.id_clifor.
                if (app.Clifor == null) return;
                // Pega o clifor selecionado e traz a informacao para visualizar na tela.
                ListClifor = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "C", "ID", SharedVariables.apps.id_clifor.ToString());

                // With several rows, the last one sets the fields. With no rows, the loop is
                // skipped and cbxCliente_SelectionChanged still runs with the previous values.
                foreach (classListClifor dr in ListClifor)
                {
                    // A null entry returns before cbxCliente_SelectionChanged is called.
                    if (dr == null) return;
                    this.id_clifor = dr.id_clifor;
                    this.edtCliente.Text = dr.razaosocial;
                }
                cbxCliente_SelectionChanged();
            }
        }

        //Controles do Botao direito
        private void mnCopiarDemanda_Click(object sender, RoutedEventArgs e)
        {
            // Same copy steps as for the product grid, applied to the demand grid.
            classDemanda ItemDemanda = GridDemanda.SelectedItem as classDemanda;

            if (ItemDemanda != null)
            {
                if (GridDemanda.CurrentCell.Column == null) return;

                int j;
                j = GridDemanda.CurrentCell.Column.DisplayIndex;
                if (j == 0) return;
                var celula = GridDemanda.CurrentCell.Column.GetCellContent(ItemDemanda) as TextBlock;
                if (celula == null) return;
                string tx = celula.Text;
                try
                {

                    Clipboard.SetDataObject(tx);
                }
                catch (Exception)
                {

                }
            }
        }

        private void BtnCalcQtdFabi_Click(object sender, RoutedEventArgs e)
        {
            // Fills in the quantity still missing, clamped at zero. For example, 10 ordered and 7
            // made gives 3, while 10 ordered and 12 made gives -2, which becomes 0.
            edtQtdFabricado.Value = Aux.ConverterParaDecimal(edtQtdPedido.Text) - Aux.ConverterParaDecimal(edtQtdJaFabricado.Text);
            if (edtQtdFabricado.Value<0) edtQtdFabricado.Value = 0;
        }
        #endregion
        
        private async void cbxTipoBusca_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Indexes 0 to 6 map to the search types. Any other index, such as -1 when nothing is
            // selected, keeps the previous TipoBusca but still searches.
            if (cbxTipoBusca.SelectedIndex == 0)
            { this.TipoBusca = "NOVO"; }
            else if (cbxTipoBusca.SelectedIndex == 1)
            { this.TipoBusca = "DIGITACAO"; }
            else if (cbxTipoBusca.SelectedIndex == 2)
            { this.TipoBusca = "ATRASO"; }
            else if (cbxTipoBusca.SelectedIndex == 3)
            { this.TipoBusca = "PRODUCAO"; }
            else if (cbxTipoBusca.SelectedIndex == 4)
            { this.TipoBusca = "PRODUZIDA"; }
            else if (cbxTipoBusca.SelectedIndex == 5)
            { this.TipoBusca = "CANCELADA"; }
            else if (cbxTipoBusca.SelectedIndex == 6)
            { this.TipoBusca = "TODOS"; }

            // Every change of the search type repeats the order search.
            await BuscaPedido();
        }

    }
}
