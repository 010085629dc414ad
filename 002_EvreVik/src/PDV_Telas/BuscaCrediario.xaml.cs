/*
 * Shows a search window for receivable instalments: it filters by due year, status and,
 * optionally, one grid column, lets the user mark rows for settlement and keeps per-month totals
 * of what is marked. BuscaDados turns the chosen column and typed text into a condition, queries
 * through sCred and binds sCred.ListCrediarioReceber to GridContas, clearing the totals. Clicking
 * a row's check image or pressing Enter toggles its baixar flag and adjusts ListTotVcto.
 * BaixarParcelas copies the marked rows into the shared SharedList.appl.ListCrediarioReceber,
 * which Inicializar empties, and closes with DialogResult true. Closing with marked unpaid rows
 * offers that settlement first.
 */
using EvreVik.Properties;
using EvreVik.Selects;
using EvreVik.ViewModel;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ViewModel;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Lógica interna para BuscaCrediario.xaml
    /// </summary>
    public partial class BuscaCrediario : Window
    {
        /// <summary>
        /// Becomes the window's DialogResult. Only BaixarParcelas sets it to true; the S shortcuts
        /// set it back to false before closing.
        /// </summary>
        bool PodeAtualizar = false;
        /// <summary>
        /// Holds the last search result in ListCrediarioReceber, which the grid, the marking
        /// handlers and BaixarParcelas all read.
        /// </summary>
        SelectCrediario sCred = new SelectCrediario();
        SelectFinanceiro sDupli = new SelectFinanceiro();
        ClassUpdate SQL = new ClassUpdate();
        App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// One entry per due month and year, with the summed open balance (vdup - vpago) of the
        /// marked rows. Each search empties it.
        /// </summary>
        ObservableCollection<TotalVencimentos> ListTotVcto = new ObservableCollection<TotalVencimentos>();
        string TipoBusca = "";
        string TipoCadastro = "";
        /// <summary>
        /// TEXTO is the filter value and COLUNA the database column, both set by mnFiltrar_Click.
        /// They stay in place until chkColunaBusca is unchecked.
        /// </summary>
        string TEXTO = "";
        string COLUNA = "";
        decimal ValorTotalBaixar = 0;
        /// <summary>
        /// Year range passed to the query as strings. AnoFIM is always AnoINI + 1, so choosing 2024
        /// sends "2024" and "2025".
        /// </summary>
        int AnoINI = 0, AnoFIM = 0;
        public BuscaCrediario()
        {
            InitializeComponent();
            Inicializar();
        }

        /// <summary>
        /// Async void, so the window can appear before the year list arrives. The combo text is
        /// copied from txtAno only after the await.
        /// </summary>
        private async void Inicializar()
        {
            TipoBusca = "ABERTO";
            GridContas.Columns[1].Visibility = Visibility.Hidden;
            Atalhos.Visibility = Visibility.Hidden;
            txtAno.Text = DateTime.Now.Year.ToString();
            // Empties the shared settlement list so that only rows chosen in this window are
            // handed back to the caller.
            SharedList.appl.ListCrediarioReceber = new List<ClassPDVAuxCrediarioReceber>();
            cbxAnos.ItemsSource = await sDupli.SelectAnoVencDuplicatas(SharedVariables.apps.StrConn);
            cbxAnos.Text = txtAno.Text;
            edtBusca.Focus();
        }

        public void BuscaDados()
        {
            // Works on a copy so that the " like " or " =" suffix is not stored in COLUNA and
            // added again on the next search.
            string COLUNAAUX = COLUNA;

            // The null checks cover calls made while named controls may not exist yet, such as a
            // selection event raised during loading.
            if (GridLoader != null)
                GridLoader.Visibility = Visibility.Visible;

            if (chkColunaBusca != null)
            {
                if (chkColunaBusca.IsChecked == true)
                {
                    // Money columns lose the currency prefix and thousands dots, and the decimal
                    // comma becomes a dot: "R$ 1.234,56" becomes "1234.56". In date columns,
                    // slashes are turned into dots.
                    if (COLUNA.Equals("vdup") || COLUNA.Equals("juros") || COLUNA.Equals("vDesconto") || COLUNA.Equals("desconto") || COLUNA.Equals("vpago"))
                        TEXTO = edtBusca.Text.Replace("R$ ", "").Replace(".", "").Replace(",", ".").Trim();
                    else if (COLUNA.Equals("dvenc") || COLUNA.Equals("data_lancamento"))
                        TEXTO = edtBusca.Text.Replace("/", ".").Trim();
                    else
                        TEXTO = edtBusca.Text.Trim();

                    // Text columns use a LIKE match, with the raw search text wrapped in %
                    // wildcards. Any other column gets an equality operator.
                    if (COLUNA.Equals("razaosocial") || COLUNA.Equals("obs"))
                    {
                        COLUNAAUX += " like ";
                        TEXTO = "%" + edtBusca.Text + "%";
                    }
                    else
                    {
                        COLUNAAUX += " =";
                    }
                }

                // The query runs only when a year is selected in cbxAnos. The year-stepping text
                // box is not read here.
                if (cbxAnos.SelectedIndex > -1)
                {
                    AnoINI = Aux.StringToInt(cbxAnos.Text);
                    AnoFIM = AnoINI + 1;

                    // The worker thread only queues the async lambda on the UI dispatcher, so the
                    // query continuation and all grid updates run on the UI thread.
                    new Thread(() =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(async () =>
                        {
                            // After the await, the rows are read from sCred.ListCrediarioReceber
                            // rather than from the returned value.
                            await sCred.ListaCrediarioReceber(SharedVariables.apps.StrConn, AnoINI.ToString(), AnoFIM.ToString(), edtBusca.Text.Trim(), TipoBusca, COLUNAAUX, TEXTO);
                            foreach (var item in sCred.ListCrediarioReceber)
                            {
                                // Every fresh row starts with the unchecked image. Totals are
                                // cleared next because earlier marks belong to the replaced list.
                                item.imgCheck = "F";
                            }
                            GridContas.ItemsSource = sCred.ListCrediarioReceber;
                            ListTotVcto.Clear();
                            GridTotal.ItemsSource = ListTotVcto.OrderBy(x => x.id_mes);
                            GridLoader.Visibility = Visibility.Hidden;
                        }));
                    }).Start();
                }
            }
        }

        /// <summary>
        /// Runs a search when Enter is released in the search box.
        /// </summary>
        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                BuscaDados();
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaDados();
        }

        private void btnMenos_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click if the displayed year is not a valid short. It then steps the year
            // and leaves edit mode.
            if (!short.TryParse(txtAno.Text, out short ano)) return;
            txtAno.Text = (ano - 1).ToString();
            edtAno.Visibility = Visibility.Hidden;
            txtAno.Visibility = Visibility.Visible;
            edtAno.Text = txtAno.Text;
        }

        private void btnMais_Click(object sender, RoutedEventArgs e)
        {
            if (!short.TryParse(txtAno.Text, out short ano)) return;
            txtAno.Text = (ano + 1).ToString();
            edtAno.Visibility = Visibility.Hidden;
            txtAno.Visibility = Visibility.Visible;
            edtAno.Text = txtAno.Text;
        }

        /// <summary>
        /// Clicking the year label swaps it for an editable box holding the same value, fully
        /// selected for typing.
        /// </summary>
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            txtAno.Visibility = Visibility.Hidden;
            edtAno.Visibility = Visibility.Visible;
            edtAno.Text = txtAno.Text;
            edtAno.Focus();
            edtAno.SelectAll();
        }

        /// <summary>
        /// Enter commits the typed year to the label without validation. The ± buttons later skip
        /// non-numeric text through TryParse.
        /// </summary>
        private void edtAno_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                edtAno.Visibility = Visibility.Hidden;
                txtAno.Text = edtAno.Text;
                txtAno.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Passes the wheel event and the grid to the mouse helper.
        /// </summary>
        private void GridTotal_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridTotal, e);
        }

        private void GridContas_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }
        private void GridContas_LoadingRow(object sender, DataGridRowEventArgs e)
        {

        }
        private void GridContas_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridContas, e);
        }
        /// <summary>
        /// Asks about settlement only when some marked row is still unpaid. Yes runs
        /// BaixarParcelas, which sets DialogResult itself, and then returns early. Any other answer
        /// falls through and uses PodeAtualizar.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (sCred.ListCrediarioReceber != null)
            {
                if (sCred.ListCrediarioReceber.Where(x => x.baixar == true && x.pago == false).Count() > 0)
                {
                    MessageBoxResult resultadoMessageBox = MessageBox.Show("Deseja baixar os valores que foram selecionados?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (resultadoMessageBox)
                    {
                        case MessageBoxResult.Yes:
                            BaixarParcelas();
                            return;
                    }
                }
            }

            DialogResult = PodeAtualizar;
        }

        /// <summary>
        /// Filters by the value of the clicked cell: the cell text becomes TEXTO, the column's
        /// SortMemberPath becomes COLUNA and its header labels the check box. vJuros and vDesconto
        /// are renamed to juros and desconto. Any exception, such as a cell that is not a
        /// TextBlock, is swallowed, and the previous TEXTO stays in place. Example: a juros cell
        /// showing "R$ 10,00" is searched as juros = 10.00.
        /// </summary>
        private void mnFiltrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ss = GridContas.SelectedItem as EvreVik.ViewModel.classTitulosReceber;
                if (ss != null)
                {
                    if (GridContas.CurrentCell.Column != null)
                    {
                        TEXTO = (GridContas.CurrentCell.Column.GetCellContent(ss) as TextBlock).Text;
                        COLUNA = GridContas.CurrentCell.Column.SortMemberPath;
                        chkColunaBusca.Content = GridContas.CurrentCell.Column.Header.ToString();
                        if (COLUNA.Equals("vJuros"))
                            COLUNA = "juros";
                        if (COLUNA.Equals("vDesconto"))
                            COLUNA = "desconto";
                    }
                }
            }
            catch (Exception)
            {

            }
            // Setting the check box to checked here does not raise the Unchecked handler. The %
            // marks are stripped so a previous LIKE value does not show wildcards in the box.
            chkColunaBusca.IsChecked = true;
            gridFiltrar.Visibility = Visibility.Visible;
            edtBusca.Text = TEXTO.Replace("%", "");
            BuscaDados();
        }

        private void mnBaixarTitulo_Click(object sender, RoutedEventArgs e)
        {
            BaixarParcelas();
        }

        /// <summary>
        /// Needs a prior search. Each marked row is added to the shared list with its open balance:
        /// vdup 100 and vpago 30 pass 70, together with id, id_nf, ndup, 0 and dvenc. Unlike the
        /// closing prompt, this method also copies rows already marked paid.
        /// </summary>
        private void BaixarParcelas()
        {
            if (sCred.ListCrediarioReceber == null)
            {
                MessageBox.Show("Realize uma busca antes de tentar baixar uma parcela!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (sCred.ListCrediarioReceber.Where(x => x.baixar == true).Count() > 0)
            {
                foreach (var itemGrid in sCred.ListCrediarioReceber.Where(x => x.baixar == true))
                {
                    SharedList.appl.ListCrediarioReceber.Add(new global::ViewModel.ClassPDVAuxCrediarioReceber(itemGrid.id, itemGrid.id_nf, itemGrid.ndup, itemGrid.vdup - itemGrid.vpago, 0, itemGrid.dvenc));
                    // Clearing baixar means the Closing handler finds no marked rows when
                    // DialogResult closes the window, so the user is not asked again.
                    itemGrid.baixar = false;
                }
                PodeAtualizar = true;
                DialogResult = PodeAtualizar;
            }
            else
            {
                MessageBox.Show("Selecione na Tabela alguma parcela para baixar!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
        }

        /// <summary>
        /// Refreshes the grid and warns when the current result has no unpaid row left.
        /// </summary>
        private void AcaoEscolhaTitulo()
        {
            GridContas.Items.Refresh();
            if (sCred.ListCrediarioReceber.Where(x => x.pago == false).Count() == 0)
            {
                MessageBox.Show("A Tabela não tem nenhuma parcela que possa ser baixada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
        }

        /// <summary>
        /// Asks for confirmation, showing the amount in pt-BR currency, so 1234.5 appears as R$
        /// 1.234,50. It then flags the instalment as cancelled in nfe_duplicata. Only after the
        /// update succeeds is the row changed in place and given the delete icon; no new query is
        /// run.
        /// </summary>
        private async void mnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridContas.SelectedItem is EvreVik.ViewModel.classTitulosReceber item)) return;

            MessageBoxResult resultadoMessageBox = MessageBox.Show("Deseja cancelar esta parcela no valor de " + string.Format(new CultureInfo("pt-BR"), "{0:c}", item.vdup) + "\r\n" +
                                                                   "Emitido para: " + item.razaosocial, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (resultadoMessageBox)
            {
                case MessageBoxResult.Yes:

                    string UPDATE = "update nfe_duplicata set cancelado = 'T' WHERE id ='" + item.id + "'";
                    if (await SQL.ExcSql(SharedVariables.apps.StrConn, UPDATE))
                    {
                        item.cancelado = true;
                        item.imgPago = "/Icons;component/Imagens_16x16\\delete_X_16x16.png";
                        GridContas.Items.Refresh();
                    }

                    break;
            }
        }

        private void mnCadTitulo_Click(object sender, RoutedEventArgs e)
        {
            AbrirTitulo();
        }

        /// <summary>
        /// Opens the title editor for the selected row, owned by this window's owner. myTag and
        /// Restaurar are awaited before ShowDialog so the form is filled first.
        /// </summary>
        private async void AbrirTitulo()
        {
            if (!(GridContas.SelectedItem is EvreVik.ViewModel.classTitulosReceber item)) return;

            string TipoCadClifor = "C"; // C= Cliente, F= Fornecedor, T= Transportador, R= Representante, E= Colaborador/Funcionario

            // Later checks override earlier ones, so the order of precedence is E, R, T, F, C. A
            // record that is both client and supplier opens as "F".
            if (item.cad_cliente == true)
                TipoCadClifor = "C";
            if (item.cad_fornecedor == true)
                TipoCadClifor = "F";
            if (item.cad_transportador == true)
                TipoCadClifor = "T";
            if (item.cad_representante == true)
                TipoCadClifor = "R";
            if (item.cad_funcionario == true)
                TipoCadClifor = "E";

            cad_titulos Titulos = new cad_titulos
            {
                Owner = Owner
            };

            await Titulos.myTag(TipoCadastro, item.id_clifor, TipoCadClifor); // Setando o ID do cliente
            await Titulos.Restaurar(item.id, item.id_nf, item.id_nfs, item.id_nfentrada, item.id_avulso, item.num_serie_nf, item.id_clifor);
            var titulo = Titulos.ShowDialog();
            // On a saved edit, rebuilds the operator suffix the same way as BuscaDados, reusing
            // the already normalised TEXTO. The returned list is bound directly, without resetting
            // check images or the totals.
            if (titulo == true)
            {
                string COLUNAAUX = COLUNA;
                if (chkColunaBusca.IsChecked == true)
                    COLUNAAUX += (COLUNA.Equals("razaosocial") || COLUNA.Equals("obs")) ? " like " : " =";
                GridContas.ItemsSource = await sCred.ListaCrediarioReceber(SharedVariables.apps.StrConn, AnoINI.ToString(), AnoFIM.ToString(), edtBusca.Text.Trim(), TipoBusca, COLUNAAUX, TEXTO);
            }
        }

        /// <summary>
        /// Needs at least two selected rows. It adds up the full vdup of the rows that are not
        /// cancelled, so 100, a cancelled 50 and 25 give 125, then clears the selection.
        /// </summary>
        private void mnSomaLinhas_Click(object sender, RoutedEventArgs e)
        {
            if (GridContas.SelectedItems.Count > 1)
            {
                List<EvreVik.ViewModel.classTitulosReceber> itensCollection = new List<EvreVik.ViewModel.classTitulosReceber>();
                for (int i = 0; i < GridContas.SelectedItems.Count; i++)
                {
                    itensCollection.Add((EvreVik.ViewModel.classTitulosReceber)GridContas.SelectedItems[i]);
                }
                decimal results = itensCollection.Where(x => x.cancelado == false).Sum(x => x.vdup);
                MessageBox.Show("Valor total selecionado: " + string.Format(new CultureInfo("pt-BR"), "{0:c}", results), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                GridContas.SelectedIndex = -1;
            }
            else
            {
                MessageBox.Show("Você deve selecionar mais de uma linha para Somar. Utilize a tecla Shift ou CTRL para selecionar mais de uma linha.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
        }

        /// <summary>
        /// Unchecking removes the column filter, leaving COLUNA and TEXTO empty, and searches again
        /// without a condition.
        /// </summary>
        private void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
            edtBusca.Text = "";
            TEXTO = "";
            COLUNA = "";
            gridFiltrar.Visibility = Visibility.Hidden;
            BuscaDados();
        }

        /// <summary>
        /// Keyboard dispatcher. Each letter shortcut works with Ctrl, and also without a modifier
        /// when the search box does not have focus, so letters can still be typed there.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape first closes the shortcut panel. Only when the panel is hidden does the key
            // pass on.
            if (e.Key == Key.Escape)
            {
                if (Atalhos.IsVisible)
                {
                    Atalhos.Visibility = Visibility.Hidden;
                    e.Handled = true;
                    return;
                }
            }

            if (e.Key == Key.Return)
            {
                // Handled is set so the grid does not move the row itself, because
                // MarcarParaBaixar already advances to the next row.
                if (GridContas.IsFocused)
                {
                    e.Handled = true;
                    MarcarParaBaixar();

                    return;
                }
                if (cbxAnos.IsFocused || cbxTipoBusca.IsFocused || edtBusca.IsFocused)
                {
                    BuscaDados();
                    edtBusca.Focus();
                }
                else
                {
                    if (GridContas.SelectedItem != null)
                        MarcarParaBaixar();
                }


                // Leaves Return unhandled in the search and other branches so the controls still
                // receive it.
                e.Handled = false;
            }

            // Ctrl+A toggles the shortcut panel. The else branch holds every other shortcut, so
            // Ctrl+A never also opens the year list.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                & e.Key == Key.A)
            {
                if (Atalhos.IsVisible)
                    Atalhos.Visibility = Visibility.Hidden;
                else
                    Atalhos.Visibility = Visibility.Visible;

                e.Handled = true;
            }
            else
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift
               && e.Key == Key.A)
                {
                    cbxAnos.Focus();
                    cbxAnos.IsDropDownOpen = true;
                    e.Handled = true;
                }

                if (e.Key == Key.A && !edtBusca.IsFocused)
                {
                    cbxAnos.Focus();
                    cbxAnos.IsDropDownOpen = true;
                    e.Handled = true;
                }

                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                && e.Key == Key.B)
                {
                    BaixarParcelas();
                    e.Handled = true;
                }

                if (e.Key == Key.B && !edtBusca.IsFocused)
                {
                    BaixarParcelas();
                    e.Handled = true;
                }

                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                && e.Key == Key.F)
                {
                    cbxTipoBusca.Focus();
                    cbxTipoBusca.IsDropDownOpen = true;
                    e.Handled = true;
                }

                if (e.Key == Key.F && !edtBusca.IsFocused)
                {
                    cbxTipoBusca.Focus();
                    cbxTipoBusca.IsDropDownOpen = true;
                    e.Handled = true;
                }

                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                && e.Key == Key.P)
                {
                    BuscaDados();
                    edtBusca.Focus();
                    e.Handled = true;
                }

                if (e.Key == Key.P && !edtBusca.IsFocused)
                {
                    BuscaDados();
                    edtBusca.Focus();
                    e.Handled = true;
                }

                // S closes with PodeAtualizar false. Window_Closing can still offer settlement if
                // unpaid rows are marked.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
                && e.Key == Key.S)
                {
                    PodeAtualizar = false;
                    e.Handled = false;
                    Close();
                }

                if (e.Key == Key.S && !edtBusca.IsFocused)
                {
                    PodeAtualizar = false;
                    e.Handled = false;
                    Close();
                }

                // Tab moves from the search box to the first row only when the grid has rows. Down
                // does so whenever the search box has focus.
                if ((e.Key == Key.Tab && edtBusca.IsFocused && GridContas.Items.Count > 0)
                        || e.Key == Key.Down && edtBusca.IsFocused)
                {
                    GridContas.Focus();
                    GridContas.SelectedIndex = 0;
                    e.Handled = true;
                }

                if (e.Key == Key.T && !edtBusca.IsFocused && GridContas.Items.Count > 0)
                {
                    GridContas.Focus();
                    GridContas.SelectedIndex = 0;
                    e.Handled = true;
                }

                // Moves the selection by hand within the bounds: Down stops at the last row and Up
                // stops at row 0.
                if (e.Key == Key.Down && GridContas.IsFocused)
                {
                    if (GridContas.SelectedIndex != GridContas.Items.Count - 1)
                        GridContas.SelectedIndex += 1;
                    e.Handled = true;
                }

                else
                  if (e.Key == Key.Up && GridContas.IsFocused)
                {
                    if (GridContas.SelectedIndex > 0)
                        GridContas.SelectedIndex -= 1;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Acts only when the click lands on an Image with a Tag, which is the row's check image;
        /// any other source returns at once. It then walks up the visual tree to the cell or column
        /// header.
        /// </summary>
        private void GridContas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool IsImage = false;

            DependencyObject source = (DependencyObject)e.OriginalSource;
            try
            {
                Image IMGS = source as Image;
                if (IMGS != null)
                {
                    if (IMGS.Tag != null)
                        IsImage = true;
                }
                else
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }
            while (source != null && !(source is DataGridCell) && !(source is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            }

            if (source == null)
            {
                return;
            }

            if (source is System.Windows.Controls.Primitives.DataGridColumnHeader)
            {
                System.Windows.Controls.Primitives.DataGridColumnHeader colHeader = source as System.Windows.Controls.Primitives.DataGridColumnHeader;
            }

            if (source is DataGridCell && IsImage)
            {
                var cell = source as DataGridCell;

                var gg = (cell.DataContext as EvreVik.ViewModel.classTitulosReceber);

                // Verifica se ja existe algum vencimento com o mesmo mês
                int Mes = gg.dvenc.Month;
                // At most one bucket exists per month and year, because a bucket is added only
                // when this count is 0. TextoMes is the two-digit month, a slash and the year, so
                // month 3 gives "03/" plus the year.
                int TotVencAtu = ListTotVcto.Where(x => (x.id_mes == Mes) && (x.Ano == gg.dvenc.Year)).Count();
                string TextoMes = Mes.ToString("00") + "/" + gg.dvenc.Year.ToString();

                // Unmarking subtracts the row's open balance and removes the bucket when it
                // reaches zero or less. Example: rows of 100 and 50 make 150; unmarking the 100
                // leaves 50, and unmarking the 50 removes the bucket.
                if (gg.baixar == true)
                {
                    gg.imgCheck = "F";
                    gg.baixar = false;
                    if (TotVencAtu == 0)
                        ListTotVcto.Add(new TotalVencimentos(Mes, gg.dvenc.Year, TextoMes, gg.vdup - gg.vpago));
                    else
                    {
                        bool Apaga = false;
                        TotalVencimentos exclui = null;
                        foreach (var item in ListTotVcto.Where(x => (x.id_mes == Mes) && (x.Ano == gg.dvenc.Year)))
                        {
                            item.Valor -= gg.vdup - gg.vpago;
                            if (item.Valor <= 0)
                            {
                                Apaga = true;
                                exclui = item;
                            }
                        }
                        if (Apaga)
                            ListTotVcto.Remove(exclui);
                    }

                }
                else
                {
                    // Marking adds the open balance: vdup 200 with vpago 50 adds 150, either as a
                    // new bucket or to the existing one.
                    gg.imgCheck = "T";
                    gg.baixar = true;
                    if (TotVencAtu == 0)
                        ListTotVcto.Add(new TotalVencimentos(Mes, gg.dvenc.Year, TextoMes, gg.vdup - gg.vpago));
                    else
                    {
                        foreach (var item in ListTotVcto.Where(x => (x.id_mes == Mes) && (x.Ano == gg.dvenc.Year)))
                            item.Valor += gg.vdup - gg.vpago;
                    }
                }


                GridContas.Items.Refresh();
                // Sorted only by month number, so the same month of different years sits side by
                // side.
                GridTotal.ItemsSource = ListTotVcto.OrderBy(x => x.id_mes);
                GridTotal.Items.Refresh();
            }
        }

        /// <summary>
        /// Keyboard form of the check-image toggle, using the same bucket rules. It then moves the
        /// selection to the next row unless it is on the last one.
        /// </summary>
        private void MarcarParaBaixar()
        {
            var gg = GridContas.SelectedItem as EvreVik.ViewModel.classTitulosReceber;

            if (gg == null) return;

            // Verifica se ja existe algum vencimento com o mesmo mês
            int Mes = gg.dvenc.Month;
            int TotVencAtu = ListTotVcto.Where(x => (x.id_mes == Mes) && (x.Ano == gg.dvenc.Year)).Count();
            string TextoMes = Mes.ToString("00") + "/" + gg.dvenc.Year.ToString();

            if (gg.baixar == true)
            {
                gg.imgCheck = "F";
                gg.baixar = false;
                if (TotVencAtu == 0)
                    ListTotVcto.Add(new TotalVencimentos(Mes, gg.dvenc.Year, TextoMes, gg.vdup - gg.vpago));
                else
                {
                    bool Apaga = false;
                    TotalVencimentos exclui = null;
                    foreach (var item in ListTotVcto.Where(x => (x.id_mes == Mes) && (x.Ano == gg.dvenc.Year)))
                    {
                        item.Valor -= gg.vdup - gg.vpago;
                        if (item.Valor <= 0)
                        {
                            Apaga = true;
                            exclui = item;
                        }
                    }
                    if (Apaga)
                        ListTotVcto.Remove(exclui);
                }

            }
            else
            {
                gg.imgCheck = "T";
                gg.baixar = true;
                if (TotVencAtu == 0)
                    ListTotVcto.Add(new TotalVencimentos(Mes, gg.dvenc.Year, TextoMes, gg.vdup - gg.vpago));
                else
                {
                    foreach (var item in ListTotVcto.Where(x => (x.id_mes == Mes) && (x.Ano == gg.dvenc.Year)))
                        item.Valor += gg.vdup - gg.vpago;
                }
            }

            // Pula para a próxima célula
            if (GridContas.SelectedIndex != GridContas.Items.Count - 1)
                GridContas.SelectedIndex = GridContas.SelectedIndex + 1;

            GridContas.Items.Refresh();
            GridContas.Items.Refresh();
            // Rebinding is what makes the totals grid show buckets that were added or removed.
            GridTotal.ItemsSource = ListTotVcto.OrderBy(x => x.id_mes);
        }

        /// <summary>
        /// Updates the year range as soon as the list closes. BuscaDados reads cbxAnos again
        /// anyway, and no search is started here.
        /// </summary>
        private void cbxAnos_DropDownClosed(object sender, EventArgs e)
        {
            AnoINI = Aux.StringToInt(cbxAnos.Text);
            AnoFIM = AnoINI + 1;
        }

        private void cbxTipoBusca_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GridContas == null) return;

            GridContas.Columns[0].Visibility = Visibility.Visible;
            GridContas.Columns[1].Visibility = Visibility.Hidden;
            if (cbxTipoBusca.SelectedIndex == 0)
            {
                TipoBusca = "ATRASO";
            }
            else if (cbxTipoBusca.SelectedIndex == 1)
            {
                TipoBusca = "ABERTO";
            }
            else if (cbxTipoBusca.SelectedIndex == 2)
            {
                TipoBusca = "QUITADOS";
                GridContas.Columns[0].Visibility = Visibility.Hidden;
                GridContas.Columns[1].Visibility = Visibility.Visible;
            }
            else if (cbxTipoBusca.SelectedIndex == 3)
            {
                TipoBusca = "TODOS";
                GridContas.Columns[1].Visibility = Visibility.Visible;
            }
            BuscaDados();
        }
    }
}
