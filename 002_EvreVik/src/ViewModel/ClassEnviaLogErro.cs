/*
 * Takes the first untransmitted error log entry, e-mails it in the background, then marks that row
 * as transmitted. EnviarLog starts a background thread that awaits BuscaErro. BuscaErro reads from
 * the web service or from PostgreSQL and stores the row's id in the shared id_erro field. The
 * update that flags the row uses that stored id, so it must come after the lookup.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using Npgsql;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.ViewModel
{
    public class classEnviaLogErro

    {
        App app = Application.Current as App;
        EnviaEmailSSL email = new EnviaEmailSSL();
        ClassUpdate SQL = new ClassUpdate();
        /// <summary>
        /// Stays 0 until BuscaErro finds a row, and EnviarLog acts only when it is above 0 and the
        /// text is non-empty.
        /// </summary>
        int id_erro = 0;
        public void EnviarLog()
        {

            // The async lambda is the thread's start routine, and nothing outside it observes its
            // outcome, so its own try/catch is the only handler for lookup, e-mail or update
            // failures.
            Thread thread = new Thread(async () =>
            {
                Thread.CurrentThread.IsBackground = true;
                try
                {
                    var bData = await BuscaErro(SharedVariables.apps.StrConn);
                    if (!String.IsNullOrEmpty(bData) && id_erro > 0)
                    {
                        email.EnviaErro("Fechou inesperadamente", bData);
                        // This runs only after EnviaErro returns without throwing, so a failed
                        // send leaves transmitted false.
                        await SQL.ExcSql(SharedVariables.apps.StrConn, $"update log_erros set transmitido = true where id_erro='{id_erro}';");

                    }
                }
                catch (Exception)
                {
                    // The row stays untransmitted and is picked up on a later run.
                }


            });
            thread.Start();
        }
        /// <summary>
        /// On the web version the lookup goes to classWebLogErros, which gives back the row's
        /// id_erro. Otherwise it returns the first untransmitted error, or "" when there is none.
        /// </summary>
        public async Task<string> BuscaErro(string StrConn)
        {
            var wErros = new classWebLogErros();
            if (SharedVariables.apps.VersaoWeb)
            {
                string erro = await wErros.BuscaErro();
                id_erro = wErros.id_erro;
                return erro;
            }


            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();

                String SQL = $"SELECT id_erro, erro from log_erros where transmitido = false;";
                using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                {
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                    {
                        if (ds1.HasRows)
                        {


                            // The loop returns on the first row it reads, so each call handles at
                            // most one error; the query has no ORDER BY, so the database decides
                            // which row that is.
                            while (ds1.Read())
                            {
                                id_erro = ds1.GetInt32(ds1.GetOrdinal("id_erro"));
                                return ds1.GetString(ds1.GetOrdinal("erro"));
                            }

                        }

                    }


                }
                return "";
            }
        }
    }
}
