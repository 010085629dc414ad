/*
 * Reads outsourcing billing data from PostgreSQL through Npgsql: client contracts with their
 * colour and mono franchise terms, per-printer counter readings for a month and year, per-group
 * usage totals with overage charges, the active printer groups, the highest ids of three tables,
 * the years that have readings, and whether a client already has readings for a period. Each
 * public method opens its own connection from the connection string it is given, runs one query,
 * maps the rows into view-model objects and disposes the connection before returning. The only
 * state kept between calls is the four collection properties, which the list-returning methods
 * replace on every call. Failures go through the same path: Aux.MessagemErrosPostgres is asked
 * first, and only when it returns false is the error emailed and shown in a message box. None of
 * the methods contains an await, so each query runs entirely on the calling thread before its task
 * completes.
 */
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Npgsql;

namespace EvreVik.Selects
{
    public class SelectOutsourcing
    {
        /// <summary>
        /// Holds the contract rows from the latest BuscaClientes call; the method assigns a new
        /// instance each time, so a collection obtained from an earlier call is left as it was and
        /// does not see later loads.
        /// </summary>
        public ObservableCollection<ClassOutsourcing> ListOutPedido { get; set; }
        public ObservableCollection<ClassOutsourcingImp> ListOutImpress { get; set; }
        public ObservableCollection<ClassTotais> ListTotais { get; set; }
        /// <summary>
        /// Shared by BuscaGrupos and BuscaGruposByID, so whichever of the two ran last decides what
        /// this property holds.
        /// </summary>
        public ObservableCollection<ClassOutsourcingGrupo> ListOutGrupos { get; set; }

        App app = Application.Current as App;
        /// <summary>
        /// Used only on the error path to send the failing SQL and exception text.
        /// </summary>
        Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Its MessagemErrosPostgres result gates the error reporting in every method: the email
        /// and message box happen only when it returns false.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();


        /// <summary>
        /// Joins each outsourcing contract to its client record and returns them sorted by the
        /// client's company name, with the franchise quantity, franchise price and per-page overage
        /// price for colour and for mono.
        /// </summary>
        public async Task<ObservableCollection<ClassOutsourcing>> BuscaClientes(string StrCnn)
        {
            string SQL = "";
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                // A fresh collection is created before the connection opens, so a failed call
                // still returns an empty, non-null collection.
                ListOutPedido = new ObservableCollection<ClassOutsourcing>();
                try
                {
                    // Open runs before SQL is assigned, so if opening the connection fails, the
                    // error report carries only the exception text.
                    Conex1.Open();

                    SQL = "SELECT o.*, c.razaosocial from outsourcing_clifor o, clifor c where o.id_clifor = c.id_clifor order by c.razaosocial;";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    // The reader getters are called without null checks, so a NULL
                                    // in any of these columns throws a cast exception; only
                                    // NpgsqlException is caught below, so that exception faults
                                    // the returned task and no row is returned.
                                    ListOutPedido.Add(new ClassOutsourcing(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                        ds1.GetInt32(ds1.GetOrdinal("color_qtd_franq")),
                                        ds1.GetDecimal(ds1.GetOrdinal("color_vlr_franquia")),
                                        ds1.GetDecimal(ds1.GetOrdinal("color_vlr_ex_imp")),
                                        ds1.GetInt32(ds1.GetOrdinal("mono_qtd_franq")),
                                        ds1.GetDecimal(ds1.GetOrdinal("mono_vlr_franquia")),
                                        ds1.GetDecimal(ds1.GetOrdinal("mono_vlr_ex_imp"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (NpgsqlException ex)
                {
                    // After a caught error, the method still returns the collection, holding any
                    // rows added before the failure.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsOutsourcing - BuscaClientes", SQL + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListOutPedido;
        }

        /// <summary>
        /// Lists the printers recorded for one contract in a given month and year, each joined to
        /// its group's franchise terms and to the product's code and description, ordered by group
        /// description and then by sector.
        /// </summary>
        public async Task<ObservableCollection<ClassOutsourcingImp>> BuscaProduto(string StrCnn, int id_outsourcing_cli, int mes, int ano)
        {
            string SQL = "";
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                ListOutImpress = new ObservableCollection<ClassOutsourcingImp>();
                try
                {
                    Conex1.Open();
                    // The where clause uses an unqualified id_outsourcing_cli, which is a column
                    // of outsourcing_impressoras in this query; the product join is an inner join,
                    // so a printer whose id_prod has no row in produto_cad is left out.
                    SQL = "select i.*, g.descricao as desc_grupo, g.qtd_franq, g.vlr_franquia, g.vlr_ex_imp, p.codigo, p.descricao from outsourcing_impressoras i, outsourcing_grupo g, produto_cad p " +
                        "where i.id_grupo = g.id and i.id_prod = p.id_prod and id_outsourcing_cli = @id_outsourcing_cli and i.mes = @mes and i.ano = @ano " +
                        "order by g.descricao, setor ;";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The values are sent as parameters and never spliced into the SQL text;
                        // the names match the @ placeholders.
                        Cmd1.Parameters.AddWithValue("id_outsourcing_cli", id_outsourcing_cli);
                        Cmd1.Parameters.AddWithValue("mes", mes);
                        Cmd1.Parameters.AddWithValue("ano", ano);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    // Only data_baixa and num_serie are read with null checks; a
                                    // NULL becomes new DateTime(), which equals DateTime.MinValue,
                                    // or an empty string, while a NULL in any other column throws
                                    // when read.
                                    string num_serie = "";
                                    DateTime data_baixa = new DateTime();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_baixa"))) data_baixa = ds1.GetDateTime(ds1.GetOrdinal("data_baixa"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_serie"))) num_serie = ds1.GetString(ds1.GetOrdinal("num_serie"));


                                    // The counters are passed raw from contage_ini and
                                    // contagem_final; the four trailing zeros are fixed values
                                    // that nothing in this method computes.
                                    ListOutImpress.Add(new ClassOutsourcingImp(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_outsourcing_cli")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        num_serie,
                                        ds1.GetBoolean(ds1.GetOrdinal("colorida")),
                                        ds1.GetInt32(ds1.GetOrdinal("contage_ini")),
                                        ds1.GetInt32(ds1.GetOrdinal("contagem_final")),
                                        ds1.GetInt32(ds1.GetOrdinal("mes")),
                                        ds1.GetInt32(ds1.GetOrdinal("ano")),
                                        ds1.GetString(ds1.GetOrdinal("local")),
                                        ds1.GetString(ds1.GetOrdinal("setor")),
                                        data_baixa,
                                        ds1.GetInt32(ds1.GetOrdinal("id_grupo")),
                                        ds1.GetString(ds1.GetOrdinal("desc_grupo")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_franq")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_franquia")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_ex_imp")),
                                        0,0,0,0));
                                }
                            }
                        }
                    }
                }
                catch (NpgsqlException ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsOutsourcing - BuscaProduto", SQL + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListOutImpress;
        }

