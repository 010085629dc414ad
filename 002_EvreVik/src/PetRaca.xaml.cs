/*
 * Lets the user browse and maintain pet breeds stored in the pet_raca table, under a chain of
 * group combo, then species combo, then breed grid. Picking a group loads its species, and picking
 * a species loads its breeds. Insert, edit, delete and the preferred-flag toggle each run one SQL
 * statement and then patch the loaded objects and refresh the grid without reloading. The Tag
 * strings on the toolbar images act as the shared state: handlers return early on "D", and
 * Habilitado switches them all between edit mode and browse mode. On close, DialogResult tells the
 * caller whether any change reached the database.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para PetRaca.xaml
    /// </summary>
    public partial class PetRaca : Window
    {
        App app = App.Current as App;
        global::ViewModel.ClassUpdate Update = new global::ViewModel.ClassUpdate();
        SelectPetRaca sRaca = new SelectPetRaca();
        SelectPetGrupo sPetGrupo = new SelectPetGrupo();
        SelectPetEspecie sEspecie = new SelectPetEspecie();
        /// <summary>
        /// Group id from the last group selection; reused to reload the species list after a
        /// species is added in the child dialog.
        /// </summary>
        int id_grupo = 0;
        /// <summary>
        /// "I" makes btnOk insert a new row; any other value makes it update the selected row.
        /// Habilitado(false) resets it to empty.
        /// </summary>
        string InsertOuEdit = "";
        /// <summary>
        /// Set to true after any successful insert, update or delete, and returned as DialogResult
        /// when the window closes.
        /// </summary>
        bool AtualizarAoSair = false;

        public PetRaca()
        {
            InitializeComponent();
            Inicializa();
        }

        /// <summary>
        /// This is async void, so the constructor does not wait for the first group load and
        /// returns before the combo is filled.
        /// </summary>
        private async void Inicializa()
        {
            await BuscaGrupo();
        }

        private async Task<bool> BuscaGrupo()
        {
            cbxGrupo.ItemsSource = await sPetGrupo.BuscaGrupoPet(SharedVariables.apps.StrConn);
            // Clearing the description here also empties it on every group refresh, not only at
            // startup.
            edtDesc.Text = "";
            return true;
        }

        private async Task<bool> BuscaEspecie(int id_grupo)
        {
            cbxEspecie.ItemsSource = await sEspecie.BuscaEspeciePet(SharedVariables.apps.StrConn, id_grupo);
            return true;
        }

        private async void cbxGrupo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem becomes null while ItemsSource is replaced, so the pattern test skips
            // those intermediate events.
            if (!(cbxGrupo.SelectedItem is ClassPetGrupo item)) return;
            id_grupo = item.id_grupo;
            await BuscaEspecie(id_grupo);
        }

        private async void btnAddGrupo_Click(object sender, RoutedEventArgs e)
        {
            // The group is restored by list position after the reload, not by id.
            int gSelect = cbxGrupo.SelectedIndex;
            PetGrupo windows = new PetGrupo
            {
                Owner = this.Owner
            };
            if (windows.ShowDialog() == true)
            {
                await BuscaGrupo();
                cbxGrupo.SelectedIndex=gSelect;
            }
        }

        private async void BuscaRaca(int id_especie)
        {
            GridRaca.ItemsSource=await sRaca.BuscaRacaPet(SharedVariables.apps.StrConn, id_especie);
        }

        private void cbxEspecie_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(cbxEspecie.SelectedItem is ClassPetEspecie a)) return;
            BuscaRaca(a.id_especie);
        }

        private async void btnAddEspecie_Click(object sender, RoutedEventArgs e)
        {
            int gSelect = cbxEspecie.SelectedIndex;
            PetEspecie windows = new PetEspecie
            {
                Owner = this.Owner
            };
            if (windows.ShowDialog() == true)
            {
                await BuscaEspecie(id_grupo);
                cbxEspecie.SelectedIndex = gSelect;
            }
        }

        /// <summary>
        /// Hides the context menu, and with it the delete item, when no breeds are loaded.
        /// </summary>
        private void GridRaca_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sRaca.ListRacaPet.Count == 0)
                ContextMenuRaca.Visibility = Visibility.Collapsed;
            else
                ContextMenuRaca.Visibility = Visibility.Visible;
        }

        private async void GridRaca_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Becomes true only when the click landed directly on an Image whose Tag is set, which
            // marks the preferred-flag image inside a row.
            bool HeImagem = false;
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            try
            {
                if (dep is Image img)
                {
                    if (img.Tag != null)
                        HeImagem = true;
                }
            }
            catch (Exception)
            {
                return;
            }

            // Climbs the visual tree from the clicked element until it reaches a cell or a column
            // header; a click outside both ends with null.
            while (dep != null && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep == null) return;
            if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
            {
                System.Windows.Controls.Primitives.DataGridColumnHeader columnHeader = dep as System.Windows.Controls.Primitives.DataGridColumnHeader;

            }

            if (dep is DataGridCell && HeImagem == true)
            {
                // imgOk carries "D" whenever Habilitado(false) is in effect, so the flag can only
                // be toggled while editing.
                if (imgOk.Tag.Equals("D"))
                {
                    MessageBox.Show("Para modificar esse item você precisa clicar no botão Editar!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var cell = dep as DataGridCell;

                // Inverts preferencial on the bound row object first, so the grid shows the new
                // value after Refresh. Example: a row with preferencial true gets false and the
                // statement stores 'F'.
                ClassPetRaca gg = cell.DataContext as ClassPetRaca;
                bool NewValor;
                if (gg.preferencial)
                    NewValor = false;
                else
                    NewValor = true;

                gg.preferencial = NewValor;

                await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_raca set preferencial='" +
                    (NewValor == true ? "T" : "F") +
                    "' where id_raca='" + gg.id_raca.ToString() + "';");

                GridRaca.Items.Refresh();
            }

        }

        /// <summary>
        /// Hands the wheel event to the shared helper together with this grid.
        /// </summary>
        private void GridRaca_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridRaca, e);
        }

        private void GridRaca_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(GridRaca.SelectedItem is ClassPetRaca a)) return;

            // While editing (imgOk is "A"), a selection change must not overwrite the text the
            // user is typing.
            if (imgOk.Tag.Equals("A")) return;

            edtDesc.Text = a.raca;

            // Selecting a row turns on Edit and sets the delete/cancel button to its delete state
            // "EA".
            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D")) return;
            InsertOuEdit = "I";
            edtDesc.Text = "";

            // The grid is disabled so the selection, and with it the row btnOk will act on, cannot
            // change mid-edit.
            Habilitado(true);
            GridRaca.IsEnabled = false;
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) return;
            InsertOuEdit = "E";
            Habilitado(true);
            GridRaca.IsEnabled = false;
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D")) return;
            // A species must be selected, because both insert and update write its id_especie.
            var d = cbxEspecie.SelectedItem;
            if (!(d is ClassPetEspecie itemEspecie)) return;
            if (edtDesc.Text.Trim().Equals(""))
            {
                MessageBox.Show("O campo Raça do Pet é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtDesc.Focus();
                return;
            }

            if (InsertOuEdit.Equals("I"))
            {
                // Single quotes are doubled so that a name such as O'Brien stays inside the SQL
                // string literal.
                if (await Update.ExcSql(SharedVariables.apps.StrConn, "insert into pet_raca (id_especie, raca) values ('" +
                    itemEspecie.id_especie.ToString() + "','" + edtDesc.Text.Trim().Replace("'", "''") + "');"))
                {
                    // Takes the highest id in the table as the id of the row just inserted, then
                    // adds a matching object with preferencial false.
                    int id_Raca = sRaca.BuscaMaxId(SharedVariables.apps.StrConn);

                    sRaca.ListRacaPet.Add(new ClassPetRaca(id_Raca, itemEspecie.id_especie, edtDesc.Text.Trim(), false));

                    GridRaca.Items.Refresh();

                    // Looks up the new row by id in the grid's source so it can be selected,
                    // scrolled into view and focused.
                    foreach (ClassPetRaca drv in GridRaca.ItemsSource)
                    {
                        if (drv.id_raca == id_Raca)
                        {
                            GridRaca.SelectedItem = drv;
                            GridRaca.ScrollIntoView(drv);
                            GridRaca.Focus();
                        }
                    }

                    AtualizarAoSair = true;
                    GridRaca.IsEnabled = true;
                }
                else
                {
                    // On a failed statement, returning here skips Habilitado(false), so the window
                    // stays in edit mode and the user can retry or cancel.
                    return;
                }
            }

            else
            {
                d = GridRaca.SelectedItem;
                if (!(d is ClassPetRaca item))
                {
                    MessageBox.Show("Selecione uma Raça na tabela para poder editar!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The update also writes the current species, so an edited breed can move to
                // another species. The cached object only gets its new name.
                if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_raca set raca='" + edtDesc.Text.Trim().Replace("'", "''") +
                    "', id_especie='" + itemEspecie.id_especie.ToString() + "' where id_raca='" + item.id_raca.ToString() + "'"))
                {
                    item.raca = edtDesc.Text.Trim();
                    AtualizarAoSair = true;
                    GridRaca.IsEnabled = true;
                    GridRaca.Items.Refresh();
                }
                else
                {
                    return;
                }
            }

            Habilitado(false);
        }

        private void mnExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            Excluir();
        }

        private void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            // "ED" is set when the list is empty, so there is nothing to delete.
            if (imgCancelar.Tag.Equals("ED")) return;

            if (imgCancelar.Tag.Equals("EA"))
            {
                Excluir();
            }
            else if (imgCancelar.Tag.Equals("CA"))
            {
                // On cancel, the text box is restored from the selected row, or from the first row
                // if none is selected.
                if (!(GridRaca.SelectedItem is ClassPetRaca raca))
                {
                    GridRaca.SelectedIndex = 0;
                }
                if (GridRaca.SelectedItem is ClassPetRaca b)
                {
                    edtDesc.Text = b.raca;
                    GridRaca.IsEnabled = true;
                }
                Habilitado(false);
            }

        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            var c = cbxGrupo.SelectedItem;
            if (!(c is ClassPetGrupo item)) return;

            int gSelect = cbxGrupo.SelectedIndex;
            await BuscaGrupo();
            cbxGrupo.SelectedIndex = gSelect;

            c = cbxEspecie.SelectedItem;
            if (!(c is ClassPetEspecie item1)) return;

            // Reloads species using the group id stored on the selected species, not the id_grupo
            // field.
            int id_grupo = item1.id_grupo;

            gSelect = cbxEspecie.SelectedIndex;
            await BuscaEspecie(id_grupo);
            cbxEspecie.SelectedIndex = gSelect;
        }

        private async void Excluir()
        {
            // Deletion is refused while imgAdd is "D", which Habilitado(true) sets during insert
            // or edit.
            if (imgAdd.Tag.Equals("D")) return;

            if (GridRaca.SelectedItem is ClassPetRaca c)
            {
                // The prompt shows the text box content, which normally mirrors the selected row.
                var result = MessageBox.Show("Deseja excluir essa Raça? \r\n" + edtDesc.Text, "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_raca where id_raca ='" + c.id_raca.ToString() + "'");
                        if (Resultado)
                        {
                            // The row is dropped from the cached list only when the delete
                            // statement reported success.
                            sRaca.ListRacaPet.Remove(c);
                            AtualizarAoSair = true;
                        }
                        break;
                }
            }

            // Whether the user confirmed or declined, the first remaining row is reselected and
            // shown. An empty list clears the text box.
            if (sRaca.ListRacaPet.Count > 0)
            {
                GridRaca.SelectedIndex = 0;
                if (GridRaca.SelectedItem is ClassPetRaca a)
                {
                    edtDesc.Text = a.raca;
                }
            }
            else
            {
                edtDesc.Text = "";
            }

        }

        /// <summary>
        /// true enters edit mode: only OK and cancel (tag "CA") stay active. false returns to
        /// browse mode, where Edit and delete are enabled only when breeds are loaded.
        /// </summary>
        private void Habilitado(bool HB)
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
                if (sRaca.ListRacaPet.Count > 0)
                {
                    imgEditar.Tag = "A";
                    imgCancelar.Tag = "EA";
                }
                else
                {
                    imgEditar.Tag = "D";
                    imgCancelar.Tag = "ED";
                }

                InsertOuEdit = "";
                imgOk.Tag = "D";
                imgCancelItem.Tag = "A";
                imgAtualizar.Tag = "A";
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados...";
                GridRaca.IsEnabled = true;
            }

            // The text box colour, read-only state and context-menu delete item follow the same
            // flag, so all three change together.
            global::ViewModel.Util.TrocaCor(edtDesc, HB);
            edtDesc.IsReadOnly = !HB;
            mnExcluirItem.IsEnabled = !HB;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reports true to the caller only when some change reached the database, which lets
            // the caller decide whether to reload its own data.
            this.DialogResult = AtualizarAoSair;
        }
    }
}
