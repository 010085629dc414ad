/*
 * Loads active card brands (fnc_bandeira_cartao rows with status 'A') from PostgreSQL.
 * BuscaBandeiras builds full ClassBandeiraCartao items joined with their bank account's cod_banco,
 * BuscaTeclasDeAtalho returns only each brand's id and shortcut key, and SelectMaxId reports the
 * highest brand id. Each method opens its own connection from the string it is given, so calls
 * share no connection and need no particular order. Results are kept in the public properties as
 * well as returned. All three methods report failures the same way: Aux.MessagemErrosPostgres
 * first, then email.EnviaErro and a MessageBox only when that helper returns false.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.ViewModel;
using EvreVik.Email;

namespace EvreVik.Selects
{
    public class SelectBandeiraCartao
    {
        // Carregar Bandeiras
        public ObservableCollection<ClassBandeiraCartao> ListBandeiras { get; set; }

        // Carregar Teclas de Atalho
        public List<Tuple<int, string>> ListTeclasDeAtalho { get; set; }

        /// <summary>
        /// Used by the catch blocks of all three methods to send the error text when the Postgres
        /// helper does not handle it.
        /// </summary>
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Contains no await, so the query runs synchronously on the caller's thread and the
        /// returned task is already complete. On failure the method still returns ListBandeiras,
        /// holding whatever rows were added before the exception, or none.
        /// </summary>
        public async Task<ObservableCollection<ClassBandeiraCartao>> BuscaBandeiras(string StrCnn, int id_banco_contas)
        {
            // A new collection is created on every call rather than clearing the old one, so
            // anything still holding the previous instance keeps the old rows.
            ListBandeiras = new ObservableCollection<ClassBandeiraCartao>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                        string SQL = "";

                        // A positive id restricts the brands to that bank account; zero or a
                        // negative value lists the active brands of all accounts. Either way, the
                        // join keeps only brands whose id_banco_contas exists in banco_contas.
                        if (id_banco_contas > 0)
                            SQL = "SELECT b.*, c.cod_banco from fnc_bandeira_cartao b, banco_contas c where b.id_banco_contas = c.id and id_banco_contas ='" + id_banco_contas.ToString() + "' and status ='A' order by bandeira;";
                        else
                            SQL = "SELECT b.*, c.cod_banco from fnc_bandeira_cartao b, banco_contas c where b.id_banco_contas = c.id and status ='A' order by bandeira;";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        string atalho = "";

                                        // tecla_atalho may be NULL and then becomes an empty
                                        // string; the other columns are read directly, so a NULL
                                        // in any of them raises into the catch.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tecla_atalho")))
                                            atalho = ds1.GetString(ds1.GetOrdinal("tecla_atalho"));

                                       ListBandeiras.Add(new ClassBandeiraCartao(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetString(ds1.GetOrdinal("cod_banco")), ds1.GetInt32(ds1.GetOrdinal("id_banco_contas")),
                                            ds1.GetString(ds1.GetOrdinal("bandeira")), ds1.GetDecimal(ds1.GetOrdinal("taxa_d")), ds1.GetDecimal(ds1.GetOrdinal("taxa_c")), atalho, ds1.GetString(ds1.GetOrdinal("status"))));

                                    }

                                }
                            }
                        }

                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectBandeiraCartao BuscaBandeiras()", ex.ToString());
                        MessageBox.Show("SelectBandeiraCartao BuscaBandeiras()\r\n\r\n" + ex.ToString(), "Sistema Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            return ListBandeiras;
        }

        /// <summary>
        /// Orders by bandeira like BuscaBandeiras but without the bank join, so it also returns
        /// active brands whose account has no banco_contas row.
        /// </summary>
        public async Task<List<Tuple<int, string>>> BuscaTeclasDeAtalho(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                        string SQL = "";

                        SQL = "SELECT id, tecla_atalho from fnc_bandeira_cartao where status ='A' order by bandeira;";

                        // Created only after Open succeeds: if the connection fails, the method
                        // returns whatever the property held before, which is null on a first
                        // call.
                        ListTeclasDeAtalho = new List<Tuple<int, string>>();

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        string atalho = "";

                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tecla_atalho")))
                                            atalho = ds1.GetString(ds1.GetOrdinal("tecla_atalho"));

                                        ListTeclasDeAtalho.Add(new Tuple<int, string>(ds1.GetInt32(ds1.GetOrdinal("id")), atalho));

                                    }

                                }
                            }
                        }

                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectBandeiraCartao BuscaTeclasDeAtalho()", ex.ToString());
                        MessageBox.Show("SelectBandeiraCartao BuscaTeclasDeAtalho()\r\n\r\n" + ex.ToString(), "Sistema Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            return ListTeclasDeAtalho;
        }

        /// <summary>
        /// An empty table makes max(id) return a single NULL row; the IsDBNull check leaves MaxId
        /// at 0 in that case. So 0 means no brands exist, and 0 is also returned after an error.
        /// </summary>
        public async Task<int> SelectMaxId(string StrCnn)
        {
            int MaxId = 0;

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "Select max(id) as id from fnc_bandeira_cartao;";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("id")))
                                        {
                                        MaxId = ds1.GetInt32(ds1.GetOrdinal("id"));
                                        }

                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectBandeiraCartao BuscaBandeiras()", ex.ToString());
                        MessageBox.Show("SelectBandeiraCartao BuscaBandeiras()\r\n\r\n" + ex.ToString(), "Sistema Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                }

                return MaxId;
            }

        }

    

}
