using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace ViewModel.Email
{
    public class SelectsSMTP
    {
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        ClassWebServiceRestFull.classWebConfigEmail w_web = new ClassWebServiceRestFull.classWebConfigEmail();

        public ObservableCollection<classConfigSMTP> ListConfgSMTP { get; set; }

        /// <summary>
        /// Returns at most one configuration, the row with the lowest id. Web mode ignores StrConn.
        /// On a database error the previous list, possibly null, is returned, so callers check for
        /// both null and empty.
        /// </summary>
        public async Task<ObservableCollection<classConfigSMTP>> ListaConfgSMTP(string StrConn)
        {
            if(SharedVariables.apps.VersaoWeb == true)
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
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            ListConfgSMTP = new ObservableCollection<classConfigSMTP>();

                            if (ds1.HasRows)
                            {
                                int id = 0; int porta = 0;
                                string smtp = "";
                                bool habilita_ssl = false;
                                // Defaults for NULL columns: empty host, port 0, SSL off, default
                                // credentials on.
                                bool use_default_credentials = true;
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id"))) id = ds1.GetInt32(ds1.GetOrdinal("id"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("smtp"))) smtp = ds1.GetString(ds1.GetOrdinal("smtp"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("porta"))) porta = ds1.GetInt32(ds1.GetOrdinal("porta"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("habilita_ssl"))) habilita_ssl = ds1.GetBoolean(ds1.GetOrdinal("habilita_ssl"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("habilita_ssl"))) habilita_ssl = ds1.GetBoolean(ds1.GetOrdinal("habilita_ssl"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("use_default_credentials"))) use_default_credentials = ds1.GetBoolean(ds1.GetOrdinal("use_default_credentials"));

                                    ListConfgSMTP.Add(new classConfigSMTP(ds1.GetInt32(ds1.GetOrdinal("id")), smtp,porta,habilita_ssl, use_default_credentials));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsSMTP - ListaConfgSMTP", ex.ToString());
                        MessageBox.Show(ex.ToString(), "Sistema - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                return ListConfgSMTP;
            }
        }

        /// <summary>
        /// Returns the highest id in email_smtp, or 0 after an error. On an empty table max(id) is
        /// NULL and GetInt32 throws, so that case goes through the error handling below before
        /// returning 0.
        /// </summary>
        public int MaxIdSMTP(string StrConn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {

                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT max(id) as id from email_smtp", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {

                            if (ds1.HasRows)
                            {                                
                                while (ds1.Read())
                                {
                                    // An aggregate without GROUP BY yields exactly one row, so
                                    // returning from the first read is enough.
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsSMTP - MaxIdSMTP", ex.ToString());
                        MessageBox.Show(ex.ToString(), "Sistema - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                return 0;
            }
        }
    }
}
