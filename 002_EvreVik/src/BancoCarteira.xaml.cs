/*
 * Lets the user list, add, edit and delete the portfolios (carteiras) of a bank, which are stored
 * in the aux_banco_carteira table of a PostgreSQL database through Npgsql. Choosing a bank in
 * cbxBanco loads that bank's portfolios into the grid, and selecting a row copies its code and
 * name into the two text boxes. The mode string InsertOuEdit and the Tag strings on the toolbar
 * images work together as a small state machine: Habilitado switches them, and each button handler
 * checks them before it acts. Insert, update and delete write to the database first. On success
 * they change s_Metodo.ListCarteira in memory and refresh the grid's view instead of querying
 * again.
 */
using EvreVik.ViewModel;
using ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para BancoCarteira.xaml
    /// </summary>
    public partial class BancoCarteira : Window
    {
        private readonly classAuxiliarTelas Aux = new classAuxiliarTelas();
        private readonly Selects.SelectFinanceiro s_Metodo = new Selects.SelectFinanceiro();
        private readonly Selects.SelectBancoConta sBancoConta = new Selects.SelectBancoConta();
        readonly ClassUpdate up = new ClassUpdate();
        readonly App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Current mode: "I" while inserting, "E" while editing, and empty when idle.
        /// Habilitado(false) resets it to empty, and several handlers return early unless it is
        /// empty.
        /// </summary>
        string InsertOuEdit = "";
        /// <summary>
        /// Bank code of the combo's selected item. It is refreshed by cbxBanco_SelectionChanged and
        /// Validar and written by both insert and update. A null selection leaves the previous
        /// value in place.
        /// </summary>
        string CodBanco = "";
        string cod_carteira = "";
        int id_carteira = 0;
        /// <summary>
        /// Scratch list that wraps a single selected item so the foreach can cast it. Each use
        /// replaces it with a new list.
        /// </summary>
        List<object> Lista = null;

        public BancoCarteira()
        {
            InitializeComponent();
            // Atualizar is async void and not awaited, so the constructor carries on at its first
            // pending await. The two lines below can therefore run before Atualizar's remaining
            // steps fill the combo and the grid.
            Atualizar();
            LimpaCampos();
            GridBancoCarteira.ItemsSource = null;
        }

        private async void cbxBanco_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null selected item is skipped by the null check, so clearing the combo keeps the
            // old CodBanco.
            Lista = new List<object>();
            Lista.Add(cbxBanco.SelectedItem);
            foreach (classAuxBanco c in Lista)
            {
                if (c != null)
                {
                    CodBanco = c.codigo_banco;
                    break;
                }
            }

            // The grid is reloaded with the portfolios of the chosen bank each time the selection
            // changes outside edit mode.
            if (InsertOuEdit.Equals("E")) return;
            GridBancoCarteira.ItemsSource = await s_Metodo.ListaCarteiraBanco(SharedVariables.apps.StrConn, CodBanco, false);
        }

        private void GridBancoCarteira_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridBancoCarteira, e); //----- FUNÇÃO DO MOUSE
        }

        private void btnAddBanco_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Tag "D" marks the button as disabled. Habilitado sets it while a record is being
            // entered or edited.
            if (imgAdd.Tag.Equals("D")) return;
            InsertOuEdit = "I";
            Habilitado(true);
            // The mode is set to "I" before Habilitado(true), so Habilitado has already cleared
            // the fields. Emptying the grid then leaves a blank form for the new entry.
            GridBancoCarteira.ItemsSource = null;
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) return;

            // Edit keeps the grid's current selection, which FazUpdate later uses for the row id.
            // Habilitado disables the grid, so that selection cannot change while editing.
            InsertOuEdit = "E";
            Habilitado(true);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Validar also refreshes CodBanco, which both save paths write. Edit mode is left only
            // when the save succeeds, so after a failure the user can correct the fields and press
            // OK again.
            if (!Validar()) return;

            if (InsertOuEdit.Equals("I"))
            {
                bool Result = await FazInsert();
                if (!Result)
                    return;
            }
            else if (InsertOuEdit.Equals("E"))
            {
                if (!FazUpdate())
                    return;
            }
            Habilitado(false);
        }

        /// <summary>
        /// Checks the bank, then the portfolio code, then the name, and stops at the first empty
        /// one with a message and focus on that control. Text that is blank after Trim counts as
        /// empty. Example: a chosen bank with code "  " fails on the code check before the name is
        /// looked at.
        /// </summary>
        public bool Validar()
        {
            if (cbxBanco.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Banco é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxBanco.IsDropDownOpen = true;
                cbxBanco.Focus();
                return false;
            }
            else
            {
                // With a valid bank selected, its code is copied into CodBanco here, before the
                // text fields are checked.
                Lista = new List<object>();
                Lista.Add(cbxBanco.SelectedItem);
                foreach (classAuxBanco c in Lista)
                {
                    if (c != null)
                    {
                        CodBanco = c.codigo_banco;
                        break;
                    }
                }

                if (edtCodCarteira.Text.Trim().Equals(""))
                {
                    MessageBox.Show("O Campo Código da Carteira é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtCodCarteira.Focus();
                    return false;
                }
                else if (edtDesc.Text.Trim().Equals(""))
                {
                    MessageBox.Show("O Campo Nome da Carteira é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtDesc.Focus();
                    return false;
                }
                else
                    return true;
            }
        }
        /// <summary>
        /// Runs the insert synchronously on the UI thread even though it returns a Task. It returns
        /// false on any failure, so btnOk_Click stays in insert mode.
        /// </summary>
        private async Task<bool> FazInsert()
        {
            string INSERT = "insert into aux_banco_carteira (codigo_banco, cod_carteira, nome_carteira) values " +
                     "(@codigo_banco, @cod_carteira, @nome_carteira) returning id_carteira;";

            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.Clear();
                    pgCom.Parameters.AddWithValue("codigo_banco", CodBanco);
                    pgCom.Parameters.AddWithValue("cod_carteira", edtCodCarteira.Text.Trim());
                    pgCom.Parameters.AddWithValue("nome_carteira", edtDesc.Text.Trim());

                    try
                    {
                        Conex1.Open();
                        // The new row's id is returned by the insert itself.
                        int id = Convert.ToInt32(pgCom.ExecuteScalar());
                        // The new row is appended to the in-memory list using the id returned by
                        // the database, rather than reloading the list. The fourth constructor
                        // argument is passed empty.
                        s_Metodo.ListCarteira.Add(new classAuxCarteira(id, 
                            CodBanco, 
                            edtCodCarteira.Text.Trim(), 
                            "", 
                            edtDesc.Text.Trim()));
                        GridBancoCarteira.Items.Refresh();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // A failure whose message names aux_banco_carteira_idx is treated as a
                        // duplicate code for this bank. The existing row with the same code is
                        // then selected and scrolled into view. The match compares only
                        // cod_carteira against the trimmed text.
                        if (ex.Message.Contains("aux_banco_carteira_idx"))
                        {

                            MessageBox.Show("Essa Carteira já está cadastrada para esse banco!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                            foreach (classAuxCarteira drv in GridBancoCarteira.ItemsSource)
                            {
                                if (drv.cod_carteira.Equals(edtCodCarteira.Text.Trim()))
                                {
                                    GridBancoCarteira.SelectedItem = drv;
                                    GridBancoCarteira.ScrollIntoView(drv);
                                    edtCodCarteira.Focus();
                                    break;
                                }
                            }
            
                            return false;
                        }

                        // Any other error is shown with its full details and also written to the
                        // debug output.
                        MessageBox.Show(ex.ToString());
                        System.Diagnostics.Debug.WriteLine(ex.ToString());
                        return false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Updates the row selected in the grid, found by id_carteira, including its bank, so a
        /// portfolio can be moved to another bank. Returns false when no row is selected or the
        /// command fails.
        /// </summary>
        private bool FazUpdate()
        {
            classAuxCarteira item = GridBancoCarteira.SelectedItem as classAuxCarteira;
            if (item == null)
            {
                MessageBox.Show("Você precisa selecionar uma conta para poder editar!",
                    "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            string UPDATE = "update aux_banco_carteira set codigo_banco = @codigo_banco, cod_carteira = @cod_carteira, nome_carteira = @nome_carteira where id_carteira = @id_carteira;";
            
            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(UPDATE, Conex1))
                {
                    pgCom.Parameters.Clear();
                    pgCom.Parameters.AddWithValue("id_carteira", item.id_carteira);
                    pgCom.Parameters.AddWithValue("codigo_banco", CodBanco);
                    pgCom.Parameters.AddWithValue("cod_carteira", edtCodCarteira.Text.Trim());
                    pgCom.Parameters.AddWithValue("nome_carteira", edtDesc.Text.Trim());

                    try
                    {
                        Conex1.Open();
                        pgCom.ExecuteNonQuery();
                        // Every in-memory entry with the same id gets the new values, which keeps
                        // the grid in step without another query.
                        foreach (var c in s_Metodo.ListCarteira.Where(x => x.id_carteira == item.id_carteira))
                        {
                            c.codigo_banco = CodBanco;
                            c.cod_carteira = edtCodCarteira.Text.Trim();
                            c.nome_carteira = edtDesc.Text.Trim();
                        }
                        GridBancoCarteira.Items.Refresh();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Same duplicate handling as in FazInsert: the row already holding the
                        // typed code is selected.
                        if (ex.Message.Contains("aux_banco_carteira_idx"))
                        {

                            MessageBox.Show("Essa Carteira já está cadastrada para esse banco!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                            foreach (classAuxCarteira drv in GridBancoCarteira.ItemsSource)
                            {
                                if (drv.cod_carteira.Equals(edtCodCarteira.Text.Trim()))
                                {
                                    GridBancoCarteira.SelectedItem = drv;
                                    GridBancoCarteira.ScrollIntoView(drv);
                                    edtCodCarteira.Focus();
                                    break;
                                }
                            }

                            return false;
                        }

                        MessageBox.Show(ex.ToString());
                        System.Diagnostics.Debug.WriteLine(ex.ToString());
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// This button serves as both Cancel and Delete, chosen by imgCancelar.Tag. "CA", set by
        /// Habilitado(true), just leaves edit mode without saving. "EA", set when idle or by
        /// Restaurar, asks to delete the selected row.
        /// </summary>
        private async void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            classAuxCarteira item = GridBancoCarteira.SelectedItem as classAuxCarteira;
            // Outside insert mode, pressing the button with no row selected only leaves edit mode.
            if (!InsertOuEdit.Equals("I"))
            {
                if (item == null)
                {
                    Habilitado(false);
                    return;
                }
            }

            if (imgCancelar.Tag.Equals("CA"))
            {
                Habilitado(false);
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar este cadastro?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The row is deleted by its id through ExcSql. The in-memory list and the
                        // grid change only when that call returns true.
                        bool Resul = await up.ExcSql(SharedVariables.apps.StrConn, "delete from aux_banco_carteira where id_carteira ='" + item.id_carteira.ToString() + "';");
                        if (Resul)
                        {
                            s_Metodo.ListCarteira.Remove(item);
                            GridBancoCarteira.Items.Refresh();

                            // Removing the last portfolio calls Habilitado(false), so the button
                            // tags match an empty list.
                            if (s_Metodo.ListCarteira.Count == 0)
                            {
                                Habilitado(false);
                            }
                        }
                        break;
                }
            }
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // Reloading is allowed only while idle, so a pending insert or edit is not overwritten
            // by fresh data.
            if (!InsertOuEdit.Equals("")) return;
            Atualizar();
        }

        /// <summary>
        /// SimNao true enters edit mode: the three inputs become editable, the grid is disabled,
        /// and OK and Cancel are the only active buttons. False reverses all of this.
        /// </summary>
        private void Habilitado(bool SimNao)
        {
            Util.TrocaCor(cbxBanco, SimNao); 
            Util.TrocaCor(edtCodCarteira, SimNao);
            Util.TrocaCor(edtDesc, SimNao);

            cbxBanco.IsReadOnly = !SimNao;
            edtCodCarteira.IsReadOnly = !SimNao;
            edtDesc.IsReadOnly = !SimNao;
            GridBancoCarteira.IsEnabled = !SimNao;

            // The mode is cleared before the insert check, so the fields are wiped only when
            // entering insert mode. Leaving edit mode keeps the last values in the form.
            if (!SimNao) InsertOuEdit = "";
            if (InsertOuEdit.Equals("I")) LimpaCampos();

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
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "EA";
                imgAtualizar.Tag = "A";
            }

            // This runs after the tags above. When leaving edit mode with no portfolios loaded the
            // Cancel/Delete tag ends as "ED", which matches neither branch in btnExcluir_Click, so
            // that button does nothing.
            if (!SimNao && s_Metodo.ListCarteira.Count == 0)
                imgCancelar.Tag = "ED";
        }

        private void GridBancoCarteira_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // While inserting or editing, a row change must not overwrite the form, so only
            // selections made while idle are copied.
            if (!InsertOuEdit.Equals("")) return;
            Restaurar();
        }

        private void Restaurar()
        {
            classAuxCarteira c = GridBancoCarteira.SelectedItem as classAuxCarteira;
            // The selected item is null when the selection is cleared, for example when the grid's
            // source is replaced. The form is then left as it was.
            if (c == null) return;
            // Selecting a row enables Edit and switches the Cancel button into delete mode. The
            // bank combo is not changed here.
            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";

            edtCodCarteira.Text = c.cod_carteira;
            edtDesc.Text = c.nome_carteira;
        }

        /// <summary>
        /// Clears the bank choice and both text boxes. CodBanco keeps its value because it is only
        /// read from a non-null selection.
        /// </summary>
        public void LimpaCampos()
        {
            cbxBanco.SelectedIndex = -1;
            edtCodCarteira.Text = "";
            edtDesc.Text = "";
        }

        /// <summary>
        /// Reloads the bank list and the grid while keeping the chosen bank. The bank code is read
        /// from the combo before its ItemsSource is replaced. The matching bank object in the new
        /// list is then selected again by codigo_banco, because the old object is no longer in the
        /// source.
        /// </summary>
        public async void Atualizar()
        {
            string oldCod = "";
            Lista = new List<object>();
            Lista.Add(cbxBanco.SelectedItem);
            foreach (classAuxBanco c in Lista)
            {
                if (c != null)
                {
                    oldCod = c.codigo_banco;
                    break;
                }

            }

            // The selected portfolio's id and code are stored in fields before the grid source is
            // replaced.
            Lista = new List<object>();
            Lista.Add(GridBancoCarteira.SelectedItem);
            foreach (classAuxCarteira c in Lista)
            {
                if (c != null)
                {
                    id_carteira = c.id_carteira;
                    cod_carteira = c.cod_carteira;
                    break;
                }

            }

            cbxBanco.ItemsSource = await s_Metodo.ListaAuxBanco(SharedVariables.apps.StrConn, "");
            // The grid is loaded for the remembered bank code, so a refresh shows the same bank's
            // portfolios as before.
            GridBancoCarteira.ItemsSource = await s_Metodo.ListaCarteiraBanco(SharedVariables.apps.StrConn, oldCod, false);
            foreach(classAuxBanco c in cbxBanco.ItemsSource)
            {
                if (c != null && c.codigo_banco.Equals(oldCod))
                {
                    cbxBanco.SelectedItem = c;
                    break;
                }
            }
        }
    }
}
