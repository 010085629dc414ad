/*
 * Lets the user link the supplier's products in an imported NF-e to the store's own product codes,
 * either through a product search dialog or by barcode. It also copies grid cells to the clipboard
 * and corrects an imported item's use quantity and unit, posting the stock difference as a
 * movement. It fills two tree views: imported notes grouped by year, supplier, month and note, and
 * downloadable notes grouped by supplier. Both builders start a short-lived background thread
 * whose only job is to queue the real work on the UI dispatcher, so every await resumes on the UI
 * thread. The handlers share the window's fields: the parsed rows in prod, the parsed XML in
 * response, the data services, and the tree selection state such as CorDaFonte and ArrayTag.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ViewModel;
using EvreVik.ViewModel;
using EvreVik.Functions;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para ImportNFe.xaml
    /// </summary>
    public partial class ImportNFe : Window
    {
        /// <summary>
        /// Opens the product table dialog under this window's owner so the user can choose an own
        /// product for the selected supplier row. When the dialog closes with OK, AnexarMeuCodigo
        /// rewrites the row.
        /// </summary>
        private async void mnTrocarCodigoForne_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridProduto.SelectedItem is DetProd SelectItem)) return;

            var TabelaDeProduto = new Tabela_Produto
            {
                Owner = this.Owner
            };
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            TabelaDeProduto.btnAjuda.Visibility = Visibility.Hidden;
            // When the row already has a reference, the search is run first and awaited, so that
            // the first result row exists before it is preselected. An empty reference opens the
            // dialog with no search and no selection.
            if (!SelectItem.referencia.Equals(""))
            {
                TabelaDeProduto.edtBusca.Text = SelectItem.referencia;
                await TabelaDeProduto.BuscaProduto();
                TabelaDeProduto.GridTabProduto.SelectedIndex = 0;
            }

            // ShowDialog returns null or false on cancel or close, so only an explicit true result
            // attaches a code.
            bool? result = TabelaDeProduto.ShowDialog();
            if (result == true)
            {
                AnexarMeuCodigo();
            }

        }

        private void btnBuscaBarra_Click(object sender, RoutedEventArgs e)
        {
            VincularPorCodigoDeBarra();
        }

        private void mnVincCodBarra_Click(object sender, RoutedEventArgs e)
        {
            VincularPorCodigoDeBarra();
        }

        /// <summary>
        /// Matches the selected row to own products by its EAN barcode. The lookup fills
        /// s_produ.ListProduto. When products are found, the dialog opens in a reduced mode that
        /// shows the XML description beside the results. When none are found, the user is told the
        /// barcode is not linked yet.
        /// </summary>
        private async void VincularPorCodigoDeBarra()
        {
            if (!(GridProduto.SelectedItem is DetProd SelectItem)) return;

            // With no parsed rows the method does nothing and shows no message.
            if (prod != null)
            {
                // num_item is the item's position inside the note, so this loop runs once for each
                // row sharing that position. Each matching row gets its own lookup and dialog.
                foreach (DetProd item in prod.Where(x => x.num_item == SelectItem.num_item))
                {
                    // A row with an empty barcode string is skipped without any message.
                    if (!string.IsNullOrEmpty(item.cEAN.ToString()))
                    {
                        await s_produ.ListaProduto(SharedVariables.apps.StrConn, item.cEAN.ToString(), "BARRA", 0, false);
                        // ListProduto holds the result of the call just awaited. An empty or null
                        // list leads to the "not linked" message below.
                        if (s_produ.ListProduto != null && s_produ.ListProduto.Count > 0)
                        {
                            var TabelaDeProduto = new Tabela_Produto
                            {
                                Owner = this.Owner
                            };
                            TabelaDeProduto.Width = 800;
                            TabelaDeProduto.Height = 400;
                            // The search panel is hidden and the XML product description is shown,
                            // so the user picks among the barcode matches rather than running a
                            // new search.
                            TabelaDeProduto.gridPesquisar.Visibility = Visibility.Hidden;
                            TabelaDeProduto.gridDescProdXML.Visibility = Visibility.Visible;
                            TabelaDeProduto.txtProdXML.Text = item.xProd;
                            TabelaDeProduto.Title = "Código de barra com multiplas entradas... Escolha um produto para usar na importação";
                            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
                            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
                            TabelaDeProduto.edtBusca.Text = item.cEAN.ToString();
                            TabelaDeProduto.BuscaApenProdPDV("P", true);
                            TabelaDeProduto.DefineTipoTelaChamada("CUPOM_FISCAL");
                            bool? result = TabelaDeProduto.ShowDialog();
                            if (result == true)
                            {
                                AnexarMeuCodigo();
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Esse Código de Barra ainda não está vinculado a nenhum produto...", "SSL - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the imported-notes tree from the database. The thread exists only to call
        /// BeginInvoke, so the async lambda, every query and every node change run on the
        /// dispatcher thread. Each level costs one awaited query per parent node. That is one query
        /// per year, one per year and supplier, and one per year, supplier and month.
        /// </summary>
        private void MontaTreeView()
        {
            Thread t = new Thread(new ThreadStart(() =>
             {
                 Thread.CurrentThread.IsBackground = true;
                 Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                  {
                      // The year list is loaded only on the first build. Later rebuilds reuse the
                      // cached list, so a new year shows up only if AnoEmissao is reset elsewhere.
                      if (AnoEmissao == null)
                          AnoEmissao = await s_nfe_ent.ListaAnoEmissao(SharedVariables.apps.StrConn);

                      Limpar();
                      tv.Items.Clear();
                      // A new root is created on each build, and it is attached to tv only after
                      // all levels below it are filled.
                      NoPai = new TreeViewItem();

                      // Each tag passed to CriaPainel has four '/'-separated slots: year, month,
                      // supplier id and note key, with unknown slots left empty. The root's "///"
                      // has all four empty.
                      NoPai.Header = await CriaPainel("/Icons;component/Imagens_16x16/nfe_16x16.png", "Notas", "///");

                      // All nodes share the same context menu instance, so its handlers must work
                      // out the target from the tree selection.
                      NoPai.ContextMenu = menu;
                      NoPai.IsExpanded = true;

                      // Only the first year in the list is expanded. The other years start
                      // collapsed.
                      bool jaPasei = false;
                      foreach (classAnoEmissao N1 in AnoEmissao)
                      {
                          Nivel1 = new TreeViewItem();
                          Nivel1.ContextMenu = menu;
                          // For a year A, Tag1 "A///" splits into A, "", "", "". Only the year
                          // slot is set.
                          string Tag1 = N1.ano.ToString() + "///";
                          Nivel1.Header = await CriaPainel("/Icons;component/Imagens_16x16/Folder/orange-folder.png", N1.ano.ToString(), Tag1);

                          if (!jaPasei)
                          {
                              jaPasei = true;
                              Nivel1.IsExpanded = true;
                          }

                          /* Insere SubMenu na treeView */
                          NoPai.Items.Add(Nivel1);


                          #region Transportadora
                          // Listafornecedor replaces s_nfe_ent.Listfornecedor for this year, and
                          // the foreach below reads that replaced list.
                          await s_nfe_ent.Listafornecedor(SharedVariables.apps.StrConn, N1.ano);
                          foreach (classfornecedor N2 in s_nfe_ent.Listfornecedor)
                          {
                              Nivel2 = new TreeViewItem();
                              Nivel2.ContextMenu = menu;
                              // For year A and supplier 15, Tag2 "A//15/" leaves the month empty
                              // but keeps the supplier in the third slot.
                              string Tag2 = N1.ano.ToString() + "//" + N2.id_clifor.ToString() + "/";
                              Nivel2.Header = await CriaPainel("/Icons;component/Imagens_16x16/fornecedor16x16.png", N2.razaosocial, Tag2);
                              /* Insere SubMenu na treeView */
                              Nivel1.Items.Add(Nivel2);
                              #endregion

                              #region Mes Emissão
                              await s_nfe_ent.ListaMesEmissao(SharedVariables.apps.StrConn, N1.ano, N2.id_clifor);
                              foreach (classMesEmissao N3 in s_nfe_ent.ListMesEmissao)
                              {
                                  Nivel3 = new TreeViewItem();
                                  Nivel3.ContextMenu = menu;
                                  // Month 3 under supplier 15 gives "A/3/15/", which has every
                                  // slot but the note key.
                                  string Tag3 = N1.ano.ToString() + "/" + N3.imes.ToString() + "/" + N2.id_clifor.ToString() + "/";
                                  Nivel3.Header = await CriaPainel("/Icons;component/Imagens_16x16/Folder/orange-folder.png", N3.mes, Tag3);

                                  /* Insere SubMenu na treeView */
                                  Nivel2.Items.Add(Nivel3);
                                  #endregion

                                  #region ListaForneProd
                                  await s_nfe_ent.ListaForneProd(SharedVariables.apps.StrConn, N2.id_clifor, N1.ano, N3.imes);
                                  foreach (classForneProd N4 in s_nfe_ent.Listforneprod)
                                  {
                                      Nivel4 = new TreeViewItem();
                                      Nivel4.ContextMenu = menu;
                                      // The leaf tag fills all four slots, for example "A/3/15/K"
                                      // for a note key K.
                                      string Tag4 = N1.ano.ToString() + "/" + N3.imes.ToString() + "/" + N2.id_clifor.ToString() + "/" + N4.chave;
                                      Nivel4.Header = await CriaPainel("/Icons;component/Imagens_16x16/nfe_16x16.png", "Nº " + N4.num_nfe.ToString() + " - " + N4.chave, Tag4);
                                      /* Insere SubMenu na treeView */
                                      Nivel3.Items.Add(Nivel4);
                                  }
                              }
                          }
                          #endregion
                      }

                      try
                      {
                          // Attaching the finished root in one step puts the whole tree into the
                          // view at once instead of node by node.
                          tv.Items.Add(NoPai);
                      }
                      catch (Exception) { };
                  }));
             }
            ));
            // The thread is marked background and ends as soon as BeginInvoke has queued the work,
            // so it never blocks shutdown.
            t.Start();
        }

        /// <summary>
        /// The notes tree is rebuilt only when the second tab is clicked while a different tab was
        /// last recorded. Clicking the same tab again does nothing. The notes panel is narrowed to
        /// 20 before the rebuild.
        /// </summary>
        private void TabItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TabLateral.SelectedIndex == 1 && !(TabLateral.SelectedIndex == TabAnterior))
            {
                TabAnterior = TabLateral.SelectedIndex;
                GridNotasImport.Width = 20;
                MontaTreeView();
            }
        }

        private void abaImpNFe_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Resetting the recorded tab to 0 makes the next click on the second tab rebuild the
            // tree again.
            TabAnterior = 0;
        }

        /// <summary>
        /// Opens the help address through the shell. Any launch failure is swallowed, so the window
        /// stays usable.
        /// </summary>
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try { 
                Process.Start("https://videos.example/ajuda-importacao-nfe");
            } catch (Exception) { };

        }

        /// <summary>
        /// Copies one cell of the supplier product grid. For the barcode and entry CFOP columns the
        /// value is taken from the bound row rather than from the cell's text.
        /// </summary>
        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            string Col = "";
            string NewTextCopy = "";

            if (!(GridProduto.SelectedItem is DetProd SelectItem)) return;

            try
            {
                // A missing current cell or column makes this line throw. The empty catch turns
                // that into a silent no-op.
                Col = GridProduto.CurrentCell.Column.Header.ToString();
                if (Col.Equals("Cód. Barra"))
                    NewTextCopy = SelectItem.cEAN.ToString();
                else if (Col.Equals("CFOP de Entrada"))
                    NewTextCopy = SelectItem.cFOP;
                else
                {
                    int Col2 = GridProduto.CurrentCell.Column.DisplayIndex;
                    // The first displayed column is never copied.
                    if (Col2 == 0) return;
                    // A cell without a TextBlock throws, and the catch below ignores it, so nothing
                    // is copied.
                    TextBlock b = GridProduto.CurrentCell.Column.GetCellContent(SelectItem) as TextBlock;
                    NewTextCopy = b.Text;
                }
                // The clipboard is set only when one of the branches above produced a text.
                System.Windows.Clipboard.SetDataObject(NewTextCopy);
            }
            catch (Exception)
            { }

        }

        /// <summary>
        /// Opens the correction panel for the selected imported item. It loads the units list and
        /// clears the unit selection, so the user must choose a unit again. It shows the current
        /// quantity and unit. The quantity text set here is read back later as the quantity before
        /// correction.
        /// </summary>
        private async void mnCorrigir_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridProdutoNFe.SelectedItem is ProdImportNFeEntrada SelectItem)) return;

            gridCorrigeEntrada.Visibility = Visibility.Visible;
            cbxUniUso.ItemsSource = await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
            cbxUniUso.SelectedIndex = -1;
            edtDescProd.Text = SelectItem.xProd;
            edtQtdAtualEntrada.Text = SelectItem.qtd_uso.ToString();
            edtUndAtualEntrada.Text = SelectItem.unid_uso;

        }

        private void btnCalcNovaQtd_Click(object sender, RoutedEventArgs e)
        {
            edtCalcNovaQtd.IsOpen = true;
        }

        /// <summary>
        /// Saves a corrected use quantity and unit for the selected item. It validates the input,
        /// writes the change with an SQL update, updates the item in memory, and, for
        /// stock-controlled products, posts the difference through CalcTotalItem.
        /// </summary>
        private async void btnOKCorrigEntrada_Click(object sender, RoutedEventArgs e)
        {
            //Verifica os campos

            if (!(GridProdutoNFe.SelectedItem is ProdImportNFeEntrada SelectItem)) return;

            // A null or zero quantity is rejected before anything is written.
            if ((edtCalcNovaQtd.Value == null) || (edtCalcNovaQtd.Value == 0))
            {
                System.Windows.MessageBox.Show("A quantidade informada não pode ser zerro!", "SSL - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (cbxUniUso.SelectedIndex == -1)
            {
                System.Windows.MessageBox.Show("Uma nova unidade de uso deve ser selecionada!", "SSL - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // If the selected entry is not a classUnidade, the method returns silently and the
            // panel stays open.
            if (!(cbxUniUso.SelectedItem is classUnidade unid)) return;

            // Single quotes are doubled so that a quote in the unit code stays inside the SQL
            // string literal. A null code is written as an empty string.
            string siglaSql = (unid.sigla ?? "").Replace("'", "''");
            if (await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_imp_produto set qtd_uso='" + Aux.ReplaceVirgula(edtCalcNovaQtd.Value.ToString()) + "', unid_uso='" + siglaSql + "' where id ='" + SelectItem.id.ToString() + "';"))
            {
                // The in-memory item changes only when ExcSql reports success, so the grid and the
                // table stay in step.
                SelectItem.qtd_uso = (decimal)edtCalcNovaQtd.Value;
                SelectItem.unid_uso = unid.sigla;

                if (SelectItem.controlar_estoque)
                {
                    // QtdInicial is the quantity shown when the panel opened, which is the value
                    // before this correction. It gives the base for the stock difference.
                    decimal QtdInicial = Aux.ConverterParaDecimal(edtQtdAtualEntrada.Text);
                        
                    await CalcTotalItem(QtdInicial, (decimal)edtCalcNovaQtd.Value);
                }
                
            }
                       
            // The panel is closed and the quantity is reset whether or not the update succeeded.
            gridCorrigeEntrada.Visibility = Visibility.Hidden;
            edtCalcNovaQtd.Value = 0;
            GridProdutoNFe.Items.Refresh();
        }

        /// <summary>
        /// Posts the stock effect of a quantity correction for the selected item of the selected
        /// note. It returns false when either selection is missing. Going from 10 to 12 posts an
        /// "E" movement of 2. Going from 10 to 7 posts an "S" movement of 3. Equal quantities post
        /// nothing and still return true.
        /// </summary>
        private async Task<bool> CalcTotalItem(decimal QtdInicial, decimal NovaQtd)
        {
            if (!(GridProdutoNFe.SelectedItem is ProdImportNFeEntrada SelectItem)) return false;
                       
            if (!(GridNotaFiscal.SelectedItem is classNFeCabXmlEntrada NFEntrada)) return false;
                       
            if (QtdInicial < NovaQtd)
            {
                decimal QtdFinal = NovaQtd - QtdInicial;

                if (QtdFinal > 0)
                {
                    // The movement description names the note number and the supplier, so the
                    // correction can be traced in the stock history.
                    await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "M", SelectItem.id_prod, QtdFinal, SelectItem.ax_padrao, "Correção NF " + NFEntrada.num_nfe.ToString() + " - " + NFEntrada.razaosocial, SharedVariables.apps.id_user, "", 0);
                }
            }
            else if (QtdInicial > NovaQtd)
            {
                decimal QtdFinal = QtdInicial - NovaQtd;

                if (QtdFinal > 0)
                {
                    await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "M", SelectItem.id_prod, QtdFinal, SelectItem.ax_padrao, "ID NFe Correção NF " + NFEntrada.num_nfe.ToString() + " - " + NFEntrada.razaosocial, SharedVariables.apps.id_user, "", 0);
                }
            }
            return true;

        }

        /// <summary>
        /// Closes the correction panel and resets the quantity without touching the database or the
        /// item.
        /// </summary>
        private void btnCancelCorrigEntrada_Click(object sender, RoutedEventArgs e)
        {
            gridCorrigeEntrada.Visibility = Visibility.Hidden;
            edtCalcNovaQtd.Value = 0;
        }

        /// <summary>
        /// Copies the text of the current cell in the imported products grid. Unlike mnCopiar, it
        /// copies the first column too and returns only when there is no column. A cell without a
        /// TextBlock makes b null, and the outer catch swallows the resulting exception.
        /// </summary>
        private void mnCopiarNFePod_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(GridProdutoNFe.SelectedItem is ProdImportNFeEntrada SelectItem)) return;

                int indicecoluna = GridProdutoNFe.CurrentCell.Column.DisplayIndex;
                if (indicecoluna == -1)
                    return;

                TextBlock b = GridProdutoNFe.CurrentCell.Column.GetCellContent(SelectItem) as TextBlock;

                string str = b.Text;

                try
                {
                    System.Windows.Clipboard.SetDataObject(str);
                }
                catch (Exception)
                { }
            }
            catch (Exception)
            { };

        }

        /// <summary>
        /// Applies the own product to the selected supplier row. For each product in app.Produto it
        /// finds the row with the selected code and item number. It writes the own code into the
        /// matching det entry of the parsed XML. It then copies id, code, unit and default
        /// warehouse to the row and marks the unit check. Afterwards, other rows still holding the
        /// supplier's original code receive the same values.
        /// </summary>
        private async void AnexarMeuCodigo()
        {

            if (!(GridProduto.SelectedItem is DetProd SelectItem)) return;

            // The original supplier code is saved first because the loop below overwrites cProd on
            // the row and in the XML.
            string cProdOriginal = SelectItem.cProd;

            foreach (classProduto item in app.Produto)
            {
                foreach (DetProd ip in prod)
                {
                    // Matching on both code and item number rewrites only the selected line, even
                    // when the supplier repeats the same code on several lines.
                    if ((ip.cProd.Equals(SelectItem.cProd)) && (ip.num_item == SelectItem.num_item))
                    {
                        foreach (nfeProcNFeInfNFeDet item2 in response.NFe.infNFe.det)
                        {
                            // The break stops after the first det entry with the same code and
                            // nItem, so only one XML line is rewritten per product.
                            if ((item2.prod.cProd.Equals(SelectItem.cProd)) && (item2.nItem == SelectItem.num_item))
                            {
                                item2.prod.cProd = item.codigo;
                                break;
                            };
                        };

                        ip.id_prod = item.id_prod;
                        ip.referencia = item.codigo;
                        ip.cProd = item.codigo;
                        ip.unid_uso = item.unid_uso;
                        ip.ax_padrao = item.ax_padrao;                        

                        // The own use unit is compared with the XML commercial unit in upper case,
                        // so "un" matches "UN". On a match, both check_code and check_unid become
                        // "T". On a mismatch, only check_code becomes "T" and the red mark is
                        // shown.
                        if (ip.unid_uso.Equals(SelectItem.uCom.ToUpper()))
                        {
                            SelectItem.img_check = "/Icons;component/Imagens_16x16/Checks/mark_vd_vm.png";
                            SelectItem.check_code = "T";
                            SelectItem.check_unid = "T";
                        }
                        else
                        {
                            SelectItem.img_check = "/Icons;component/Imagens_16x16/Checks/mark_vermelho.png";
                            SelectItem.check_code = "T";
                        };

                        break;
                    };
                }
            }

            // The selected row no longer has cProdOriginal, so this reaches only the other lines
            // with the same supplier code. For example, if code X is on items 1 and 3 and item 1
            // is linked, item 3 gets the same id, unit and check marks while its cProd stays X.
            foreach (DetProd item3 in prod.Where(p => p.cProd.Equals(cProdOriginal)))
            {
                item3.id_prod = SelectItem.id_prod;
                item3.ax_padrao = SelectItem.ax_padrao;
                item3.referencia = SelectItem.referencia;
                item3.unid_uso = SelectItem.unid_uso;
                item3.img_check = SelectItem.img_check;
                item3.check_code = SelectItem.check_code;
                item3.check_unid = SelectItem.check_unid;                
            }

            GridProduto.Items.Refresh();

            // Both image tags become "A" only when Verificacoes reports true.
            if (await Verificacoes())
            {
                imgOk.Tag = "A";
                imgCancelar.Tag = "A";
            }

        }

        /// <summary>
        /// When the notes tree loses focus, the selected label gets back the color saved in
        /// CorDaFonte by tv_SelectedItemChanged. If that saved color is white, blue is used instead
        /// so the text stays visible on a plain background.
        /// </summary>
        private void tv_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.TreeView tree && tree.SelectedValue != null)
            {
                if (tree.SelectedItem is TreeViewItem NewSelectTreeView)
                {
                    foreach (System.Windows.Controls.Label b in FindVisualChildren<System.Windows.Controls.Label>(NewSelectTreeView))
                    {
                        string cor = CorDaFonte.ToString();

                        if (cor.Equals("#FFFFFFFF"))
                            b.Foreground = System.Windows.Media.Brushes.Blue;
                        else
                            b.Foreground = CorDaFonte;
                        // Only the first Label found under the node is recolored, which is the
                        // header label and not the labels of child nodes.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the selected label white again on mouse up, which re-highlights a node whose color
        /// was restored by tv_LostFocus. It also scrolls the tree back to the left edge.
        /// </summary>
        private void tv_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.TreeView tree && tree.SelectedValue != null)
            {
                if (tree.SelectedItem is TreeViewItem NewSelectTreeView)
                {
                    foreach (System.Windows.Controls.Label b in FindVisualChildren<System.Windows.Controls.Label>(NewSelectTreeView))
                    {
                        b.Foreground = System.Windows.Media.Brushes.White;
                        break;
                    }
                }
            }
            // The scroll viewer is found by its name in the tree's template, so the handler
            // depends on the template defining "_tv_scrollviewer_".
            ScrollViewer element = tv.Template.FindName("_tv_scrollviewer_", tv) as ScrollViewer;
            element.ScrollToHorizontalOffset(0);
        }

        /// <summary>
        /// Records the selected node's data in shared fields: the text before the first '/' of its
        /// label as RefCodeTreeview, the split label tag in ArrayTag, and the first tag slot as
        /// IdFilhoTreeview. It saves the label's color before turning it white. For a tag
        /// "A/3/15/K", ArrayTag holds A, 3, 15 and K, and IdFilhoTreeview is A.
        /// </summary>
        private void tv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int Count = 0;
            ScrollViewer element = tv.Template.FindName("_tv_scrollviewer_", tv) as ScrollViewer;
            element.ScrollToHorizontalOffset(0);
            if (sender is System.Windows.Controls.TreeView tree && tree.SelectedValue != null)
            {
                Count++; // Somo 1, é o node raiz.
                if (tree.SelectedItem is TreeViewItem NewSelectTreeView)
                {
                    // ArrayTagIdPai is cleared on every selection change and is not set again in
                    // this handler.
                    ArrayTagIdPai = null;
                    //Tenta pegar o pai do pai
                    ItemsControl NewItemCont = ItemsControl.ItemsControlFromItemContainer(NewSelectTreeView);
                    if (NewItemCont != null)
                        foreach (System.Windows.Controls.Label l in FindVisualChildren<System.Windows.Controls.Label>(NewItemCont))
                        {
                            // ArrayTag first takes the tag of the first label under the parent
                            // container. It keeps that value only if the selected node has no
                            // Label of its own, because the loop below overwrites it.
                            ArrayTag = l.Tag.ToString().Split('/');
                            break;
                        }

                    //Pega a referência e o id do item selecionado.
                    foreach (System.Windows.Controls.Label b in FindVisualChildren<System.Windows.Controls.Label>(NewSelectTreeView))
                    {
                        string ConteudoLabel = b.Content.ToString();

                        // The color is saved before the label is whitened, so tv_LostFocus can
                        // restore it.
                        CorDaFonte = b.Foreground;
                        b.Foreground = System.Windows.Media.Brushes.White;

                        string[] arrayRefCode = ConteudoLabel.Split('/');
                        // For a leaf label such as "Nº 12 - K", there is no '/', so the whole
                        // trimmed text becomes RefCodeTreeview.
                        RefCodeTreeview = arrayRefCode[0].Trim();

                        ArrayTag = b.Tag.ToString().Split('/');
                        IdFilhoTreeview = ArrayTag[0];
                        break;
                    }

                    //Verificar o nível do filho que estar selecionado
                    ItemsControl NewItem = ItemsControl.ItemsControlFromItemContainer(NewSelectTreeView);
                    // Walks up the containers while they are TreeViewItems. Count ends as the
                    // node's depth, with the root counted as 1.
                    while ((NewItem != null) && (NewItem.GetType() == typeof(TreeViewItem)))
                    {
                        Count += 1;
                        NewItem = ItemsControl.ItemsControlFromItemContainer(NewItem);
                    }
                    string levelInd = Count.ToString();
                }
            }
        }

        private void mnVincCliente_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Creates fresh nodes for the downloadable-notes tree and builds its context menu. The
        /// menu holds "Copy key", a manifest submenu with three event choices, "Save XML" and
        /// "Delete", each wired to its handler. The manifest entry has no click handler of its own,
        /// so the actions come only from its three children.
        /// </summary>
        private void LimparXMLBaixar()
        {
            XmlNoPai = new TreeViewItem();
            XmlNivel1 = new TreeViewItem();
            XmlNivel2 = new TreeViewItem();
            menuXML = new System.Windows.Controls.ContextMenu();
            menuXML.Cursor = System.Windows.Input.Cursors.Hand;

            // The icon paths are pack-style relative URIs into the icons assembly.
            // UriKind.RelativeOrAbsolute lets BitmapImage resolve them.
            Image img = new Image();
            System.Windows.Controls.MenuItem menuItemNvl1 = new System.Windows.Controls.MenuItem();
            menuItemNvl1.Cursor = System.Windows.Input.Cursors.Hand;
            menuItemNvl1.Header = "Copiar chave";
            img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/copy-icon_16x16.png", UriKind.RelativeOrAbsolute));
            menuItemNvl1.Visibility = Visibility.Visible;
            menuItemNvl1.Icon = img;
            menuXML.Items.Add(menuItemNvl1);
            menuItemNvl1.Click += new RoutedEventHandler(mnCopiarChave_Click);

            System.Windows.Controls.MenuItem menuItemMenifesto = new System.Windows.Controls.MenuItem();
            menuItemMenifesto.Cursor = System.Windows.Input.Cursors.Hand;
            menuItemMenifesto.Header = "Manifesto NFe";
            Image imgMenifesta = new Image();
            imgMenifesta.Width = 16;
            imgMenifesta.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Manifesto_16x16.png", UriKind.RelativeOrAbsolute));
            menuItemMenifesto.Icon = imgMenifesta;
            menuItemMenifesto.Visibility = Visibility.Visible;
            menuXML.Items.Add(menuItemMenifesto);

            // A new Image is made for each menu item because one WPF element can have only one
            // visual parent and cannot serve as the icon of two items.
            img = new Image();
            System.Windows.Controls.MenuItem ConfirmaOperacao = new System.Windows.Controls.MenuItem();
            ConfirmaOperacao.Cursor = System.Windows.Input.Cursors.Hand;
            ConfirmaOperacao.Header = "Confirmação da operação";
            img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Ok_16x16.png", UriKind.RelativeOrAbsolute));
            ConfirmaOperacao.Visibility = Visibility.Visible;
            ConfirmaOperacao.Icon = img;
            menuItemMenifesto.Items.Add(ConfirmaOperacao);
            ConfirmaOperacao.Click += new RoutedEventHandler(mnConfOperacao_Click);

            img = new Image();
            System.Windows.Controls.MenuItem DesconhecimentoOperacao = new System.Windows.Controls.MenuItem();
            DesconhecimentoOperacao.Cursor = System.Windows.Input.Cursors.Hand;
            DesconhecimentoOperacao.Header = "Desconhecimento da operação";
            img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Cancelar_16x16.png", UriKind.RelativeOrAbsolute));
            DesconhecimentoOperacao.Visibility = Visibility.Visible;
            DesconhecimentoOperacao.Icon = img;
            menuItemMenifesto.Items.Add(DesconhecimentoOperacao);
            DesconhecimentoOperacao.Click += new RoutedEventHandler(mnDescoOperacao_Click);

            img = new Image();
            System.Windows.Controls.MenuItem OperacaoNãoRealizada = new System.Windows.Controls.MenuItem();
            OperacaoNãoRealizada.Cursor = System.Windows.Input.Cursors.Hand;
            OperacaoNãoRealizada.Header = "Operação não realizada";
            img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
            OperacaoNãoRealizada.Visibility = Visibility.Visible;
            OperacaoNãoRealizada.Icon = img;
            menuItemMenifesto.Items.Add(OperacaoNãoRealizada);
            OperacaoNãoRealizada.Click += new RoutedEventHandler(mnOperacaoNãoRealizada_Click);

            img = new Image();
            System.Windows.Controls.MenuItem menuItemnvl3 = new System.Windows.Controls.MenuItem();
            menuItemnvl3.Cursor = System.Windows.Input.Cursors.Hand;
            menuItemnvl3.Header = "Salvar XML";
            img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/save-down_16x16.png", UriKind.RelativeOrAbsolute));
            menuItemnvl3.Visibility = Visibility.Visible;
            menuItemnvl3.Icon = img;
            menuXML.Items.Add(menuItemnvl3);
            menuItemnvl3.Click += new RoutedEventHandler(mnSalvarXMLDaTreview_Click);

            img = new Image();
            System.Windows.Controls.MenuItem menuItemExcluir = new System.Windows.Controls.MenuItem();
            menuItemExcluir.Cursor = System.Windows.Input.Cursors.Hand;
            menuItemExcluir.Header = "Excluir";
            img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
            menuItemExcluir.Visibility = Visibility.Visible;
            menuItemExcluir.Icon = img;
            menuXML.Items.Add(menuItemExcluir);
            menuItemExcluir.Click += new RoutedEventHandler(ExcluirXML_Click);

        }

        /// <summary>
        /// Rebuilds the downloadable-notes tree using the same dispatcher pattern as MontaTreeView.
        /// Rows from BuscaInfoXmlBaixar are grouped under supplier nodes, and each note node gets
        /// menuXML and the row itself through CriaPainel. The notes panel is shown only when rows
        /// exist, and it gets its width back after the tree is filled.
        /// </summary>
        private void MontaTreeViewXMLBaixar()
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                {

                    // LimparXMLBaixar runs first so that menuXML exists before the note nodes
                    // below take it as their context menu.
                    LimparXMLBaixar();

                    tvXML.Items.Clear();
                    XmlNoPai = new TreeViewItem();

                    XmlNoPai.Header = await CriaPainel("/Icons;component/Imagens_16x16/nfe_16x16.png", "Notas Disponível", "");
                    XmlNoPai.IsExpanded = true;

                    #region SELECT CABEÇALHO
                    bool jaPasei = false;

                    if (!jaPasei)
                    {
                        jaPasei = true;
                        XmlNivel1.IsExpanded = true;
                    }

                    #region ITEM
                    try
                    {
                        string NomeFornece = "";

                        await sInfoXML.BuscaInfoXmlBaixar(SharedVariables.apps.StrConn);
                        // A non-empty result shows the notes panel. An empty result hides it, and
                        // the tree then gets a root with no suppliers.
                        if ( sInfoXML.ListInfoXmlBaixar != null && sInfoXML.ListInfoXmlBaixar.Count > 0) GridNotasImport.Visibility = Visibility.Visible; else GridNotasImport.Visibility = Visibility.Hidden;

                        foreach (ClassListInfoXmlBaixar item in sInfoXML.ListInfoXmlBaixar)
                        {

                            // A supplier node is started only when the name differs from the
                            // previous row. Grouping therefore depends on the rows' order: names
                            // A, A, B, A give three supplier nodes, A with two notes, then B, then
                            // A again.
                            if (!NomeFornece.Equals(item.razao_social))
                            {
                                NomeFornece = item.razao_social;

                                XmlNivel1 = new TreeViewItem();
                                string Tag1 = item.id.ToString();
                                XmlNivel1.Header = await CriaPainel("/Icons;component/Imagens_16x16/fornecedor16x16.png", item.razao_social, "");
                                XmlNoPai.Items.Add(XmlNivel1);

                                XmlNivel2 = new TreeViewItem();
                                XmlNivel2.ContextMenu = menuXML;
                                string Tag2 = item.id.ToString();
                                XmlNivel2.Header = await CriaPainel("/Icons;component/Imagens_16x16/nfe_16x16.png", item.chave, "", item);
                                XmlNivel1.Items.Add(XmlNivel2);
                            }
                            else
                            {
                                XmlNivel2 = new TreeViewItem();
                                XmlNivel2.ContextMenu = menuXML;
                                string Tag2 = item.id.ToString();
                                XmlNivel2.Header = await CriaPainel("/Icons;component/Imagens_16x16/nfe_16x16.png", item.chave, "", item);
                                XmlNivel1.Items.Add(XmlNivel2);
                            }
                        }
                        // The root is attached only if the whole loop finished. An exception
                        // anywhere above skips this step and the width restore, and the empty
                        // catch hides it.
                        tvXML.Items.Add(XmlNoPai);
                        GridNotasImport.Width = LarguraAba;

                    }
                    catch (Exception)
                    { }
                    #endregion
                    #endregion
                }));

            }
            ));
            t.Start();

        }

        /// <summary>
        /// Does the same color restore for the downloadable-notes tree and reads the same
        /// CorDaFonte field as tv_LostFocus, so the color restored is the last one saved by either
        /// tree's selection.
        /// </summary>
        private void tvXML_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.TreeView tree && tree.SelectedValue != null)
            {
                if (tree.SelectedItem is TreeViewItem NewSelectTreeView)
                {
                    foreach (System.Windows.Controls.Label b in FindVisualChildren<System.Windows.Controls.Label>(NewSelectTreeView))
                    {
                        string cor = CorDaFonte.ToString();

                        if (cor.Equals("#FFFFFFFF"))
                            b.Foreground = System.Windows.Media.Brushes.Blue;
                        else
                            b.Foreground = CorDaFonte;
                        break;
                    }
                }
            }
        }
    }
}
