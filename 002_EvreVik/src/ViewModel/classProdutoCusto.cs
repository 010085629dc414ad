/*
 * Reads the two cost columns of one produto_cad row over SharedVariables.apps.StrConn and hands
 * them back through out parameters; a missing row or an error gives zero for both. Errors go first
 * to classAuxiliarTelas.MessagemErrosPostgres. They are e-mailed with the SQL text and shown in a
 * message box only when it returns false.
 */
using EvreVik.Email;
using Npgsql;
using System;
using System.Data;
using System.Windows;
using ViewModel;

namespace EvreVik.ViewModel
{
    public class classProdutoCusto
    {
        App app = Application.Current as App;
        private EnviaEmailSSL e_email = new EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Out parameters must be set on every path. The read loop sets both and returns on the
        /// first row, and the assignments after the catch cover the no-row and error paths.
        /// </summary>
        public void BuscaCustoProduto(int id_prod, out decimal custo_com_imp, out decimal custo_sem_imp)
        {
            string sql = "";

            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    conn.Open();

                    sql = "Select custo_com_imp, custo_sem_imp from produto_cad where id_prod = @id_prod";

                    using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
                    {
                        // Bound as a parameter, so id_prod never becomes part of the SQL text.
                        cmd.Parameters.AddWithValue("id_prod", id_prod);

                        using (NpgsqlDataReader Reader = cmd.ExecuteReader(CommandBehavior.Default))
                        {
                            if (Reader.HasRows)
                            {
                                while (Reader.Read())
                                {
                                    // GetDecimal throws on a NULL column, which sends a product
                                    // without a cost into the catch and then to the zero results.
                                    custo_com_imp = Reader.GetDecimal(Reader.GetOrdinal("custo_com_imp"));                                   
                                    custo_sem_imp = Reader.GetDecimal(Reader.GetOrdinal("custo_sem_imp"));

                                    return;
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
                    e_email.EnviaErro("BuscaCustoProduto - BuscaCustoProduto", sql + "\r\n\r\n" + ex.ToString());
                    MessageBox.Show("BuscaCustoProduto \r\n\r\n" + ex.ToString(), "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            custo_com_imp = 0.00m;
            custo_sem_imp = 0.00m;
        }

    }
}
