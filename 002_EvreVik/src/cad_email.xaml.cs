/*
 * Runs a WPF dialog that adds or edits one email entry for the current id_clifor record. The
 * constructor starts an asynchronous sector load. If SharedList.appl.appclassEmail holds entries,
 * the form switches to edit mode and fills its fields from them. The OK handler validates the
 * type, email and sector fields. It then either posts a JSON payload through InsertUpdateEmail or
 * writes directly to the clifor_email table through Npgsql, depending on
 * SharedVariables.apps.VersaoWeb. Both OK on success and Cancel clear the shared email list and
 * set DialogResult. A shared list that is not cleared would open the next dialog in edit mode.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_email.xam
    /// </summary>
    public partial class cad_email : Window
    {
        /// <summary>
        /// Supplies the sector list through ListaSetor, and is read again through ListSetor by
        /// BuscaSetores and FixaSetor.
        /// </summary>
        private SelectAuxDiversos sSetore = new SelectAuxDiversos();
        private classWebEmail sEmail = new classWebEmail();
        private EnviaEmailSSL e_email = new EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private App StrCnn = Application.Current as App;

        private App app = Application.Current as App;

        /// <summary>
        /// Set to true only when the shared list held entries at load time. It decides between
        /// INSERT and UPDATE in both the web path and the local path.
        /// </summary>
        private bool Editar = false;

        public cad_email()
        {
            InitializeComponent();
            BuscaSetores();
        }

        /// <summary>
        /// Because this is async void, the constructor returns before the awaited sector load
        /// finishes. Code that calls FixaSetor right after construction may therefore find no
        /// sectors to match.
        /// </summary>
        private async void BuscaSetores()
        {
            cbxSetor.ItemsSource = await sSetore.ListaSetor(SharedVariables.apps.StrConn);
           
            // The caller fills this shared list before opening the dialog. With several entries,
            // each pass overwrites the fields, so the last entry is the one shown.
            if(SharedList.appl.appclassEmail.Count > 0)
            {
                Editar = true;
                foreach(var item in SharedList.appl.appclassEmail)
                {
                    // email_nfe false maps to index 0 and true maps to index 1. The save code
                    // applies the reverse mapping.
                    cbxTipo.SelectedIndex = (item.email_nfe == false ? 0 : 1);
                    edtEmail.Text = item.email;
                    edtContato.Text = item.e_contato;

                    // The selection is cleared first. It stays empty if no sector id matches,
                    // which blocks saving when RamoAtividade is "I".
                    cbxSetor.SelectedIndex = -1;
                    foreach (var s in sSetore.ListSetor)
                    {
                        if (item.e_id_setor == s.id_setor)
                            cbxSetor.Text = s.setor;
                    }
                }
            }
            else
            {
                cbxSetor.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Selects the first sector whose id matches, locks the combo, and forces the type to index
        /// 0 (email_nfe false). If no id matches, nothing changes.
        /// </summary>
        public void FixaSetor(int id_setor)
        {
            foreach(var c in sSetore.ListSetor)
            {
                if(c.id_setor == id_setor)
                {
                    cbxSetor.SelectedItem = c;
                    cbxSetor.IsEnabled = false;
                    cbxTipo.SelectedIndex = 0;
                    break;
                }
            }
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Stays false on every failure path. Only a true value closes the dialog at the end.
            bool Resultado = false;

            if (cbxTipo.SelectedIndex < 0)
            {
                MessageBox.Show("O Campo Tipo é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxTipo.IsDropDownOpen = true;
                cbxTipo.Focus();
                return;
            }

            if (edtEmail.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Email é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtEmail.Focus();
                return;
            }

            if(edtEmail.Text.Contains(">") || edtEmail.Text.Contains("<") || edtEmail.Text.Trim().Contains(" "))
            {
                MessageBox.Show("O Email informado não é valido! Corrija antes de salvar!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtEmail.Focus();
                return;
            }


            // Remains 0 when nothing is selected or the selected item is not a classSetor.
            int Id_setor = 0;

            if (cbxSetor.SelectedItem is classSetor item)
                Id_setor = item.id_setor;
            
            // A sector is mandatory only when RamoAtividade equals "I". Otherwise saving continues
            // with Id_setor 0.
            if (cbxSetor.SelectedIndex == -1 && SharedVariables.apps.RamoAtividade.Equals("I"))
            {
                MessageBox.Show("O Setor informado não esta cadastrado!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (SharedVariables.apps.VersaoWeb)
            {
                // The same payload is sent for insert and update, and it carries id_email even
                // when inserting.
                string StringJson = CriaStringJson(Id_setor);

                try
                {
                    if (Editar == false)
                        Resultado = await sEmail.InsertUpdateEmail("INSERT", StringJson);
                    else
                        Resultado = await sEmail.InsertUpdateEmail("UPDATE", StringJson);
                }
                catch (Exception ss)
                {
                    // The full exception text is shown and the save counts as failed, so the
                    // dialog stays open.
                    MessageBox.Show(ss.ToString());
                    Resultado = false;
                }

            }
            else // banco de dados ou servidor local
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    try
                    {
                        Conex1.Open();
                    }
                    catch (Exception ex)
                    {
                        // MessagemErrosPostgres returning false means the raw exception is shown
                        // instead. Returning here leaves the dialog open.
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            MessageBox.Show(ex.ToString());
                        return;
                    }

                    if (Editar == false)
                    {
                        string INSERT = "insert into  clifor_email (email_nfe, email, e_id_setor, e_setor, e_contato, id_clifor) " +
                                                           "values ( @email_nfe, @email, @e_id_setor, @e_setor, @e_contato, @id_clifor ) ";

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {                            
                            pgCom.Parameters.AddWithValue("email_nfe", (cbxTipo.SelectedIndex == 0 ? false : true));
                            pgCom.Parameters.AddWithValue("email", edtEmail.Text.Trim());
                            // When no sector id was obtained, the fixed value 17 is stored instead
                            // of 0. The update branch applies the same substitution, but the web
                            // JSON does not.
                            if(Id_setor == 0)
                                pgCom.Parameters.AddWithValue("e_id_setor", 17);
                            else
                                pgCom.Parameters.AddWithValue("e_id_setor", Id_setor);
                            // Stores the combo's displayed text, which can be empty when no sector
                            // is selected.
                            pgCom.Parameters.AddWithValue("e_setor", cbxSetor.Text);
                            pgCom.Parameters.AddWithValue("e_contato", edtContato.Text.Trim());
                            pgCom.Parameters.AddWithValue("id_clifor", SharedVariables.apps.id_clifor);
                            try
                            {                              
                                pgCom.ExecuteNonQuery();
                                Resultado = true;


                            }
                            catch (Exception ex)
                            {
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    // Errors not handled by MessagemErrosPostgres are also
                                    // reported through EnviaErro with the method name before being
                                    // displayed.
                                    e_email.EnviaErro("cad_email - btnOk_Click()", ex.ToString());
                                    MessageBox.Show(ex.ToString());
                                }
                                Resultado = false;
                            }
                        }
                    }
                    else
                    {
                        // Starts at 17 and is replaced only by a positive sector id.
                        int _e_id_setor = 17;
                        if(Id_setor > 0)
                        {
                            _e_id_setor = Id_setor;
                        }

                        // The row is located by SharedVariables.apps.id_email, not by any value
                        // taken from the shared list.
                        string UPDATE = "update clifor_email set email_nfe = @email_nfe," +                           
                                            "email= @email, e_id_setor = @e_id_setor, " +
                                            "e_setor = @e_setor, e_contato = @e_contato " +                           
                                            "where id_email = @id_email";

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("email_nfe", (cbxTipo.SelectedIndex == 0 ? false : true));
                            // Unlike the insert, the email is lowercased and the contact is
                            // uppercased here, and neither value is trimmed.
                            pgCom.Parameters.AddWithValue("email", edtEmail.Text.ToLower());
                            pgCom.Parameters.AddWithValue("e_id_setor", _e_id_setor);
                            pgCom.Parameters.AddWithValue("e_setor", cbxSetor.Text);
                            pgCom.Parameters.AddWithValue("e_contato", edtContato.Text.ToUpper());
                            pgCom.Parameters.AddWithValue("id_email", SharedVariables.apps.id_email);
                            try
                            {                               
                                pgCom.ExecuteNonQuery();
                                Resultado = true;
                            }
                            catch (Exception ex)
                            {
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    // The update error report puts the SQL text ahead of the
                                    // exception details.
                                    e_email.EnviaErro("cad_email - btnOk_Click()", UPDATE + "\r\n\r\n" + ex.ToString());
                                    MessageBox.Show(ex.ToString());
                                }
                                Resultado = false;
                            }
                        }
                    }
                    
                }
            }

            // Clearing the shared list makes the next dialog start in insert mode. Setting
            // DialogResult closes the window and returns true to ShowDialog.
            if (Resultado)
            {
                SharedList.appl.appclassEmail.Clear();
                this.DialogResult = Resultado;
            }
        }

        /// <summary>
        /// Builds a one-element JSON array by string concatenation, with every value quoted. The
        /// boolean is written through bool.ToString as "False" or "True". Only the text fields pass
        /// through EscapaJson, and e_id_setor is sent as "0" when no sector was chosen.
        /// </summary>
        private string CriaStringJson(int id_setor)
        {
            string StringJson = "[{\"id_email\":\"" + SharedVariables.apps.id_email.ToString() + "\"," +
                                "\"email_nfe\":\"" + (cbxTipo.SelectedIndex == 0 ? false : true) + "\"," +
                                "\"email\":\"" + Aux.EscapaJson(edtEmail.Text.Trim()) + "\"," +
                                "\"e_id_setor\":\"" + id_setor.ToString() + "\"," +
                                "\"e_setor\":\"" + Aux.EscapaJson(cbxSetor.Text.Trim()) + "\"," +
                                "\"e_contato\":\"" + Aux.EscapaJson(edtContato.Text.Trim()) + "\"," +                                
                                "\"id_clifor\":\"" + SharedVariables.apps.id_clifor.ToString() + "\"}]";
            return StringJson;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Cancel also empties the shared list, so an aborted edit does not carry over into the
            // next dialog.
            SharedList.appl.appclassEmail.Clear();
            this.DialogResult = false;
        }


        /// <summary>
        /// Tab or Enter moves focus to the contact box with its text selected. Handled stays false,
        /// so the key event keeps routing.
        /// </summary>
        private void cbxSetor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                edtContato.SelectAll();
                edtContato.Focus();
                e.Handled = false;
            }

            
        }

        /// <summary>
        /// Tab or Enter here jumps straight to the OK button.
        /// </summary>
        private void edtContato_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                btnOkEmail.Focus();
                e.Handled = false;
            }
        }
    }
}
