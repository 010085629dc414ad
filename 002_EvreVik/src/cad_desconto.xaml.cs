/*
 * Maintains the discount values kept in the aux_desconto table in a WPF window. The grid is filled
 * from SelectDesconto, the selected row is copied into one text field, and the Add, Edit, Ok,
 * Cancel/Delete and Refresh buttons drive inserts, updates and deletes. Each button's image Tag
 * holds its state: "D" makes a click do nothing, and the Cancel/Delete button also uses "CA", "EA"
 * and "ED". Habilitado sets these tags and the click handlers check them first. Habilit marks edit
 * mode, and InsertOuEdite tells Ok whether to call Gravar or Editar. With the web edition flag
 * set, writes are form posts to a PHP service instead of PostgreSQL, the in-memory list is patched
 * by hand, and any successful write sets AtualizarAoSair.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ViewModel;
using Npgsql;
using System.Threading.Tasks;
using EvreVik.Selects;
using EvreVik.ViewModel;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;

namespace EvreVik
{
    public partial class cad_Desconto : Window
    {
        public cad_Desconto()
        {
            InitializeComponent();
            // BuscaDescontoAsync is async void and is not awaited, so the window opens before the
            // grid is filled; the rows appear when the query completes.
            BuscaDescontoAsync();
        }

        /// <summary>
        /// Habilit is true while the field is open for an insert or edit. AtualizarAoSair turns
        /// true after any successful write and is handed back as DialogResult on closing.
        /// </summary>
        bool Habilit = false, AtualizarAoSair = false;
        /// <summary>
        /// "I" means insert, "E" means edit and an empty string means idle; btnOk_Click branches on
        /// it.
        /// </summary>
        string InsertOuEdite = "";
        /// <summary>
        /// Id of the row last copied by Restaurar. Editar writes to this id rather than to the
        /// current selection, and Gravar overwrites it.
        /// </summary>
        int id_Desconto;
        /// <summary>
        /// Value text of a row to reselect after the grid is reloaded; Restaurar clears it once it
        /// has run with a selected row.
        /// </summary>
        string Desconto;

        private SelectDesconto s_Desconto = new SelectDesconto();


        classAuxiliarTelas Aux = new classAuxiliarTelas();
        App app = Application.Current as App;

        private async void BuscaDescontoAsync()
        {
            GridDesconto.ItemsSource = await s_Desconto.ListaDesconto(SharedVariables.apps.StrConn);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of "D" makes the button inert; Habilitado and the handlers below set it.
            if (imgAdd.Tag.Equals("D"))
                return;

            // Entering insert mode a second time is ignored, so another click does not clear a
            // half-typed value.
            if (Habilit == false)
            {
                Habilit = true;
                InsertOuEdite = "I";
                Habilitado(true);
                TipTitulo.Text = "Novo Cadastro";
                TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

                imgAdd.Tag = "D";

                imgCancelar.Tag = "CA";

                // The insert starts from an empty field; Cancel brings back the selected row
                // through Restaurar.
                LimpaCampos();
            }
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;
            // Unlike Add, the field keeps the value Restaurar copied, and id_Desconto still names
            // that row for Editar.
            if (Habilit == false)
            {
                InsertOuEdite = "E";
                Habilit = true;
                Habilitado(true);
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
            }
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;
            if (Habilit == false)
                return;

            // Gravar returns 0 and Editar returns false on failure, including an empty field in
            // the database path. Returning here keeps edit mode so the value can be corrected.
            if (InsertOuEdite.Equals("I"))
            {
                int result = await Gravar();
                if (result == 0)
                    return;
            }
            else if (InsertOuEdite.Equals("E"))
            {
                bool result = await Editar();
                if (result == false)
                {
                    return;
                }
            }
            InsertOuEdite = "";
            Habilit = false;
            Habilitado(false);

            // The typed text is kept so the reloaded grid can reselect the row with the same
            // value. The match is on exact text, so a value the list formats differently, for
            // example with extra decimal places, is not found.
            Desconto = edtDesconto.Text;

            GridDesconto.ItemsSource = await s_Desconto.ListaDesconto(SharedVariables.apps.StrConn);

            // The reload leaves no selection, so Restaurar returns early without clearing
            // Desconto, and the loop below can use it.
            Restaurar();

            try
            {
                // Selecting a match raises SelectionChanged. Its Restaurar copies the row into the
                // field and id_Desconto and then clears Desconto.
                foreach (classDesconto drv in GridDesconto.ItemsSource)
                {
                    if (drv.valor.ToString() == Desconto)
                    {
                        GridDesconto.SelectedItem = drv;
                        GridDesconto.ScrollIntoView(drv);
                        GridDesconto.Focus();
                    }
                }

            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Habilitado sets ED when no row is selected. A reload clears the selection without
            // it, so the delete path below checks the row too.
            if (imgCancelar.Tag.Equals("ED"))
                return;

            if (imgCancelar.Tag.Equals("CD"))
                return;

            classDesconto itemSelecionado = GridDesconto.SelectedItem as classDesconto;


            // In edit mode this button cancels: the typed value is dropped, Restaurar copies the
            // selected row back into the field, and nothing is written.
            if (Habilit == true)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                Restaurar();
            }
            else
            {
                Habilit = false;
                // Outside edit mode the button deletes; Habilitado first resets the tags from the
                // current selection.
                Habilitado(false);

                if (itemSelecionado == null)
                    return;

                switch (MessageBox.Show("Deseja apagar este Valor de Desconto? \n\n" + itemSelecionado.valor.ToString(), "ERP - Info", MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    case MessageBoxResult.Yes:

                        // In the web edition only the service is called. On success the row is
                        // removed from the in-memory list and the grid is redrawn; on failure
                        // nothing changes.
                        if (SharedVariables.apps.VersaoWeb)
                        {
                            bool webService = await EnviaWebService("DELETAR", itemSelecionado.id_desc);
                            if (webService)
                            {
                                s_Desconto.ListDesconto.Remove(itemSelecionado);
                                GridDesconto.Items.Refresh();
                                AtualizarAoSair = true;
                            }
                            break;
                        }
                        // Deletes by id_desc. If the database rejects the delete,
                        // Aux.MessagemErrosPostgres gets the first chance to show a message, and
                        // the full exception text is shown otherwise. The break then skips
                        // removing the row from the list.
                        using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex1.Open();

                            string DELETE = "delete from aux_desconto where id_desc = @id_desc";

                            using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE, Conex1))
                            {
                                pgCom.Parameters.AddWithValue("id_desc", itemSelecionado.id_desc);
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                    AtualizarAoSair = true;
                                }
                                catch (Exception ex)
                                {

                                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                    {
                                        MessageBox.Show(ex.ToString());
                                    }
                                    break;
                                }
                            }
                            // Only reached after ExecuteNonQuery succeeded.
                            s_Desconto.ListDesconto.Remove(itemSelecionado);
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit == true)
                return;

            // The reload clears the selection, so Restaurar reselects nothing here. A value kept
            // in Desconto would pull the next clicked row back to this one.
            Desconto = null;

            GridDesconto.ItemsSource = await s_Desconto.ListaDesconto(SharedVariables.apps.StrConn);

            Restaurar();
        }

        private async Task<bool> Editar()
        {
            // Only the presence of a selection is checked here; the UPDATE below uses id_Desconto.
            classDesconto itemSelecionado = GridDesconto.SelectedItem as classDesconto;

            if (itemSelecionado == null)
                return false;

            // The web path sends the field text without the empty-field check that the database
            // path makes.
            if (SharedVariables.apps.VersaoWeb)
            {

                bool webService = await EnviaWebService("UPDATE", id_Desconto);
                if (webService)
                {
                    foreach (classDesconto item2 in s_Desconto.ListDesconto)
                    {
                        if (item2.id_desc == id_Desconto)
                        {
                            item2.valor = Aux.ConverterParaDecimal(edtDesconto.Text);
                        }
                    }

                    AtualizarAoSair = true;
                    return true;
                }
                return false;
            }

            // This reload runs before the UPDATE while Habilit is still true. Restaurar returns at
            // once, and the loop can only select a row that already holds the typed value,
            // compared after trimming.
            Desconto = edtDesconto.Text.Trim();

            GridDesconto.ItemsSource = await s_Desconto.ListaDesconto(SharedVariables.apps.StrConn);

            Restaurar();
            try
            {
                foreach (classDesconto drv in GridDesconto.ItemsSource)
                {
                    if (drv.valor.ToString().Trim() == Desconto)
                    {
                        GridDesconto.SelectedItem = drv;
                        GridDesconto.ScrollIntoView(drv);
                        GridDesconto.Focus();
                    }
                }

            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
                return false;
            }



            // The connection is created before the required-field check, but Open runs only after
            // the check passes.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                if (edtDesconto.Text.Equals(""))
                {
                    MessageBox.Show("O Campo Desconto é de preenchimento Obrigatório!", "ERP - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                Conex1.Open();

                string UPDATE = "update aux_desconto set valor = @valor WHERE id_desc = @id_desc";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                {
                    pgCom.Parameters.AddWithValue("valor", Aux.ConverterParaDecimal(edtDesconto.Text));
                    pgCom.Parameters.AddWithValue("id_desc", id_Desconto);
                    try
                    {
                        pgCom.ExecuteNonQuery();
                        AtualizarAoSair = true;
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            MessageBox.Show(ex.ToString());
                        }
                        return false;
                    }
                }
                // The grid row is patched in memory with the same parsed value that was written,
                // instead of being reloaded.
                foreach (classDesconto item2 in s_Desconto.ListDesconto)
                {
                    if (item2.id_desc == id_Desconto)
                    {
                        item2.valor = Aux.ConverterParaDecimal(edtDesconto.Text);
                    }
                }
                return true;
            }
        }



        private async Task<int> Gravar()
        {
            // In the web edition the database is never touched, even when the service call fails.
            if (SharedVariables.apps.VersaoWeb)
            {
                bool web = await EnviaWebService("INSERT", 0);

                if (web)
                {
                    // The new row's id is requested from the service. If that gives 0, the id
                    // after the local maximum is used: ids 3 and 7 give 8, and an empty list gives
                    // 1.
                    id_Desconto = await SolicitaMaxId();
                    if (id_Desconto == 0)
                        id_Desconto = s_Desconto.ListDesconto.Count > 0 ? s_Desconto.ListDesconto.Max(t => t.id_desc) + 1 : 1;
                    AtualizarAoSair = true;
                    s_Desconto.ListDesconto.Add(new classDesconto(id_Desconto, Aux.ConverterParaDecimal(edtDesconto.Text)));
                    return id_Desconto;
                }
                return 0;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();

                // The INSERT supplies only valor, and the new row's id is not read back from the
                // database.
                string INSERT = "insert into aux_desconto (valor) values (@valor) ";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    // An empty field returns 0, which btnOk_Click treats as failure, so edit mode
                    // is kept.
                    if (edtDesconto.Text.Equals(""))
                    {
                        MessageBox.Show("O Campo Desconto é de preenchimento Obrigatório!", "ERP - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return 0;
                    }
                    pgCom.Parameters.AddWithValue("valor", Aux.ConverterParaDecimal(edtDesconto.Text));

                    try
                    {
                        pgCom.ExecuteNonQuery();
                        AtualizarAoSair = true;
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            MessageBox.Show(ex.ToString());
                        }
                        return 0;
                    }
                }

                // The local row gets the old maximum id plus one. With ids 1, 2 and 5 it is added
                // as 6 and 6 is returned, while id_Desconto stays 5; an empty list gives 1. The
                // caller only tests the result against 0.
                if (s_Desconto.ListDesconto != null)
                {
                    id_Desconto = s_Desconto.ListDesconto.Count > 0 ? s_Desconto.ListDesconto.Max(t => t.id_desc) : 0;
                    s_Desconto.ListDesconto.Add(new classDesconto(id_Desconto + 1, Aux.ConverterParaDecimal(edtDesconto.Text)));
                }
                return id_Desconto + 1;
            }
        }

        private async Task<bool> EnviaWebService(string Tipo, int ID)
        {
            using (var client0 = new HttpClient()) { }

            {
                try

                {

                    using (HttpClient client = new HttpClient())

                    {

                        // Operacao, id_desc and valor are posted as form fields. Commas in the
                        // value become dots, so "12,5" is sent as "12.5".
                        var values = new Dictionary<string, string>

                {

                    {"Operacao", Tipo},

                    {"id_desc", ID.ToString()},

                    {"valor", edtDesconto.Text.Replace(",", ".").Trim() }

                    };

                        var content0 = new FormUrlEncodedContent(values);
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/cadDesconto.php", content0);

                        var responseString = await response.Content.ReadAsStringAsync();
                        // Success depends only on the text "Sucesso!" in the body, and the HTTP
                        // status is not checked. Any exception, such as an unreachable host,
                        // yields false.
                        if (responseString.Contains("Sucesso!"))
                        {
                            return true;
                        }
                        else { return false; }
                    }
                }

                catch (Exception)

                {
                    return false;
                }
            }
        }

        private async Task<int> SolicitaMaxId()
        {
            using (var client0 = new HttpClient()) { }

            {
                try

                {

                    using (HttpClient client = new HttpClient())

                    {

                        var values = new Dictionary<string, string>

                {

                    {"Operacao", "MaxDescontoID" },

                    };

                        var content0 = new FormUrlEncodedContent(values);
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/cadDesconto.php", content0);

                        var responseString = await response.Content.ReadAsStringAsync();
                        responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                        if (responseString.Contains("Sucesso!"))
                        {
                            // After tabs and line breaks are removed, a reply like
                            // [{"id_desc":"42"}]Sucesso! is reduced to 42 by stripping the fixed
                            // prefix and suffix. Leftover text that is not an integer makes
                            // Convert.ToInt32 throw, and the catch turns that into 0.
                            responseString = responseString.Replace("[{\"id_desc\":\"", "").Replace("\"}]Sucesso!", "");
                            return Convert.ToInt32(responseString);
                        }
                    }
                }

                catch (Exception)

                {
                    return 0;
                }
            }
            // A reply without "Sucesso!" also gives 0, which Gravar treats as an unknown id.
            return 0;
        }

        private void Habilitado(bool SimNao)
        {
            // SimNao true opens the field for typing and leaves only Ok and Cancel usable. False
            // locks the field, enables Add and Refresh, and enables Edit and Delete only when a
            // row is selected.
            Util.TrocaCor(edtDesconto, SimNao);
            edtDesconto.IsReadOnly = !SimNao;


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

                classDesconto item = GridDesconto.SelectedItem as classDesconto;
                if (item == null)
                {
                    imgEditar.Tag = "D";
                    // "ED" makes the Cancel/Delete button ignore clicks when there is nothing to
                    // delete.
                    imgCancelar.Tag = "ED";
                }
                else
                {
                    imgEditar.Tag = "A";
                    imgCancelar.Tag = "EA";
                }

                imgAdd.Tag = "A";
                imgOk.Tag = "D";
                imgAtualizar.Tag = "A";
            }
        }

        private void LimpaCampos()
        {
            edtDesconto.Text = "";
        }

        /// <summary>
        /// Copies the selected row into the field and id_Desconto while not editing. Afterwards it
        /// reselects, once, the row whose value text equals Desconto.
        /// </summary>
        private void Restaurar()
        {
            // While editing, selection changes, for example from the mouse wheel, do not overwrite
            // the typed value or id_Desconto.
            if (Habilit == true)
                return;
            classDesconto item = GridDesconto.SelectedItem as classDesconto;

            // With no selection, Desconto stays set, so a later call with a selected row can still
            // use it.
            if (item == null)
                return;

            if (GridDesconto.SelectedItem == null)
            {
                GridDesconto.SelectedIndex = 0;
            }

            // Editar later updates the row with this id.
            id_Desconto = item.id_desc;
            edtDesconto.Text = item.valor.ToString();

            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";

            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";
            try
            {
                // When Desconto is null no row text equals it, so a plain selection change selects
                // nothing else.
                foreach (classDesconto drv in GridDesconto.ItemsSource)
                {
                    if (drv.valor.ToString() == Desconto)
                    {
                        GridDesconto.SelectedItem = drv;
                        GridDesconto.ScrollIntoView(drv);
                        GridDesconto.Focus();
                    }
                }

            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
            Desconto = null;
        }
        private void GridDesconto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Restaurar();
        }

        private void GridDesconto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch moves the selection one row, up for a positive Delta and down
            // otherwise, and stays within the list. In a non-empty grid with no selection (index
            // -1), up gives -2, which is clamped to 0, and down gives 0, so both select the first
            // row.
            int LinhaSelecionada = GridDesconto.SelectedIndex;

            if (e.Delta > 0)
            {
                if (GridDesconto.SelectedIndex != 0)
                {
                    LinhaSelecionada--;
                }
            }
            else
            {
                if (GridDesconto.SelectedIndex != GridDesconto.Items.Count - 1)
                {
                    LinhaSelecionada++;
                }
            }
            if (LinhaSelecionada < 0)
                LinhaSelecionada = 0;

            GridDesconto.SelectedIndex = LinhaSelecionada;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A caller using ShowDialog gets true when any insert, update or delete succeeded
            // while the window was open.
            DialogResult = AtualizarAoSair;
        }

        private void edtDesconto_KeyDown(object sender, KeyEventArgs e)
        {
            // Top-row digits, keypad digits and the keypad decimal key are let through. Every
            // other key is marked handled, which keeps letters and the main keyboard's comma and
            // period out of the field.
            if ((((e.Key >= Key.D0) && (e.Key <= Key.D9)) || e.Key == Key.Decimal) &&
                    ((e.Key < Key.F1) || (e.Key > Key.F12)))
            {
                e.Handled = false;
            }
            else if ((((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9)) || e.Key == Key.Decimal) &&
                    ((e.Key < Key.F1) || (e.Key > Key.F12)))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
    }
}
