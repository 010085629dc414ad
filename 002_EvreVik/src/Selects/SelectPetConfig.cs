/*
 * Loads the pet settings row from pet_configuracoes through Npgsql and wraps it in a
 * ClassPetConfig. The result goes into an ObservableCollection that is both stored in
 * ListConfigPet and returned. NULL group ids are turned into 0 while the row is read. If no row is
 * added, whether because the table is empty or because the read failed, a default row is inserted
 * and the same defaults are added to the list. Errors go first to Aux.MessagemErrosPostgres; only
 * when it returns false are they emailed and shown in a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectPetConfig
    {

        public ObservableCollection<ClassPetConfig> ListConfigPet { get; set; }
        public async Task<ObservableCollection<ClassPetConfig>> BuscaConfigPet(string StrConn)
        {
            // A new collection is built on every call, so ListConfigPet points at the latest load
            // and collections returned earlier are left as they were.
            ListConfigPet = new ObservableCollection<ClassPetConfig>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {

                    Conex1.Open();
                    string SQL;
                    // limit 1 keeps the result to at most one row, so the loop below adds at most
                    // one item even if the table holds more.
                    SQL = "select * from pet_configuracoes limit 1"; 

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Each of the four group ids is read only when it is not NULL
                                    // and otherwise stays 0; for example, a NULL id_grupo_vacina
                                    // is passed on as 0. id_config and dias_notificar are read
                                    // without this check.
                                    int id_grupo_racao = 0; if (!ds1.IsDBNull(ds1.GetOrdinal("id_grupo_racao"))) id_grupo_racao = ds1.GetInt32(ds1.GetOrdinal("id_grupo_racao"));
                                    int id_grupo_vacina = 0; if (!ds1.IsDBNull(ds1.GetOrdinal("id_grupo_vacina"))) id_grupo_vacina = ds1.GetInt32(ds1.GetOrdinal("id_grupo_vacina"));
                                    int id_grupo_banho = 0; if (!ds1.IsDBNull(ds1.GetOrdinal("id_grupo_banho"))) id_grupo_banho = ds1.GetInt32(ds1.GetOrdinal("id_grupo_banho"));
                                    int id_grupo_tosa = 0; if (!ds1.IsDBNull(ds1.GetOrdinal("id_grupo_tosa"))) id_grupo_tosa = ds1.GetInt32(ds1.GetOrdinal("id_grupo_tosa"));
  
 
                                    ListConfigPet.Add(new ClassPetConfig(
                                        ds1.GetInt32(ds1.GetOrdinal("id_config")), 
                                        id_grupo_racao, 
                                        id_grupo_vacina, 
                                        id_grupo_banho, 
                                        id_grupo_tosa, 
                                        ds1.GetInt32(ds1.GetOrdinal("dias_notificar"))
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
                        e_email.EnviaErro("SelectPetConfig BuscaRacaPet()" + "\r\n" + "\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show("SelectPetConfig BuscaRacaPet()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                }
            }

            // This runs both when the table had no row and when the catch ran before a row was
            // added. The insert uses SharedVariables.apps.StrConn, not StrConn, and the list gets
            // the same values: id 1, all groups 0, dias_notificar 3.
            if (ListConfigPet == null || ListConfigPet.Count == 0)
            {
                await sql.ExcSql(SharedVariables.apps.StrConn, "insert into pet_configuracoes (id_config, dias_notificar) values ('1', '3');");
                ListConfigPet.Add(new ClassPetConfig(1,0,0,0,0,3));
            }

            return ListConfigPet;

        }
        /// <summary>
        /// These helpers are created with each instance: Aux checks errors, e_email mails them, and
        /// sql runs the default-row insert.
        /// </summary>
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        Email.EnviaEmailSSL e_email = new EnviaEmailSSL();
        global::ViewModel.ClassUpdate sql = new global::ViewModel.ClassUpdate();
    }
}
