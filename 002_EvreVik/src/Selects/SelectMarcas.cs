/*
 * Loads product brands and the highest brand id, either from a web service when
 * SharedVariables.apps.VersaoWeb is set or from the PostgreSQL table produto_marcas through the
 * given connection string. ListaMarcas fills and returns the ListMarcas property, while
 * SelectMaxID returns one integer. Database errors are reported through EnviaErro instead of being
 * thrown. In web mode the connection string is not used.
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
    public class SelectMarcas
    {
        private App app = System.Windows.Application.Current as App;
        EnviaEmailSSL email = new EnviaEmailSSL();
        classWebServiceRestFull.classWebProdMarcas w_web = new classWebServiceRestFull.classWebProdMarcas();
        public ObservableCollection<classMarca> ListMarcas { get; set; }

        public async Task<ObservableCollection<classMarca>> ListaMarcas(string StrCnn)
        {
            // The web branch returns before the try block, so an exception from the web call
            // reaches the caller instead of being reported by email.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListMarcas = new ObservableCollection<classMarca>();
                ListMarcas = await w_web.ListaMarcas();
                return ListMarcas;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    using (var Cmd1 = new NpgsqlCommand("SELECT * from produto_marcas order by marca", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // ListMarcas is replaced whenever the query runs, so with no rows the
                            // caller gets an empty list. After an error before that, the caller gets
                            // whatever it held before, which is null if no earlier call set it.
                            ListMarcas = new ObservableCollection<classMarca>();
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // GetString throws on a NULL marca, so the catch runs and the
                                    // caller gets only the rows read before that one.
                                    ListMarcas.Add(new classMarca(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetString(ds1.GetOrdinal("marca"))
                                    ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown, so callers learn of a failure only from the
                    // returned list.
                    email.EnviaErro("SelectMarcas ListaMarcas()", ex.ToString());
                }
            }
            return ListMarcas;
        }

        public async Task<int> SelectMaxID(string StrCnn)
        {
            int id = 0;
            if (SharedVariables.apps.VersaoWeb)
            {
                return await w_web.SelectMaxID();
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    using (var Cmd1 = new NpgsqlCommand("SELECT max(id) as id from produto_marcas", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // max(id) always yields one row, and on an empty table its value is
                            // NULL. GetInt32 then throws, so the catch sends an error email and
                            // the method returns 0.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    id = ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    email.EnviaErro("Marca - SelectMaxID()", "Marca - SelectMaxID()\r\n\r\n" + ex.ToString());
                    // Any failure yields 0, the same value the method starts with.
                    id = 0;
                }
            }

            return id;
        }
    }
}
