/*
 * Window code-behind that edits one SMTP server setup, the NF-e sender email and password kept in
 * config_gerais, and per-user email logins kept in usuario_email. Restaurar loads the saved state
 * into the controls. Habilitar switches edit mode and sets Tag strings on the image buttons;
 * btnExcluirCancelar_Click reads the cancel button's Tag to decide between cancelling an edit and
 * deleting. btnOk_Click saves in a fixed order: the SMTP row, then the NF-e email, then the
 * selected user's email. Each write goes to the web-service clients when
 * SharedVariables.apps.VersaoWeb is set, or to PostgreSQL through Npgsql, and passwords pass
 * through Criptografia before storage. TipoRetorno becomes the window's DialogResult on close.
 */
using EvreVik.Custom_Control;
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.classWebServiceRestFull;
using Microsoft.Win32;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para email_config.xaml
    /// </summary>
    public partial class email_config : Window
    {
        /// <summary>
        /// One-element list holding the combo's selected item, so it can be iterated as
        /// classUsuarioSenha; rebuilt in cbxUsuario_SelectionChanged and btnAddUsuario_Click.
        /// </summary>
        private List<object> Lista;
        private ClassUpdate up = new ClassUpdate();
        /// <summary>
        /// Its ListConfgSMTP is the shared state that decides insert versus update of the SMTP row
        /// and which Tag the cancel button gets.
        /// </summary>
        private SelectsSMTP email = new SelectsSMTP();
        private SelectSenha s_user = new SelectSenha();
        /// <summary>
        /// Passwords are encrypted before every write and decrypted only when shown in a
        /// PasswordBox.
        /// </summary>
        private Criptografia crypto = new Criptografia();
        private SelectAuxDiversos AuxDiverso = new SelectAuxDiversos();
        private SelectsEmailUser s_EmailUSer = new SelectsEmailUser();
        private SelectConfigGerais sConfig = new SelectConfigGerais();

        private classWebEmailUsuario wEmailUser = new classWebEmailUsuario();
        private classWebConfigEmail wConfigEmail = new classWebConfigEmail();
        private global::ViewModel.ClassWebServiceRestFull.classWebConfigGerais wConfigGeral = new global::ViewModel.ClassWebServiceRestFull.classWebConfigGerais();

        private App app = Application.Current as App;
        /// <summary>
        /// Mirrors the mode last passed to Habilitar; myTab_SelectionChanged reads it so tab
        /// switches don't disturb an edit in progress.
        /// </summary>
        private bool Habilit = false;
        /// <summary>
        /// Holds the outcome of whichever save or delete assigned it last, not an aggregate of the
        /// session.
        /// </summary>
        private bool TipoRetorno = false;
        /// <summary>
        /// idSmtp is the id of the loaded email_smtp row (0 when none), id_user the selected user's
        /// id, and InsertOuEdite is "I" for insert, "E" for edit or "" for no pending action.
        /// </summary>
        private int idSmtp = 0; private int id_user = 0; private string InsertOuEdite = "";
        /// <summary>
        /// Selected user's name, used for the new grid row and in the delete confirmation text.
        /// </summary>
        private string Nome = "";
        public email_config()
        {
            InitializeComponent();
            // Inicializar is async void, so the constructor returns before the user list and saved
            // settings have loaded.
            Inicializar();
        }

        private async void Inicializar()
        {

            btnAdd.Visibility = Visibility.Collapsed;
            // Fills the user combo from the database before Restaurar, because the grid selection
            // handler later matches grid rows against this list.
            cbxUsuario.ItemsSource = await s_user.ListaTodosUsuario(SharedVariables.apps.StrConn);
            cbxUsuario.SelectedIndex = -1;
            Restaurar();
        }


        /// <summary>
        /// Async void, so callers such as btnAtualizar_Click and the delete handler continue before
        /// the reload finishes.
        /// </summary>
        private async void Restaurar()
        {
            GridUsuario.ItemsSource = await s_EmailUSer.ListaEmailUser(SharedVariables.apps.StrConn, "TODOS", "");
            await email.ListaConfgSMTP(SharedVariables.apps.StrConn);
            // With no saved config the fields are blanked, SSL off and default credentials on; the
            // cancel button's Tag is left as it was.
            if (email.ListConfgSMTP == null || email.ListConfgSMTP.Count == 0)
            {
                idSmtp = 0;
                edtSmtp.Text = "";
                edtPorta.Text = "";
                cbxProvedor.SelectedIndex = -1;
                tgSSL.trocaStatus(false);
                tgUseDefaultCredentials.trocaStatus(true);
                return;
            }


            // Only the first non-null config is shown, because the loop returns after filling it;
            // null entries reset the fields and move on.
            foreach (classConfigSMTP c in email.ListConfgSMTP)
            {
                if (c != null)
                {
                    idSmtp = c.id;
                    edtSmtp.Text = c.smtp;
                    edtPorta.Text = c.porta.ToString();
                    // The provider entry is inferred from substrings of the host, tested in order;
                    // e.g. "smtp.gmail.com" matches "gmail" and selects index 1, and a host
                    // matching none selects index 5.
                    if (edtSmtp.Text.Contains("live"))
                        cbxProvedor.SelectedIndex = 0;
                    else if (edtSmtp.Text.Contains("gmail"))
                        cbxProvedor.SelectedIndex = 1;
                    else if (edtSmtp.Text.Contains("outlook"))
                        cbxProvedor.SelectedIndex = 2;
                    else if (edtSmtp.Text.Contains("uol"))
                        cbxProvedor.SelectedIndex = 3;
                    else if (edtSmtp.Text.Contains("yahoo"))
                        cbxProvedor.SelectedIndex = 4;
                    else
                        cbxProvedor.SelectedIndex = 5;


                    // These run after the provider index is set, so the saved SSL and credential
                    // flags override the defaults cbxProvedor_SelectionChanged applies for that
                    // provider.
                    tgSSL.trocaStatus(c.habilita_ssl);
                    tgUseDefaultCredentials.trocaStatus(c.UseDefaultCredentials);
                    // The NF-e email is loaded only when an SMTP row exists; if several config
                    // rows come back, the last one's values remain.
                    await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
                    foreach (classConfigSistema x in sConfig.ListConfig)
                    {
                        edtEmailNFe.Text = x.email_env_nfe;
                        edtSenhaEmailNFe.Password = crypto.Decrypt(x.email_nfe_senha);
                    }

                    // Tag "EA" makes the cancel button act as delete, since a stored config
                    // exists.
                    imgCancelar.Tag = "EA";
                    return;
                }
                else
                {
                    idSmtp = 0;
                    edtSmtp.Text = "";
                    edtPorta.Text = "";
                    cbxProvedor.SelectedIndex = -1;
                    tgSSL.trocaStatus(false);
                    tgUseDefaultCredentials.trocaStatus(true);
                }
            }
            // Reached only when the list held nothing but nulls; "ED" leaves the delete path
            // inert.
            imgCancelar.Tag = "ED";


        }

        /// <summary>
        /// Lets only the top-row digit keys and numeric-keypad digits reach the port box; every
        /// other key is marked handled and dropped.
        /// </summary>
        private void edtPorta_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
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
        /// Switches between edit and view mode: field colours, read-only and enabled states, and
        /// the Tags on the add, edit, ok and cancel images.
        /// </summary>
        private void Habilitar(bool SimNao)
        {
            Habilit = SimNao;
            Util.TrocaCor(edtSmtp, SimNao);
            Util.TrocaCor(edtPorta, SimNao);
            Util.TrocaCor(cbxUsuario, SimNao);
            Util.TrocaCor(edtEmail, SimNao);
            Util.TrocaCor(edtSenha, SimNao);
            Util.TrocaCor(edtEmailNFe, SimNao);
            Util.TrocaCor(edtSenhaEmailNFe, SimNao);
            edtSmtp.IsReadOnly = !SimNao;
            edtPorta.IsReadOnly = !SimNao;
            cbxUsuario.IsReadOnly = !SimNao;
            edtEmail.IsReadOnly = !SimNao;
            edtSenha.IsEnabled = SimNao;
            // The user combo stays enabled in both modes so a user can be picked for viewing as
            // well as editing.
            cbxUsuario.IsEnabled = true;
            edtEmailNFe.IsReadOnly = !SimNao;
            edtSenhaEmailNFe.IsEnabled = SimNao;
            cbxProvedor.IsEnabled = SimNao;

            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";                
                imgOk.Tag = "A";
                // "CA" makes the cancel button discard the edit instead of deleting.
                imgCancelar.Tag = "CA";
            }
            else
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                // On leaving edit mode the cancel button gets "EA" only when an SMTP config is
                // cached, otherwise "ED".
                if (email.ListConfgSMTP == null)
                {
                    imgCancelar.Tag = "ED";
                }
                else
                {
                    if(email.ListConfgSMTP.Count>0)
                        imgCancelar.Tag = "EA";
                    else
                        imgCancelar.Tag = "ED";
                }


                // Clearing the mode here is why the button handlers set InsertOuEdite after
                // calling Habilitar(true).
                InsertOuEdite = "";
            }
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Habilitar(true);
            // Must follow Habilitar, which would clear the mode only when called with false but
            // keeps the order uniform.
            InsertOuEdite = "I";
        }        

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            Habilitar(true);
            InsertOuEdite = "E";
        }

        /// <summary>
        /// Saves the SMTP row, then the NF-e email, then the selected user's email; any failed step
        /// returns early and leaves edit mode on.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The SMTP and NF-e part runs only when host and port are filled and an add or edit is
            // pending.
            if (!edtSmtp.Text.Trim().Equals("")
                && !edtPorta.Text.Trim().Equals("")
                && !InsertOuEdite.Equals(""))
            {
                // Whether the row is inserted or updated depends on the cached list, not on
                // InsertOuEdite; e.g. pressing edit with no saved config still inserts.
                if (email.ListConfgSMTP == null || email.ListConfgSMTP.Count == 0)
                {
                    if (!await Insert()) return;
                    // Reloads the cached list after an insert so a later save takes the update
                    // path and the cancel Tag becomes "EA".
                    await email.ListaConfgSMTP(SharedVariables.apps.StrConn);
                }
                else
                {

                    if (email.ListConfgSMTP.Count > 0)
                    {
                        if (!await Editar()) return;
                    }
                    else
                    {
                        if (!await Insert()) return;
                    }
                }


                string Update;
                // Both NF-e fields filled stores the email and the encrypted password; otherwise
                // both columns are set to null.
                if (!edtSenhaEmailNFe.Password.Trim().Equals("")&&!edtEmailNFe.Text.Trim().Equals(""))
                {
                    // Single quotes are doubled because the values are spliced into a SQL string
                    // literal; the web call instead receives the values wrapped in quotes, or the
                    // word null.
                    Update = "update config_gerais set email_env_nfe='" + edtEmailNFe.Text.Trim().Replace("'", "''") + "', email_nfe_senha ='" + crypto.Encrypt(edtSenhaEmailNFe.Password).Replace("'", "''") + "'";
                    if (SharedVariables.apps.VersaoWeb)
                        TipoRetorno = await wConfigGeral.UpateEmailNFe("'" + edtEmailNFe.Text.Trim() + "'", "'" + crypto.Encrypt(edtSenhaEmailNFe.Password) + "'");
                    else
                        TipoRetorno = await up.ExcSql(SharedVariables.apps.StrConn, Update);
                }
                else
                {
                    Update = "update config_gerais set email_env_nfe = null, email_nfe_senha = null";
                    if (SharedVariables.apps.VersaoWeb)
                        TipoRetorno = await wConfigGeral.UpateEmailNFe("null", "null");
                    else
                        TipoRetorno = await up.ExcSql(SharedVariables.apps.StrConn, Update);
                }

                GridUsuario.ItemsSource = await s_EmailUSer.ListaEmailUser(SharedVariables.apps.StrConn, "TODOS", "");
            }

            // The user-email mode is recomputed from the database: after the SMTP step, a user
            // with no usuario_email row becomes "I", one with a row becomes "E".
            InsertOuEdite = "";
            if (cbxUsuario.SelectedIndex != -1)
            {

                await s_EmailUSer.ListaEmailUser(SharedVariables.apps.StrConn, "ID", id_user.ToString());
                if (s_EmailUSer.ListEmailUser.Count == 0)
                {
                    InsertOuEdite = "I";
                }
                else
                {
                    InsertOuEdite = "E";
                }
            }
            else
            {
                // Without a selected user, tab 1 stops with a message; on tab 0 the mode stays ""
                // and only Habilitar(false) runs below.
                if (myTab.SelectedIndex == 1)
                {
                    MessageBox.Show("O campo \"Usuário\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }

            // Insert requires user, email and password; each missing value shows a message and
            // returns before Habilitar(false).
            if (InsertOuEdite.Equals("I"))
            {
                if (cbxUsuario.SelectedIndex == -1)
                {
                    MessageBox.Show("O campo \"Usuário\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (edtEmail.Text.Trim().Equals(""))
                {
                    MessageBox.Show("O campo \"Email\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (edtSenha.Password.Trim().Equals(""))
                {
                    MessageBox.Show("O campo \"Senha\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (!await InsertEmail()) return;
                InsertOuEdite = "";
            }
            else if (InsertOuEdite.Equals("E"))
            {
                if (cbxUsuario.SelectedIndex != -1)
                {
                    if (edtEmail.Text.Trim().Equals(""))
                    {
                        MessageBox.Show("O campo \"Email\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    if (edtSenha.Password.Trim().Equals(""))
                    {
                        MessageBox.Show("O campo \"Senha\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    if (!await EditarEmail()) return;
                    InsertOuEdite = "";
                }
            }

            // Reached only when every step passed or had nothing to do, so edit mode ends only on
            // success.
            Habilitar(false);
        }


        /// <summary>
        /// Inserts the selected user's email row, trying the web service first when VersaoWeb is
        /// set and falling through to the direct insert if that call returns false.
        /// </summary>
        private async Task<bool> InsertEmail()
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                TipoRetorno = await wEmailUser.InsertEmailUser(id_user.ToString(), edtEmail.Text.Trim(), crypto.Encrypt(edtSenha.Password));
                if (TipoRetorno) 
                {
                    // On web success the cached list gets the new row with the encrypted password,
                    // matching what GridUsuario_SelectionChanged decrypts, and the grid is rebound
                    // to that list.
                    s_EmailUSer.ListEmailUser.Add(new classUserEmailSenha(id_user, Nome, edtEmail.Text.Trim(), crypto.Encrypt(edtSenha.Password)));
                    GridUsuario.ItemsSource = s_EmailUSer.ListEmailUser;
                    GridUsuario.Items.Refresh();
                    return TipoRetorno; 
                }
            }

            using (var Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                string INSERT = "insert into usuario_email (id_user, email, senha) " +
                                         "values (@id_user, @email, @senha) ";

                using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                {


                    // Parameterised insert; the stored password is the encrypted form.
                    pgCom.Parameters.AddWithValue("id_user", id_user);
                    pgCom.Parameters.AddWithValue("email", edtEmail.Text.Trim());
                    pgCom.Parameters.AddWithValue("senha", crypto.Encrypt(edtSenha.Password));
                    try
                    {
                        Conex1.Open();
                        pgCom.ExecuteNonQuery();
                        // The new row is appended to the cached list and the grid refreshed
                        // without re-querying the database.
                        s_EmailUSer.ListEmailUser.Add(new classUserEmailSenha(id_user, Nome, edtEmail.Text.Trim(), crypto.Encrypt(edtSenha.Password)));
                        GridUsuario.Items.Refresh();
                        TipoRetorno = true;

                        return TipoRetorno;
                    }
                    catch (Exception ex)
                    {
                        // Any database error is shown in full and the method returns false, which
                        // stops btnOk_Click.
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the selected user's email and password, web first when VersaoWeb is set, with
        /// the direct update as fallback when the web call returns false.
        /// </summary>
        private async Task<bool> EditarEmail()
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                TipoRetorno = await wEmailUser.UpdateEmail(id_user.ToString(), edtEmail.Text.Trim(), crypto.Encrypt(edtSenha.Password));
                if (TipoRetorno) 
                {
                    // Overwrites every cached entry; ListEmailUser was last filled by
                    // btnOk_Click's query for id_user, so it holds that user's rows.
                    foreach (classUserEmailSenha c in s_EmailUSer.ListEmailUser)
                    {
                        c.email = edtEmail.Text.Trim();
                        c.senha = crypto.Encrypt(edtSenha.Password);
                    }
                    GridUsuario.Items.Refresh();                    
                    TipoRetorno = true;

                    return TipoRetorno; 
                }
            }

            using (var Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                // The update matches on id_user, so every usuario_email row of that user receives
                // the same email and password.
                string UPDATE = "update usuario_email set email= @email, senha = @senha where id_user = @id_user";

                using (var pgCom = new NpgsqlCommand(UPDATE, Conex1))
                {
                    pgCom.Parameters.AddWithValue("email", edtEmail.Text.Trim());
                    pgCom.Parameters.AddWithValue("senha", crypto.Encrypt(edtSenha.Password));
                    pgCom.Parameters.AddWithValue("id_user", id_user);
                    try
                    {
                        Conex1.Open();
                        pgCom.ExecuteNonQuery();
                        foreach (classUserEmailSenha c in s_EmailUSer.ListEmailUser)
                        {
                            c.email = edtEmail.Text.Trim();
                            c.senha = crypto.Encrypt(edtSenha.Password);
                        }
                        GridUsuario.Items.Refresh();
                        TipoRetorno = true;

                        return TipoRetorno;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Inserts the SMTP row; on the web path the service result is returned directly with no
        /// local fallback.
        /// </summary>
        private async Task<bool> Insert()
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                // Port goes as text and the SSL flag as the lowercase string "true" or "false".
                return await wConfigEmail.InsertEmail_SMTP(edtSmtp.Text.Trim(),edtPorta.Text.Trim(),tgSSL.Toggled1.ToString().ToLower());                
            }

            using (var Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                string INSERT = "insert into  email_smtp (smtp, porta, habilita_ssl, use_default_credentials) " +
                                         "values ( @smtp, @porta, @habilita_ssl, @use_default_credentials) ";

                using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                {


                    pgCom.Parameters.AddWithValue("smtp", edtSmtp.Text.Trim());
                    // Toggle states are passed as booleans; the port is added inside the try so a
                    // conversion error is caught.
                    pgCom.Parameters.AddWithValue("habilita_ssl", tgSSL.Toggled1);
                    pgCom.Parameters.AddWithValue("use_default_credentials", tgUseDefaultCredentials.Toggled1);

                    try
                    {
                        // Convert.ToInt16 limits the port to 16-bit values; e.g. "587" becomes
                        // 587, while "70000" throws OverflowException, is shown, and the method
                        // returns false.
                        pgCom.Parameters.AddWithValue("porta", Convert.ToInt16(edtPorta.Text.Trim()));
                        Conex1.Open();
                        pgCom.ExecuteNonQuery();
                        // Reads back the highest id so later edits and deletes target the row just
                        // inserted.
                        idSmtp = email.MaxIdSMTP(SharedVariables.apps.StrConn);
                        TipoRetorno = true;

                        return TipoRetorno;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Updates the email_smtp row identified by idSmtp; the web path returns the service result
        /// without local fallback.
        /// </summary>
        private async Task<bool> Editar()
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wConfigEmail.UpdateEmail_SMTP(edtSmtp.Text.Trim(), edtPorta.Text.Trim(), tgSSL.Toggled1.ToString().ToLower(),idSmtp.ToString());
            }

            using (var Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                string UPDATE = "update email_smtp set smtp = @smtp," +
                                         "porta= @porta, habilita_ssl = @habilita_ssl, use_default_credentials = @use_default_credentials where id = @id";

                using (var pgCom = new NpgsqlCommand(UPDATE, Conex1))
                {
                    pgCom.Parameters.AddWithValue("smtp", edtSmtp.Text.Trim());
                    pgCom.Parameters.AddWithValue("habilita_ssl", tgSSL.Toggled1);
                    pgCom.Parameters.AddWithValue("use_default_credentials", tgUseDefaultCredentials.Toggled1);
                    pgCom.Parameters.AddWithValue("id", idSmtp);

                    try
                    {
                        // Same Int16 port conversion and error handling as in Insert.
                        pgCom.Parameters.AddWithValue("porta", Convert.ToInt16(edtPorta.Text.Trim()));
                        Conex1.Open();
                        pgCom.ExecuteNonQuery();
                        TipoRetorno = true;

                        return TipoRetorno;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return false;
        }




        /// <summary>
        /// Tag "CA" cancels the edit and reloads saved values; otherwise the current tab chooses
        /// what to delete, and only Tag "EA" proceeds to a confirmation.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CA"))
            {
                Habilitar(false);
                Restaurar();
                return;
            }
            string DELETAR = "";
            string MENSAGEM = "";

            if (myTab.SelectedIndex == 0)
            {
                // Tab 0 deletes the SMTP row by idSmtp; tab 1 deletes every usuario_email row of
                // id_user.
                DELETAR = "delete from email_smtp where id ='" + idSmtp.ToString() + "'";
                MENSAGEM = "Deseja realmente apagar estas configurações?";
            }
            else if (myTab.SelectedIndex == 1)
            {
                DELETAR = "delete from usuario_email where id_user ='" + id_user.ToString() + "'";
                MENSAGEM = "Deseja realmente apagar este usuário e seus dados: " + Nome;
            }

            if (imgCancelar.Tag.Equals("EA"))
            {

                MessageBoxResult result = MessageBox.Show(MENSAGEM, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The web delete runs first; if it returns false, control falls through to
                        // the direct SQL delete below.
                        if (SharedVariables.apps.VersaoWeb)
                        {
                            bool Returno = false;

                            if (myTab.SelectedIndex == 0)
                            {
                                Returno = await wConfigEmail.Deleta_SMTP(idSmtp.ToString());
                            }
                            else if (myTab.SelectedIndex == 1)
                            {
                                Returno = await wEmailUser.DeleteEmailUser(id_user.ToString());
                            }

                            if (Returno)
                            {
                                imgCancelar.Tag = "ED";
                                if (myTab.SelectedIndex == 0)
                                {
                                    // Clearing the cached list makes Habilitar and btnOk_Click
                                    // treat the config as absent until Restaurar reloads it.
                                    email.ListConfgSMTP.Clear();
                                }
                                if (myTab.SelectedIndex == 1)
                                {
                                    GridUsuario.Items.Refresh();
                                    // After a web delete on tab 1 the user selection and
                                    // credential fields are also cleared.
                                    cbxUsuario.SelectedIndex = -1; edtEmail.Text = ""; edtSenha.Password = "";
                                }
                                TipoRetorno = true;
                                Restaurar();
                                return;
                            }
                        }

                        // The connection is opened outside the try, so only errors from executing
                        // the command are caught and shown.
                        using (var Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex1.Open();
                            using (var pgCom = new NpgsqlCommand(DELETAR, Conex1))
                            {
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                    imgCancelar.Tag = "ED";
                                    if (myTab.SelectedIndex == 0)
                                    {
                                        // Same cache reset as the web path, followed by a reload
                                        // through Restaurar.
                                        email.ListConfgSMTP.Clear();
                                    }
                                    if (myTab.SelectedIndex == 1)
                                    {
                                        GridUsuario.Items.Refresh();
                                    }
                                    TipoRetorno = true;
                                    Restaurar();
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.ToString());
                                }
                            }
                        }
                        break;
                    case MessageBoxResult.Cancel:
                        break;
                }

            }
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the grid and SMTP fields from the database, discarding unsaved field
            // contents.
            Restaurar();
        }

        /// <summary>
        /// Outside edit mode every tab change sets "EA", so the cancel button offers delete on
        /// either tab.
        /// </summary>
        private void myTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Habilit)
            {
                imgCancelar.Tag = "EA";
            }
        }

        /// <summary>
        /// Each wheel notch moves the grid selection one row; e.g. with nothing selected (-1),
        /// wheel up gives -2, clamped to 0, and wheel down gives 0.
        /// </summary>
        private void GridUsuario_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            int value = GridUsuario.SelectedIndex;
            if (e.Delta > 0)
            {

                if (GridUsuario.SelectedIndex != 0)
                {
                    value--;
                }
            }
            else
            {
                // At the last row a downward notch keeps the selection where it is.
                if (GridUsuario.SelectedIndex < GridUsuario.Items.Count - 1)
                {
                    value++;
                }
            }
            if (value < 0)
                value = 0;
            GridUsuario.SelectedIndex = value;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Hands the outcome of the last write back as ShowDialog's return value.
            DialogResult = TipoRetorno;
        }

        private void cbxProvedor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items are read as strings; a null or non-string selection matches no case and
            // changes nothing.
            string valor = cbxProvedor.SelectedItem as string;
            switch (valor)
            {
                case "Hotmail":
                    // Host and port 587 are filled only when empty, so switching providers after a
                    // host is typed keeps the old host.
                    if (edtSmtp.Text.Equals("")) edtSmtp.Text = "smtp.live.com";
                    if (edtPorta.Text.Equals("")) edtPorta.Text = "587";
                    tgSSL.trocaStatus(true);
                    break;
                case "Gmail":
                    if (edtSmtp.Text.Equals("")) edtSmtp.Text = "smtp.gmail.com";
                    if (edtPorta.Text.Equals("")) edtPorta.Text = "587";
                    tgSSL.trocaStatus(true);
                    // Only this provider also turns default credentials off.
                    tgUseDefaultCredentials.trocaStatus(false);
                    break;
                case "Outlook":
                    if (edtSmtp.Text.Equals("")) edtSmtp.Text = "smtp-mail.outlook.com";
                    if (edtPorta.Text.Equals("")) edtPorta.Text = "587";
                    tgSSL.trocaStatus(true);
                    break;
                case "Uol":
                    if (edtSmtp.Text.Equals("")) edtSmtp.Text = "smtp.uol.com.br";
                    if (edtPorta.Text.Equals("")) edtPorta.Text = "587";
                    tgSSL.trocaStatus(true);
                    break;
                case "Yahoo":
                    if (edtSmtp.Text.Equals("")) edtSmtp.Text = "smtp.mail.yahoo.com";
                    if (edtPorta.Text.Equals("")) edtPorta.Text = "587";
                    tgSSL.trocaStatus(true);
                    break;
                case "Outros":
                    // Choosing the generic entry clears host and port only when they still hold a
                    // known provider host, so a custom host survives.
                    if (edtSmtp.Text.Contains("live") ||
                        edtSmtp.Text.Contains("gmail") ||
                        edtSmtp.Text.Contains("outlook") ||
                        edtSmtp.Text.Contains("uol") ||
                        edtSmtp.Text.Contains("yahoo"))
                    {
                        edtSmtp.Text = "";
                        edtPorta.Text = "";
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors the clicked grid row into the user combo and credential fields.
        /// </summary>
        private void GridUsuario_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classUserEmailSenha valor = GridUsuario.SelectedItem as classUserEmailSenha;
            if (valor == null) return;

            foreach (classUsuarioSenha c in s_user.ListTodosUsuario)
            {
                if (c.id == valor.id_user)
                {
                    // Selecting in the combo fires cbxUsuario_SelectionChanged, whose writes after
                    // its await may replace the email and password set below.
                    cbxUsuario.SelectedItem = c;
                    id_user = c.id;
                }
            }

            edtEmail.Text = valor.email;
            // Stored passwords are encrypted, so they are decrypted for display.
            edtSenha.Password = crypto.Decrypt(valor.senha);
        }

        /// <summary>
        /// Resets the selection state, then fills email and password from the chosen user's
        /// usuario_email row.
        /// </summary>
        private async void cbxUsuario_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            id_user = 0; Nome = "";
            edtEmail.Text = "";
            if (cbxUsuario.SelectedItem != null)
            {
                Lista = new List<object>();
                Lista.Add(cbxUsuario.SelectedItem);

                foreach (classUsuarioSenha c in Lista)
                {
                    id_user = c.id;
                    Nome = c.nome;
                    // The user record's own email is shown first and replaced below only when a
                    // usuario_email row exists.
                    edtEmail.Text = c.email;
                }
            }
            if (id_user != 0)
            {
                await s_EmailUSer.ListaEmailUser(SharedVariables.apps.StrConn, "ID", id_user.ToString());
                bool achou = false;
                // Only the first returned row is used; with none, the password is cleared and the
                // user record's email stays.
                foreach (classUserEmailSenha c in s_EmailUSer.ListEmailUser)
                {
                    edtEmail.Text = c.email;
                    edtSenha.Password = crypto.Decrypt(c.senha);
                    achou = true;
                    break;
                }
                if (!achou)
                    edtSenha.Password = "";
            }
            else
            {
                // No selection (id 0) clears both credential fields.
                edtEmail.Text = "";
                edtSenha.Password = "";
            }

        }

        /// <summary>
        /// Opens the user registration dialog and afterwards restores the previous combo selection
        /// by id.
        /// </summary>
        private async void btnAddUsuario_Click(object sender, RoutedEventArgs e)
        {

            Lista = new List<object>();
            // Remembers the current selection, which may be null when no user is picked.
            Lista.Add(cbxUsuario.SelectedItem);



            Usuarios CadUser = new Usuarios() { Owner = Owner };
            if (CadUser.ShowDialog() == true)
            {
                // The list is reloaded only when the dialog returns true; reloading replaces the
                // objects, so the old selection must be matched by id.
                cbxUsuario.ItemsSource = await s_user.ListaTodosUsuario(SharedVariables.apps.StrConn);
            }

            // Reselects the user whose id matches the remembered item; a null remembered item is
            // skipped.
            foreach (classUsuarioSenha c in s_user.ListTodosUsuario)
            {
                foreach (classUsuarioSenha x in Lista)
                {
                    if (x != null)
                    {
                        if (c.id == x.id)
                        {
                            cbxUsuario.SelectedItem = c;
                        }
                    }
                }
            }
        }
    }
}
