/*
 * Lists, inserts, updates and deletes bank movements in banco_movimentos, and lists the years
 * found in duplicate due dates. In web mode each method except ReturnaId hands the work to
 * classWebBancosMovimentos; otherwise it queries PostgreSQL through Npgsql on its own connection.
 * When a caught error occurs, its text first goes to Aux.MessagemErrosPostgres. Only when that
 * returns false is the error emailed, tagged with the method name, and shown in a message box.
 * List methods keep their result in ListMovimentos or listAnos and return it. Writes return true
 * or false. MaxId falls back to 0 and ReturnaId to an empty string.
 */
using EvreVik.classWebServiceRestFull;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using ViewModel;
using EvreVik.Email;
using EvreVik.ViewModel;
using Newtonsoft.Json.Linq;

namespace EvreVik.Selects
{
    public class SqlsMovimentos
    {
        App app = Application.Current as App;
        /// <summary>
        /// Written by ListaMovimentos on each call; it holds the last list that method built or
        /// received.
        /// </summary>
        public ObservableCollection<classBancoMovimento> ListMovimentos { get; set; }
        /// <summary>
        /// Reset at the start of every SelectAnoFluxoDeCaixa call, before the web-mode check.
        /// </summary>
        public List<string> listAnos;

        /// <summary>
        /// Both helpers are shared by every catch block in the class. Aux decides whether an error
        /// needs the email and message box.
        /// </summary>
        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Web-mode client used by every method here except ReturnaId.
        /// </summary>
        classWebBancosMovimentos webBancoMov = new classWebBancosMovimentos();

