/*
 * Reads pet vaccination schedule rows from pet_crono_vacina into ClassPetCronoVacina items, either
 * for one pet or for all, ordered by application date and then vaccine description. BuscaMaxId
 * fetches the highest id_crono_vacina and returns 0 when no row is read or an error is caught.
 * Each method opens its own connection per call. Errors go to Aux.MessagemErrosPostgres, and only
 * on false are they emailed, shown in a message box by the list query, or written to the console
 * by BuscaMaxId.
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
    public class SelectPetCronoVacina
    {

        public ObservableCollection<ClassPetCronoVacina> ListCronoVacina { get; set; }
        public async Task<ObservableCollection<ClassPetCronoVacina>> BuscaCronoVacina(string StrConn, int id_pet)
        {
            // A fresh collection is built on every call, so a failure partway leaves the caller
            // with only the rows read before the error.
            ListCronoVacina = new ObservableCollection<ClassPetCronoVacina>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {

                    Conex1.Open();
                    string SQL;
                     SQL = "select * from pet_crono_vacina order by data_aplicacao, desc_vacina";
                    // id_pet 0 or less lists every pet's vaccines. A positive value selects the
                    // filtered query, for example id_pet 3 returns only that pet's rows.
                    if (id_pet>0) SQL = "select * from pet_crono_vacina where id_pet = @id_pet order by data_aplicacao, desc_vacina";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // @id_pet is bound only when the filtered SQL above was chosen, keeping
                        // text and parameters in step.
                        if (id_pet > 0) Cmd1.Parameters.AddWithValue("id_pet", id_pet);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // data_aplicacao is the only column checked for NULL here; a
                                    // NULL date is passed on as DateTime.MinValue, while ids,
                                    // description and both flags are read directly.
                                    DateTime data_aplicacao = new DateTime();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_aplicacao"))) data_aplicacao = ds1.GetDateTime(ds1.GetOrdinal("data_aplicacao"));
                                    
                                    ListCronoVacina.Add(new ClassPetCronoVacina(
                                        ds1.GetInt32(ds1.GetOrdinal("id_crono_vacina")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_pet")),
                                        ds1.GetString(ds1.GetOrdinal("desc_vacina")),
                                        data_aplicacao, 
                                        ds1.GetBoolean(ds1.GetOrdinal("aplicada")),
                                        ds1.GetBoolean(ds1.GetOrdinal("lancado_venda"))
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
                        e_email.EnviaErro("SelectPetRaca BuscaCronoVacina()" + "\r\n" + "\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show("SelectPetRaca BuscaCronoVacina()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                }
            }

            return ListCronoVacina;
        }

        /// <summary>
        /// Returns the largest id_crono_vacina. MAX yields one row, so the loop body returns on its
        /// first read.
        /// </summary>
        public int BuscaMaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex.Open();
                    string SQL = "";
                    SQL = "SELECT Max(id_crono_vacina) as id_crono_vacina from pet_crono_vacina;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id_crono_vacina"));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                        e_email.EnviaErro("SelectPetCronoVacina - BuscaMaxId()", ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            // The same 0 is returned when no row was read and when the catch ran, so callers
            // cannot tell the two apart from the value.
            return 0;
        }
        /// <summary>
        /// Per-instance helpers: Aux decides whether an error is reported, and e_email sends it.
        /// </summary>
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        EnviaEmailSSL e_email = new EnviaEmailSSL();
    }
}
