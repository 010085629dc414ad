/*
 * Loads the e-mail addresses stored for a customer/supplier record (clifor), either from a web
 * service when SharedVariables.apps.VersaoWeb is set or straight from the PostgreSQL table
 * clifor_email. Each method first replaces its public collection property with a new, empty one,
 * fills it, and returns that same instance, so callers can use either the return value or the
 * property. The database path contains no await, so it runs synchronously on the calling thread
 * even though the methods are async. On any exception the text goes to Aux.MessagemErrosPostgres;
 * when that returns false, the error is reported through EnviaErro and shown in a MessageBox, and
 * whatever rows were read before the failure are still returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using ViewModel;
using Npgsql;
using EvreVik.Email;

namespace EvreVik.Selects
{
    public class SelectEmail
    {
        App app = Application.Current as App;

        /// <summary>
        /// Used only inside the catch blocks, to report exceptions that Aux.MessagemErrosPostgres
        /// does not take care of.
        /// </summary>
        EnviaEmailSSL e_email = new EnviaEmailSSL();

        /// <summary>
        /// Data source for web mode: ListaEmail, BuscaEmail and ListaEmailSetor hand their work to
        /// it when VersaoWeb is set, while ListaEmailMarketing does not use it.
        /// </summary>
        classWebServiceRestFull.classWebEmail w_Email = new classWebServiceRestFull.classWebEmail();

        /// <summary>
        /// Decides from the exception text whether an error still needs to be reported and shown.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        #region Propriedade e Metodos..
        /// <summary>
        /// Shared by ListaEmail and BuscaEmail, so whichever of the two ran last owns it. Each call
        /// assigns a new instance, and the auto-property raises no change notification, so a view
        /// bound to it does not see the swap by itself.
        /// </summary>
        public ObservableCollection<classEmail> ListEmail { get; set; }

        /// <summary>
        /// Written only by ListaEmailSetor.
        /// </summary>
        public ObservableCollection<classEmail> ListEmailSetor { get; set; }

        /// <summary>
        /// Written only by ListaEmailMarketing and holds plain address strings, not classEmail
        /// objects.
        /// </summary>
        public List<string> ListEmailMarketing { get; set; }

        /// <summary>
        /// Returns the active (ativo = 'S') addresses of one clifor, ordered by contact name.
        /// </summary>
        public async Task<ObservableCollection<classEmail>> ListaEmail(string StrConn, int id_clifor)
        {
            ListEmail = new ObservableCollection<classEmail>();

            // The connection object is created before the VersaoWeb check. In web mode it is never
            // opened and is only disposed when the method returns.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                if (SharedVariables.apps.VersaoWeb)
                {
                    // The web result replaces the empty collection created above, so ListEmail
                    // ends up as the service's own instance.
                    ListEmail =  await w_Email.ListaEmail(id_clifor);

                    return ListEmail;
                }

                try
                {
                    Conex1.Open();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT * from clifor_email where id_clifor = @id_clifor and ativo = 'S' order by e_contato", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // When no rows match, the loop is skipped and the empty collection
                            // created at the start is returned.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int e_id_setor = 0;

                                    BitmapImage Img;
                                    // The email_nfe flag picks the row icon: false gives the
                                    // thunderbird icon, true gives the nfe icon. Both are WPF pack
                                    // URIs for resources in the Icons assembly.
                                    if (ds1.GetBoolean(ds1.GetOrdinal("email_nfe")) == false) Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/thunderbird_16x16.png", UriKind.RelativeOrAbsolute));
                                    else Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/nfe_16x16.png", UriKind.RelativeOrAbsolute));
                                    
                                    // A null sector becomes 0. The text columns below are read
                                    // without a null check, so a null there throws; the catch then
                                    // returns the rows added so far.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("e_id_setor"))) e_id_setor = ds1.GetInt32(ds1.GetOrdinal("e_id_setor"));

                                    // The constructor arguments come in this order: id_email,
                                    // email_nfe, email, e_contato, sector id, e_setor, id_clifor,
                                    // icon.
                                    ListEmail.Add(new classEmail(ds1.GetInt32(ds1.GetOrdinal("id_email")),
                                                                ds1.GetBoolean(ds1.GetOrdinal("email_nfe")),
                                                                ds1.GetString(ds1.GetOrdinal("email")),
                                                                ds1.GetString(ds1.GetOrdinal("e_contato")),
                                                                e_id_setor,
                                                                ds1.GetString(ds1.GetOrdinal("e_setor")),
                                                                ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                Img));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Reporting and the message box happen only when MessagemErrosPostgres returns
                    // false for this exception text.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectEmail - ObservableCollection<classEmail> ListaEmail()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }

                return ListEmail;
            }
        }

        /// <summary>
        /// Searches the active addresses of one clifor by the start of the contact name or of the
        /// address.
        /// </summary>
        public async Task<ObservableCollection<classEmail>> BuscaEmail(string StrConn, string Busca,int id_clifor)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                ListEmail = new ObservableCollection<classEmail>();
                if (SharedVariables.apps.VersaoWeb)
                {
                    ListEmail = await w_Email.BuscaEmail(Busca, id_clifor.ToString());

                    return ListEmail;
                }

                try
                {
                    Conex1.Open();
                    // Busca "Ana" becomes the pattern "Ana%". It matches e_contato values starting
                    // with "Ana" exactly as typed (LIKE is case-sensitive), or email values
                    // starting with "ana", because lower() is applied to the pattern, not to the
                    // column.
                    string Sql = "SELECT * from clifor_email e where e.ativo = 'S' and e.id_clifor = @id_clifor and (e.e_contato LIKE @busca or e.email LIKE lower(@busca)) order by e_contato";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(Sql, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);
                        // Only a trailing % is appended, so this is a prefix match. An empty Busca
                        // gives "%", which returns every active address of the clifor.
                        Cmd1.Parameters.AddWithValue("busca", Busca + "%");

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int e_id_setor = 0;

                                    BitmapImage Img;
                                    if (ds1.GetBoolean(ds1.GetOrdinal("email_nfe")) == false)
                                    {
                                        Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/thunderbird_16x16.png", UriKind.RelativeOrAbsolute));
                                    }
                                    else
                                    {
                                        Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/nfe_16x16.png", UriKind.RelativeOrAbsolute));
                                    }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("e_id_setor")))
                                    {
                                        e_id_setor = ds1.GetInt32(ds1.GetOrdinal("e_id_setor"));
                                    }

                                    ListEmail.Add(new classEmail(ds1.GetInt32(ds1.GetOrdinal("id_email")),
                                                                ds1.GetBoolean(ds1.GetOrdinal("email_nfe")),
                                                                ds1.GetString(ds1.GetOrdinal("email")),
                                                                ds1.GetString(ds1.GetOrdinal("e_contato")),
                                                                e_id_setor,
                                                                ds1.GetString(ds1.GetOrdinal("e_setor")),
                                                                ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                Img));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectEmail - ObservableCollection<classEmail> ListaEmail()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }

                return ListEmail;
            }
        }

        /// <summary>
        /// Like ListaEmail, but limited to the addresses of one sector.
        /// </summary>
        public async Task<ObservableCollection<classEmail>> ListaEmailSetor(string StrConn, int id_clifor, int id_setor)
        {
            ListEmailSetor = new ObservableCollection<classEmail>();

            // Here the web check comes before the connection is created, so web mode creates no
            // connection at all.
            if (SharedVariables.apps.VersaoWeb)
            {
                // Calls the two-argument overload of the service's ListaEmail, which takes the
                // sector.
                ListEmailSetor = await w_Email.ListaEmail(id_clifor, id_setor);

                return ListEmailSetor;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // A row whose e_id_setor is null never equals @id_setor, so the null-to-0
                    // default in the loop has no effect for this query.
                    string SQL = "SELECT * from clifor_email where ativo = 'S' and id_clifor = @id_clifor and e_id_setor = @id_setor order by e_contato";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);
                        Cmd1.Parameters.AddWithValue("id_setor", id_setor);

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int e_id_setor = 0;

                                    BitmapImage Img;
                                    if (ds1.GetBoolean(ds1.GetOrdinal("email_nfe")) == false) Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/thunderbird_16x16.png", UriKind.RelativeOrAbsolute));
                                    else Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/nfe_16x16.png", UriKind.RelativeOrAbsolute));
                                    
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("e_id_setor"))) e_id_setor = ds1.GetInt32(ds1.GetOrdinal("e_id_setor"));

                                    ListEmailSetor.Add(new classEmail(ds1.GetInt32(ds1.GetOrdinal("id_email")),
                                                                ds1.GetBoolean(ds1.GetOrdinal("email_nfe")),
                                                                ds1.GetString(ds1.GetOrdinal("email")),
                                                                ds1.GetString(ds1.GetOrdinal("e_contato")),
                                                                e_id_setor,
                                                                ds1.GetString(ds1.GetOrdinal("e_setor")),
                                                                ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                Img));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectEmail - ObservableCollection<classEmail> ListaEmailSetor()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }

                return ListEmailSetor;
            }

        }


        /// <summary>
        /// Gathers the distinct non-NF-e addresses of active clifor records that are flagged as
        /// customers, for marketing mailings.
        /// </summary>
        public async Task<List<string>> ListaEmailMarketing(string StrConn)
        {
            ListEmailMarketing = new List<string>();

            using (var Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    // There is no VersaoWeb branch, so this method always goes to PostgreSQL with
                    // StrConn.
                    Conex1.Open();
                    // The join requires c.cad_cliente = true and e.id_clifor > 0. DISTINCT removes
                    // repeats, so an address shared by two customers appears once, but "A@x" and
                    // "a@x" stay separate.
                    var SQL = "select DISTINCT e.email from clifor_email e, clifor c where e.id_clifor = c.id_clifor and e.ativo = 'S' and e.id_clifor > 0 and e.email_nfe = false and c.cad_cliente = true;";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListEmailMarketing.Add(ds1.GetString(ds1.GetOrdinal("email")));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectEmail - Task<string> ListaEmailMarketing()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }

                // The list may be empty or partly filled if an exception stopped the loop.
                return ListEmailMarketing;
            }

        }


        #endregion
    }
}
