/*
 * Records stock movements and stock reservations. When SharedVariables.apps.VersaoWeb is set, it
 * posts a hand-built JSON array to classWebEstoque; otherwise it writes directly to the PostgreSQL
 * tables estoque_movimentos and estoque_prod_reservado through Npgsql. InsertEstoqueMovimentos is
 * the row writer for movements. The reservation and reversal methods each call it twice, once with
 * tipo_mov "S" and once with "E", with ax 4 on one side and the caller's ax on the other, and then
 * insert or decrement the matching estoque_prod_reservado row. In each catch, the error is emailed
 * and written to the console when Aux.MessagemErrosPostgres returns false.
 */
using EvreVik.Email;
using EvreVik.classWebServiceRestFull;
using Npgsql;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.sql_Insert
{
    public class InsertEstoque
    {
        App app = Application.Current as App;
        /// <summary>
        /// Used for follow-up SQL (reservation decrements, sequence repair), always against
        /// SharedVariables.apps.StrConn rather than the StrConn argument the methods receive.
        /// </summary>
        ClassUpdate update = new ClassUpdate();
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        classWebEstoque wEstoque = new classWebEstoque();
        /// <summary>
        /// Supplies ReplaceVirgula for quantities placed in JSON or SQL text, and
        /// MessagemErrosPostgres, whose false result decides whether an error is emailed.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Writes one movement row and returns true on success. In web mode, tipo_documento and
        /// id_documento are not sent: the JSON holds only the seven movement fields, and the result
        /// of wEstoque.InsertEstoque with "iEstoque" is returned. In database mode, tipo_documento
        /// chooses which document column receives id_documento.
        /// </summary>
        public async Task<bool> InsertEstoqueMovimentos(string StrConn, string tipo_mov,
            string tipo_ajuste, int id_prod, decimal qtd, int ax, string por, int id_user, string tipo_documento, int id_documento)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                string StringJson = "";

                try
                {
                    // Every value, numbers included, is written as a JSON string, and qtd is
                    // passed through Aux.ReplaceVirgula first.
                    StringJson = "[{\"tipo_mov\":\"" + tipo_mov + "\"," +
                    "\"tipo_ajuste\":\"" + tipo_ajuste + "\"," +
                    "\"id_prod\":\"" + id_prod.ToString() + "\"," +
                    "\"qtd\":\"" + Aux.ReplaceVirgula(qtd.ToString()) + "\"," +
                    "\"ax\":\"" + ax.ToString() + "\"," +
                    "\"por\":\"" + por + "\"," +
                    "\"id_user\":\"" + id_user.ToString() + "\"" +
                    "}]";
                }
                catch (Exception ex)
                {
                    // If building the string throws, StringJson keeps its initial value and is
                    // still posted below.
                    Console.WriteLine(ex.ToString());
                }

                return await wEstoque.InsertEstoque("iEstoque", StringJson);
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    // Declared outside the try so the catch block can put the statement text into
                    // the emailed error.
                    string INSERT = "";

                    try
                    {
                        Conex1.Open();

                        INSERT = "insert into estoque_movimentos (id_prod, tipo_mov, tipo_ajuste, " +
                            " qtd, id_ax, por, id_user, id_nfe, id_ordem_produ) values " +
                            "( @id_prod, @tipo_mov, @tipo_ajuste, @qtd, @id_ax, @por, @id_user, @id_nfe, @id_ordem_produ) ";

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            // Turns a null por into an empty string before it is bound.
                            if (string.IsNullOrEmpty(por))
                                por = "";

                            pgCom.Parameters.AddWithValue("id_prod", id_prod);
                            pgCom.Parameters.AddWithValue("tipo_mov", tipo_mov);
                            pgCom.Parameters.AddWithValue("tipo_ajuste", tipo_ajuste);
                            pgCom.Parameters.AddWithValue("qtd", qtd);
                            pgCom.Parameters.AddWithValue("id_ax", ax);
                            pgCom.Parameters.AddWithValue("por", por);
                            pgCom.Parameters.AddWithValue("id_user", id_user);

                            // A null tipo_documento throws here, and the catch block then returns
                            // false. The SQL names both @id_nfe and @id_ordem_produ, so every
                            // branch below must add both parameters.
                            if (tipo_documento.Equals(""))
                            {
                                pgCom.Parameters.AddWithValue("id_ordem_produ", DBNull.Value);
                                pgCom.Parameters.AddWithValue("id_nfe", DBNull.Value);
                            }
                            else
                            {
                                // For example, "OP" with id_documento 12 gives id_nfe NULL and
                                // id_ordem_produ 12. Any value other than "NFE" or "OP" leaves
                                // both columns NULL.
                                if (tipo_documento.Equals("NFE"))
                                    pgCom.Parameters.AddWithValue("id_nfe", id_documento);
                                else
                                    pgCom.Parameters.AddWithValue("id_nfe", DBNull.Value);

                                if (tipo_documento.Equals("OP"))
                                    pgCom.Parameters.AddWithValue("id_ordem_produ", id_documento);
                                else
                                    pgCom.Parameters.AddWithValue("id_ordem_produ", DBNull.Value);
                            }

                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Stored before any other handling, so the error text is available to
                        // other code after this returns false.
                        SharedVariables.apps.ErrosSQL = ex.ToString();
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            // On a duplicate primary key, the id sequence is reset to the current
                            // max(id_movimento) so later inserts get fresh ids. This call still
                            // returns false, is not retried and sends no email.
                            if (ex.ToString().Contains("estoque_movimentos_pkey"))
                            {
                                await update.ExcSql(SharedVariables.apps.StrConn, "select setval('estoque_movimentos_id_movimento_seq', (select max(id_movimento) from estoque_movimentos));");
                                return false;
                            }

                            e_email.EnviaErro("InsertEstoque - InsertEstoqueMovimentos()", INSERT + "    " + ex.ToString());
                            Console.WriteLine(ex.ToString());
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Reverses a production-order reservation, mirroring InsertEstoqueReservadosOrdem. It
        /// records an "S" movement out of ax 4 and, unless producao_auxiliar, an "E" movement into
        /// ax, then subtracts qtd from the reserved row for this order and product. All three steps
        /// run even if an earlier one fails, and the result is true only if all succeed. The order
        /// id is padded in the por text, so 42 becomes "00042".
        /// </summary>
        public async Task<bool> EstornoEstoqueReservadoOrdem(string StrConn, int id_prod, decimal qtd, int ax, int id_ordem, int id_user, bool producao_auxiliar)
        {
            bool Retorno = true;

            if (!await InsertEstoqueMovimentos(StrConn, "S", "S", id_prod, qtd, 4, "ORDEM PRODUCAO " + id_ordem.ToString("00000") + " ESTORNO SAI DO RESERVADO", id_user, "OP", id_ordem))
                Retorno = false;

            // Auxiliary-production reversals only take the quantity out of ax 4 and do not return
            // it to ax.
            if (!producao_auxiliar)
            {
                if (!await InsertEstoqueMovimentos(StrConn, "E", "S", id_prod, qtd, ax, "ORDEM PRODUCAO " + id_ordem.ToString("00000") + " ESTORNO", id_user, "OP", id_ordem))
                    Retorno = false;
            }

            // This decrements the existing row matched by id_pedido and id_prod rather than
            // deleting it. The values are embedded as quoted literals, with qtd passed through
            // ReplaceVirgula.
            if (!await update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = qtd - '" + Aux.ReplaceVirgula(qtd.ToString()) + "' where id_pedido ='" + id_ordem.ToString() + "' and id_prod ='" + id_prod.ToString() + "'"))
                Retorno = false;

            return Retorno;
        }

        /// <summary>
        /// Reverses an NFe reservation using the quantity currently reserved for this product and
        /// NFe. It ignores the results of both movements and returns only the result of the
        /// decrement. When no reserved row is found, qtd is 0, so zero-quantity movements are
        /// recorded and the decrement subtracts 0.
        /// </summary>
        public async Task<bool> EstornoEstoqueNFeNFCe(string StrConn, int id_prod, int ax, int id_nfe, int id_user)
        {
            decimal qtd = SelectQtdReservada(id_prod, id_nfe);

            await InsertEstoqueMovimentos(StrConn, "S", "S", id_prod, qtd, 4, "ID NFe " + id_nfe.ToString() + " MOVIMENTACAO DE ESTOQUE", id_user, "NFE", id_nfe);
            await InsertEstoqueMovimentos(StrConn, "E", "S", id_prod, qtd, ax, "ID NFe " + id_nfe.ToString() + " MOVIMENTACAO DE ESTOQUE", id_user, "NFE", id_nfe);

            return await update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = qtd - '" + Aux.ReplaceVirgula(qtd.ToString()) + "' where id_nfe ='" + id_nfe.ToString() + "' and id_prod ='" + id_prod.ToString() + "'");
        }



        /// <summary>
        /// Returns the id of the first estoque_prod_reservado row for this product and order, or 0
        /// when there is none or the query fails. The loop returns on the first Read, so at most
        /// one row is read.
        /// </summary>
        public int SelectIDProdReservado(int id_prod, int id_pedido)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SELECT = "";

                    SELECT = "SELECT id from estoque_prod_reservado where id_prod='" + id_prod.ToString() + "' and id_pedido='" + id_pedido.ToString() + "'";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(SELECT, Conex1))
                    {
                        using (NpgsqlDataReader reader = pgCom.ExecuteReader(CommandBehavior.Default))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    return reader.GetInt32(reader.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the insert methods, this catch does not set
                    // SharedVariables.apps.ErrosSQL.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("InsertEstoque - SelectIDProdReservado()", ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Same pattern as SelectIDProdReservado, but it returns qtd for a product and NFe. It
        /// yields 0 when there is no row, on error, or when qtd is NULL, because GetDecimal then
        /// throws and the exception is caught.
        /// </summary>
        private decimal SelectQtdReservada(int id_prod, int id_nfe)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SELECT = "";

                    SELECT = "SELECT qtd from estoque_prod_reservado where id_prod='" + id_prod.ToString() + "' and id_nfe='" + id_nfe.ToString() + "'";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(SELECT, Conex1))
                    {
                        using (NpgsqlDataReader reader = pgCom.ExecuteReader(CommandBehavior.Default))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    return reader.GetDecimal(reader.GetOrdinal("qtd"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("InsertEstoque - SelectQtdReservada()", ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Reserves stock for a production order. It moves qtd out of ax_prefe ("S") and into ax 4
        /// ("E"), ignoring both results, then inserts the reservation row linked by id_pedido =
        /// id_ordem. It returns only the result of that insert or web call.
        /// EstornoEstoqueReservadoOrdem performs the opposite movements.
        /// </summary>
        public async Task<bool> InsertEstoqueReservadosOrdem(string StrConn, int ax_prefe, int id_prod,
            decimal qtd, int id_user, int id_ordem, bool producao_auxiliar)
        {
            await InsertEstoqueMovimentos(StrConn, "S", "S", id_prod, qtd, ax_prefe, "ORDEM PRODUCAO " + id_ordem.ToString("00000") + " MOVIMENTACAO DE ESTOQUE", id_user, "OP", id_ordem);
            await InsertEstoqueMovimentos(StrConn, "E", "S", id_prod, qtd, 4, "ORDEM PRODUCAO " + id_ordem.ToString("00000") + " MOVIMENTACAO DE ESTOQUE", id_user, "OP", id_ordem);

            if (SharedVariables.apps.VersaoWeb)
            {
                // The web payload sends unlinked ids as the quoted text "null" and
                // producao_auxiliar as "T" or "F". It goes to the same "iAxReserNFe" action the
                // NFe reservation uses.
                string StringJson = "[{\"id_prod\":\"" + id_prod.ToString() + "\"," +
                "\"id_nfe\":\"null\"," +
                "\"id_nf_prod\":\"null\"," +
                "\"qtd\":\"" + Aux.ReplaceVirgula(qtd.ToString()) + "\"," +
                "\"id_user\":\"" + id_user.ToString() + "\"," +
                "\"producao_auxiliar\":\"" + (producao_auxiliar ? "T" : "F") + "\"," +
                "\"id_pedido\":\"" + id_ordem.ToString() + "\"" +
                "}]";

                return await wEstoque.InsertEstoque("iAxReserNFe", StringJson);
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    string INSERT = "";

                    try
                    {
                        Conex1.Open();

                        // The id_nfe and id_nf_prod columns are not listed, so this row is linked
                        // only through id_pedido.
                        INSERT = "insert into estoque_prod_reservado (id_prod, qtd, id_user, id_pedido, producao_auxiliar) values" +
                                 "( @id_prod, @qtd, @id_user, @id_pedido, @producao_auxiliar) ";

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_prod", id_prod);
                            pgCom.Parameters.AddWithValue("qtd", qtd);
                            pgCom.Parameters.AddWithValue("id_user", id_user);
                            pgCom.Parameters.AddWithValue("id_pedido", id_ordem);
                            pgCom.Parameters.AddWithValue("producao_auxiliar", producao_auxiliar);

                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        SharedVariables.apps.ErrosSQL = ex.ToString();
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            e_email.EnviaErro("InsertEstoque - InsertEstoqueReservados()", INSERT + "    " + ex.ToString());
                            Console.WriteLine(ex.ToString());
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Reserves stock not tied to any document. tipo_documento "" leaves the movements'
        /// document columns NULL, and the reservation row carries only id_prod, qtd and id_user.
        /// The two movement results are ignored, and only the reservation insert decides the return
        /// value.
        /// </summary>
        public async Task<bool> InsertReservaDeEstoque(string StrConn, int ax_padrao, int id_prod, decimal qtd, int id_user)
        {
            await InsertEstoqueMovimentos(StrConn, "S", "S", id_prod, qtd, ax_padrao, "RESERVA DE ESTOQUE", id_user, "", 0);
            await InsertEstoqueMovimentos(StrConn, "E", "S", id_prod, qtd, 4, "RESERVA DE ESTOQUE", id_user, "", 0);

            if (SharedVariables.apps.VersaoWeb)
            {
                string StringJson = "[{\"id_prod\":\"" + id_prod.ToString() + "\"," +
                "\"qtd\":\"" + Aux.ReplaceVirgula(qtd.ToString()) + "\"," +
                "\"id_user\":\"" + id_user.ToString() + "\"," +
                "\"id_pedido\":\"null\"," +
                "\"id_nfe\":\"null\"," +
                "\"id_nf_prod\":\"null\"" +
                "}]";

                return await wEstoque.InsertEstoque("iAxReserNFe", StringJson);
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    string INSERT = "";

                    try
                    {
                        Conex1.Open();

                        INSERT = "insert into estoque_prod_reservado (id_prod, qtd, id_user ) values" +
                                 "( @id_prod, @qtd, @id_user) ";

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_prod", id_prod);
                            pgCom.Parameters.AddWithValue("qtd", qtd);
                            pgCom.Parameters.AddWithValue("id_user", id_user);

                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        SharedVariables.apps.ErrosSQL = ex.ToString();
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            e_email.EnviaErro("InsertEstoque - InsertReservaDeEstoque()", INSERT + "    " + ex.ToString());
                            Console.WriteLine(ex.ToString());
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Reserves stock for an NFe with the same two movements as the other reservation methods.
        /// In both paths, id_NFe 0 or id_nf_prod 0 is stored as NULL; for example, id_NFe 0 and
        /// id_nf_prod 7 give id_nfe NULL and id_nf_prod 7.
        /// </summary>
        public async Task<bool> InsertEstoqueReservadosNFe(string StrConn, int ax_prefe, int id_prod, decimal qtd,
            int id_user, int id_NFe, int id_nf_prod)
        {
            await InsertEstoqueMovimentos(StrConn, "S", "S", id_prod, qtd, ax_prefe, "ID NFe " + id_NFe.ToString() + " MOVIMENTACAO DE ESTOQUE", id_user, "NFE", id_NFe);
            await InsertEstoqueMovimentos(StrConn, "E", "S", id_prod, qtd, 4, "ID NFe " + id_NFe.ToString() + " MOVIMENTACAO DE ESTOQUE", id_user, "NFE", id_NFe);

            if (SharedVariables.apps.VersaoWeb)
            {
                string StringJson = "[{\"id_prod\":\"" + id_prod.ToString() + "\"," +
                "\"qtd\":\"" + qtd.ToString().Replace(",",".") + "\"," +
                "\"id_user\":\"" + id_user.ToString() + "\"," +
                "\"id_pedido\":\"null\"," +
                "\"id_nfe\":\"" + (id_NFe == 0 ? "null" : id_NFe.ToString()) + "\"," +
                "\"id_nf_prod\":\"" + (id_nf_prod == 0 ? "null" : id_nf_prod.ToString()) + "\"" +
                "}]";

                return await wEstoque.InsertEstoque("iAxReserNFe", StringJson);
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    // The connection is opened and the parameters are bound outside the try, so a
                    // failure at this stage reaches the caller as an exception instead of a false
                    // result.
                    Conex1.Open();

                    string INSERT = "insert into estoque_prod_reservado (id_prod, qtd, id_user, id_nfe, id_nf_prod ) values" +
                            "( @id_prod, @qtd, @id_user, @id_nfe, @id_nf_prod ) ";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_prod", id_prod);
                        pgCom.Parameters.AddWithValue("qtd", qtd);
                        pgCom.Parameters.AddWithValue("id_user", id_user);
                        if (id_NFe == 0)
                            pgCom.Parameters.AddWithValue("id_nfe", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("id_nfe", id_NFe);

                        if (id_nf_prod == 0)
                            pgCom.Parameters.AddWithValue("id_nf_prod", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("id_nf_prod", id_nf_prod);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            SharedVariables.apps.ErrosSQL = ex.ToString();
                            if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            {
                                // When the error names the reservation id sequence, the sequence
                                // is created with increment 1 and start 1. The insert is not
                                // retried: the error is still emailed and the method returns
                                // false.
                                if (ex.ToString().Contains("public.estoque_prod_reservado_id_seq"))
                                {
                                    await update.ExcSql(SharedVariables.apps.StrConn, "CREATE SEQUENCE public.estoque_prod_reservado_id_seq INCREMENT 1 START 1;");
                                }
                                e_email.EnviaErro("InsertEstoque - InsertEstoqueReservados()", INSERT + "    " + ex.ToString());
                                Console.WriteLine(ex.ToString());
                            }
                            return false;
                        }
                    }
                }
            }
        }


    }
}
