/*
 * Reads pet notification records from pet_reg_notific into ClassPetRegNotific objects, either the
 * whole table or the records of one client and pet. Nullable date columns become DateTime.MinValue
 * before construction, so consumers get a non-null value for every date. The connection is opened
 * per call from the given string. Any exception is filtered through Aux.MessagemErrosPostgres
 * before it is emailed and shown in a MessageBox, and the caller then receives whatever rows were
 * collected.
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
    public class SelectPetRegNotific
    {
        public ObservableCollection<ClassPetRegNotific> ListPetRegNotific { get; set; }

        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        private App app = Application.Current as App;

        public async Task<ObservableCollection<ClassPetRegNotific>> BuscaPetRegNotific(string StrConn, int id_clifor, int id_pet)
        {
            // A fresh collection is made on each call and shared through ListPetRegNotific and the
            // return value.
            ListPetRegNotific = new ObservableCollection<ClassPetRegNotific>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The table is read unfiltered only when both ids are zero. If just one is
                    // zero the filter still applies with 0: id_clifor 5 with id_pet 0 returns only
                    // rows whose id_pet is 0.
                    if (id_clifor == 0 && id_pet == 0)
                        SQL = "SELECT * from pet_reg_notific ";
                    else
                        SQL = "SELECT * from pet_reg_notific where id_clifor = @id_clifor and id_pet = @id_pet";
                    
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1 ) )
                    {
                        // Both parameters are bound even for the unfiltered query, which
                        // references neither of them.
                        Cmd1.Parameters.AddWithValue("@id_clifor", id_clifor);
                        Cmd1.Parameters.AddWithValue("@id_pet", id_pet);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // default(DateTime) is DateTime.MinValue, and that value is
                                    // kept when the column is NULL.
                                    DateTime dt_not_vacina = default(DateTime);
                                    DateTime dt_not_racao = default(DateTime);
                                    DateTime dt_not_banho = default(DateTime);
                                    DateTime dt_not_tosa = default(DateTime);

                                    // Each date is checked with IsDBNull first, because
                                    // GetDateTime on a NULL column throws and would end the read
                                    // through the catch.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dt_not_vacina")))
                                        dt_not_vacina = ds1.GetDateTime(ds1.GetOrdinal("dt_not_vacina"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dt_not_racao")))
                                        dt_not_racao = ds1.GetDateTime(ds1.GetOrdinal("dt_not_racao"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dt_not_banho")))
                                        dt_not_banho = ds1.GetDateTime(ds1.GetOrdinal("dt_not_banho"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dt_not_tosa")))
                                        dt_not_tosa = ds1.GetDateTime(ds1.GetOrdinal("dt_not_tosa"));

                                    // The remaining columns, including the string flg_not_vacina,
                                    // are read without NULL checks. A NULL there ends the loop
                                    // through the catch, and the rows gathered so far are
                                    // returned.
                                    ListPetRegNotific.Add(new ClassPetRegNotific
                                    (
                                        ds1.GetInt32(ds1.GetOrdinal("id_notific")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_pet")),
                                        dt_not_vacina,
                                        dt_not_racao,
                                        dt_not_banho,
                                        dt_not_tosa,
                                        ds1.GetString(ds1.GetOrdinal("flg_not_vacina"))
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
                        e_email.EnviaErro("SelectPetNotificacao BuscaPetNotificRacao()\r\n\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show( "SelectPetNotificacao BuscaPetNotificRacao()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        
                    }
                }
            }
            return ListPetRegNotific;
                        
        }

       

    }
}
