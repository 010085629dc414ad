using Npgsql;
using System.Data;

namespace EvreVik
{
    /// <summary>
    /// Database access for the product form's reader (cad_produto.11): runs a query on the
    /// program's connection (SharedVariables.apps.StrConn) and hands back the rows.
    /// </summary>
    public class acesso
    {
        /// <summary>
        /// Runs SQL and returns its rows as the first table of a DataSet. Errors reach the
        /// caller, which shows them.
        /// </summary>
        public DataSet BuscarDados(string SQL)
        {
            DataSet ds = new DataSet();

            using (NpgsqlConnection Conn = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conn.Open();

                using (NpgsqlCommand Cmd = new NpgsqlCommand(SQL, Conn))
                using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(Cmd))
                {
                    da.Fill(ds);
                }
            }

            return ds;
        }
    }
}
