/*
 * Fetches the insc_estadual and uf rows stored for one id_clifor, and reports the highest id in
 * clifor_insc_estadual. When SharedVariables.apps.VersaoWeb is set, the list method delegates to a
 * web-service helper and never touches the database; otherwise it queries PostgreSQL directly.
 * Errors that Aux.MessagemErrosPostgres does not handle are emailed and shown in a message box.
 */
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NpgsqlTypes;
using System.Windows;
using EvreVik.ViewModel;
using EvreVik.Email;
using EvreVik.classWebServiceRestFull;

namespace EvreVik.Selects
{
    public class SelectInscEstadual
    {
        private App app = (App)Application.Current;
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        public ObservableCollection<classInscEstadual> ListInscEstadual { get; set; }

        public async Task<ObservableCollection<classInscEstadual>> ListaInscEstadual(string StrConn, int id_clifor)
        {
            ListInscEstadual = new ObservableCollection<classInscEstadual>();

            // In web mode StrConn is ignored and id_clifor is passed as a string. The collection
            // created above is replaced by whatever the helper returns.
            if (SharedVariables.apps.VersaoWeb)
            {
                //METODO WEB
                classWebInscEstadualAux w_web = new classWebInscEstadualAux();
                ListInscEstadual =  await w_web.ListaInscEstadual(id_clifor.ToString());
                return ListInscEstadual;
            }

            //LOCAL DESKTOP
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    string SQL;
                    // Rows are sorted by uf. All four columns are read without NULL guards, so a
                    // NULL ends the loop in the catch with the rows read so far.
                    SQL = "SELECT * from clifor_insc_estadual where id_clifor =@id_clifor order by uf;";
                    Conex1.Open();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListInscEstadual.Add(new classInscEstadual(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetString(ds1.GetOrdinal("insc_estadual")),
                                        ds1.GetString(ds1.GetOrdinal("uf"))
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
                        email.EnviaErro("SelectInscEstadual - ListaInscEstadual()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
                // Returned inside the using block after the catch, so the connection is disposed
                // on both the success path and the failure path.
                return ListInscEstadual;
            }
        }        

        /// <summary>
        /// Synchronous, unlike the list method. max() yields exactly one row, so the loop body runs
        /// at most once and returns that id directly. On an empty table max(id) is NULL, GetInt32
        /// throws, the catch runs, and the method returns 0.
        /// </summary>
        public int SolicitaMaxId(string StrConn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    string SQL;
                    SQL = "SELECT Max(id) as id from clifor_insc_estadual;";
                    Conex1.Open();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectInscEstadual - SolicitaMaxId()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }

                }
                return 0;
            }
        }

    }
}
