/*
 * Drives a WPF window for editing yearly expense ("D") and revenue ("R") projections, where each
 * row holds one type and year with one amount per month. The grid is loaded through a
 * SelectProjDespRec instance, and the selected row and current cell fill the year, month and value
 * fields. Add and Edit set InsertOuEdite and unlock the fields through Habilita. OK validates the
 * input, parses the currency text and calls an insert or update method, then patches the in-memory
 * list and refreshes the grid rather than reloading it. Image Tag strings act as shared state
 * flags that the selection and delete handlers read, and Restaura must run before Habilita(false)
 * so the mode is cleared first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using EvreVik.Selects;
using EvreVik.ViewModel;
using ViewModel;
using Util = ViewModel.Util;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para Projecoes.xaml
    /// </summary>
    public partial class Projecoes : Window
    {
        /// <summary>
        /// Data access object. Its ListaProjecao result becomes the grid's source, and its
        /// ListProjecao collection is what the code edits in memory after each successful save or
        /// delete.
        /// </summary>
        private SelectProjDespRec p = new SelectProjDespRec();
        /// <summary>
        /// The twelve month names shown in cbxMes. They must match the case labels of the switch
        /// statements in btnOk_Click, because those switch on cbxMes.Text; a month text with no
        /// matching case leaves every month amount at 0.
        /// </summary>
        IList<Mes> strList = new List<Mes>();
        App app = System.Windows.Application.Current as App;
        private int Id = 0;
        /// <summary>
        /// Form mode: "I" after Add, "E" after Edit, and "" once Restaura runs. It picks the save
        /// path, stops the radio buttons from reloading the list in edit mode, and gates the
        /// recurrence option in cbxMes_DropDownClosed.
        /// </summary>
        private String InsertOuEdite = "";

        public Projecoes()
        {
            InitializeComponent();

            strList.Add(new Mes("Janeiro"));   
            strList.Add(new Mes("Fevereiro"));
            strList.Add(new Mes("Março"));
            strList.Add(new Mes("Abril"));
            strList.Add(new Mes("Maio"));
            strList.Add(new Mes("Junho"));
            strList.Add(new Mes("Julho"));
            strList.Add(new Mes("Agosto"));
            strList.Add(new Mes("Setembro"));
            strList.Add(new Mes("Outubro"));
            strList.Add(new Mes("Novembro"));
            strList.Add(new Mes("Dezembro"));

            // The recurrence option starts hidden; cbxMes_DropDownClosed shows it only when
            // January is picked during an add or edit.
            gridReincidente.Visibility = Visibility.Collapsed;
            // The window opens listing expense ("D") projections.
            gridProjecao.ItemsSource = p.ListaProjecao(SharedVariables.apps.StrConn, "D");
            cbxMes.ItemsSource = strList;
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Insert mode clears the fields, so type, month, year and value must all be chosen
            // again.
            InsertOuEdite = "I";
            Habilita(true);
            LimpaCampos();
            return;
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            // Edit mode keeps the field values that the selection and current-cell handlers copied
            // from the selected row. Habilita disables the type radio buttons in this mode, so the
            // row keeps its type.
            InsertOuEdite = "E";
            Habilita(true);
            return;
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // value holds the parsed amount. The twelve month locals stay 0 except the chosen
            // month, so a new non-recurring row carries the amount in that month alone.
            double value = 0;
            double janeiro = 0;
            double fevereiro = 0;
            double marco = 0;
            double abril = 0;
            double maio = 0;
            double junho = 0;
            double julho = 0;
            double agosto = 0;
            double setembro = 0;
            double outubro = 0;
            double novembro = 0;
            double dezembro = 0;

            // Read before validation; in edit mode it identifies the row to update.
            ViewModel.classProjecaoDespRec pSelect = gridProjecao.SelectedItem as ViewModel.classProjecaoDespRec;

            if (InsertOuEdite.Equals("E"))
            {

                // A selection is demanded only when the list has rows. With an empty list and no
                // selection these checks pass, but the edit branch further down then saves
                // nothing.
                if (p.ListProjecao.Count > 0)
                {
                    if (pSelect == null)
                    {
                        MessageBox.Show("Selecione um registro na tabela para poder continuar", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
            }

            // The checks run in this order and stop at the first gap: year, value, month, then the
            // Despesa/Receita choice.
            if (edtAno.Text.Trim().Equals(""))
            {
                MessageBox.Show("Informe um Ano para está projeção", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtAno.Focus();
                return;
            }
            else if (edtValEstimado.Text.Trim().Equals(""))
            {
                MessageBox.Show("Informe um valor para está projeção", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtValEstimado.Focus();
                return;
            }
            else if (cbxMes.SelectedIndex == -1)
            {
                MessageBox.Show("Informe um Mês para esta projeção", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxMes.IsDropDownOpen = true;
                return;
            }
            else
            {
                String opcao = "";

                // opcao is the type stored with the row: "D" for expense, "R" for revenue.
                if (rdDespesa.IsChecked == true)
                    opcao = "D";
                else if (rdReceita.IsChecked == true)
                    opcao = "R";
                else
                {
                    MessageBox.Show("Escolha uma opção entre Despesa e Receita", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                try
                {
                    // Turns the formatted text back into a number. For "R$ 1.234,56", removing
                    // "R$" and then the dots gives " 1234,56"; the comma becomes a dot, and
                    // trimming leaves "1234.56", which parses with the invariant culture to
                    // 1234.56. If parsing fails, the method returns with no message and the form
                    // stays unlocked.
                    String replaceValor = edtValEstimado.Text.Replace("R$", "").Replace(".", "").Replace(",", ".").Trim();
                    value = Double.Parse(replaceValor, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception) { return; }

                // Puts the amount into the local for the month named in cbxMes.Text.
                switch (cbxMes.Text)
                {
                    case "Janeiro":
                        janeiro = value; break;
                    case "Fevereiro":
                        fevereiro = value; break;
                    case "Março":
                        marco = value; break;
                    case "Abril":
                        abril = value; break;
                    case "Maio":
                        maio = value; break;
                    case "Junho":
                        junho = value; break;
                    case "Julho":
                        julho = value; break;
                    case "Agosto":
                        agosto = value; break;
                    case "Setembro":
                        setembro = value; break;
                    case "Outubro":
                        outubro = value; break;
                    case "Novembro":
                        novembro = value; break;
                    case "Dezembro":
                        dezembro = value; break;
                }


                // Insert mode first looks for an existing row with this type and year. If one
                // exists, the amount is written into that row instead of creating a second row for
                // the same year.
                if (InsertOuEdite.Equals("I"))
                {
                    int temId = p.ReturnId(SharedVariables.apps.StrConn, opcao, edtAno.Text.Trim());

                    // A result above 0 takes the update path; 0 or less falls through to a real
                    // insert.
                    if (temId > 0)
                    {
                        switch (cbxMes.Text)
                        {
                            case "Janeiro":
                                janeiro = value; break;
                            case "Fevereiro":
                                fevereiro = value; break;
                            case "Março":
                                marco = value; break;
                            case "Abril":
                                abril = value; break;
                            case "Maio":
                                maio = value; break;
                            case "Junho":
                                junho = value; break;
                            case "Julho":
                                julho = value; break;
                            case "Agosto":
                                agosto = value; break;
                            case "Setembro":
                                setembro = value; break;
                            case "Outubro":
                                outubro = value; break;
                            case "Novembro":
                                novembro = value; break;
                            case "Dezembro":
                                dezembro = value; break;
                        }
                        // With recurrence on, one amount covers all twelve months, so every month
                        // field of the matching list entry is set to value.
                        if (tgReincidente.Toggled1)
                        {
                            // The database receives the cleaned text (for example "1234.56"), not
                            // the parsed double. The list changes only when the call returns true;
                            // on false, the method returns with the form still unlocked.
                            if (p.UpdateProjReincitente(SharedVariables.apps.StrConn, opcao, edtAno.Text.Trim(), temId, edtValEstimado.Text.Replace("R$", "").Replace(".", "").Replace(",", ".").Trim()))
                            {
                                foreach (var itm in p.ListProjecao.Where(x => x.id == temId))
                                {
                                    itm.janeiro = value;
                                    itm.fevereiro = value;
                                    itm.marco = value;
                                    itm.abril = value;
                                    itm.maio = value;
                                    itm.junho = value;
                                    itm.julho = value;
                                    itm.agosto = value;
                                    itm.setembro = value;
                                    itm.outubro = value;
                                    itm.novembro = value;
                                    itm.dezembro = value;
                                }
                                // Restaura clears InsertOuEdite and re-enables the radio buttons
                                // before Habilita(false) runs. Habilita reads the mode, so it must
                                // see "" here; with "E" still set it would disable the radio
                                // buttons again.
                                gridProjecao.Items.Refresh();
                                Restaura();
                                Habilita(false);
                                return;
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Without recurrence, only the chosen month is updated, and the row's
                            // other months keep their stored values.
                            if (p.UpdateProjecao(SharedVariables.apps.StrConn, opcao, cbxMes.Text, edtAno.Text.Trim(), temId, edtValEstimado.Text.Replace("R$", "").Replace(".", "").Replace(",", ".").Trim()))
                            {

                                // Only the chosen month, plus type and year, is copied into the
                                // list entry, matching what UpdateProjecao was asked to change.
                                foreach (var itm in p.ListProjecao.Where(x => x.id == temId))
                                {
                                    if (rdDespesa.IsChecked == true)
                                        itm.tipo = "D";
                                    if (rdReceita.IsChecked == true)
                                        itm.tipo = "R";
                                    itm.ano = edtAno.Text.Trim();
                                    switch (cbxMes.Text)
                                    {
                                        case "Janeiro":
                                            itm.janeiro = janeiro; break;
                                        case "Fevereiro":
                                            itm.fevereiro = fevereiro; break;
                                        case "Março":
                                            itm.marco = marco; break;
                                        case "Abril":
                                            itm.abril = abril; break;
                                        case "Maio":
                                            itm.maio = maio; break;
                                        case "Junho":
                                            itm.junho = junho; break;
                                        case "Julho":
                                            itm.julho = julho; break;
                                        case "Agosto":
                                            itm.agosto = agosto; break;
                                        case "Setembro":
                                            itm.setembro = setembro; break;
                                        case "Outubro":
                                            itm.outubro = outubro; break;
                                        case "Novembro":
                                            itm.novembro = novembro; break;
                                        case "Dezembro":
                                            itm.dezembro = dezembro; break;
                                    }
                                }
                                gridProjecao.Items.Refresh();
                                Restaura();
                                Habilita(false);
                                return;
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                    else
                    {
                        // No row exists for this type and year, so a new one is inserted.
                        if (tgReincidente.Toggled1)
                        {
                            if (p.InsertProjReincitente(SharedVariables.apps.StrConn, opcao, edtAno.Text.Trim(), edtValEstimado.Text.Replace("R$", "").Replace(".", "").Replace(",", ".").Trim()))
                            {
                                // The new row's id is read back with MaxId after the insert. The
                                // in-memory entry gets that id, which later updates and deletes
                                // use through pSelect.id.
                                var id = p.MaxId(SharedVariables.apps.StrConn);

                                // Recurring insert: the new entry has value in all twelve months.
                                p.ListProjecao.Add(new ViewModel.classProjecaoDespRec(id, opcao, edtAno.Text.Trim(), value, value, value, value, value, value, 
                                                                                           value, value, value, value, value, value));
                                gridProjecao.Items.Refresh();
                                Restaura();
                                Habilita(false);
                            }
                        }
                        else
                        {
                            if (p.InsertProjecao(SharedVariables.apps.StrConn, opcao, cbxMes.Text, edtAno.Text.Trim(), edtValEstimado.Text.Replace("R$", "").Replace(".", "").Replace(",", ".").Trim()))
                            {
                                var id = p.MaxId(SharedVariables.apps.StrConn);
                                // Non-recurring insert: only the chosen month's local is nonzero.
                                // For example, March with 500 passes 0, 0, 500 and then zeros for
                                // the remaining month arguments.
                                p.ListProjecao.Add(new ViewModel.classProjecaoDespRec(id, opcao, edtAno.Text.Trim(), janeiro, fevereiro, marco, abril, maio, junho, julho, agosto, setembro, outubro, novembro, dezembro));
                                gridProjecao.Items.Refresh();
                                Restaura();
                                Habilita(false);
                            }
                        }
                    }
                }
                else if (InsertOuEdite.Equals("E"))
                {

                    // Edit mode works on the selected row by its id. The year is taken from
                    // edtAno, so an edit can move the row to another year.
                    if (pSelect != null)
                    {
                        if (tgReincidente.Toggled1)
                        {

                            // Recurring edit overwrites all twelve months of the selected row with
                            // one amount, in the database and in the list entry.
                            if (p.UpdateProjReincitente(SharedVariables.apps.StrConn, opcao, edtAno.Text.Trim(), pSelect.id, edtValEstimado.Text.Replace("R$", "").Replace(".", "").Replace(",", ".").Trim()))
                            {
                                foreach (var itm in p.ListProjecao.Where(x => x.id == pSelect.id))
                                {
                                    itm.tipo = opcao;
                                    itm.ano = edtAno.Text.Trim();
                                    itm.janeiro = value;
                                    itm.fevereiro = value;
                                    itm.marco = value;
                                    itm.abril = value;
                                    itm.maio = value;
                                    itm.junho = value;
                                    itm.julho = value;
                                    itm.agosto = value;
                                    itm.setembro = value;
                                    itm.outubro = value;
                                    itm.novembro = value;
                                    itm.dezembro = value;
                                }
                                gridProjecao.Items.Refresh();
                                Restaura();
                                Habilita(false);
                                return;
                            }
                            else
                            { return; }
                        }
                        else
                        {
                            // Sets only the chosen month's local, so the list update below copies
                            // the amount into that month alone.
                            switch (cbxMes.Text)
                            {
                                case "Janeiro":
                                    janeiro = value; break;
                                case "Fevereiro":
                                    fevereiro = value; break;
                                case "Março":
                                    marco = value; break;
                                case "Abril":
                                    abril = value; break;
                                case "Maio":
                                    maio = value; break;
                                case "Junho":
                                    junho = value; break;
                                case "Julho":
                                    julho = value; break;
                                case "Agosto":
                                    agosto = value; break;
                                case "Setembro":
                                    setembro = value; break;
                                case "Outubro":
                                    outubro = value; break;
                                case "Novembro":
                                    novembro = value; break;
                                case "Dezembro":
                                    dezembro = value; break;
                            }

                            // Only the chosen month of the selected row changes, first in the
                            // database and then, on success, in the matching list entry.
                            if (p.UpdateProjecao(SharedVariables.apps.StrConn, opcao, cbxMes.Text, edtAno.Text.Trim(), pSelect.id, edtValEstimado.Text.Replace("R$", "").Replace(".", "").Replace(",", ".").Trim()))
                            {

                                foreach (var itm in p.ListProjecao.Where(x => x.id == pSelect.id))
                                {
                                    itm.tipo = opcao;
                                    itm.ano = edtAno.Text.Trim();
                                    switch (cbxMes.Text)
                                    {
                                        case "Janeiro":
                                            itm.janeiro = janeiro; break;
                                        case "Fevereiro":
                                            itm.fevereiro = fevereiro; break;
                                        case "Março":
                                            itm.marco = marco; break;
                                        case "Abril":
                                            itm.abril = abril; break;
                                        case "Maio":
                                            itm.maio = maio; break;
                                        case "Junho":
                                            itm.junho = junho; break;
                                        case "Julho":
                                            itm.julho = julho; break;
                                        case "Agosto":
                                            itm.agosto = agosto; break;
                                        case "Setembro":
                                            itm.setembro = setembro; break;
                                        case "Outubro":
                                            itm.outubro = outubro; break;
                                        case "Novembro":
                                            itm.novembro = novembro; break;
                                        case "Dezembro":
                                            itm.dezembro = dezembro; break;
                                    }
                                }
                                gridProjecao.Items.Refresh();
                                Restaura();
                                Habilita(false);
                                return;
                            }
                            else
                            {
                                return;
                            }
                        }

                    }
                }
                // The insert branches and an edit with no selection end here; the edit case saves
                // nothing and leaves the form unlocked.
                return;
            }
        }

        /// <summary>
        /// Acts as Cancel or Delete depending on state. With no row selected, it only resets the
        /// form. When imgCancelar.Tag is "CA", which Habilita(true) sets, it abandons the add or
        /// edit. When the tag is "EA", it asks for confirmation and deletes the selected row.
        /// </summary>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.classProjecaoDespRec pSelect = gridProjecao.SelectedItem as ViewModel.classProjecaoDespRec;

            if (pSelect == null)
            {
                Restaura();
                Habilita(false);
                // With no selection, Edit and this button get "E" and "ED", the same pair used
                // below when the list becomes empty.
                imgEditar.Tag = "E";
                imgCancelar.Tag = "ED";
                return;
            }
            else if (imgCancelar.Tag.Equals("CA"))
            {
                Restaura();
                Habilita(false);
                // An empty list leaves nothing to edit or delete, so the tags go back to the
                // no-row pair.
                if (p.ListProjecao.Count == 0)
                {
                    imgEditar.Tag = "E";
                    imgCancelar.Tag = "ED";
                }
                return;
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                string question = "";
                string opcao = "Receita";
                // The prompt names the type from pSelect.tipo: "D" reads Despesa, and anything
                // else reads Receita.
                if (pSelect.tipo.Equals("D"))
                    opcao = "Despesa";
                question = "Deseja apagar está Porjeção de " + opcao + " para o ano de " + pSelect.ano + "?";
                // Only No aborts; Yes goes on to the delete.
                var messageBox = MessageBox.Show(question, "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (messageBox)
                {
                    case MessageBoxResult.No: return;
                }

                // The list entry is removed only after DeletaProjecao reports success; otherwise
                // the grid is left as it was.
                if (p.DeletaProjecao(SharedVariables.apps.StrConn, pSelect.id))
                {
                    p.ListProjecao.Remove(pSelect);
                    gridProjecao.Items.Refresh();

                    if (p.ListProjecao.Count == 0)
                    { 
                        imgEditar.Tag = "E";
                        imgCancelar.Tag = "ED";
                    }
                    // The fields are cleared because they still show the deleted row.
                    LimpaCampos();
                }

            }
            return;
        }

        /// <summary>
        /// Reloads from the database for the checked type. If neither radio button is checked, the
        /// grid keeps its current source.
        /// </summary>
        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (rdDespesa.IsChecked == true)
            {
                gridProjecao.ItemsSource = p.ListaProjecao(SharedVariables.apps.StrConn, "D");
            }
            if (rdReceita.IsChecked == true)
            {
                gridProjecao.ItemsSource = p.ListaProjecao(SharedVariables.apps.StrConn, "R");
            }
        }

        private void gridProjecao_LoadingRow(object sender, DataGridRowEventArgs e)
        {        
        }

        /// <summary>
        /// Each wheel step moves the selection by one row instead of scrolling. With 5 rows, index
        /// 4 and a downward step, the index stays 4. With no selection (-1), a downward step gives
        /// 0, and an upward step gives -2, which is clamped to 0.
        /// </summary>
        private void gridProjecao_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            int CurrentIndex = gridProjecao.SelectedIndex;

            if (e.Delta > 0)
            {
                // Up
                if (gridProjecao.SelectedIndex != 0)
                {
                    CurrentIndex--;
                }
            }
            else
            {
                // Down
                if (!(gridProjecao.SelectedIndex == gridProjecao.Items.Count - 1))
                {
                    CurrentIndex++;
                }
            }
            // The clamp handles starting from -1 when nothing is selected.
            if (CurrentIndex < 0)
                CurrentIndex = 0;
            gridProjecao.SelectedIndex = CurrentIndex;
        }

        /// <summary>
        /// Copies the selected row into the form and sets the button tags. It does nothing while
        /// imgOk.Tag is "A", the value Habilita(true) sets during an add or edit. Any exception in
        /// this handler is caught and ignored.
        /// </summary>
        private void gridProjecao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (imgOk.Tag.Equals("A"))
                    return;

                ViewModel.classProjecaoDespRec pSelect = gridProjecao.SelectedItem as ViewModel.classProjecaoDespRec;

                // No selection: this button gets "ED" and Edit gets "D".
                if (pSelect == null)
                {
                    imgCancelar.Tag = "ED";
                    imgEditar.Tag = "D";
                    return;
                }
                // A row is selected, so Delete gets "EA" and Edit gets "A"; btnExcluir_Click
                // deletes only under "EA".
                imgCancelar.Tag = "EA";
                imgEditar.Tag = "A";
                // The radio buttons are synced to the row's type. Their Checked handlers are
                // detached meanwhile so the list is not reloaded.
                rdDespesa.Checked -= rdDespesa_Checked;
                rdReceita.Checked -= rdReceita_Checked;
                if (pSelect.tipo.Equals("D"))
                {
                    rdDespesa.IsChecked = true;
                    rdReceita.IsChecked = false;
                }
                else if (pSelect.tipo.Equals("R"))
                {
                    rdReceita.IsChecked = true;
                    rdDespesa.IsChecked = false;
                }
                rdDespesa.Checked += rdDespesa_Checked;
                rdReceita.Checked += rdReceita_Checked;
                // The value comes from the displayed text of the current cell, and the month from
                // that column's header. Clicking a month column therefore picks both, while the
                // year always comes from the row.
                if (this.gridProjecao.CurrentCell.Column != null)
                {
                    edtValEstimado.Text = (gridProjecao.CurrentCell.Column.GetCellContent(pSelect) as TextBlock).Text;

                    cbxMes.Text = gridProjecao.CurrentCell.Column.Header.ToString();
                }
                edtAno.Text = pSelect.ano;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Locks the entry fields when false and unlocks them when true. Passing true also disables
        /// the grid, so the selection cannot change during an add or edit. In edit mode the type
        /// radio buttons are disabled here, and only Restaura enables them again.
        /// </summary>
        private void Habilita(bool SimNao)
        {
            if (InsertOuEdite.Equals("E"))
            {
                rdDespesa.IsEnabled = false;
                rdReceita.IsEnabled = false;
            }
            cbxMes.IsReadOnly = !SimNao;
            edtAno.IsReadOnly = !SimNao;
            edtValEstimado.IsReadOnly = !SimNao;
            gridProjecao.IsEnabled = !SimNao;

            global::ViewModel.Util.TrocaCor(cbxMes, SimNao);
            global::ViewModel.Util.TrocaCor(edtAno, SimNao);
            global::ViewModel.Util.TrocaCor(edtValEstimado, SimNao);

            // Tags while editing: Add and Edit get "D", OK gets "A", and the Cancel/Delete button
            // gets "CA". gridProjecao_SelectionChanged and btnExcluir_Click read these values.
            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
            }
            else
            {
                // After editing, Edit is offered only if a row is still selected; Add and Delete
                // go back to "A" and "EA".
                ViewModel.classProjecaoDespRec pSelect = gridProjecao.SelectedItem as ViewModel.classProjecaoDespRec;

                if (pSelect == null)
                    imgEditar.Tag = "D";
                else
                    imgEditar.Tag = "A";

                imgAdd.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "EA";
            }
        }

        /// <summary>
        /// Resets the form for a new entry. Setting IsChecked to false raises Unchecked rather than
        /// Checked, so the grid is not reloaded.
        /// </summary>
        private void LimpaCampos()
        {
            rdDespesa.IsChecked = false;
            rdReceita.IsChecked = false;
            cbxMes.SelectedIndex = -1;
            edtAno.Text = "";
            edtValEstimado.Text = "";
            tgReincidente.trocaStatus(false);
        }

        /// <summary>
        /// Leaves add/edit mode: it clears the mode, re-enables the radio buttons, and resets and
        /// hides the recurrence option. If a row is still selected, it refills the fields from that
        /// row, so a cancelled or saved edit shows the row's current values.
        /// </summary>
        private void Restaura()
        {
            InsertOuEdite = "";
            rdDespesa.IsEnabled = true;
            rdReceita.IsEnabled = true;
            tgReincidente.trocaStatus(false);
            gridReincidente.Visibility = Visibility.Collapsed;
            ViewModel.classProjecaoDespRec pSelect = gridProjecao.SelectedItem as ViewModel.classProjecaoDespRec;

            if (pSelect == null)
                return;

            if (this.gridProjecao.CurrentCell.Column != null)
            {
                edtValEstimado.Text = (gridProjecao.CurrentCell.Column.GetCellContent(pSelect) as TextBlock).Text;

                cbxMes.Text = gridProjecao.CurrentCell.Column.Header.ToString();
            }
            edtAno.Text = pSelect.ano;

        }

        /// <summary>
        /// Refreshes the fields when the current cell changes, so moving to another month column of
        /// the selected row shows that month's amount and name. Exceptions are caught and ignored.
        /// </summary>
        private void gridProjecao_CurrentCellChanged(object sender, EventArgs e)
        {
            try
            {
                ViewModel.classProjecaoDespRec pSelect = gridProjecao.SelectedItem as ViewModel.classProjecaoDespRec;
                if (pSelect != null)
                {
                    if (this.gridProjecao.CurrentCell.Column != null)
                    {
                        edtValEstimado.Text = (gridProjecao.CurrentCell.Column.GetCellContent(pSelect) as TextBlock).Text;

                        cbxMes.Text = gridProjecao.CurrentCell.Column.Header.ToString();
                    }
                    edtAno.Text = pSelect.ano;
                }
            }
            catch (Exception)
            {
           
            }
        }

        /// <summary>
        /// Reformats the typed amount as currency when the box loses focus. "1234,5" becomes 1234.5
        /// and is shown in the current culture's C2 format. A dot is always read as a thousands
        /// separator, so "12.5" becomes 125. Text that fails to parse is left as typed.
        /// </summary>
        private void edtValEstimado_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!edtValEstimado.Text.Equals(""))
                    edtValEstimado.Text = String.Format("{0:C2}", Double.Parse(edtValEstimado.Text.Replace("R$", "").Replace(".", "").Replace(",", ".").Trim(), System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
            }
        }

        private void tgListaMaterial_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The label follows tgReincidente.Toggled1 as read at mouse-up.
            if (tgReincidente.Toggled1)
                txtStatusToggle.Text = "Sim";
            else
                txtStatusToggle.Text = "Não";
        }

        /// <summary>
        /// Outside edit mode, checking Despesa reloads the grid with expense rows. In edit mode the
        /// list is kept so the selected row stays in place. SelectionChanged detaches this handler
        /// while it syncs the radio buttons to a row.
        /// </summary>
        private void rdDespesa_Checked(object sender, RoutedEventArgs e)
        {
            if (InsertOuEdite.Equals("E"))
                return;

            if (rdDespesa.IsChecked == true)
            {
                gridProjecao.ItemsSource = p.ListaProjecao(SharedVariables.apps.StrConn, "D");
            }
        }

        /// <summary>
        /// Same as rdDespesa_Checked, for revenue ("R") rows.
        /// </summary>
        private void rdReceita_Checked(object sender, RoutedEventArgs e)
        {
            if (InsertOuEdite.Equals("E"))
                return;
            if (rdReceita.IsChecked == true)
            {
                gridProjecao.ItemsSource = p.ListaProjecao(SharedVariables.apps.StrConn, "R");
            }
        }

        /// <summary>
        /// Only during an add or edit: picking January (compared case-insensitively) shows the
        /// recurrence option. Any other month hides it and resets the toggle with
        /// trocaStatus(false).
        /// </summary>
        private void cbxMes_DropDownClosed(object sender, EventArgs e)
        {
            if (!InsertOuEdite.Equals(""))
            {
                if (cbxMes.Text.ToLower().Equals("janeiro"))
                {
                    gridReincidente.Visibility = Visibility.Visible;
                }
                else
                {
                    gridReincidente.Visibility = Visibility.Collapsed;
                    tgReincidente.trocaStatus(false);
                }

            }
        }
    }
}
