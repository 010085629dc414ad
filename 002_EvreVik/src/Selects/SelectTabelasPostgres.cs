/*
 * Gives read access to a PostgreSQL database: the columns of every public table, all sequences,
 * the rows of one named table, or the result of any SQL text. Every method opens its own
 * connection from the string it is given and closes it when it returns. The two list methods fill
 * a new collection stored in a property and report errors only to the console. The two DataTable
 * methods put the error message in SharedVariables.apps.pgErro and return null.
 */
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectTabelasPostgres
    {
        App app = Application.Current as App;
        public ObservableCollection<classTabelasPostgres> NomeTabelasColunas { get; set; }
        public ObservableCollection<classSequeciaPostgres> NomeSequencias { get; set; }

        /// <summary>
        /// Returns one entry per column of every table or view in the public schema, sorted by
        /// table name and then column position. On failure it logs to the console and returns the
        /// property as it stands. That is null if a first call fails before the assignment, the
        /// earlier list if Open fails on a later call, or a partial list if reading stops midway.
        /// </summary>
        public ObservableCollection<classTabelasPostgres> ListaTodasTabelas(string StrCnn)
        {
            using (NpgsqlConnection Conn = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conn.Open();
                    string SQL = "";

                    SQL = "SELECT table_name, column_name, ordinal_position FROM information_schema.columns WHERE table_schema = 'public' order by table_name, ordinal_position";

                    NomeTabelasColunas = new ObservableCollection<classTabelasPostgres>();

                    using (NpgsqlCommand Cmd = new NpgsqlCommand(SQL, Conn))
                    {
                        using (NpgsqlDataReader ds1 = Cmd.ExecuteReader(CommandBehavior.Default))
                        {

                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    classTabelasPostgres tabelasPostgres = new classTabelasPostgres();

                                    tabelasPostgres.table_name = ds1.GetString(ds1.GetOrdinal("table_name"));
                                    tabelasPostgres.column_name = ds1.GetString(ds1.GetOrdinal("column_name"));
                                    tabelasPostgres.ordinal_position = ds1.GetInt32(ds1.GetOrdinal("ordinal_position"));

                                    NomeTabelasColunas.Add(tabelasPostgres);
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
            return NomeTabelasColunas;
        }

        /// <summary>
        /// Reads at most Limit rows of Tabela into a DataTable. Only log_erros is sorted, highest
        /// id_erro first. Limit goes through Convert.ToInt64: a null string gives 0 and so an empty
        /// table, while text such as "abc" throws FormatException, which ends in the catch with
        /// pgErro set and null returned.
        /// </summary>
        public DataTable SelectTabela(string StrCnn, string Tabela, string Limit)
        {
            using (NpgsqlConnection Conn = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    string SQL = "";
                    Conn.Open();

                    if (Tabela.Equals("log_erros"))
                        SQL = "SELECT * from " + QuoteIdentificador(Tabela) + " order by id_erro desc limit @Limit";
                    else
                        SQL = "SELECT * from " + QuoteIdentificador(Tabela) + " limit @Limit";

                    using (NpgsqlCommand Cmd = new NpgsqlCommand(SQL, Conn))
                    {
                        Cmd.Parameters.AddWithValue("Limit", Convert.ToInt64(Limit));
                        NpgsqlDataAdapter da = new NpgsqlDataAdapter(Cmd);
                        DataTable dt = new DataTable();
                        da.Fill(dt);

                        return dt;
                    }
                }
                catch (Exception ex)
                {
                    SharedVariables.apps.pgErro = ex.Message;
                    Console.WriteLine(ex.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any quote inside it, so my"tab becomes
        /// "my""tab". A quoted identifier is case-sensitive in PostgreSQL, so Tabela must match the
        /// stored name exactly, for example produto_cad and not Produto_Cad.
        /// </summary>
        private static string QuoteIdentificador(string nome)
        {
            return "\"" + nome.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Runs the SQL text exactly as given, with no parameters, and returns its result set as a
        /// DataTable, or null with pgErro set if anything throws.
        /// </summary>
        public DataTable ExcSelectTabela(string StrCnn, string SQL)
        {
            using (NpgsqlConnection Conn = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conn.Open();
                    using (NpgsqlCommand Cmd = new NpgsqlCommand(SQL, Conn))
                    {
                        NpgsqlDataAdapter da = new NpgsqlDataAdapter(Cmd);
                        DataTable dt = new DataTable();
                        da.Fill(dt);

                        return dt;
                    }
                }
                catch (Exception ex)
                {
                    SharedVariables.apps.pgErro = ex.Message;
                    Console.WriteLine(ex.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every sequence sorted by name, with the same error behaviour as
        /// ListaTodasTabelas.
        /// </summary>
        public ObservableCollection<classSequeciaPostgres> ListaTodasSequencias(string StrCnn)
        {
            using (NpgsqlConnection Conn = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conn.Open();
                    string SQL = "";

                    SQL = "SELECT sequence_name, start_value, minimum_value, maximum_value, increment, cycle_option FROM information_schema.sequences order by sequence_name; ";

                    NomeSequencias = new ObservableCollection<classSequeciaPostgres>();

                    using (NpgsqlCommand Cmd = new NpgsqlCommand(SQL, Conn))
                    {
                        using (NpgsqlDataReader ds1 = Cmd.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    classSequeciaPostgres tabelasPostgres = new classSequeciaPostgres();

                                    tabelasPostgres.sequence_name = ds1.GetString(ds1.GetOrdinal("sequence_name"));
                                    // information_schema.sequences gives these numbers as text, so
                                    // each is read with GetString and then converted.
                                    // maximum_value uses long because the default maximum of a
                                    // bigint sequence, 9223372036854775807, does not fit in an
                                    // int. The other values use ToInt32, so one beyond int range
                                    // throws OverflowException, and the list keeps only the
                                    // sequences read before it.
                                    tabelasPostgres.start_value = Convert.ToInt32(ds1.GetString(ds1.GetOrdinal("start_value")));
                                    tabelasPostgres.minimum_value = Convert.ToInt32(ds1.GetString(ds1.GetOrdinal("minimum_value")));
                                    tabelasPostgres.maximum_value = Convert.ToInt64(ds1.GetString(ds1.GetOrdinal("maximum_value")));
                                    tabelasPostgres.increment = Convert.ToInt32(ds1.GetString(ds1.GetOrdinal("increment")));
                                    tabelasPostgres.cycle_option = ds1.GetString(ds1.GetOrdinal("cycle_option"));

                                    NomeSequencias.Add(tabelasPostgres);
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
            return NomeSequencias;
        }
    }

    public class classTabelasPostgres
    {
        public string table_name { get; set; }
        public string column_name { get; set; }
        public int ordinal_position { get; set; }
    }

    public class classSequeciaPostgres
    {
        public string sequence_name { get; set; }
        public int start_value { get; set; }
        public int minimum_value { get; set; }
        public long maximum_value { get; set; }
        public int increment { get; set; }
        public string cycle_option { get; set; }
    }
}
