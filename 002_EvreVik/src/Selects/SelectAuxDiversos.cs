/*
 * Reads auxiliary lookup values for the application: the sector list, the highest product id, the
 * highest supplier-product and client-product ids, and whether product codes are structured. Each
 * async method checks SharedVariables.apps.VersaoWeb first. When it is set, a matching classWeb
 * object answers. Otherwise a new Npgsql connection is opened from the passed string, one query
 * runs, and its reader is consumed synchronously. On the database path, errors are caught, and
 * only when Aux.MessagemErrosPostgres returns false are they sent through e_email.EnviaErro and
 * shown in a MessageBox.
 */
using EvreVik.classWebServiceRestFull;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using EvreVik.Email;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectAuxDiversos
    {
        /// <summary>
        /// Used only in the catch blocks, together with Aux, to report errors that
        /// Aux.MessagemErrosPostgres does not take care of.
        /// </summary>
        private EnviaEmailSSL e_email = new EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();


        /// <summary>
        /// Set and returned by ListaSetor. On the database path it becomes a new empty collection
        /// only after Open succeeds, so a failure at Open returns the previous call's list, or null
        /// on the first call.
        /// </summary>
        public ObservableCollection<classSetor> ListSetor { get; set; }
        public ObservableCollection<classConfigSistema> ConfigSitema { get; set; }

        public async System.Threading.Tasks.Task<ObservableCollection<classSetor>> ListaSetor(string StrCnn)
        {
            classWebSetores w_web = new classWebSetores();

            // In web mode the service result replaces the list, so the empty collection created
            // just before is discarded.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListSetor = new ObservableCollection<classSetor>();

                ListSetor = await w_web.ListaSetor();

                return ListSetor;
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();
                        // The filter id_setor > -1 leaves out negative ids, and rows come sorted
                        // by sector name.
                        string SQL = "select * from empresa_setores where id_setor > -1 order by setor";
                        ListSetor = new ObservableCollection<classSetor>();

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                            {

                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // The id is read as a 16-bit integer and widened to int.
                                        // setor is read with no null check.
                                        this.ListSetor.Add(new classSetor((int)ds1.GetInt16(ds1.GetOrdinal("id_setor")), ds1.GetString(ds1.GetOrdinal("setor"))));
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // After a reported or handled error the method falls through and returns
                        // whatever ListSetor holds, which may be partly filled.
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
							e_email.EnviaErro("SelectAuxDiversos ListaSetor()", ex.ToString());
                            MessageBox.Show("SelectAuxDiversos ListaSetor()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
            return ListSetor;
        }

        public async System.Threading.Tasks.Task<int> MaxIdProd(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebProduto wProduto = new classWebProduto();
                return await wProduto.SelectMaxID();               
            }    
            else
            {
                int MaxIdProd = 0;

                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();
                        // MAX over an empty table yields one row holding NULL rather than zero
                        // rows, which is why the reader below checks for null.
                        string SQL = "Select max(id_prod) as id_prod from produto_cad ";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                            {

                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // If produto_cad is empty, max gives NULL and the result
                                        // is 0. With ids 3, 7 and 12 the result is 12.
                                        if (ds1.IsDBNull(ds1.GetOrdinal("id_prod"))) MaxIdProd = 0;
                                        else MaxIdProd = ds1.GetInt32(ds1.GetOrdinal("id_prod"));
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            e_email.EnviaErro("SelectAuxDiversos MaxIdProd()", ex.ToString());
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }

                // The result is 0 both for an empty table and after a caught error.
                return MaxIdProd;
            }
        }

        public async System.Threading.Tasks.Task<int> MaxIdProdForn(string StrCnn)
        {
            // This starting value is what the method returns on a NULL max or a caught error.
            int MaxIdProd = 0;

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebProdFornecedor w_web = new classWebProdFornecedor();
                return await w_web.SelectMaxID();              
            }    
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();
                        string SQL = "Select max(id) as id from produto_fornecedor ";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // A NULL max leaves the initial 0 in place rather than
                                        // assigning it explicitly.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("id")))
                                        {
                                            MaxIdProd = ds1.GetInt32(ds1.GetOrdinal("id"));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            e_email.EnviaErro("SelectAuxDiversos MaxIdProdForn()", ex.ToString());
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }

                return MaxIdProd;
            }
        }

        public async System.Threading.Tasks.Task<int> MaxIdProdCliente(string StrCnn)
        {
            int MaxIdProd = 0;

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebProdCliente w_web = new classWebProdCliente();
                return await w_web.SelectMaxID();                
            }
            // There is no else: the web branch returns early. This try also wraps creating and
            // disposing the connection, so failures there are caught too.
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    Conex1.Open();
                    string SQL = "Select max(id) as id from produto_cliente";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id")))
                                    {
                                        MaxIdProd = ds1.GetInt32(ds1.GetOrdinal("id"));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("SelectAuxDiversos MaxIdProdCliente()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
            }
            

            // Returns 0 for an empty produto_cliente or after a caught error.
            return MaxIdProd;
        }

        /// <summary>
        /// Synchronous and database-only, with no VersaoWeb branch.
        /// </summary>
        public bool BuscaTipoDeCodigoProd(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Counts product groups with id_grupo > 0, split by usarnroserie: nao_seq
                    // counts those set to false and sequencial those set to true. The flag is true
                    // only when the false groups outnumber the true ones. For example, 5 false and
                    // 3 true gives true, while 3 and 3 gives false.
                    string SQL = "select (case WHEN nao_seq > sequencial THEN true else false END) as codigo_estruturado " +
                                 "from (select count(pg.usarnroserie) as nao_seq, " +
                                       "(select count(pg.usarnroserie) " +
                                        "from produto_grupo pg " +
                                        "where pg.id_grupo > 0 " +
                                        "and pg.usarnroserie = true) as sequencial " +
                                  "from produto_grupo pg " +
                                  "where pg.id_grupo > 0 and pg.usarnroserie = false) as AA";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {

                            // The aggregate query yields a single row, so the first Read returns
                            // the flag directly.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetBoolean(ds1.GetOrdinal("codigo_estruturado"));
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectAuxDiversos BuscaTipoDeCodigoProd()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            // Reached after a caught error.
            return false;
        }

    }
}
