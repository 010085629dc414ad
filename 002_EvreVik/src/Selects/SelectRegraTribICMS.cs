/*
 * Loads the whole ICMS tax-rule table as classRegraICMS objects, from the web service when
 * SharedVariables.apps.VersaoWeb is set and otherwise straight from PostgreSQL. ListaRegraTrib
 * gives ListRegraTrib a new empty collection first, then fills or replaces it and returns it. In
 * database mode errors are not thrown: their text goes to ERRO and the console, and the caller
 * gets whatever rows were read before the failure.
 */
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectRegraTribICMS
    {
        /// <summary>
        /// Each call points this at a new collection, so a collection returned by an earlier call
        /// is not changed by later calls.
        /// </summary>
        public ObservableCollection<classRegraICMS> ListRegraTrib { get; set; }

        /// <summary>
        /// Only the database branch writes the exception text here, and nothing in this class
        /// resets it.
        /// </summary>
        public string ERRO;

        App app = System.Windows.Application.Current as App;

        EvreVik.classWebServiceRestFull.classWebCentralImposto wImposto = new classWebServiceRestFull.classWebCentralImposto();



        public SelectRegraTribICMS()
        {

        }

        /// <summary>
        /// The only await is in the web branch, so the database branch runs synchronously on the
        /// caller's thread, because Open and ExecuteReader are blocking calls.
        /// </summary>
        public async Task<ObservableCollection<classRegraICMS>> ListaRegraTrib(string StrConn)
        {
            ListRegraTrib = new ObservableCollection<classRegraICMS>();

            if (SharedVariables.apps.VersaoWeb)
            {
                // Exceptions from the web call are not caught here and reach the awaiting caller.
                ListRegraTrib = await wImposto.ListaRegraTrib();

                return ListRegraTrib;
            }
            else
            { 
                // The return sits inside the using block, so the connection is disposed on both
                // the normal path and the error path.
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();
                        string SQL = "";

                        SQL = "select * from regra_trib_icms";


                        using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                        {
                            using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {

                                        // Arguments follow the constructor's order: id as a 16-bit
                                        // integer, then campo, descricao and eleven CST columns
                                        // from _00 to _90, all as strings; a null or differently
                                        // typed value makes a getter throw, which ends the loop.
                                        ListRegraTrib.Add(new classRegraICMS(
                                        ds1.GetInt16(ds1.GetOrdinal("id")),
                                        ds1.GetString(ds1.GetOrdinal("campo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetString(ds1.GetOrdinal("_00")),
                                        ds1.GetString(ds1.GetOrdinal("_10")),
                                        ds1.GetString(ds1.GetOrdinal("_20")),
                                        ds1.GetString(ds1.GetOrdinal("_30")),
                                        ds1.GetString(ds1.GetOrdinal("_40")),
                                        ds1.GetString(ds1.GetOrdinal("_41")),
                                        ds1.GetString(ds1.GetOrdinal("_50")),
                                        ds1.GetString(ds1.GetOrdinal("_51")),
                                        ds1.GetString(ds1.GetOrdinal("_60")),
                                        ds1.GetString(ds1.GetOrdinal("_70")),
                                        ds1.GetString(ds1.GetOrdinal("_90"))));



                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure partway through the rows leaves the ones already added, so a
                        // non-empty result does not mean the read succeeded.
                        ERRO = ex.ToString();
                        Console.WriteLine(ex.ToString());
                    }

                    return ListRegraTrib;


                } // fim da conexao
            }

           
        }
    }
}