        /// <summary>
        /// Returns one billing row per printer group for a contract, month and year: pages used,
        /// pages over the franchise, the overage amount and the total to pay.
        /// </summary>
        public async Task<ObservableCollection<ClassTotais>> BuscaTotais(string StrCnn, int id_outsourcing_cli, int mes, int ano)
        {
            string SQL = "";
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                ListTotais = new ObservableCollection<ClassTotais>();
                try
                {
                    Conex1.Open();
                    // The innermost query groups by g.id, so it yields one row per group with
                    // utilizado as the sum of (contagem_final - contage_ini) over that group's
                    // printers; the middle query sets excedido to utilizado - qtd_franq when usage
                    // is above the franchise, else 0; the outer query computes total_ex = excedido
                    // * vlr_extra and totalpagar = total_ex + vlr_franquia. Example: franchise
                    // 1000 pages, two printers reading 0 to 700 and 200 to 800, so utilizado = 700
                    // + 600 = 1300, excedido = 300; at 0.10 per page total_ex = 30.00, and with
                    // vlr_franquia 150.00 totalpagar = 180.00.
                    SQL = "select bb.*, sum(excedido * vlr_extra) as total_ex, sum((excedido* vlr_extra)+ vlr_franquia) as totalpagar from " +
                        "(select aa.*, sum((case WHEN(utilizado) > AA.qtd_franq THEN((utilizado) - AA.qtd_franq) else 0 END)) as excedido from" +
                        "(select g.id as id_grupo, g.descricao, sum(i.contagem_final - i.contage_ini) as utilizado, g.qtd_franq, g.vlr_franquia , g.vlr_ex_imp as vlr_extra" +
                        " from outsourcing_impressoras i, outsourcing_clifor c, outsourcing_grupo g " +
                        " where i.id_outsourcing_cli = c.id and c.id = @id_outsourcing_cli and i.id_grupo = g.id and i.mes = @mes and i.ano = @ano " +
                        "group by g.id, g.descricao, g.qtd_franq, g.qtd_franq, g.vlr_franquia, g.vlr_ex_imp) as AA " +
                        "group by id_grupo, descricao, utilizado, vlr_extra, qtd_franq, vlr_franquia) as bb " +
                        "group by id_grupo, descricao, utilizado, vlr_extra, qtd_franq, vlr_franquia, excedido order by descricao";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_outsourcing_cli", id_outsourcing_cli);
                        Cmd1.Parameters.AddWithValue("mes", mes);
                        Cmd1.Parameters.AddWithValue("ano", ano);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    // Each row is mapped straight into a ClassTotais with the
                                    // values the query computed; no arithmetic is redone in C#.
                                    ListTotais.Add(new ClassTotais(
                                        ds1.GetInt32(ds1.GetOrdinal("id_grupo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_franq")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_franquia")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_extra")),
                                        ds1.GetInt32(ds1.GetOrdinal("utilizado")),
                                        ds1.GetInt32(ds1.GetOrdinal("excedido")),
                                        ds1.GetDecimal(ds1.GetOrdinal("total_ex")),
                                        ds1.GetDecimal(ds1.GetOrdinal("totalpagar"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (NpgsqlException ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsOutsourcing - BuscaTotais", SQL + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListTotais;
        }

        /// <summary>
        /// Searches active groups whose description contains the search text and returns them
        /// sorted by description.
        /// </summary>
        public async Task<ObservableCollection<ClassOutsourcingGrupo>> BuscaGrupos(string StrCnn, string Busca)
        {
            string SQL = "";
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                ListOutGrupos = new ObservableCollection<ClassOutsourcingGrupo>();
                try
                {
                    Conex1.Open();
                    // The search text is concatenated between two % signs on the server, so any %
                    // or _ the user types also acts as a wildcard; PostgreSQL LIKE is
                    // case-sensitive, so "mono" does not match "Mono".
                    SQL = "SELECT * from outsourcing_grupo g where g.ativo = TRUE and descricao like '%' || @busca || '%' order by g.descricao;";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // A null search becomes an empty string, which turns the pattern into '%%'
                        // and matches every active group with a non-null description.
                        Cmd1.Parameters.AddWithValue("busca", Busca ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    ListOutGrupos.Add(new ClassOutsourcingGrupo(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_franq")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_franquia")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_ex_imp")),
                                        ds1.GetBoolean(ds1.GetOrdinal("ativo"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (NpgsqlException ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsOutsourcing - BuscaGrupos", SQL + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListOutGrupos;
        }
        /// <summary>
        /// Fetches one group by its id into a collection holding at most one item, given that id is
        /// the group key.
        /// </summary>
        public async Task<ObservableCollection<ClassOutsourcingGrupo>> BuscaGruposByID(string StrCnn, int ID)
        {
            string SQL = "";
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                ListOutGrupos = new ObservableCollection<ClassOutsourcingGrupo>();
                try
                {
                    Conex1.Open();
                    // The ativo = TRUE filter still applies, so asking for an inactive group's id
                    // returns an empty collection rather than that group.
                    SQL = "SELECT * from outsourcing_grupo g where g.ativo = TRUE and id = @id order by g.descricao;";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id", ID);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    ListOutGrupos.Add(new ClassOutsourcingGrupo(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_franq")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_franquia")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_ex_imp")),
                                        ds1.GetBoolean(ds1.GetOrdinal("ativo"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (NpgsqlException ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsOutsourcing - BuscaGruposByID", SQL + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListOutGrupos;
        }

        /// <summary>
        /// Returns the largest id in outsourcing_grupo, or 0 when a caught exception occurs.
        /// </summary>
        public async Task<int> MaxIdGrupo(string StrCnn)
        {
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "Select max(id) as id from outsourcing_grupo";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    // An aggregate without GROUP BY yields exactly one row, so the
                                    // first Read returns the value and the loop never repeats.
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catch takes any exception, not only NpgsqlException, so every failure
                    // after the connection is created ends in the return 0 below.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsOutsourcing MaxIdGrupo()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return 0;

        }
        /// <summary>
        /// Same pattern as MaxIdGrupo, applied to the contract table outsourcing_clifor.
        /// </summary>
        public async Task<int> MaxIdPedido(string StrCnn)
        {
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "Select max(id) as id from outsourcing_clifor ";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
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
                        e_email.EnviaErro("SelectsOutsourcing MaxIdPedido()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Same pattern as MaxIdGrupo, applied to the printer readings table
        /// outsourcing_impressoras.
        /// </summary>
        public async Task<int> MaxIdProd(string StrCnn)
        {
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "Select max(id) as id from outsourcing_impressoras ";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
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
                        e_email.EnviaErro("SelectsOutsourcing MaxIdProd()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Lists each distinct year found in the printer readings, newest first, as strings.
        /// </summary>
        public async Task<List<String>> BuscaAnos(string StrCnn)
        {
            List<String> ListAnos = new List<string>();
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select DISTINCT(i.ano) as ano from outsourcing_impressoras i ORDER by ano desc";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    // int.ToString with no format writes plain digits, so a year
                                    // 2023 becomes "2023".
                                    ListAnos.Add(ds1.GetInt32(ds1.GetOrdinal("ano")).ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsOutsourcing MaxIdProd()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return ListAnos;
        }

        /// <summary>
        /// Returns true as soon as one reading exists for the contract, month and year, and false
        /// when none exists.
        /// </summary>
        public async Task<bool> JaTemLancado(string StrCnn, int id_outsourcing_cli, int mes, int ano)
        {

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select id from outsourcing_impressoras where id_outsourcing_cli = @id_outsourcing_cli and mes = @mes and ano = @ano;";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_outsourcing_cli", id_outsourcing_cli);
                        Cmd1.Parameters.AddWithValue("mes", mes);
                        Cmd1.Parameters.AddWithValue("ano", ano);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    // The first row found is enough, so the method returns without
                                    // reading further rows.
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsOutsourcing JaTemLancado()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            // Reached both when no reading exists and after a caught exception, so a failed query
            // also yields false.
            return false;
        }
    }
}
