/*
 * Reads email settings from a PostgreSQL database through Npgsql. The settings are the login
 * address and password kept per user, and the SMTP server configuration. When
 * SharedVariables.apps.VersaoWeb is set, each list is fetched from classWebConfigEmail instead and
 * the database is not touched. Database errors go to classAuxiliarTelas.MessagemErrosPostgres.
 * When it returns false, the error is mailed through EnviaEmailSSL.EnviaErro and shown in a
 * message box. The method then returns whatever the list property holds. classConfigSMTP and
 * classUserEmailSenha are plain row holders filled by the two select classes.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Npgsql;
using System.Threading.Tasks;
using EvreVik.Selects;
using System.Windows;
using ViewModel;
using EvreVik.classWebServiceRestFull;

namespace EvreVik.Email
{
    #region CLASSE PARA ENVIAR EMAIL COM SSL
    /// <summary>
    /// One email_smtp row: host, port, SSL flag and whether default credentials are used.
    /// </summary>
    public class classConfigSMTP
    {
        public int id { get; set; }
        public string smtp { get; set; }
        public int porta { get; set; }
        public bool habilita_ssl { get; set; }
        public bool UseDefaultCredentials { get; set; }

        public classConfigSMTP(int id, string smtp, int porta, bool habilita_ssl, bool UseDefaultCredentials)
        {
            this.id = id;
            this.smtp = smtp;
            this.porta = porta;
            this.habilita_ssl = habilita_ssl;
            this.UseDefaultCredentials = UseDefaultCredentials;
        }
    }
    /// <summary>
    /// One usuario_email row joined to usuarios, carrying the user's name, email address and stored
    /// password.
    /// </summary>
    public class classUserEmailSenha 
    {
        public int id_user { get; set; }
        public string nome { get; set; }
        public string email { get; set; }
        public string senha { get; set; }
        public classUserEmailSenha(int id_user, string nome, string email, string senha)
        {
            this.id_user = id_user;
            this.nome = nome;
            this.email = email;
            this.senha = senha;
        }
    }
    #endregion

    #region SELECT

    /// <summary>
    /// The list property doubles as the method's result, so the last loaded list stays readable
    /// after the call.
    /// </summary>
    public class SelectsEmailUser
    {
        #region Atributos da Classe.
        private App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Used only to report database failures by email.
        /// </summary>
        private EnviaEmailSSL e_email = new EnviaEmailSSL();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        #endregion

        #region Atributos 
        private classWebConfigEmail w_web = new classWebConfigEmail();

        public ObservableCollection<classUserEmailSenha> ListEmailUser { get; set; }
        public async Task<ObservableCollection<classUserEmailSenha>> ListaEmailUser(string StrConn, string TipoBusca, string Paramento)
        {
            // In web mode the result comes only from the web service and StrConn is ignored.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListEmailUser = new ObservableCollection<classUserEmailSenha>();
                ListEmailUser = await w_web.ListaEmailUser(TipoBusca, Paramento);
                return ListEmailUser;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Any other TipoBusca leaves SQL as an empty string.
                    switch (TipoBusca)
                    {
                        case "ID":
                            // Paramento travels as text and is cast on the server, so an empty or
                            // non-numeric value makes the query fail and lands in the catch.
                            SQL = "SELECT ue.id_user, u.nome, ue.email, ue.senha from usuario_email ue, usuarios u where u.id = ue.id_user and ue.id_user = CAST(@Paramento AS integer) order by nome";
                            break;
                        case "TODOS":
                            SQL = "SELECT ue.id_user, u.nome, ue.email, ue.senha from usuario_email ue, usuarios u where u.id = ue.id_user order by nome";
                            break;
                    }
                    
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The parameter is added for both queries; a null Paramento is sent as an
                        // empty string.
                        Cmd1.Parameters.AddWithValue("Paramento", Paramento ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // A fresh list per query, so a query with no rows returns an empty
                            // list rather than the previous one.
                            ListEmailUser = new ObservableCollection<classUserEmailSenha>();
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // A NULL column leaves these defaults, 0 or an empty string,
                                    // in the row.
                                    int id_user = 0;
                                    string nome = "";
                                    string email = "";
                                    string senha = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_user")))
                                    {
                                        id_user = ds1.GetInt32(ds1.GetOrdinal("id_user"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nome")))
                                    {
                                        nome = ds1.GetString(ds1.GetOrdinal("nome"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email")))
                                    {
                                        email = ds1.GetString(ds1.GetOrdinal("email"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("senha")))
                                    {
                                        senha = ds1.GetString(ds1.GetOrdinal("senha"));
                                    }

                                    ListEmailUser.Add(new classUserEmailSenha(
                                        id_user,
                                        nome,
                                        email,
                                        senha
                                    ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {                    
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        e_email.EnviaErro("SelectsEmailUser ListaEmailUser()", ex.ToString());
                        System.Windows.MessageBox.Show("SelectsEmailUser ListaEmailUser()\r\n\r\n" + ex.ToString(), "Nimbo Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                // If the failure happens before the list is recreated, the previous list is
                // returned, which is null on an instance's first call.
                return ListEmailUser;
            }
        }
        #endregion

    }

    /// <summary>
    /// Reads the SMTP configuration and the highest configuration id, with the same web-mode switch
    /// and error handling as SelectsEmailUser.
    /// </summary>
    public class SelectsSMTP
    {
        #region Atributos da Classe.
        private App app = System.Windows.Application.Current as App;
        private EnviaEmailSSL e_email = new EnviaEmailSSL();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        #endregion

        #region Atributos 
        private classWebConfigEmail w_web = new classWebConfigEmail();

        public ObservableCollection<classConfigSMTP> ListConfgSMTP { get; set; }
        /// <summary>
        /// The result has at most one item, the email_smtp row with the lowest id, because of
        /// "order by id limit 1".
        /// </summary>
        public async Task<ObservableCollection<classConfigSMTP>> ListaConfgSMTP(string StrConn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                ListConfgSMTP = new ObservableCollection<classConfigSMTP>();
                ListConfgSMTP = await w_web.ListaConfgSMTP();
                return ListConfgSMTP;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT * from email_smtp order by id limit 1", Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                    {
                        ListConfgSMTP = new ObservableCollection<classConfigSMTP>();
                        if (ds1.HasRows)
                        {
                            // These defaults apply for NULL columns; use_default_credentials
                            // defaults to true.
                            int id = 0, porta = 0;
                            string smtp = "";
                            bool habilita_ssl = false, use_default_credentials = true;
                            while (ds1.Read())
                            {
                                if (!ds1.IsDBNull(ds1.GetOrdinal("id"))) id = ds1.GetInt32(ds1.GetOrdinal("id"));
                                if (!ds1.IsDBNull(ds1.GetOrdinal("smtp"))) smtp = ds1.GetString(ds1.GetOrdinal("smtp"));
                                if (!ds1.IsDBNull(ds1.GetOrdinal("porta"))) porta = ds1.GetInt32(ds1.GetOrdinal("porta"));
                                if (!ds1.IsDBNull(ds1.GetOrdinal("habilita_ssl"))) habilita_ssl = ds1.GetBoolean(ds1.GetOrdinal("habilita_ssl"));
                                if (!ds1.IsDBNull(ds1.GetOrdinal("habilita_ssl"))) habilita_ssl = ds1.GetBoolean(ds1.GetOrdinal("habilita_ssl"));
                                if (!ds1.IsDBNull(ds1.GetOrdinal("use_default_credentials"))) use_default_credentials = ds1.GetBoolean(ds1.GetOrdinal("use_default_credentials"));
                                ListConfgSMTP.Add(new classConfigSMTP(
                                    ds1.GetInt32(ds1.GetOrdinal("id")), smtp, porta, habilita_ssl, use_default_credentials));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {                    
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        e_email.EnviaErro("SelectsSMTP - ListaConfgSMTP", ex.ToString());
                        System.Windows.MessageBox.Show(ex.ToString(), "Nimbo - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                return ListConfgSMTP;
            }
        }
        /// <summary>
        /// max(id) always returns one row, which is NULL when the table is empty, so this gives 0
        /// then. For example, ids 1, 3 and 7 give 7.
        /// </summary>
        public int MaxIdSMTP(string StrConn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT max(id) as id from email_smtp", Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                    {
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                if (ds1.IsDBNull(ds1.GetOrdinal("id")))
                                    return 0;
                                return ds1.GetInt32(ds1.GetOrdinal("id"));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {                    
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        e_email.EnviaErro("SelectsSMTP - MaxIdSMTP", ex.ToString());
                        System.Windows.MessageBox.Show(ex.ToString(), "Nimbo - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // Reached after an error, so a returned 0 can mean an empty table or a failed
                // query.
                return 0;
            }
        }
        #endregion
    }
    #endregion
}
