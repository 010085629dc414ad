/*
 * Maintains CNAE records in a WPF window: it loads rows from the cnae table into a grid, shows the
 * selected row in two text boxes and an active/inactive switch, and inserts, updates or deletes
 * rows by building SQL text that ClassUpdate.ExcSql runs. The Habilit flag and the InsertOuEdite
 * mode string are shared state. Add or Edit turn editing on through Habilitado(true), Ok runs
 * Gravar or Editar according to the mode, and Habilitado(false) resets both. Button images keep
 * their state in Tag strings, and the cancel button's Tag decides whether it cancels an edit or
 * deletes a row.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ViewModel;
using EvreVik;
using EvreVik.ViewModel;
using Selects;
using System.Diagnostics.CodeAnalysis;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_cnae.xaml
    /// </summary>
    public partial class cad_cnae : Window
    {

        /// <summary>
        /// True while the fields are editable; Restaurar and the button handlers check it so a grid
        /// selection cannot overwrite text being typed.
        /// </summary>
        bool Habilit = false;

        /// <summary>
        /// "I" for insert, "E" for edit, empty when idle; btnOk_Click branches on it and
        /// Habilitado(false) clears it.
        /// </summary>
        String InsertOuEdite = "";

        /// <summary>
        /// Holds the last loaded list in ListCNAE, whose count Inicializar, PESQUISAR, Restaurar
        /// and Habilitado read.
        /// </summary>
        EvreVik.ViewModel.SelectCNAE s_cnae = new EvreVik.ViewModel.SelectCNAE();
        global::ViewModel.ClassUpdate sql = new global::ViewModel.ClassUpdate();
        App app = Application.Current as App;

        public cad_cnae()
        {
            InitializeComponent();
            Inicializar();
        }

        async void Inicializar()
        {
            GridCNAE.ItemsSource = await s_cnae.ListaCNAE(SharedVariables.apps.StrConn, "TODOS");

            if(s_cnae.ListCNAE != null)
            {
                if (s_cnae.ListCNAE.Count == 0)
                    ToggleButton(false);
                else
                {
                    imgEditar.Tag = "A";
                    imgCancelar.Tag = "EA";
                }

            }
            else
            {
                ToggleButton(false);
            }
            Restaurar();
        }

        /// <summary>
        /// Status.Tag ("T" or "F") is the value Editar writes into the ativo column, so the switch
        /// and the tag must change together.
        /// </summary>
        void ToggleButton(Boolean valor )
        {
            if(valor)
            {
                Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Status.Text = "Ativo";
                Status.Tag = "T";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 137, 6));
            }
            else
            {
                Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                Status.Text = "Inativo";
                Status.Tag = "F";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 126, 126, 126));
            }
        }

        /// <summary>
        /// Flips the switch by reading its current alignment instead of taking a value, and returns
        /// the new state (true for active).
        /// </summary>
        Boolean AtualizarTela()
        {
            if (Toggle.HorizontalAlignment == System.Windows.HorizontalAlignment.Left)
            {
                Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                Status.Text = "Ativo";
                Status.Tag = "T";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 137, 6));
                return true;
            }
            else
            {
                Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                Status.Text = "Inativo";
                Status.Tag = "F";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 126, 126, 126));
                return false;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while an edit is already open, so a second click cannot reset the mode or
            // clear typed fields.
            if (Habilit == false)
            {
                Habilit = true;
                InsertOuEdite = "I";
                TipTitulo.Text = "Novo Cadastro";
                TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
                LimpaCampos();
                Habilitado(true);
            }
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit == false)
            {
                // Editing needs a selected row because Editar's WHERE clause uses that row's id.
                if (GridCNAE.SelectedIndex == -1)
                {
                    MessageBox.Show("Selecione um registro na tabela ao lado para poder Editar", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                Habilitado(true);
                InsertOuEdite = "E";
            }
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit == false)
                return;


            // Description is checked before code; each failure focuses the empty box and leaves
            // edit mode on.
            if (edtDescricao.Text.Equals(""))
            {
                MessageBox.Show("O Descrição é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtDescricao.Focus();
                return;
            }

            if (edtCodCNAE.Text.Equals(""))
            {
                MessageBox.Show("O Campo código é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtCodCNAE.Focus();
                return;
            }

            if (InsertOuEdite.Equals("I"))
            {
                // On a failed insert it returns before Habilitado(false), so the user can correct
                // the fields.
                if(!await Gravar())
                    return;
                // Restaurar below does nothing yet because Habilit is still true. The loop then
                // selects the reloaded row whose id text matches the typed code, e.g. "4711"
                // selects the row with id 4711.
                string CNAE = edtCodCNAE.Text.Trim();
                GridCNAE.ItemsSource = await s_cnae.ListaCNAE(SharedVariables.apps.StrConn, "TODOS");
                Restaurar();
                foreach (classCNAE drv in GridCNAE.ItemsSource)
                {
                   if(drv.id.ToString().Equals(CNAE))
                   {
                        GridCNAE.SelectedItem = drv;
                        GridCNAE.ScrollIntoView(drv);
                        GridCNAE.Focus();
                   }
                }
            }
            else if (InsertOuEdite.Equals("E"))
            {
                // A failed update also returns early and keeps the form editable.
                if (!await Editar())
                    return;
            }
            // Re-enables the grid, resets the button tags and clears InsertOuEdite.
            Habilitado(false);
        }

        private async void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            // Acts as cancel or delete, chosen by imgCancelar.Tag.
            classCNAE Item = (classCNAE)GridCNAE.SelectedItem as classCNAE;
            // Cancelling needs no selection, since an insert may be open with no row selected;
            // deleting does.
            if (Item == null && !imgCancelar.Tag.Equals("CA")) return;

            if (imgCancelar.Tag.Equals("ED"))
                return;

            if (imgCancelar.Tag.Equals("CA"))
            {
                // Cancel only leaves edit mode; typed text stays visible until the selection
                // changes or the list reloads.
                Habilitado(false);
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                MessageBoxResult result = MessageBox.Show("Deseja mesmo excluir está CNAE?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // Deletes by the selected item's id. A false result from ExcSql is
                        // reported as a record that cannot be deleted and should be made inactive
                        // instead.
                        if (await sql.ExcSql(SharedVariables.apps.StrConn, "delete from cnae where id ='" + Item.id.ToString() + "'"))
                        {
                            MessageBox.Show("Está CNAE foi apagada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            imgCancelar.Tag = "EA";
                            GridCNAE.Items.Refresh();
                            // Replacing ItemsSource drops the selection, so Restaurar selects and
                            // shows the first row.
                            GridCNAE.ItemsSource = await s_cnae.ListaCNAE(SharedVariables.apps.StrConn, "TODOS");
                            Restaurar();
                        }
                        else
                        {
                            MessageBox.Show("Essa CNAE não pode ser excluida, se for o caso você pode inativa-lá!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            GridCNAE.ItemsSource = await s_cnae.ListaCNAE(SharedVariables.apps.StrConn, "TODOS");
            Restaurar();
        }

        private void btnpesquisa_Click(object sender, RoutedEventArgs e)
        {
            PESQUISAR();
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                PESQUISAR();
        }

        /// <summary>
        /// An empty search box reloads all rows. Otherwise the text is passed as the filter, and an
        /// exception is only written to the console, leaving the previous list in the grid.
        /// </summary>
        async void PESQUISAR()
        {
            if (edtBusca.Text.Equals(""))
            {
                GridCNAE.ItemsSource = await s_cnae.ListaCNAE(SharedVariables.apps.StrConn, "TODOS");
            }
            else
            {
                try
                {
                    GridCNAE.ItemsSource = await s_cnae.ListaCNAE(SharedVariables.apps.StrConn, edtBusca.Text);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            // A count of zero clears the fields. Otherwise selecting index 0 raises
            // SelectionChanged, which calls Restaurar to fill them.
            if (s_cnae.ListCNAE.Count == 0)
            {
                LimpaCampos();
            }
            else
            {
                GridCNAE.SelectedIndex = 0;
            }
        }

        private void GridClifor_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Hands wheel scrolling of the grid to the shared mouse helper.
            global::ViewModel.mouse.PreviewMouseWheel(GridCNAE, e);
        }

        async Task<Boolean> Gravar()
        {
            // Single quotes in the inputs are doubled before they are placed in the SQL text. New
            // rows are always inserted as active.
            String INSERT = "insert into cnae (id, descricao, ativo) values ('" + edtCodCNAE.Text.Trim().Replace("'", "''") + "','" + edtDescricao.Text.Trim().Replace("'", "''") + "', true);";
            return await sql.ExcSql(SharedVariables.apps.StrConn, INSERT);
        }

        async Task<Boolean> Editar()
        {
            // The update is keyed by the selected item's old id, so the code itself can be
            // changed. For example, editing row 100 to code 200 runs "where id ='100'".
            classCNAE Item = (classCNAE)GridCNAE.SelectedItem as classCNAE;
            if (Item == null) return false;

            String updade = "update cnae set id='" + edtCodCNAE.Text.Trim().Replace("'", "''") + "', descricao='" + edtDescricao.Text.Trim().Replace("'", "''") +
                "', ativo ='" + Status.Tag?.ToString() + "' where id ='" + Item.id.ToString() + "'";

            // On success the in-memory item is updated so the grid shows the change without a
            // reload. Convert.ToInt32 throws if the code is not an integer.
            if (await sql.ExcSql(SharedVariables.apps.StrConn, updade))
            {
                Item.id = Convert.ToInt32(edtCodCNAE.Text.Trim());
                Item.descricao = edtDescricao.Text.Trim();
                if (Status.Tag.Equals("T")) Item.ativo = true;
                else Item.ativo = false;
                return true;
            }
            return false;

        }

        private void GridClifor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Restaurar();
        }


        private void Restaurar()
        {
            // Does nothing while editing, so grid events cannot overwrite the fields.
            if (Habilit) return;

            if (s_cnae.ListCNAE != null )
            {
                // With rows loaded but nothing selected, it selects the first row before copying
                // its values.
                if (GridCNAE.SelectedItem == null && s_cnae.ListCNAE.Count > 0)
                {
                    GridCNAE.SelectedIndex = 0;
                }

                classCNAE item = GridCNAE.SelectedItem as classCNAE;
                if (item == null) return;

                edtCodCNAE.Text = item.id.ToString();
                edtDescricao.Text = item.descricao;
                ToggleButton(item.ativo);
            }
            
        }

        private void Habilitado(Boolean SimNao)
        {
            // The grid is disabled while editing, so the selected row that Editar relies on cannot
            // change.
            Habilit = SimNao;
            global::ViewModel.Util.TrocaCor(edtCodCNAE, SimNao);
            global::ViewModel.Util.TrocaCor(edtDescricao, SimNao);
           
            edtCodCNAE.IsReadOnly = !SimNao;
            edtDescricao.IsReadOnly = !SimNao;
            GridCNAE.IsEnabled = !SimNao;
            if (SimNao)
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
                imgOk.Tag = "D";
                imgAtualizar.Tag = "A";
                // When the list is empty the edit button gets "D", and the cancel tag keeps its
                // earlier value instead of "EA".
                if (s_cnae.ListCNAE.Count == 0)
                    imgEditar.Tag = "D";
                else
                {
                    imgCancelar.Tag = "EA";
                    imgEditar.Tag = "A";
                }
                InsertOuEdite = "";
            }
            
        }

        private void LimpaCampos()
        {
            edtCodCNAE.Text = "";
            edtDescricao.Text = "";
        }
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {

            // Acts only while the Ok button is enabled, which is only during insert or edit.
            if (imgOk.Tag.Equals("D")) return;

                classCNAE item = GridCNAE.SelectedItem as classCNAE;
                // Every branch flips the active switch. With a selected row outside insert mode it
                // uses AtualizarTela and refreshes the grid; otherwise it flips the switch
                // according to Status.Tag.
                if (item != null && !InsertOuEdite.Equals("I"))
                {
                    AtualizarTela();
                    GridCNAE.Items.Refresh();
                }
                else if (item == null && InsertOuEdite.Equals("I") && imgOk.Tag.Equals("A"))
                {
                    if (Status.Tag.Equals("T"))
                        ToggleButton(false);
                    else
                        ToggleButton(true);
                }
                else
                {
                    if (Status.Tag.Equals("T"))
                        ToggleButton(false);
                    else
                        ToggleButton(true);
                }

        }
    }

}
