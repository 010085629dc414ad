/*
 * Reads and writes the proj_receita_desp table, where each row holds a tipo, an ano and one
 * numeric column per month from janeiro to dezembro, keyed by id. ListaProjecao loads every row of
 * a tipo, newest year first, and MaxId and ReturnId look up ids. The insert and update methods
 * write either the single month column named by Mes or all twelve months with the same value, and
 * DeletaProjecao removes a row by id. Each method opens its own connection. The reading methods
 * catch every error, email it, store it in ERRO and return an empty list or 0. The writing methods
 * open the connection outside their try, so a failed Open reaches the caller. Failures while
 * executing are emailed and shown, and the method returns false.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectProjDespRec
    {
        /// <summary>
        /// Holds the text of the last exception caught by ListaProjecao, MaxId or ReturnId. It is
        /// never reset on success, and the write methods never set it.
        /// </summary>
        public string ERRO;
        EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Replaced on every ListaProjecao call, like the list in the product query.
        /// </summary>
        public ObservableCollection<classProjecaoDespRec> ListProjecao { get; set; }

        /// <summary>
        /// A null Tipo is sent as "", which returns only rows whose tipo is the empty string.
        /// </summary>
        public ObservableCollection<classProjecaoDespRec> ListaProjecao(string StrCnn, string Tipo)
        {
            ListProjecao = new ObservableCollection<classProjecaoDespRec>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL1 = "";

                    SQL1 = "SELECT * from proj_receita_desp where tipo = @Tipo order by ano desc";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL1, Conex1))
                    {
                        Cmd1.Parameters.Add(new NpgsqlParameter("Tipo", NpgsqlDbType.Unknown) { Value = Tipo ?? "" });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // ano is read as a 16-bit integer and turned into text, and
                                    // each month is read as a double. A NULL month column throws
                                    // and ends the loop in the catch.
                                    ListProjecao.Add(new classProjecaoDespRec(
                                            id: ds1.GetInt32(ds1.GetOrdinal("id")),
                                            tipo: ds1.GetString(ds1.GetOrdinal("tipo")),
                                            ano: ds1.GetInt16(ds1.GetOrdinal("ano")).ToString(),
                                            janeiro: ds1.GetDouble(ds1.GetOrdinal("janeiro")),
                                            fevereiro: ds1.GetDouble(ds1.GetOrdinal("fevereiro")),
                                            marco: ds1.GetDouble(ds1.GetOrdinal("marco")),
                                            abril: ds1.GetDouble(ds1.GetOrdinal("abril")),
                                            maio: ds1.GetDouble(ds1.GetOrdinal("maio")),
                                            junho: ds1.GetDouble(ds1.GetOrdinal("junho")),
                                            julho: ds1.GetDouble(ds1.GetOrdinal("julho")),
                                            agosto: ds1.GetDouble(ds1.GetOrdinal("agosto")),
                                            setembro: ds1.GetDouble(ds1.GetOrdinal("setembro")),
                                            outubro: ds1.GetDouble(ds1.GetOrdinal("outubro")),
                                            novembro: ds1.GetDouble(ds1.GetOrdinal("novembro")),
                                            dezembro: ds1.GetDouble(ds1.GetOrdinal("dezembro"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    email.EnviaErro("SelectProjDespRec - getLista()", ex.ToString());
                    ERRO = ex.ToString();
                    Console.WriteLine(ERRO);
                }
                return ListProjecao;
            }
        }
        /// <summary>
        /// MAX over an empty table returns one row with a NULL id. Reading that NULL throws, so an
        /// empty table returns 0 by way of the catch, which also sends the error email.
        /// </summary>
        public int MaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL1 = "";
                    SQL1 = "SELECT Max(id) as id from proj_receita_desp";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL1, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                // The loop returns on its first pass, so only the single aggregate
                                // row is read.
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    email.EnviaErro("SelectProjDespRec - MaxId()", ex.ToString());
                    ERRO = ex.ToString();
                    Console.WriteLine(ERRO);
                }
                return 0;
            }
        }
        /// <summary>
        /// Returns the id of the first row matching tipo and ano. It returns 0 both when nothing
        /// matches and when the query fails.
        /// </summary>
        public int ReturnId(string StrCnn, string Tipo, string Ano)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL1 = "";
                    SQL1 = "SELECT id from proj_receita_desp where tipo = @Tipo and ano = @Ano";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL1, Conex1))
                    {
                        Cmd1.Parameters.Add(new NpgsqlParameter("Tipo", NpgsqlDbType.Unknown) { Value = Tipo ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("Ano", NpgsqlDbType.Unknown) { Value = Ano ?? "" });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    email.EnviaErro("SelectProjDespRec - ReturnId()", ex.ToString());
                    ERRO = ex.ToString();
                    Console.WriteLine(ERRO);
                }
                return 0;
            }
        }
        /// <summary>
        /// Inserts a new row with only the month named by Mes set to Valor. The other months get
        /// whatever the table defines for them. Valor and Ano are sent as untyped text, so the
        /// server converts them to the column types and raises an error on text it cannot convert.
        /// </summary>
        public bool InsertProjecao(string StrCnn, string Tipo, string Mes, string Ano, string Valor)
        {
            // Mes becomes a quoted column name: it is lowercased, ç becomes c and embedded double
            // quotes are doubled. For example, "Março" becomes "marco". A Mes that names no column
            // fails at execution and returns false. A null Mes throws before anything is sent.
            string SQL1 = "insert into proj_receita_desp (tipo, \"" + Mes.ToLower().Replace("ç", "c").Replace("\"", "\"\"") + "\", ano ) " +
                "VALUES (@Tipo, @Valor, @Ano);";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                // Open sits outside the try, so a connection failure is thrown to the caller
                // instead of returning false.
                Conex1.Open();
                using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL1, Conex1))
                {
                    Cmd1.Parameters.Add(new NpgsqlParameter("Tipo", NpgsqlDbType.Unknown) { Value = Tipo ?? "" });
                    Cmd1.Parameters.Add(new NpgsqlParameter("Valor", NpgsqlDbType.Unknown) { Value = Valor ?? "" });
                    Cmd1.Parameters.Add(new NpgsqlParameter("Ano", NpgsqlDbType.Unknown) { Value = Ano ?? "" });
                    try
                    {
                        Cmd1.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The email includes the SQL text, which holds only the month column name
                        // and placeholders, with no values.
                        email.EnviaErro("SelectProjDespRec", SQL1 + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString());
                        Console.WriteLine(ex.ToString());
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Inserts one row with the same Valor in all twelve months. For example, Valor "100" gives
        /// 100 in janeiro through dezembro for that tipo and ano.
        /// </summary>
        public bool InsertProjReincitente(string StrCnn, string Tipo, string Ano, string Valor)
        {
            string SQL1 = "insert into proj_receita_desp (tipo, ano, janeiro, fevereiro, marco, abril, maio, junho, julho, agosto, setembro, " +
                "outubro, novembro, dezembro) " +
                "VALUES (@Tipo, @Ano, @Valor, @Valor, @Valor, @Valor, @Valor, @Valor," +
                " @Valor, @Valor, @Valor, @Valor, @Valor, @Valor); ";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                Conex1.Open();
                using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL1, Conex1))
                {
                    Cmd1.Parameters.Add(new NpgsqlParameter("Tipo", NpgsqlDbType.Unknown) { Value = Tipo ?? "" });
                    Cmd1.Parameters.Add(new NpgsqlParameter("Ano", NpgsqlDbType.Unknown) { Value = Ano ?? "" });
                    Cmd1.Parameters.Add(new NpgsqlParameter("Valor", NpgsqlDbType.Unknown) { Value = Valor ?? "" });
                    try
                    {
                        Cmd1.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        email.EnviaErro("SelectProjDespRec", SQL1 + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString());
                        Console.WriteLine(ex.ToString());
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// The row count from ExecuteNonQuery is ignored. An id that matches no row still returns
        /// true.
        /// </summary>
        public bool UpdateProjecao(string StrCnn, string Tipo, string Mes, string Ano, int id, string Valor)
        {
            // id is an int, so only digits reach the SQL text, and the quoted value is compared
            // with the id column. Tipo and ano are rewritten along with the month, using the same
            // column-name rules as the insert.
            string SQL1 = "update proj_receita_desp set tipo = @Tipo, ano = @Ano, \"" + Mes.ToLower().Replace("ç", "c").Replace("\"", "\"\"") + "\" = @Valor where id ='" + id.ToString() + "';";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                Conex1.Open();
                using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL1, Conex1))
                {
                    Cmd1.Parameters.Add(new NpgsqlParameter("Tipo", NpgsqlDbType.Unknown) { Value = Tipo ?? "" });
                    Cmd1.Parameters.Add(new NpgsqlParameter("Valor", NpgsqlDbType.Unknown) { Value = Valor ?? "" });
                    Cmd1.Parameters.Add(new NpgsqlParameter("Ano", NpgsqlDbType.Unknown) { Value = Ano ?? "" });
                    try
                    {
                        Cmd1.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        email.EnviaErro("SelectProjDespRec", SQL1 + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString());
                        Console.WriteLine(ex.ToString());
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Sets all twelve months of row id to Valor and rewrites tipo and ano.
        /// </summary>
        public bool UpdateProjReincitente(string StrCnn, string Tipo, string Ano, int id, string Valor)
        {
            // As in UpdateProjecao, only the integer id is written into the SQL text. An id that
            // matches no row still returns true.
            string SQL1 = "update proj_receita_desp set tipo = @Tipo, ano = @Ano, janeiro = @Valor, fevereiro = @Valor, marco = @Valor, abril = @Valor, " +
                "maio = @Valor, junho = @Valor, julho = @Valor, agosto = @Valor, setembro = @Valor, outubro = @Valor, novembro = @Valor, " +
                "dezembro = @Valor where id ='" + id.ToString() + "';";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                Conex1.Open();
                using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL1, Conex1))
                {
                    Cmd1.Parameters.Add(new NpgsqlParameter("Tipo", NpgsqlDbType.Unknown) { Value = Tipo ?? "" });
                    Cmd1.Parameters.Add(new NpgsqlParameter("Valor", NpgsqlDbType.Unknown) { Value = Valor ?? "" });
                    Cmd1.Parameters.Add(new NpgsqlParameter("Ano", NpgsqlDbType.Unknown) { Value = Ano ?? "" });
                    try
                    {
                        Cmd1.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        email.EnviaErro("SelectProjDespRec", SQL1 + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString());
                        Console.WriteLine(ex.ToString());
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Returns true even when no row has this id, because the affected-row count is not
        /// checked.
        /// </summary>
        public bool DeletaProjecao(string StrCnn, int id)
        {
            string SQL1 = "delete from proj_receita_desp where id ='" + id.ToString() + "';";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                Conex1.Open();
                using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL1, Conex1))
                {
                    try
                    {
                        Cmd1.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        email.EnviaErro("SelectProjDespRec", SQL1 + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString());
                        Console.WriteLine(ex.ToString());
                        return false;
                    }
                }
            }
        }
    }
}
