/*
 * Reads the delivery-type addresses stored for one NF-e, either through a web service when
 * SharedVariables.apps.VersaoWeb is set or from the PostgreSQL table nfe_end_entrega. The single
 * method replaces ListEndEntrega with a new collection, fills it, and returns it. Database errors
 * are only reported by e-mail when Aux.MessagemErrosPostgres does not handle them, with no message
 * box, and the caller gets the rows read so far.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectEndEntrega
    {
        App app = Application.Current as App;
        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Web-mode data source; it receives id_nfe and tipo unchanged.
        /// </summary>
        classWebServiceRestFull.classWebAuxNFeEnderecos wEnd = new classWebServiceRestFull.classWebAuxNFeEnderecos();

        #region Propriedade
        public ObservableCollection<classEndEntrega> ListEndEntrega { get; set; }
       
        #endregion

        #region Métodos
        /// <summary>
        /// Returns the address rows of the given type for one NF-e id, which arrives as a string.
        /// </summary>
        public async Task<ObservableCollection<classEndEntrega>> ListaEndEntrega(string StrCnn, string id_nfe, string tipo)
        {
            ListEndEntrega = new ObservableCollection<classEndEntrega>();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListEndEntrega = await wEnd.ListaEndEntrega(id_nfe, tipo);

                return ListEndEntrega;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "";

                    // id_nfe is cast to integer inside PostgreSQL. A non-numeric string such as
                    // "12a" makes the query fail, which ends in the catch and returns an empty
                    // list.
                    SQL = "SELECT * from nfe_end_entrega where id_nfe = CAST(@id_nfe AS integer) and tipo = @tipo";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // A null id_nfe or tipo is sent as DBNull. Under SQL rules, "= NULL" is
                        // never true, so the query returns no rows.
                        Cmd1.Parameters.AddWithValue("id_nfe", (object)id_nfe ?? DBNull.Value);
                        Cmd1.Parameters.AddWithValue("tipo", (object)tipo ?? DBNull.Value);

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string complemento = "";
                                    // complemento is optional and becomes "" when null. The other
                                    // text columns are read without null checks.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("complemento"))) complemento = ds1.GetString(ds1.GetOrdinal("complemento"));

                                    // c_municipio is stored as an integer but passed as a string,
                                    // so leading zeros are not kept (for example, 0123 becomes
                                    // "123").
                                    ListEndEntrega.Add(new classEndEntrega(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                            ds1.GetInt32(ds1.GetOrdinal("id_nfe")),
                                                                            ds1.GetString(ds1.GetOrdinal("cnpj_cpf")),
                                                                            ds1.GetString(ds1.GetOrdinal("logradouro")),
                                                                            ds1.GetString(ds1.GetOrdinal("numero")),
                                                                            complemento,
                                                                            ds1.GetString(ds1.GetOrdinal("bairro")),
                                                                            ds1.GetInt32(ds1.GetOrdinal("c_municipio")).ToString(),
                                                                            ds1.GetString(ds1.GetOrdinal("x_municipio")),
                                                                            ds1.GetString(ds1.GetOrdinal("uf"))));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Unlike the other select classes, this path shows no MessageBox; unhandled
                    // errors are only sent through EnviaErro.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEndEntrega - ListaEndEntrega()", ex.ToString());
                    }
                }
            }

            // Reached in both the success and the error case, because the catch does not return.
            return ListEndEntrega;
        }

        #endregion
    }
}
