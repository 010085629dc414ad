/*
 * Reads service orders, the items under each order and the auxiliary lines under each item from
 * PostgreSQL through Npgsql, mapping rows into ObservableCollections of view-model objects, and
 * returns the current highest id of each of the three tables. Each method opens its own
 * connection, runs one query with synchronous calls and reads the rows in a loop; none of them
 * awaits anything, so the work is done before the returned Task is handed back. The three query
 * methods also store their result in a public property and return that same instance, so the
 * property holds the outcome of the latest call. Exceptions are caught inside each method: the
 * text goes to Aux.MessagemErrosPostgres, and only when that returns false is it also sent to the
 * email helper and shown in a message box. The method then returns whatever it had gathered.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectPedidoServico
    {
        /// <summary>
        /// Reassigned by BuscaPedidoServ only after the connection has opened, so a failed Open
        /// leaves the previous collection in place, or null if the method never succeeded before.
        /// </summary>
        public ObservableCollection<ClassPedidoServico> ListPedServ { get; set; }
        /// <summary>
        /// Shared by BuscaProdServ and BuscaProdServPendente; each replaces it, so it reflects
        /// whichever of the two ran last.
        /// </summary>
        public ObservableCollection<ClassProdServ> ListProdServ { get; set; }
        /// <summary>
        /// Replaced on every call to BuscaProdAuxServ, before the connection is opened.
        /// </summary>
        public ObservableCollection<ClassAuxServ> ListProdAuxServ { get; set; }

        /// <summary>
        /// Used only in the catch blocks, which pass it the method label and the stack trace.
        /// </summary>
        private EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Its MessagemErrosPostgres result decides whether an exception is also emailed and shown;
        /// false means it is.
        /// </summary>
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        public async Task<ObservableCollection<ClassPedidoServico>> BuscaPedidoServ(string StrCnn, string DataINI, string DataFIM, string Busca, string TipoBusca, string Coluna, string Texto)
        {
            classWebSetores w_web = new classWebSetores();
            String SQL = "";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    // Only the value is bound as a parameter; Coluna itself becomes part of the
                    // statement text.
                    string ParamentoBusca = Coluna + "@Texto";
                    // With no Texto, the filter becomes a substring match of Busca on
                    // razao_social. An empty Busca yields '%%', which matches every non-null name.
                    if (Texto.Equals("")) ParamentoBusca = "razao_social like '%' || @Busca || '%'";
                    string fase_pedido = "";
                    switch (TipoBusca)
                    {
                        case "CANCELADOS": fase_pedido = "fase_pedido = 0 AND "; break;
                        case "AGUARDANDO_APROVAÇÃO": fase_pedido = "fase_pedido = 2 AND "; break;
                        case "EM_SERVIÇO_(PENDENTES)": fase_pedido = "fase_pedido BETWEEN '3' AND '4' AND "; break;
                        case "SERVIÇO_JÁ_ENTREGUE": fase_pedido = "fase_pedido BETWEEN '5' AND '6' AND "; break;
                        case "TODOS": fase_pedido = ""; break;
                    }
                    Conex1.Open();
                    // The inner subquery attaches the linked client's razaosocial to each order.
                    // The outer LEFT JOIN reads clifor a second time as the carrier, which gives
                    // nome_transp. nome_cliente falls back to the order's own razao_social when no
                    // client is linked. Both joins are LEFT, so orders without a client or carrier
                    // still appear.
                    SQL = "select p.*, t.razaosocial as nome_transp, (case when p.id_clifor is NULL then p.razao_social else p.razaosocial END) as nome_cliente " +
                          "   from(select pc.*, c.razaosocial from pedido_serv_cliente pc left JOIN clifor c on c.id_clifor = pc.id_clifor) as p LEFT JOIN clifor t on p.id_transp = t.id_clifor " +
                          "WHERE " + fase_pedido + " data_pedido BETWEEN @DataINI and @DataFIM and " + ParamentoBusca;
                    // Created after Open, so rows gathered by an earlier call are discarded only
                    // once the connection works.
                    ListPedServ = new ObservableCollection<ClassPedidoServico>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // NpgsqlDbType.Unknown sends the string untyped and lets the server infer
                        // a type from the comparison with data_pedido. The dates therefore arrive
                        // as text in a format the server accepts.
                        Cmd1.Parameters.Add(new NpgsqlParameter("DataINI", NpgsqlDbType.Unknown) { Value = (object)DataINI ?? DBNull.Value });
                        Cmd1.Parameters.Add(new NpgsqlParameter("DataFIM", NpgsqlDbType.Unknown) { Value = (object)DataFIM ?? DBNull.Value });
                        // Bound even when Texto is empty; the fallback condition does not
                        // reference it, so it is ignored in that case.
                        Cmd1.Parameters.Add(new NpgsqlParameter("Texto", NpgsqlDbType.Unknown) { Value = (object)Texto ?? DBNull.Value });
                        // Typed as text so that the || concatenation with the '%' wildcards
                        // resolves as string concatenation.
                        Cmd1.Parameters.Add(new NpgsqlParameter("Busca", NpgsqlDbType.Text) { Value = (object)Busca ?? DBNull.Value });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // An empty result skips the loop and leaves ListPedServ as an empty
                            // collection.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Fallbacks for nullable columns. Ids and numbers default to
                                    // 0, tipo_frete defaults to -1 so that an absent freight type
                                    // differs from a stored 0, strings default to "", and
                                    // finalizacao_serv defaults to DateTime.MinValue.
                                    int id_nfe_entrada = 0;
                                    int id_transp = 0;
                                    int tipo_frete = -1;
                                    int id_clifor = 0; int id_prazo_pag = 0; int num_nf_cliente = 0;
                                    string nome_transp = ""; string fone_1 = ""; string fone_2 = "";
                                    // This local email holds the row's address and, inside the
                                    // loop, hides the email-helper field of the same name.
                                    string ped_obs_geral = ""; string cpf_cnpj = ""; string email = "";
                                    DateTime finalizacao_serv = new DateTime();

                                    // Each nullable column is checked with IsDBNull before it is
                                    // read, because the typed getters throw on NULL.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_clifor"))) id_clifor = ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cpf_cnpj"))) cpf_cnpj = ds1.GetString(ds1.GetOrdinal("cpf_cnpj"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone_1"))) fone_1 = ds1.GetString(ds1.GetOrdinal("fone_1"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone_2"))) fone_2 = ds1.GetString(ds1.GetOrdinal("fone_2"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfe_entrada"))) id_nfe_entrada = ds1.GetInt32(ds1.GetOrdinal("id_nfe_entrada"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ped_obs_geral"))) ped_obs_geral = ds1.GetString(ds1.GetOrdinal("ped_obs_geral"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("finalizacao_serv"))) finalizacao_serv = ds1.GetDateTime(ds1.GetOrdinal("finalizacao_serv"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_transp"))) id_transp = ds1.GetInt32(ds1.GetOrdinal("id_transp"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_frete"))) tipo_frete = ds1.GetInt32(ds1.GetOrdinal("tipo_frete"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nome_transp"))) nome_transp = ds1.GetString(ds1.GetOrdinal("nome_transp"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email"))) email = ds1.GetString(ds1.GetOrdinal("email"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prazo_pag"))) id_prazo_pag = ds1.GetInt32(ds1.GetOrdinal("id_prazo_pag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nf_cliente"))) num_nf_cliente = ds1.GetInt32(ds1.GetOrdinal("num_nf_cliente"));
                                    // Columns read here without a null check (id_pedido,
                                    // razao_social, fase_pedido, vlr_tot_ped, id_user, cancelado,
                                    // tipo, novo_servico, data_pedido) must be non-null. A NULL in
                                    // any of them throws into the catch below, and rows added
                                    // before it stay in the list.
                                    ListPedServ.Add(new ClassPedidoServico(
                                              ds1.GetInt32(ds1.GetOrdinal("id_pedido")),
                                              id_clifor,
                                              cpf_cnpj,
                                              ds1.GetString(ds1.GetOrdinal("razao_social")),
                                              ds1.GetInt32(ds1.GetOrdinal("fase_pedido")),
                                              ds1.GetDecimal(ds1.GetOrdinal("vlr_tot_ped")),
                                              ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                              tipo_frete,
                                              id_transp,
                                              nome_transp,
                                              fone_1,
                                              fone_2,
                                              email,
                                              id_prazo_pag,
                                              ds1.GetBoolean(ds1.GetOrdinal("cancelado")),
                                              ds1.GetString(ds1.GetOrdinal("tipo")),
                                              id_nfe_entrada,
                                              num_nf_cliente,
                                              ds1.GetBoolean(ds1.GetOrdinal("novo_servico")),
                                              ds1.GetDateTime(ds1.GetOrdinal("data_pedido")),
                                              ped_obs_geral,
                                              finalizacao_serv
                                              ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reporting happens only when the helper returns false. Either way the
                    // exception is swallowed and execution continues to the return.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        // Sends the method label together with only the stack trace, while the
                        // message box shows the full exception text.
                        this.email.EnviaErro("SelectPedidoServico BuscaPedidoServ()", ex.StackTrace.ToString());
                        MessageBox.Show("SelectPedidoServico BuscaPedidoServ()" + "\r\n\r\n" + ex.ToString(),
                            "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                };
            }
            // Returns the property itself, so callers and the property share one collection
            // instance.
            return ListPedServ;
        }

        /// <summary>
        /// Returns the highest id_pedido in pedido_serv_cliente, or 0 when the table is empty or
        /// the query fails; ids 1, 2 and 7 give 7.
        /// </summary>
        public async Task<int> MaxIdPed(string StrCnn)
        {
            int MaxIdProd = 0;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // max() without GROUP BY always yields exactly one row, which holds NULL for
                    // an empty table.
                    String SQL = "Select max(id_pedido) as id from pedido_serv_cliente;";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The NULL from an empty table leaves MaxIdProd at 0.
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
                    // Same reporting rule as the other methods; a failure also returns 0, which
                    // cannot be told apart from an empty table.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectPedidoServico MaxIdPed()", ex.StackTrace.ToString());
                        MessageBox.Show("SelectPedidoServico MaxIdPed()" + "\r\n\r\n" + ex.ToString(),"SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                };
            }
            // The value comes straight from max(); nothing is added to it.
            return MaxIdProd;
        }

#region PRODUTO_SERVIÇO
        /// <summary>
        /// Loads every item row of one service order, matched through id_ped_serv. The integer is
        /// written into the statement as a quoted literal, so id_pedido 42 gives id_ped_serv='42',
        /// which PostgreSQL coerces to the column type.
        /// </summary>
        public async Task<ObservableCollection<ClassProdServ>> BuscaProdServ(string StrCnn, int id_pedido)
        {
            String SQL = "";
            // Created before the try, so a failed connection or query returns an empty or partial
            // collection rather than a previous one.
            ListProdServ = new ObservableCollection<ClassProdServ>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    SQL = " select * from pedido_prod_servico where id_ped_serv='" + id_pedido.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Absent dates stay DateTime.MinValue and absent texts stay
                                    // "", so callers see defaults instead of nulls.
                                    DateTime data_prev_entrega = new DateTime();
                                    DateTime data_finalizado = new DateTime();
                                    DateTime data_fabricacao = new DateTime();
                                    string marca = "";
                                    string modelo = "";
                                    string num_serie = "";
                                    string desc_servico_cli = "";
                                    string desc_serv_realizado = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("marca"))) marca = ds1.GetString(ds1.GetOrdinal("marca"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modelo"))) modelo = ds1.GetString(ds1.GetOrdinal("modelo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_serie"))) num_serie = ds1.GetString(ds1.GetOrdinal("num_serie"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_fabricacao"))) data_fabricacao = ds1.GetDateTime(ds1.GetOrdinal("data_fabricacao"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_servico_cli"))) desc_servico_cli = ds1.GetString(ds1.GetOrdinal("desc_servico_cli"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_serv_realizado"))) desc_serv_realizado = ds1.GetString(ds1.GetOrdinal("desc_serv_realizado"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_prev_entrega"))) data_prev_entrega = ds1.GetDateTime(ds1.GetOrdinal("data_prev_entrega"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_finalizado"))) data_finalizado = ds1.GetDateTime(ds1.GetOrdinal("data_finalizado"));
                                    // id, id_ped_serv, descricao_prod, em_garantia, vlr_servico
                                    // and fase are read without null checks and must be non-null.
                                    // The final constructor argument is false for every row.
                                    ListProdServ.Add(new ClassProdServ(
                                              ds1.GetInt32(ds1.GetOrdinal("id")),
                                              ds1.GetInt32(ds1.GetOrdinal("id_ped_serv")),
                                              ds1.GetString(ds1.GetOrdinal("descricao_prod")),
                                              marca,
                                              modelo,
                                              num_serie,
                                              data_fabricacao,
                                              ds1.GetBoolean(ds1.GetOrdinal("em_garantia")),
                                              desc_servico_cli,
                                              desc_serv_realizado,
                                              data_prev_entrega,
                                              data_finalizado,
                                              ds1.GetDecimal(ds1.GetOrdinal("vlr_servico")),
                                              ds1.GetInt32(ds1.GetOrdinal("fase")),
                                              false
                                              ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Swallowed after optional reporting; the collection built so far is returned.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectPedidoServico BuscaProdServ()", ex.StackTrace.ToString());
                        MessageBox.Show("SelectPedidoServico BuscaProdServ()" + "\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                };
            }
            return ListProdServ;
        }

        /// <summary>
        /// Loads items of all orders whose fase_pedido is 3 or 4, the same range that
        /// BuscaPedidoServ uses for EM_SERVIÇO_(PENDENTES). The comma join keeps only items whose
        /// id_ped_serv matches an existing order.
        /// </summary>
        public async Task<ObservableCollection<ClassProdServ>> BuscaProdServPendente(string StrCnn)
        {
            String SQL = "";
            // Overwrites the same ListProdServ that BuscaProdServ fills, so the two calls cannot
            // hold separate results.
            ListProdServ = new ObservableCollection<ClassProdServ>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // select * returns the columns of both tables; the mapping below reads item
                    // columns by name.
                    SQL = "select * from pedido_prod_servico p, pedido_serv_cliente c where p.id_ped_serv = c.id_pedido and c.fase_pedido BETWEEN '3' AND '4'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Same defaults and null handling as in BuscaProdServ, so the
                                    // two methods produce identically shaped objects.
                                    DateTime data_prev_entrega = new DateTime();
                                    DateTime data_finalizado = new DateTime();
                                    DateTime data_fabricacao = new DateTime();
                                    string marca = "";
                                    string modelo = "";
                                    string num_serie = "";
                                    string desc_servico_cli = "";
                                    string desc_serv_realizado = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("marca"))) marca = ds1.GetString(ds1.GetOrdinal("marca"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modelo"))) modelo = ds1.GetString(ds1.GetOrdinal("modelo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_serie"))) num_serie = ds1.GetString(ds1.GetOrdinal("num_serie"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_fabricacao"))) data_fabricacao = ds1.GetDateTime(ds1.GetOrdinal("data_fabricacao"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_servico_cli"))) desc_servico_cli = ds1.GetString(ds1.GetOrdinal("desc_servico_cli"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_serv_realizado"))) desc_serv_realizado = ds1.GetString(ds1.GetOrdinal("desc_serv_realizado"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_prev_entrega"))) data_prev_entrega = ds1.GetDateTime(ds1.GetOrdinal("data_prev_entrega"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_finalizado"))) data_finalizado = ds1.GetDateTime(ds1.GetOrdinal("data_finalizado"));
                                    // The final constructor argument is false for every row, as in
                                    // BuscaProdServ.
                                    ListProdServ.Add(new ClassProdServ(
                                              ds1.GetInt32(ds1.GetOrdinal("id")),
                                              ds1.GetInt32(ds1.GetOrdinal("id_ped_serv")),
                                              ds1.GetString(ds1.GetOrdinal("descricao_prod")),
                                              marca,
                                              modelo,
                                              num_serie,
                                              data_fabricacao,
                                              ds1.GetBoolean(ds1.GetOrdinal("em_garantia")),
                                              desc_servico_cli,
                                              desc_serv_realizado,
                                              data_prev_entrega,
                                              data_finalizado,
                                              ds1.GetDecimal(ds1.GetOrdinal("vlr_servico")),
                                              ds1.GetInt32(ds1.GetOrdinal("fase")),
                                              false
                                              ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failure reporting mirrors BuscaProdServ, with this method's label.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectPedidoServico BuscaProdServPendente()", ex.StackTrace.ToString());
                        MessageBox.Show("SelectPedidoServico BuscaProdServPendente()" + "\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                };
            }
            return ListProdServ;
        }

        /// <summary>
        /// Returns the highest id in pedido_prod_servico, or 0 when the table is empty or the query
        /// fails.
        /// </summary>
        public async Task<int> MaxIdServ(string StrCnn)
        {
            int MaxIdProd = 0;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // As in MaxIdPed, max() returns one row, holding NULL for an empty table.
                    String SQL = "Select max(id) as id from pedido_prod_servico;";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The NULL from an empty table keeps the result at 0.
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
                        email.EnviaErro("SelectPedidoServico MaxIdServ()", ex.StackTrace.ToString());
                        MessageBox.Show("SelectPedidoServico MaxIdServ()" + "\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                };
            }
            return MaxIdProd;
        }
        #endregion

        #region AUXILIAR_SERVIÇO
        public async Task<ObservableCollection<ClassAuxServ>> BuscaProdAuxServ(string StrCnn, int id_prod_serv, int id = 0)
        {
            String SQL = "";
            ListProdAuxServ = new ObservableCollection<ClassAuxServ>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // An id of 0 selects the per-item query, so an auxiliary row whose id is 0
                    // cannot be fetched on its own.
                    if (id == 0)
                    {
                        // The inner join with produto_cad adds code, description and unit, and
                        // drops any line whose product is absent. servico is true exactly when the
                        // product has a non-null id_tipo_servico.
                        SQL = "select s.*, p.codigo, p.descricao, p.unid_uso, case WHEN p.id_tipo_servico is not NULL THEN TRUE else FALSE end as servico from pedido_aux_serv s, produto_cad p where s.id_prod = p.id_prod and s.id_prod_serv = '" + id_prod_serv.ToString() + "'";
                    }
                    else
                    {
                        // Same columns and join, filtered by the line's own id; at most one row is
                        // expected.
                        SQL = "select s.*, p.codigo, p.descricao, p.unid_uso, case WHEN p.id_tipo_servico is not NULL THEN TRUE else FALSE end as servico from pedido_aux_serv s, produto_cad p where s.id_prod = p.id_prod and s.id = '" + id.ToString() + "'";
                    }
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Every column here is read without a null check. A NULL in
                                    // codigo, descricao, unid_uso or any numeric field throws into
                                    // the catch, keeping the rows read so far.
                                    ListProdAuxServ.Add(new ClassAuxServ(
                                              ds1.GetInt32(ds1.GetOrdinal("id")),
                                              ds1.GetInt32(ds1.GetOrdinal("id_prod_serv")),
                                              ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                              ds1.GetString(ds1.GetOrdinal("codigo")),
                                              ds1.GetString(ds1.GetOrdinal("descricao")),
                                              ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                              ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                              ds1.GetDecimal(ds1.GetOrdinal("vlr_unitario")),
                                              ds1.GetDecimal(ds1.GetOrdinal("vlr_total")),
                                              ds1.GetBoolean(ds1.GetOrdinal("servico"))
                                              ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reporting follows the shared pattern; the possibly partial ListProdAuxServ
                    // is still returned.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectPedidoServico BuscaProdAuxServ()", ex.StackTrace.ToString());
                        MessageBox.Show("SelectPedidoServico BuscaProdAuxServ()" + "\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                };
            }
            return ListProdAuxServ;
        }

        /// <summary>
        /// Returns the highest id in pedido_aux_serv, or 0 when the table is empty or the query
        /// fails.
        /// </summary>
        public async Task<int> MaxAuxIdServ(string StrCnn)
        {
            int MaxIdProd = 0;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // One result row holding NULL when pedido_aux_serv has no rows.
                    String SQL = "Select max(id) as id from pedido_aux_serv;";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Leaves the result at 0 on that NULL.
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
                        email.EnviaErro("SelectPedidoServico MaxAuxIdServ()", ex.StackTrace.ToString());
                        MessageBox.Show("SelectPedidoServico MaxAuxIdServ()" + "\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                };
            }
            // 0 here means either an empty table or a caught failure.
            return MaxIdProd;
        }
        #endregion


    }
}
