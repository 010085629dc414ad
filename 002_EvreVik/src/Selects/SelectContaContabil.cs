/*
 * Loads accounting account records, either from the web service when
 * SharedVariables.apps.VersaoWeb is set or from the conta_contabil table over a PostgreSQL
 * connection built from the given string. The two list methods map each row into
 * classContaContabil, adding a shortened description, and keep the result in a public collection
 * property that they also return. The two id lookups return one integer and give 0 when nothing
 * matches or the query fails. Every database error goes first to Aux.MessagemErrosPostgres, and
 * only when that returns false is the error mailed and shown in a message box.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.ObjectModel;
using EvreVik.ViewModel;
using Npgsql;
using EvreVik.classWebServiceRestFull;

namespace EvreVik.Selects
{
    /// <summary>
    /// Each method opens and disposes its own connection, so an instance holds no open connection
    /// between calls; only the two list properties carry state from one call to the next.
    /// </summary>
    public class SelectContaContabil
    {
        private App app = Application.Current as App;
        /// <summary>
        /// Used in every catch block below to mail the exception text, labelled with class and
        /// method name, when Aux does not take the error.
        /// </summary>
        private Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        /// <summary>
        /// MessagemErrosPostgres receives the full exception text; a true result skips the mail and
        /// the message box in these methods.
        /// </summary>
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Filled and returned by ListaContaContabil; a call that fails before reassigning it
        /// returns the list from an earlier call, or null if none was loaded yet.
        /// </summary>
        public ObservableCollection<classContaContabil> ListContaContabil { get; set; }
        /// <summary>
        /// Filled and returned by BuscaContaContabil, separate from ListContaContabil, so a code
        /// lookup leaves the loaded list untouched; the same earlier-list-or-null rule applies when
        /// Open fails.
        /// </summary>
        public ObservableCollection<classContaContabil> ListAuxContaContabil { get; set; }

        /// <summary>
        /// Prefixo picks the filter: 0 returns every account ordered by prefix and code; 3 returns
        /// all prefixes except 4, and 4 all except 3; any other value returns only that prefix.
        /// Every case but 0 puts preferential accounts first, then sorts by description.
        /// </summary>
        public async Task<ObservableCollection<classContaContabil>> ListaContaContabil(string StrCnn, int Prefixo)
        {
            classWebContaContabil wContaContabil = new classWebContaContabil();
            // In web mode the prefix is sent as text to the service and its collection is returned
            // as it comes; the SQL switch and row mapping below are not used.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListContaContabil = new ObservableCollection<classContaContabil>();

                ListContaContabil = await wContaContabil.ListaContaContabil(Prefixo.ToString());

                return ListContaContabil;
            }

            // No await is reached on this path, so the query runs on the calling thread and the
            // returned task is already complete.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    switch (Prefixo)
                    {
                        case 0:
                            SQL = @"SELECT id, prefixo, codigo_conta, upper(descricao) as descricao, grupo_pai, sequencial, grupo_aux, id_pai, status, preferencial, pode_excluir from conta_contabil order by prefixo, codigo_conta";
                            break;
                        case 3:
                            SQL = @"SELECT id, prefixo, codigo_conta, upper(descricao) as descricao, grupo_pai, sequencial, grupo_aux, id_pai, status, preferencial, pode_excluir from conta_contabil where prefixo != '4' order by preferencial desc, descricao";
                            break;
                        case 4:
                            SQL = @"SELECT id, prefixo, codigo_conta, upper(descricao) as descricao, grupo_pai, sequencial, grupo_aux, id_pai, status, preferencial, pode_excluir from conta_contabil where prefixo != '3' order by preferencial desc, descricao";
                            break;
                        default:
                            // Prefixo is an int, so the quoted literal holds only its digits:
                            // Prefixo 2 gives where prefixo = '2', and 1 or 5 likewise return just
                            // their own prefix.
                            SQL = @"SELECT id, prefixo, codigo_conta, upper(descricao) as descricao, grupo_pai, sequencial, grupo_aux, id_pai, status, preferencial, pode_excluir from conta_contabil where prefixo = '" + Prefixo.ToString() + "' order by preferencial desc, descricao";
                            break;
                    }

                    // Created after Open and the SQL choice, so a failure in Open leaves the
                    // previous list in the property, while a failure during reading returns the
                    // rows added so far.
                    ListContaContabil = new ObservableCollection<classContaContabil>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default);

                        // With no rows the loop is skipped and an empty collection is returned.
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                int id_pai = 0;
                                string desc_redu = "";

                                // descricao arrives upper-cased from the SQL. Over 35 characters
                                // it is cut to 35 plus "...", so a 50-character description
                                // becomes 38 characters; one of exactly 35 stays whole. A NULL
                                // descricao makes GetString throw, ending the read in the catch.
                                if (ds1.GetString(ds1.GetOrdinal("descricao")).Length > 35)
                                    desc_redu = ds1.GetString(ds1.GetOrdinal("descricao")).Substring(0, 35) + "...";
                                else
                                    desc_redu = ds1.GetString(ds1.GetOrdinal("descricao"));

                                // A NULL parent id becomes 0, so callers see 0 rather than a null
                                // for accounts without id_pai.
                                if (!ds1.IsDBNull(ds1.GetOrdinal("id_pai")))
                                    id_pai = ds1.GetInt32(ds1.GetOrdinal("id_pai"));

                                // The constructor takes the values in this order, with desc_redu
                                // placed between the full description and grupo_pai; id, prefixo
                                // and sequencial are read as 16-bit integers.
                                ListContaContabil.Add(new classContaContabil(ds1.GetInt16(ds1.GetOrdinal("id")),
                                                                             ds1.GetInt16(ds1.GetOrdinal("prefixo")),
                                                                             ds1.GetString(ds1.GetOrdinal("codigo_conta")),
                                                                             ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                             desc_redu,
                                                                             ds1.GetBoolean(ds1.GetOrdinal("grupo_pai")),
                                                                             ds1.GetInt16(ds1.GetOrdinal("sequencial")),
                                                                             ds1.GetBoolean(ds1.GetOrdinal("grupo_aux")),
                                                                                            id_pai,
                                                                             ds1.GetBoolean(ds1.GetOrdinal("status")),
                                                                             ds1.GetBoolean(ds1.GetOrdinal("preferencial")),
                                                                             ds1.GetBoolean(ds1.GetOrdinal("pode_excluir"))));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Whether or not this returns true, the method goes on to the return below
                    // with whatever the property holds.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectContaContabil ListaContaContabil()", ex.ToString());
                        System.Windows.MessageBox.Show("SelectContaContabil ListaContaContabil()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            return ListContaContabil;
        }

        /// <summary>
        /// Returns the accounts whose codigo_conta equals Cod_Conta exactly, ordered by
        /// description. The code is sent as a parameter; a null code becomes SQL NULL, and
        /// codigo_conta = NULL matches no row, so the result is an empty collection.
        /// </summary>
        public async Task<ObservableCollection<classContaContabil>> BuscaContaContabil(string StrCnn, string Cod_Conta)
        {
            classWebContaContabil wContaContabil = new classWebContaContabil();
            // Web mode hands the code to the service and returns its collection without running
            // the query below.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListAuxContaContabil = new ObservableCollection<classContaContabil>();

                ListAuxContaContabil = await wContaContabil.BuscaContaContabil(Cod_Conta);

                return ListAuxContaContabil;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = @"SELECT id, prefixo, codigo_conta, upper(descricao) as descricao, grupo_pai, sequencial, grupo_aux, id_pai, status, preferencial, pode_excluir from conta_contabil where codigo_conta = @Cod_Conta order by descricao";

                    // Set after Open, so an Open failure returns the previous lookup's list, or
                    // null before any lookup has run.
                    ListAuxContaContabil = new ObservableCollection<classContaContabil>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("Cod_Conta", (object)Cod_Conta ?? DBNull.Value);

                        NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default);

                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                int id_pai = 0;
                                string desc_redu = "";

                                // Same 35-character cut with "..." as in ListaContaContabil.
                                if (ds1.GetString(ds1.GetOrdinal("descricao")).Length > 35)
                                    desc_redu = ds1.GetString(ds1.GetOrdinal("descricao")).Substring(0, 35) + "...";
                                else
                                    desc_redu = ds1.GetString(ds1.GetOrdinal("descricao"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("id_pai")))
                                    id_pai = ds1.GetInt32(ds1.GetOrdinal("id_pai"));

                                ListAuxContaContabil.Add(new classContaContabil(ds1.GetInt16(ds1.GetOrdinal("id")),
                                                                                ds1.GetInt16(ds1.GetOrdinal("prefixo")),
                                                                                ds1.GetString(ds1.GetOrdinal("codigo_conta")),
                                                                                ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                                desc_redu,
                                                                                ds1.GetBoolean(ds1.GetOrdinal("grupo_pai")),
                                                                                ds1.GetInt16(ds1.GetOrdinal("sequencial")),
                                                                                ds1.GetBoolean(ds1.GetOrdinal("grupo_aux")),
                                                                               id_pai,
                                                                                ds1.GetBoolean(ds1.GetOrdinal("status")),
                                                                                ds1.GetBoolean(ds1.GetOrdinal("preferencial")),
                                                                                ds1.GetBoolean(ds1.GetOrdinal("pode_excluir"))));
                                }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectContaContabil BuscaContaContabil()", ex.ToString());
                        System.Windows.MessageBox.Show("SelectContaContabil BuscaContaContabil()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            return ListAuxContaContabil;
        }

        /// <summary>
        /// Returns the id of the account with the given code, or 0 when none matches, the code is
        /// null, or the query fails. If several rows share the code, each one overwrites MaxIdProd,
        /// so the last row read wins, and without ORDER BY which row that is is not fixed.
        /// </summary>
        public async Task<int> BuscaIdContaContabil(string StrCnn, string codigo_conta)
        {
            int MaxIdProd = 0;

            if (SharedVariables.apps.VersaoWeb)
            { }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    // No await is reached, so this query runs on the calling thread and the task
                    // is complete when returned.
                    Conex1.Open();
                    string SQL = "Select id from conta_contabil where codigo_conta=@codigo_conta;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("codigo_conta", (object)codigo_conta ?? DBNull.Value);

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id")))
                                    {
                                        MaxIdProd = ds1.GetInt32(ds1.GetOrdinal("id"));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectContaContabil BuscaIdContaContabil()", ex.ToString());
                        System.Windows.MessageBox.Show("SelectContaContabil BuscaIdContaContabil()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            return MaxIdProd;
        }

        /// <summary>
        /// Returns the largest id in conta_contabil, or 0 when the table is empty or the query
        /// fails; ids 1, 2 and 7 give 7.
        /// </summary>
        public async Task<int> MaxIdContaContabil(string StrCnn)
        {
            int MaxIdProd = 0;

            if (SharedVariables.apps.VersaoWeb)
            { }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // max over an empty table still yields one row holding NULL, so HasRows is
                    // true and the IsDBNull check below is what keeps the result at 0.
                    string SQL = "Select max(id) as id from conta_contabil;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id")))
                                    {
                                        MaxIdProd = ds1.GetInt32(ds1.GetOrdinal("id"));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if(!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectContaContabil MaxIdContaContabil()", ex.ToString());
                        System.Windows.MessageBox.Show("SelectContaContabil MaxIdContaContabil()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                }
            }

            return MaxIdProd;
        }
    }
}
