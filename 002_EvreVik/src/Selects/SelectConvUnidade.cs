/*
 * Loads unit conversion rows and unit mapping rows. When SharedVariables.apps.VersaoWeb is set it
 * uses the web client in wUnidade; otherwise it queries PostgreSQL directly through Npgsql,
 * opening and disposing a new connection on each call. The database paths contain no await, so
 * they run on the caller's thread before the returned task completes. An exception inside a try
 * block has its text passed to Aux.MessagemErrosPostgres, and an error email is sent only when
 * that call returns false; the method then falls back to its default result. The two list
 * properties keep the last list each list method built, so they are shared across calls on the
 * same instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

using System.Threading.Tasks;

namespace EvreVik.Selects
{
    public class SelectConvUnidade
    {
        /// <summary>
        /// Replaced on each call of ListaConvUnidades, either by the web client's result or by a
        /// new collection. If opening the connection throws, the method returns the earlier value
        /// instead, which is null on a first call.
        /// </summary>
        public ObservableCollection<ViewModel.classConvUnidade> ListConvUnidades { get; set; }

        /// <summary>
        /// Filled only by ListaUnidadesPadronizada. It follows the same replace-then-fill pattern,
        /// and if the connection fails to open it falls back to the previous value.
        /// </summary>
        public ObservableCollection<ViewModel.classUnidadePadrao> ListUnidadesPadronizada { get; set; }

        private App app = Application.Current as App;
        /// <summary>
        /// Used by the catch blocks to report exceptions by email.
        /// </summary>
        private Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        /// <summary>
        /// The result of its MessagemErrosPostgres call decides whether an exception is emailed:
        /// true suppresses the email.
        /// </summary>
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Web client that stands in for the database queries in web mode, for every method except
        /// ListaUnidadesPadronizada.
        /// </summary>
        private classWebServiceRestFull.classWebUnidade wUnidade = new classWebServiceRestFull.classWebUnidade();

        /// <summary>
        /// Paramentro "T" loads every conversion; any other value loads only rows whose de column
        /// equals de. Paramentro must not be null, because Equals is called on it, and in web mode
        /// that call sits outside any try block. StrCnn is ignored in web mode.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.classConvUnidade>> ListaConvUnidades(string StrCnn, string de, string Paramentro)
        {

            if (SharedVariables.apps.VersaoWeb)
            {
                if (Paramentro.Equals("T"))
                {
                    ListConvUnidades = await wUnidade.TodasConvUnidades();
                    return ListConvUnidades;
                }
                else
                {
                    ListConvUnidades = await wUnidade.DeConvUnidades(de);
                    return ListConvUnidades;
                }
            }

            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    if (Paramentro.Equals("T"))
                    {
                        SQL = "SELECT * from unidade_conversoes order by de, para";
                    }
                    else
                    {
                        SQL = "SELECT * from unidade_conversoes where de = @de order by de, para";
                    }


                    // Created only after the connection opens, so a failing query returns an empty
                    // or partly filled list rather than the previous one.
                    ListConvUnidades = new ObservableCollection<ViewModel.classConvUnidade>();


                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        if (!Paramentro.Equals("T"))
                            Cmd1.Parameters.AddWithValue("@de", de ?? "");
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Columns are looked up by name. A NULL de, para or acao makes
                                    // GetString throw, and the rows already added stay in the list
                                    // returned after the catch.
                                    ListConvUnidades.Add(new ViewModel.classConvUnidade(ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetString(ds1.GetOrdinal("de")),
                                        ds1.GetString(ds1.GetOrdinal("para")),
                                        ds1.GetString(ds1.GetOrdinal("acao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectConvUnidade - ListaConvUnidades()", ex.ToString());
                    }
                }
            }
            return ListConvUnidades;
        }

        /// <summary>
        /// Returns the highest id in unidade_conversoes, or 0 when the query fails. On an empty
        /// table MAX yields one row holding NULL, so GetInt32 throws, the catch runs and 0 is
        /// returned. A result of 0 therefore means either no rows or an error.
        /// </summary>
        public async Task<int> SelectMaxId(string StrConn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wUnidade.SelectMaxID();
            }

            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT Max(id) as id from unidade_conversoes", Conex1))
                    {
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The aggregate produces a single row, so the loop ends on its
                                    // first pass.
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
                        email.EnviaErro("SelectConvUnidade - SelectMaxId()", ex.ToString());
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Counts the rows of unidade_sem_conv whose unidade equals UN in upper case; in web mode
        /// UN goes to the web client unchanged. A null UN throws inside the try, which leads to the
        /// catch and a result of 0, the same as a unit with no matching rows.
        /// </summary>
        public async Task<int> VerificaPossibilidade(string StrConn, string UN)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wUnidade.VerificaPossibilidade(UN);
            }

            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT count(*) from unidade_sem_conv where unidade = @unidade;", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@unidade", UN.ToUpper());
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt16(ds1.GetOrdinal("count"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectConvUnidade - VerificaPossibilidade()", ex.ToString());
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Has no web-mode branch: it always reads unidade_complementar from the database given by
        /// StrCnn, ordered by unidade_pai.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.classUnidadePadrao>> ListaUnidadesPadronizada(string StrCnn)
        {
            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT * from unidade_complementar order by unidade_pai";
                    

                    ListUnidadesPadronizada = new ObservableCollection<ViewModel.classUnidadePadrao>();


                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListUnidadesPadronizada.Add(new ViewModel.classUnidadePadrao(ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetString(ds1.GetOrdinal("unidade_pai")),
                                        ds1.GetString(ds1.GetOrdinal("unidade"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectConvUnidade - ListaUnidadesPadronizada()", ex.ToString());
                    }
                }
            }
            return ListUnidadesPadronizada;
        }
    }
}
