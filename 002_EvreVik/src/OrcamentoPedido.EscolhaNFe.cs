/*
 * Partial class for the quote/order window that holds the handlers for several flows. The main
 * flow adds an order's lines to an NFe chosen in gridEscolhaNFe: the chosen NFe's header note,
 * each product line and its totals are written in one pass. Other flows record deliveries and move
 * the order's phase, link entry NFes to lines, copy or filter by grid cells, pick a client and
 * open reports. Most handlers read GridCliente.SelectedItem (the order) and
 * GridProduto.SelectedItem (the line), and share sPedido.ListPedidoProduto and
 * SharedVariables.apps.
 */
using ESC_POS_USB_NET.Printer;
using EvreVik.Relatorios;
using EvreVik.Selects;
using Muxx;
using SharedList;
using SharedVariables;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Control = System.Windows.Controls.Control;
using Key = System.Windows.Input.Key;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para OrcamentoPedido.xam
    /// </summary>
    public partial class OrcamentoPedido : System.Windows.Window
    {
        /// <summary>
        /// Adds the selected order's lines to the NFe marked in nfe.ListEscolhaNFe. With
        /// TipoEscolhaSeletiva on, only lines checked "T" go, each with the quantity set in
        /// btnOKQtdNFe_Click. Otherwise the lines are reloaded from the database and those with
        /// Check "F" go. Lines flagged producao_auxiliar are always left out.
        /// </summary>
        private async void BtnOkEscolha_Click(object sender, RoutedEventArgs e)
        {
            fLoaderNFe(true);

            int id_nfe = 0;
            // The selection handlers keep at most one entry marked, so this loop finds that one;
            // if several were marked, the last one wins.
            foreach (EvreVik.ViewModel.CabNFeEscolha chk in nfe.ListEscolhaNFe.Where(X => X.escolha == true))
            {
                id_nfe = chk.id;

            }


            // No NFe marked means nothing is written; the loader is hidden again and the panel
            // stays open.
            if (id_nfe == 0)
            {
                fLoaderNFe(false);
                return;
            }

            var item = GridCliente.SelectedItem;
            if (!(item is EvreVik.ViewModel.classOrcamentoPedido Orcamento))
                return;


            // Appends a comma and the customer's purchase order number to the NFe's obs_duplicata;
            // quotes inside the number are doubled so they stay inside the SQL literal.
            await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set obs_duplicata = obs_duplicata || ', " + Orcamento.num_oc_cliente?.Replace("'", "''") + "' where id ='" + id_nfe.ToString() + "';");

            // AddProd reads this flag below: "D" when the customer's state equals MeuEstado,
            // otherwise "F", which is passed as true.
            SharedVariables.apps.CFOP_fora_estado = "F";
            if (Orcamento.uf.Equals(SharedVariables.apps.MeuEstado))
                SharedVariables.apps.CFOP_fora_estado = "D";

            // An OC number of "0" or empty counts as none, so no "Referente a OC-" note is set.
            if (!Orcamento.num_oc_cliente.Equals("0") && !Orcamento.num_oc_cliente.Equals(""))
                SharedVariables.apps.inf_adprod = "Referente a OC-" + Orcamento.num_oc_cliente;
            else
                SharedVariables.apps.inf_adprod = "";

            EvreVik.NFe.AddProdNFe add_prod = new NFe.AddProdNFe();
            ObservableCollection<global::ViewModel.classProduto> Produto = new ObservableCollection<global::ViewModel.classProduto>();
            SelectNFeProduto s_NfeProduto = new SelectNFeProduto();


            // In the full mode the order's lines are reloaded from the database with their current
            // delivered quantities. Selective mode keeps the in-memory list so the user's checks
            // and quantities are not lost.
            if (!TipoEscolhaSeletiva)
                await sPedido.ListaPedidoProduto(SharedVariables.apps.StrConn, Orcamento.id_pedido, 0);

            await s_NfeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, id_nfe.ToString(), "ID_NFE", 0, "", "");

            string TipoBusca;

            // TipoBusca picks which Check value qualifies a line: "T" for the checked lines in
            // selective mode, "F" for the rest otherwise.
            if (TipoEscolhaSeletiva)
                TipoBusca = "T";
            else
                TipoBusca = "F";

            foreach (EvreVik.ViewModel.classPedidoProdCliente p in sPedido.ListPedidoProduto.Where(w => w.Check.Equals(TipoBusca) && w.producao_auxiliar == false))
            {
                if (s_NfeProduto.ListProduto.Where(w => w.id_prod == p.id_prod).Count() > 1000000)
                {
                    string inf_adprod = "";
                    foreach (EvreVik.ViewModel.classNFeProduto NfeProdExit in s_NfeProduto.ListProduto.Where(w => w.id_prod == p.id_prod))
                    {
                        if (NfeProdExit.inf_adprod.Contains("OC-"))
                            inf_adprod = inf_adprod + NfeProdExit.inf_adprod + ", OC-" + Orcamento.num_oc_cliente;
                        else
                            inf_adprod = inf_adprod + "Referente a OC-" + Orcamento.num_oc_cliente;
                    }

                    await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set qtd = qtd + '" + (p.qtd - p.qtd_entregue).ToString()  + "', inf_adprod ='" + inf_adprod.Replace("'", "''") + "' where id_prod ='" + p.id_prod.ToString() + "' and id_nfe ='" + id_nfe.ToString() + "';");
                    if (p.controlar_estoque)
                    {
                        await iEstoque.InsertEstoqueMovimentos(
                            SharedVariables.apps.StrConn,
                            "S",
                        "S"
                        ,
                            p.id_prod,
                            p.qtd,
                            p.ax_padrao,
                            "ID NFe " + id_nfe.ToString() + " MOVIMENTACAO DE ESTOQUE",
                            SharedVariables.apps.id_user,
                            "NFE",
                            id_nfe
                            );

                        await iEstoque.InsertEstoqueMovimentos(
                            SharedVariables.apps.StrConn,
                            "E",
                            "S",
                            p.id_prod,
                            p.qtd,
                            4,
                            "ID NFe " + id_nfe.ToString() + " MOVIMENTACAO DE ESTOQUE",
                            SharedVariables.apps.id_user,
                            "NFE",
                            id_nfe
                        );


                        await sql.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = qtd + '" + Aux.ReplaceVirgula(p.qtd.ToString()) + "' where id_nfe ='" + id_nfe.ToString() + "';");
                    }
                }
                else
                {
                    // With all lines taken, a line already fully delivered is added only if the user
                    // confirms, and then with the full ordered quantity, as CriarUmaNovaNota does.
                    // Other lines get what is still owed: 10 ordered with 3 delivered adds 7.
                    decimal Qtd = TipoEscolhaSeletiva ? p.qtd_envio_nfe : p.qtd - p.qtd_entregue;
                    if (!TipoEscolhaSeletiva && Qtd <= 0)
                    {
                        MessageBoxResult result = MessageBox.Show($"O Produto {p.codigo} - {p.descricao} já foi totalmente entregue! Deseja lançar ele na NFe mesmo assim?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result != MessageBoxResult.Yes)
                            continue;
                        Qtd = p.qtd;
                    }
                    // Loads the product's catalogue record by ID, because AddProd takes it as a
                    // collection rather than the order line.
                    Produto = await sProduto.ListaProduto(SharedVariables.apps.StrConn, p.id_prod.ToString(), "ID", 0, false);
                    // Adds one NFe product line with the computed quantity and the order line's
                    // unit price and discount. It also passes the order id, the typed purchase
                    // order text and the item number; an empty or invalid item number goes through
                    // Aux.StringToInt.
                    await add_prod.AddProd(
                        SharedVariables.apps.StrConn,
                        id_nfe,
                        "S",
                        1,
                        "0",
                        Produto,
                        Orcamento.id_clifor,
                        55,
                        (SharedVariables.apps.CFOP_fora_estado.Equals("F") ? 1 : 0) == 1,
                        Qtd,
                        p.vlr_unit,
                        p.vlr_desc,
                        SharedVariables.apps.id_user,
                        p.id_pedido,
                        prc_desc_promo,
                        edtNOrdeCompra.Text.Trim(),
                        Aux.StringToInt(edtNumItem.Text)
                    );

                }



            }

            // Once every line is added, the NFe totals are recalculated from what was just
            // written.
            gridEscolhaNFe.Visibility = Visibility.Hidden;

            NFe.CalculaTotaisNFe rTotais = new NFe.CalculaTotaisNFe();
            rTotais.SelectsTotaisNFe(SharedVariables.apps.StrConn, id_nfe);

            MessageBox.Show("Os Produtos deste Orçamento/Pedido foi adicionado na NFe selecionada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);

            // Every line is reset to unchecked so the next selective send starts from a clean
            // list.
            foreach (EvreVik.ViewModel.classPedidoProdCliente Marca in sPedido.ListPedidoProduto)
                Marca.Check = "F";

            fLoaderNFe(false);
        }


        /// <summary>
        /// Opens the quantity editor used to set how much of the selected line goes into a
        /// selective NFe.
        /// </summary>
        private void btnCalcQtdEnviar_Click(object sender, RoutedEventArgs e)
        {
            edtQtdEnviarNFe.IsOpen = true;
        }

        /// <summary>
        /// Stores the quantity that BtnOkEscolha_Click sends for this line in selective mode.
        /// Values that are null, zero or negative are refused and the panel stays open.
        /// </summary>
        private void btnOKQtdNFe_Click(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem;
            if (!(item is EvreVik.ViewModel.classPedidoProdCliente ItemProduto))
                return;

            if (edtQtdEnviarNFe.Value == null || edtQtdEnviarNFe.Value <= 0)
            {
                MessageBox.Show("A Quantidade deve ser maior que zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                btnEditar.Focus();
                return;
            }

            ItemProduto.qtd_envio_nfe = (decimal)edtQtdEnviarNFe.Value;

            GridProduto.Items.Refresh();

            GridQtdProdutosNFe.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Unchecks the line, which drops it from a selective send, and clears the panel's quantity
        /// fields.
        /// </summary>
        private void btnCancelQtdNFe_Click(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem;
            if (!(item is EvreVik.ViewModel.classPedidoProdCliente ItemProduto))
                return;

            ItemProduto.Check = "F";
            edtQtdPedidoEnvioNFe.Text = "";
            edtQtdJaEnviadaNFe.Text = "";

            GridQtdProdutosNFe.Visibility = Visibility.Hidden;

            GridProduto.Items.Refresh();
        }

        /// <summary>
        /// Shows or hides LoaderNFeAll. The worker thread only queues the change on the UI
        /// dispatcher, so the change happens later, on the UI thread, once that thread is free.
        /// </summary>
        void fLoaderNFeTelaToda(bool Mostrar)
        {
            Thread demoThread = new Thread(() => {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    if (Mostrar == true)
                        LoaderNFeAll.Visibility = Visibility.Visible;
                    else
                        LoaderNFeAll.Visibility = Visibility.Hidden;
                }));
            });

            demoThread.Start();
        }

        /// <summary>
        /// Keeps the NFe choice single: every entry is cleared, then only the list's current
        /// selection is marked. Any exception here is ignored.
        /// </summary>
        private void ListEscolhaProduzir_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                foreach (EvreVik.ViewModel.CabNFeEscolha chk in nfe.ListEscolhaNFe)
                {
                    chk.escolha = false;
                }
                if (ListEscolhaProduzir.SelectedItem is EvreVik.ViewModel.CabNFeEscolha Item)
                    Item.escolha = true;

                ListEscolhaProduzir.Items.Refresh();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same single-choice rule as the selection handler, applied to the list's current
        /// selection. The clicked radio button is then set back on so a click never leaves it
        /// cleared.
        /// </summary>
        private void CheckUsar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (EvreVik.ViewModel.CabNFeEscolha chk in nfe.ListEscolhaNFe)
                {
                    chk.escolha = false;
                }
                if (ListEscolhaProduzir.SelectedItem is EvreVik.ViewModel.CabNFeEscolha Item)
                    Item.escolha = true;

                RadioButton check = (RadioButton)sender;
                check.IsChecked = true;

                ListEscolhaProduzir.Items.Refresh();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same dispatcher pattern as fLoaderNFeTelaToda, applied to the smaller LoaderNFe
        /// indicator.
        /// </summary>
        void fLoaderNFe(bool Mostrar)
        {
            Thread demoThread = new Thread(() => {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    if (Mostrar == true)
                        LoaderNFe.Visibility = Visibility.Visible;
                    else
                        LoaderNFe.Visibility = Visibility.Hidden;
                }));
            });

            demoThread.Start();
        }

        /// <summary>
        /// Opens the delivery panel for the selected line. The finalize toggle starts on only when
        /// the line is already in phase "4", and the panel's ordered and delivered boxes are filled
        /// for btnCalcQtdEntregue_Click and btnOKLancaEntrega_Click to read.
        /// </summary>
        private void mnLancarEntrada_Click(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem;
            if (!(item is EvreVik.ViewModel.classPedidoProdCliente ItemProd))
                return;


            if (ItemProd.fase.Equals("4"))
                tgFinalizar.trocaStatus(true);
            else
                tgFinalizar.trocaStatus(false);

            txtDescProd.Text = ItemProd.codigo + " - " + ItemProd.descricao;
            edtQtdPedido.Text = ItemProd.qtd.ToString();
            edtQtdJaEntregue.Text = ItemProd.qtd_entregue.ToString();

            GridLancarProdutos.Visibility = Visibility.Visible;

            edtQtdEntregue.Focus();
        }

        /// <summary>
        /// Fills the delivered box with the remaining balance, for example 10 ordered minus 3
        /// delivered gives 7. When nothing is left, the box is not changed.
        /// </summary>
        private void btnCalcQtdEntregue_Click(object sender, RoutedEventArgs e)
        {
            decimal SaldoProdPedido = Aux.ConverterParaDecimal(edtQtdPedido.Text) - Aux.ConverterParaDecimal(edtQtdJaEntregue.Text);
            if (SaldoProdPedido > 0)
                edtQtdEntregue.Value = SaldoProdPedido;
        }


        /// <summary>
        /// Records a delivery on the selected line and then recomputes the order's phase from all
        /// of its lines. The delivered quantity is added to the stored value, not used to replace
        /// it.
        /// </summary>
        private async void btnOKLancaEntrega_Click(object sender, RoutedEventArgs e)
        {
            var itemGridProd = GridProduto.SelectedItem;
            if (!(itemGridProd is EvreVik.ViewModel.classPedidoProdCliente item))
                return;

            var itemOrdem = GridCliente.SelectedItem;
            if (!(itemOrdem is EvreVik.ViewModel.classOrcamentoPedido ItemOrdem))
                return;

            // With finalize on, an empty quantity counts as 0, so a line can be closed without
            // delivering more.
            if (edtQtdEntregue.Value == null && tgFinalizar.Toggled1 == true)
                edtQtdEntregue.Value = 0;

            if (edtQtdEntregue.Value == null)
            {
                MessageBox.Show("Informe uma quantidade valida.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }


            Decimal QTD_ENTREGUE = edtQtdEntregue.Value.Value;
            Decimal QTD_JA_ENTREGUE = Aux.ConverterParaDecimal(edtQtdJaEntregue.Text);

            // The line reaches phase "4" once the new total meets or exceeds the ordered amount:
            // with 10 ordered and 6 already delivered, entering 4 gives 10 and phase "4", while
            // entering 3 gives phase "3". Finalize forces "4" either way.
            if(QTD_ENTREGUE + QTD_JA_ENTREGUE >= Aux.ConverterParaDecimal(edtQtdPedido.Text))
                item.fase = "4";
            else
                item.fase = "3";

            if (tgFinalizar.Toggled1 == true)
                item.fase = "4";

            // The in-memory line changes only if the database update succeeds, so the grid never
            // shows a delivery that was not saved.
            if (await update("update pedido_prod_cliente set qtd_entregue = qtd_entregue + '" + Aux.ReplaceVirgula(edtQtdEntregue.Value.ToString()) + "', fase ='" + item.fase + "', cancelado_pedido ='F' where id = '" + item.id.ToString() + "'"))
            {
                item.qtd_entregue = item.qtd_entregue + QTD_ENTREGUE;
                item.cancelado_pedido = false;
            }

            GridProduto.Items.Refresh();

            // Auxiliary production lines are excluded from all three counts. QtdSemEntrega counts
            // lines not in phase "4" whose delivery has not passed the ordered quantity;
            // QtdJaEntrega counts lines with any delivery at all.
            int QtdSemEntrega = sPedido.ListPedidoProduto.Where(x => x.qtd_entregue <= x.qtd && !x.fase.Equals("4") && !x.producao_auxiliar).Count();
            int QtdJaEntrega = sPedido.ListPedidoProduto.Where(x => x.qtd_entregue > 0 && !x.producao_auxiliar).Count();
            int QdtItensPedido = sPedido.ListPedidoProduto.Where(x => !x.producao_auxiliar).Count();

            // The order goes to phase 5 while any line is still pending. It goes to 6 only when
            // none is pending and every line has some delivery. For example, with 3 lines, one
            // closed and two untouched, the counts are 2 pending and 1 delivered, giving 5. With
            // no pending line but a line that has nothing delivered, the phase is left as it was.
            if((QtdSemEntrega > 0) && !(QtdJaEntrega== QdtItensPedido))
            {
                await TrocadeFase(item.id_pedido, 5);
                ItemOrdem.fase_pedido = "5";
            }
            else if ((QtdSemEntrega == 0) && (QtdJaEntrega == QdtItensPedido))
            {
                await TrocadeFase(item.id_pedido, 6);
                ItemOrdem.fase_pedido = "6";
            }
            else if (QtdSemEntrega > 0)
            {
                await TrocadeFase(item.id_pedido, 5);
                ItemOrdem.fase_pedido = "5";
            }
            edtQtdEntregue.Text = "";
            GridCliente.Items.Refresh();


            GridLancarProdutos.Visibility = Visibility.Hidden;
        }

        private void btnCancelEntregua_Click(object sender, RoutedEventArgs e)
        {
            GridLancarProdutos.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Copies the text of the current cell of the product grid. The first column is skipped,
        /// and clipboard errors are ignored.
        /// </summary>
        private void MnCopiar_Click(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem;
            if (!(item is EvreVik.ViewModel.classPedidoProdCliente Itens))
                return;

            int index = GridProduto.CurrentCell.Column.DisplayIndex;

            if (index == 0)
                return;


            // Only text cells give a value here; the column's content is read as a TextBlock.
            var cellContent = GridProduto.CurrentCell.Column.GetCellContent(Itens) as TextBlock;
            string texto = cellContent.Text;

            try
            {
                Clipboard.SetDataObject(texto);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Lets the shared helper block keys that are not digits for the integer item number.
        /// </summary>
        private void edtNumItem_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            global::ViewModel.EditBox.ApenasNumerosInteiros(e);
        }

        /// <summary>
        /// Second guard for text that reaches the box without typing: non-integer text is reported
        /// and cleared, and an empty box is accepted.
        /// </summary>
        private void edtNumItem_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtNumItem.Text.Equals("")) {
                if (!Aux.IsInteiro(edtNumItem.Text)) {
                    MessageBox.Show("O valor informado no campo Nº do Item não é valido. Informe apenas números!",
                        "SSL - Info", MessageBoxButton.OK,
                        MessageBoxImage.Information);

                    edtNumItem.Text = "";

                }

            }
        }

        /// <summary>
        /// Filters the order list by the value of the current cell. The cell text goes into TEXTO
        /// and the column's SortMemberPath into COLUNA, which chkColunaBusca_Unchecked clears
        /// again. If no column is current, the earlier TEXTO and COLUNA are kept and used again.
        /// </summary>
        private async void mnFiltrarPor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = GridCliente.SelectedItem;
                if (item is EvreVik.ViewModel.classOrcamentoPedido Itens)
                {
                    if(GridCliente.CurrentCell.Column != null) { 

                        int index = GridCliente.CurrentCell.Column.DisplayIndex;

                        
                        
                        var cellContent = GridCliente.CurrentCell.Column.GetCellContent(Itens) as TextBlock;
                        TEXTO = cellContent.Text;
                        COLUNA = GridCliente.CurrentCell.Column.SortMemberPath;
                        chkColunaBusca.Content = GridCliente.CurrentCell.Column.Header.ToString();

                        // The order id cell is run through Aux.StringToInt and back to text, so
                        // the filter gets the value in that integer form.
                        if (COLUNA.Equals("id_pedido"))
                            TEXTO = Aux.StringToInt(TEXTO).ToString();

                       
                    }
                }
            }
            catch (Exception)
            {
                chkColunaBusca.IsChecked = false;
                gridFiltrar.Visibility = Visibility.Hidden;
                return;
            }

            // An empty COLUNA means no column is known, so no search runs.
            if (!COLUNA.Equals("")) {
                chkColunaBusca.IsChecked = true;
                gridFiltrar.Visibility = Visibility.Visible;

                // Percent signs are removed from the text placed in the search box.
                edtBusca.Text = TEXTO.Replace("%", "");
                await BuscaPedido();
            }
        }

        /// <summary>
        /// Same copy as MnCopiar_Click but for the order grid, with an extra guard for the case
        /// where no column is current.
        /// </summary>
        private void mnCopiarPedido_Click(object sender, RoutedEventArgs e)
        {
            var item = GridCliente.SelectedItem;
            if (!(item is EvreVik.ViewModel.classOrcamentoPedido Itens))
                return;

            if (GridCliente.CurrentCell.Column == null)
                return;

            int index = GridCliente.CurrentCell.Column.DisplayIndex;

            if (index == 0)
                return;


            var cellContent = GridCliente.CurrentCell.Column.GetCellContent(Itens) as TextBlock;
            string texto = cellContent.Text;

            try
            {
                Clipboard.SetDataObject(texto);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs the purchase order check when the box loses focus; the true or false result is not
        /// used here.
        /// </summary>
        private void edtNOrdeCompra_LostFocus(object sender, RoutedEventArgs e)
        {
            VerificaCampoOrdemCompra();
        }

        /// <summary>
        /// Links one order line to an entry NFe of the order's client. BuscaNotaFiscal is opened in
        /// entry mode with its other-supplier and type options hidden. After it returns true, the
        /// chosen id and number are read from SharedVariables.apps.
        /// </summary>
        private async void MnNFeEntrada_Click(object sender, RoutedEventArgs e)
        {
            var item1 = GridCliente.SelectedItem;
            if (!(item1 is EvreVik.ViewModel.classOrcamentoPedido item))
                return;

            var item2 = GridProduto.SelectedItem;
            if (!(item2 is EvreVik.ViewModel.classPedidoProdCliente itemProd))
                return;

            BuscaNotaFiscal windows = new BuscaNotaFiscal();

            cbxTipFrete.SelectedIndex = 5;

            windows.Title = "Busca de Nota Fiscal de Entrada";
            windows.ckQualquer.Visibility = Visibility.Hidden;
            windows.TipoDeNFe.Visibility = Visibility.Hidden;
            windows.ckQualquer.Content = "De Qualquer Fornecedor";
            windows.TipoNota("ENTRADA", item.id_clifor);
            windows.Owner = Owner;

            if (windows.ShowDialog() == true)
            {
                // The grid line is updated only when the database update reports success.
                if (await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set id_nfe_entrada='" + SharedVariables.apps.id_nfe_referencia.ToString() + "', num_nfe_entrada ='" + SharedVariables.apps.num_nfe_entrada.ToString() + "' where id ='" + itemProd.id.ToString() + "';"))
                {
                    itemProd.id_nfe_entrada = SharedVariables.apps.id_nfe_referencia;
                    itemProd.num_nfe_entrada = SharedVariables.apps.num_nfe_entrada;

                    GridProduto.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Links every line of the order to one entry NFe in a single update keyed by id_pedido.
        /// </summary>
        private async void MnNFeEntradaCab_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridCliente.SelectedItem is EvreVik.ViewModel.classOrcamentoPedido item)) return;


            // Shows one message for each line that already has an entry NFe. This is a warning
            // only: the user cannot cancel here, and those links are replaced if a note is chosen
            // below.
            foreach (EvreVik.ViewModel.classPedidoProdCliente NucleoProd in sPedido.ListPedidoProduto)
            {
                if (NucleoProd.id_nfe_entrada > 0)
                {
                    MessageBox.Show("O Produto " + NucleoProd.codigo + " - " + NucleoProd.descricao + " já tem uma NFe de Entrada vinculada, se você escolher outra NFe a NFe atual vai ser subscrita!",
                            "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);


                }
            }


            BuscaNotaFiscal windows = new BuscaNotaFiscal();

            cbxTipFrete.SelectedIndex = 5;

            windows.Title = "Busca de Nota Fiscal de Entrada";
            windows.ckQualquer.Visibility = Visibility.Hidden;
            windows.TipoDeNFe.Visibility = Visibility.Hidden;
            windows.ckQualquer.Content = "De Qualquer Fornecedor";
            windows.TipoNota("ENTRADA", item.id_clifor);
            windows.Owner = Owner;

            if (windows.ShowDialog() == true)
            {
                if (await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set id_nfe_entrada='" + SharedVariables.apps.id_nfe_referencia.ToString() + "', num_nfe_entrada ='" + SharedVariables.apps.num_nfe_entrada.ToString() + "' where id_pedido ='" + item.id_pedido.ToString() + "';"))
                {

                    // Mirrors the database update on every line in memory so the grid matches
                    // without a reload.
                    foreach (EvreVik.ViewModel.classPedidoProdCliente itemProd in sPedido.ListPedidoProduto)
                    {
                        itemProd.id_nfe_entrada = SharedVariables.apps.id_nfe_referencia;
                        itemProd.num_nfe_entrada = SharedVariables.apps.num_nfe_entrada;
                    }

                    GridProduto.Items.Refresh();
                }
            }
        }

        private void btnAddCliente_Click(object sender, RoutedEventArgs e)
        {
            AddCliente();
        }

        /// <summary>
        /// Lets the user pick a client and copies its id, representative and name into the form.
        /// Nothing happens while imgAddCliente.Tag is "D".
        /// </summary>
        async void AddCliente()
        {
            if (imgAddCliente.Tag.Equals("D"))
                return;

            BuscaClifor Cad_Clifor = new BuscaClifor();
            Cad_Clifor.ParametroInicial("C", "NFe", false);
            Cad_Clifor.Owner = Owner;
            if (Cad_Clifor.ShowDialog() == true)
            {
                if (app.Clifor == null)
                    return;

                // The client is reloaded by the id in SharedVariables.apps.id_clifor. If more than
                // one row comes back, the last row's values stay, and a null row stops the method
                // before cbxCliente_SelectionChanged runs.
                ListClifor = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "C", "ID", SharedVariables.apps.id_clifor.ToString());
                foreach (EvreVik.ViewModel.classListClifor ItemClifor in ListClifor)
                {
                    if (ItemClifor == null)
                        return;

                    id_clifor = ItemClifor.id_clifor;
                    id_representante = ItemClifor.id_representante;
                    edtCliente.Text = ItemClifor.razaosocial;

                }

                cbxCliente_SelectionChanged();
            }
        }

        /// <summary>
        /// Returns false and clears the box when the purchase order text has no digit at all:
        /// "urgente" is rejected, "OC 123" passes. An empty or disabled box always passes.
        /// </summary>
        bool VerificaCampoOrdemCompra()
        {
            if (!edtNOrdeCompra.Text.Equals("") && edtNOrdeCompra.IsEnabled)
            {
                if (!Aux.ContemNumeros(edtNOrdeCompra.Text))
                {
                    MessageBox.Show("O Campo \"Nº da Ordem de Compra\" é para ser usado para colocar o Número de uma Ordem de Compra do Cliente, e não para ser colocado alguma Observação! Coloque suas observações no Campo de Observações!",
                        "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtNOrdeCompra.Text = "";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turning the column filter off clears the search text, TEXTO and COLUNA, then reloads the
        /// unfiltered orders.
        /// </summary>
        private async void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
            edtBusca.Text = "";
            TEXTO = "";
            COLUNA = "";
            gridFiltrar.Visibility = Visibility.Hidden;
            await BuscaPedido();
        }

        private void BtnCancelEscolha_Click(object sender, RoutedEventArgs e)
        {
            gridEscolhaNFe.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The report choice panel opens only when at least one printer is installed.
        /// </summary>
        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {

            


            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count == 0)
            {
                MessageBox.Show("Você não tem nenhum drive de impressora instalada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
                gridEscolhaRelatorio.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Both toggles can be on, so both reports can open in turn. The quote report is modal and
        /// opens for UtimoIdOrdem with the chosen carrier name, or an empty carrier when none is
        /// selected. The pending orders report opens without blocking.
        /// </summary>
        private void btnOkImp_Click(object sender, RoutedEventArgs e)
        {
            if (tgOrçamento.Toggled1 == true)
            {
                SharedVariables.apps.id_orcamento_pedido = UtimoIdOrdem;
                SharedVariables.apps.transportador = "";
                if (!(cbxTrans.SelectedIndex == -1))
                {
                    SharedVariables.apps.transportador = cbxTrans.Text.Trim();
                }

                rlMainOrcamento rlOrcamento = new rlMainOrcamento();
                rlOrcamento.Owner = Owner;
                if (rlOrcamento.ShowDialog() == true)
                {

                }
            }
            if (tgPedidosPendentes.Toggled1 == true)
            {
                SharedVariables.apps.TipoRelatorio = "PedidosPendentes";
                rlMainOrdemProducaoPendente main_rl = new rlMainOrdemProducaoPendente();
                main_rl.Owner = Owner;
                main_rl.Show();

            }
        }

        /// <summary>
        /// Hides the report panel and turns both toggles off so the next opening starts with no
        /// report chosen.
        /// </summary>
        private void btnCancelImp_Click(object sender, RoutedEventArgs e)
        {
            gridEscolhaRelatorio.Visibility = Visibility.Hidden;
            tgOrçamento.trocaStatus(false);
            tgPedidosPendentes.trocaStatus(false);
        }

        /// <summary>
        /// The total editor opens only when Habilit is true.
        /// </summary>
        private void btnTotal_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit == false)
                return;

            edtTotal.IsOpen = true;
        }

        /// <summary>
        /// The wholesale discount check runs before the total is computed, so the total uses the
        /// discount that applies to the quantity. Nothing runs while imgOk.Tag is "D".
        /// </summary>
        private void edtQtd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;

            VerificaSeTemDescontoAtacado();

            CalculaTotal();
        }

        /// <summary>
        /// Runs the same discount then total steps as edtQtd_LostFocus when Return is pressed, so
        /// the total updates without leaving the box.
        /// </summary>
        private void edtQtd_KeyDown(object sender, KeyEventArgs e)
        {

            if (imgOk.Tag.Equals("D"))
                return;

            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                VerificaSeTemDescontoAtacado();

                CalculaTotal();
            }
        }
    }
}
