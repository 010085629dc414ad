/*
 * Maintains payment-term records (a description, the days between instalments and the instalment
 * count) in aux_prazo_pagamento, either through direct PostgreSQL commands or, when
 * SharedVariables.apps.VersaoWeb is set, through form posts to a web service. The grid is loaded
 * once from s_Prazo.ListaPrazo, and later saves and deletes patch s_Prazo.ListPrazo in memory
 * instead of reloading it. The fields Habilit, InsertOuEdite and id_Prazo carry state between
 * clicks: Add or Edit opens a mode and unlocks the inputs, Ok validates and dispatches to Gravar
 * or Editar, and the cancel/delete button either reverts the inputs or deletes the selected row.
 * Image Tag strings decide which buttons respond. AtualizarAoSair becomes the DialogResult on
 * close, so the caller learns whether anything changed.
 */
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cadPrazoPagamento.xaml
    /// </summary>
    public partial class cadPrazoPagamento : Window
    {
        EnviaEmailSSL sEmail = new EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        SelectPrazoPagamento s_Prazo = new SelectPrazoPagamento();
        App app = Application.Current as App;
        /// <summary>
        /// True while the inputs are open for Add or Edit; Ok, Refresh and Restaurar all check it
        /// before acting.
        /// </summary>
        Boolean Habilit = false;
        /// <summary>
        /// Id of the row whose values sit in the inputs; Restaurar sets it on selection and Gravar
        /// sets it to the new row's id.
        /// </summary>
        int id_Prazo;
        String Prazo;
        /// <summary>
        /// Set by any successful insert, update or delete and handed back as DialogResult when the
        /// window closes.
        /// </summary>
        Boolean AtualizarAoSair = false;
        /// <summary>
        /// "I" for insert, "E" for edit, empty when no mode is open; btnOk_Click chooses Gravar or
        /// Editar from it.
        /// </summary>
        private String InsertOuEdite = "";

        public cadPrazoPagamento()
        {
            InitializeComponent();

            // The async void call is not awaited, so the constructor returns and the grid fills
            // when the query finishes.
            BuscaPrazoAsync();
        }

        private async void BuscaPrazoAsync()
        {
            GridPrazo.ItemsSource = await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of "D" makes the click do nothing; Habilitado sets the tags for each state.
            if (imgAdd.Tag.Equals("D")) { return; }
            if (Habilit == false)
            {
                Habilit = true;
                InsertOuEdite = "I";
                Habilitado(true);
                TipTitulo.Text = "Novo Cadastro";
                TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
                // Habilitado(true) above sets imgCancelar to "ED", so overriding it with "CA"
                // here, after that call, is what lets the cancel button respond.
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
                // Inputs are cleared after unlocking, so a new record starts empty instead of
                // showing the selected row.
                LimpaCampos();
             }
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) { return; }
            // Unlike Add, the inputs keep the selected row's values that Restaurar loaded, so the
            // user edits them in place.
            if (Habilit == false)
            {
                InsertOuEdite = "E";
                Habilit = true;
                Habilitado(true);                
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
                imgAdd.Tag = "D";
                // Same ordering as in btnAdd_Click: "CA" must be set after Habilitado or cancel
                // stays blocked.
                imgCancelar.Tag = "CA";
            }
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Ok is ignored unless Add or Edit opened a mode.
            if (Habilit == false) { return; }
            // Each required input is checked in turn; the first empty one is reported, focused,
            // and nothing is saved.
            if (edtPrazo.Text.Equals(""))
            {
                MessageBox.Show("O Campo Prazo é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtPrazo.Focus();
                return;
            }

            if (edtDiasEnteParc.Text.Equals(""))
            {
                MessageBox.Show("O Campo Dias entre Parcela é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtDiasEnteParc.Focus();
                return;
            }

            if (edtQtdParcela.Text.Equals(""))
            {
                MessageBox.Show("O Campo Quantidade de Parcela é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtdParcela.Focus();
                return;
            }

            // Only the literal text "0" is rejected here; the KeyDown handlers already limit both
            // numeric inputs to digit keys.
            if (edtQtdParcela.Text.Equals("0"))
            {
                MessageBox.Show("O Campo Quantidade de Parcela não pode ser Zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtdParcela.Focus();
                return;
            }

            if (InsertOuEdite.Equals("I"))
            {
                if (s_Prazo.ListPrazo != null)
                {

                    // The typed text is normalised the same way it is saved, e.g. " 30-60 "
                    // becomes "30/60", and compared exactly with the loaded descriptions; on a
                    // match the existing row is selected instead of inserting a duplicate.
                    if (s_Prazo.ListPrazo.Where(x => x.desc_prazo.Equals(edtPrazo.Text.Trim().Replace("-", "/"))).Count() > 0)
                    {
                        MessageBox.Show("Esse prazo de pagamento já está cadastrado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        foreach (classPrazoPagamento drv in GridPrazo.ItemsSource)
                        {
                            if (drv.desc_prazo.Equals(edtPrazo.Text.Trim().Replace("-", "/")))
                            {
                                GridPrazo.SelectedItem = drv;
                                GridPrazo.ScrollIntoView(drv);
                                GridPrazo.Focus();
                                break;
                            }
                        }
                        return;
                    }
                }
                // Gravar returns 0 on failure, and returning here leaves the insert mode open so
                // the user can correct and retry.
                if (await Gravar() == 0) { return; }
            }
            else if (InsertOuEdite.Equals("E"))
            {
                // A false result keeps the edit mode open with the typed values intact.
                if (!await Editar())
                {
                    return;
                }
            }

            // Mode and lock are reset only after a successful save.
            InsertOuEdite = "";
            Habilit = false;
            Habilitado(false);
        

            try
            {
                // id_Prazo was set by Gravar, or for an edit when its row was chosen, so this puts
                // the selection back on the saved row.
                foreach (classPrazoPagamento drv in GridPrazo.ItemsSource)
                {
                    if (drv.id == id_Prazo)
                    {
                        GridPrazo.SelectedItem = drv;
                        GridPrazo.ScrollIntoView(drv);
                        GridPrazo.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors that MessagemErrosPostgres does not handle are emailed through EnviaErro
                // and shown in full.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    sEmail.EnviaErro("cadPrazoPagamento - btnOk_Click()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// One button acts as cancel while a mode is open and as delete otherwise.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Habilitado always leaves "ED", so the button only responds after Add/Edit set "CA"
            // or Restaurar set "EA".
            if (imgCancelar.Tag.Equals("ED") || imgCancelar.Tag.Equals("CD")) { return; }

           // The selection is captured before Restaurar runs, because Restaurar may select the
           // first row.
           classPrazoPagamento item = GridPrazo.SelectedItem as classPrazoPagamento;

            if (Habilit)
            {
                // Habilit must be false before Restaurar, which returns early while editing;
                // Restaurar then reloads the inputs from the selected row, discarding typed
                // changes.
                Habilit = false;
                Habilitado(false);
                
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Tag = "EA";

                Restaurar();
            }
            else
            {
                Habilit = false;
                Habilitado(false);
                /*****
                 * BOTÃO EXCLUIR
                 * ***/

                if (item == null) { return; }

                // Rows with a negative id are refused for deletion before any confirmation is
                // asked.
                if (item.id < 0)
                {
                    MessageBox.Show("O Este prazo não pode ser excluído, ele é de uso fundamental no sistema!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var result = MessageBox.Show("Deseja apagar este Prazo de Pagamento? \n\n"  + item.desc_prazo , "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // The box offers only Yes and No, so every case except Yes falls through without
                // doing anything.
                switch (result)
                {
                    case MessageBoxResult.Cancel:
                        break;
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.None:
                        break;
                    case MessageBoxResult.OK:
                        break;
                    case MessageBoxResult.Yes:

                        // In web mode the row leaves the in-memory list and grid only when the
                        // service reports success.
                        if (SharedVariables.apps.VersaoWeb)
                        {
                            if (await EnviaWebService("DELETAR", item.id) == true)
                            {
                                s_Prazo.ListPrazo.Remove(item);
                                GridPrazo.Items.Refresh();
                                AtualizarAoSair = true;
                            }
                            return;
                        }

                        // Local mode deletes directly by id with a parameterised command.
                        using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            try
                            {
                                Conex1.Open();
                                String DELETE = "delete from aux_prazo_pagamento where id = @id";

                                using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE, Conex1))
                                {
                                    pgCom.Parameters.AddWithValue("id", item.id);
                                    pgCom.ExecuteNonQuery();
                                    AtualizarAoSair = true;
                                }
                            }
                            catch (Exception ex)
                            {
                              
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    // A foreign key violation is recognised by the exception text
                                    // and explained as a term already in use; the row stays in the
                                    // list.
                                    if (ex.ToString().Contains("violates foreign key constraint"))
                                    {
                                        MessageBox.Show("Esse prazo de pagamento não pode mais ser excluido porque ele já foi utilizado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                }
                                return;
                            }

                            // Reached only when the delete command ran without throwing.
                            s_Prazo.ListPrazo.Remove(item);
                        }
                        break;
                }
            }
        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (imgAtualizar.Tag.Equals("D")) { return; }
            // Refresh is blocked while a mode is open, so unsaved typing is not lost under a
            // reload.
            if (Habilit) { return; }

            classPrazoPagamento item = GridPrazo.SelectedItem as classPrazoPagamento;
            if (item == null) { return; }

            
            // The id is kept because replacing ItemsSource brings new objects and drops the
            // current selection.
            int bkp_id_Prazo = item.id;

            GridPrazo.ItemsSource = await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);

            // The fresh list is searched for the saved id and that row is selected again; if it
            // was deleted elsewhere nothing is selected.
            foreach (classPrazoPagamento drv in s_Prazo.ListPrazo)
            {
                if (drv.id == bkp_id_Prazo)
                {
                    GridPrazo.SelectedItem = drv;
                    GridPrazo.ScrollIntoView(drv);
                    GridPrazo.Focus();
                    break;
                }
            }

        }

        /// <summary>
        /// Copies the input values into the in-memory row with id_Prazo, and Items.Refresh redraws
        /// the grid from the changed objects.
        /// </summary>
        void AtualizaLista()
        {
            foreach (classPrazoPagamento drv in s_Prazo.ListPrazo)
            {
                if (drv.id == id_Prazo)
                {
                    drv.desc_prazo = edtPrazo.Text.Trim().Replace("-", "/");
                    // Convert.ToInt16 throws on values above 32767; here that happens outside any
                    // try.
                    drv.dias_entre_parc = Convert.ToInt16(edtDiasEnteParc.Text.Trim());
                    drv.qtd_parcela = Convert.ToInt16(edtQtdParcela.Text.Trim());
                }
            }
            GridPrazo.Items.Refresh();
        }

        /// <summary>
        /// Returns true only after the update succeeded and the in-memory row was patched.
        /// </summary>
        async System.Threading.Tasks.Task<Boolean> Editar()
        {
            classPrazoPagamento item = GridPrazo.SelectedItem as classPrazoPagamento;
            if (item == null) { return false; }
            // id_Prazo still holds the row chosen before editing began, so btnOk_Click and
            // AtualizaLista find that same row afterwards.


            if (SharedVariables.apps.VersaoWeb)
            {

                // The web service receives id_Prazo as the row to update, along with the current
                // input values.
                if (await EnviaWebService("UPDATE", id_Prazo) == true)
                {
                    AtualizaLista();
                    AtualizarAoSair = true;
                    return true;
                }
                return false;
            }

                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    try
                    {
                        Conex1.Open();
                        String UPDATE = "update aux_prazo_pagamento set desc_prazo = @desc_prazo, dias_entre_parc = @dias_entre_parc, qtd_parcela = @qtd_parcela WHERE id = @id";

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("desc_prazo", edtPrazo.Text.Trim().Replace("-", "/"));
                            // A value too large for Int16 throws inside the try, so it ends in the
                            // catch and the method returns false.
                            pgCom.Parameters.AddWithValue("dias_entre_parc", Convert.ToInt16(edtDiasEnteParc.Text));
                            pgCom.Parameters.AddWithValue("qtd_parcela", Convert.ToInt16(edtQtdParcela.Text));
                            pgCom.Parameters.AddWithValue("id", id_Prazo);
                            pgCom.ExecuteNonQuery();
                            AtualizarAoSair = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            sEmail.EnviaErro("cadPrazoPagamento - Editar()", ex.ToString());
                            MessageBox.Show(ex.ToString());
                        }
                        return false;
                    }

                    // The list is patched only after the command ran, so memory and table agree.
                    AtualizaLista();
                    return true;
                }
            
        }

        /// <summary>
        /// Returns the new row's id, or 0 on failure, which btnOk_Click treats as "stay in insert
        /// mode".
        /// </summary>
        async System.Threading.Tasks.Task<int> Gravar()
        {
            if (SharedVariables.apps.VersaoWeb)
            {

                // The insert is sent with id 0; the new id is asked for afterwards through
                // SolicitaMaxId.
                if (await EnviaWebService("INSERT", 0) == true)
                {
                    id_Prazo = await SolicitaMaxId();
                    AtualizarAoSair = true;
                    // The new row joins the in-memory list with that id, and AtualizaLista then
                    // writes the same input values onto it and redraws the grid.
                    s_Prazo.ListPrazo.Add(new classPrazoPagamento(id_Prazo, edtPrazo.Text.Trim().Replace("-", "/"), Convert.ToUInt16(edtDiasEnteParc.Text.Trim()), Convert.ToUInt16(edtQtdParcela.Text.Trim())));
                    AtualizaLista();
                    return id_Prazo;
                }
                return 0;
            }


                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    try
                    {
                        Conex1.Open();
                        String INSERT = "insert into aux_prazo_pagamento (desc_prazo, dias_entre_parc, qtd_parcela) " +
                                       "values (@desc_prazo, @dias_entre_parc, @qtd_parcela) ";

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("desc_prazo", edtPrazo.Text.Trim().Replace("-", "/"));
                            pgCom.Parameters.AddWithValue("dias_entre_parc", Convert.ToInt16(edtDiasEnteParc.Text));
                            pgCom.Parameters.AddWithValue("qtd_parcela", Convert.ToInt16(edtQtdParcela.Text));
                            pgCom.ExecuteNonQuery();
                            AtualizarAoSair = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            sEmail.EnviaErro("cadPrazoPagamento - Gravar()", ex.ToString());
                            MessageBox.Show(ex.ToString());
                        }
                        return 0;
                    }
                        // MaxPrazoID supplies the id for the new row, which btnOk_Click then uses
                        // to select and scroll to it.
                        id_Prazo = s_Prazo.MaxPrazoID(SharedVariables.apps.StrConn);
                        s_Prazo.ListPrazo.Add(new classPrazoPagamento(id_Prazo, edtPrazo.Text.Trim().Replace("-", "/"), Convert.ToUInt16(edtDiasEnteParc.Text), Convert.ToUInt16(edtQtdParcela.Text)));
                        GridPrazo.Items.Refresh();
                        AtualizaLista();
                        return id_Prazo;
                }
            
        }

        /// <summary>
        /// Posts the operation name, id and the three normalised inputs as form fields to the
        /// AuxiliarPrazo.php endpoint under UrlWebService; true only when the reply body contains
        /// "Sucesso!", false on any other reply or any exception.
        /// </summary>
        async System.Threading.Tasks.Task<bool> EnviaWebService(String Tipo, int ID)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", Tipo },
                        { "id", ID.ToString() },
                        { "desc_prazo", edtPrazo.Text.Replace("-", "/").Trim() },
                        { "dias_entre_parc", edtDiasEnteParc.Text.Trim() },
                        { "qtd_parcela", edtQtdParcela.Text.Trim() }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/AuxiliarPrazo.php", content);
                    string responseString = await response.Content.ReadAsStringAsync();
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {

                }
            }
            return false;
        }

        /// <summary>
        /// Asks the same endpoint for the highest id and returns it, or 0 when the reply lacks
        /// "Sucesso!" or anything throws.
        /// </summary>
        async System.Threading.Tasks.Task<int> SolicitaMaxId()
        {
            using (var client = new HttpClient())
            {
                try
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "MaxPrazoID" }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/AuxiliarPrazo.php", content);
                    string responseString = await response.Content.ReadAsStringAsync();
                    // Tabs and line breaks are removed first so the wrapper strings below match as
                    // one piece.
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                    if (responseString.Contains("Sucesso!"))
                    {

                        // Stripping the wrapper leaves only the number: a reply of
                        // [{"id":"42"}]Sucesso! becomes "42" and then 42; any other leftover text
                        // makes Convert.ToInt32 throw, which ends in 0.
                        responseString = responseString.Replace("[{\"id\":\"", "").Replace("\"}]Sucesso!", "");
                        return Convert.ToInt32(responseString);
                    }
                    return 0;
                }
                catch (Exception)
                {

                }
             }
            return 0;
        }

        /// <summary>
        /// Switches the three inputs between editable and read-only, recolours them, and sets every
        /// button tag for the state; imgCancelar gets "ED" either way and callers override it.
        /// </summary>
        void Habilitado(Boolean SimNao)
        {
            Util.Focaliza(edtPrazo, SimNao);
            Util.Focaliza(edtQtdParcela, SimNao);
            Util.Focaliza(edtDiasEnteParc, SimNao);
            edtPrazo.IsReadOnly = !SimNao;
            edtQtdParcela.IsReadOnly = !SimNao;
            edtDiasEnteParc.IsReadOnly = !SimNao;

            if (SimNao == true)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "D";
            }
            else
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "A";
            }
        }

        void LimpaCampos()
        {
            edtPrazo.Text = "";
            edtQtdParcela.Text = "";
            edtDiasEnteParc.Text = "";
        }

        /// <summary>
        /// Loads the selected row into the inputs and id_Prazo, and turns the cancel button into
        /// delete.
        /// </summary>
        void Restaurar()
        {
            // Skipped while editing, so clicking another row does not overwrite typed values.
            if (Habilit == true)
            {
                return;
            }

            if (GridPrazo.SelectedItem == null)
            {
                // Setting SelectedIndex raises SelectionChanged, which re-enters Restaurar before
                // this call continues; when no row ends up selected, item is null and the inputs
                // are left as they are.
                GridPrazo.SelectedIndex = 0;
            }
            var item = GridPrazo.SelectedItem as classPrazoPagamento;

            if (item != null)
            {
                id_Prazo = item.id;

                edtPrazo.Text = item.desc_prazo.Trim().Replace("-", "/");
                edtDiasEnteParc.Text = item.dias_entre_parc.ToString();
                edtQtdParcela.Text = item.qtd_parcela.ToString();
                
            }
            
            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
            // "EA" makes btnExcluirCancelar respond and take its delete branch.
            imgCancelar.Tag = "EA";
        }

        private void GridPrazo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change reloads the inputs, except while a mode is open.
            Restaurar();
        }

        private void GridPrazo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridPrazo, e);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // WPF only lets DialogResult be set on a window opened with ShowDialog; in any
                // other case the exception is swallowed and closing goes on.
                DialogResult = AtualizarAoSair;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Digit keys from the top row or the numeric keypad pass through; every other key is
        /// marked handled so the input does not receive it.
        /// </summary>
        private void edtQtdParcela_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same digit-only filter as edtQtdParcela_KeyDown.
        /// </summary>
        private void edtDiasEnteParc_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
                return;
            }
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
        }

        public static class Util
        {
            /// <summary>
            /// Gives the control one background colour when editable and another when read-only;
            /// the text is set to black in both states.
            /// </summary>
            public static void Focaliza(Control _control, Boolean _valor)
            {
                System.Windows.Media.Color NovaCor = _valor ? System.Windows.Media.Color.FromArgb(255, 208, 255, 247) :
                                                            System.Windows.Media.Color.FromArgb(255, 251, 255, 170);
                _control.Background = new System.Windows.Media.SolidColorBrush(NovaCor);
                _control.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
        }
    }
}
