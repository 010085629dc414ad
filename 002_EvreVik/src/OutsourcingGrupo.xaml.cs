/*
 * Maintains outsourcing groups in the outsourcing_grupo table, each with a description, a
 * franchise quantity, a franchise value and an excess value. The grid is filled from sGrupo's
 * search, and selecting a row copies it into the edit boxes. Add or Edit unlock those boxes
 * through Habilitar, while InsertOrEdite records which save OK should run. Saves go straight to
 * PostgreSQL through Npgsql and then patch sGrupo.ListOutGrupos in memory instead of searching
 * again; delete only marks the row inactive. Image Tag strings serve as button state that the Add,
 * Edit and cancel/delete handlers read before acting, and a double-click can return the chosen id
 * to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Data;
using ViewModel;
using Npgsql;
using EvreVik.Selects;
using EvreVik.ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para OutsourcingGrupo.xaml
    /// </summary>
    public partial class OutsourcingGrupo : Window
    {
        /// <summary>
        /// Used only for the soft delete, where the result of ExcSql decides whether the item
        /// leaves the local list.
        /// </summary>
        private ClassUpdate SQL = new ClassUpdate();
        private App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Receives a location label and the full exception text whenever an insert or edit fails,
        /// before the message box is shown.
        /// </summary>
        private Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Owns ListOutGrupos, the in-memory list that insert, edit and delete patch after each
        /// database change, so the grid can be redrawn without a new search.
        /// </summary>
        private SelectOutsourcing sGrupo = new SelectOutsourcing();

        /// <summary>
        /// Mode flag: "I" makes OK insert, "E" makes it update the selected row, and "" means
        /// neither; Habilitar(false) resets it.
        /// </summary>
        private string InsertOrEdite = "";

        public OutsourcingGrupo()
        {
            InitializeComponent();
            // BuscaGrupo is async void, so the constructor returns before the grid is filled; the
            // first search uses whatever text edtBusca already holds.
            BuscaGrupo();
        }

        private async void BuscaGrupo()
        {
            // Each search replaces the grid's source with the awaited result, so any selection and
            // any local changes shown before are dropped.
            GridGrupo.ItemsSource = await sGrupo.BuscaGrupos(SharedVariables.apps.StrConn, edtBusca.Text);
        }

        private void Limpar()
        {
            edtDescricao.Text = "";
            edtQtdFranq.Text = "";
            edtVlrFranq.Text = "";
            edtVlrEx.Text = "";
        }

        /// <summary>
        /// Switches between editing (true) and browsing (false). While editing, the grid is
        /// disabled, so the selected row that EditarGrupo updates cannot change mid-edit. Tag "D"
        /// makes a button's handler return at once. On the cancel/delete button, "CA" cancels
        /// editing, "EA" deletes the selected row, and "ED" matches neither, so a click does
        /// nothing.
        /// </summary>
        private void Habilitar(bool SimNao)
        {
            Util.TrocaCor(edtDescricao, SimNao);
            Util.TrocaCor(edtQtdFranq, SimNao);
            Util.TrocaCor(edtVlrFranq, SimNao);
            Util.TrocaCor(edtVlrEx, SimNao);

            edtDescricao.IsReadOnly = !SimNao;
            edtQtdFranq.IsReadOnly = !SimNao;
            edtVlrFranq.IsReadOnly = !SimNao;
            edtVlrEx.IsReadOnly = !SimNao;
            GridGrupo.IsEnabled = !SimNao;

            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
            }
            else
            {
                imgAdd.Tag = "A";
                imgOk.Tag = "D";
                // With no groups loaded there is nothing to edit or delete, so both buttons stay
                // off; otherwise both are enabled.
                if (sGrupo.ListOutGrupos == null || sGrupo.ListOutGrupos.Count == 0)
                {
                    imgEditar.Tag = "D";
                    imgCancelar.Tag = "ED";
                }
                else
                {
                    imgEditar.Tag = "A";
                    imgCancelar.Tag = "EA";
                }
                InsertOrEdite = "";
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D"))
                return;
            InsertOrEdite = "I";
            // Insert starts from empty boxes, whereas edit keeps the values that SelectionChanged
            // copied in.
            Limpar();
            Habilitar(true);
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;
            InsertOrEdite = "E";
            Habilitar(true);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Fields are checked in screen order; the first empty one gets a message and the
            // focus, and nothing is saved.
            if(edtDescricao.Text.Equals(""))
            {
                MessageBox.Show("O nome do grupo é de preenchimento obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtDescricao.Focus();
                return;
            }

            if (edtQtdFranq.Text.Equals(""))
            {
                MessageBox.Show("A quantidade da franquia é de preenchimento obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtdFranq.Focus();
                return;
            }

            if (edtVlrFranq.Text.Equals(""))
            {
                MessageBox.Show("O valor da franquia é de preenchimento obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtVlrFranq.Focus();
                return;
            }
            if (edtVlrEx.Text.Equals(""))
            {
                MessageBox.Show("O valor excedente da franquia é de preenchimento obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtVlrEx.Focus();
                return;
            }

            // A failed save returns before Habilitar(false), so the boxes stay editable for the
            // user to correct or cancel.
            if (InsertOrEdite.Equals("I"))
            {
                if (!await InsertGrupo())
                    return;
                
            }
            else if (InsertOrEdite.Equals("E"))
            {
                if (!await EditarGrupo())
                    return;
            }

            Habilitar(false);
            InsertOrEdite = "";
        }
        /// <summary>
        /// Inserts one row, appends the same values to ListOutGrupos under the id the database
        /// returned, and selects that item in the grid. Any exception is reported by email and
        /// message box and yields false.
        /// </summary>
        private async Task<bool> InsertGrupo()
        {
            int UtimoIdProd = 0;
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string INSERT = "insert into outsourcing_grupo (descricao, qtd_franq, vlr_franquia, vlr_ex_imp) values (@descricao, @qtd_franq, @vlr_franquia, @vlr_ex_imp) returning id";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("descricao", edtDescricao.Text.Trim());
                        pgCom.Parameters.AddWithValue("qtd_franq", Aux.ConverterParaDecimal(edtQtdFranq.Text));
                        pgCom.Parameters.AddWithValue("vlr_franquia", Aux.ConverterParaDecimal(edtVlrFranq.Text));
                        pgCom.Parameters.AddWithValue("vlr_ex_imp", Aux.ConverterParaDecimal(edtVlrEx.Text));

                        // The new row's id is returned by the insert itself.
                        UtimoIdProd = Convert.ToInt32(await pgCom.ExecuteScalarAsync());
                    }
                }

                // The values are converted again from the text boxes rather than read back from
                // the database.
                sGrupo.ListOutGrupos.Add(new ClassOutsourcingGrupo(UtimoIdProd, edtDescricao.Text.Trim(), Aux.ConverterParaDecimal(edtQtdFranq.Text), Aux.ConverterParaDecimal(edtVlrFranq.Text), Aux.ConverterParaDecimal(edtVlrEx.Text), true));

                GridGrupo.Items.Refresh();
                // The new item is found only if the grid's source is the same list that was just
                // appended to; selecting it fires SelectionChanged, which refills the boxes.
                foreach (ClassOutsourcingGrupo drv in GridGrupo.ItemsSource)
                {
                    if (drv.id == UtimoIdProd)
                    {
                        GridGrupo.SelectedItem = drv;
                        GridGrupo.ScrollIntoView(drv);
                        GridGrupo.Focus();
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                e_email.EnviaErro("OutsourcingGrupo - InsertGrupo()", ex.ToString());
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates the database row of the grid's selected item; with no selection it warns and
        /// returns false without touching the database.
        /// </summary>
        private async Task<bool> EditarGrupo()
        {
            ClassOutsourcingGrupo item = GridGrupo.SelectedItem as ClassOutsourcingGrupo;

            if (item == null)
            {
                MessageBox.Show("Selecione um grupo na tabela para poder editar!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string INSERT = "update outsourcing_grupo set descricao = @descricao, qtd_franq = @qtd_franq, vlr_franquia = @vlr_franquia, vlr_ex_imp = @vlr_ex_imp where id = @id;";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id", item.id);
                        pgCom.Parameters.AddWithValue("descricao", edtDescricao.Text.Trim());
                        pgCom.Parameters.AddWithValue("qtd_franq", Aux.ConverterParaDecimal(edtQtdFranq.Text));
                        pgCom.Parameters.AddWithValue("vlr_franquia", Aux.ConverterParaDecimal(edtVlrFranq.Text));
                        pgCom.Parameters.AddWithValue("vlr_ex_imp", Aux.ConverterParaDecimal(edtVlrEx.Text));

                        pgCom.ExecuteNonQuery();
                    }
                }

                

                // Every in-memory entry with the same id is patched, then Refresh redraws the grid
                // with the new values.
                foreach (ClassOutsourcingGrupo c in sGrupo.ListOutGrupos.Where(x=>x.id == item.id))
                {
                    c.descricao = edtDescricao.Text.Trim();
                    c.qtd_franq = Aux.ConverterParaDecimal(edtQtdFranq.Text);
                    c.vlr_franquia = Aux.ConverterParaDecimal(edtVlrFranq.Text);
                    c.vlr_ex_imp = Aux.ConverterParaDecimal(edtVlrEx.Text);
                }
                GridGrupo.Items.Refresh();
            }
            catch (Exception ex)
            {
                e_email.EnviaErro("OutsourcingGrupo - EditarGrupo()", ex.ToString());
                MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Acts according to the cancel/delete button's Tag, so the same button either leaves edit
        /// mode or deletes.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CA"))
            {
                Habilitar(false);
                return;
            }
            if (imgCancelar.Tag.Equals("EA"))
            {
                ClassOutsourcingGrupo item = GridGrupo.SelectedItem as ClassOutsourcingGrupo;
                if (item == null)
                    return;

                // A YesNo box yields only Yes or No; Yes falls through to the delete, and No
                // stops.
                MessageBoxResult result = MessageBox.Show("Deseja realmente excluir esse Grupo? Após excluir não é possível recuperar!", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        break;
                    case MessageBoxResult.No:
                        return;
                }
                // Deletion is a soft delete: the row is kept with ativo set to false, and the item
                // leaves the local list and the boxes are cleared only when ExcSql reports
                // success.
                if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update outsourcing_grupo set ativo = FALSE where id ='" + item.id.ToString() + "';"))
                {
                    sGrupo.ListOutGrupos.Remove(item);
                    GridGrupo.Items.Refresh();
                    Limpar();
                }
            }
        }

        /// <summary>
        /// The three numeric boxes share the same key handling through
        /// EditBox.ApenasNumerosVirgula.
        /// </summary>
        private void edtQtdFranq_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtVlrFranq_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtVlrEx_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        /// <summary>
        /// Wheel scrolling over the grid is handed to mouse.PreviewMouseWheel.
        /// </summary>
        private void GridGrupo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridGrupo, e);
        }

        /// <summary>
        /// Copies the selected group into the boxes: the quantity as plain text, the franchise
        /// value as currency with two decimals, and the excess value with four, in the current
        /// culture. These strings are what ConverterParaDecimal reads on save. Edit and delete are
        /// enabled because a row is now selected.
        /// </summary>
        private void GridGrupo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClassOutsourcingGrupo a = GridGrupo.SelectedItem as ClassOutsourcingGrupo;
            if (a == null)
                return;
            edtDescricao.Text = a.descricao;
            edtQtdFranq.Text = a.qtd_franq.ToString();
            edtVlrFranq.Text = string.Format("{0:C2}", a.vlr_franquia);
            edtVlrEx.Text = string.Format("{0:C4}", a.vlr_ex_imp);
            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter runs the search; other keys do nothing.
            if (e.Key == Key.Return || e.Key == Key.Return)
                BuscaGrupo();
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaGrupo();
        }

        /// <summary>
        /// A double-click picks a group only when gridPesquisa is visible: the id goes to
        /// SharedVariables.apps.OutsourcingGrupoID, and setting DialogResult to true closes a
        /// window shown with ShowDialog.
        /// </summary>
        private void GridGrupo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClassOutsourcingGrupo a = GridGrupo.SelectedItem as ClassOutsourcingGrupo;
            if (a == null)
                return;

            if (gridPesquisa.IsVisible)
            {
                SharedVariables.apps.OutsourcingGrupoID = a.id;
                this.DialogResult = true;
            }
        }
    }
}
