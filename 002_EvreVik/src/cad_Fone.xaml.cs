/*
 * Dialog that adds or edits one telephone record tied to apps.id_clifor. On opening it loads the
 * sector list and, when appl.appclassFone holds entries, fills the fields from them and switches
 * to edit mode. On OK it checks the required fields, then either sends the record as JSON through
 * a web-service client or writes it straight to the PostgreSQL table clifor_fone, choosing by
 * apps.VersaoWeb and by edit mode. Both OK and Cancel clear appl.appclassFone before setting
 * DialogResult. The key handlers move focus from field to field on Tab or Return.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Npgsql;
using ViewModel;
using SharedList;
using SharedVariables;


namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_Fone.xaml
    /// </summary>
    public partial class cad_Fone : Window
    {
        //Variáveis
        ClassUpdate sql = new ClassUpdate();
        App app = Application.Current as App;
        /// <summary>
        /// Web-service client, used only when apps.VersaoWeb is true.
        /// </summary>
        EvreVik.classWebServiceRestFull.classWebFone sWFone = new classWebServiceRestFull.classWebFone();
        /// <summary>
        /// Sends error reports when a database exception is not handled by Aux.
        /// </summary>
        Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Supplies the PostgreSQL error-message check and the JSON escaping used in
        /// CriaStringJson.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Source of the sector list bound to cbxSetor.
        /// </summary>
        Selects.SelectAuxDiversos s_Setores = new Selects.SelectAuxDiversos();

        public cad_Fone()
        {
            InitializeComponent();
            Inicializar();
        }

        /// <summary>
        /// Set only in Inicializar; btnOk_Click reads it to choose between insert and update.
        /// </summary>
        bool Editar = false;
        /// <summary>
        /// Runs as async void from the constructor, so the window can show before the sectors
        /// arrive. cbxSetor.Text is assigned only after the await, so the text can match a loaded
        /// item.
        /// </summary>
        private async void Inicializar()
        {
            cbxSetor.ItemsSource = await s_Setores.ListaSetor(apps.StrConn);

            if (appl.appclassFone.Count > 0)
            {
                Editar = true;
                // Each item overwrites the same fields, so if the list holds several entries, the
                // last one's values stay on screen.
                foreach (classFone item in appl.appclassFone)
                {
                    // The stored type code is used directly as the combo index, and on save the
                    // index is written back as the code.
                    cbxTipo.SelectedIndex = item.codtipofone;
                    edtDDD.Text = item.ddd;
                    edtNumero.Text = item.numerofone;
                    edtContato.Text = item.f_contato;
                    cbxSetor.Text = item.desc_setor;
                }
            }
            else
            {
                // Leaves no sector selected, so the sector check in btnOk_Click can catch a
                // missing choice.
                cbxSetor.SelectedIndex = -1;
            }
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            bool Resultado = false;

            #region Verifica se os campos obrigatórios estão preenchidos
            if (edtDDD.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo DDD é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtDDD.Focus();
                return;
            }
            if (edtNumero.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Fone é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtNumero.Focus();
                return;
            }

            // A sector is required only when RamoAtividade is "I". In any other case the save
            // continues with Id_setor left at 0.
            if (cbxSetor.SelectedIndex == -1 && SharedVariables.apps.RamoAtividade.Equals("I"))
            {
                MessageBox.Show("O Campo \"Setor\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxSetor.IsDropDownOpen = true;
                return;
            }
            #endregion

            int Id_setor = 0;
            // Stays 0 when nothing is selected or the selected item is not a classSetor.
            if (cbxSetor.SelectedItem is classSetor i) Id_setor = i.id_setor;

            if (SharedVariables.apps.VersaoWeb)
            {
                string StringJson = CriaStringJson(Id_setor);

                try
                {
                    // The action word picks the operation on the service. An exception or a false
                    // result returns early, and the dialog stays open.
                    if (!Editar)
                        Resultado = await sWFone.InsertUpdateFone("INSERT", StringJson);
                    else
                        Resultado = await sWFone.InsertUpdateFone("UPDATE", StringJson);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return;
                }

                if (!Resultado) return;

            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();

                    // Insert links the new row to apps.id_clifor, while the update branch
                    // addresses the row by apps.id_fone.
                    if (!Editar)
                    {
                        string INSERT = "insert into clifor_fone (codtipofone, ddd, numerofone, f_contato, f_setor, id_clifor) values (@codtipofone, @ddd, @numerofone, @f_contato, @f_setor, @id_clifor ) ";
                        // Dashes are stripped and re-placed. For example, "1234-5678" becomes
                        // "1234-5678", "912345678" becomes "91234-5678", and any other length,
                        // such as a 10-digit "1191234567" with the area code, is stored unchanged.
                        string fone = edtNumero.Text.Replace("-", "");
                        if (fone.Length == 8)
                        {
                            fone = fone.Substring(0, 4) + "-" + fone.Substring(4, 4);
                        }
                        else if (fone.Length == 9)
                        {
                            fone = fone.Substring(0, 5) + "-" + fone.Substring(5, 4);
                        }
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("codtipofone", cbxTipo.SelectedIndex);
                            pgCom.Parameters.AddWithValue("ddd", edtDDD.Text);
                            pgCom.Parameters.AddWithValue("numerofone", fone);
                            pgCom.Parameters.AddWithValue("f_contato", edtContato.Text);
                            // With no sector chosen, the insert stores 17 instead of 0.
                            if (Id_setor == 0)
                                pgCom.Parameters.AddWithValue("f_setor", 17);
                            else
                                pgCom.Parameters.AddWithValue("f_setor", Id_setor);
                            pgCom.Parameters.AddWithValue("id_clifor", SharedVariables.apps.id_clifor);

                            try
                            {
                                pgCom.ExecuteNonQuery();
                                Resultado = true;
                            }
                            catch (Exception ex)
                            {
                                // A true result from MessagemErrosPostgres means Aux has already
                                // dealt with the message, so the sequence reset and the e-mail are
                                // skipped. The full exception is still shown.
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    // A primary-key clash means the id sequence returned an id
                                    // that already exists. setval moves the sequence to the
                                    // current highest id_fone, so the next insert draws a higher
                                    // id. This attempt is not retried; the user must press OK
                                    // again.
                                    if (ex.ToString().Contains("clifor_fone_pkey"))
                                    {
                                        //erro de número sequencial
                                        await sql.ExcSql(apps.StrConn, "select setval('clifor_fone_id_fone_seq', (select max(id_fone) from clifor_fone));");
                                    }
                                    e_email.EnviaErro("cad_Fone - btnOk_Click()", ex.ToString());
                                }
                                MessageBox.Show(ex.ToString());
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Same dash formatting as in the insert branch, so edited numbers are
                        // stored in the same form.
                        string fone = edtNumero.Text.Replace("-", "");
                        if (fone.Length == 8)
                        {
                            fone = fone.Substring(0, 4) + "-" + fone.Substring(4, 4);
                        }
                        else if (fone.Length == 9)
                        {
                            fone = fone.Substring(0, 5) + "-" + fone.Substring(5, 4);
                        }

                        string UPDATE = "update clifor_fone set codtipofone = @codtipofone, ddd = @ddd, numerofone = @numerofone, " +
                        "f_contato = @f_contato, " +
                        "f_setor = @f_setor" +
                        " where id_fone = @id_fone";

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("codtipofone", cbxTipo.SelectedIndex);
                            pgCom.Parameters.AddWithValue("ddd", edtDDD.Text);
                            pgCom.Parameters.AddWithValue("numerofone", fone);
                            pgCom.Parameters.AddWithValue("f_contato", edtContato.Text.ToUpper());
                            // Same fallback to 17 as the insert when no sector is selected.
                            pgCom.Parameters.AddWithValue("f_setor", Id_setor == 0 ? 17 : Id_setor);
                            pgCom.Parameters.AddWithValue("id_fone", SharedVariables.apps.id_fone);

                            try
                            {
                                pgCom.ExecuteNonQuery();
                                Resultado = true;
                            }
                            catch (Exception ex)
                            {
                                // Unlike the insert branch, the exception is shown only when Aux
                                // has not handled it. The e-mail includes the SQL text.
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    e_email.EnviaErro("cad_Fone - btnOk_Click()", UPDATE + "\r\n\r\n" + ex.ToString());
                                    MessageBox.Show(ex.ToString());
                                }
                                return;
                            }
                        }
                    }
                }
            }

            // Emptying the shared list means the next time this dialog opens it starts in insert
            // mode. On a window opened with ShowDialog, setting DialogResult closes it and hands
            // the value to the caller.
            appl.appclassFone.Clear();
            this.DialogResult = Resultado;
        }

        /// <summary>
        /// Builds a one-element JSON array by string concatenation, with every value written as a
        /// JSON string. The DDD, number and contact are trimmed and escaped. The number is sent as
        /// typed, without the dash formatting of the database path. id_fone is included in both
        /// insert and update.
        /// </summary>
        private string CriaStringJson(int Id_setor)
        {
            string StringJson = "[{" +
                   "\"id_fone\":\"" + apps.id_fone.ToString() + "\"," +
                   "\"id_clifor\":\"" + apps.id_clifor.ToString() + "\"," +
                   "\"codtipofone\":\"" + cbxTipo.SelectedIndex.ToString() + "\"," +
                   "\"ddd\":\"" + Aux.EscapaJson(edtDDD.Text.Trim()) + "\"," +
                   "\"numerofone\":\"" + Aux.EscapaJson(edtNumero.Text.Trim()) + "\"," +
                   "\"f_contato\":\"" + Aux.EscapaJson(edtContato.Text.Trim()) + "\"," +
                   "\"f_setor\":\"" + (Id_setor == 0 ? "null" : Id_setor.ToString()) + "\"" +
                   "}]";

            return StringJson;
        }

        /// <summary>
        /// Clears the shared list for the same reason as after a save, then closes with false.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            appl.appclassFone.Clear();
            this.DialogResult = false;
        }

        /// <summary>
        /// Tab or Return jumps to the number box with its text selected. Digit keys from the main
        /// row or the numeric keypad pass through. Any other key, including Back and Delete, is
        /// marked handled and never reaches the box.
        /// </summary>
        private void edtDDD_KeyDown(object sender, KeyEventArgs e)//DDD
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                edtNumero.SelectAll();
                edtNumero.Focus();
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }

        /// <summary>
        /// Moves on to the contact box. No key filtering is done here, so dashes and other
        /// characters can be typed.
        /// </summary>
        private void edtNumero_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                edtContato.SelectAll();
                edtContato.Focus();
                e.Handled = false;
            }
        }

        /// <summary>
        /// Moves on to the sector combo box.
        /// </summary>
        private void edtContato_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                cbxSetor.Focus();
                e.Handled = false;
            }

        }

        /// <summary>
        /// Moves on to the OK button, so Return followed by another Return can confirm the dialog.
        /// </summary>
        private void cbxSetor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                btnOkFone.Focus();
                e.Handled = false;
            }
        }
    }
}
