/*
 * Reads pet species from pet_especie into ClassPetEspecie items, either all of them or only those
 * of one group. Preferred species come first, then the rest are ordered by name. BuscaMaxId
 * returns the highest id_especie, with an explicit NULL check so an empty table gives 0. Each
 * method opens its own connection. Both methods send errors to Aux.MessagemErrosPostgres and, only
 * when it returns false, email them and show a message box.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectPetEspecie
    {

        public ObservableCollection<ClassPetEspecie> ListEspeciePet { get; set; }
        public async Task<ObservableCollection<ClassPetEspecie>> BuscaEspeciePet(string StrConn, int id_grupo)
        {
            // Rebuilt on every call; after a caught error the returned list holds only rows read
            // before it.
            ListEspeciePet = new ObservableCollection<ClassPetEspecie>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {

                    Conex1.Open();
                    string SQL;
                     SQL = "select * from pet_especie order by preferencial desc, especie";
                    // id_grupo 0 or less lists species of every group. A positive value filters to
                    // that group; for example, id_grupo 2 returns only species with id_grupo 2.
                    if (id_grupo>0) SQL = "select * from pet_especie where id_grupo = @id_grupo order by preferencial desc, especie";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The parameter is added under the same id_grupo > 0 test that chose the
                        // filtered SQL.
                        if (id_grupo > 0) Cmd1.Parameters.AddWithValue("id_grupo", id_grupo);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // No column is checked for NULL here; all four values are read
                                    // directly from the row.
                                    ListEspeciePet.Add(new ClassPetEspecie(
                                        ds1.GetInt32(ds1.GetOrdinal("id_especie")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_grupo")),
                                        ds1.GetString(ds1.GetOrdinal("especie")),
                                        ds1.GetBoolean(ds1.GetOrdinal("preferencial"))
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
                        e_email.EnviaErro("SelectPetEspecie BuscaEspeciePet()" + "\r\n" + "\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show("SelectPetEspecie BuscaEspeciePet()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }

            return ListEspeciePet;
        }


        /// <summary>
        /// Returns the largest id_especie, or 0 when none is found or an error is caught.
        /// </summary>
        public int BuscaMaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex.Open();
                    string SQL = "";
                    SQL = "SELECT Max(id_especie) as id_especie from pet_especie;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // MAX over an empty table still returns one row whose value is
                                    // NULL; that case is mapped to 0 here, for example no species
                                    // gives 0.
                                    return ds1.IsDBNull(ds1.GetOrdinal("id_especie")) ? 0 : ds1.GetInt32(ds1.GetOrdinal("id_especie"));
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
                        // Unlike the BuscaMaxId methods that write to the console, this one also
                        // shows the error in a message box.
                        MessageBox.Show("SelectPetEspecie BuscaMaxId()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }

            return 0;
        }


        /// <summary>
        /// These helpers are created with each instance: Aux decides whether an error is reported,
        /// and e_email sends it.
        /// </summary>
        App app = Application.Current as App;
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
