/*
 * Lists a date-ranged, filterable set of bank movements (entries and exits), shows their totals,
 * and lets the user insert, edit or delete them. Filter state lives in fields (a one-letter
 * prefix, two date strings, and a column/text pair). BuscaDados turns that state into a query,
 * binds the result to the grid and recomputes the totals. Editing goes through a mode string that
 * btnOk_Click dispatches on. Habilita and the image Tag strings act as the shared button state,
 * and Restaura copies the selected row into the editor fields. sql.ListMovimentos is the list that
 * the totals, the check marks and the bulk delete all read.
 */
using EvreVik;
using EvreVik.Selects;
using EvreVik.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para bancoMovimentacao.xaml
    /// </summary>
    public partial class banco_movimentos : Window
    {


        #region ..Variaveis
        global::ViewModel.ClassUpdate up = new ClassUpdate();
        App app = App.Current as App;
        /// <summary>
        /// Besides running the queries, holds ListMovimentos, the rows last loaded, which the
        /// totals, row check marks and bulk delete read after each BuscaDados call.
        /// </summary>
        private SqlsMovimentos sql = new SqlsMovimentos();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Its ListMetodoPag is the bank list bound to cbxBanco; Restaura and btnAddBanco_Click
        /// search it to select a bank.
        /// </summary>
        private SelectFinanceiro s_Metodo = new SelectFinanceiro();

        private String TipoBusca = "";
        /// <summary>
        /// Date bounds for the query, kept as strings with dots instead of slashes; set by
        /// Inicializa and by the two date pickers' change handlers.
        /// </summary>
        private String DataINI = "";
        private String DataFIM = "";
        private String TipoCadastro = "";

        /// <summary>
        /// One upper-case letter taken from the filter combo's text, or empty to apply no prefix
        /// filter.
        /// </summary>
        private String Prefixo = "";
        /// <summary>
        /// Editor mode read by btnOk_Click: "I" inserts, "E" updates the selected row, "EX" deletes
        /// every checked row, and empty means no action is pending.
        /// </summary>
        private String InsertOuEdite = "";
        /// <summary>
        /// Optional column filter: COLUNA carries the column name plus its operator (for example
        /// "desc_movimento like " or "valor ="), and TEXTO the value, ending in % for like filters.
        /// </summary>
        private String TEXTO = "", COLUNA = "";


        #endregion

        public banco_movimentos()
        {
            // InitializeComponent must run first because Inicializa reads and sets the named
            // controls.
            InitializeComponent();
            // Inicializa is async void, so the constructor returns before the bank list has
            // finished loading.
            Inicializa();
        }


        /// <summary>
        /// Sets the default 30-day window, loads the bank combo, hides the check column and search
        /// panel, and clears the editor.
        /// </summary>
        private async void Inicializa()
        {
            Prefixo = "";
            // Takes the first ten characters of the current culture's date text and swaps '/' for
            // '.'; with a dd/MM/yyyy short date this yields dd.MM.yyyy, the same shape the date
            // pickers' handlers produce.
            DataINI = DateTime.Now.AddDays(-30).ToString().Substring(0, 10).Replace('/', '.');
            DataFIM = DateTime.Now.ToString().Substring(0, 10).Replace('/', '.');

            // The awaited list is also kept in s_Metodo.ListMetodoPag, which later lookups use.
            cbxBanco.ItemsSource = await s_Metodo.ListaMetodoPag(SharedVariables.apps.StrConn, "S");

            // Column 0 holds the check images; it is shown only while multi-row delete mode is on.
            gridMovimentos.Columns[0].Visibility = Visibility.Hidden;
            cbxTipoFiltro.SelectedIndex = 2;
            // Assigning the pickers can raise their SelectedDateChanged handlers, which rebuild
            // DataINI/DataFIM and reload the grid.
            cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-30);
            cbxDatafinal.SelectedDate = DateTime.Now;
            cbxDtMovimento.SelectedDate = DateTime.Now;

            GridBusca.Visibility = Visibility.Hidden;
            LimpaCampos();
        }


        /// <summary>
        /// Derives the prefix, runs the query with the current date range and column filter, binds
        /// the grid, and writes entry, exit and balance totals; it always returns true.
        /// </summary>
        private  async System.Threading.Tasks.Task<Boolean> BuscaDados()
        {

            if(cbxTipoFiltro.SelectedIndex > -1) 
            {
                if (!cbxTipoFiltro.Text.Equals(""))
                {
                    // For example, filter text "Entrada" gives "E"; any text starting with T is
                    // turned back into an empty prefix, so no prefix filter is applied.
                    Prefixo = cbxTipoFiltro.Text.Substring(0,1).ToUpper();
                    if (Prefixo.Equals("T")) 
                    {
                        Prefixo = "";
                    }
                }
            }
            else 
            {
                Prefixo = "";
            }

            // Every reload goes through here, so the date range, prefix and column filter all
            // apply together.
            gridMovimentos.ItemsSource = await sql.ListaMovimentos(SharedVariables.apps.StrConn, Prefixo, DataINI, DataFIM, COLUNA, TEXTO);
          
            // Totals sum valor by tipo_movimento: entries 100 and 30 with one exit of 50 give
            // Entrada 130, Saída 50, Saldo 80.
            decimal xEntrada = sql.ListMovimentos.Where(x => x.tipo_movimento.Equals("E")).Sum(x => x.valor);
            decimal xSaida = sql.ListMovimentos.Where(x => x.tipo_movimento.Equals("S")).Sum(x => x.valor);

            // {0:C2} formats with the current culture's currency symbol and two decimals.
            txtEntrada.Text = "Total Entrada: " +  string.Format("{0:C2}", xEntrada);
            txtSaida.Text = "Total de Saída: " + string.Format("{0:C2}", xSaida);
            txtSaldo.Text = "Total Saldo: " + string.Format("{0:C2}", (xEntrada - xSaida));

            return true;
        }

     

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
             
        }

        /// <summary>
        /// Switches to insert mode, unlocks the editor and clears it so the new movement starts
        /// empty.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            InsertOuEdite = "I";
            Habilita(true);
            LimpaCampos();
        }

        /// <summary>
        /// Leaves the fields Restaura filled from the selected row, so edit starts from the current
        /// values.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            InsertOuEdite = "E";
            Habilita(true);
        }

        /// <summary>
        /// Confirm button: in "EX" mode it bulk-deletes checked rows; otherwise it validates the
        /// editor and inserts or updates according to InsertOuEdite.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (InsertOuEdite.Equals("EX"))
            {

                String msg = "Deseja apagar a movimentação selecionadas?\r\n\r\n ";
                MessageBoxResult result = MessageBox.Show(msg, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // Each row marked "C" is deleted by its own call; the return value of each
                        // delete is not checked before the reload below.
                        foreach (var intem in sql.ListMovimentos.Where(x => x.imgCheck.Equals("C")))
                        {
                            var ret = await sql.DeletaMovimento(SharedVariables.apps.StrConn, intem.id);
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }
                // Leaves delete mode: hides the check column, reloads from the database, clears
                // and locks the editor.
                gridMovimentos.Columns[0].Visibility = Visibility.Hidden;
                await BuscaDados();
                LimpaCampos();
                Habilita(false);
                if (sql.ListMovimentos == null) imgCancelar.Tag = "ED";
                return;

            }

            // Validation runs in a fixed order and stops at the first missing or bad field,
            // opening or focusing that control.
            if (!cbxDtMovimento.SelectedDate.HasValue)
            {
                MessageBox.Show("Você deve informar uma data para este lançamento!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxDtMovimento.IsDropDownOpen = true;
                return;
            }

            // Future dates are rejected; a date equal to now or earlier passes.
            if (cbxDtMovimento.SelectedDate.Value > DateTime.Now)
            {
                MessageBox.Show("Há data informada não pode ser maior que a data atual!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxDtMovimento.IsDropDownOpen = true;
                return;
            }

            if (cbxBanco.SelectedIndex == -1)
            {
                MessageBox.Show("Informe um Banco para este movimento!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxBanco.IsDropDownOpen = true;
                return;
            }

            if (edtDesc.Text.Trim().Equals(""))
            {
                MessageBox.Show("Informe uma descrição para este movimento!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtDesc.Focus();
                return;
            }

            if (edtValOrig.Text.Trim().Equals(""))
            {
                MessageBox.Show("Informe um valor para este movimento!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtValOrig.Focus();
                return;
            }


            if (cbxTipo.SelectedIndex == -1)
            {
                MessageBox.Show("Informe que tipo de movimento será realizado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxTipo.IsDropDownOpen = true;
                return;
            }

            if (InsertOuEdite.Equals("I"))
            {
                String cod_banco = "";
                String valor = "";
                // SelectedItem is wrapped in a list so foreach can cast it to classAuxMetodo; if
                // the item were another type the cast would throw InvalidCastException.
                var Lista1 = new System.Collections.Generic.List<Object>();
                Lista1.Add(cbxBanco.SelectedItem);
                foreach (classAuxMetodo x in Lista1)
                {
                    cod_banco = x.codigo_banco;
                    break;
                }

                // The movement type sent is the first character of cbxTipo's text, matching the
                // "E"/"S" codes that BuscaDados sums.
                if (await sql.InsertMovimentos(SharedVariables.apps.StrConn
                                              , cbxDtMovimento.SelectedDate.Value
                                              , cod_banco
                                              , edtDesc.Text.Trim()
                                              , Aux.ConverterParaDecimal(edtValOrig.Text)
                                              , cbxTipo.Text.Substring(0, 1)))
                {
                    // MaxId is read after the insert so the new row can be found and selected once
                    // the grid reloads.
                    var MaxId = await sql.MaxId(SharedVariables.apps.StrConn);
                    sql.ListMovimentos.Add(new classBancoMovimento(MaxId, "U", ""
                                                                 , cbxTipo.Text.Substring(0, 1)
                                                                 , Aux.ConverterParaDecimal(valor)
                                                                 , edtDesc.Text.Trim()
                                                                 , cod_banco, cbxBanco.Text.Trim()
                                                                 , cbxDtMovimento.SelectedDate.Value));

                    await BuscaDados();
                    Habilita(false);

                    // Walks the reloaded grid source to select, scroll to and focus the row whose
                    // id equals MaxId.
                    foreach (classBancoMovimento selectItem in gridMovimentos.ItemsSource)
                    {
                        if (selectItem.id == MaxId)
                        {
                            gridMovimentos.SelectedItem = selectItem;
                            gridMovimentos.ScrollIntoView(selectItem);
                            gridMovimentos.Focus();
                            break;
                        }
                    }
                    return;
                }

            }
            else
                if (InsertOuEdite.Equals("E"))
            {
                // Habilita(true) disables the grid, so the selection here is the row chosen before
                // Edit was pressed.
                classBancoMovimento headerInfo = gridMovimentos.SelectedItem as classBancoMovimento;

                if (headerInfo == null)
                {
                    MessageBox.Show("Selecione um registo na tabela para poder editar!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                String cod_banco = "";
                var Lista1 = new System.Collections.Generic.List<Object>();
                Lista1.Add(cbxBanco.SelectedItem);
                foreach (classAuxMetodo x in Lista1)
                {
                    cod_banco = x.codigo_banco;
                    break;
                }

                var newValor = Aux.ConverterParaDecimal(edtValOrig.Text);
                // The update is keyed on the row id; after a successful save the grid is reloaded
                // and the same id is reselected.
                if (await sql.UpdateMovimentos(SharedVariables.apps.StrConn, headerInfo.id
                                               , cbxDtMovimento.SelectedDate.Value
                                               , cod_banco
                                               , edtDesc.Text.Trim()
                                               , newValor
                                               , cbxTipo.Text.Substring(0, 1)))
                {
                    await BuscaDados();
                    foreach (classBancoMovimento selectItem in gridMovimentos.ItemsSource)
                    {
                        if (selectItem.id == headerInfo.id)
                        {
                            gridMovimentos.SelectedItem = selectItem;
                            gridMovimentos.ScrollIntoView(selectItem);
                            gridMovimentos.Focus();
                            break;
                        }
                    }

                    Habilita(false);
                    return;
                }

            }
        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // Manual refresh using the current filter state.
            await BuscaDados();
        }

        /// <summary>
        /// Opens the payment-method dialog with its add/edit buttons hidden; when it returns true
        /// the bank list is reloaded with "T" and the earlier selection is restored.
        /// </summary>
        private async void btnAddBanco_Click(object sender, RoutedEventArgs e)
        {
            var MetodoPag = new cad_MetodoPag {Owner = this.Owner };
            MetodoPag.Listar_Banco("S");
            MetodoPag.btnAdd.Visibility = Visibility.Hidden;
            MetodoPag.btnEditar.Visibility = Visibility.Hidden;

            if(MetodoPag.ShowDialog() == true) 
            {
                // The current selection is saved first because replacing ItemsSource below drops
                // it.
                var Lista = new System.Collections.Generic.List<Object>();
                Lista.Add(cbxBanco.SelectedItem);
                var CadPrazoPagamento = new cadPrazoPagamento { Owner = this.Owner };
                
                cbxBanco.ItemsSource = await s_Metodo.ListaMetodoPag(SharedVariables.apps.StrConn, "T");

                // Matches by id_metodo; the break leaves only the inner loop, so the outer scan
                // goes on through the whole list.
                foreach (classAuxMetodo x in s_Metodo.ListMetodoPag)
                {
                    foreach (classAuxMetodo x1 in Lista)
                    {
                        if (x1 != null)
                        {
                            if (x.id_metodo == x1.id_metodo)
                            {
                                cbxBanco.SelectedItem = x;
                                break;
                            }
                        }
                    }
                }
            }
          
        }

        /// <summary>
        /// An empty picker leaves DataINI unchanged; otherwise the date is reformatted like
        /// Inicializa does and the grid reloads.
        /// </summary>
        private async void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!cbxDtInicial.SelectedDate.HasValue) return;
            DataINI = cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            await BuscaDados();
        }

        private async void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!cbxDatafinal.SelectedDate.HasValue) return;
            DataFIM = cbxDatafinal.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            await BuscaDados();
        }

        /// <summary>
        /// The filter is applied when the dropdown closes rather than on each selection change.
        /// </summary>
        private async void cbxTipoFiltro_DropDownClosed(object sender, EventArgs e)
        {
            await BuscaDados();
        }
        
        private void gridMovimentos_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Wheel handling is delegated to a shared helper that receives the grid and the event.
            global::ViewModel.mouse.PreviewMouseWheel(gridMovimentos, e);
        }

        /// <summary>
        /// Ignored while imgOk's tag is "A", which Habilita(true) and delete mode set, so browsing
        /// does not overwrite the editor mid-edit. Otherwise it fills the editor from the selected
        /// row, and any exception is swallowed.
        /// </summary>
        private void gridMovimentos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
            try
            {

                if (imgOk.Tag.Equals("A")) return;

                classBancoMovimento g = gridMovimentos.SelectedItem as classBancoMovimento;

                
                if (g == null) return;

                imgCancelar.Tag = "EA";
                imgEditar.Tag = "A";
                Restaura();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One button plays three roles: with no selection it resets the editor; when imgCancelar's
        /// tag is "CA" it cancels edit or delete mode and clears all check marks; when it is "EA"
        /// it enters multi-row delete mode.
        /// </summary>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            
            var g = gridMovimentos.SelectedItem as classBancoMovimento;


            if(g == null) 
            {
                Restaura();
                Habilita(false);
                imgEditar.Tag = "E";
                imgCancelar.Tag = "ED";
                return;
            }

            
            if (imgCancelar.Tag.Equals("CA")) 
            {
                Restaura();
                Habilita(false);
                // Check marks live on the row objects, so they are reset to "U" and the grid
                // refreshed to redraw them.
                foreach (classBancoMovimento x in sql.ListMovimentos.Where(x => x.imgCheck.Equals("C")))
                {
                    x.imgCheck = "U";
                }
                if (sql.ListMovimentos.Count == 0) 
                {
                    imgEditar.Tag = "E";
                    imgCancelar.Tag = "ED";
                }
                gridMovimentos.Columns[0].Visibility = Visibility.Hidden;

                gridMovimentos.Items.Refresh();
                
            }
            else if(imgCancelar.Tag.Equals("EA")) 
            {
                // Delete mode: btnOk_Click will now take the "EX" branch, and the check column
                // becomes visible for marking rows.
                InsertOuEdite = "EX";
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";

                gridMovimentos.Columns[0].Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Context-menu delete of the one selected row after confirmation; on success the row is
        /// removed from the in-memory list and the grid is refreshed without a new query.
        /// </summary>
        private async void mnExluir_Click(object sender, RoutedEventArgs e)
        {
            // Habilita(true) sets this tag to "D", so the menu does nothing while the editor is
            // unlocked.
            if (imgMenuExluir.Tag.Equals("D")) return;

            classBancoMovimento g = gridMovimentos.SelectedItem as classBancoMovimento;
            if (g == null) return;

            String msg = "Deseja apagar está Movimentação?\r\n\r\n " + g.desc_movimento;
            MessageBoxResult result = MessageBox.Show(msg, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (await sql.DeletaMovimento(SharedVariables.apps.StrConn, g.id))
                    {
                        sql.ListMovimentos.Remove(g);
                        gridMovimentos.Items.Refresh();
                        if (sql.ListMovimentos.Count == 0)
                        {
                            imgEditar.Tag = "D";
                            imgCancelar.Tag = "ED";
                        }
                        LimpaCampos();
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Deletes every movement after confirmation, then reloads; it still returns early when no
        /// row is selected.
        /// </summary>
        private async void mnExluirTodos_Click(object sender, RoutedEventArgs e)
        {
            if (imgMenuExluirTodos.Tag.Equals("D")) return;

            classBancoMovimento g = gridMovimentos.SelectedItem as classBancoMovimento;
            if (g == null) return;

            String msg = "Deseja apagar todo o histórico de movimentação bancária?";
            MessageBoxResult result = MessageBox.Show(msg, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (await sql.DeletaMovimentoTudo(SharedVariables.apps.StrConn))
                    {
                        await BuscaDados();
                        LimpaCampos();
                        imgEditar.Tag = "D";
                        imgCancelar.Tag = "ED";

                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Toggles a row's check mark when the click lands on an Image with a Tag inside a data
        /// cell; clicks elsewhere, including column headers, do nothing.
        /// </summary>
        private void gridMovimentos_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Boolean isCampoC = false;
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            #region ..Validar se é o checkBox
            try
            {
                Image chkCheck = dep as Image;
                if (chkCheck != null)
                    if (chkCheck.Tag != null) isCampoC = true;
            }
            catch (Exception)
            {
                return;
            }
            #endregion ..
            // Climbs the visual tree from the clicked element until it reaches a cell, a column
            // header, or the root (null).
            while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
                return;

            if (dep is DataGridCell && isCampoC)
            {
                DataGridCell cell = dep as DataGridCell;
                var r = cell.DataContext as classBancoMovimento;


                // Toggles between "C" and "U"; unchecking the last checked row also leaves delete
                // mode and restores the normal button tags.
                if (r.imgCheck.Equals("C"))
                {
                    r.imgCheck = "U";
                    if (sql.ListMovimentos.Where(x => x.imgCheck.Equals("C")).Count() == 0)
                    {
                        gridMovimentos.Columns[0].Visibility = Visibility.Hidden;
                        InsertOuEdite = "";
                        imgAdd.Tag = "A";
                        imgEditar.Tag = "A";
                        imgOk.Tag = "D";
                        imgCancelar.Tag = "EA";
                        return;
                    }

                }
                else
                {
                    r.imgCheck = "C";
                }
                // Refresh redraws the images, since changing imgCheck alone is not shown here to
                // update the cell.
                gridMovimentos.Items.Refresh();


            }
        }

        /// <summary>
        /// After editing, the value is parsed and shown again as currency; parse errors are ignored
        /// and the text stays as typed.
        /// </summary>
        private void edtValOrig_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!edtValOrig.Text.Equals(""))
                    edtValOrig.Text = string.Format("{0:C2}", Aux.ConverterParaDecimal(edtValOrig.Text));
            }
            catch (Exception)
            {
            }
        }

        private async void iconAtrazo_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Shortcut that sets the filter combo to index 0 and reloads; iconVencer below does
            // the same with index 1.
            cbxTipoFiltro.SelectedIndex = 0;
            await BuscaDados();
        }

        private async void iconVencer_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            cbxTipoFiltro.SelectedIndex = 1;
            await BuscaDados();
        }

        private void edtValOrig_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Selecting all text on click lets a new value replace the formatted currency in one
            // go.
            edtValOrig.SelectAll();
        }

        private void gridMovimentos_CurrentCellChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Builds a column filter from the current cell: the cell's text becomes TEXTO and the
        /// column's SortMemberPath, plus an operator, becomes COLUNA. The search panel is shown
        /// afterwards even if building the filter failed.
        /// </summary>
        private async void mnFiltrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = gridMovimentos.SelectedItem as classBancoMovimento;

                if (item != null)
                {
                    if (gridMovimentos.CurrentCell.Column != null)
                    {
                        int index = gridMovimentos.CurrentCell.Column.DisplayIndex;

                        TEXTO = (gridMovimentos.CurrentCell.Column.GetCellContent(item) as TextBlock).Text;
                        COLUNA = gridMovimentos.CurrentCell.Column.SortMemberPath;


                        chkColunaBusca.Content = gridMovimentos.CurrentCell.Column.Header.ToString();

                        // Turns displayed currency into a plain number, e.g. "R$ 1.234,50" becomes
                        // "1234.50".
                        if (COLUNA.Equals("valor"))
                            TEXTO = TEXTO.Replace("R$ ", "").Replace(".", "").Replace(",", ".").Trim();

                        // banco is filtered through the descricao column with like and a trailing
                        // %, so "Ban" matches any description starting with it.
                        if (COLUNA.Equals("banco"))
                        {
                            COLUNA = "descricao like ";
                            TEXTO += "%";
                        }
                        else if (COLUNA.Equals("desc_movimento"))
                        {
                            COLUNA = "desc_movimento like ";
                            TEXTO += "%";
                        }
                        else
                        {
                            // Any other column gets an exact match, e.g. "valor =" with "1234.50".
                            COLUNA += " =";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            chkColunaBusca.IsChecked = true;
            GridBusca.Visibility = Visibility.Visible;
            // The % wildcard is stripped before the text is shown in the search box.
            edtBusca.Text = TEXTO.Replace("%", "");

            await BuscaDados();
        }

        private async void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            if (COLUNA.Equals("valor"))
                TEXTO = TEXTO.Replace("R$ ", "").Replace(".", "").Replace(",", ".").Trim();

            // The search box text always becomes a prefix pattern with a trailing %, while the
            // operator stays whatever COLUNA already holds.
            TEXTO = edtBusca.Text + "%";
            await BuscaDados();
        }


        private async void edtBusca_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Enter runs the search; other keys just edit the box.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                TEXTO = edtBusca.Text + "%";
                await BuscaDados();
            }
        }

        /// <summary>
        /// Unchecking removes the column filter completely, hides the search panel and reloads with
        /// only the prefix and dates.
        /// </summary>
        private async void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
            edtBusca.Text = "";
            TEXTO = "";
            COLUNA = "";
            GridBusca.Visibility = Visibility.Hidden;
            await BuscaDados();
        }

        /// <summary>
        /// Resets every editor field to empty; the mode string and button tags are left unchanged.
        /// </summary>
        private void LimpaCampos()
        {
            cbxDtMovimento.SelectedDate = null;
            cbxBanco.SelectedIndex = -1;
            cbxTipo.SelectedIndex = -1;
            edtDesc.Text = "";
            edtValOrig.Text = "";
        }

        /// <summary>
        /// Clears the mode and copies the selected row into the editor; with no selection it does
        /// nothing further.
        /// </summary>
        private void Restaura()
        {
            InsertOuEdite = "";
            var linha = gridMovimentos.SelectedItem as classBancoMovimento;

            if (linha == null) return;


            cbxDtMovimento.SelectedDate = linha.data_movimento;

            // Colocar o banco 
            foreach (classAuxMetodo selectItem in s_Metodo.ListMetodoPag)
            {
                if (selectItem.codigo_banco.Equals(linha.codigo_banco))
                {
                    cbxBanco.SelectedItem = selectItem;
                    break;
                }
            }


            // "E" maps to item 0 and "S" to item 1 of cbxTipo; any other code leaves the previous
            // type selected.
            switch (linha.tipo_movimento)                                                                                                                                                                                                                                                             
            {
                case "E":
                    cbxTipo.SelectedIndex = 0;
                    break;
                case "S":
                    cbxTipo.SelectedIndex = 1;
                    break;
            }
            edtDesc.Text = linha.desc_movimento;
            edtValOrig.Text = string.Format("{0:C2}", linha.valor, System.Globalization.CultureInfo.InvariantCulture);


        }

        /// <summary>
        /// true unlocks the editor and locks the grid for insert or edit, and false does the
        /// reverse. It also sets the image tags that other handlers test ("A" or "D", and "CA",
        /// "EA" or "ED" on imgCancelar).
        /// </summary>
        private void Habilita(Boolean SimNao)
        {
            cbxBanco.IsReadOnly = !SimNao;
            edtDesc.IsReadOnly = !SimNao;
            edtValOrig.IsReadOnly = !SimNao;
            gridMovimentos.IsEnabled = !SimNao;

            cbxTipo.IsReadOnly = !SimNao;

            global::ViewModel.Util.TrocaCor(cbxBanco, SimNao);
            global::ViewModel.Util.TrocaCor(edtDesc, SimNao);
            global::ViewModel.Util.TrocaCor(edtValOrig, SimNao);
            global::ViewModel.Util.TrocaCor(cbxTipo, SimNao);

            if (SimNao == true)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";

                imgMenuExluir.Tag = "D";
                imgMenuExluirTodos.Tag = "D";


            }
            else
            {
                var g = gridMovimentos.SelectedItem as classBancoMovimento;
                // With the editor locked, Edit is available only when a row is selected.
                if (g == null) imgEditar.Tag = "D";
                else imgEditar.Tag = "A";

                imgAdd.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "EA";
                imgAtualizar.Tag = "A";

                imgMenuExluir.Tag = "A";
                imgMenuExluirTodos.Tag = "A";

            }
        }


    }
}
