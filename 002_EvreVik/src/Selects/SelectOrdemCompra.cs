/*
 * Reads rows from a PostgreSQL database through Npgsql and turns each row into objects collected
 * in ObservableCollection properties, or, when SharedVariables.apps.VersaoWeb is set, takes the
 * same data from classWebOrdemCompra instead. Each list method first replaces its matching
 * property with a new empty collection, then, except ListaOrdemPendente, returns the web client's
 * result in web mode, or opens a connection from the StrCnn argument, runs one SQL statement and
 * maps each column to a constructor argument, with NULLs turned into defaults. Most methods catch
 * errors and pass the text to Aux.MessagemErrosPostgres, so a failure yields an empty or partly
 * filled collection, or 0 for the scalar lookups. No database path contains an await, so that work
 * runs synchronously on the caller's thread before the returned Task completes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using EvreVik.ViewModel;
using Npgsql;
using ViewModel;
using EvreVik.Email;
using SharedVariables;
using System.Threading.Tasks;
using EvreVik.classWebServiceRestFull;

namespace EvreVik.Selects
{
    /// <summary>
    /// Holds no state between calls apart from the six collection properties, each of which is
    /// overwritten by the method that fills it.
    /// </summary>
    public class SelectOrdemCompra
    {
        /// <summary>
        /// The as cast yields null when the running application object is not of type App.
        /// </summary>
        App app = Application.Current as App;
        /// <summary>
        /// Receives the text of errors that MessagemErrosPostgres does not handle, together with a
        /// label naming the method that failed.
        /// </summary>
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        /// <summary>
        /// Its MessagemErrosPostgres result decides whether a caught error is also sent by e-mail
        /// and written to the console.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Serves every web-mode call; the integer arguments are passed to it as strings.
        /// </summary>
        classWebOrdemCompra wOrdemCompra = new classWebOrdemCompra();

        /// <summary>
        /// Filled by ListaOrdemCompra. Each call assigns a new instance, so a binding or caller
        /// that kept the previous collection never sees the new rows.
        /// </summary>
        public ObservableCollection<classOrdemCompra> ListOrdemCompra { get; set; }
        /// <summary>
        /// Filled by ListaOrdemCompraID; like the other properties below, it is replaced rather
        /// than cleared on each call.
        /// </summary>
        public ObservableCollection<classOrdemCompra> ListOrdemCompraID { get; set; }
        public ObservableCollection<classOrdemProduto> ListOrdemProduto { get; set; }
        public ObservableCollection<classAuxProdForn> ListProdFornecedor { get; set; }
        public ObservableCollection<classDadosAuxFornecedor> ListAuxDadosFornecedor { get; set; }
        public ObservableCollection<classOrdemPendente> ListOrdemPendente { get; set; }

        /// <summary>
        /// Returns the pedido_fornecedor rows whose id_ordem equals the argument, joined to their
        /// clifor row. The result normally has zero or one element but is still returned as a
        /// collection. In web mode StrCnn is ignored.
        /// </summary>
        public async Task<ObservableCollection<classOrdemCompra>> ListaOrdemCompraID(string StrCnn, int id_ordem)
        {
            // Assigned before the mode check so that callers in both modes get a fresh collection,
            // and so that a failure before any row is read still returns an empty collection.
            ListOrdemCompraID = new ObservableCollection<classOrdemCompra>();

            if (SharedVariables.apps.VersaoWeb)
            {
                // In web mode the property holds whatever collection the web client returns, not
                // the empty one created above.
                ListOrdemCompraID = await wOrdemCompra.ListaOrdemCompraID(id_ordem.ToString());

                return ListOrdemCompraID;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // The inner query builds the full column set, and the outer where filters by
                    // id_ordem. The fone subquery formats the first clifor_fone row with f_setor
                    // 4, so ddd 11 and number 5555 give "(11) 5555"; a NULL part makes the whole
                    // concatenation NULL. The dias_atrazo CASE gives days late: with no
                    // data_entrega and data_prev_entrega 3 days ago it yields 3, a future date
                    // yields 0, delivery 2 days after the forecast yields 2, early delivery yields
                    // 0. When data_prev_entrega is NULL, no branch produces a number and the
                    // column is NULL.
                    string SQL = "" +
                        "select * from (SELECT fase,id_ordem, p.id_clifor,cnpj_cpf,razaosocial,(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido, data_prev_entrega, data_entrega, CASE WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(data_entrega is not NULL and(data_entrega - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is not NULL) THEN(data_entrega - data_prev_entrega) end as dias_atrazo, id_prazo_pag, (select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user,ped_obs, id_transp,fracionamento,cancelada, id_email, (select e.email from clifor_email e where e.id_email = p.id_email) from pedido_fornecedor p, clifor c where p.id_clifor = c.id_clifor) as aa where id_ordem ='" + id_ordem.ToString() + "'";

                    // Re-created here so that rows from this query are the only ones added,
                    // whatever was assigned before.
                    ListOrdemCompraID = new ObservableCollection<classOrdemCompra>();

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            // With no matching id_ordem, HasRows is false and the empty collection
                            // is returned.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // These locals are reset for every row, so a NULL column in
                                    // one row never keeps the value read from an earlier row.
                                    string ped_obs = "";
                                    string desc_prazo = "";
                                    int id_transp = 0;
                                    // -1 marks an order with no freight type.
                                    int tipo_frete = -1;
                                    int fracionamento = 0;
                                    int dias_atrazo = 0;
                                    int id_email = 0;
                                    // Stays an empty string when the order has no delivery date;
                                    // otherwise it holds the date formatted by ToShortDateString
                                    // in the current culture.
                                    string data_entrega = "";
                                    string fone = "";
                                    string email = "";
                                    // new DateTime() is 01/01/0001, which is what the object
                                    // receives when data_prev_entrega is NULL.
                                    DateTime data_prev_entrega = new DateTime();

                                    // Each optional column is read by name only after IsDBNull
                                    // returns false, because the typed getters throw on NULL.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ped_obs")))
                                        ped_obs = ds1.GetString(ds1.GetOrdinal("ped_obs"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_transp")))
                                        id_transp = ds1.GetInt32(ds1.GetOrdinal("id_transp"));
                                    
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_entrega")))
                                        data_entrega = ds1.GetDateTime(ds1.GetOrdinal("data_entrega")).ToShortDateString();

                                    // A NULL tipo_frete leaves the -1 set above.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_frete")))
                                        tipo_frete = ds1.GetInt16(ds1.GetOrdinal("tipo_frete"));
                                    
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fracionamento")))
                                        fracionamento = ds1.GetInt16(ds1.GetOrdinal("fracionamento"));
                                    

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_prazo")))
                                        desc_prazo = ds1.GetString(ds1.GetOrdinal("desc_prazo"));

                                    // NULL when the clifor has no phone row with f_setor 4, or
                                    // when ddd or numerofone is NULL, so the concatenation in the
                                    // SQL gives NULL; fone then stays empty.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone")))
                                        fone = ds1.GetString(ds1.GetOrdinal("fone"));

                                    // NULL in the cases where no CASE branch applies, for example
                                    // a missing data_prev_entrega; it is then kept as 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dias_atrazo")))
                                        dias_atrazo = ds1.GetInt16(ds1.GetOrdinal("dias_atrazo"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_email")))
                                        id_email = ds1.GetInt32(ds1.GetOrdinal("id_email"));

                                    // The email comes from the clifor_email row whose id_email is
                                    // stored on the order; a NULL or unmatched id_email leaves it
                                    // empty.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email")))
                                        email = ds1.GetString(ds1.GetOrdinal("email"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_prev_entrega")))
                                        data_prev_entrega = ds1.GetDateTime(ds1.GetOrdinal("data_prev_entrega"));

                                    // The columns passed straight to the constructor are read
                                    // without a NULL check, so a NULL in any of them throws, and
                                    // the exception goes to the catch below. The argument order
                                    // must match the classOrdemCompra constructor, not the order
                                    // of the SELECT list.
                                    ListOrdemCompraID.Add(new classOrdemCompra(

                                    ds1.GetInt32(ds1.GetOrdinal("id_ordem")),
                                    ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                    ds1.GetString(ds1.GetOrdinal("cnpj_cpf")),
                                    ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                    fone,
                                    ds1.GetDateTime(ds1.GetOrdinal("data_pedido")),
                                    ds1.GetInt32(ds1.GetOrdinal("id_prazo_pag")),
                                    desc_prazo,
                                    ds1.GetInt32(ds1.GetOrdinal("fase")).ToString(),
                                    ds1.GetDecimal(ds1.GetOrdinal("vlr_tot_ped")),
                                    tipo_frete,
                                    ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                    ped_obs,
                                    data_entrega,
                                    id_transp,
                                    fracionamento,
                                    dias_atrazo,
                                    ds1.GetBoolean(ds1.GetOrdinal("cancelada")),
                                    id_email,
                                    email,
                                    data_prev_entrega));
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // When MessagemErrosPostgres returns true, the error is neither e-mailed nor
                    // written to the console here; the method still returns the collection in its
                    // current state.
                    if (!this.Aux.MessagemErrosPostgres(err.ToString()))
                    {
                        this.e_email.EnviaErro("SelectsOrdemCompra - Task<ObservableCollection<classOrdemCompra>> ListaOrdemCompraID()", err.ToString());
                        Console.WriteLine(err.ToString());
                    }
                }
            }

            // May hold rows added before an exception, since rows are added one at a time inside
            // the try.
            return ListOrdemCompraID;
        }

        /// <summary>
        /// Lists orders filtered by a TipoBusca mode, a razaosocial prefix and, in some modes, a
        /// data_pedido range. DataINI and DataFIM are date strings cast by PostgreSQL. In web mode
        /// all four filters go to the web client, and StrCnn is ignored.
        /// </summary>
        public async Task<ObservableCollection<classOrdemCompra>> ListaOrdemCompra(string StrCnn, string DataINI, string DataFIM, string RazaoSocial, string TipoBusca)
        {
            // Replaced before the mode check, so both modes start from a new collection.
            ListOrdemCompra = new ObservableCollection<classOrdemCompra>();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListOrdemCompra = await wOrdemCompra.ListaOrdemCompra(DataINI, DataFIM, RazaoSocial, TipoBusca);

                return ListOrdemCompra;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "";
                    // A TipoBusca that matches no case, including null, falls to default, which
                    // lists every order in the date range.
                    switch (TipoBusca)
                    {
                        // Lists non-cancelled rows with fase 1 and no date filter; DataINI and
                        // DataFIM are bound but never used. dias_atrazo is the constant 0 here
                        // instead of the CASE computation.
                        case "DIGITACAO":
                            SQL = "" +
                                "select * from " +
                                "(SELECT fase,id_ordem, p.id_clifor,cnpj_cpf,razaosocial," +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, data_entrega, 0 as dias_atrazo, id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user,ped_obs, " +
                                "id_transp,fracionamento,cancelada, id_email, (select e.email from clifor_email e where e.id_email = p.id_email) from pedido_fornecedor p, clifor c where cancelada = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa " +
                                "where razaosocial like (@RazaoSocial || '%') and fase = '1' " +
                                "order by id_ordem, razaosocial ";
                            break;
                        // Lists non-cancelled rows with fase 2 or 3 whose dias_atrazo is positive,
                        // so only late orders appear, most late first. The filter on dias_atrazo
                        // works because the outer select reads the alias from the inner query.
                        // There is no date filter.
                        case "ATRASO":
                            SQL = "" +
                                "select * from " +
                                "(SELECT fase,id_ordem, p.id_clifor,cnpj_cpf,razaosocial," +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, data_entrega, " +
                                "CASE WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(data_entrega is not NULL and(data_entrega - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is not NULL) THEN(data_entrega - data_prev_entrega) end as dias_atrazo," +
                                "id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user,ped_obs, id_transp,fracionamento,cancelada, id_email, (select e.email from clifor_email e where e.id_email = p.id_email) from pedido_fornecedor p, clifor c where cancelada = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa " +
                                "where razaosocial like (@RazaoSocial || '%') and fase > '1' and fase < '4' and dias_atrazo > 0 " +
                                "order by dias_atrazo desc, razaosocial";
                            break;
                        // Lists non-cancelled rows in the date range with fase 2 or 3 and no
                        // data_entrega. BETWEEN includes both end dates. Ordering by a boolean
                        // desc puts true first, so fase 3 rows come before fase 2 rows, then by
                        // razaosocial.
                        case "ABERTO":
                            SQL = "" +
                                "select * from " +
                                "(SELECT fase,id_ordem, p.id_clifor,cnpj_cpf,razaosocial," +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido,data_prev_entrega, data_entrega, " +
                                "CASE WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(data_entrega is not NULL and(data_entrega - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is not NULL) THEN(data_entrega - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user,ped_obs, id_transp,fracionamento,cancelada, id_email, (select e.email from clifor_email e where e.id_email = p.id_email) from pedido_fornecedor p, clifor c where cancelada = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa " +
                                "where razaosocial like (@RazaoSocial || '%') and data_pedido BETWEEN CAST(@DataINI AS date) and CAST(@DataFIM AS date) and data_entrega is null and (fase = '3' or fase = '2') " +
                                "order by fase = '3' desc, fase = '2' desc, razaosocial  ";
                            break;
                        // Lists non-cancelled rows in the date range with fase 4. This case has no
                        // order by, so the row order is not defined.
                        case "ENTREGUE":
                            SQL = "" +
                                "select * from " +
                                "(SELECT fase,id_ordem, p.id_clifor,cnpj_cpf,razaosocial," +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido," +
                                "data_prev_entrega, data_entrega, " +
                                "CASE WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(data_entrega is not NULL and(data_entrega - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is not NULL) THEN(data_entrega - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user,ped_obs, id_transp,fracionamento,cancelada, id_email, (select e.email from clifor_email e where e.id_email = p.id_email) from pedido_fornecedor p, clifor c where cancelada = 'F' and p.id_clifor = c.id_clifor " +
                                ") as aa " +
                                "where razaosocial like (@RazaoSocial || '%') and data_pedido BETWEEN CAST(@DataINI AS date) and CAST(@DataFIM AS date) and fase = 4";
                            break;
                        // The inner query drops the cancelada = 'F' filter, so this mode can
                        // return rows that either have fase 5 or are flagged cancelada = 'T'.
                        case "CANCELADO":
                            SQL = "" +
                                "select * from " +
                                "(SELECT fase,id_ordem, p.id_clifor,cnpj_cpf,razaosocial," +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido," +
                                "data_prev_entrega, data_entrega, " +
                                "CASE WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(data_entrega is not NULL and(data_entrega - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is not NULL) THEN(data_entrega - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user,ped_obs, id_transp,fracionamento,cancelada, id_email, (select e.email from clifor_email e where e.id_email = p.id_email) from pedido_fornecedor p, clifor c where p.id_clifor = c.id_clifor " +
                                ") as aa " +
                                "where razaosocial like (@RazaoSocial || '%') and data_pedido BETWEEN CAST(@DataINI AS date) and CAST(@DataFIM AS date) and (fase = 5 or cancelada = 'T')";
                            break;
                        // Lists all rows in the date range, cancelled ones included. fase = 1 desc
                        // puts fase 1 rows first.
                        case "TODOS":
                            SQL = "" +
                                "select * from " +
                                "(SELECT fase,id_ordem, p.id_clifor,cnpj_cpf,razaosocial," +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido," +
                                "data_prev_entrega, data_entrega, " +
                                "CASE WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(data_entrega is not NULL and(data_entrega - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is not NULL) THEN(data_entrega - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user,ped_obs, id_transp,fracionamento,cancelada, id_email, (select e.email from clifor_email e where e.id_email = p.id_email) from pedido_fornecedor p, clifor c where p.id_clifor = c.id_clifor " +
                                    ") as aa " +
                                    "where razaosocial like (@RazaoSocial || '%') and data_pedido BETWEEN CAST(@DataINI AS date) and CAST(@DataFIM AS date) order by fase = 1 desc, razaosocial";
                            break;

                        default:
                            SQL = "" +
                                "select * from " +
                                "(SELECT fase,id_ordem, p.id_clifor,cnpj_cpf,razaosocial," +
                                "(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), data_pedido, data_prev_entrega, data_entrega, " +
                                "CASE WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is NULL and (CURRENT_DATE - data_prev_entrega) > 0) THEN(CURRENT_DATE - data_prev_entrega) WHEN(data_entrega is not NULL and(data_entrega - data_prev_entrega) <= 0) THEN(0) WHEN(data_entrega is not NULL) THEN(data_entrega - data_prev_entrega) end as dias_atrazo,id_prazo_pag,(select desc_prazo from aux_prazo_pagamento ppg where ppg.id = p.id_prazo_pag), vlr_tot_ped,tipo_frete,id_user,ped_obs, id_transp,fracionamento,cancelada, id_email, (select e.email from clifor_email e where e.id_email = p.id_email) from pedido_fornecedor p, clifor c where p.id_clifor = c.id_clifor ) as aa where razaosocial like (@RazaoSocial || '%') and data_pedido BETWEEN CAST(@DataINI AS date) and CAST(@DataFIM AS date) order by fase = 1, razaosocial";
                            break;
                    }
                    // Only this method binds values as parameters; the other queries in the class
                    // put the ids into the SQL text.
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // null becomes "", and LIKE ("" || '%') matches every non-NULL
                        // razaosocial, so an empty prefix means no name filter.
                        Cmd1.Parameters.AddWithValue("RazaoSocial", RazaoSocial ?? "");
                        // With null or "" the CAST to date fails in PostgreSQL, so the
                        // date-filtered modes end in the catch and return an empty collection.
                        // DIGITACAO and ATRASO do not reference the dates and still work.
                        Cmd1.Parameters.AddWithValue("DataINI", DataINI ?? "");
                        Cmd1.Parameters.AddWithValue("DataFIM", DataFIM ?? "");

                        var ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default);
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                string ped_obs = "";
                                string desc_prazo = "";
                                int id_transp = 0;
                                // -1 is kept when tipo_frete is NULL, the same default as in
                                // ListaOrdemCompraID.
                                int tipo_frete = -1;
                                int fracionamento = 0;
                                int dias_atrazo = 0;
                                int id_email = 0;
                                // Unlike ListaOrdemCompraID, id_prazo_pag is null-checked here, so
                                // a NULL becomes 0 instead of throwing.
                                int id_prazo_pag = 0;
                                string data_entrega = "";
                                string fone = "";
                                string email = "";
                                DateTime data_prev_entrega = new DateTime();

                                if (!ds1.IsDBNull(ds1.GetOrdinal("ped_obs")))
                                    ped_obs = ds1.GetString(ds1.GetOrdinal("ped_obs"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("id_transp")))
                                    id_transp = ds1.GetInt32(ds1.GetOrdinal("id_transp"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("data_entrega")))
                                    data_entrega = ds1.GetDateTime(ds1.GetOrdinal("data_entrega")).ToShortDateString();

                                if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_frete")))
                                    tipo_frete = ds1.GetInt32(ds1.GetOrdinal("tipo_frete"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("fracionamento")))
                                    fracionamento = ds1.GetInt16(ds1.GetOrdinal("fracionamento"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("desc_prazo")))
                                    desc_prazo = ds1.GetString(ds1.GetOrdinal("desc_prazo"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("id_prazo_pag")))
                                    id_prazo_pag = ds1.GetInt32(ds1.GetOrdinal("id_prazo_pag"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("fone")))
                                    fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                
                                // In DIGITACAO mode the column is the literal 0, so every row gets
                                // 0 there.
                                if (!ds1.IsDBNull(ds1.GetOrdinal("dias_atrazo")))
                                    dias_atrazo = ds1.GetInt16(ds1.GetOrdinal("dias_atrazo"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("id_email")))
                                    id_email = ds1.GetInt32(ds1.GetOrdinal("id_email"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("email")))
                                    email = ds1.GetString(ds1.GetOrdinal("email"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("data_prev_entrega")))
                                    data_prev_entrega = ds1.GetDateTime(ds1.GetOrdinal("data_prev_entrega"));

                                // The argument order must match the classOrdemCompra constructor;
                                // fase is read as Int16 and passed as a string.
                                ListOrdemCompra.Add(new classOrdemCompra(
                                        ds1.GetInt32(ds1.GetOrdinal("id_ordem")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetString(ds1.GetOrdinal("cnpj_cpf")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                        fone,
                                        ds1.GetDateTime(ds1.GetOrdinal("data_pedido")),
                                        id_prazo_pag,
                                        desc_prazo,
                                        ds1.GetInt16(ds1.GetOrdinal("fase")).ToString(),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_tot_ped")),
                                        tipo_frete,
                                        ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                        ped_obs,
                                        data_entrega,
                                        id_transp,
                                        fracionamento,
                                        dias_atrazo,
                                        ds1.GetBoolean(ds1.GetOrdinal("cancelada")),
                                        id_email, 
                                        email,
                                    data_prev_entrega));
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // The failing mode is not included in the e-mailed text, only the method label
                    // and the exception text.
                    if (!this.Aux.MessagemErrosPostgres(err.ToString()))
                    {
                        e_email.EnviaErro("SelectsOrdemCompra - Task<ObservableCollection<classOrdemCompra>> ListaOrdemCompra()", err.ToString());
                        Console.WriteLine(err.ToString());
                    }
                }
            }

            // Rows read before a failure stay in the returned collection.
            return ListOrdemCompra;
        }



        /// <summary>
        /// Returns the highest id_ordem in pedido_fornecedor. It is synchronous, has no web branch,
        /// and always uses StrCnn.
        /// </summary>
        public int MaxIdOrdem(string StrCnn)
        {
            int id_ordem = 0;
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // max() always returns exactly one row, so HasRows is true even for an empty
                    // table.
                    using (var Cmd1 = new NpgsqlCommand("select max(id_ordem) as id_ordem from pedido_fornecedor", Conex1))
                    {
                        var ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default);
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // On an empty table that row is NULL; GetInt32 throws, the catch
                                // writes to Debug output and the method returns 0.
                                id_ordem = ds1.GetInt32(ds1.GetOrdinal("id_ordem"));
                                return id_ordem;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors here go only to Debug output; they are neither e-mailed nor passed to
                    // MessagemErrosPostgres.
                    System.Diagnostics.Debug.WriteLine(e.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Lists the pedido_prod_fornec lines of one order, joined to produto_cad and to the
        /// usuarios row of the user who created each line, sorted by codigo and descricao. Because
        /// the joins are inner, a line whose id_prod or id_user has no match is left out.
        /// </summary>
        public async Task<ObservableCollection<classOrdemProduto>> ListaOrdemProduto(string StrCnn, int Id_pedido)
        {
            ListOrdemProduto = new ObservableCollection<classOrdemProduto>();

            // Web mode passes the order id as a string and ignores StrCnn.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListOrdemProduto = await wOrdemCompra.ListaOrdemProduto(Id_pedido.ToString());
                return ListOrdemProduto;
            }
            
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // Id_pedido is matched against pp.id_ordem; u.nome is renamed usuario, the
                    // name the reader uses below.
                    string SQL = "SELECT pp.id, pp.id_ordem, pp.id_prod, pp.fase, pp.cod_fornecedor, p.codigo, p.num_ra, p.descricao, pp.qtd, p.unid_compra, pp.vlr_unit, pp.vlr_desc, pp.vlr_total, pp.qtd_entregue, pp.data_entrega, pp.cancelado, pp.obs, u.nome as usuario FROM pedido_prod_fornec pp, produto_cad p, usuarios u where p.id_prod = pp.id_prod and pp.id_user = u.id and pp.id_ordem = '" + Id_pedido.ToString() + "' order by p.codigo, p.descricao";

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        var ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default);
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // Reset for every line, so a NULL in one line never takes the
                                // value from the previous line.
                                string data_entrega = "";
                                string cod_fornecedor = "";
                                string num_ra = "";
                                string unid_compra = "";
                                string obs = "";

                                if (!ds1.IsDBNull(ds1.GetOrdinal("data_entrega")))
                                    data_entrega = ds1.GetDateTime(ds1.GetOrdinal("data_entrega")).ToShortDateString();

                                if (!ds1.IsDBNull(ds1.GetOrdinal("cod_fornecedor")))
                                    cod_fornecedor = ds1.GetString(ds1.GetOrdinal("cod_fornecedor"));

                                // num_ra is read as a 16-bit integer and kept as text; NULL gives
                                // an empty string.
                                if (!ds1.IsDBNull(ds1.GetOrdinal("num_ra")))
                                    num_ra = ds1.GetInt16(ds1.GetOrdinal("num_ra")).ToString();

                                if (!ds1.IsDBNull(ds1.GetOrdinal("unid_compra")))
                                    unid_compra = ds1.GetString(ds1.GetOrdinal("unid_compra"));

                                if (!ds1.IsDBNull(ds1.GetOrdinal("obs")))
                                    obs = ds1.GetString(ds1.GetOrdinal("obs"));

                                // The fourth argument is "5" for a line with cancelado true,
                                // whatever its fase column holds; otherwise it is the fase number
                                // as text. Example: fase 2 with cancelado false gives "2", and
                                // fase 2 with cancelado true gives "5".
                                ListOrdemProduto.Add(new classOrdemProduto(
                                        ds1.GetInt32((ds1.GetOrdinal("id"))),
                                        ds1.GetInt32((ds1.GetOrdinal("id_ordem"))),
                                        ds1.GetInt32((ds1.GetOrdinal("id_prod"))),
                                        ds1.GetBoolean(ds1.GetOrdinal("cancelado")) ? "5" : ds1.GetInt32((ds1.GetOrdinal("fase"))).ToString(),
                                        cod_fornecedor,
                                        ds1.GetString((ds1.GetOrdinal("codigo"))),
                                        num_ra,
                                        ds1.GetString((ds1.GetOrdinal("descricao"))),
                                        ds1.GetDecimal((ds1.GetOrdinal("qtd"))),
                                        unid_compra,
                                        ds1.GetDecimal((ds1.GetOrdinal("vlr_unit"))),
                                        ds1.GetDecimal((ds1.GetOrdinal("vlr_desc"))),
                                        ds1.GetDecimal((ds1.GetOrdinal("vlr_total"))),
                                        ds1.GetDecimal((ds1.GetOrdinal("qtd_entregue"))),
                                        data_entrega,
                                        ds1.GetBoolean(ds1.GetOrdinal("cancelado")),
                                        ds1.GetString((ds1.GetOrdinal("usuario"))),
                                        obs));
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // On failure the lines read so far are returned.
                    if (!this.Aux.MessagemErrosPostgres(err.ToString()))
                    {
                        e_email.EnviaErro("SelectsOrdemCompra - Task<ObservableCollection<classOrdemProduto>> ListaOrdemProduto()", err.ToString());
                        Console.WriteLine(err.ToString());
                    }
                }
            }
            return ListOrdemProduto;
        }

        /// <summary>
        /// Looks up the defaults for a new order for one clifor: id_prazopagamento,
        /// transportadorpadrao, default_pagtofrete and one id_email. A missing clifor returns an
        /// empty collection. In web mode StrCnn is ignored.
        /// </summary>
        public async Task<ObservableCollection<classDadosAuxFornecedor>> ListaAuxDadosFornecedor(string StrCnn, int id_clifor)
        {
            ListAuxDadosFornecedor = new ObservableCollection<classDadosAuxFornecedor>();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListAuxDadosFornecedor = await wOrdemCompra.ListaAuxDadosFornecedor(id_clifor.ToString());
                return ListAuxDadosFornecedor;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // The tr subquery reads the same clifor row and is joined back on
                    // transportadorpadrao, so default_pagtofrete comes from that row only when
                    // transportadorpadrao is not NULL; a NULL makes the USING match fail, and the
                    // left join gives NULL. The id_email subquery takes one clifor_email row with
                    // e_id_setor 4; with several such rows, limit 1 without an order by does not
                    // fix which one.
                    string SQL = "select c.id_clifor, c.id_prazopagamento, c.transportadorpadrao, tr.default_pagtofrete, "+
                        "(select id_email from clifor_email where id_clifor = '" +id_clifor.ToString()+ "' and e_id_setor = '4' limit 1) as id_email from clifor c LEFT OUTER JOIN(" +
                        "select t.default_pagtofrete, transportadorpadrao from clifor t where id_clifor = '" + id_clifor.ToString() + "') as tr USING(transportadorpadrao) where id_clifor = '" + id_clifor.ToString() + "'";

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // All four values default to 0 when their column is NULL, so a
                                    // caller cannot tell a NULL from a stored 0.
                                    int id_email = 0;
                                    int transportadorpadrao = 0;
                                    int default_pagtofrete = 0;
                                    int id_prazopagamento = 0;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_email")))
                                        id_email = ds1.GetInt32(ds1.GetOrdinal("id_email"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("transportadorpadrao")))
                                        transportadorpadrao = ds1.GetInt32(ds1.GetOrdinal("transportadorpadrao"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("default_pagtofrete")))
                                        default_pagtofrete = ds1.GetInt32(ds1.GetOrdinal("default_pagtofrete"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prazopagamento")))
                                        id_prazopagamento = ds1.GetInt32(ds1.GetOrdinal("id_prazopagamento"));

                                    // Only id_clifor is read without a NULL check; it comes from
                                    // the where clause, so every returned row has it.
                                    ListAuxDadosFornecedor.Add(new classDadosAuxFornecedor(
                                        ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        id_prazopagamento,
                                        transportadorpadrao,
                                        default_pagtofrete,
                                        id_email));
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    if (!this.Aux.MessagemErrosPostgres(err.ToString()))
                    {
                        e_email.EnviaErro("SelectsOrdemCompra - Task<ObservableCollection<classDadosAuxFornecedor>> ListaAuxDadosFornecedor()", err.ToString());
                        Console.WriteLine(err.ToString());
                    }
                }
            }
            return ListAuxDadosFornecedor;
        }
        
        /// <summary>
        /// Returns the highest id in pedido_prod_fornec, following the same steps as MaxIdOrdem.
        /// </summary>
        public int MaxIdOrdemProd(string StrCnn)
        {
            int id_ordem = 0;
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // On an empty table max(id) is NULL, GetInt32 throws, and the catch below
                    // leads to a return of 0.
                    using (var Cmd1 = new NpgsqlCommand("select max(id) as id from pedido_prod_fornec", Conex1))
                    {
                        var ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default);
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                id_ordem = ds1.GetInt32(ds1.GetOrdinal("id"));
                                return id_ordem;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(e.ToString());
                }
            }
            // Also reached when the connection or query fails, so 0 stands for both an empty table
            // and an error.
            return 0;
        }

        /// <summary>
        /// Returns the sum of vlr_total over the lines of one order. In web mode the web client
        /// computes it.
        /// </summary>
        public async Task<decimal> SelectTotalProd(string StrCnn, int id_ordem)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wOrdemCompra.SelectTotalProd(id_ordem.ToString());
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // sum() returns one row; with no lines for the order it is NULL, GetDecimal
                    // throws, and the catch leads to 0.
                    using (var Cmd1 = new NpgsqlCommand("select sum(vlr_total) as vlr_total from pedido_prod_fornec where id_ordem='" + id_ordem.ToString() + "';", Conex1))
                    {
                        var ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default);
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // Returns from inside the using blocks, which close the command
                                // and the connection.
                                return ds1.GetDecimal(ds1.GetOrdinal("vlr_total"));
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // A NULL sum also ends up here, so MessagemErrosPostgres decides whether that
                    // case is e-mailed.
                    if (!this.Aux.MessagemErrosPostgres(err.ToString()))
                    {
                        e_email.EnviaErro("SelectsOrdemCompra - Task<decimal> SelectTotalProd()", err.ToString());
                        Console.WriteLine(err.ToString());
                    }
                }
            }
            // 0 means no lines, a NULL sum or a failure.
            return 0;
        }

        /// <summary>
        /// Returns the produto_cad row for id_prod together with that product's produto_fornecedor
        /// data for id_clifor, including an estimated delivery date. The result has one element per
        /// matching produto_fornecedor row, or one element with default values when that clifor has
        /// none. In web mode StrConn is ignored.
        /// </summary>
        public async Task<ObservableCollection<classAuxProdForn>> ListaProdFornecedor(string StrConn, int id_clifor, int id_prod)
        {
            ListProdFornecedor = new ObservableCollection<classAuxProdForn>();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListProdFornecedor = await wOrdemCompra.ListaProdFornecedor(id_clifor.ToString(), id_prod.ToString());
                return ListProdFornecedor;
            }

            using (var Conex1 = new NpgsqlConnection(StrConn))
            {
                // Open and the SQL text sit before the try, so a failed Open reaches the caller as
                // an exception rather than going to the catch.
                Conex1.Open();
                // The left join keeps the product even with no produto_fornecedor row for
                // id_clifor; every pf column is then NULL. An id_prod that is not in produto_cad
                // gives no row at all.
                string SQL = "SELECT pf.id_clifor, p.id_prod, p.codigo, pf.cod_fornecedor, p.descricao, pf.qtd_min_compra, p.unid_compra, pf.vlr_padrao_compra, pf.prazo_entrega, pf.tipo_prazo, pf.forne_padrao FROM produto_cad p LEFT OUTER JOIN(select * from produto_fornecedor where id_clifor = '" + id_clifor.ToString() + "') as pf USING(id_prod) where p.id_prod = '" + id_prod.ToString() + "'";
                
                try
                {
                    using (var pgCom = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (var ds1 = pgCom.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal qtd_min_compra = 0;
                                    decimal vlr_padrao_compra = 0;
                                    int idClifor = 0;
                                    int prazo_entrega = 0;
                                    string cod_fornecedor = "";
                                    string unid_compra = "";
                                    string tipo_prazo = "";
                                    // The default is today's date at midnight, and it is kept when
                                    // tipo_prazo is empty or is not one of the three codes below.
                                    DateTime DataEntrega = System.DateTime.Now.Date;
                                    bool forne_padrao = false;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_clifor")))
                                        idClifor = ds1.GetInt32(ds1.GetOrdinal("id_clifor"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_fornecedor")))
                                        cod_fornecedor = ds1.GetString(ds1.GetOrdinal("cod_fornecedor"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_min_compra")))
                                        qtd_min_compra = ds1.GetDecimal(ds1.GetOrdinal("qtd_min_compra"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_compra")))
                                        unid_compra = ds1.GetString(ds1.GetOrdinal("unid_compra"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vlr_padrao_compra")))
                                        vlr_padrao_compra = ds1.GetDecimal(ds1.GetOrdinal("vlr_padrao_compra"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_prazo")))
                                        tipo_prazo = ds1.GetString(ds1.GetOrdinal("tipo_prazo"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("prazo_entrega")))
                                        prazo_entrega = ds1.GetInt16(ds1.GetOrdinal("prazo_entrega"));

                                    // The three branches add to DateTime.Now, so unlike the
                                    // default they keep the current time of day.
                                    if (!String.IsNullOrEmpty(tipo_prazo))
                                        switch (tipo_prazo)
                                        {
                                            case "D":
                                                // prazo_entrega counts days. Example: 10 gives now
                                                // plus 10 days.
                                                DataEntrega = DateTime.Now.AddDays(prazo_entrega);
                                                break;

                                            case "S":
                                                // Each unit of prazo_entrega counts as 7 days.
                                                // Example: 2 gives now plus 14 days.
                                                DataEntrega = DateTime.Now.AddDays(prazo_entrega*7);
                                                break;

                                            case "M":
                                                // Each unit of prazo_entrega counts as a fixed 30
                                                // days, not a calendar month. Example: 3 gives now
                                                // plus 90 days.
                                                DataEntrega = DateTime.Now.AddDays(prazo_entrega * 30);
                                                break;

                                        }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("forne_padrao")))
                                        forne_padrao = ds1.GetBoolean(ds1.GetOrdinal("forne_padrao"));
                                    

                                    // The ninth argument is always 0. idClifor is 0 when the
                                    // product has no produto_fornecedor row for this clifor, which
                                    // lets a caller detect that case.
                                    ListProdFornecedor.Add(new classAuxProdForn(
                                        idClifor,
                                        ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")),
                                        cod_fornecedor,
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        qtd_min_compra,
                                        unid_compra,
                                        vlr_padrao_compra,
                                        0,
                                        prazo_entrega,
                                        tipo_prazo,
                                        DataEntrega,
                                        forne_padrao));
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    if (!this.Aux.MessagemErrosPostgres(err.ToString()))
                    {
                        e_email.EnviaErro("SelectsOrdemCompra - ListaProdFornecedor()", err.ToString());
                        // Here the error text is shown in a MessageBox instead of being written to
                        // the console, so this path needs a UI thread.
                        MessageBox.Show(err.ToString());
                    }
                }
            }
            return ListProdFornecedor;
        }

        /// <summary>
        /// Returns the highest id_ordem among this clifor's pedido_fornecedor rows with fase 1, or
        /// 0 when there is none. There is no try/catch, so connection and SQL errors reach the
        /// caller through the returned Task.
        /// </summary>
        public async Task<int> VerificaSeTemOrdemEmDigitacao (string StrConn, int id_clifor)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wOrdemCompra.VerificaSeTemOrdemEmDigitacao(id_clifor.ToString());
            }

            using (var Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();
                // order by id_ordem desc limit 1 picks the newest matching order when there are
                // several.
                string SQL = "select f.id_ordem from pedido_fornecedor f where f.id_clifor = '" + id_clifor.ToString() + "' and f.fase = '1' order by f.id_ordem desc limit 1;";
                using (var pgCom = new NpgsqlCommand(SQL, Conex1))
                {
                    using (var ds1 = pgCom.ExecuteReader(System.Data.CommandBehavior.Default))
                    {
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // Only the first row is read; the query returns at most one.
                                return ds1.GetInt32(ds1.GetOrdinal("id_ordem"));
                            }
                        }
                    }
                }
            }
            // 0 means no fase 1 order for this clifor.
            return 0;
        }

        /// <summary>
        /// Returns qtd from the pedido_prod_fornec line matching both the order and the product, or
        /// 0. A stored qtd of 0, a missing line and an error all give 0.
        /// </summary>
        public async Task<decimal> VerificaSeJaTemProduto(string StrCnn, int id_ordem, int id_prod)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wOrdemCompra.VerificaSeJaTemProduto(id_ordem.ToString(), id_prod.ToString());
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // With several lines for the same product in one order, only the first one
                    // read is returned; no order by fixes which one.
                    using (var Cmd1 = new NpgsqlCommand("select p.qtd from pedido_prod_fornec p where p.id_ordem ='" + id_ordem.ToString() + "' and p.id_prod = '" + id_prod.ToString() + "';", Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Example: a matching line with qtd 5 returns 5.
                                    return ds1.GetDecimal(ds1.GetOrdinal("qtd"));
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // Errors go only to Debug output and the method falls through to return 0.
                    System.Diagnostics.Debug.WriteLine(err.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Lists the lines for id_prod whose fase is 2 or 3 and that are not cancelled, in orders
        /// of this id_clifor. There is no VersaoWeb branch, so it always queries StrCnn.
        /// </summary>
        public async Task<ObservableCollection<classOrdemPendente>> ListaOrdemPendente(string StrCnn, int id_clifor, int id_prod)
        {
            ListOrdemPendente = new ObservableCollection<classOrdemPendente>();
            // The fase range 2 to 3 and cancelado = false are tested on the line in
            // pedido_prod_fornec, not on pedido_fornecedor; the order row is used only to match
            // id_clifor.
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "select pf.id, pf.id_ordem, f.id_clifor, pf.id_prod, pf.qtd, pf.qtd_entregue, p.unid_compra " +
                        "from pedido_prod_fornec pf, pedido_fornecedor f, produto_cad p where pf.id_prod = p.id_prod and " +
                        "pf.id_prod ='" + id_prod.ToString() + "' and pf.id_ordem = f.id_ordem and " +
                        "pf.fase > 1 and pf.fase < 4 and pf.cancelado = false and f.id_clifor = '" + id_clifor.ToString() + "';";

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Arguments go in the order id, id_ordem, id_prod, id_clifor,
                                    // unlike the order of the SELECT list. unid_compra is read
                                    // without a NULL check, so a product with a NULL unit throws,
                                    // and the exception goes to the catch.
                                    ListOrdemPendente.Add(new classOrdemPendente(
                                            ds1.GetInt32((ds1.GetOrdinal("id"))),
                                            ds1.GetInt32((ds1.GetOrdinal("id_ordem"))),
                                            ds1.GetInt32((ds1.GetOrdinal("id_prod"))),
                                            ds1.GetInt32((ds1.GetOrdinal("id_clifor"))),
                                            ds1.GetDecimal((ds1.GetOrdinal("qtd"))),
                                            ds1.GetDecimal((ds1.GetOrdinal("qtd_entregue"))),
                                            ds1.GetString((ds1.GetOrdinal("unid_compra")))));
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // The label sent with the e-mail names ListaAuxDadosFornecedor, so e-mailed
                    // errors from this method carry that name.
                    if (!this.Aux.MessagemErrosPostgres(err.ToString()))
                    {
                        e_email.EnviaErro("SelectsOrdemCompra - Task<ObservableCollection<classDadosAuxFornecedor>> ListaAuxDadosFornecedor()", err.ToString());
                        Console.WriteLine(err.ToString());
                    }
                }
            }

            // Lines read before a failure remain in the returned collection.
            return ListOrdemPendente;
        }
    }
}
