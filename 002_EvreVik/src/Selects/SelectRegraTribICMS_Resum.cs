/*
 * Loads a two-field summary of the ICMS rule table, made of campo and the rule text for one CST,
 * as classRegraICMsResumida objects. The data comes from a web service when
 * SharedVariables.apps.VersaoWeb is set, otherwise from PostgreSQL. In database mode the CST
 * chooses which column is read, and failures are recorded in ERRO and the console rather than
 * thrown.
 */
using EvreVik.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Npgsql;
using System.Data;

namespace EvreVik.Selects
{
    public class SelectRegraTribICMS_Resum
    {
        public ObservableCollection<classRegraICMsResumida> ListRegraTrib { get; set; }

        public string ERRO;

        App app = System.Windows.Application.Current as App;


        public SelectRegraTribICMS_Resum()
        {

        }

        /// <summary>
        /// The collection is created only after the connection opens. A failure before that,
        /// including a null CST, returns the previous call's ListRegraTrib, or null on a new
        /// instance.
        /// </summary>
        public async Task<ObservableCollection<classRegraICMsResumida>> ListaRegraTrib(string StrConn, string CST)
        {
            if (SharedVariables.apps.VersaoWeb)
            {

                EvreVik.classWebServiceRestFull.classWebRegraICMsResumida webAx = new classWebServiceRestFull.classWebRegraICMsResumida();
                ListRegraTrib = new ObservableCollection<classRegraICMsResumida>();

                ListRegraTrib = await webAx.ListaRegraTrib(CST);
                return ListRegraTrib;

             }
            else
            {
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();
                        string SQL = "";

                        // For CST "20" this builds select campo, ("_20") as regra from
                        // regra_trib_icms. Doubling any double quote keeps the whole value inside
                        // one quoted identifier, and quoted names must match the column's case
                        // exactly.
                        if (CST.Equals("")) SQL = "select * from regra_trib_icms"; else SQL = "select campo, (\"_" + CST.Replace("\"", "\"\"") + "\") as regra from regra_trib_icms";

                        ListRegraTrib = new ObservableCollection<classRegraICMsResumida>();

                        using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                        {
                            using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {

                                        // The row is located through the alias regra, so whichever
                                        // column the CST chose is read under that single name.
                                        ListRegraTrib.Add(new classRegraICMsResumida(
                                        ds1.GetString(ds1.GetOrdinal("campo")),
                                        ds1.GetString(ds1.GetOrdinal("regra"))));

                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rows added before an exception stay in the returned collection.
                        ERRO = ex.ToString();
                        Console.WriteLine(ex.ToString());
                    }

                    return ListRegraTrib;


                } // fim da conexao
            }

           
        }
    }
}
