/*
 * Reads and updates the link between representatives and their clients. ListaClienteRepresentante
 * and RepresentanteDoCliente return commission rows from cad_comissao_rep: from
 * classWebRepresentante when SharedVariables.apps.VersaoWeb is set, and from PostgreSQL otherwise.
 * MaxId gives the highest cad_comissao_rep id, and SetRepresentanteNoCliente writes a
 * representative onto a clifor row. Offline methods open their own connection. On failure they
 * write the exception to the console only when Aux.MessagemErrosPostgres returns false, then
 * return the partial result, 0 or false.
 */
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.classWebServiceRestFull;

namespace EvreVik.Selects
{
    public class SelectClienteRepresentante
    {
        /// <summary>
        /// Public fields; each is replaced with a new collection by every call of the matching
        /// method and is also returned by it.
        /// </summary>
        public ObservableCollection<classClienteRepresentante> ListClienteRepresentante;
        public ObservableCollection<classRepresentanteDoCliente> ListRepresentanteDoCliente;

        /// <summary>
        /// The string id is compared with r.id_representante in SQL. Rows join clifor on the client
        /// id, so each entry carries the client's cnpj_cpf and razaosocial plus the commission,
        /// sorted by client name.
        /// </summary>
        public async Task<ObservableCollection<classClienteRepresentante>> ListaClienteRepresentante(string StrCnn, string id_representante)
        {
            ListClienteRepresentante = new ObservableCollection<classClienteRepresentante>();

            // In web mode the collection created above is replaced by the service's result and the
            // database is not touched.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListClienteRepresentante = await wRep.ListaClienteRepresentante(id_representante);
                return ListClienteRepresentante;
            }
            else 
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {

                    try
                    {
                        Conex1.Open();

                            string SQL = "select r.id, r.id_representante, c.id_clifor, c.cnpj_cpf, c.razaosocial, r.comissao from cad_comissao_rep r, clifor c " +
                                         "where c.id_clifor = r.id_clifor and r.id_representante = @id_representante order by razaosocial;";

                            using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                            {
                                // Sent with unknown type so PostgreSQL converts the text to the
                                // column's type; a null id is sent as an empty string.
                                Cmd1.Parameters.Add(new NpgsqlParameter("@id_representante", NpgsqlDbType.Unknown) { Value = id_representante ?? "" });

                                using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                                {
                                    if (ds1.HasRows)
                                    {
                                        while (ds1.Read())
                                        {
                                            ListClienteRepresentante.Add(new classClienteRepresentante(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_representante")),
                                                ds1.GetInt32(ds1.GetOrdinal("id_clifor")), ds1.GetString(ds1.GetOrdinal("cnpj_cpf")), ds1.GetString(ds1.GetOrdinal("razaosocial")), ds1.GetDecimal(ds1.GetOrdinal("comissao"))));
                                        }

                                    }
                                }
                            }

                    }
                    catch (Exception ex)
                    {
                        if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }

                return ListClienteRepresentante;
            }
        }

        /// <summary>
        /// Looks up the commission row for one representative and client pair. clifor is joined on
        /// r.id_representante, so razaosocial, repre_dia_vcto and repre_dia_fechamento come from
        /// the representative's own clifor row, not the client's.
        /// </summary>
        public async Task<ObservableCollection<classRepresentanteDoCliente>> RepresentanteDoCliente(string StrCnn, string id_clifor, string id_representante)
        {
            ListRepresentanteDoCliente = new ObservableCollection<classRepresentanteDoCliente>();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListRepresentanteDoCliente = await wRep.RepresentanteDoCliente(id_clifor, id_representante);
                return ListRepresentanteDoCliente;
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {

                    try
                    {
                        Conex1.Open();

                            string SQL = "select r.id, c.razaosocial, r.comissao, c.repre_dia_vcto, c.repre_dia_fechamento from  clifor c, cad_comissao_rep r where r.id_representante = c.id_clifor and r.id_representante = @id_representante" +
                                " and r.id_clifor = @id_clifor;";

                            using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                            {
                                Cmd1.Parameters.Add(new NpgsqlParameter("@id_representante", NpgsqlDbType.Unknown) { Value = id_representante ?? "" });
                                Cmd1.Parameters.Add(new NpgsqlParameter("@id_clifor", NpgsqlDbType.Unknown) { Value = id_clifor ?? "" });

                                using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                                {
                                    if (ds1.HasRows)
                                    {
                                        while (ds1.Read())
                                        {
                                            // repre_dia_vcto and repre_dia_fechamento are read
                                            // with GetInt32 without null checks; a NULL there
                                            // throws into the catch, and the method returns the
                                            // rows collected so far.
                                            ListRepresentanteDoCliente.Add(new classRepresentanteDoCliente(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                ds1.GetString(ds1.GetOrdinal("razaosocial")), ds1.GetDecimal(ds1.GetOrdinal("comissao")), ds1.GetInt32(ds1.GetOrdinal("repre_dia_vcto")),
                                                ds1.GetInt32(ds1.GetOrdinal("repre_dia_fechamento"))));
                                        }
                                    }
                                }
                            }
                    }
                    catch (Exception ex)
                    {
                        if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }

                return ListRepresentanteDoCliente;
            }
        }

        /// <summary>
        /// Synchronous, unlike the lookups above. Returns the id from the first row read; any
        /// exception during open or read is handled in the catch, and the method then falls through
        /// to return 0.
        /// </summary>
        public int MaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                        string SQL = "select max(id) as id from cad_comissao_rep;";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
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
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Assigns id_representante on the clifor row with the given id_clifor. It returns true
        /// once ExecuteNonQuery completes without throwing, whatever the number of rows affected,
        /// so it is true even when no clifor has that id. It returns false only after an exception.
        /// </summary>
        public bool SetRepresentanteNoCliente(string StrCnn, int id_representante, int id_clifor)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                        string SQL = "update clifor set id_representante ='" + id_representante.ToString() +
                            "' where id_clifor ='" + id_clifor.ToString() + "';";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            Cmd1.ExecuteNonQuery();
                            return true;
                        }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        Console.WriteLine(ex.ToString());

                    }

                }
                return false;

            }
        }

        App app = Application.Current as App;
        /// <summary>
        /// Declared after the methods but initialised with the instance like any field initialiser,
        /// so the catch blocks above can use it.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Web client used by both lookups when VersaoWeb is set.
        /// </summary>
        classWebRepresentante wRep = new classWebRepresentante();
    }
}
