/*
 * Reads pet bath and grooming schedule rows from pet_crono_banho_tosa into ClassPetCronoBanhoTosa
 * items, either for one pet or for all, ordered by service date and then description. BuscaMaxId
 * separately fetches the highest id_banho_tosa and returns 0 when nothing is read or an error is
 * caught. Each method opens its own connection per call. Both share one error path:
 * Aux.MessagemErrosPostgres is consulted, and only when it returns false is the error emailed,
 * with the list query also showing a message box and BuscaMaxId writing to the console.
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
    public class SelectPetCronoBanhoTosa
    {

        public ObservableCollection<ClassPetCronoBanhoTosa> ListCronoBanhoTosa { get; set; }
        public async Task<ObservableCollection<ClassPetCronoBanhoTosa>> BuscaCronoBanhoTosa(string StrConn, int id_pet)
        {
            // The collection is replaced on every call, so after a caught error the caller gets
            // whatever rows were added before it, possibly none.
            ListCronoBanhoTosa = new ObservableCollection<ClassPetCronoBanhoTosa>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {

                    Conex1.Open();
                    string SQL;
                     SQL = "select * from pet_crono_banho_tosa order by data_servico, desc_servico";
                    // An id_pet of 0 or less keeps the query over every pet. A positive id swaps
                    // in the filtered query, so id_pet 7 returns only that pet's services.
                    if (id_pet>0) SQL = "select * from pet_crono_banho_tosa where id_pet = @id_pet order by data_servico, desc_servico";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The parameter is added under the same condition that chose the filtered
                        // SQL, so @id_pet is bound exactly when the text uses it.
                        if (id_pet > 0) Cmd1.Parameters.AddWithValue("id_pet", id_pet);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    
                                    // Only id_grupo and data_servico are checked for NULL: a NULL
                                    // group becomes 0 and a NULL date becomes DateTime.MinValue.
                                    // The other columns are read directly.
                                    int id_grupo = 0; if (!ds1.IsDBNull(ds1.GetOrdinal("id_grupo"))) id_grupo = ds1.GetInt32(ds1.GetOrdinal("id_grupo"));
                                    DateTime data_servico = new DateTime();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_servico"))) data_servico = ds1.GetDateTime(ds1.GetOrdinal("data_servico"));

                                    ListCronoBanhoTosa.Add(new ClassPetCronoBanhoTosa(
                                        ds1.GetInt32(ds1.GetOrdinal("id_banho_tosa")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        id_grupo,
                                        ds1.GetInt32(ds1.GetOrdinal("id_pet")),
                                        ds1.GetString(ds1.GetOrdinal("desc_servico")),
                                        data_servico,
                                        ds1.GetBoolean(ds1.GetOrdinal("servi_realizado")),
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
                        e_email.EnviaErro("SelectPetCronoBanhoTosa BuscaRacaPet()", ex.ToString());
                        MessageBox.Show("SelectPetCronoBanhoTosa BuscaRacaPet()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                }
            }

            return ListCronoBanhoTosa;
        }


        /// <summary>
        /// Returns the largest id_banho_tosa in the table. The aggregate query yields a single row,
        /// so the loop body returns on its first read.
        /// </summary>
        public int BuscaMaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex.Open();
                    string SQL = "";
                    SQL = "SELECT Max(id_banho_tosa) as id_banho_tosa from pet_crono_banho_tosa;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id_banho_tosa"));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                        e_email.EnviaErro("SelectPetCronoBanhoTosa - BuscaMaxId()", ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            // This is reached when no row was read or an exception was caught, so 0 covers both
            // the no-result case and the failure case.
            return 0;
        }

        /// <summary>
        /// These helpers are created with each instance: Aux decides whether an error is reported,
        /// and e_email sends the report.
        /// </summary>
        App app = Application.Current as App;
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
