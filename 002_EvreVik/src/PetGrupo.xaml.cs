using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using EvreVik.ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for PetGrupo.xaml
    /// </summary>
    public partial class PetGrupo : Window
    {
        /// <summary>
        /// Loading the group list starts from the constructor; BucarInfo is async void, so the
        /// window can appear before GridGrupo receives its rows.
        /// </summary>
        public PetGrupo()
        {
            InitializeComponent();

            BucarInfo();
        }

        App app = System.Windows.Application.Current as App;

        /// <summary>
        /// Update runs the insert, update and delete statements below; each ExcSql call is awaited
        /// for a bool, and the local list is changed only when it returns true.
        /// </summary>
        global::ViewModel.ClassUpdate Update = new global::ViewModel.ClassUpdate();

        /// <summary>
        /// sPetGrupo holds ListGrupoPet, whose count drives the button tags and the context menu,
        /// and which insert and delete change directly instead of reloading.
        /// </summary>
        EvreVik.Selects.SelectPetGrupo sPetGrupo = new Selects.SelectPetGrupo();

        /// <summary>
        /// Holds "I" after btnAdd_Click and "E" after btnEditar_Click, and is cleared by
        /// Habilitado(false); btnOk_Click treats any value other than "I" as an edit of the
        /// selected row.
        /// </summary>
        string InsertOuEdit = "";

        /// <summary>
        /// Set once any insert, update or delete succeeds, and handed back as DialogResult when the
        /// window closes.
        /// </summary>
        bool AtualizarAoSair = false;

        #region Botão Edição e Inserção

        private void GridGrupo_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // With no groups there is nothing to delete, so the menu is hidden.
            if (sPetGrupo.ListGrupoPet.Count == 0)
                ContextMenuGrupo.Visibility = Visibility.Hidden;
            else
                ContextMenuGrupo.Visibility = Visibility.Visible;
        }

        private void GridGrupo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridGrupo, e);
        }

        private void GridGrupo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClassPetGrupo Grupo = GridGrupo.SelectedItem as ClassPetGrupo;

            if (Grupo == null)
                return;

            edtDesc.Text = Grupo.descricao;

            // imgOk tagged "D" means no insert or edit is in progress, so picking a row re-allows
            // editing; during an edit the tags set by Habilitado are left alone.
            if (imgOk.Tag.Equals("D"))
                imgEditar.Tag = "A";
        }

        /// <summary>
        /// The image tags act as the form's state: each click handler returns early when its image
        /// holds "D", and imgCancelar's tag chooses between deleting ("EA"), cancelling ("CA") or
        /// doing nothing ("ED").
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
            }
            else
            {
                imgAdd.Tag = "A";
                // Edit and delete stay off when the list is empty, for example after the last
                // group is deleted.
                if (sPetGrupo.ListGrupoPet.Count > 0)
                    imgEditar.Tag = "A";
                else
                    imgEditar.Tag = "D";
                imgOk.Tag = "D";
                if (sPetGrupo.ListGrupoPet.Count > 0)
                    imgCancelar.Tag = "EA";
                else
                    imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "A";
                InsertOuEdit = "";
            }

            global::ViewModel.Util.TrocaCor(edtDesc, HB);
            edtDesc.IsReadOnly = !HB;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D"))
                return;

            InsertOuEdit = "I";
            edtDesc.Text = "";
            Habilitado(true);
            // The grid is locked during an insert so a row click cannot overwrite the blank
            // description; edits leave it enabled.
            GridGrupo.IsEnabled = false;
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;

            InsertOuEdit = "E";
            Habilitado(true);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;

            // Whitespace-only text counts as empty, and the same trimmed text is what gets stored.
            if (edtDesc.Text.Trim().Equals(""))
            {
                MessageBox.Show("O campo Grupo do Pet é de preenchimento Obrigatório!"
                           , "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtDesc.Focus();
                return;
            }

            if (InsertOuEdit.Equals("I"))
            {
                // Single quotes are doubled so a description such as Rex's stays inside the SQL
                // string literal.
                if (await Update.ExcSql(SharedVariables.apps.StrConn, "insert into pet_grupo (descricao) values ('" + edtDesc.Text.Trim().Replace("'", "''") + "');"))
                {
                    // The new row's id is read back as the table's largest id and added to the
                    // in-memory list, so the grid shows it without a full reload.
                    int id_grupo = sPetGrupo.BuscaMaxId(SharedVariables.apps.StrConn);
                    sPetGrupo.ListGrupoPet.Add(new ClassPetGrupo(id_grupo, edtDesc.Text.Trim()));

                    GridGrupo.Items.Refresh();
                    // Scans the grid's rows for the new id to select, scroll to and focus it.
                    foreach (ClassPetGrupo drv in GridGrupo.ItemsSource)
                    {
                        if (drv.id_grupo == id_grupo)
                        {
                            GridGrupo.SelectedItem = drv;
                            GridGrupo.ScrollIntoView(drv);
                            GridGrupo.Focus();
                        }
                    }

                    AtualizarAoSair = true;
                    GridGrupo.IsEnabled = true;
                }
                else
                    return;
            }
            else
            {

                Object f = GridGrupo.SelectedItem;
                ClassPetGrupo item = f as ClassPetGrupo;

                // With no selected row there is nothing to update, and the form stays in edit
                // mode.
                if (item == null)
                {
                    return;
                }

                if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_grupo set descricao='" + edtDesc.Text.Trim().Replace("'", "''") + "' where id_grupo='" + item.id_grupo.ToString() + "'"))
                {
                    // The bound object is changed in place and Items.Refresh redraws the row, so
                    // no database reload is needed.
                    item.descricao = edtDesc.Text.Trim();
                    AtualizarAoSair = true;
                    GridGrupo.IsEnabled = true;
                    GridGrupo.Items.Refresh();
                }
                else
                    return;

            }

            // Reached only after a successful save; both failure branches return earlier, leaving
            // the form editable so the text can be corrected.
            Habilitado(false);
        }

        private void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("ED"))
                return;

            if (imgCancelar.Tag.Equals("EA"))
            {
                Excluir();
            }
            else if (imgCancelar.Tag.Equals("CA"))
            {
                // Cancelling restores the text from the selected row, falling back to the first
                // row when nothing is selected, as after cancelling an insert.
                ClassPetGrupo Grupo = GridGrupo.SelectedItem as ClassPetGrupo;
                if (Grupo == null)
                {
                    GridGrupo.SelectedIndex = 0;
                }
                Grupo = GridGrupo.SelectedItem as ClassPetGrupo;
                if (Grupo != null)
                {
                    edtDesc.Text = Grupo.descricao;
                    GridGrupo.IsEnabled = true;
                }
                Habilitado(false);
            }
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            ClassPetGrupo Grupo = GridGrupo.SelectedItem as ClassPetGrupo;

            if (Grupo == null)
                return;

            // The id is kept because BucarInfo assigns a new ItemsSource, so the row is found
            // again by id rather than by the old object reference.
            int idy = Grupo.id_grupo;

            BucarInfo();

            foreach (ClassPetGrupo drv in GridGrupo.ItemsSource)
            {
                if (drv.id_grupo == idy)
                {
                    GridGrupo.SelectedItem = drv;
                    GridGrupo.ScrollIntoView(drv);
                    GridGrupo.Focus();
                }
            }
        }

        #endregion

        #region Metodos

        private async void BucarInfo()
        {
            GridGrupo.ItemsSource = await sPetGrupo.BuscaGrupoPet(SharedVariables.apps.StrConn);
        }

        private async void Excluir()
        {
            // Deletion is refused while an insert or edit is in progress, since Habilitado(true)
            // tags imgAdd "D".
            if (imgAdd.Tag.Equals("D"))
                return;

            ClassPetGrupo Grupo = GridGrupo.SelectedItem as ClassPetGrupo;

            if (Grupo != null)
            {
                // The prompt shows the description box text, which outside edit mode matches the
                // selected row.
                switch (MessageBox.Show("Deseja excluir este Grupo? \r\n" + edtDesc.Text, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_grupo where id_grupo ='" + Grupo.id_grupo.ToString() + "'");
                        if (Resultado)
                        {
                            sPetGrupo.ListGrupoPet.Remove(Grupo);
                            AtualizarAoSair = true;
                        }
                        break;
                }
            }

            // Whatever the answer, the first row is then selected and its description shown; an
            // empty list clears the box.
            if (sPetGrupo.ListGrupoPet.Count > 0)
            {
                GridGrupo.SelectedIndex = 0;
                ClassPetGrupo Grupos = GridGrupo.SelectedItem as ClassPetGrupo;
                if (Grupos != null)
                {
                    edtDesc.Text = Grupos.descricao;
                }
            }
            else
            {
                edtDesc.Text = "";
            }
        }

        #endregion

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The caller gets true when anything was saved during this session.
            this.DialogResult = AtualizarAoSair;
        }

        private void mnExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            // The context-menu item shares Excluir with the delete button, including its edit-mode
            // check.
            Excluir();
        }
    }
}
