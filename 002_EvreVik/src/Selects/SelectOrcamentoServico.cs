/*
 * Loads customer orders and their item lines from PostgreSQL into observable collections for the
 * UI, or hands the request to a web client when the application runs in web mode. All public
 * methods except ListaOrdemProducao first check SharedVariables.apps.VersaoWeb; when it is set,
 * the web client's result is stored in the matching property and returned. Otherwise each method
 * opens its own connection, runs SQL and builds the entity objects row by row. The three
 * order-list methods share one column shape and the same null-to-default reading pattern; the two
 * search methods differ only in the WHERE and ORDER BY picked by a search-mode string. Database
 * failures are caught inside each method, reported through EnviaErro and a message box, and the
 * method then returns what it had collected, or zero.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    /// <summary>
    /// No connection is kept between calls: each method opens and disposes one from the connection
    /// string it receives. The only state carried across calls is the four list properties, and
    /// each is replaced by the method that fills it.
    /// </summary>
    public class SelectOrcamentoServico
    {
        /// <summary>
        /// Photo loader used only by ListaPedidoProduto, once for each item row read, to fetch the
        /// product image.
        /// </summary>
        private classFoto auxFoto = new classFoto();

        /// <summary>
        /// The as cast yields null instead of throwing when the running application object is not
        /// of type App.
        /// </summary>
        private App app = Application.Current as App;

        /// <summary>
        /// Web client that the web-mode branches delegate to. Its methods take ids as strings, so
        /// callers convert with ToString before passing them.
        /// </summary>
        classWebOrcamentoPedido wOrcamentoPedido = new classWebOrcamentoPedido();

        /// <summary>
        /// Error reporter used by every catch block. Each call passes a label naming the method and
        /// the full exception text from ex.ToString().
        /// </summary>
        EnviaEmailSSL e_email = new EnviaEmailSSL();

        /// <summary>
        /// Result of ListaOrcamentoServico. It is replaced by a new collection at the start of each
        /// call, so a reference kept from an earlier call still holds the earlier rows.
        /// </summary>
        public ObservableCollection<classOrcamentoPedido> ListOrcamentoPedido { get; set; }
        /// <summary>
        /// Result of ListaOrcamentoPedidoID, holding the rows matched by a single order id.
        /// </summary>
        public ObservableCollection<classOrcamentoPedido> ListOrcamentoPedidoID { get; set; }
        /// <summary>
        /// Item lines of one order, filled by ListaPedidoProduto.
        /// </summary>
        public ObservableCollection<classPedidoProdCliente> ListPedidoProduto { get; set; }
        /// <summary>
        /// Result of ListaOrdemProducao. Unlike the other lists, it is only replaced after the
        /// connection opens and the search SQL is built. A failure before that point leaves the
        /// previous value in place, which is null before the first successful run.
        /// </summary>
        public ObservableCollection<classOrcamentoPedido> ListOrdemProducao { get; set; }

        private void AdicionaParametrosBusca(NpgsqlCommand Cmd1, string RazaoSocial, string DataINI, string DataFIM)
        {
            // Appending % turns the name into a prefix match for LIKE: "ABC" becomes "ABC%" and
            // matches every name starting with ABC. An empty or null name becomes just "%",
            // because C# concatenation treats null as empty, and that matches every non-null
            // razaosocial.
            Cmd1.Parameters.AddWithValue("razaosocial", RazaoSocial + "%");
            // NpgsqlDbType.Unknown sends the value as untyped text, so PostgreSQL infers its type
            // from the comparison with data_pedido; callers therefore pass a date string the
            // server can parse. A null date is sent as an empty string, not as a database NULL.
            // BETWEEN includes both ends, so orders dated exactly DataINI or DataFIM are returned.
            Cmd1.Parameters.Add(new NpgsqlParameter("dataini", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = DataINI ?? "" });
            Cmd1.Parameters.Add(new NpgsqlParameter("datafim", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = DataFIM ?? "" });
        }

        /// <summary>
        /// Loads the order whose id_pedido equals the given id, with its customer data, in the same
        /// row shape as the search lists. No cancellation or tipo filter is applied here, so any
        /// stored order with that id comes back. In web mode the id is passed to the web client as
        /// text.
        /// </summary>
        public async Task<ObservableCollection<classOrcamentoPedido>> ListaOrcamentoPedidoID(string StrCnn, Int32 id_pedido)
        {

            // A fresh collection is created before the mode check, so the property never keeps
            // rows from an earlier order, even when the web call or the query fails.
            ListOrcamentoPedidoID = new ObservableCollection<classOrcamentoPedido>();

            // Global switch between the web backend and direct database access. When it is set,
            // the connection string is not used and the web result is returned as is.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListOrcamentoPedidoID = await wOrcamentoPedido.ListaOrcamentoPedidoID(id_pedido.ToString());
                return ListOrcamentoPedidoID;
            }

            // The database branch contains no await, so the whole query runs synchronously on the
            // caller's thread before the task completes. Leaving the using block disposes the
            // connection on every path, including after the catch.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // The inner select joins each order to its customer in clifor and computes
                    // derived columns: fone, dias_atrazo, the payment-term text and the e-mail
                    // address. The outer select then filters the aliased result by id. PostgreSQL
                    // names an unaliased scalar subquery after its single output column, which is
                    // why desc_prazo and email can be read by name below. fone is built as "(ddd)
                    // number", so ddd 11 with numerofone 5551234 gives "(11) 5551234". It is taken
                    // from one f_setor 14 row picked by limit 1 with no ordering.
                    SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                            "(select ('(' || ddd || ') ' || f.numerofone) as fone " +
                            "from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), " +
                            "data_pedido,data_prev_entrega, finalizacao_op, " +
                            "CASE " +
                            "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                            "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                            "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) " +
                            "WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo," +
                            "id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete, id_user, " +
                            "c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                            "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                            "where p.id_clifor = c.id_clifor) as aa " +
                            "where id_pedido ='" + id_pedido.ToString() + "'";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // HasRows is false when no order has this id, and the method then
                            // returns the empty collection.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults used for nullable columns. A NULL leaves these
                                    // values in place, so the strings stay empty instead of null,
                                    // and tipo_frete -1 keeps a missing freight type apart from a
                                    // stored 0.
                                    string ped_obs = "";
                                    string desc_prazo = "";
                                    string num_oc_cliente = "";
                                    Int32 id_transp = 0;
                                    Int32 tipo_frete = -1;
                                    Int32 fracionamento = 0;
                                    Int32 dias_atrazo = 0;
                                    Int32 id_email = 0;
                                    Int32 id_prazo_pag = 0;
                                    Int32 id_representante = 0;
                                    string finalizacao_op = "";
                                    string fone = "";
                                    string email = "";
                                    string fase_pcp = "";

                                    // Each nullable column is tested with IsDBNull before it is
                                    // read, because the typed Get calls throw on NULL.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ped_obs"))) ped_obs = ds1.GetString(ds1.GetOrdinal("ped_obs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_transp"))) id_transp = ds1.GetInt32(ds1.GetOrdinal("id_transp"));
                                    // The completion date is passed on as text in the current
                                    // culture's short date format, not as a DateTime. An order
                                    // with no finalizacao_op keeps an empty string.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("finalizacao_op"))) finalizacao_op = ds1.GetDateTime(ds1.GetOrdinal("finalizacao_op")).ToShortDateString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_frete"))) tipo_frete = ds1.GetInt16(ds1.GetOrdinal("tipo_frete"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fracionamento"))) fracionamento = ds1.GetInt16(ds1.GetOrdinal("fracionamento"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_prazo"))) desc_prazo = ds1.GetString(ds1.GetOrdinal("desc_prazo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone"))) fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                    // dias_atrazo comes from the SQL CASE, where subtracting two
                                    // dates in PostgreSQL gives whole days. An open order due on
                                    // day 10 and read on day 15 gives 5. An order finished on day
                                    // 8 but due on day 10 gives -2, which the CASE turns into 0,
                                    // and one finished on day 13 gives 3. When data_prev_entrega
                                    // is NULL no branch matches, the column is NULL and the value
                                    // stays 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dias_atrazo"))) dias_atrazo = ds1.GetInt16(ds1.GetOrdinal("dias_atrazo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_email"))) id_email = ds1.GetInt32(ds1.GetOrdinal("id_email"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email"))) email = ds1.GetString(ds1.GetOrdinal("email"));
                                    // fase_pcp is read as a small integer and converted to text,
                                    // so 3 becomes "3"; a NULL leaves "".
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fase_pcp"))) fase_pcp = ds1.GetInt16(ds1.GetOrdinal("fase_pcp")).ToString();

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prazo_pag"))) id_prazo_pag = ds1.GetInt32(ds1.GetOrdinal("id_prazo_pag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_oc_cliente"))) num_oc_cliente = ds1.GetString(ds1.GetOrdinal("num_oc_cliente"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_representante"))) id_representante = ds1.GetInt32(ds1.GetOrdinal("id_representante"));

                                    // Columns read here without an IsDBNull check must be
                                    // non-null: the ids, cnpj_cpf, razaosocial, data_pedido,
                                    // fase_pedido, vlr_tot_ped, id_user, the three flags, tipo and
                                    // uf. A NULL in any of them throws, ends the loop and goes to
                                    // the catch, and the rows added so far are kept. The argument
                                    // order must match the classOrcamentoPedido constructor
                                    // exactly, because many neighbouring arguments share a type
                                    // and a swap would still compile.
                                    ListOrcamentoPedidoID.Add(new classOrcamentoPedido(ds1.GetInt32(ds1.GetOrdinal("id_pedido")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetString(ds1.GetOrdinal("cnpj_cpf")), ds1.GetString(ds1.GetOrdinal("razaosocial")), fone,
                                        ds1.GetDateTime(ds1.GetOrdinal("data_pedido")), id_prazo_pag, desc_prazo, ds1.GetInt16(ds1.GetOrdinal("fase_pedido")).ToString(),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_tot_ped")), tipo_frete, ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                        ped_obs, finalizacao_op, id_transp, ds1.GetBoolean(ds1.GetOrdinal("orcamento_conf")), fracionamento, dias_atrazo,
                                        ds1.GetBoolean(ds1.GetOrdinal("cancelado")), ds1.GetBoolean(ds1.GetOrdinal("libera_producao")),
                                        id_email, email, ds1.GetString(ds1.GetOrdinal("tipo")), fase_pcp, num_oc_cliente, ds1.GetString(ds1.GetOrdinal("uf")),
                                        id_representante));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reports the failure through EnviaErro, then shows the exception text in a
                    // modal message box that blocks until it is dismissed. The collection is still
                    // returned afterwards.
                    e_email.EnviaErro("SelectOrcamentoPedido - ObservableCollection<classOrcamentoPedido> ListaOrcamentoPedidoID()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
            }

            return ListOrcamentoPedidoID;
        }

        /// <summary>
        /// Searches orders by customer-name prefix and order-date range, with TipoBusca choosing
        /// one of several filters and sort orders. All modes share the same columns and the row
        /// reader below. TipoBusca is upper-cased and trimmed before matching, so " aberto "
        /// selects the ABERTO case, and an unknown value falls to the default query. A null
        /// TipoBusca throws at ToUpper inside the try, which is reported, and the empty list is
        /// returned.
        /// </summary>
        public async Task<ObservableCollection<classOrcamentoPedido>> ListaOrcamentoServico(string StrCnn, string DataINI, string DataFIM, string RazaoSocial, string TipoBusca)
        {
            // Created before the mode check, so a failing search yields an empty collection rather
            // than the previous search's rows.
            ListOrcamentoPedido = new ObservableCollection<classOrcamentoPedido>();

            // In web mode TipoBusca is forwarded unchanged, without the upper-casing and trimming
            // applied below.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListOrcamentoPedido = await wOrcamentoPedido.ListaOrcamentoPedido(DataINI, DataFIM, RazaoSocial, TipoBusca);
                return ListOrcamentoPedido;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Matching uses the upper-cased, trimmed value, so accented labels such as
                    // DIGITAÇÃO must arrive with their accents; "DIGITACAO" without them falls to
                    // the default case.
                    switch (TipoBusca.ToUpper().Trim())
                    {
                        // ABERTO selects non-cancelled orders with no finalizacao_op in phase 2 or
                        // 3. cancelado = 'F' is PostgreSQL's literal for boolean false. Sorting on
                        // a boolean expression with desc puts true first, so phase 2 rows come
                        // before phase 3 rows, and each group is sorted by razaosocial. Orders
                        // whose tipo is P, O or V are excluded, and so are orders with a NULL
                        // tipo, because <> against NULL is not true.
                        case "ABERTO":
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone " +
                                "from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, " +
                                "CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag, " +
                                "(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user, c.id_representante, " +
                                "ped_obs, id_transp, orcamento_conf, fracionamento,cancelado,libera_producao, id_email, " +
                                "(select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                                "and finalizacao_op is null and (fase_pedido = '2' or fase_pedido = '3') and (tipo <> 'P' and tipo <> 'O' and tipo <> 'V') " +
                                "order by fase_pedido = '2' desc, fase_pedido = '3' desc, fase_pedido = '1' desc, fase_pedido = '0' desc, razaosocial  ";
                            break;
                        // PRODUCAO selects unfinished, non-cancelled orders whose fase_pcp is
                        // below 4, whatever their fase_pedido. The boolean sort keys put
                        // fase_pedido 4 first, then 3, 2, 1 and 0, and then sort by name. Orders
                        // with a NULL fase_pcp are left out, because the comparison is not true
                        // for NULL.
                        case "PRODUCAO":
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                                "and finalizacao_op is null and (fase_pcp < '4') and (tipo <> 'P' and tipo <> 'O' and tipo <> 'V') " +
                                "order by fase_pedido = '4' desc, fase_pedido = '3' desc, fase_pedido = '2' desc, fase_pedido = '1' desc, fase_pedido = '0' desc, razaosocial  ";
                            break;
                        // ENTREGUE selects non-cancelled orders that have a finalizacao_op and
                        // fase_pedido 6. There is no ORDER BY, so rows arrive in whatever order
                        // the server returns them.
                        case "ENTREGUE":
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                                "and finalizacao_op is not null and (tipo <> 'P' and tipo <> 'O' and tipo <> 'V') and fase_pedido = '6'";
                            break;
                        // DIGITAÇÃO selects non-cancelled orders in phase 1, sorted by name and
                        // then with the highest id first within each name.
                        case "DIGITAÇÃO":
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao," +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                                "and fase_pedido = '1' and (tipo <> 'P' and tipo <> 'O' and tipo <> 'V') " +
                                "order by fase_pedido, razaosocial, id_pedido desc";
                            break;
                        // COTAÇÃO works like DIGITAÇÃO but for phase 2, with the same
                        // name-then-descending-id ordering.
                        case "COTAÇÃO":
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, " +
                                "CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag, " +
                                "(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user, c.id_representante, " +
                                "ped_obs, id_transp, orcamento_conf, fracionamento,cancelado,libera_producao, id_email, " +
                                "(select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                                "and fase_pedido = '2' and (tipo <> 'P' and tipo <> 'O' and tipo <> 'V') " +
                                "order by fase_pedido, razaosocial, id_pedido desc";
                            break;
                        // ATRASO runs two queries on the same connection: the first collects order
                        // ids, and the second query is built with an id filter taken from them.
                        // The date range is not used in this mode. Only the name prefix, the
                        // cancelado flag and the id list limit the final result.
                        case "ATRASO":
                            List<int> vlista = new List<int>();
                            // Picks each order once, through DISTINCT, when it has at least one
                            // non-cancelled item line with data_entrega before now() and its
                            // fase_pedido is above 3 and below 6, which for whole numbers means 4
                            // or 5.
                            SQL = "select DISTINCT c.id_pedido from pedido_prod_cliente p, pedido_cliente c " +
                                "where p.id_pedido = c.id_pedido and p.data_entrega < now() and p.cancelado_pedido = FALSE and c.fase_pedido >'3' " +
                                "and c.fase_pedido < '6'";

                            // This reader has to be finished before the second command runs,
                            // because an Npgsql connection serves one open reader at a time. The
                            // using blocks end it before the next query executes.
                            using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                            {
                                using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                                {
                                    if (ds1.HasRows)
                                    {
                                        while (ds1.Read())
                                        {
                                            vlista.Add(ds1.GetInt32(ds1.GetOrdinal("id_pedido")));
                                        }
                                    }
                                    ds1.Close();
                                }
                                Cmd1.Prepare();
                                Cmd1.Dispose();
                            }

                            // Builds an OR list from the collected ids. For ids 7 and 9, the first
                            // pass sets " and ( id_pedido = '7'" and then appends " or id_pedido =
                            // '7'", the second pass appends " or id_pedido = '9'", and the closing
                            // parenthesis is added below. The repeated first id matches the same
                            // rows.
                            string vsql = "";
                            foreach (Int32 v in vlista)
                            {
                                if (string.IsNullOrEmpty(vsql)) vsql = " and ( id_pedido = '" + v.ToString() + "'";
                                vsql = vsql + " or id_pedido = '" + v.ToString() + "'";
                            }

                            // With no overdue orders the list stays empty, and " and false" is
                            // appended so the final query returns no rows instead of every order.
                            if (!string.IsNullOrEmpty(vsql)) vsql = vsql + ")";
                            else vsql = " and false";

                            // Same column shape as the other modes, limited only by the name
                            // prefix and the id list. This mode has no ordering clause and no tipo
                            // exclusion.
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                               "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), " +
                               "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                               "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                               "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                               "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                               "vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao," +
                               "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                               "where cancelado = 'F' and p.id_clifor = c.id_clifor ) " +
                               "as aa where razaosocial like @razaosocial" + vsql;
                            break;
                        case "TODOS":
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where p.id_clifor = c.id_clifor) as aa " +
                                "where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                                "and (tipo <> 'P' and tipo <> 'O' and tipo <> 'V') " +
                                "order by fase_pedido = 1 desc, razaosocial, id_pedido desc";
                            break;
                        default:
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                            "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), " +
                            "data_pedido, data_prev_entrega, finalizacao_op, " +
                            "CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                            "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                            "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                            "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                            "vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                            "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                            "where p.id_clifor = c.id_clifor) as aa " +
                            "where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                            "and (tipo <> 'P' and tipo <> 'O' and tipo <> 'V') " +
                            "order by fase_pedido = 1, razaosocial, id_pedido desc";
                            break;
                    }

                    // Runs whichever SQL the switch left in place, including the rebuilt second
                    // query for ATRASO. All three parameters are bound in every mode, even when
                    // the text does not refer to the dates.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        AdicionaParametrosBusca(Cmd1, RazaoSocial, DataINI, DataFIM);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string ped_obs = "";
                                    string desc_prazo = "";
                                    string num_oc_cliente = "";
                                    Int32 id_transp = 0;
                                    Int32 tipo_frete = -1;
                                    Int32 fracionamento = 0;
                                    Int32 dias_atrazo = 0;
                                    Int32 id_email = 0;
                                    Int32 id_prazo_pag = 0;
                                    Int32 id_representante = 0;
                                    string finalizacao_op = "";
                                    string fone = "";
                                    string email = "";
                                    string fase_pcp = "";

                                    // Same null-safe reading and defaults as in
                                    // ListaOrcamentoPedidoID. The nullable columns and their
                                    // defaults should stay in step with that method and with
                                    // ListaOrdemProducao, so all three lists build comparable
                                    // objects.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ped_obs"))) ped_obs = ds1.GetString(ds1.GetOrdinal("ped_obs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_transp"))) id_transp = ds1.GetInt32(ds1.GetOrdinal("id_transp"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("finalizacao_op"))) finalizacao_op = ds1.GetDateTime(ds1.GetOrdinal("finalizacao_op")).ToShortDateString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_frete"))) tipo_frete = ds1.GetInt16(ds1.GetOrdinal("tipo_frete"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fracionamento"))) fracionamento = ds1.GetInt16(ds1.GetOrdinal("fracionamento"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prazo_pag"))) id_prazo_pag = ds1.GetInt32(ds1.GetOrdinal("id_prazo_pag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_prazo"))) desc_prazo = ds1.GetString(ds1.GetOrdinal("desc_prazo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone"))) fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dias_atrazo"))) dias_atrazo = ds1.GetInt16(ds1.GetOrdinal("dias_atrazo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_email"))) id_email = ds1.GetInt32(ds1.GetOrdinal("id_email"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email"))) email = ds1.GetString(ds1.GetOrdinal("email"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fase_pcp"))) fase_pcp = ds1.GetInt16(ds1.GetOrdinal("fase_pcp")).ToString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_oc_cliente"))) num_oc_cliente = ds1.GetString(ds1.GetOrdinal("num_oc_cliente"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_representante"))) id_representante = ds1.GetInt32(ds1.GetOrdinal("id_representante"));

                                    // Constructor arguments follow the same order as in
                                    // ListaOrcamentoPedidoID. A change to the classOrcamentoPedido
                                    // constructor has to be repeated in all three order-list
                                    // methods.
                                    ListOrcamentoPedido.Add(new classOrcamentoPedido(ds1.GetInt32(ds1.GetOrdinal("id_pedido")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetString(ds1.GetOrdinal("cnpj_cpf")), ds1.GetString(ds1.GetOrdinal("razaosocial")), fone, ds1.GetDateTime(ds1.GetOrdinal("data_pedido")),
                                        id_prazo_pag, desc_prazo, ds1.GetInt16(ds1.GetOrdinal("fase_pedido")).ToString(), ds1.GetDecimal(ds1.GetOrdinal("vlr_tot_ped")),
                                        tipo_frete, ds1.GetInt32(ds1.GetOrdinal("id_user")), ped_obs, finalizacao_op, id_transp,
                                        ds1.GetBoolean(ds1.GetOrdinal("orcamento_conf")), fracionamento, dias_atrazo, ds1.GetBoolean(ds1.GetOrdinal("cancelado")),
                                        ds1.GetBoolean(ds1.GetOrdinal("libera_producao")), id_email, email, ds1.GetString(ds1.GetOrdinal("tipo")), fase_pcp, num_oc_cliente,
                                        ds1.GetString(ds1.GetOrdinal("uf")), id_representante));
                                }
                                ds1.Close();
                            }
                        }
                        Cmd1.Prepare();
                        Cmd1.Dispose();
                    }
                    Conex1.Close();
                }
                catch (Exception ex)
                {
                    // The label passed on failure names ListaOrcamentoPedido. The returned
                    // collection holds the rows read before the error.
                    e_email.EnviaErro("SelectOrcamentoPedido - ObservableCollection<classOrcamentoPedido> ListaOrcamentoPedido()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
            }

            // When the database branch finds nothing or fails, this returns an empty collection,
            // not null.
            return ListOrcamentoPedido;
        }


        /// <summary>
        /// Production-order search with the same parameters and row shape as ListaOrcamentoServico,
        /// but filtering mostly on fase_pcp. It is synchronous and has no web branch, so it always
        /// queries the database. TipoBusca is matched exactly as given, with no upper-casing or
        /// trimming, and the DIGITACAO label here has no accents.
        /// </summary>
        public ObservableCollection<classOrcamentoPedido> ListaOrdemProducao(string StrCnn, string DataINI, string DataFIM, string RazaoSocial, string TipoBusca)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    switch (TipoBusca)
                    {
                        case "DIGITACAO":
                            // DIGITACAO selects non-cancelled orders with fase_pcp 2, sorted by
                            // name. The phone subquery in this method picks a row with f_setor 4
                            // instead of the 14 used by the order searches.
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, " +
                                "CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                                "and  fase_pcp = '2' order by razaosocial  ";
                            break;

                        // PRODUZIDA selects non-cancelled orders with fase_pcp 4 and has no
                        // ordering clause.
                        case "PRODUZIDA":
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                                "and fase_pcp = 4";
                            break;
                        // CANCELADA selects fase_pcp 0 among orders whose cancelado flag is false.
                        // The order-level cancellation flag itself is not what this mode tests.
                        case "CANCELADA":
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                                "and fase_pcp = '0'";
                            break;
                        // NOVO selects non-cancelled orders with fase_pcp 1 and has no ordering
                        // clause.
                        case "NOVO":
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim " +
                                "and fase_pcp = '1'";
                            break;
                        // ATRASO here works like the same mode in ListaOrcamentoServico. The
                        // difference is that the first query tests cancelado_ordem on the item
                        // line and fase_pcp below 4, instead of cancelado_pedido and fase_pedido.
                        case "ATRASO":
                            List<int> vlista = new List<int>();
                            // The trailing semicolon simply ends this single statement and is
                            // accepted by PostgreSQL.
                            SQL = "select DISTINCT c.id_pedido from pedido_prod_cliente p, pedido_cliente c " +
                                "where p.id_pedido = c.id_pedido and p.data_entrega < now() and p.cancelado_ordem = FALSE and c.fase_pcp < '4';";

                            using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                            {
                                using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                                {
                                    if (ds1.HasRows)
                                    {
                                        while (ds1.Read())
                                        {
                                            vlista.Add(ds1.GetInt32(ds1.GetOrdinal("id_pedido")));
                                        }
                                    }
                                }
                            }

                            // Same id-list construction as in ListaOrcamentoServico: ids 7 and 9
                            // give " and ( id_pedido = '7' or id_pedido = '7' or id_pedido =
                            // '9')", and an empty list gives " and false", so no rows are
                            // returned.
                            string vsql = "";
                            foreach (Int32 v in vlista)
                            {
                                if (string.IsNullOrEmpty(vsql)) vsql = " and ( id_pedido = '" + v.ToString() + "'";
                                vsql = vsql + " or id_pedido = '" + v.ToString() + "'";
                            }

                            if (!string.IsNullOrEmpty(vsql)) vsql = vsql + ")";
                            else vsql = " and false";

                            // Final overdue query: the name prefix plus the id list, with no date
                            // range, no tipo filter and no ordering.
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor ) " +
                                "as aa where razaosocial like @razaosocial" + vsql;

                            break;
                        // PRODUCAO selects non-cancelled orders with fase_pcp 3, sorted by name.
                        case "PRODUCAO":
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where cancelado = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim and fase_pcp = '3' order by razaosocial  ";
                            break;
                        case "TODOS":
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim order by fase_pcp = 1 desc, fase_pcp = 2 desc, fase_pcp = 3 desc, fase_pcp = 4 desc, fase_pcp = 0, razaosocial";
                            break;
                        default:
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor, cnpj_cpf, razaosocial, c.uf, " +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), " +
                                "data_pedido, data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) " +
                                "WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) " +
                                "WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) " +
                                "THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), " +
                                "vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao, " +
                                "id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c " +
                                "where p.id_clifor = c.id_clifor " +
                                ") as aa where razaosocial like @razaosocial and data_pedido BETWEEN @dataini and @datafim order by fase_pcp = 1 desc, fase_pcp = 2 desc, fase_pcp = 3 desc, fase_pcp = 4 desc, fase_pcp = 0, razaosocial";
                            break;
                    }

                    // The list is created only here, after the SQL has been built and, for ATRASO,
                    // after its first query has run.
                    ListOrdemProducao = new ObservableCollection<classOrcamentoPedido>();
                    // Executes the chosen search with the shared name and date parameters bound by
                    // AdicionaParametrosBusca.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        AdicionaParametrosBusca(Cmd1, RazaoSocial, DataINI, DataFIM);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string ped_obs = "";
                                    string desc_prazo = "";
                                    string num_oc_cliente = "";
                                    Int32 id_transp = 0;
                                    Int32 tipo_frete = -1;
                                    Int32 fracionamento = 0;
                                    Int32 dias_atrazo = 0;
                                    Int32 id_email = 0;
                                    Int32 id_prazo_pag = 0;
                                    Int32 id_representante = 0;
                                    string finalizacao_op = "";
                                    string fone = "";
                                    string email = "";
                                    string fase_pcp = "";

                                    // Same null-safe reading and defaults as the other two order
                                    // lists, written with braces. Keep the three in step when a
                                    // column is added or changes nullability.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ped_obs")))
                                    {
                                        ped_obs = ds1.GetString(ds1.GetOrdinal("ped_obs"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_transp")))
                                    {
                                        id_transp = ds1.GetInt32(ds1.GetOrdinal("id_transp"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("finalizacao_op")))
                                    {
                                        finalizacao_op = ds1.GetDateTime(ds1.GetOrdinal("finalizacao_op")).ToShortDateString();
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_frete")))
                                    {
                                        tipo_frete = ds1.GetInt16(ds1.GetOrdinal("tipo_frete"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fracionamento")))
                                    {
                                        fracionamento = ds1.GetInt16(ds1.GetOrdinal("fracionamento"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prazo_pag")))
                                    {
                                        id_prazo_pag = ds1.GetInt32(ds1.GetOrdinal("id_prazo_pag"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_prazo")))
                                    {
                                        desc_prazo = ds1.GetString(ds1.GetOrdinal("desc_prazo"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone")))
                                    {
                                        fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dias_atrazo")))
                                    {
                                        dias_atrazo = ds1.GetInt16(ds1.GetOrdinal("dias_atrazo"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_email")))
                                    {
                                        id_email = ds1.GetInt32(ds1.GetOrdinal("id_email"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email")))
                                    {
                                        email = ds1.GetString(ds1.GetOrdinal("email"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fase_pcp")))
                                    {
                                        fase_pcp = ds1.GetInt16(ds1.GetOrdinal("fase_pcp")).ToString();
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_oc_cliente")))
                                        num_oc_cliente = ds1.GetString(ds1.GetOrdinal("num_oc_cliente"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_representante"))) id_representante = ds1.GetInt32(ds1.GetOrdinal("id_representante"));

                                    // Same constructor argument order as the other two order
                                    // lists; the non-null columns read here throw on NULL and send
                                    // control to the catch.
                                    ListOrdemProducao.Add(new classOrcamentoPedido(ds1.GetInt32(ds1.GetOrdinal("id_pedido")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_clifor")), ds1.GetString(ds1.GetOrdinal("cnpj_cpf")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")), fone, ds1.GetDateTime(ds1.GetOrdinal("data_pedido")),
                                        id_prazo_pag, desc_prazo, ds1.GetInt16(ds1.GetOrdinal("fase_pedido")).ToString(),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_tot_ped")), tipo_frete,
                                        ds1.GetInt32(ds1.GetOrdinal("id_user")), ped_obs, finalizacao_op, id_transp, ds1.GetBoolean(ds1.GetOrdinal("orcamento_conf")),
                                        fracionamento, dias_atrazo, ds1.GetBoolean(ds1.GetOrdinal("cancelado")), ds1.GetBoolean(ds1.GetOrdinal("libera_producao")),
                                        id_email, email, ds1.GetString(ds1.GetOrdinal("tipo")), fase_pcp, num_oc_cliente, ds1.GetString(ds1.GetOrdinal("uf")),
                                        id_representante));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reports the failure with the ListaOrdemProducao label and shows the
                    // exception. The method then returns the property as it stands.
                    e_email.EnviaErro("SelectOrcamentoPedido - ObservableCollection<classOrcamentoPedido> ListaOrdemProducao()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
            }

            // Returns null if the first call failed before the list was created; otherwise it
            // returns the rows read so far.
            return ListOrdemProducao;
        }

        /// <summary>
        /// Returns the highest id_pedido in pedido_cliente, or the web client's value in web mode.
        /// max() over the whole table always yields exactly one row, so the loop returns on its
        /// first pass. On an empty table max is NULL, GetInt32 throws, the catch reports the error
        /// and the method returns 0.
        /// </summary>
        public async Task<Int32> MaxIdPedido(string StrCnn)
        {

            if (SharedVariables.apps.VersaoWeb)
            {
                return await wOrcamentoPedido.SelectMaxID();
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // The aggregate has no WHERE clause, so every row of pedido_cliente is
                    // considered.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("select max(id_pedido) as id_pedido from pedido_cliente", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id_pedido"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    e_email.EnviaErro("SelectOrcamentoPedido - MaxIdPedido()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
            }

            // Reached only after a caught failure, because the aggregate query always produces a
            // row.
            return 0;
        }

        /// <summary>
        /// Loads the item lines of one order with product data, reserved stock, the quantity left
        /// to produce and a product photo. An id_prod of 0 returns every line of the order; any
        /// other value limits the result to lines for that product.
        /// </summary>
        public async Task<ObservableCollection<classPedidoProdCliente>> ListaPedidoProduto(string StrConn, Int32 Id_pedido, Int32 id_prod)
        {
            // Replaced before the mode check, so each call starts from an empty collection.
            ListPedidoProduto = new ObservableCollection<classPedidoProdCliente>();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListPedidoProduto = await wOrcamentoPedido.ListaPedidoProduto(Id_pedido.ToString(), id_prod.ToString());
                return ListPedidoProduto;
            }


            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // 0 is the value meaning all products. The two SQL texts differ only in the
                    // extra pp.id_prod condition.
                    if (id_prod == 0)
                    {
                        // usar_estoque is the quantity reserved for this order in
                        // estoque_prod_reservado, or 0 when no reservation row joins. produzir is
                        // qtd minus that, so qtd 10 with 4 reserved gives 6, and with no
                        // reservation it gives 10. em_estoq takes the stock column chosen by
                        // ax_padrao: 1 uses qtd_estq_mp, 2 uses qtd_estq_pe, and any other value
                        // uses qtd_estq_pa. The LEFT OUTER JOIN on id_prod keeps lines that have
                        // no reservation.
                        SQL = "Select aaa.*, (qtd - usar_estoque) as produzir "
                    + "from ( SELECT pp.id, pp.id_pedido, pp.id_prod, pp.fase, pp.fase_pcp_prod, "
                    + "pp.cod_cliente, p.codigo, p.descricao, cast(pp.aliq_ipi as varchar) as aliq_ipi, pp.qtd, "
                    + "CASE WHEN(pf.usar_estoque IS NULL) THEN(0) ELSE pf.usar_estoque END as usar_estoque, "
                    + "CASE WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp "
                    + "WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe " +
                    "ELSE p.qtd_estq_pa " +
                        "END as em_estoq, p.unid_uso, pp.vlr_unit, pp.vlr_desc, pp.vlr_total, pp.qtd_entregue, pp.data_entrega, " +
                    "pp.cancelado_pedido, pp.cancelado_ordem, p.ax_padrao, " +
                    "pp.qtd_produzida, p.controlar_estoque, pp.obs_produto, p.id_tipo_servico, pp.tipo_desconto " +
                    "FROM produto_cad p, pedido_prod_cliente pp " +
                    "LEFT OUTER JOIN(select id_pedido, id_prod, qtd as usar_estoque from estoque_prod_reservado where id_pedido =  '" + Id_pedido.ToString() + "') as pf USING(id_prod) " +
                    "where p.id_prod = pp.id_prod and pp.id_pedido =  '" + Id_pedido.ToString() + "') as AAA";
                    }
                    else
                    {
                        // Same query as the all-products branch, with an added pp.id_prod filter
                        // for the one product requested.
                        SQL = "Select aaa.*, (qtd - usar_estoque) as produzir "
                            + "from ( SELECT pp.id, pp.id_pedido, pp.id_prod, pp.fase, pp.fase_pcp_prod, "
                            + "pp.cod_cliente, p.codigo, p.descricao, cast(pp.aliq_ipi as varchar) as aliq_ipi, pp.qtd, "
                            + "CASE WHEN(pf.usar_estoque IS NULL) THEN(0) ELSE pf.usar_estoque END as usar_estoque, "
                            + "CASE WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp "
                            + "WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe " +
                            "ELSE p.qtd_estq_pa " +
                                "END as em_estoq, p.unid_uso, pp.vlr_unit, pp.vlr_desc, pp.vlr_total, pp.qtd_entregue, pp.data_entrega, " +
                            "pp.cancelado_pedido, pp.cancelado_ordem, p.ax_padrao, " +
                            "pp.qtd_produzida, p.controlar_estoque, pp.obs_produto, p.id_tipo_servico, pp.tipo_desconto " +
                            "FROM produto_cad p, pedido_prod_cliente pp " +
                            "LEFT OUTER JOIN(select id_pedido, id_prod, qtd as usar_estoque from estoque_prod_reservado where id_pedido =  '" + Id_pedido.ToString() + "') as pf USING(id_prod) " +
                            "where p.id_prod = pp.id_prod and pp.id_prod = '" + id_prod.ToString() + "' and pp.id_pedido =  '" + Id_pedido.ToString() + "') as AAA";
                    }

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults for nullable columns: tipo_desconto falls back to
                                    // "SD", aliq_ipi to "0", and the text fields to empty strings.
                                    Int32 id_tipo_servico = 0;
                                    string data_entrega = "";
                                    string cod_fornecedor = "";
                                    string aliq_ipi = "0";
                                    string obs_produto = "";
                                    string tipo_desconto = "SD";

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_entrega")))
                                    {
                                        data_entrega = ds1.GetDateTime(ds1.GetOrdinal("data_entrega")).ToShortDateString();
                                    }
                                    // The cod_cliente column is what fills the cod_fornecedor
                                    // value passed to the constructor.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_cliente")))
                                    {
                                        cod_fornecedor = ds1.GetString(ds1.GetOrdinal("cod_cliente"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("obs_produto")))
                                    {
                                        obs_produto = ds1.GetString(ds1.GetOrdinal("obs_produto"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_tipo_servico")))
                                    {
                                        id_tipo_servico = ds1.GetInt32(ds1.GetOrdinal("id_tipo_servico"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_desconto")))
                                    {
                                        tipo_desconto = ds1.GetString(ds1.GetOrdinal("tipo_desconto"));
                                    }
                                    // aliq_ipi arrives as text because the query casts it to
                                    // varchar. The value "NT" is replaced with "0", any other
                                    // value such as "12" is kept as read, and NULL leaves the
                                    // default "0".
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliq_ipi")))
                                    {
                                        if (ds1.GetString(ds1.GetOrdinal("aliq_ipi")).Equals("NT")) aliq_ipi = "0";
                                        else aliq_ipi = ds1.GetString(ds1.GetOrdinal("aliq_ipi"));
                                    }

                                    // id_prod is read into a local because the photo lookup needs
                                    // it before the line object is built.
                                    Int32 iprod = ds1.GetInt32(ds1.GetOrdinal("id_prod"));

                                    // Runs one photo query for each line, using the same
                                    // connection string. This is the only await in the database
                                    // branch, so the method can yield here partway through the
                                    // rows while the reader and connection stay open.
                                    System.Windows.Media.Imaging.BitmapImage imgProd = await auxFoto.SelectFoto(iprod, StrConn);

                                    // A product with no stored photo gets the placeholder image
                                    // from the Icons assembly, loaded through a relative
                                    // pack-style URI.
                                    if (imgProd == null)
                                    {
                                        imgProd = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                                    }

                                    // When cancelado_pedido is true, both phase values are forced
                                    // to "5" regardless of fase and fase_pcp_prod; otherwise they
                                    // are the stored integers as text, so fase 2 gives "2". The
                                    // leading "F" and the trailing run of false and zero values
                                    // are fixed arguments, not read from the row. As in the order
                                    // lists, columns read without IsDBNull must be non-null, or
                                    // the row throws and ends the loop.
                                    ListPedidoProduto.Add(new classPedidoProdCliente("F", imgProd, ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_pedido")), ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetBoolean(ds1.GetOrdinal("cancelado_pedido")) == true ? "5" : ds1.GetInt32(ds1.GetOrdinal("fase")).ToString(),
                                        ds1.GetBoolean(ds1.GetOrdinal("cancelado_pedido")) == true ? "5" : ds1.GetInt32(ds1.GetOrdinal("fase_pcp_prod")).ToString(),
                                        cod_fornecedor, ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd")), ds1.GetDecimal(ds1.GetOrdinal("usar_estoque")), ds1.GetDecimal(ds1.GetOrdinal("produzir")),
                                        ds1.GetDecimal(ds1.GetOrdinal("em_estoq")), ds1.GetString(ds1.GetOrdinal("unid_uso")), 0,
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_unit")), ds1.GetDecimal(ds1.GetOrdinal("vlr_desc")), ds1.GetDecimal(ds1.GetOrdinal("vlr_total")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_entregue")), data_entrega, ds1.GetBoolean(ds1.GetOrdinal("cancelado_pedido")),
                                        ds1.GetBoolean(ds1.GetOrdinal("cancelado_ordem")), aliq_ipi, ds1.GetInt16(ds1.GetOrdinal("ax_padrao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_produzida")), ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")),
                                        obs_produto, id_tipo_servico, false, 0, false, 0, 0, 0, 0, 0, tipo_desconto));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure, the lines read so far stay in the returned collection.
                    e_email.EnviaErro("SelectOrcamentoPedido - ObservableCollection<classPedidoProdCliente> ListaPedidoProduto()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
            }
            return ListPedidoProduto;
        }

        /// <summary>
        /// Returns the highest id in pedido_prod_cliente. Its single-row, empty-table and web-mode
        /// behaviour is the same as MaxIdPedido.
        /// </summary>
        public async Task<Int32> MaxIdPedidoProd(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wOrcamentoPedido.SelectMaxIDProd();
            }


            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("select max(id) as id from pedido_prod_cliente", Conex1))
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
                    e_email.EnviaErro("SelectOrcamentoPedido - MaxIdPedidoProd()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
            }

            // Reached only after a caught failure, because the aggregate query always yields one
            // row.
            return 0;
        }
        /// <summary>
        /// Sums vlr_total over the item lines of one order; lines of 10.50 and 4.50 return 15.00.
        /// In web mode the id is sent as text to the web client instead.
        /// </summary>
        public async Task<Decimal> SelectTotalProd(string StrCnn, Int32 id_pedido)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wOrcamentoPedido.SelectTotalPedido(id_pedido.ToString());
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("select sum(vlr_total) as vlr_total from pedido_prod_cliente where id_pedido='" + id_pedido.ToString() + "'", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // An order with no item lines makes sum return NULL rather
                                    // than 0, and this check turns that into 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vlr_total")))
                                    {
                                        return ds1.GetDecimal(ds1.GetOrdinal("vlr_total"));
                                    }
                                    else return 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    e_email.EnviaErro("SelectOrcamentoPedido - SelectTotalProd()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
            }
            // Reached after a caught failure, so a failed query looks the same to the caller as an
            // order with no lines.
            return 0;
        }

    }
}
