/*
 * Reads every row of nfe_xml_baixar, ordered by razao_social, into ListInfoXmlBaixar as
 * ClassListInfoXmlBaixar objects and returns that collection. Each row supplies id, cnpj, chave,
 * razao_social, digval, nprotoc and csit_nfe, and every one of them is read as a non-null value.
 * Any exception is caught. Aux.MessagemErrosPostgres decides first, and when it returns false the
 * error is emailed and shown in a message box prefixed with the method name.
 */
using EvreVik.Email;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectInfoXmlBaixar
    {
        public ObservableCollection<ClassListInfoXmlBaixar> ListInfoXmlBaixar { get; set; }

        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        public async System.Threading.Tasks.Task<ObservableCollection<ClassListInfoXmlBaixar>> BuscaInfoXmlBaixar(string StrCnn)
        {
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select * from nfe_xml_baixar order by razao_social";


                    // The collection is replaced only after the connection opens. A failed Open
                    // therefore returns the collection from an earlier call, or null on a fresh
                    // instance, while a failure mid-read returns the rows added so far.
                    ListInfoXmlBaixar = new ObservableCollection<ClassListInfoXmlBaixar>();


                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The arguments are positional, so this order must match the
                                    // constructor's parameters; swapping two string columns would
                                    // compile and silently mix up the fields.
                                    ListInfoXmlBaixar.Add(new ClassListInfoXmlBaixar(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetString(ds1.GetOrdinal("cnpj")),
                                        ds1.GetString(ds1.GetOrdinal("chave")),
                                        ds1.GetString(ds1.GetOrdinal("razao_social")),
                                        ds1.GetString(ds1.GetOrdinal("digval")),
                                        ds1.GetString(ds1.GetOrdinal("nprotoc")),
                                        ds1.GetInt32(ds1.GetOrdinal("csit_nfe"))));

                                }
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectInfoXmlBaixar BuscaInfoXmlBaixar()", ex.ToString());
                        MessageBox.Show("SelectInfoXmlBaixar BuscaInfoXmlBaixar()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }

            return ListInfoXmlBaixar;
        }
    }
}
