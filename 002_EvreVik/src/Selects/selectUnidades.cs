/*
 * Loads records of the unidade table either through the web service, when
 * SharedVariables.apps.VersaoWeb is set, or straight from PostgreSQL with the connection string
 * each method receives. ListaUnidades and BuscaAvancUnid store their result in ListUnidades and
 * also return it, so the instance keeps the last list loaded. VerifExisteUnid resolves a typed
 * unit to a sigla and falls back to unidade_complementar. Database errors are written to the
 * console and swallowed, so callers get an empty, partial or earlier result rather than an
 * exception. UnidCompra and UnidUso hold two further collections and announce reassignment through
 * their own events.
 */
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class selectUnidades
    {
        private App app = Application.Current as App;

        /// <summary>
        /// Web-service client used for every call when VersaoWeb is set; the connection string is
        /// then unused.
        /// </summary>
        EvreVik.classWebServiceRestFull.classWebUnidade w_web = new classWebServiceRestFull.classWebUnidade();

        private ObservableCollection<classUnidade> myUnidCompra;
        private ObservableCollection<classUnidade> myUnidUso;

        public ObservableCollection<classUnidade> ListUnidades { get; set; }

        /// <summary>
        /// Raised by the UnidCompra setter only; UnidUso has its own event, so listeners subscribe
        /// to the one they need.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler ChangedUnidCompra;
        public event System.ComponentModel.PropertyChangedEventHandler ChangedUnidUso;
        public ObservableCollection<classUnidade> UnidCompra
        {
            get { return myUnidCompra; }
            // object.Equals on these collections compares references: assigning the same instance
            // raises nothing, while a new collection with equal contents still raises the event.
            set { if (!object.Equals(value, myUnidCompra)) { myUnidCompra = value; ChangedUnidCompra?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("UnidCompra")); } }
        }
        public ObservableCollection<classUnidade> UnidUso
        {
            get { return myUnidUso; }
            set { if (!object.Equals(value, myUnidUso)) { myUnidUso = value; ChangedUnidUso?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("UnidUso")); } }
        }

        public async Task<ObservableCollection<classUnidade>> ListaUnidades(string StrCnn)
        {
            // Read on each call, so the data source can differ between calls.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListUnidades = new ObservableCollection<classUnidade>();
                ListUnidades = await w_web.ListaUnidades();
                return ListUnidades;
            }
            else
            {
                // The database branch has no await, so it runs to completion on the caller's
                // thread before the task is returned.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();
                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT * from unidade order by descricao", Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                // With no rows, ListUnidades is not reassigned, so the previous
                                // list, or null on the first call, is returned.
                                if (ds1.HasRows)
                                {
                                    ListUnidades = new ObservableCollection<classUnidade>();

                                    while (ds1.Read())
                                    {
                                        // Columns go to classUnidade in the order id, sigla,
                                        // descricao, unid_valor, flgExcluir; a NULL in any of them
                                        // throws here, and the catch keeps the rows read so far.
                                        ListUnidades.Add(new classUnidade(ds1.GetInt32(ds1.GetOrdinal("id")),
                                            ds1.GetString(ds1.GetOrdinal("sigla")), ds1.GetString(ds1.GetOrdinal("descricao")),
                                            ds1.GetDecimal(ds1.GetOrdinal("unid_valor")), ds1.GetBoolean(ds1.GetOrdinal("flgExcluir"))));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            return ListUnidades;
        }

        public async Task<string> VerifExisteUnid(string StrCnn, string Unidade)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await w_web.VerifExisteUnid(Unidade);
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();
                        string SQL = "";
                        // The same value is compared against both sigla and descricao; ordering by
                        // descricao decides which row wins when several match.
                        SQL = "SELECT * from unidade where sigla = @unidade or descricao=@unidade  order by descricao";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            // A null Unidade is sent as an empty string so the parameter always
                            // has a value.
                            Cmd1.Parameters.AddWithValue("@unidade", Unidade ?? "");
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // Returns on the first row read, so at most one sigla
                                        // comes back.
                                        return ds1.GetString(ds1.GetOrdinal("sigla"));
                                    }
                                }
                            }
                        }

                        // Reached only when no unidade row matched; the first reader is disposed
                        // by now, which Npgsql needs before a second command runs on the same
                        // connection.
                        SQL = "SELECT unidade_pai from unidade_complementar where unidade = @unidade;";
                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            Cmd1.Parameters.AddWithValue("@unidade", Unidade ?? "");
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // Returns the first parent unit found; with no match in
                                        // either table, or after an error, the method returns an
                                        // empty string.
                                        return ds1.GetString(ds1.GetOrdinal("unidade_pai"));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            return "";
        }

        public async Task<ObservableCollection<classUnidade>> BuscaAvancUnid(string StrCnn, string Paramentro)
        {
            // Starting with a fresh list means a query with no rows returns an empty collection,
            // not the previous one.
            ListUnidades = new ObservableCollection<classUnidade>();

            if (SharedVariables.apps.VersaoWeb)
            {
                // Paramentro "T" means all units, and any other value filters by tipo; a null
                // Paramentro throws here, outside any try.
                if (Paramentro.Equals("T"))
                    ListUnidades = await w_web.ListaUnidades();
                else
                    ListUnidades = await w_web.ListaUnidadesTipo(Paramentro);
                return ListUnidades;
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();
                        string SQL = "";
                        if (Paramentro.Equals("T"))
                        {
                            SQL = "SELECT * from unidade order by descricao";
                        }
                        else
                        {
                            SQL = "SELECT * from unidade where tipo = @tipo order by descricao";
                        }

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            // The @tipo parameter is added only for the filtered query, matching
                            // the SQL chosen above.
                            if (!Paramentro.Equals("T"))
                                Cmd1.Parameters.AddWithValue("@tipo", Paramentro);
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        ListUnidades.Add(new classUnidade(ds1.GetInt32(ds1.GetOrdinal("id")),
                                            ds1.GetString(ds1.GetOrdinal("sigla")), ds1.GetString(ds1.GetOrdinal("descricao")),
                                            ds1.GetDecimal(ds1.GetOrdinal("unid_valor")), ds1.GetBoolean(ds1.GetOrdinal("flgExcluir"))));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            return ListUnidades;
        }
    }
}
