/*
 * Manages a window for pet species, grouped by pet group, in WPF. Picking a group in the combo box
 * loads that group's species into the grid. A row's text appears in the edit box for insert or
 * edit, and each change is written with a direct SQL statement through ClassUpdate.ExcSql and then
 * mirrored in the in-memory list bound to the grid. Button Tag strings hold the edit state,
 * switched by Habilitado. The window's DialogResult reports to the caller whether anything was
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para PetEspecie.xam
    /// </summary>
    public partial class PetEspecie : Window
    {
        App app = Application.Current as App;
        /// <summary>
        /// Holds the group list bound to cbxGrupo; Habilitado and Excluir read its count.
        /// </summary>
        Selects.SelectPetGrupo sPetGrupo = new Selects.SelectPetGrupo();
        /// <summary>
        /// Its ListEspeciePet backs the grid, so inserts and deletes change this list and then
        /// refresh the grid.
        /// </summary>
        Selects.SelectPetEspecie sEspecie = new Selects.SelectPetEspecie();
        global::ViewModel.ClassUpdate Update = new global::ViewModel.ClassUpdate();
        /// <summary>
        /// "I" means a pending insert, "E" a pending edit and "" no pending action; btnOk_Click
        /// branches on it.
        /// </summary>
        string InsertOuEdit = "";
        /// <summary>
        /// Set after any successful insert, edit or delete, and copied into DialogResult when the
        /// window closes.
        /// </summary>
        bool AtualizarAoSair = false;
        public PetEspecie()
        {
            InitializeComponent();
            // Inicializa is async void, so the constructor returns before the groups have loaded.
            Inicializa();
        }
        async void Inicializa()
        {
            await BuscaGrupo();
        }
        async Task<bool> BuscaGrupo()
        {

            // Replacing the ItemsSource leaves no group selected, so the species grid keeps its
            // old rows until a group is chosen again.
            cbxGrupo.ItemsSource = await sPetGrupo.BuscaGrupoPet(SharedVariables.apps.StrConn);
            edtDesc.Text = "";
            return true;
        }
        async void BuscaEspecie(int id_grupo)
        {

            GridEspecie.ItemsSource = await sEspecie.BuscaEspeciePet(SharedVariables.apps.StrConn, id_grupo);

        }

        private void cbxGrupo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection gives a null item and is ignored, so the grid keeps its current
            // species.
            if (!(cbxGrupo.SelectedItem is ViewModel.ClassPetGrupo itemGru)) return;
            BuscaEspecie(itemGru.id_grupo);
        }



        private async void btnAddGrupo_Click(object sender, RoutedEventArgs e)
        {
            // The index is kept because BuscaGrupo replaces the combo's items; restoring it
            // reselects the same group, which reloads its species.
            int gSelect = cbxGrupo.SelectedIndex;
            var windows = new PetGrupo()
            {
                Owner = this.Owner
            };
            var result = windows.ShowDialog();
            if (result == true)
            {
                await BuscaGrupo();
                cbxGrupo.SelectedIndex = gSelect;

            }
        }

        private void GridEspecie_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Hides the context menu when the species list is empty, so there is never a delete
            // option with no row to act on.
            if (sEspecie.ListEspeciePet.Count == 0) ContextMenuEspecie.Visibility = Visibility.Collapsed; else ContextMenuEspecie.Visibility = Visibility.Visible;

        }

        private void GridEspecie_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridEspecie, e);
        }

        private void GridEspecie_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(GridEspecie.SelectedItem is ViewModel.ClassPetEspecie item)) return;
            edtDesc.Text = item.especie;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Tag "D" marks a disabled button, so clicks during an insert or edit do nothing.
            if (this.imgAdd.Tag.Equals("D")) return;
            InsertOuEdit = "I";
            edtDesc.Text = "";
            Habilitado(true);
            // The grid is locked so the selection cannot change while a new species is typed.
            GridEspecie.IsEnabled = false;
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (this.imgEditar.Tag.Equals("D")) return;
            InsertOuEdit = "E";
            Habilitado(true);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (this.imgOk.Tag.Equals("D")) return;
            if (!(cbxGrupo.SelectedItem is ViewModel.ClassPetGrupo itemGrupo)) return;
            if (edtDesc.Text.Trim().Equals(""))
            {
                // A description that is empty or only spaces is rejected before any SQL runs.
                MessageBox.Show("O campo Especie do Pet é de preenchimento Obrigatório!", "SSL - Campo Obrigatório",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtDesc.Focus();
                return;
            }

            if (InsertOuEdit.Equals("I"))
            {
                // Single quotes in the text are doubled so they stay inside the SQL literal, for
                // example d'água is sent as d''água.
                bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn,
                    "insert into pet_especie (especie, id_grupo) values ('" + edtDesc.Text.Trim().Replace("'", "''") + "','" + itemGrupo.id_grupo.ToString() + "');");
                if (Resultado)
                {
                    // The new key is read back as the highest id, and the row is added to the
                    // in-memory list so the database is not queried again.
                    int id_Especie = sEspecie.BuscaMaxId(SharedVariables.apps.StrConn);
                    sEspecie.ListEspeciePet.Add(new ViewModel.ClassPetEspecie(id_Especie, itemGrupo.id_grupo, edtDesc.Text.Trim(), false));
                    GridEspecie.Items.Refresh();

                    // Walks the refreshed rows to find the new id, then selects it and scrolls it
                    // into view.
                    foreach (ViewModel.ClassPetEspecie drv in GridEspecie.ItemsSource)
                    {
                        if (drv.id_especie == id_Especie)
                        {
                            GridEspecie.SelectedItem = drv;
                            GridEspecie.ScrollIntoView(drv);
                            GridEspecie.Focus();
                        }

                    }

                    AtualizarAoSair = true;
                    GridEspecie.IsEnabled = true;
                }
                else return;
            }
            else
            {

                if (!(GridEspecie.SelectedItem is ViewModel.ClassPetEspecie item))
                {
                    MessageBox.Show("Selecione uma especie na tabela para poder editar!", "SSL - Campo Obrigatório",
                                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // The group is also written from the combo box, so an edit can move a species to
                // the group selected at that moment.
                bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn,
                    "update pet_especie set especie='" + edtDesc.Text.Trim().Replace("'", "''") +
                    "', id_grupo='" + itemGrupo.id_grupo.ToString() +
                    "' where id_especie='" + item.id_especie.ToString() + "'");
                if (Resultado)
                {
                    // Only the local object's text is updated; Items.Refresh redraws the grid from
                    // it.
                    item.especie = edtDesc.Text.Trim();
                    AtualizarAoSair = true;
                    GridEspecie.IsEnabled = true;
                    GridEspecie.Items.Refresh();
                }
                else return;

            }


            Habilitado(false);
        }

        private void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Cancel button Tag states: "ED" does nothing, "EA" deletes the selected row, and "CA"
            // cancels the pending insert or edit.
            if (imgCancelar.Tag.Equals("ED")) return;

            if (imgCancelar.Tag.Equals("EA"))
            {
                Excluir();
            }
            else if (imgCancelar.Tag.Equals("CA"))
            {
                if (!(GridEspecie.SelectedItem is ViewModel.ClassPetEspecie))
                {
                    // After a cancelled insert there may be no selection, so the first row is
                    // selected to have text to restore.
                    GridEspecie.SelectedIndex = 0;
                }
                if (GridEspecie.SelectedItem is ViewModel.ClassPetEspecie item)
                {
                    edtDesc.Text = item.especie;
                    GridEspecie.IsEnabled = true;
                }
                Habilitado(false);
            }

        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {

            // Requires a selected group, because the reload restores that group's index.
            if (!(cbxGrupo.SelectedItem is ViewModel.ClassPetGrupo item)) return;
            int gSelect = cbxGrupo.SelectedIndex;
            await BuscaGrupo();
            cbxGrupo.SelectedIndex = gSelect;
        }

        /// <summary>
        /// Switches the form between editing (true) and browsing (false) by rewriting the button
        /// Tags that the click handlers check, the cancel button's tooltip, and whether the
        /// description box can be edited.
        /// </summary>
        void Habilitado(bool HB)
        {
            if (HB)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgAtualizar.Tag = "D";
                imgCancelItem.Tag = "D";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Clique aqui para cancelar sua ultima ação";
            }
            else
            {

                imgAdd.Tag = "A";
                // Edit and delete become active only when the group list is not empty.
                if (sPetGrupo.ListGrupoPet.Count > 0) imgEditar.Tag = "A"; else imgEditar.Tag = "D";
                imgOk.Tag = "D";
                if (sPetGrupo.ListGrupoPet.Count > 0) imgCancelar.Tag = "EA"; else imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "A";
                InsertOuEdit = "";
                imgCancelItem.Tag = "A";
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados...";
            }

            Util.TrocaCor(edtDesc, HB);
            edtDesc.IsReadOnly = !HB;
            mnExcluirItem.IsEnabled = !HB;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Turns the close into the ShowDialog result, so the caller sees true only when this
            // window changed data.
            DialogResult = AtualizarAoSair;
        }

        private void mnExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            Excluir();
        }

        async void Excluir()
        {
            // Deletion is blocked while an insert or edit is pending.
            if (this.imgAdd.Tag.Equals("D")) return;
            if (GridEspecie.SelectedItem is ViewModel.ClassPetEspecie drv)
            {
                MessageBoxResult result = MessageBox.Show("Deseja excluir essa Especie? \r\n" + edtDesc.Text,
                    "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The list entry is removed only after the DELETE succeeds, so a failed
                        // delete leaves the row shown.
                        bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_especie where id_especie ='" + drv.id_especie.ToString() + "'");
                        if (Resultado)
                        {
                            sEspecie.ListEspeciePet.Remove(drv);
                            AtualizarAoSair = true;
                        }
                        break;

                }

            }
            if (sPetGrupo.ListGrupoPet.Count > 0)
            {
                // After the dialog the first row is selected and its text is shown, whether or not
                // a delete happened.
                GridEspecie.SelectedIndex = 0;
                if (GridEspecie.SelectedItem is ViewModel.ClassPetEspecie item)
                {
                    edtDesc.Text = item.especie;
                }
            }
            else
            {
                edtDesc.Text = "";
            }
        }

        /// <summary>
        /// Toggles a species' preferencial flag when an Image with a non-null Tag inside a grid
        /// cell is clicked, but only while the form is in edit mode.
        /// </summary>
        private async void GridEspecie_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool HeImagem = false;
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            try
            {
                // If the click source is not an Image, img is null, reading Tag throws, and the
                // catch ends the handler.
                Image img = dep as Image;
                if (img.Tag != null) HeImagem = true;
            }
            catch (Exception)
            {
                return;
            }

            // Climbs the visual tree from the clicked element until it reaches a cell or a column
            // header, or runs out of parents.
            while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            // A null result means the click was outside any cell or header.
            if (dep == null) return;

            if (dep is DataGridCell && HeImagem)
            {
                // imgOk has Tag "D" outside insert or edit mode, so toggling is refused until
                // Editar is clicked.
                if (this.imgOk.Tag.Equals("D"))
                {
                    MessageBox.Show("Para modificar esse item você precisa clicar no botão Editar!",
                        "SSL - Info",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                DataGridCell cell = dep as DataGridCell;
                ViewModel.ClassPetEspecie gg = cell.DataContext as ViewModel.ClassPetEspecie;

                bool NewValor;
                if (gg.preferencial) NewValor = false; else NewValor = true;

                // The flag is flipped locally before the UPDATE is sent, and it is stored as 'T'
                // or 'F'.
                gg.preferencial = NewValor;
                await Update.ExcSql(SharedVariables.apps.StrConn,
                    "update pet_especie set preferencial='" + (NewValor ? "T" : "F") + "' where id_especie='" +
                    gg.id_especie.ToString() + "';");
                GridEspecie.Items.Refresh();
            }
        }
    }
}
