/*
 * Maintains production lines in a WPF window. The grid is loaded from the database, and the
 * selected row fills the name box and the active toggle. The image buttons switch the form between
 * browsing and insert or edit. Image Tag strings hold the mode: each click handler checks its
 * image's Tag first, and Habilitado rewrites them together. Saves and deletes hit the database
 * first and are mirrored in the in-memory list only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ViewModel;
using EvreVik.Selects;

namespace EvreVik
{
    public partial class pcp_cad_linhaProducao : Window
    {
        App app = Application.Current as App;
        ClassUpdate SQL = new ClassUpdate();
        /// <summary>
        /// Pending operation: "I" for insert, "E" for edit, empty while browsing. Habilitado(false)
        /// resets it, and btnOk_Click uses it to choose between SalvarLinha and the update
        /// statement.
        /// </summary>
        string InsertOuEdit = "";
        /// <summary>
        /// Set once any insert, update or delete succeeds; Window_Closing hands it back as
        /// DialogResult.
        /// </summary>
        bool AtualizarAoSair = false;

        SelectsPCP s_pcp = new SelectsPCP();

        public pcp_cad_linhaProducao()
        {
            InitializeComponent();
            Inicializa();
           


        }


        /// <summary>
        /// Fills the grid and starts in browsing mode. When no row is selected, it forces the
        /// toggle to Inativo and marks Editar disabled, since editing needs a selected row.
        /// </summary>
        private async void Inicializa()
        {
            GridLinhasProducao.ItemsSource = await s_pcp.ListaLinhaProducao(SharedVariables.apps.StrConn);
            Habilitado(false);
            if (s_pcp.ListLinhaProducao.Count == 0) ToggleButton(false);
            classLinhaProducao n = GridLinhasProducao.SelectedItem as classLinhaProducao;
            if (n == null)
            {
                imgEditar.Tag = "D";
                ToggleButton(false);
            }

        }


        /// <summary>
        /// Switches between edit mode (HB true) and browsing mode. Tag "A" means enabled and "D"
        /// disabled. The shared delete/cancel image uses "CA" for cancel, "EA" for delete and "ED"
        /// for delete disabled. While browsing, Editar and delete are enabled only when the list
        /// has at least one line.
        /// </summary>
        private void Habilitado(Boolean HB)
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
                if(s_pcp.ListLinhaProducao.Count>0) imgEditar.Tag = "A"; else imgEditar.Tag = "D";
                imgOk.Tag = "D";
                if (s_pcp.ListLinhaProducao.Count > 0) imgCancelar.Tag = "EA"; else imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "A";
                InsertOuEdit = "";
            }
            Util.TrocaCor(edtNomeLinha, HB);
            edtNomeLinha.IsReadOnly = !HB;

        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Insert starts from a blank name and an active toggle. The grid is locked so a
            // selection change cannot overwrite the form until Ok or Cancel unlocks it.
            if (imgAdd.Tag.Equals("D")) return;
            InsertOuEdit = "I";
            edtNomeLinha.Text = "";
            ToggleButton(true);
            Habilitado(true);
            GridLinhasProducao.IsEnabled = false;
        }
        /// <summary>
        /// Sets the toggle visuals and Status.Tag, which is the value actually saved: "T" is green
        /// on the right, and "F" is grey on the left.
        /// </summary>
        private void ToggleButton(bool valor)
        {
            if (valor)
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

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) return;
            InsertOuEdit = "E";
            Habilitado(true);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D")) return;
            // A name that is empty after trimming is rejected before any database call, keeping
            // edit mode open with focus on the field.
            if (edtNomeLinha.Text.Trim().Equals(""))
            {
                MessageBox.Show("O campo Nome da Linha de Produção é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtNomeLinha.Focus();
                return;
            }
            if (InsertOuEdit.Equals("I"))
            {
                Boolean Ativo = false;
                if (Status.Tag.Equals("T")) Ativo = true;
                // The return value is treated as the new row's id. Only a positive value adds the
                // line to the in-memory list and unlocks the grid; otherwise the method returns
                // and the form stays in insert mode.
                int Retorno = await s_pcp.SalvarLinha(SharedVariables.apps.StrConn, edtNomeLinha.Text.Trim(), Ativo);
                
                if(Retorno>0)
                {
                    s_pcp.ListLinhaProducao.Add(new classLinhaProducao(Retorno, edtNomeLinha.Text.Trim(), Ativo));
                    GridLinhasProducao.Items.Refresh();
                    AtualizarAoSair = true;
                    GridLinhasProducao.IsEnabled = true;
                }
                else
                {

                    return;

                }
            }
            else
            {
                classLinhaProducao l = GridLinhasProducao.SelectedItem as classLinhaProducao;
                if (l == null)
                {

                    return;
                }

                // Single quotes in the name are doubled for the SQL literal, and Status.Tag is
                // written directly, so ativo receives "T" or "F". On failure the method returns
                // before Habilitado(false), leaving edit mode open.
                if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pcp_linha_producao set nome_linha='" + edtNomeLinha.Text.Trim().Replace("'", "''") + "', ativo='" + Status.Tag + "' where id='" + l.id.ToString() + "'"))
                {
                    l.nome_linha = edtNomeLinha.Text.Trim();
                    l.ativo = Status.Tag.Equals("T");
                    
                    AtualizarAoSair = true;
                    GridLinhasProducao.IsEnabled = true;
                    GridLinhasProducao.Items.Refresh();
                }
                else
                {
                    return;
                }
            }
            Habilitado(false);
        }

        /// <summary>
        /// One image serves two roles chosen by its Tag: "EA" deletes the selected line while
        /// browsing, "CA" cancels an insert or edit, and "ED" does nothing.
        /// </summary>
        private void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("ED")) return;
            if(imgCancelar.Tag.Equals("EA"))
            {
                Excluir();
                return;
            }
            if (imgCancelar.Tag.Equals("CA"))
            {
                // Cancel restores the form from the selected row, choosing the first row if none
                // is selected. With an empty grid, the form keeps its current text.
                classLinhaProducao l = GridLinhasProducao.SelectedItem as classLinhaProducao;
                if (l == null)
                {
                    GridLinhasProducao.SelectedIndex = 0;
                }
                l = GridLinhasProducao.SelectedItem as classLinhaProducao;
                if (l != null)
                {
                    edtNomeLinha.Text = l.nome_linha;
                    ToggleButton(l.ativo);
                    GridLinhasProducao.IsEnabled = true;
                }
                GridLinhasProducao.IsEnabled = true;
                Habilitado(false);
            }
        }

        /// <summary>
        /// Reloads from the database and reselects the row whose id matches the previous selection.
        /// With no prior selection the id stays 0, so no row is reselected unless one has id 0.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            classLinhaProducao l = GridLinhasProducao.SelectedItem as classLinhaProducao;
            int id = 0;
            if (l != null)
            {
                id = l.id;
            }
            GridLinhasProducao.ItemsSource = await s_pcp.ListaLinhaProducao(SharedVariables.apps.StrConn);
            foreach (classLinhaProducao dr in GridLinhasProducao.ItemsSource)
            {
                if (dr.id == id)
                {
                    GridLinhasProducao.SelectedItem = dr;
                    GridLinhasProducao.ScrollIntoView(dr);
                    GridLinhasProducao.Focus();
                }
            }
        }

        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only reacts in edit mode. Every branch flips the active toggle: the first through
            // AtualizarTela, which reads the toggle's alignment, and the others through
            // Status.Tag. For example, "T" becomes "F"/Inativo.
            if (imgOk.Tag.Equals("D")) return;
            classLinhaProducao m = GridLinhasProducao.SelectedItem as classLinhaProducao;
            if (m != null && (!InsertOuEdit.Equals("I")))
            {
                AtualizarTela();
                GridLinhasProducao.Items.Refresh();
            }
            else if ((m == null) && (InsertOuEdit.Equals("I")) && (imgOk.Tag.Equals("A")))
            {
                if (Status.Tag.Equals("T"))
                {
                    ToggleButton(false);
                }
                else
                {
                    ToggleButton(true);
                }
            }
            else
            {
                if (Status.Tag.Equals("T"))
                {
                    ToggleButton(false);
                }
                else
                {
                    ToggleButton(true);
                }
            }
        }

        /// <summary>
        /// Flips the toggle from its current alignment and returns the new state. Left becomes
        /// right/Ativo and returns true; right becomes left/Inativo and returns false.
        /// </summary>
        private Boolean AtualizarTela()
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

        private void GridLinhasProducao_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // With an empty list the menu is hidden, so delete is not offered when there is no
            // line.
            if (s_pcp.ListLinhaProducao.Count == 0) ContextMenuBarra.Visibility = System.Windows.Visibility.Hidden;
            else ContextMenuBarra.Visibility = System.Windows.Visibility.Visible;

        }

        private void GridLinhasProducao_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridLinhasProducao, e);
        }

        private void GridLinhasProducao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirrors the selected row into the form. Editar is enabled only while browsing, so a
            // selection change during edit leaves the button states alone.
            classLinhaProducao l = GridLinhasProducao.SelectedItem as classLinhaProducao;
            if (l != null)
            {
                edtNomeLinha.Text = l.nome_linha;
                ToggleButton(l.ativo);
                if (imgOk.Tag.Equals("D"))imgEditar.Tag = "A";
            }
        }
        private  void mnExcluirItem_Click(object sender, RoutedEventArgs e)
        {
             Excluir();
        }

        private async void Excluir()
        {
            // Ignored while Add is disabled, which is during insert or edit. The prompt shows the
            // name box text, which SelectionChanged fills from the selected row.
            if (imgAdd.Tag.Equals("D")) return;
            classLinhaProducao l = GridLinhasProducao.SelectedItem as classLinhaProducao;
            if (l != null)
            {
                MessageBoxResult result = MessageBox.Show("Deseja excluir está linha de produção? \n\n" + edtNomeLinha.Text, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        if (await SQL.ExcSql(SharedVariables.apps.StrConn, "delete from pcp_linha_producao where id ='" + l.id.ToString() + "'"))
                        {
                            s_pcp.ListLinhaProducao.Remove(l);
                            AtualizarAoSair = true;
                        }
                        break;
                }
            }
            // After the prompt, whatever the answer, the first row is selected and its name shown.
            // When no lines remain, the name is cleared and the toggle set to Inativo.
            if(s_pcp.ListLinhaProducao.Count>0)
            {
                GridLinhasProducao.SelectedIndex = 0;
                classLinhaProducao item = GridLinhasProducao.SelectedItem as classLinhaProducao;
                if (item != null)
                {
                    edtNomeLinha.Text = item.nome_linha;
                }
            }
            else
            {
                ToggleButton(false);
                edtNomeLinha.Text = "";
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Gives the caller of ShowDialog true when any line was saved or deleted.
            DialogResult = AtualizarAoSair;
        }
    }
}
