/*
 * Loads pet breed rows from the pet_raca table into ClassPetRaca objects and reports the highest
 * breed id. Each method opens its own Npgsql connection from the connection string it is given,
 * runs one query and maps the columns by name. Exceptions do not reach the caller. The message
 * first goes to Aux.MessagemErrosPostgres, and only when that returns false is it emailed through
 * EnviaErro and then shown in a MessageBox or written to the console. BuscaRacaPet is declared
 * async but contains no await, so its work finishes before the task is returned.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using Npgsql;
using EvreVik.ViewModel;
using EvreVik.Email;

namespace EvreVik.Selects
{
    public class SelectPetRaca
    {
        /// <summary>
        /// Replaced with a new collection on each BuscaRacaPet call and also returned by it, so it
        /// holds only the latest query's rows.
        /// </summary>
        public ObservableCollection<ClassPetRaca> ListRacaPet { get; set; }

        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        private App app = Application.Current as App;

        public async Task<ObservableCollection<ClassPetRaca>> BuscaRacaPet(string StrConn, int id_especie)
        {
            // Created before the query runs, so a failure part-way leaves the rows read so far, or
            // an empty collection, as the result.
            ListRacaPet = new ObservableCollection<ClassPetRaca>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select * from pet_raca order by preferencial desc, raca";
                    // Zero or a negative id lists the breeds of every species. Either query puts
                    // rows with preferencial true first, then sorts by breed name.
                    if (id_especie > 0)
                        SQL = "select * from pet_raca where id_especie = @id_especie order by preferencial desc, raca";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1 ) )
                    {
                        // Added in both cases, although the unfiltered query has no @id_especie
                        // placeholder.
                        Cmd1.Parameters.AddWithValue("@id_especie", id_especie);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListRacaPet.Add(new ClassPetRaca(ds1.GetInt32(ds1.GetOrdinal("id_raca")), 
                                                                     ds1.GetInt32(ds1.GetOrdinal("id_especie")), 
                                                                     ds1.GetString(ds1.GetOrdinal("raca")),
                                                                     ds1.GetBoolean(ds1.GetOrdinal("preferencial"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectPetRaca BuscaRacaPet()\r\n\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show( "SelectPetRaca BuscaRacaPet()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListRacaPet;
        }

        public int BuscaMaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    SQL = "SELECT Max(id_raca) as id_raca from pet_raca;";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // MAX returns a single row, so the loop body runs once and
                                    // returns. On an empty table that row holds NULL, GetInt32
                                    // throws, and the catch leads to the final return of 0.
                                    return ds1.GetInt32(ds1.GetOrdinal("id_raca"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectPetEspecie - BuscaMaxId()", ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            return 0;
        }
    }
}
