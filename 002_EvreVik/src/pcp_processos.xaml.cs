/*
 * Window for maintaining the production processes of a production line: a combo box picks the
 * line, a grid lists that line's processes, and two text boxes plus an on/off switch edit the
 * selected one. The toolbar has add, edit, OK, delete/cancel and refresh buttons. Their enabled
 * state is kept as string tags on the button images, and each click handler checks its tag first.
 * InsertOuEdit records whether OK should insert or update. Habilitado switches the whole form
 * between browse mode and edit mode, and AtualizarAoSair carries to the caller, when the window
 * closes, whether any insert, update or delete succeeded.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ViewModel;
using EvreVik.Selects;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Documents;

namespace EvreVik {
    public partial class pcp_processos : Window {
        App app = Application.Current as App;
        /// <summary>
        /// Holds the loaded lists, including ListProcessosProducao, which the add, delete and
        /// context-menu code read and change directly.
        /// </summary>
        SelectsPCP s_pcp = new SelectsPCP();
        ClassUpdate SQL = new ClassUpdate();

        /// <summary>
        /// Edit mode: "I" means OK inserts, "E" means OK updates, and "" means browse mode;
        /// Habilitado(false) resets it to "".
        /// </summary>
        String InsertOuEdit = "";
        /// <summary>
        /// Set to true by each successful insert, update or delete, then returned as DialogResult
        /// in Window_Closing.
        /// </summary>
        Boolean AtualizarAoSair = false;
        public pcp_processos() {
            InitializeComponent();
            Inicializa();
        }
        private async void Inicializa() {
            // Setting SelectedIndex to 0 raises cbxLinha_SelectionChanged, which loads the process
            // grid for the first line.
            cbxLinha.ItemsSource = await s_pcp.ListaLinhaProducao(SharedVariables.apps.StrConn);
            cbxLinha.SelectedIndex = 0;
            Habilitado(false);

            if (s_pcp.ListProcessosProducao != null)
            {
                if (s_pcp.ListProcessosProducao.Count == 0) ToggleButton(false);
            } else
            {
                ToggleButton(false);
            }

            // With no grid row selected, editing is disabled and the switch shows inactive so the
            // blank form does not suggest an active record.
            var Item = GridProcessoProducao.SelectedItem as classProcessos;
            if (Item == null)
            {
                imgEditar.Tag = "D";
                ToggleButton(false);
            }
        }

        private async void btnAddLinha_Click(object sender, RoutedEventArgs e) {
            var win = new pcp_cad_linhaProducao() { Owner = this.Owner };

            // When the line dialog reports success, the lines are reloaded and the line that was
            // selected before is selected again by id; if none was selected, id stays 0 and only a
            // line whose id is 0 would be reselected.
            if (win.ShowDialog() == true) {
                int id = 0;
                var Item = cbxLinha.SelectedItem as classLinhaProducao;

                if (Item != null) id = Item.id;

                cbxLinha.ItemsSource = await s_pcp.ListaLinhaProducao(SharedVariables.apps.StrConn);

                foreach (classLinhaProducao C in cbxLinha.ItemsSource) {
                    if (C.id == id) {
                        cbxLinha.SelectedItem = C;
                        cbxLinha.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// True enters edit mode: only OK and cancel ("CA") work and the text boxes become
        /// writable. False returns to browse mode: add and refresh are enabled, and edit and delete
        /// ("EA"/"ED") are enabled only when the loaded list has at least one process.
        /// </summary>
        private void Habilitado(bool SimNao) {
            if (SimNao) {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgAtualizar.Tag = "D";
            } else {

                if (s_pcp.ListProcessosProducao != null)
                {
                    if (s_pcp.ListProcessosProducao.Count > 0)
                    {
                        imgEditar.Tag = "A";
                        imgCancelar.Tag = "EA";
                    }
                    else
                    {
                        imgEditar.Tag = "D";
                        imgCancelar.Tag = "ED";
                    }
                }
                else
                {
                    imgEditar.Tag = "D";
                    imgCancelar.Tag = "ED";
                }

                imgAdd.Tag = "A";

                imgOk.Tag = "D";
                imgAtualizar.Tag = "A";

                // Leaving edit mode always clears the pending insert/edit choice and unlocks the
                // line selector, which btnEditar_Click locks.
                InsertOuEdit = "";
                cbxLinha.IsEnabled = true;
            }

            Util.TrocaCor(edtNomeProcesso, SimNao);
            Util.TrocaCor(edtDescProcesso, SimNao);
            edtNomeProcesso.IsReadOnly = !SimNao;
            edtDescProcesso.IsReadOnly = !SimNao;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            // Tag "D" marks a disabled button; each toolbar handler returns early on it.
            if (imgAdd.Tag.Equals("D")) return;
            InsertOuEdit = "I";
            edtNomeProcesso.Text = "";
            edtDescProcesso.Document.Blocks.Clear();
            // A new process starts as active, and the grid is locked so a row click cannot
            // overwrite the blank fields.
            ToggleButton(true);
            Habilitado(true);
            GridProcessoProducao.IsEnabled = false;
        }

       
        private void btnEditar_Click(object sender, RoutedEventArgs e) {
            if (imgEditar.Tag.Equals("D")) return;
            // The line cannot change while editing, so the update keeps the record under the line
            // it was loaded from.
            cbxLinha.IsEnabled = false;
            InsertOuEdit = "E";
            Habilitado(true);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e) {
            if (imgOk.Tag.Equals("D")) return;

            Boolean fecharLista = false;
            // While the process picker opened by btnBuscaProcesso is shown, OK copies the chosen
            // name into the name box, hides the picker and stops. If nothing is picked, it hides
            // the picker and carries on into the normal save.
            if (gridListaProce.IsVisible)
            {
                var itens = myListProcessos.SelectedItem as classTodosProcessos;
                if (itens == null) fecharLista = true;
                else
                {
                    edtNomeProcesso.Text = itens.nome_processo;
                }
                gridListaProce.Visibility = Visibility.Hidden;
                if (!fecharLista) return;
            }

            int id_linha = 0;
            // Both the line and a non-blank name are required; each failed check shows a message,
            // focuses the field and leaves edit mode on.
            if (cbxLinha.SelectedIndex == -1) {
                MessageBox.Show("O campo Linha de Produção é de Preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxLinha.IsDropDownOpen = true;
                cbxLinha.Focus();
                return;
            }
            var Linha = cbxLinha.SelectedItem as classLinhaProducao;
            id_linha = Linha.id;

            if (edtNomeProcesso.Text.Trim().Equals(""))
            {
                MessageBox.Show("O campo Nome do Processo de Produção é de Preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtNomeProcesso.Focus();
                return;
            }

            // Only the plain text of the rich text box is kept, and it is saved in upper case in
            // both insert and update.
            TextRange range = new TextRange(edtDescProcesso.Document.ContentStart, edtDescProcesso.Document.ContentEnd);
            string richText = range.Text;

            if (InsertOuEdit.Equals("I")) {
                Boolean Ativo = false;
                if (Status.Tag.Equals("T")) Ativo = true;
                
                // SalvarProcesso returns the new row's id; any value of 0 or less leaves the form
                // in edit mode so the user can retry or cancel.
                int Retorno = await s_pcp.SalvarProcesso(SharedVariables.apps.StrConn, edtNomeProcesso.Text.Trim(), richText.ToUpper(), Ativo, id_linha);

                if (Retorno > 0) {
                    // The new record is appended to the in-memory list instead of reloading, then
                    // selected and scrolled into view by the id the insert returned.
                    s_pcp.ListProcessosProducao.Add(new classProcessos(Retorno, id_linha, edtNomeProcesso.Text.Trim(), richText.ToUpper(), Ativo));
                    GridProcessoProducao.Items.Refresh();
                    AtualizarAoSair = true;
                    GridProcessoProducao.IsEnabled = true;

                    foreach (classProcessos C in GridProcessoProducao.ItemsSource) {
                        if (C.id == Retorno) {
                            GridProcessoProducao.SelectedItem = C;
                            GridProcessoProducao.ScrollIntoView(C);
                            GridProcessoProducao.Focus();
                        }
                    }
                } else return;
            }
            else
            {
                var item = GridProcessoProducao.SelectedItem as classProcessos;

                if (item == null) {
                    MessageBox.Show("Selecione uma linha na Tabela para poder editar", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Single quotes in the name and description are doubled so they stay inside the
                // SQL string literals. The switch's "T"/"F" tag is written as the ativo value.
                if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pcp_processos set nome_processo='" + edtNomeProcesso.Text.Trim().Replace("'", "''") + "', desc_processo ='" + richText.ToUpper().Replace("'", "''") + "', ativo='" + Status.Tag + "', id_linha ='" + id_linha.ToString() + "' where id='" + item.id.ToString() + "'")) {
                    // Atualizando Dados
                    item.nome_processo = edtNomeProcesso.Text.Trim();
                    // Description and status are copied back into the bound object so the grid
                    // shows the change after Items.Refresh without a reload.
                    item.desc_processo = richText.ToUpper();
                    item.ativo = Status.Tag.Equals("T");
                    AtualizarAoSair = true;

                    GridProcessoProducao.IsEnabled = true;
                    GridProcessoProducao.Items.Refresh();
                } else return;
            }

            // Reached only after a successful save; every failure path returns earlier and stays
            // in edit mode.
            Habilitado(false);
        }

        /// <summary>
        /// The button serves as delete or cancel depending on its tag: "ED" disabled delete, "EA"
        /// enabled delete, "CA" cancel.
        /// </summary>
        private void btnExcluirCancelar_Click(object sender, RoutedEventArgs e) {
            if (imgCancelar.Tag.Equals("ED")) return;

            if (imgCancelar.Tag.Equals("EA")) {
                Excluir();
            } else if (imgCancelar.Tag.Equals("CA")) {

                // Cancelling the picker alone: if it was opened from browse mode (no insert or
                // edit pending), the toolbar is reset as well; otherwise the insert or edit stays
                // open.
                if (gridListaProce.IsVisible)
                {
                    if (InsertOuEdit.Equals("")) Habilitado(false);

                    gridListaProce.Visibility = Visibility.Hidden;
                    return;
                }

                // Cancelling an insert or edit discards the typed values by reloading the fields
                // from the selected row, or from the first row when none is selected.
                var Item = this.GridProcessoProducao.SelectedItem as classProcessos;
                if (Item == null) {
                    GridProcessoProducao.SelectedIndex = 0;
                }

                Item = this.GridProcessoProducao.SelectedItem as classProcessos;
                if (Item != null) {
                    edtNomeProcesso.Text = Item.nome_processo;
                    edtDescProcesso.Document.Blocks.Clear();
                    edtDescProcesso.AppendText(Item.desc_processo);
                    ToggleButton(Item.ativo);
                    GridProcessoProducao.IsEnabled = true;
                }

                GridProcessoProducao.IsEnabled = true;
                Habilitado(false);
            }
        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e) {
            var Item = cbxLinha.SelectedItem as classLinhaProducao;
            if (Item == null) return;
            int id = 0;

            // Refresh reloads the current line's processes and reselects the previously selected
            // process by id, if it still exists.
            var item = GridProcessoProducao.SelectedItem as classProcessos;
            if (item != null) {
                id = item.id;
            }
            GridProcessoProducao.ItemsSource = await s_pcp.ListaProcessosProducao(SharedVariables.apps.StrConn, Item.id);
            foreach (classProcessos C in GridProcessoProducao.ItemsSource)
            {
                if (C.id == id)
                {
                    GridProcessoProducao.SelectedItem = C;
                    GridProcessoProducao.ScrollIntoView(C);
                    GridProcessoProducao.Focus();
                }
            }
        }

        private async void cbxLinha_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var item = cbxLinha.SelectedItem as classLinhaProducao;
            if (item == null) return;

            GridProcessoProducao.ItemsSource = await s_pcp.ListaProcessosProducao(SharedVariables.apps.StrConn, item.id);
            // A tag of "D" on OK means browse mode; calling Habilitado(false) again updates
            // edit/delete for whether the new line has any processes.
            if (imgOk.Tag.Equals("D")) Habilitado(false);
        }

        /// <summary>
        /// Clicking the status area does nothing in browse mode. In edit mode, each branch that
        /// passes the guard flips the switch, from active to inactive or back.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e) {
            if (imgOk.Tag.Equals("D")) return;
            var Item = this.GridProcessoProducao.SelectedItem as classProcessos;

            if (Item != null && !InsertOuEdit.Equals("I")) {
                AtualizarTela();
                GridProcessoProducao.Items.Refresh();
            } else if (Item == null && InsertOuEdit.Equals("I") && imgOk.Tag.Equals("A"))
            {
                if (Status.Tag.Equals("T")) ToggleButton(false);
                else ToggleButton(true);
            }
            else
            {
                if (Status.Tag.Equals("T")) ToggleButton(false);
                else ToggleButton(true);
            }
        }

        /// <summary>
        /// Flips the switch from its current alignment and returns the new state: true for active
        /// ("T"), false for inactive ("F").
        /// </summary>
        private Boolean AtualizarTela() {
            if (Toggle.HorizontalAlignment == HorizontalAlignment.Left) {
                Toggle.HorizontalAlignment = HorizontalAlignment.Right;
                Status.Text = "Ativo";
                Status.Tag = "T";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 137, 006));
                return true;
            } else {
                Toggle.HorizontalAlignment = HorizontalAlignment.Left;
                Status.Text = "Inativo";
                Status.Tag = "F";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 126, 126, 126));
                return false;
            }
        }

        private void GridProcessoProducao_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            // The context menu (holding delete) is hidden when the loaded list is empty.
            if (s_pcp.ListProcessosProducao.Count == 0) ContextMenuBarra.Visibility = Visibility.Hidden;
            else ContextMenuBarra.Visibility = Visibility.Visible;
        }

        private void GridProcessoProducao_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            mouse.PreviewMouseWheel(GridProcessoProducao, e);
        }

        /// <summary>
        /// Showing a row fills the form fields; edit is enabled only in browse mode, so selecting
        /// during an edit does not re-enable the edit button.
        /// </summary>
        private void GridProcessoProducao_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var Item = this.GridProcessoProducao.SelectedItem as classProcessos;

            if (Item == null) return;

            edtNomeProcesso.Text = Item.nome_processo;
            edtDescProcesso.Document.Blocks.Clear();
            edtDescProcesso.AppendText(Item.desc_processo);
            ToggleButton(Item.ativo);

            if (imgOk.Tag.Equals("D")) imgEditar.Tag = "A";
        }



        private void mnExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            Excluir();
        }

        /// <summary>
        /// Used by both the delete button and the context menu; returns when add is disabled, so no
        /// delete can start during insert, edit or picker mode.
        /// </summary>
        private async void Excluir()
        {
            if (imgAdd.Tag.Equals("D")) return;

            var Item = GridProcessoProducao.SelectedItem as classProcessos;
            if (Item != null)
            {
                MessageBoxResult result = MessageBox.Show("Deseja excluir este processo de produção? \r\n" + edtNomeProcesso.Text, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The row is removed from the in-memory list only when the delete
                        // statement succeeds.
                        if (await SQL.ExcSql(SharedVariables.apps.StrConn, "delete from pcp_processos where id ='" + Item.id.ToString() + "'"))
                        {
                            s_pcp.ListProcessosProducao.Remove(Item);
                            AtualizarAoSair = true;
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }

            // After the prompt, whatever the answer, the first row is selected and shown; with no
            // rows left, the fields are cleared and the switch set to inactive.
            if (s_pcp.ListProcessosProducao.Count > 0)
            {
                GridProcessoProducao.SelectedIndex = 0;
                var item = GridProcessoProducao.SelectedItem as classProcessos;
                if (item != null)
                {
                    edtNomeProcesso.Text = item.nome_processo;
                    edtDescProcesso.Document.Blocks.Clear();
                    edtDescProcesso.AppendText(item.desc_processo);
                }
            }
            else
            {
                ToggleButton(false);
                edtNomeProcesso.Text = "";
                edtDescProcesso.Document.Blocks.Clear();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Tells the window's opener whether the data changed.
            DialogResult = AtualizarAoSair;

        }

        /// <summary>
        /// Sets the same tags as Habilitado(true) but leaves the text boxes read-only, then fills
        /// the picker with processes from every line; btnOk_Click and btnExcluirCancelar_Click
        /// close it.
        /// </summary>
        private async void btnBuscaProcesso_Click(object sender, RoutedEventArgs e)
        {
            imgAdd.Tag = "D";
            imgEditar.Tag = "D";
            imgOk.Tag = "A";
            imgCancelar.Tag = "CA";
            imgAtualizar.Tag = "D";

            myListProcessos.ItemsSource = await s_pcp.ListaProcessosTodosProducao(SharedVariables.apps.StrConn);
            gridListaProce.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets the switch to a given state, whereas AtualizarTela flips it; the Status tag is what
        /// the save code reads.
        /// </summary>
        private void ToggleButton(bool valor)
        {
            if (valor) {
                Toggle.HorizontalAlignment = HorizontalAlignment.Right;
                Status.Text = "Ativo";
                Status.Tag = "T";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 137, 006));
            } else {
                Toggle.HorizontalAlignment = HorizontalAlignment.Left;
                Status.Text = "Inativo";
                Status.Tag = "F";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 126, 126, 126));
            }
        }

        private void EdtDescProcesso_KeyDown(object sender, KeyEventArgs e)
        {
            TextRange itens = new TextRange(edtDescProcesso.Document.ContentStart, edtDescProcesso.Document.ContentEnd);
            string richText = itens.Text;

            // Once the plain text passes 500 characters, for example at 501, each later key press
            // seen by this handler is marked handled.
            if (richText.Length > 500)
            {
                e.Handled = true;
            }
        }
    }
}
