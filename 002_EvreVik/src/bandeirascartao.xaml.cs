/*
 * A WPF window that keeps card-brand rows in fnc_bandeira_cartao, each tied to a bank account and
 * holding a name, a debit rate, a credit rate and an optional F1–F12 shortcut key. Choosing a bank
 * account loads its brands into GridCartao, and selecting a grid row copies that row into the edit
 * fields. Add and Edit set InsertOuEdit and call Habilitado(true); Ok runs Validar and then
 * FazInsert or FazUpdate; Habilitado(false) returns the window to browsing. The Tag strings on the
 * toolbar images are shared state that every click handler checks before acting. After each
 * database write, sBandeiras.ListBandeiras is patched in place and the grid is refreshed rather
 * than reloaded.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para BandeirasCartao.xam
    /// </summary>
    public partial class BandeirasCartao : Window
    {
        ClassUpdate sql = new ClassUpdate();
        App app = System.Windows.Application.Current as App;
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        Selects.SelectBancoConta sBancoConta = new Selects.SelectBancoConta();
        /// <summary>
        /// Runs the brand queries and holds ListBandeiras, which insert, update and delete edit in
        /// place before calling GridCartao.Items.Refresh().
        /// </summary>
        Selects.SelectBandeiraCartao sBandeiras = new Selects.SelectBandeiraCartao();

        /// <summary>
        /// "I" while inserting, "E" while editing and "" while browsing. Habilitado(false) resets
        /// it, and GridCartao_SelectionChanged copies rows into the fields only while it is "".
        /// </summary>
        string InsertOuEdit = "";
        /// <summary>
        /// The shortcut key that gets saved. Validar sets it, and VerificaTeclaAtalhoEmUso may
        /// replace it with the first free key, so Validar must run before FazInsert or FazUpdate
        /// write it.
        /// </summary>
        string Atalho = "";

        public BandeirasCartao()
        {
            InitializeComponent();
            // Clearing comes before the load, so the fields start blank until a grid row is
            // selected and copied in by Restaurar.
            LimpaCampos();
            Atualizar();
        }

        /// <summary>
        /// Resets only the brand fields; the bank-account selection and the grid are left
        /// unchanged.
        /// </summary>
        public void LimpaCampos()
        {
            cbxAtalho.SelectedIndex = -1;
            edtBandeira.Text = "";
            edtTaxaDebito.Value = 0;
            edtTaxaCredito.Value = 0;

        }

        /// <summary>
        /// true enters edit mode and false returns to browsing. The grid is disabled while editing
        /// so the selected row cannot change in the middle of an edit, and the image Tags set here
        /// decide which toolbar handlers will act.
        /// </summary>
        private void Habilitado(bool SimNao)
        {
            Util.TrocaCor(cbxBancoConta, SimNao);
            Util.TrocaCor(edtBandeira, SimNao);
            Util.TrocaCor(edtTaxaDebito, SimNao);
            Util.TrocaCor(btnTaxaDebito, SimNao);
            Util.TrocaCor(edtTaxaCredito, SimNao);
            Util.TrocaCor(btnTaxaCredito, SimNao);
            Util.TrocaCor(cbxAtalho, SimNao);

            cbxBancoConta.IsReadOnly = !SimNao;
            GridCartao.IsEnabled = !SimNao;
            edtBandeira.IsReadOnly = !SimNao;
            edtTaxaDebito.IsReadOnly = !SimNao;
            edtTaxaCredito.IsReadOnly = !SimNao;
            cbxAtalho.IsEnabled = SimNao;

            // Leaving edit mode clears the mode first, so the clear below runs only when entering
            // insert mode.
            if (SimNao == false)
                InsertOuEdit = "";

            if (InsertOuEdit.Equals("I"))
                LimpaCampos();

            if (SimNao == true)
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

            // When there are no rows, or the list is null, outside insert mode, the cancel Tag
            // becomes "ED". That value matches neither "CA" nor "EA", so btnExcluir_Click takes no
            // action.
            if(sBandeiras.ListBandeiras != null)
            {
                if(sBandeiras.ListBandeiras.Count==0 && InsertOuEdit.Equals("I")==false)
                {
                    imgCancelar.Tag = "ED";
                }
            }
            else
            {
                imgCancelar.Tag = "ED";
            }

        }
        /// <summary>
        /// Opens the bank-account registration dialog with this window's owner. The account list is
        /// reloaded only when the dialog returns true.
        /// </summary>
        private void btnAddBanco_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BancoCadConta BancoConta = new BancoCadConta
            {
                Owner = this.Owner
            };


            if (BancoConta.ShowDialog() == true)
            {
                Atualizar();
            }


        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // "D" is set by Habilitado(true), so a second Add click while already editing is
            // ignored.
            if (imgAdd.Tag.Equals("D"))
                return;

            InsertOuEdit = "I";
            Habilitado(true);
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            // Like Add, this is ignored while a form is already open for editing.
            if (imgEditar.Tag.Equals("D"))
                return;

            InsertOuEdit = "E";
            Habilitado(true);
        }

        /// <summary>
        /// Order matters: Validar fills Atalho before the insert or update reads it. A failed save
        /// returns early, keeping the window in edit mode so the user can correct the input. If
        /// InsertOuEdit is "", neither branch runs and only the return to browse mode happens.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (await Validar() == false)
                return;

            if (InsertOuEdit.Equals("I"))
            {
                bool Result = await FazInsert();
                if (!Result)
                    return;
            }
            else if (InsertOuEdit.Equals("E"))
            {
                if (FazUpdate() == false)
                    return;

            }

            Habilitado(false);
        }

        /// <summary>
        /// Checks run in order, and the first failing check shows its message, focuses its field
        /// and returns false. After that, the shortcut text is read from the selected ComboBoxItem
        /// (empty if none is selected). The result is true only when VerificaTeclaAtalhoEmUso
        /// reports that the key can be used.
        /// </summary>
        public async Task<bool> Validar()
        {


            if (cbxBancoConta.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Banco Conta Corrente é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxBancoConta.IsDropDownOpen = true;
                cbxBancoConta.Focus();
                return false;
            }

            if (edtBandeira.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Nome da Bandeira do Cartão é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtBandeira.Focus();
                return false;
            }

            if (edtTaxaDebito.Value == null)
            {
                MessageBox.Show("O Campo Taxa de Débito é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtTaxaDebito.Focus();
                return false;
            }

            if (edtTaxaCredito.Value == null)
            {
                MessageBox.Show("O Campo Taxa de Cédito é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtTaxaCredito.Focus();
                return false;
            }

            // atalho do F1 ao F12
            Atalho = "";
            if (cbxAtalho.SelectedIndex > -1)
            {
                ComboBoxItem cbxmoeda = (ComboBoxItem)cbxAtalho.SelectedItem;
                Atalho = cbxmoeda.Content.ToString();
            }

            bool Resultado = false;
            // VerificaTeclaAtalhoEmUso returns true for "cannot use", so its result is inverted
            // here to mean "valid".
            Resultado = !await VerificaTeclaAtalhoEmUso(Atalho);
            if (!Resultado)
                return Resultado;

            return true;
        }

        /// <summary>
        /// Returns true when saving must stop: the chosen key belongs to another row, all twelve
        /// keys are taken, or the query throws (the empty catch falls through to the final return
        /// true). Returns false when saving may go ahead.
        /// </summary>
        private async Task<bool> VerificaTeclaAtalhoEmUso(string _atalho)
        {
            ViewModel.ClassBandeiraCartao SelectedItem = GridCartao.SelectedItem as ViewModel.ClassBandeiraCartao;
            // With no grid row selected outside insert mode, the key check is skipped and an
            // empty Atalho is saved as it is.
            if (SelectedItem == null && !InsertOuEdit.Equals("I"))
                return false;


            try
            {
                List<Tuple<int, string>> ListAtalhos = await sBandeiras.BuscaTeclasDeAtalho(SharedVariables.apps.StrConn);

                // With no key chosen, the lowest free F key is assigned to the Atalho field. For
                // example, if F1 and F2 are in use, the loop sets Atalho to "F3" and returns
                // false.
                if (String.IsNullOrEmpty(_atalho))
                {

                    for (int i = 1; i <= 12; i++)
                    {
                        Atalho = "F" + i.ToString();
                        if (ListAtalhos.Where(x => x.Item2.Equals(Atalho)).Count() == 0)
                            return false;
                    }

                    MessageBox.Show("Todas as teclas de atalhos disponíveis estão em uso!", "Atenção!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return true;
                }


                // When inserting, any row with the same key is a conflict. When editing, the row
                // being edited is excluded by id, so keeping its own key is allowed. The test
                // reads the Atalho field, which Validar set to the same value as _atalho.
                if (ListAtalhos.Where(x => x.Item2.Equals(Atalho) && (InsertOuEdit.Equals("I") || x.Item1 != SelectedItem.id)).Count() == 0)
                    return false;

                MessageBox.Show("Essa tecla de atalho já esta em uso!", "Atenção!", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxAtalho.IsDropDownOpen = true;

            }
            catch (Exception)
            {
            }

            return true;

        }

        /// <summary>
        /// Needs a bank account selected in the combo. Inserts the row, reads an id back with
        /// SelectMaxId, and adds the new row to ListBandeiras with status "A". Then selects and
        /// scrolls to the grid row with that id.
        /// </summary>
        private async Task<bool> FazInsert()
        {

            ViewModel.classBancoContaBoleto SelectedItem = cbxBancoConta.SelectedItem as ViewModel.classBancoContaBoleto;
            if (SelectedItem == null)
                return false;


            string INSERT = "insert into fnc_bandeira_cartao (id_banco_contas, bandeira, taxa_d, taxa_c, tecla_atalho) values " +
                "(@id_banco_contas, @bandeira, @taxa_d, @taxa_c, @tecla_atalho);";

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();

                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    // The command is new, so this Clear leaves the parameter list empty as it
                    // already was.
                    pgCom.Parameters.Clear();
                    pgCom.Parameters.AddWithValue("id_banco_contas", SelectedItem.id);
                    pgCom.Parameters.AddWithValue("bandeira", edtBandeira.Text.Trim());
                    pgCom.Parameters.AddWithValue("taxa_d", edtTaxaDebito.Value);
                    pgCom.Parameters.AddWithValue("taxa_c", edtTaxaCredito.Value);
                    pgCom.Parameters.AddWithValue("tecla_atalho", Atalho);

                    try
                    {
                        pgCom.ExecuteNonQuery();
                        int id = await sBandeiras.SelectMaxId(SharedVariables.apps.StrConn);
                        sBandeiras.ListBandeiras.Add(new ViewModel.ClassBandeiraCartao(
                            id, SelectedItem.cod_banco, SelectedItem.id,
                            edtBandeira.Text.Trim(), edtTaxaDebito.Value.Value, edtTaxaCredito.Value.Value, Atalho
                            , "A"
                            ));

                        // procura o item no grid
                        foreach (ViewModel.ClassBandeiraCartao item in GridCartao.ItemsSource)
                        {
                            if (item.id == id)
                            {
                                GridCartao.SelectedItem = item;
                                GridCartao.ScrollIntoView(item);
                                break;
                            }
                        }


                        GridCartao.Items.Refresh();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // When MessagemErrosPostgres returns false and the message names the
                        // unique index fnc_bandeira_cartao_idx, the brand already exists for this
                        // account. The user is told, and the grid jumps to the row with the same
                        // trimmed name. Any other case shows the full exception text.
                        if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                        {
                            if (ex.Message.Contains("fnc_bandeira_cartao_idx"))
                            {
                                MessageBox.Show("Essa Bandeira já está cadastrada para esse Banco/Conta!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                                foreach (ViewModel.ClassBandeiraCartao item in GridCartao.ItemsSource)
                                {
                                    if (item.bandeira.Equals(edtBandeira.Text.Trim()))
                                    {
                                        GridCartao.SelectedItem = item;
                                        GridCartao.ScrollIntoView(item);
                                        edtBandeira.Focus();
                                        break;
                                    }
                                }

                                return false;
                            }
                        }

                        MessageBox.Show(ex.ToString());
                        return false;
                    }

                }
            };
        }

        /// <summary>
        /// Writes the edit fields to the row selected in the grid, matched by id. id_banco_contas
        /// and cod_banco are taken from that row, not from cbxBancoConta, so the row's account does
        /// not change. Then every ListBandeiras entry with the same id is updated to match.
        /// </summary>
        private bool FazUpdate()
        {
            ViewModel.ClassBandeiraCartao SelectedItem = GridCartao.SelectedItem as ViewModel.ClassBandeiraCartao;
            if (SelectedItem == null)
            {
                MessageBox.Show("Você precisa selecionar um  Banco/Conta para poder editar!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            string UPDATE = "update fnc_bandeira_cartao set " +
                "id_banco_contas = @id_banco_contas, " +
                "bandeira = @bandeira, " +
                "taxa_d = @taxa_d, " +
                "taxa_c = @taxa_c, " +
                "tecla_atalho = @tecla_atalho where id = @id;";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();

                using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                {
                    pgCom.Parameters.Clear();
                    pgCom.Parameters.AddWithValue("id", SelectedItem.id);
                    pgCom.Parameters.AddWithValue("id_banco_contas", SelectedItem.id_banco_contas);
                    pgCom.Parameters.AddWithValue("bandeira", edtBandeira.Text.Trim());
                    pgCom.Parameters.AddWithValue("taxa_d", edtTaxaDebito.Value);
                    pgCom.Parameters.AddWithValue("taxa_c", edtTaxaCredito.Value);
                    pgCom.Parameters.AddWithValue("tecla_atalho", Atalho);


                    try
                    {
                        pgCom.ExecuteNonQuery();
                        // The in-memory rows are changed only after ExecuteNonQuery succeeds, so a
                        // failed update leaves the grid showing the old values.
                        foreach (var s in sBandeiras.ListBandeiras.Where(x => x.id == SelectedItem.id))
                        {
                            s.id_banco_contas = SelectedItem.id_banco_contas;
                            s.cod_banco = SelectedItem.cod_banco;
                            s.bandeira = edtBandeira.Text.Trim();
                            s.taxa_d = edtTaxaDebito.Value.Value;
                            s.taxa_c = edtTaxaCredito.Value.Value;
                            s.tecla_atalho = Atalho;

                        }
                        GridCartao.Items.Refresh();



                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Unlike FazInsert, the exception is emailed through EnviaErro before
                        // being shown, and only when MessagemErrosPostgres returns false and the
                        // error is not a duplicate brand.
                        if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                        {
                            if (ex.Message.Contains("fnc_bandeira_cartao_idx"))
                            {
                                MessageBox.Show("Essa Bandeira já está cadastrada para esse Banco/Conta!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                                foreach (ViewModel.ClassBandeiraCartao item in GridCartao.ItemsSource)
                                {
                                    if (item.id == SelectedItem.id)
                                    {
                                        GridCartao.SelectedItem = item;
                                        GridCartao.ScrollIntoView(item);
                                        edtBandeira.Focus();
                                        break;
                                    }
                                }

                                return false;
                            }

                            email.EnviaErro("BandeirasCartao FazUpdate()", ex.ToString());

                            MessageBox.Show(ex.ToString());
                        }
                        return false;
                    }

                }
            }
        }

        /// <summary>
        /// Works as either Cancel or Delete, depending on imgCancelar.Tag: "CA" leaves edit mode
        /// and "EA" deletes the selected row. With no row selected, it can only leave edit mode.
        /// </summary>
        private async void btnExcluir_Click(object sender, RoutedEventArgs e)
        {

            ViewModel.ClassBandeiraCartao SelectedItem = GridCartao.SelectedItem as ViewModel.ClassBandeiraCartao;
            if (SelectedItem == null)
            {
                if (imgCancelar.Tag.Equals("CA"))
                {
                    Habilitado(false);
                }

                return;
            }



            if (!InsertOuEdit.Equals("I"))
                if (SelectedItem == null)
                {
                    Habilitado(false);
                    return;
                }


            // Cancelling calls Restaurar to reload the selected row's saved values, so unsaved
            // typing is discarded.
            if (imgCancelar.Tag.Equals("CA"))
            {
                Habilitado(false);
                Restaurar();
                return;
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar este cadastro?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:

                        // The delete is tried first. If ExcSql reports failure, the row is marked
                        // with status 'I' instead. In either case the row is removed from the
                        // in-memory list.
                        bool Resul = await sql.ExcSql(SharedVariables.apps.StrConn, "delete from fnc_bandeira_cartao where id ='" + SelectedItem.id.ToString() + "';");
                        if (Resul == false)
                            await sql.ExcSql(SharedVariables.apps.StrConn, "update fnc_bandeira_cartao set status='I' where id ='" + SelectedItem.id.ToString() + "';");

                        sBandeiras.ListBandeiras.Remove(SelectedItem);
                        GridCartao.Items.Refresh();
                        // Once the last row is gone, the window returns to browse mode and the
                        // now-stale fields are cleared.
                        if (sBandeiras.ListBandeiras.Count == 0)
                        {
                            Habilitado(false);
                            LimpaCampos();
                        }

                        break;

                    default:
                        break;
                }



            }

        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            Atualizar();
        }

        /// <summary>
        /// Does nothing while imgAtualizar.Tag is "D", which means during an edit. Reloads the bank
        /// accounts and selects the first one; that selection change triggers
        /// cbxBancoConta_SelectionChanged, which loads the brand grid.
        /// </summary>
        private async void Atualizar()
        {
            if ("D".Equals(imgAtualizar.Tag))
                return;

            await sBancoConta.ListaContaBanco(SharedVariables.apps.StrConn, "");
            cbxBancoConta.ItemsSource = sBancoConta.ListContaBanco;
            if (cbxBancoConta.Items != null)
                if (cbxBancoConta.Items.Count > 0)
                    cbxBancoConta.SelectedIndex = 0;

            if (GridCartao.Items != null)
                if (GridCartao.Items.Count > 0)
                    GridCartao.SelectedIndex = 0;

        }

        private void btnTaxaDebito_Click(object sender, RoutedEventArgs e)
        {
            // The rate pickers open only while the Ok image is enabled, which means only in edit
            // mode.
            if (imgOk.Tag.Equals("A"))
                edtTaxaDebito.IsOpen = true;
        }

        private void btnTaxaCredito_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("A"))
                edtTaxaCredito.IsOpen = true;
        }

        private void GridCartao_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Passes wheel scrolling on to the mouse helper, with GridCartao as the target.
            mouse.PreviewMouseWheel(GridCartao, e);
        }

        private void GridCartao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While inserting or editing, changes to the grid selection leave the fields alone, so
            // unsaved input is kept.
            if (!InsertOuEdit.Equals(""))
                return;

            Restaurar();

        }

        /// <summary>
        /// Copies the selected row into the fields and enables the Edit and Delete actions. Does
        /// nothing when no row is selected.
        /// </summary>
        private void Restaurar()
        {
            ViewModel.ClassBandeiraCartao SelectedItem = GridCartao.SelectedItem as ViewModel.ClassBandeiraCartao;
            if (SelectedItem == null)
                return;

            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";
            edtBandeira.Text = SelectedItem.bandeira;
            edtTaxaDebito.Value = SelectedItem.taxa_d;
            edtTaxaCredito.Value = SelectedItem.taxa_c;
            // The shortcut is set through the combo's Text property, matched by the item's
            // displayed text such as "F3".
            cbxAtalho.Text = SelectedItem.tecla_atalho;
        }

        private async void cbxBancoConta_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.classBancoContaBoleto SelectedItem = cbxBancoConta.SelectedItem as ViewModel.classBancoContaBoleto;
            // A null selection, for example while the ItemsSource is being replaced, leaves the
            // grid as it is.
            if (SelectedItem == null)
                return;


            // Loads the brands for the selected account's id and makes them the grid's items.
            GridCartao.ItemsSource = await sBandeiras.BuscaBandeiras(SharedVariables.apps.StrConn, SelectedItem.id);
            GridCartao.Items.Refresh();
        }
    }


}
