/*
 * Maintains the aux_banco bank table in a WPF window: GridBanco shows AuxBanco.ListAuxBanco, and
 * six text boxes show or edit the selected bank. The Tag strings on the image buttons act as
 * shared state flags; Habilitar sets them, and the click handlers read them to decide whether an
 * action may run. Add or Edit sets InsertOuEdite and unlocks the fields. Ok validates, then runs
 * FazInsert or FazEdit, and returns to browsing only after a successful save. Saves write to
 * PostgreSQL first and then apply the same change to the in-memory list, so the grid updates
 * without a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Npgsql;
using EvreVik.Email;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para BancoCadastro.xaml
    /// </summary>
    public partial class BancoCadastro : Window
    {
        App app = Application.Current as App;
        global::ViewModel.ClassUpdate Crud = new global::ViewModel.ClassUpdate();
        EnviaEmailSSL email = new EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        Selects.SelectFinanceiro AuxBanco = new Selects.SelectFinanceiro();
        /// <summary>
        /// Holds "I" after Add and "E" after Edit, and btnOk_Click reads it to choose the save.
        /// While it is empty, Ok runs neither save and only calls Habilitar(false).
        /// </summary>
        string InsertOuEdite = "";
        public BancoCadastro()
        {
            InitializeComponent();

            // The grid is filled as soon as the window is built, using whatever text edtBusca
            // starts with as the filter.
            BuscaInfo();
        }

        private async void BuscaInfo()
        {
            
            // imgOk.Tag is "A" only after Habilitar(true), so a search cannot replace the list
            // while an insert or edit is pending.
            if (imgOk.Tag.Equals("A"))
            {
                MessageBox.Show("Finalize seu trabalho antes de fazer uma busca!",
                                           "Vetra - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The search text is passed as the filter. The list filled by this call is then bound
            // as ItemsSource, so the grid shows the same list instance that FazInsert and Excluir
            // change later.
            await AuxBanco.ListaAuxBanco(SharedVariables.apps.StrConn, edtBusca.Text);
            GridBanco.ItemsSource = AuxBanco.ListAuxBanco;

            imgCancelar.Tag = "CD";
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Enter key starts a search; other keys just edit the filter text.
            if (e.Key == Key.Return)
                BuscaInfo();
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaInfo();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Habilitar(true) sets this Tag to "D", so Add is ignored while editing is already in
            // progress.
            if (imgAdd.Tag.Equals("D"))
                return;

            // The boxes still show the selected bank, so they are cleared before a new record is
            // typed.
            Limpar();

            InsertOuEdite = "I";
            Habilitar(true);
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            // Editing needs a selected row, because FazEdit takes the WHERE key from the selected
            // item.
            var r_Aux = GridBanco.SelectedItem as ViewModel.classAuxBanco;
            if (r_Aux == null)
                return;

            if (imgEditar.Tag.Equals("D"))
                return;

            InsertOuEdite = "E";
            Habilitar(true);
        }

        /// <summary>
        /// Only the code and the name are required. The check compares the raw text, so a field
        /// holding only spaces passes here and is stored as an empty string after Trim.
        /// </summary>
        bool Verificacao()
        {
            if (edtCodigo.Text.Equals(""))
            {
                MessageBox.Show("O Campo Código do Banco é de preenchimento Obrigatório!",
                                           "Vetra - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            else if (edtNomeBanco.Text.Equals(""))
            {
                MessageBox.Show("O Campo Nome do Banco é de preenchimento Obrigatório!",
                                           "Vetra - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            return true;
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;

            if (!Verificacao())
                return;


            // When a save returns false, the method returns early and the form stays in edit mode
            // with the typed values, so the user can correct them and press Ok again.
            if (InsertOuEdite.Equals("I"))
            {
                if (!await FazInsert())
                    return;
            }
                
            if (InsertOuEdite.Equals("E"))
            {
                if (!await FazEdit())
                    return;
            }

            // Reached only after a successful save or when no mode was set.
            Habilitar(false);
        }

        /// <summary>
        /// The connection is opened and the command run synchronously. Each optional field that is
        /// empty after Trim is sent as DBNull, so the column stores NULL rather than an empty
        /// string.
        /// </summary>
        private async Task<bool> FazInsert()
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();

                    string INSERT =
                    "insert into aux_banco (codigo_banco, descricao, banco_site, pix_url_token, pix_url_consulta_receb, pix_url_consulta_periodo) " +
                    "values (@codigo_banco, @descricao, @banco_site, @pix_url_token, @pix_url_consulta_receb, @pix_url_consulta_periodo) ";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("codigo_banco", edtCodigo.Text.Trim());
                        pgCom.Parameters.AddWithValue("descricao", edtNomeBanco.Text.Trim());

                        if (edtSite.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("banco_site", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("banco_site", edtSite.Text.Trim());

                        if (edtURLToken.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("pix_url_token", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("pix_url_token", edtURLToken.Text.Trim());

                        if (edtURLConsulta.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("pix_url_consulta_receb", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("pix_url_consulta_receb", edtURLConsulta.Text.Trim());

                        if (edtURLConsPerido.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("pix_url_consulta_periodo", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("pix_url_consulta_periodo", edtURLConsPerido.Text.Trim());

                        pgCom.ExecuteNonQuery();

                        // The new id is taken as the highest id in the table, read after the
                        // insert has run.
                        int id_banco = AuxBanco.BuscaMaxIdBanco(SharedVariables.apps.StrConn);

                        // The in-memory copy stores an empty optional field as "" even though the
                        // database holds NULL for it.
                        AuxBanco.ListAuxBanco.Add(new ViewModel.classAuxBanco(id_banco,edtCodigo.Text.Trim(),
                                        edtNomeBanco.Text.Trim(),"", edtSite.Text.Trim(), false, "F",
                                        false, false, 
                                        edtURLToken.Text.Trim(), edtURLConsulta.Text.Trim(), edtURLConsPerido.Text.Trim()));

                        // Selecting the matching item raises GridBanco_SelectionChanged, which
                        // refills the text boxes from the new entry.
                        foreach (ViewModel.classAuxBanco drv in GridBanco.ItemsSource)
                        {

                            if (drv.id_banco == id_banco)
                            {
                                GridBanco.SelectedItem = drv;
                                GridBanco.ScrollIntoView(drv);
                                GridBanco.Focus();
                            }
                        }

                        // Refresh makes the grid re-read ItemsSource, so the added entry and the
                        // new selection appear.
                        GridBanco.Items.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    // When MessagemErrosPostgres returns true, no e-mail is sent and the method
                    // still returns false, so btnOk_Click stays in edit mode.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("CadBanco - FazInsert()",ex.ToString());
                        MessageBox.Show(ex.ToString());
                        return false;
                    }
                    return false;

                }
            }
            // Reached only when the insert and the list update finished without an exception.
            return true;
        }


        private async Task<bool> FazEdit()
        {
            // The grid is disabled while editing, so this is still the row that was selected when
            // Edit was pressed. With no selection the method returns false and the form stays in
            // edit mode.
            ViewModel.classAuxBanco r_Aux = GridBanco.SelectedItem as ViewModel.classAuxBanco;

            if (r_Aux == null)
                return false;

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();

                    string UPDATE = "update aux_banco " +
                        "set codigo_banco = @codigo_banco, " +
                        "descricao = @descricao, " +
                        "banco_site = @banco_site, " +
                        "pix_url_token = @pix_url_token, pix_url_consulta_receb = @pix_url_consulta_receb, pix_url_consulta_periodo = @pix_url_consulta_periodo " +
                        "where id_banco = @id_banco;";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        // The selected item's id_banco is the only WHERE key, so exactly that row
                        // is updated.
                        pgCom.Parameters.AddWithValue("id_banco", r_Aux.id_banco);
                        pgCom.Parameters.AddWithValue("codigo_banco", edtCodigo.Text.Trim());
                        pgCom.Parameters.AddWithValue("descricao", edtNomeBanco.Text.Trim());

                        if (edtSite.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("banco_site", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("banco_site", edtSite.Text.Trim());

                        if (edtURLToken.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("pix_url_token", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("pix_url_token", edtURLToken.Text.Trim());

                        if (edtURLConsulta.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("pix_url_consulta_receb", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("pix_url_consulta_receb", edtURLConsulta.Text.Trim());

                        if (edtURLConsPerido.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("pix_url_consulta_periodo", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("pix_url_consulta_periodo", edtURLConsPerido.Text.Trim());


                        pgCom.ExecuteNonQuery();

                        // The bound object is updated only after ExecuteNonQuery succeeds, so the
                        // grid and the database change together.
                        r_Aux.codigo_banco = edtCodigo.Text.Trim();
                        r_Aux.descricao = edtNomeBanco.Text.Trim();
                        r_Aux.banco_site = edtSite.Text.Trim();
                        r_Aux.pix_url_token = edtURLToken.Text.Trim();
                        r_Aux.pix_url_consulta_receb = edtURLConsulta.Text.Trim();
                        r_Aux.pix_url_consulta_periodo = edtURLConsPerido.Text.Trim();

                        GridBanco.Items.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    // Same handling as in FazInsert: either way the result is false and the typed
                    // values remain editable.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("CadBanco - FazEdit()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                        return false;
                    }
                    return false;

                }
            }
            return true;
        }

        /// <summary>
        /// One button serves two purposes depending on its Tag. "CA" (edit mode) leaves editing
        /// without saving, "EA" (a row is selected while browsing) deletes that row, and any other
        /// value does nothing.
        /// </summary>
        private void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CA"))
            {
                Habilitar(false);
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                Excluir();
            }
        }

        /// <summary>
        /// true enters editing: the fields become writable, the grid is locked so the selection
        /// cannot change, Add and Edit are blocked, Ok is enabled, and the red button cancels.
        /// false reverses this and turns the red button into delete when a row is selected.
        /// </summary>
        void Habilitar(bool SimNao)
        {
            global::ViewModel.Util.TrocaCor(edtCodigo, SimNao);
            global::ViewModel.Util.TrocaCor(edtNomeBanco, SimNao);
            global::ViewModel.Util.TrocaCor(edtSite, SimNao);
            global::ViewModel.Util.TrocaCor(edtURLToken, SimNao);
            global::ViewModel.Util.TrocaCor(edtURLConsulta, SimNao);
            global::ViewModel.Util.TrocaCor(edtURLConsPerido, SimNao);


            edtCodigo.IsReadOnly = !SimNao;
            edtNomeBanco.IsReadOnly = !SimNao;
            edtSite.IsReadOnly = !SimNao;
            edtURLToken.IsReadOnly = !SimNao;
            edtURLConsulta.IsReadOnly = !SimNao;
            edtURLConsPerido.IsReadOnly = !SimNao;

            // Locking the grid keeps GridBanco_SelectionChanged from overwriting the fields in the
            // middle of an edit.
            GridBanco.IsEnabled = !SimNao;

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
                imgEditar.Tag = "a";
                imgOk.Tag = "D";

                // With an empty or null list, both delete actions are disabled whatever the
                // selection.
                if (AuxBanco.ListAuxBanco != null && AuxBanco.ListAuxBanco.Count > 0)
                {
                    var r_Aux = GridBanco.SelectedItem as ViewModel.classAuxBanco;
                    if (r_Aux == null)
                        imgCancelar.Tag = "ED";
                    else
                        imgCancelar.Tag = "EA";

                    imgCancelItem.Tag = "A";
                }
                else
                {
                    imgCancelar.Tag = "ED";
                    imgCancelItem.Tag = "D";
                }

            }

        }

        /// <summary>
        /// Only the text boxes are reset; the mode and the Tags are left unchanged.
        /// </summary>
        void Limpar()
        {
            edtCodigo.Text = "";
            edtNomeBanco.Text = "";
            edtSite.Text = "";         
            edtURLToken.Text = "";
            edtURLConsulta.Text = "";
            edtURLConsPerido.Text = "";
        }

        private void mnExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            // GridBanco_ContextMenuOpening sets this Tag to "D" when no row is selected.
            if (imgCancelItem.Tag.Equals("D"))
                return;

            Excluir();
        }

        /// <summary>
        /// Asks for confirmation first; choosing No, or closing the box, leaves both the database
        /// and the list unchanged.
        /// </summary>
        private async void Excluir()
        {
            ViewModel.classAuxBanco r_Aux = GridBanco.SelectedItem as ViewModel.classAuxBanco;

            if (r_Aux == null)
                return;

            MessageBoxResult messageBoxResult = MessageBox.Show("Deseja realmente excluir esse banco?", "Vetra Info", MessageBoxButton.YesNo,
                                                              MessageBoxImage.Question);
            switch (messageBoxResult)
            {
                case MessageBoxResult.Yes:

                    // The row is removed from the list only when ExcSql reports success, so a
                    // failed delete leaves the grid unchanged.
                    if (await Crud.ExcSql(SharedVariables.apps.StrConn, "delete from aux_banco where id_banco ='" + r_Aux.id_banco.ToString() + "'"))
                    {
                       AuxBanco.ListAuxBanco.Remove(r_Aux);
                       GridBanco.Items.Refresh();
                    }
                           
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }



        /// <summary>
        /// Re-evaluated each time the menu opens, so the delete item is enabled only while a row is
        /// selected.
        /// </summary>
        private void GridBanco_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var r_Aux = GridBanco.SelectedItem as ViewModel.classAuxBanco;
            if (r_Aux == null)
            {
                imgCancelItem.Tag = "D";
                mnExcluirItem.IsEnabled = false;
            }
            else
            {
                imgCancelItem.Tag = "A";
                mnExcluirItem.IsEnabled = true;
            }
        }

        private void GridBanco_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel event is handed to a shared helper together with the grid.
            global::ViewModel.mouse.PreviewMouseWheel(GridBanco, e);
        }

        private void GridBanco_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // A null selection, which can happen after a refresh or removal, clears the fields and
            // disables Edit and delete. A selected row copies its values into the boxes.
            var r_Aux = GridBanco.SelectedItem as ViewModel.classAuxBanco;
            if (r_Aux == null)
            {
                Limpar();
                imgEditar.Tag = "D";
                imgCancelar.Tag = "ED";
            }
            else
            {
                edtCodigo.Text = r_Aux.codigo_banco;
                edtNomeBanco.Text = r_Aux.nome_banco;
                edtSite.Text = r_Aux.banco_site;
                edtURLToken.Text = r_Aux.pix_url_token;
                edtURLConsulta.Text = r_Aux.pix_url_consulta_receb;
                edtURLConsPerido.Text = r_Aux.pix_url_consulta_periodo;
                imgEditar.Tag = "A";
                imgCancelar.Tag = "EA";
            }
        }

        private void btnSite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty site is ignored. Any exception from Process.Start, such as an invalid
                // address, is swallowed, so the click does nothing.
                if (!edtSite.Text.Trim().Equals(""))
                    System.Diagnostics.Process.Start(edtSite.Text);
            }
            catch (Exception)
            {
            }
        }
    }
}
