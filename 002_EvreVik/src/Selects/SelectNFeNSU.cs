/*
 * Reads the rows of nfe_cont_nsu, each with ultimo_nsu and data, into ListNSU as ClassUltimoNSU
 * objects and returns the collection. The query has no filter and no ORDER BY, so the rows arrive
 * in whatever order the database returns them. Errors go to Aux.MessagemErrosPostgres first, then
 * to email and a message box when it returns false.
 */
using EvreVik.Email;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectNFeNSU
    {
        public ObservableCollection<ClassUltimoNSU> ListNSU { get; set; }

        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        public async System.Threading.Tasks.Task<ObservableCollection<ClassUltimoNSU>> BuscaNSU(string StrCnn)
        {
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select * from nfe_cont_nsu";

                    // The list is replaced only once the connection is open. An earlier failure
                    // returns the previous value, which is null on a fresh instance.
                    ListNSU = new ObservableCollection<ClassUltimoNSU>();


                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListNSU.Add(new ClassUltimoNSU(
                                        ds1.GetInt32(ds1.GetOrdinal("ultimo_nsu")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data"))));

                                }
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNFeNSU BuscaNSU()", ex.ToString());
                        MessageBox.Show("SelectNFeNSU BuscaNSU()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }

            return ListNSU;
        }
    }
}