        /// <summary>
        /// Prefixo filters tipo_movimento by substring, and DataINI and DataFIM bound
        /// data_movimento inclusively. Coluna and Texto add one optional extra condition. Results
        /// come newest movement first.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<classBancoMovimento>> ListaMovimentos(
            string StrCnn, string Prefixo, string DataINI, string DataFIM, string Coluna, string Texto)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                ListMovimentos = new ObservableCollection<classBancoMovimento>();
                ListMovimentos = await webBancoMov.ListaMovimentos(Prefixo, DataINI, DataFIM, Coluna, Texto);
                return ListMovimentos;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                string SQL = "";
                try
                {
                    Conex1.Open();
                    // Two query forms are used. With an empty Texto there is no extra filter.
                    // Otherwise Coluna is pasted directly before @texto, so it must hold both a
                    // column and an operator: "m.desc_movimento like" gives "m.desc_movimento like
                    // @texto". A null Texto throws here, inside the try, and takes the error path.
                    if (Texto.Equals(""))
                        SQL = "select m.*, b.descricao as banco, d.ndup "+
                              "from aux_banco b, banco_movimentos m left join nfe_duplicata d on (d.id = m.id_titulo) " +
                              "where m.codigo_banco = b.codigo_banco and tipo_movimento like @prefixo and m.data_movimento BETWEEN @dataini and @datafim order by m.data_movimento desc";
                    else
                        SQL = "select m.*, b.descricao as banco, d.ndup " +
                              "from aux_banco b, banco_movimentos m left join nfe_duplicata d on (d.id = m.id_titulo) " +
                              "where m.codigo_banco = b.codigo_banco and tipo_movimento like @prefixo and m.data_movimento BETWEEN @dataini and @datafim and " + Coluna + " @texto" +
                                    " order by m.data_movimento desc";

                    // Set only after Open succeeds. If the connection fails, the method returns
                    // whatever ListMovimentos held before, or null on a first call.
                    ListMovimentos = new ObservableCollection<classBancoMovimento>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The prefix is wrapped in wildcards: "C" becomes "%C%", which matches any
                        // type that contains C anywhere.
                        Cmd1.Parameters.AddWithValue("prefixo", "%" + Prefixo + "%");
                        // NpgsqlDbType.Unknown sends the date strings untyped, so the server
                        // converts them to the column's type. A null date is sent as an empty
                        // string.
                        Cmd1.Parameters.Add(new NpgsqlParameter("dataini", NpgsqlDbType.Unknown) { Value = (object)DataINI ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("datafim", NpgsqlDbType.Unknown) { Value = (object)DataFIM ?? "" });
                        // The texto parameter is added only in the filter form of the query,
                        // matching the placeholder that only that form contains.
                        if (!Texto.Equals(""))
                            Cmd1.Parameters.Add(new NpgsqlParameter("texto", NpgsqlDbType.Unknown) { Value = Texto });

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // ndup comes through the left join, so it is NULL for
                                    // movements with no linked duplicate. Those rows get an empty
                                    // title number instead of being dropped.
                                    string num_titulo = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ndup")))
                                        num_titulo = ds1.GetString(ds1.GetOrdinal("ndup"));

                                    // The second argument is always the constant "U". The bank
                                    // description comes from aux_banco through the codigo_banco
                                    // match.
                                    ListMovimentos.Add(new classBancoMovimento(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        "U",
                                        num_titulo,
                                        ds1.GetString(ds1.GetOrdinal("tipo_movimento")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor")),
                                        ds1.GetString(ds1.GetOrdinal("desc_movimento")),
                                        ds1.GetString(ds1.GetOrdinal("codigo_banco")),
                                        ds1.GetString(ds1.GetOrdinal("banco")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_movimento"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After the error is handled, execution continues to the return. The caller
                    // receives the rows read before the failure.
                    if (!Aux.MessagemErrosPostgres(ex.ToString())) { 
                        email.EnviaErro("SqlsMovimentos - ListaMovimentos()", ex.ToString());
                        MessageBox.Show("SqlsMovimentos()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListMovimentos;
        }

        /// <summary>
        /// Web mode sends the "dMovimento" action with the id. Open is outside the try, so
        /// connection errors propagate to the caller. The affected row count is not checked, so
        /// deleting an id that does not exist still returns true.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeletaMovimento(string StrCnn, int id)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                 return await webBancoMov.DeleteMovimento("dMovimento", id.ToString());
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                Conex1.Open();
                string DELETE = "delete from banco_movimentos where id ='" + id.ToString() + "';";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE, Conex1))
                {
                    try
                    {
                        pgCom.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            // The emailed report includes the DELETE statement, so the id involved
                            // is visible in it.
                            email.EnviaErro("SqlsMovimentos - DeletaMovimento()", DELETE + " - " + ex.ToString());
                            MessageBox.Show("SqlsMovimentos()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes every row of banco_movimentos, with no filter. Web mode sends "dTodosMovimento"
        /// with "0" as the id.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeletaMovimentoTudo(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await webBancoMov.DeleteMovimento("dTodosMovimento", "0");
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                Conex1.Open();
                string DELETE = "delete from banco_movimentos;"; 

                using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE, Conex1))
                {
                    try
                    {
                        pgCom.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("SqlsMovimentos - DeletaMovimentoTudo()", DELETE + " - " + ex.ToString());
                            MessageBox.Show("SqlsMovimentos()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Web mode passes "0" as the id and converts the values to text. The date becomes its
        /// culture's short form with "/" replaced by ".", so "dd/MM/yyyy" becomes "dd.MM.yyyy". The
        /// value has "," replaced by ".", so "12,50" becomes "12.50". The database path binds the
        /// full DateTime, including any time part.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> InsertMovimentos(string StrConn, DateTime data, string cod_banco, string desc, decimal valor, string tipo)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await webBancoMov.InsertUpdateMovimentos("iMovimentos", "0", data.Date.ToShortDateString().Replace("/", "."), cod_banco, desc, valor.ToString().Replace(",", "."), tipo);
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();
                // id is not listed, so its value comes from the table's default.
                string INSERT = "INSERT INTO public.banco_movimentos (codigo_banco, desc_movimento, valor, tipo_movimento, data_movimento) " +
                                "VALUES (@codigo_banco, @desc_movimento, @valor, @tipo_movimento, @data_movimento)";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.AddWithValue("codigo_banco",     cod_banco);
                    pgCom.Parameters.AddWithValue("desc_movimento",   desc);
                    pgCom.Parameters.AddWithValue("valor",            valor);
                    pgCom.Parameters.AddWithValue("tipo_movimento",   tipo);
                    pgCom.Parameters.AddWithValue("data_movimento",   data);

                    try
                    {
                        pgCom.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("SqlsMovimentos - InsertMovimentos()", ex.ToString());
                            MessageBox.Show("SqlsMovimentos()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Web mode sends "uMovimentos" with the id and the same text conversions as
        /// InsertMovimentos. In the database path, if no row has this id nothing changes and true
        /// is still returned.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateMovimentos(string StrConn, int id, DateTime data, string cod_banco, string desc, decimal valor, string tipo)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await webBancoMov.InsertUpdateMovimentos("uMovimentos", id.ToString(), data.Date.ToShortDateString().Replace("/", "."), cod_banco, desc, valor.ToString().Replace(",", "."), tipo);
            }


            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();
                // The row-value form assigns the five columns in the order they are listed, paired
                // with the parameters in the same order.
                string UPDATE =
                                "update banco_movimentos set (codigo_banco, desc_movimento, valor, tipo_movimento, data_movimento) = " +
                                "                            (@codigo_banco, @desc_movimento, @valor, @tipo_movimento, @data_movimento)" +
                                " where id= @id";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                {
                    pgCom.Parameters.AddWithValue("id",               id);
                    pgCom.Parameters.AddWithValue("codigo_banco",     cod_banco);
                    pgCom.Parameters.AddWithValue("desc_movimento",   desc);
                    pgCom.Parameters.AddWithValue("valor",            valor);
                    pgCom.Parameters.AddWithValue("tipo_movimento",   tipo);
                    pgCom.Parameters.AddWithValue("data_movimento",   data);

                    try
                    {
                        pgCom.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("SqlsMovimentos - UpdateMovimentos()", ex.ToString());
                            MessageBox.Show("SqlsMovimentos()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the highest movement id, or 0. On an empty table max gives NULL, GetInt32
        /// throws, and the error handler runs before 0 is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<int> MaxId(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await webBancoMov.SelectMaxID();
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "";
                    SQL = "SELECT Max(id) as id from banco_movimentos";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                    {
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                return (ds1.GetInt32(ds1.GetOrdinal("id")));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SqlsMovimentos - MaxId()", ex.ToString());
                        MessageBox.Show("SqlsMovimentos()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return 0;
        }


        /// <summary>
        /// Has no web-mode branch. It returns the first movement linked to id_titulo as "id|valor",
        /// for example id 12 with value 50.00 gives "12|50.00". The decimal uses the current
        /// culture's separator. It returns "" when no movement matches or on error, so callers must
        /// split on '|' only when the result is non-empty.
        /// </summary>
        public string ReturnaId(string StrCnn, int id_titulo)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "";
                    SQL = "SELECT id, valor from banco_movimentos where id_titulo ='"+ id_titulo.ToString() + "'";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                    {
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                return (ds1.GetInt32(ds1.GetOrdinal("id")).ToString()+"|"+ ds1.GetDecimal(ds1.GetOrdinal("valor")).ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SqlsMovimentos - ReturnaId()", ex.ToString());
                        MessageBox.Show("SqlsMovimentos()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Lists the distinct years of nfe_duplicata.dvenc, newest first, as strings. The web-mode
        /// service supplies the same list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<string>> SelectAnoFluxoDeCaixa(string StrCnn)
        {
            listAnos = new List<string>();
            if (SharedVariables.apps.VersaoWeb)
            {
                listAnos = await webBancoMov.SelectAnoFluxoDeCaixa();
                return listAnos;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    SQL = "Select DISTINCT(EXTRACT(YEAR FROM d.dvenc)) as ano from nfe_duplicata d order by ano desc";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                    {
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // A NULL due date gives a NULL year, which is replaced by the
                                // current year. PostgreSQL sorts NULL first in descending order,
                                // so that entry comes first. If the current year also appears
                                // among real dates, it is listed twice.
                                string Ano = DateTime.Now.Year.ToString();
                                if (!ds1.IsDBNull(ds1.GetOrdinal("ano")))
                                    Ano = ds1[0].ToString();
                                
                                listAnos.Add(Ano);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SqlsMovimentos - SelectAnoFluxoDeCaixa()", ex.ToString());
                        MessageBox.Show("SqlsMovimentos()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return listAnos;
        }
    }
}
