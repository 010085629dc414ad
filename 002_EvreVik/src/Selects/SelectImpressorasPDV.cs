/*
 * Reads printer rows from pdv_impressora into ClassImpressorasPDV collections: all printers, those
 * with a given id_caixa, or those with a given id. It also reports the highest printer id. Each
 * method opens its own PostgreSQL connection, runs a parameterized query and maps columns by name.
 * Failures go first to Aux.MessagemErrosPostgres, and only when it returns false is the error
 * emailed through EnviaEmailSSL. The two list methods also show it in a message box. Both list
 * methods write to the shared ListImpressoras property, so a later call replaces the collection an
 * earlier one set.
 */
using EvreVik.ViewModel;
using EvreVik.Email;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;


namespace EvreVik.Selects
{
    public class SelectImpressorasPDV
    {
        private App app = (App)Application.Current;
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        private EnviaEmailSSL e_email = new EnviaEmailSSL();
        /// <summary>
        /// Replaced at the start of each list call, before the connection opens, so a failed call
        /// returns an empty or partly filled collection rather than rows from a previous call.
        /// </summary>
        public ObservableCollection<ClassImpressorasPDV> ListImpressoras { get; set; }

        public async Task<ObservableCollection<ClassImpressorasPDV>> BuscaImpressoras(string StrConn, int id_caixa = 0)
        {
            ListImpressoras = new ObservableCollection<ClassImpressorasPDV>();
            
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    
                    if (id_caixa > 0)
                        SQL = "select * from pdv_impressora where id_caixa=@id_caixa order by nome_impressora;";
                    else
                        SQL = "select * from pdv_impressora order by nome_impressora;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        if (id_caixa > 0)
                            Cmd1.Parameters.AddWithValue("id_caixa", id_caixa);

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The five columns have no NULL guard, so a NULL in any of
                                    // them throws mid-loop and the collection keeps only the
                                    // earlier rows.
                                    ListImpressoras.Add(new ClassImpressorasPDV
                                        (
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_caixa")),
                                        ds1.GetString(ds1.GetOrdinal("nome_impressora")),
                                        ds1.GetString(ds1.GetOrdinal("local_impressora")),
                                        ds1.GetString(ds1.GetOrdinal("tipo_papel"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When MessagemErrosPostgres returns true, nothing more is done with the
                    // error, and the partly filled list is still returned.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectImpressorasPDV BuscaImpressoras()\r\n\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show("SelectImpressorasPDV BuscaImpressoras()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                   
                }
            }
            return ListImpressoras;
        }

        /// <summary>
        /// Same mapping as BuscaImpressoras, filtered by id instead of id_caixa. The result is
        /// still a collection and is empty when no row matches. Its error text carries the
        /// BuscaImpressoras() label, so reports from the two methods read alike.
        /// </summary>
        public async Task<ObservableCollection<ClassImpressorasPDV>> BuscaImpressorasById(string StrConn, int id_impressora)
        {
            ListImpressoras = new ObservableCollection<ClassImpressorasPDV>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select * from pdv_impressora where id=@id_impressora order by nome_impressora;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_impressora", id_impressora);

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListImpressoras.Add(new ClassImpressorasPDV
                                        (
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_caixa")),
                                        ds1.GetString(ds1.GetOrdinal("nome_impressora")),
                                        ds1.GetString(ds1.GetOrdinal("local_impressora")),
                                        ds1.GetString(ds1.GetOrdinal("tipo_papel"))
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
                        e_email.EnviaErro("SelectImpressorasPDV BuscaImpressoras()\r\n\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show("SelectImpressorasPDV BuscaImpressoras()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListImpressoras;
        }



        /// <summary>
        /// Returns the largest id in pdv_impressora, or 0. On an empty table max(id) yields one row
        /// holding NULL, GetInt32 throws on it, and the catch leaves id at 0, so an empty table and
        /// a failed read give the same result.
        /// </summary>
        public async Task<int> SelectMaxID(string StrCnn)
        {
            int id = 0;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    using (NpgsqlCommand Cmd11 = new NpgsqlCommand("SELECT max(id) as id from pdv_impressora", Conex1))
                    {
                        using (NpgsqlDataReader ds11 = Cmd11.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds11.HasRows)
                            {
                                while (ds11.Read())
                                {
                                    id = ds11.GetInt32(ds11.GetOrdinal("id"));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        // This error is only emailed, never shown on screen, unlike the list
                        // methods.
                        e_email.EnviaErro("SelectImpressorasPDV - SelectMaxID()", "Marca - SelectMaxID()\r\n\r\n" + ex.ToString());
                    }                   
                }
            }
            return id;
        }
    }
}
