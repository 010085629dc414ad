/*
 * Reads customer orders and quotes, their product lines, order totals, highest ids, customer
 * order-number matches and NF-e links from PostgreSQL, or from web-service classes when
 * SharedVariables.apps.VersaoWeb is set and the method has a web branch. On the database path each
 * method opens its own NpgsqlConnection from the string it is given, runs one query (two for the
 * ATRASO searches), and maps each row into a view-model object. List methods also store the new
 * collection in the matching public property, so the return value and the property hold the same
 * instance. Every catch block passes the exception text to Aux.MessagemErrosPostgres first and
 * only emails and shows it when that returns false. After an error the method still returns
 * whatever it had collected, or 0.
 */
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EvreVik.Selects
{
    /// <summary>
    /// Holds no connection between calls, so the methods can be called in any order. Only the
    /// result properties and the helper objects below persist between calls.
    /// </summary>
    public class SelectOrcamentoPedido
    {
        /// <summary>
        /// Used only by ListaPedidoProduto, which asks it for one picture per product line while it
        /// reads the rows.
        /// </summary>
        classFoto auxFoto = new classFoto();

        App app = Application.Current as App;
        /// <summary>
        /// Every catch block sends an error report through this object. The report carries a label
        /// naming the method and the exception text; ListaOrdemProducao also prepends the SQL it
        /// was running.
        /// </summary>
        Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Each catch block first gives MessagemErrosPostgres the full exception text. A true
        /// result suppresses the email and the message box, so that method decides which database
        /// errors stay silent.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// One web client serves every web-mode call made on this object. ListaOrdemProducao is the
        /// exception: it creates its own classWebOrdemProducao on each call instead.
        /// </summary>
        classWebOrcamentoPedido wOrcamentoPedido = new classWebOrcamentoPedido();

        /// <summary>
        /// ListaOrcamentoPedido replaces this collection with a new instance on every call rather
        /// than clearing it. Anything still holding the old reference keeps the old rows and never
        /// sees the new ones.
        /// </summary>
        public ObservableCollection<classOrcamentoPedido> ListOrcamentoPedido { get; set; }
        /// <summary>
        /// ListaOrcamentoPedidoID assigns a new instance here on each call, which is also the
        /// collection it returns.
        /// </summary>
        public ObservableCollection<classOrcamentoPedido> ListOrcamentoPedidoID { get; set; }
        /// <summary>
        /// BuscaProdutosEnviadosNFe replaces this collection with a new instance on each call. Each
        /// entry holds one NF-e number, its exit date and the quantity sent.
        /// </summary>
        public ObservableCollection<ClassPedidoProdNFe> ListPedidoProdEnvioNFe { get; set; }

        /// <summary>
        /// ListaPedidoProduto replaces this collection on each call. It holds either every line of
        /// one order or a single line, depending on the id argument.
        /// </summary>
        public ObservableCollection<classPedidoProdCliente> ListPedidoProduto { get; set; }
        /// <summary>
        /// ListaOrdemProducao replaces this collection on each call. Its items use the same
        /// classOrcamentoPedido type as the order lists.
        /// </summary>
        public ObservableCollection<classOrcamentoPedido> ListOrdemProducao { get; set; }
        /// <summary>
        /// Returns the header rows of the order whose id_pedido equals the argument, built with the
        /// same column set and row mapping as ListaOrcamentoPedido. It applies no cancelado, tipo
        /// or date filter, so a cancelled order is still returned. The list is empty when no order
        /// matches or when an error is caught before the first row is read.
        /// </summary>
        public async Task<ObservableCollection<classOrcamentoPedido>> ListaOrcamentoPedidoID(string StrCnn, int id_pedido)
        {
            ListOrcamentoPedidoID = new ObservableCollection<classOrcamentoPedido>();
            // In web mode StrCnn is ignored. The web call's collection becomes both the property
            // value and the result.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListOrcamentoPedidoID = await wOrcamentoPedido.ListaOrcamentoPedidoID(id_pedido.ToString());
                return ListOrcamentoPedidoID;
            }
            // The using block closes the connection on every exit: the normal return, the early
            // web return never opens it, and a handled exception.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The inner query joins pedido_cliente to clifor on id_clifor. Correlated
                    // subselects add the first clifor_fone row with f_setor 14, formatted as
                    // "(ddd) number", plus desc_prazo from aux_prazo_pagamento and the address
                    // from clifor_email. dias_atrazo counts days late and never goes negative.
                    // Example: with no finalizacao_op and data_prev_entrega 10 days before today
                    // it is 10. When finished 3 days after the due date it is 3. When finished
                    // early it is 0. The outer query then keeps only the requested id.
                    SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone) as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), data_pedido, data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento, cancelado, libera_producao, id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where p.id_clifor = c.id_clifor) as aa where id_pedido ='" + id_pedido.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            // With no rows the loop is skipped and the collection stays empty,
                            // which callers receive as "not found".
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // These locals receive the columns that may be NULL. Each
                                    // keeps its default when the column is NULL: tipo_frete uses
                                    // -1 so a missing value differs from a real 0, and the text
                                    // fields use "".
                                    string ped_obs = "";
                                    string desc_prazo = "";
                                    string num_oc_cliente = "";
                                    int id_transp = 0, tipo_frete = -1, fracionamento = 0, dias_atrazo = 0, id_email = 0, id_prazo_pag = 0, id_representante = 0;
                                    string finalizacao_op = "", fone = "", email = "", fase_pcp = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ped_obs"))) ped_obs = ds1.GetString(ds1.GetOrdinal("ped_obs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_transp"))) id_transp = ds1.GetInt32(ds1.GetOrdinal("id_transp"));
                                    // A finish date becomes a culture-formatted short date string.
                                    // NULL leaves "", which a display shows as blank.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("finalizacao_op"))) finalizacao_op = ds1.GetDateTime(ds1.GetOrdinal("finalizacao_op")).ToShortDateString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_frete"))) tipo_frete = ds1.GetInt16(ds1.GetOrdinal("tipo_frete"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fracionamento"))) fracionamento = ds1.GetInt16(ds1.GetOrdinal("fracionamento"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_prazo"))) desc_prazo = ds1.GetString(ds1.GetOrdinal("desc_prazo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone"))) fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dias_atrazo"))) dias_atrazo = ds1.GetInt16(ds1.GetOrdinal("dias_atrazo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_email"))) id_email = ds1.GetInt32(ds1.GetOrdinal("id_email"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email"))) email = ds1.GetString(ds1.GetOrdinal("email"));
                                    // fase_pcp is read as a 16-bit integer and turned into text.
                                    // NULL leaves "", not "0".
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fase_pcp"))) fase_pcp = ds1.GetInt16(ds1.GetOrdinal("fase_pcp")).ToString() ;
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prazo_pag"))) id_prazo_pag = ds1.GetInt32(ds1.GetOrdinal("id_prazo_pag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_oc_cliente"))) num_oc_cliente = ds1.GetString(ds1.GetOrdinal("num_oc_cliente"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_representante"))) id_representante = ds1.GetInt32(ds1.GetOrdinal("id_representante"));
                                    // Columns passed straight to the constructor, such as
                                    // cnpj_cpf, razaosocial, data_pedido, vlr_tot_ped, id_user and
                                    // the three booleans, are read without a NULL check. A NULL in
                                    // any of them throws inside the loop. The catch below handles
                                    // it, and the rows added before that point stay in the list.
                                    ListOrcamentoPedidoID.Add(new classOrcamentoPedido(ds1.GetInt32(ds1.GetOrdinal("id_pedido")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                                    ds1.GetString(ds1.GetOrdinal("cnpj_cpf")),
                                                                                    ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                                                                    fone,
                                                                                    ds1.GetDateTime(ds1.GetOrdinal("data_pedido")),
                                                                                    id_prazo_pag,
                                                                                    desc_prazo,
                                                                                    ds1.GetInt16(ds1.GetOrdinal("fase_pedido")).ToString(),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("vlr_tot_ped")),
                                                                                    tipo_frete,
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                                                                    ped_obs,
                                                                                    finalizacao_op,
                                                                                    id_transp,
                                                                                    ds1.GetBoolean(ds1.GetOrdinal("orcamento_conf")),
                                                                                    fracionamento,
                                                                                    dias_atrazo,
                                                                                    ds1.GetBoolean(ds1.GetOrdinal("cancelado")),
                                                                                    ds1.GetBoolean(ds1.GetOrdinal("libera_producao")),
                                                                                    id_email, email, ds1.GetString(ds1.GetOrdinal("tipo")), fase_pcp, num_oc_cliente,
                                                                                    ds1.GetString(ds1.GetOrdinal("uf")), id_representante));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // MessagemErrosPostgres returning true means the message was already dealt
                    // with. Otherwise the full exception text is emailed and then shown in a modal
                    // box, which blocks the calling thread until the user closes it.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectOrcamentoPedido - ObservableCollection<classOrcamentoPedido> ListaOrcamentoPedidoID()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            // This is reached after normal completion and after a handled error alike. Callers
            // cannot tell an empty result from a failed query by the return value.
            return ListOrcamentoPedidoID;
        }
        /// <summary>
        /// Builds the order and quote list for one search mode (TipoBusca) over a data_pedido
        /// range, with an optional column filter. All modes share the ListaOrcamentoPedidoID column
        /// set. They differ only in the WHERE conditions appended after the derived table and in
        /// ORDER BY. Except for ATRASO, every mode drops tipo P, OS and VS.
        /// </summary>
        public async Task<ObservableCollection<classOrcamentoPedido>> ListaOrcamentoPedido(string StrCnn, string DataINI, 
            string DataFIM, string Busca, string TipoBusca, string Coluna, string Texto)
        {
            ListOrcamentoPedido = new ObservableCollection<classOrcamentoPedido>();
            if (SharedVariables.apps.VersaoWeb)
            {
                // In web mode only the two dates, Busca and TipoBusca go to the web client. Coluna
                // and Texto take no part in that path.
                ListOrcamentoPedido = await wOrcamentoPedido.ListaOrcamentoPedido(DataINI, DataFIM, Busca, TipoBusca);
                return ListOrcamentoPedido;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Coluna is placed directly in front of the @texto placeholder, so it must
                    // carry both the column name and its operator. For example, a Coluna of
                    // "id_pedido = " gives "id_pedido = @texto". A Texto of null makes the Equals
                    // call on the next line throw, which the catch turns into an empty result.
                    string Colunas = Coluna + "@texto";
                    // With no Texto the filter falls back to a name search. For a Busca of "SILVA"
                    // the condition becomes razaosocial like '%SILVA%', and an empty Busca gives
                    // '%%', which matches every non-null name.
                    if (Texto.Equals("")) Colunas = "razaosocial like @busca";
                    string tipoBusca;
                    tipoBusca = TipoBusca;
                    // The case labels are compared as exact strings, accents and case included.
                    // "DIGITACAO" without the cedilla, for instance, does not match "DIGITAÇÃO"
                    // and falls to the default query.
                    switch (tipoBusca)
                    {
                        case "TODOS":
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), data_pedido, data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento, cancelado, libera_producao, id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and (tipo != 'P' and tipo != 'OS' and tipo != 'VS') order by fase_pedido = 1 desc, razaosocial, id_pedido desc";
                            break;
                        case "DIGITAÇÃO":
                            // DIGITAÇÃO keeps only rows with cancelado false and fase_pedido 1.
                            // The derived table already drops cancelled rows before the outer
                            // filters run.
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone) as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), data_pedido, data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento, cancelado, libera_producao, id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and fase_pedido = '1' and (tipo != 'P' and tipo != 'OS' and tipo != 'VS') order by fase_pedido, razaosocial, id_pedido desc";
                            break;
                        case "COTAÇÃO":
                            // COTAÇÃO has the same shape as DIGITAÇÃO but selects fase_pedido 2.
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), data_pedido, data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento, cancelado, libera_producao, id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and fase_pedido = '2' and (tipo != 'P' and tipo != 'OS' and tipo != 'VS') order by fase_pedido, razaosocial, id_pedido desc";
                            break;
                        case "ATRASO":
                            // ATRASO runs in two steps on the same open connection. First it
                            // collects the ids of late orders, then it builds an id filter for the
                            // main query.
                            List<int> Lista_id_pedido = new List<int>();
                            // An order counts as late when at least one of its product lines has
                            // data_entrega before now(), is not cancelled on the order side, and
                            // the order's fase_pedido is above 3 and below 6, i.e. 4 or 5 for
                            // integer phases. DISTINCT keeps one id per order even when several
                            // lines are late.
                            string SQL_Atrazo = "select DISTINCT c.id_pedido from pedido_prod_cliente p, pedido_cliente c where p.id_pedido = c.id_pedido and p.data_entrega < now() and p.cancelado_pedido = FALSE and c.fase_pedido >'3' and c.fase_pedido < '6'";
                            using (NpgsqlCommand Cmd2 = new NpgsqlCommand(SQL_Atrazo, Conex1))
                            {
                                using (NpgsqlDataReader ds2 = Cmd2.ExecuteReader(CommandBehavior.Default))
                                {
                                    if (ds2.HasRows)
                                    {
                                        while (ds2.Read())
                                        {
                                            Lista_id_pedido.Add(ds2.GetInt32(ds2.GetOrdinal("id_pedido")));
                                        }
                                    }
                                }
                            }
                            // The id filter is built as a chain of ORs. For ids 7 and 9 it becomes
                            // " and ( id_pedido = '7' or id_pedido = '7' or id_pedido = '9')",
                            // because the first pass both opens the group and appends the first
                            // id. The repeated term matches the same rows.
                            string busca_adicional = "";
                            foreach (int ped in Lista_id_pedido)
                            {
                                if (string.IsNullOrEmpty(busca_adicional)) busca_adicional = " and ( id_pedido = '" + ped.ToString() + "'";
                                busca_adicional = busca_adicional + " or id_pedido = '" + ped.ToString() + "'";
                            }
                            // The closing parenthesis is added only when the group was opened.
                            // With no late orders the filter becomes " and false", so the main
                            // query returns no rows instead of failing on an empty group.
                            if (!string.IsNullOrEmpty(busca_adicional)) busca_adicional += ")";
                            else busca_adicional = " and false";
                            // The ATRASO main query ignores the date range and the P/OS/VS
                            // exclusion. Instead it keeps only tipo 'V' rows whose id is in the
                            // late list, and it has no ORDER BY, so row order is whatever
                            // PostgreSQL returns. @data_ini and @data_fim are still added as
                            // parameters below but are not referenced here.
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), data_pedido, data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento, cancelado, libera_producao, id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and tipo = 'V' " + busca_adicional;
                            break;
                        case "ENTREGUE":
                            // ENTREGUE keeps non-cancelled orders in fase_pedido 6 that have a
                            // finalizacao_op date. Without an ORDER BY their order is not fixed.
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), data_pedido, data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento, cancelado, libera_producao, id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and finalizacao_op is not null and (tipo != 'P' and tipo != 'OS' and tipo != 'VS') and fase_pedido = '6'";
                            break;
                        case "ABERTO":
                            // ABERTO keeps unfinished, non-cancelled orders in fase_pedido 2 or 3.
                            // The ordering puts phase 2 before phase 3 and then sorts by
                            // razaosocial, with no id tiebreak.
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and finalizacao_op is null and (fase_pedido = '2' or fase_pedido = '3') and (tipo != 'P' and tipo != 'OS' and tipo != 'VS') order by fase_pedido = '2' desc, fase_pedido = '3' desc, fase_pedido = '1' desc, fase_pedido = '0' desc, razaosocial ";
                            break;
                        case "PRODUCAO":
                            // PRODUCAO filters on fase_pcp below 4 instead of fase_pedido and
                            // requires finalizacao_op to be NULL. The boolean DESC chain orders
                            // rows by fase_pedido 4, 3, 2, 1, 0, then by razaosocial. Example:
                            // rows in phases 1 and 4 come out with the phase 4 row first.
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and finalizacao_op is null and (fase_pcp < '4') and (tipo != 'P' and tipo != 'OS' and tipo != 'VS') order by fase_pedido = '4' desc, fase_pedido = '3' desc, fase_pedido = '2' desc, fase_pedido = '1' desc, fase_pedido = '0' desc, razaosocial ";
                            break;
                        default:
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 14 and f.id_clifor = c.id_clifor limit 1 ), data_pedido, data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and (tipo != 'P' and tipo != 'OS' and tipo != 'VS') order by fase_pedido = 1, razaosocial, id_pedido desc";
                            break;
                    }
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // NpgsqlDbType.Unknown sends each value as text and leaves its type for
                        // PostgreSQL to work out from the comparison it appears in. All four
                        // parameters are added whatever the mode, even when the chosen SQL does
                        // not mention some of them.
                        Cmd1.Parameters.Add(new NpgsqlParameter("texto", NpgsqlDbType.Unknown) { Value = Texto });
                        // The % wildcards are added here, so a caller passes only the plain
                        // fragment and gets a contains match, not a prefix match.
                        Cmd1.Parameters.Add(new NpgsqlParameter("busca", NpgsqlDbType.Unknown) { Value = "%" + Busca + "%" });
                        // Null dates become "". In the modes that compare data_pedido, the strings
                        // must be text PostgreSQL can read as a date; otherwise the query fails
                        // and the catch handles it.
                        Cmd1.Parameters.Add(new NpgsqlParameter("data_ini", NpgsqlDbType.Unknown) { Value = DataINI ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("data_fim", NpgsqlDbType.Unknown) { Value = DataFIM ?? "" });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string ped_obs = "";
                                    string desc_prazo = "";
                                    string num_oc_cliente = "";
                                    // Same NULL defaults as in ListaOrcamentoPedidoID: tipo_frete
                                    // -1, the other numbers 0, the text fields "".
                                    int id_transp = 0, tipo_frete = -1, fracionamento = 0, dias_atrazo = 0, id_email = 0, id_prazo_pag = 0, id_representante = 0;
                                    string finalizacao_op = "", fone = "", email = "", fase_pcp = "";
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
                                    // The row mapping matches ListaOrcamentoPedidoID argument for
                                    // argument, except that tipo is trimmed here. Surrounding
                                    // spaces in the stored value are removed before it reaches the
                                    // view model.
                                    ListOrcamentoPedido.Add(new classOrcamentoPedido(ds1.GetInt32(ds1.GetOrdinal("id_pedido")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                                    ds1.GetString(ds1.GetOrdinal("cnpj_cpf")),
                                                                                    ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                                                                    fone,
                                                                                    ds1.GetDateTime(ds1.GetOrdinal("data_pedido")),
                                                                                    id_prazo_pag,
                                                                                    desc_prazo,
                                                                                    ds1.GetInt16(ds1.GetOrdinal("fase_pedido")).ToString(),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("vlr_tot_ped")),
                                                                                    tipo_frete,
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                                                                    ped_obs,
                                                                                    finalizacao_op,
                                                                                    id_transp,
                                                                                    ds1.GetBoolean(ds1.GetOrdinal("orcamento_conf")),
                                                                                    fracionamento,
                                                                                    dias_atrazo,
                                                                                    ds1.GetBoolean(ds1.GetOrdinal("cancelado")),
                                                                                    ds1.GetBoolean(ds1.GetOrdinal("libera_producao")),
                                                                                    id_email, email, ds1.GetString(ds1.GetOrdinal("tipo")).Trim(), fase_pcp, num_oc_cliente,
                                                                                    ds1.GetString(ds1.GetOrdinal("uf")), id_representante));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are handled as in the other methods. The label names
                    // ListaOrcamentoPedido so the emailed report can be traced to this search.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectOrcamentoPedido - ObservableCollection<classOrcamentoPedido> ListaOrcamentoPedido()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return ListOrcamentoPedido;
        }
        /// <summary>
        /// Builds the production order list from pedido_cliente using the same column set, but
        /// filters and sorts mostly on fase_pcp. The phone subselect uses f_setor 4 instead of 14.
        /// The TipoBusca labels here have no accents, so they are a different set from those of
        /// ListaOrcamentoPedido.
        /// </summary>
        public async Task<ObservableCollection<classOrcamentoPedido>> ListaOrdemProducao(string StrCnn, string DataINI,
            string DataFIM, string Busca, string TipoBusca, string Coluna, string Texto)
        {
            ListOrdemProducao = new ObservableCollection<classOrcamentoPedido>();
            if (SharedVariables.apps.VersaoWeb)
            {
                // Unlike the order list, the web path for production orders forwards all six
                // filter arguments, Coluna and Texto included.
                EvreVik.classWebServiceRestFull.classWebOrdemProducao wOrdemProd = new EvreVik.classWebServiceRestFull.classWebOrdemProducao();
                ListOrdemProducao = await wOrdemProd.ListaOrdemProducao(DataINI, DataFIM, Busca, TipoBusca, Coluna, Texto);
                return ListOrdemProducao;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                // SQL is declared outside the try so the catch can put the text of the failing
                // query into the emailed report.
                string SQL = "";
                try
                {
                    Conex1.Open();
                    // Same filter rule as ListaOrcamentoPedido: Coluna needs its own operator
                    // before @texto, and an empty Texto switches to razaosocial LIKE '%Busca%'.
                    string Colunas = Coluna + "@texto";
                    if (Texto.Equals("")) Colunas = "razaosocial like @busca";
                    string tipoBusca;
                    tipoBusca = TipoBusca;
                    switch (tipoBusca)
                    {
                        case "TODOS":
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and fase_pcp <> 5 order by id_pedido desc, fase_pcp = 1 desc, fase_pcp = 2 desc, fase_pcp = 3 desc, fase_pcp = 4 desc, fase_pcp = 0, razaosocial";
                            break;
                        case "DIGITACAO":
                            // DIGITACAO keeps non-cancelled orders with fase_pcp 2, sorted by name
                            // only.
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and  fase_pcp = '2' order by razaosocial  ";
                            break;
                        case "PRODUZIDA":
                            // PRODUZIDA keeps non-cancelled orders with fase_pcp 4 and has no
                            // ORDER BY.
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and fase_pcp = '4'";
                            break;
                        case "CANCELADA":
                            // CANCELADA selects fase_pcp 0 among rows whose cancelado is false.
                            // The order-level cancel flag is therefore not what this mode uses.
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete, id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and fase_pcp = '0'";
                            break;
                        case "NOVO":
                            // NOVO keeps non-cancelled orders with fase_pcp 1 and has no ORDER BY.
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and fase_pcp = '1'";
                            break;
                        case "ATRASO":
                            List<int> Lista_id_pedido = new List<int>();
                            // The production delay check differs from the order list's ATRASO. It
                            // tests cancelado_ordem instead of cancelado_pedido, and fase_pcp
                            // below 4 instead of a fase_pedido window. A line with a passed
                            // data_entrega still marks its order late.
                            string SQL_Atrazo = "select DISTINCT c.id_pedido from pedido_prod_cliente p, pedido_cliente c where p.id_pedido = c.id_pedido and p.data_entrega < now() and p.cancelado_ordem = FALSE and c.fase_pcp < '4';";
                            using (NpgsqlCommand Cmd2 = new NpgsqlCommand(SQL_Atrazo, Conex1))
                            {
                                using (NpgsqlDataReader ds2 = Cmd2.ExecuteReader(CommandBehavior.Default))
                                {
                                    if (ds2.HasRows)
                                    {
                                        while (ds2.Read())
                                        {
                                            Lista_id_pedido.Add(ds2.GetInt32(ds2.GetOrdinal("id_pedido")));
                                        }
                                    }
                                }
                            }
                            string busca_adicional = "";
                            // This builds the same OR chain as in ListaOrcamentoPedido: ids 7 and
                            // 9 give " and ( id_pedido = '7' or id_pedido = '7' or id_pedido =
                            // '9')", and no ids give " and false".
                            foreach (int ped in Lista_id_pedido)
                            {
                                if (string.IsNullOrEmpty(busca_adicional)) busca_adicional = " and ( id_pedido = '" + ped.ToString() + "'";
                                busca_adicional = busca_adicional + " or id_pedido = '" + ped.ToString() + "'";
                            }
                            if (!string.IsNullOrEmpty(busca_adicional)) busca_adicional += ")";
                            else busca_adicional = " and false";
                            // The late-order query here adds no date range and no tipo filter,
                            // only Colunas and the id list. Its rows come back in no fixed order.
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor ) as aa where " + Colunas + busca_adicional;
                            break;
                        case "PRODUCAO":
                            // PRODUCAO keeps non-cancelled orders with fase_pcp 3, newest id
                            // first.
                            SQL = "select * from (SELECT fase_pedido,id_pedido, p.num_oc_cliente, p.id_clifor,cnpj_cpf,razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where cancelado = 'F' and p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim and fase_pcp = '3' order by id_pedido desc, razaosocial  ";
                            break;
                        default:
                            // The default case keeps cancelled orders and sorts fase_pcp 1, 2, 3,
                            // 4 first, in that order. After them come rows with any other
                            // fase_pcp, where non-zero values sort before 0 because fase_pcp = 0
                            // is ascending. Within each group rows sort by razaosocial.
                            SQL = "select * from (SELECT fase_pedido, id_pedido, p.num_oc_cliente, p.id_clifor, cnpj_cpf, razaosocial, c.uf, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido, data_prev_entrega, finalizacao_op, CASE WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(finalizacao_op is not NULL and(finalizacao_op - data_prev_entrega) <= 0) THEN(0) WHEN(finalizacao_op is not NULL) THEN(finalizacao_op - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user, c.id_representante, ped_obs, id_transp, orcamento_conf, fracionamento,cancelado, libera_producao,  id_email, (select e.email from clifor_email e where e.id_email = p.id_email), tipo, fase_pcp from pedido_cliente p, clifor c where p.id_clifor = c.id_clifor ) as aa where " + Colunas + " and data_pedido BETWEEN @data_ini and @data_fim order by fase_pcp = 1 desc, fase_pcp = 2 desc, fase_pcp = 3 desc, fase_pcp = 4 desc, fase_pcp = 0, razaosocial";
                            break;
                    }
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(new NpgsqlParameter("texto", NpgsqlDbType.Unknown) { Value = Texto });
                        Cmd1.Parameters.Add(new NpgsqlParameter("busca", NpgsqlDbType.Unknown) { Value = "%" + Busca + "%" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("data_ini", NpgsqlDbType.Unknown) { Value = DataINI ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("data_fim", NpgsqlDbType.Unknown) { Value = DataFIM ?? "" });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string ped_obs = "";
                                    string desc_prazo = "";
                                    string uf = "";
                                    // This mapping guards more columns than the order lists.
                                    // id_user defaults to -1, uf to "" and libera_producao to
                                    // false, so rows missing those values still load instead of
                                    // throwing.
                                    int id_transp = 0, tipo_frete = -1, id_user = -1, fracionamento = 0, dias_atrazo = 0, id_email = 0, id_prazo_pag = 0, id_representante = 0;
                                    string finalizacao_op = "", fone = "", fase_pcp = "", num_oc_cliente = "", email = "";
                                    bool libera_producao = false;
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
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("libera_producao"))) libera_producao = ds1.GetBoolean(ds1.GetOrdinal("libera_producao"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("uf"))) uf = ds1.GetString(ds1.GetOrdinal("uf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_user"))) id_user = ds1.GetInt32(ds1.GetOrdinal("id_user"));
                                    // The guarded locals id_user, libera_producao and uf are
                                    // passed instead of reading those columns directly, so a NULL
                                    // in them does not end the loop.
                                    ListOrdemProducao.Add(new classOrcamentoPedido(ds1.GetInt32(ds1.GetOrdinal("id_pedido")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                                    ds1.GetString(ds1.GetOrdinal("cnpj_cpf")),
                                                                                    ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                                                                    fone,
                                                                                    ds1.GetDateTime(ds1.GetOrdinal("data_pedido")),
                                                                                    id_prazo_pag,
                                                                                    desc_prazo,
                                                                                    ds1.GetInt16(ds1.GetOrdinal("fase_pedido")).ToString(),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("vlr_tot_ped")),
                                                                                    tipo_frete,
                                                                                    id_user,
                                                                                    ped_obs,
                                                                                    finalizacao_op,
                                                                                    id_transp,
                                                                                    ds1.GetBoolean(ds1.GetOrdinal("orcamento_conf")),
                                                                                    fracionamento,
                                                                                    dias_atrazo,
                                                                                    ds1.GetBoolean(ds1.GetOrdinal("cancelado")),
                                                                                    libera_producao,
                                                                                    id_email, email, ds1.GetString(ds1.GetOrdinal("tipo")).Trim(), fase_pcp, num_oc_cliente,
                                                                                    uf, id_representante));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        // The report includes the SQL text, separated from the exception by a
                        // blank line. It can be empty when the error happens before the switch
                        // assigns a query, for example on a null Texto.
                        e_email.EnviaErro("SelectOrcamentoPedido - ObservableCollection<classOrcamentoPedido> ListaOrdemProducao()", SQL + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return ListOrdemProducao;
        }

        /// <summary>
        /// Returns the highest id_pedido in pedido_cliente. Example: with ids 3, 8 and 12 the
        /// result is 12. On an empty table max() yields one NULL row. GetInt32 then throws, the
        /// catch reports the error, and the method returns 0.
        /// </summary>
        public async Task<int> MaxIdPedido(string StrCnn)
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
                    string SQL = "select max(id_pedido) as id_pedido from pedido_cliente";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The aggregate always yields exactly one row, so returning
                                    // inside the loop reads just that row.
                                    return ds1.GetInt32(ds1.GetOrdinal("id_pedido"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectOrcamentoPedido - MaxIdPedido()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Loads the product lines of one order. With id 0 it returns every line of Id_pedido;
        /// otherwise it returns only the line whose pp.id equals id. Each line is joined to
        /// produto_cad for its code, description, unit and stock, and gets a product picture.
        /// </summary>
        public async Task<ObservableCollection<classPedidoProdCliente>> ListaPedidoProduto(string StrConn, int Id_pedido, int id)
        {
            ListPedidoProduto = new ObservableCollection<classPedidoProdCliente>();
            if (SharedVariables.apps.VersaoWeb)
            {
                ListPedidoProduto = await wOrcamentoPedido.ListaPedidoProduto(Id_pedido.ToString(), id.ToString());
                return ListPedidoProduto;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The value 0 means "all lines"; any other value narrows the result to that
                    // one line id within the order.
                    if (id == 0)
                    {
                        // produzir is qtd minus usar_estoque. Example: qtd 10 with usar_estoque 4
                        // gives 6 to produce. em_estoq picks the stock column by ax_padrao: 1
                        // reads qtd_estq_mp, 2 reads qtd_estq_pe, and any other value reads
                        // qtd_estq_pa. aliq_ipi is cast to varchar so a text marker and a number
                        // can share one field.
                        SQL = "Select aaa.*, (qtd - usar_estoque) as produzir from (SELECT pp.aux_verificado, pp.id, pp.id_pedido, pp.id_prod, pp.fase, fase_pcp_prod,  pp.cod_cliente, pp.prc_desc_promo, pp.num_item_cli,p.codigo, p.descricao, cast(pp.aliq_ipi as varchar) as aliq_ipi, pp.qtd, pp.producao_auxiliar, pp.id_prod_pai, pp.usar_estoque, CASE WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe ELSE p.qtd_estq_pa END as em_estoq, p.unid_uso, pp.vlr_unit, pp.vlr_desc, pp.vlr_total, pp.qtd_entregue, pp.data_entrega, pp.cancelado_pedido, pp.cancelado_ordem, p.ax_padrao, pp.qtd_produzida, p.controlar_estoque, pp.obs_produto, p.id_tipo_servico, pp.id_nfe_entrada, pp.num_nfe_entrada, pp.tipo_desconto FROM produto_cad p, pedido_prod_cliente pp where p.id_prod = pp.id_prod and pp.id_pedido = '" + Id_pedido.ToString() + "') as AAA";
                    }
                    else
                    {
                        // Same columns as the all-lines query. The extra pp.id condition makes the
                        // result at most the single requested line of that order.
                        SQL = "Select aaa.*, (qtd - usar_estoque) as produzir from (SELECT pp.aux_verificado, pp.id, pp.id_pedido, pp.id_prod, pp.fase, fase_pcp_prod, pp.cod_cliente, pp.prc_desc_promo, pp.num_item_cli, p.codigo, p.descricao, cast(pp.aliq_ipi as varchar) as aliq_ipi, pp.qtd, pp.producao_auxiliar, pp.id_prod_pai, pp.usar_estoque, CASE WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe ELSE p.qtd_estq_pa END as em_estoq, p.unid_uso, pp.vlr_unit, pp.vlr_desc, pp.vlr_total, pp.qtd_entregue, pp.data_entrega, pp.cancelado_pedido, pp.cancelado_ordem, p.ax_padrao, pp.qtd_produzida, p.controlar_estoque, pp.obs_produto, p.id_tipo_servico, pp.id_nfe_entrada, pp.num_nfe_entrada, pp.tipo_desconto FROM produto_cad p, pedido_prod_cliente pp where p.id_prod = pp.id_prod and pp.id_pedido = '" + Id_pedido.ToString() + "' and pp.id = '" + id.ToString() + "' ) as AAA";

                    }
                    
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int id_tipo_servico = 0, id_nfe_entrada = 0;
                                    uint num_nfe_entrada = 0;
                                    // Defaults apply when a column is NULL: tipo_desconto "SD",
                                    // aliq_ipi "0", the ids and the NF-e number 0, the texts "".
                                    string data_entrega = "", cod_fornecedor = "", obs_produto = "", tipo_desconto = "SD", aliq_ipi = "0";
                                    bool producao_auxiliar = false;
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_entrega"))) data_entrega = ds1.GetDateTime(ds1.GetOrdinal("data_entrega")).ToShortDateString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_cliente"))) cod_fornecedor = ds1.GetString(ds1.GetOrdinal("cod_cliente"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("obs_produto"))) obs_produto = ds1.GetString(ds1.GetOrdinal("obs_produto"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_tipo_servico"))) id_tipo_servico = ds1.GetInt32(ds1.GetOrdinal("id_tipo_servico"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("producao_auxiliar"))) producao_auxiliar = ds1.GetBoolean(ds1.GetOrdinal("producao_auxiliar"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfe_entrada"))) id_nfe_entrada = ds1.GetInt32(ds1.GetOrdinal("id_nfe_entrada"));
                                    // The entry NF-e number is read as a signed 32-bit value and
                                    // cast to uint without a range check.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe_entrada"))) num_nfe_entrada = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe_entrada"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_desconto"))) tipo_desconto = ds1.GetString(ds1.GetOrdinal("tipo_desconto"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliq_ipi"))) {
                                        // An aliq_ipi of "NT" is stored as "0". Any other text
                                        // passes unchanged, for example "5" stays "5".
                                        if (ds1.GetString(ds1.GetOrdinal("aliq_ipi")).Equals("NT")) aliq_ipi = "0";
                                        else aliq_ipi = ds1.GetString(ds1.GetOrdinal("aliq_ipi"));
                                    }

                                    // The picture lookup is awaited once per row while the reader
                                    // is still open. An order with 20 lines therefore makes 20
                                    // separate SelectFoto calls.
                                    BitmapImage imgProd = await auxFoto.SelectFoto(ds1.GetInt32(ds1.GetOrdinal("id_prod")), StrConn);

                                    if (imgProd == null)
                                    {
                                        // Without a stored picture, the line gets the semfoto.png
                                        // resource from the Icons assembly as a pack URI, so the
                                        // image is never null.
                                        imgProd = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                                    }

                                    // When cancelado_pedido is true, both the fase and
                                    // fase_pcp_prod strings are forced to "4". Example: a
                                    // cancelled line stored with fase 2 is shown with fase "4".
                                    // The literal "F" and the zeros are fixed constructor
                                    // arguments that no column sets.
                                    ListPedidoProduto.Add(new classPedidoProdCliente("F",imgProd, ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_pedido")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetBoolean(ds1.GetOrdinal("cancelado_pedido")) ? "4" : ds1.GetInt32(ds1.GetOrdinal("fase")).ToString(),
                                                                                    ds1.GetBoolean(ds1.GetOrdinal("cancelado_pedido")) ? "4" : ds1.GetInt32(ds1.GetOrdinal("fase_pcp_prod")).ToString(), cod_fornecedor,
                                                                                    ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetDecimal(ds1.GetOrdinal("qtd")), 
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("usar_estoque")), ds1.GetDecimal(ds1.GetOrdinal("produzir")), ds1.GetDecimal(ds1.GetOrdinal("em_estoq")), ds1.GetString(ds1.GetOrdinal("unid_uso")), 0,
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("vlr_unit")), ds1.GetDecimal(ds1.GetOrdinal("vlr_desc")), ds1.GetDecimal(ds1.GetOrdinal("vlr_total")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("qtd_entregue")), data_entrega, ds1.GetBoolean(ds1.GetOrdinal("cancelado_pedido")), ds1.GetBoolean(ds1.GetOrdinal("cancelado_ordem")), aliq_ipi,
                                                                                    ds1.GetInt16(ds1.GetOrdinal("ax_padrao")), ds1.GetDecimal(ds1.GetOrdinal("qtd_produzida")), ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")), obs_produto,
                                                                                    id_tipo_servico, producao_auxiliar, ds1.GetInt32(ds1.GetOrdinal("id_prod_pai")), ds1.GetBoolean(ds1.GetOrdinal("aux_verificado")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("prc_desc_promo")), ds1.GetInt32(ds1.GetOrdinal("num_item_cli")),0, id_nfe_entrada, num_nfe_entrada, tipo_desconto));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectOrcamentoPedido - ObservableCollection<classPedidoProdCliente> ListaPedidoProduto()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return ListPedidoProduto;
        }
        /// <summary>
        /// Returns the highest id in pedido_prod_cliente, or 0 after a handled error. As with
        /// MaxIdPedido, an empty table makes max() NULL, so the read throws and ends in the catch
        /// before 0 is returned.
        /// </summary>
        public async Task<int> MaxIdPedidoProd(string StrCnn)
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
                    string SQL = "select max(id) as id from pedido_prod_cliente";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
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
                        e_email.EnviaErro("SelectOrcamentoPedido - MaxIdPedidoProd()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Adds up vlr_total over every line of the order, with no filter on cancelled lines.
        /// Example: lines of 10.00, 5.50 and 4.50 give 20.00.
        /// </summary>
        public async Task<decimal> SelectTotalProd(string StrCnn, int id_pedido)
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
                    string SQL = "select sum(vlr_total) as vlr_total from pedido_prod_cliente where id_pedido='" + id_pedido.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // sum() over no rows gives NULL rather than no row. That case
                                    // is caught here and returned as 0, so an order without lines
                                    // totals 0 without an error.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vlr_total")))
                                    {
                                        return ds1.GetDecimal(ds1.GetOrdinal("vlr_total"));
                                    }
                                    else
                                    {
                                        return 0;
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
                        e_email.EnviaErro("SelectOrcamentoPedido - SelectTotalProd()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns the ids of every order for the customer id_clifor whose num_oc_cliente equals
        /// the given text. An empty list means no order carries that customer order number yet.
        /// More than one id means the number is already used several times.
        /// </summary>
        public async Task<List<int>> VerificaSeOrdemClienteJaExiste(string StrCnn, int id_clifor, string num_oc_cliente)
        {
            List<int> ListId_Pedido = new List<int>();
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wOrcamentoPedido.VerificaSeOrdemClienteJaExiste(id_clifor.ToString(), num_oc_cliente);
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // id_clifor is an int, so its text is placed into the SQL. The customer's
                    // order number is bound as @num_oc_cliente, and the comparison is an exact
                    // match.
                    string SQL = "select p.id_pedido from pedido_cliente p where p.id_clifor = '" + id_clifor.ToString() + "' and p.num_oc_cliente = @num_oc_cliente;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // A null order number is sent as "", so it matches orders stored with an
                        // empty string, not those with NULL.
                        Cmd1.Parameters.Add(new NpgsqlParameter("num_oc_cliente", NpgsqlDbType.Unknown) { Value = num_oc_cliente ?? "" });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListId_Pedido.Add(ds1.GetInt32(ds1.GetOrdinal("id_pedido")));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectOrcamentoPedido - VerificaSeOrdemClienteJaExiste()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return ListId_Pedido;
        }
        /// <summary>
        /// Reads fase_pcp of one order from the database given by StrCnn.
        /// </summary>
        public async Task<int> VerificaStatusOrdemProducao(string StrCnn, int id_pedido)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select fase_pcp from pedido_cliente where id_pedido='" + id_pedido.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Returns the first row's fase_pcp. The result is 0 when no
                                    // order has that id, when an error was handled, and when the
                                    // stored fase_pcp is itself 0, so callers cannot tell these
                                    // cases apart.
                                    return ds1.GetInt32(ds1.GetOrdinal("fase_pcp"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectOrcamentoPedido - VerificaStatusOrdemProducao()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// On the database path, returns the id_nfe linked to the order in pedido_tab_nfe, taking
        /// the first row when several exist. The result is 0 when none is linked or after a handled
        /// error.
        /// </summary>
        public async Task<int> VerificaPedidoGerouNFe(string StrCnn, int id_pedido)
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
                    // Only pedido_tab_nfe is read here. The status of the linked NF-e in
                    // nfe_cabecalho is not checked, unlike BuscaProdutosEnviadosNFe.
                    string SQL = "select id_nfe from pedido_tab_nfe where id_pedido='" + id_pedido.ToString() + "';";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id_nfe"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectOrcamentoPedido - VerificaPedidoGerouNFe()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Lists the NF-e documents that carried one product of one order, as number, exit date and
        /// quantity. It queries the database given by StrCnn and checks no VersaoWeb flag.
        /// </summary>
        public async Task<ObservableCollection<ClassPedidoProdNFe>> BuscaProdutosEnviadosNFe(string StrCnn, int id_pedido, int id_prod)
        {
            ListPedidoProdEnvioNFe = new ObservableCollection<ClassPedidoProdNFe>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // nfe_produtos is joined to nfe_cabecalho by id_nfe, and headers with status
                    // 'C' are skipped. Each remaining product row gives one entry, so a product
                    // split over two documents yields two entries.
                    SQL = "select n.num_nfe, n.data_saida, p.qtd from nfe_produtos p, nfe_cabecalho n " +
                        "where p.id_nfe = n.id and n.status != 'C' and id_pedido = '" + id_pedido.ToString() + "' and id_prod ='" + id_prod.ToString() + "'; ";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // A NULL data_saida leaves the default DateTime, 1 January of
                                    // year 1. Consumers should treat that value as "no date".
                                    DateTime DataSaida = new DateTime();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_saida"))) DataSaida = ds1.GetDateTime(ds1.GetOrdinal("data_saida"));
                                    long NumNFe = 0;
                                    // A NULL number leaves 0. The signed 64-bit value is then cast
                                    // to ulong for the view model.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe"))) NumNFe = ds1.GetInt64(ds1.GetOrdinal("num_nfe"));

                                    ListPedidoProdEnvioNFe.Add(new ClassPedidoProdNFe((ulong)NumNFe,
                                                                                    DataSaida, ds1.GetDecimal(ds1.GetOrdinal("qtd"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectOrcamentoPedido - BuscaProdutosEnviadosNFe()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            // As in the other list methods, the property and the return value are the same new
            // collection. It is empty when no document matches or when an error occurred before
            // the first row was read.
            return ListPedidoProdEnvioNFe;
        }
    }
}
