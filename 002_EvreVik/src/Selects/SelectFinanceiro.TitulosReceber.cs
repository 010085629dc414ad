/*
 * Reads receivable payment breakdowns and receivable or payable titles from the nfe_duplicata
 * table, which ListaTituloReceber joins with clifor. Results come back as ObservableCollections of
 * view-model rows. When SharedVariables.apps.VersaoWeb is set, Lista_DetPag and ListaTituloReceber
 * hand the request to wTitulos. Otherwise each method opens an Npgsql connection from StrCnn, runs
 * one query and maps every row into a classDetPag or classTitulosReceber, using defaults where a
 * column is null. Results are stored in the shared fields List_detPag and ListTituloReceber, and
 * those fields are what is returned. Each method catches its own exceptions and returns whatever
 * rows were added before the failure.
 */
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace EvreVik.Selects
{
    public partial class SelectFinanceiro
    {
        //Detalhes do pagamento, metodo, valor, bandeira etc. Listar diretamente da NFe
        public async System.Threading.Tasks.Task<ObservableCollection<classDetPag>> Lista_DetPag(string StrCnn, int id_nfe)
        {
            // A fresh collection is assigned before anything else. If the query fails or finds
            // nothing on the database path, the caller gets an empty list rather than the rows
            // from a previous call.
            List_detPag = new ObservableCollection<classDetPag>();
            // With the web flag set, the database is never touched and StrCnn goes unused. The web
            // call's result replaces the field and is returned as is.
            if (SharedVariables.apps.VersaoWeb)
            {
                List_detPag = await wTitulos.Lista_DetPag( id_nfe.ToString());
                return List_detPag;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // Collapses the receivable ('REC') installments of one NF-e into one row per
                    // metodpag_nfe, indpag and xpag combination, summing vdup and
                    // pdv_vlr_recebido. For example, three installments of 100 with the same
                    // method and indicators come back as one row with vdup 300. The id is compared
                    // as a quoted text literal.
                    SQL = "select d.metodpag_nfe, sum(d.vdup) as vdup, sum(pdv_vlr_recebido) as pdv_vlr_recebido, indpag, d.xpag from nfe_duplicata d where d.tipo_titulo = 'REC' and d.id_nf ='" + id_nfe.ToString() + "' group by d.metodpag_nfe, indpag, xpag";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                    {
                        // With no matching installments the loop is skipped and the empty
                        // collection set above is returned.
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // Defaults for the nullable columns: indpag reads as -1 and xpag
                                // as an empty string when the database value is null, so callers
                                // can tell a missing indicator apart from a stored 0.
                                string xpag = "";
                                int indpag = -1;
                                if (!ds1.IsDBNull(ds1.GetOrdinal("indpag"))) { indpag = ds1.GetInt16(ds1.GetOrdinal("indpag")); }
                                if (!ds1.IsDBNull(ds1.GetOrdinal("xpag"))) { xpag = ds1.GetString(ds1.GetOrdinal("xpag")); }
                                // metodpag_nfe and the two sums are read without a null check, so
                                // they must be non-null for every group. A null here raises an
                                // exception handled in the catch below, and the rows added before
                                // it stay in the list.
                                List_detPag.Add(new classDetPag(ds1.GetString(ds1.GetOrdinal("metodpag_nfe")),
                                                                ds1.GetDecimal(ds1.GetOrdinal("vdup")),
                                                                ds1.GetDecimal(ds1.GetOrdinal("pdv_vlr_recebido")),
                                                                indpag,
                                                                xpag));
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any failure, including connection or SQL errors, lands here. The text is
                    // emailed and shown in a message box only when Aux.MessagemErrosPostgres
                    // returns false for the exception text. The method then falls through and
                    // returns the partial list instead of rethrowing.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro Lista_DetPag()", ex.ToString());
                        System.Windows.MessageBox.Show("Lista_DetPag()\r\n\r\n" + ex.ToString(), "SSL - Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                }

            }
            // Returns the same instance held in List_detPag, so the field and the caller share it
            // until the next call replaces the field.
            return List_detPag;
        }

        //Detalhes do pagamento, metodo, valor, bandeira etc. Listar diretamente da NFSe
        public ObservableCollection<classDetPag> Lista_PagNFSe(string StrCnn, int id_nfse)
        {
            // Same flow as Lista_DetPag but synchronous and with no web branch. It selects by
            // id_nfs instead of id_nf.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Same grouping as the NF-e query, but without pdv_vlr_recebido. For example,
                    // two 'REC' installments of 50 on the same method become one row with vdup
                    // 100.
                    SQL = "select d.metodpag_nfe, sum(d.vdup) as vdup, indpag, d.xpag from nfe_duplicata d where d.tipo_titulo = 'REC' and d.id_nfs ='" + id_nfse.ToString() + "' group by d.metodpag_nfe, indpag, d.xpag";
                    List_detPag = new ObservableCollection<classDetPag>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                    {
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // indpag falls back to -1 and xpag to an empty string when null,
                                // matching the defaults used by Lista_DetPag.
                                int indpag = -1;
                                string xpag = "";
                                if (!ds1.IsDBNull(ds1.GetOrdinal("indpag"))) { indpag = ds1.GetInt16(ds1.GetOrdinal("indpag")); }
                                if (!ds1.IsDBNull(ds1.GetOrdinal("xpag"))) { xpag = ds1.GetString(ds1.GetOrdinal("xpag")); }
                                // The third constructor argument is a constant 0 because this
                                // query has no pdv_vlr_recebido column to supply it.
                                List_detPag.Add(new classDetPag(ds1.GetString(ds1.GetOrdinal("metodpag_nfe")),
                                                                ds1.GetDecimal(ds1.GetOrdinal("vdup")),
                                                                0,
                                                                indpag,
                                                                xpag));
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Same error handling as Lista_DetPag: the error is reported only when
                    // Aux.MessagemErrosPostgres returns false, and the method continues to the
                    // return below.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro Lista_PagNFSe()", ex.ToString());
                        System.Windows.MessageBox.Show("Lista_PagNFSe()\r\n\r\n" + ex.ToString(), "SSL - Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                }

            }
            // Returns the shared List_detPag field, which both detail-listing methods overwrite.
            return List_detPag;
        }


        //Lista Titulos a Receber e a Pagar
        public async System.Threading.Tasks.Task<ObservableCollection<classTitulosReceber>> ListaTituloReceber(string StrCnn, string DataINI, string DataFIM, string Busca, string TipoBusca, string TipoTitulo, string Coluna, string Texto, string TipoRelatorio = "REC")
        {

            // The field is reset first so every exit path returns either new results or an empty
            // collection.
            ListTituloReceber = new ObservableCollection<classTitulosReceber>();

            // Payable titles are delegated in full to ListaTituloPagar, which receives neither
            // TipoTitulo nor TipoRelatorio. This check runs before the web check, so the web
            // branch below only handles non-'PAG' types.
            if (TipoTitulo.Equals("PAG")) {
                ListTituloReceber = await ListaTituloPagar(StrCnn, DataINI, DataFIM, Busca, TipoBusca, Coluna, Texto);
                return ListTituloReceber;
            }

            // Picks which date column the period filter applies to: dvenc for the default 'REC'
            // report and data_lancamento for any other TipoRelatorio. The name is spliced into the
            // SQL text rather than bound, because a column name cannot be passed as a parameter.
            string TipoDeData = TipoRelatorio.Equals("REC") ? "dvenc" : "data_lancamento";
            if (SharedVariables.apps.VersaoWeb) {
                // In web mode the request goes to wTitulos with the raw filter arguments and is
                // returned unchanged. None of the SQL-building below runs.
                ListTituloReceber = await wTitulos.ListaTituloReceber(DataINI, DataFIM, Busca, TipoBusca, TipoTitulo, Coluna, Texto);
                return ListTituloReceber;
            }

              using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                string SQL = "";
                // ParamentoBusca becomes the last predicate of the WHERE clause in every query
                // built below, so it must always hold a valid boolean expression.
                string ParamentoBusca = "";

                try
                {
                    Conex1.Open();

                    // The branches are tested in order, so a Coluna containing 'razaosocial'
                    // always wins over the later checks. Both LIKE forms compare against @busca,
                    // which is bound as '%'+Busca+'%'. For example, Busca 'SILVA' matches 'JOSE
                    // SILVA LTDA'.
                    if (Coluna.Contains("razaosocial"))
                    {
                        ParamentoBusca = "c.razaosocial like @busca";
                    }
                    else if (Coluna.Contains("obs"))
                    {
                        ParamentoBusca = "d.obs like @busca";
                    }
                    else if (Coluna.Contains("num_nfe") || Coluna.Contains("ndup"))
                    {
                        // Coluna is appended to the SQL verbatim, with '=' added when absent. For
                        // example, 'd.ndup' becomes 'd.ndup=@texto', and 'd.num_nfe=' stays as it
                        // is.
                        if (!Coluna.Contains("=")) { Coluna += "="; }
                        ParamentoBusca = Coluna + "@texto";
                        DataINI = "01.01.0001";
                        DataFIM = "01.01.3099";
                        TipoBusca = "TODOS";
                    }
                    else
                    {
                        // Any other column gets the same 'column=@texto' equality form. The period
                        // and status filters chosen by the caller still apply.
                        if (!Coluna.Contains("="))
                        { Coluna += "="; }
                        ParamentoBusca = Coluna + "@texto";
                        // With an empty Texto the equality is dropped in favour of the razaosocial
                        // LIKE. If Busca is also empty, the pattern becomes '%%' and matches every
                        // title in the period.
                        if (Texto.Equals("")) { ParamentoBusca = "c.razaosocial like @busca"; }
                    }



                    // Every branch computes dias_atrazo the same way. For an open title it is the
                    // number of days from dvenc to today, or 0 when not yet due. For a settled
                    // title it is the number of days from dvenc to data_baixa, or 0 when paid on
                    // time. Example: due on the 10th, unpaid on the 25th gives 15; paid on the
                    // 12th gives 2; paid on the 8th gives 0. All branches also require vdup > 0
                    // and a matching clifor row.
                    switch (TipoBusca)
                    {
                        case "ATRASO":
                            // The query is wrapped in a subquery so the outer WHERE can filter on
                            // the dias_atrazo alias, which the inner WHERE cannot reference. Only
                            // non-cancelled, unpaid titles with at least one day overdue are kept.
                            SQL = "SELECT * from " +
                                  "(SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto, vpago, cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, " +
                                  "CASE " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) " +
                                  "WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc) " +
                                  " end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where " +
                                  "d.id_clifor = c.id_clifor and d.cancelado = 'F' and d.pago = 'F' and d.tipo_titulo = @tipotitulo and d.vdup > 0 and d." + TipoDeData + " BETWEEN @dataini and @datafim and " + ParamentoBusca + " order by dias_atrazo DESC" +
                                  ",dvenc asc, c.razaosocial, d.vdup DESC " +
                                    ") as AA where dias_atrazo > 0";
                            break;
                        case "ABERTO":
                            // Open titles: cancelled rows are excluded in the inner query, and the
                            // outer query keeps only pago = 'F', whether the title is overdue or
                            // not. 'F' and 'T' are read by PostgreSQL as boolean literals,
                            // matching the GetBoolean reads below.
                            SQL = "SELECT * from " +
                                  "(SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto,vpago,cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, " +
                                  "CASE " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) " +
                                  "WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc) " +
                                  " end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where " +
                                  "d.id_clifor = c.id_clifor and d.cancelado = 'F' and d.tipo_titulo = @tipotitulo and d.vdup > 0  and d." + TipoDeData + " BETWEEN @dataini and @datafim and " + ParamentoBusca + " order by dias_atrazo DESC" +
                                  ",dvenc asc, c.razaosocial, d.vdup DESC) as AA where pago = 'F'";
                            break;
                        case "QUITADOS":
                            // Settled titles: the outer query keeps pago = 'T'. There is no
                            // cancelado filter, so cancelled titles that are marked paid are
                            // included.
                            SQL = "SELECT * from " +
                                  "(SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto, vpago, cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, " +
                                  "CASE " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) " +
                                  "WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc) " +
                                  " end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where " +
                                  "d.id_clifor = c.id_clifor and d.tipo_titulo = @tipotitulo and d.vdup > 0  and d." + TipoDeData + " BETWEEN @dataini and @datafim and " + ParamentoBusca + " order by dias_atrazo DESC" +
                                  ",dvenc asc, c.razaosocial, d.vdup DESC ) as AA where pago = 'T'";
                            break;
                        case "TODOS":
                            // No status filter at all. Sorting by cancelado first puts
                            // non-cancelled titles (false) ahead of cancelled ones in PostgreSQL's
                            // boolean ordering.
                            SQL = "SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto, vpago, cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, " +
                                  "CASE " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) " +
                                  "WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc) " +
                                  " end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where " +
                                  "d.id_clifor = c.id_clifor and d.tipo_titulo = @tipotitulo and d.vdup > 0  and d." + TipoDeData + " BETWEEN @dataini and @datafim and " + ParamentoBusca + " order by d.cancelado, dias_atrazo DESC" +
                                  ",dvenc asc, c.razaosocial, d.vdup DESC";
                            break;
                        case "TODOS_NAO_CALCEL":
                            SQL = "SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto, vpago, cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, " +
                                  "CASE " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) " +
                                  "WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc) " +
                                  " end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where " +
                                  "d.id_clifor = c.id_clifor and d.tipo_titulo = @tipotitulo and d.vdup > 0  and d." + TipoDeData + " BETWEEN @dataini and @datafim and " + ParamentoBusca + " AND d.cancelado = false order by d.cancelado, dias_atrazo DESC" +
                                  ",dvenc asc, c.razaosocial, d.vdup DESC";
                            break;
                        default:
                            SQL = "SELECT d.id,d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.dvenc, d.vdup, d.data_lancamento, d.data_baixa, juros, desconto,vpago,cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, " +
                                  "CASE " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) " +
                                  "WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) " +
                                  "WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc) " +
                                  " end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where " +
                                  "d.id_clifor = c.id_clifor and d.tipo_titulo = @tipotitulo and d.vdup > 0 and d." + TipoDeData + " BETWEEN @dataini and @datafim and " + ParamentoBusca + " order by d.cancelado, dias_atrazo DESC" +
                                  ",dvenc asc, c.razaosocial, d.vdup DESC";
                            break;
                    }

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // All five parameters are bound whichever predicate was chosen.
                        // NpgsqlDbType.Unknown sends the values as text and lets the server infer
                        // their types, so DataINI and DataFIM must be strings PostgreSQL can parse
                        // as dates in the server's date style.
                        Cmd1.Parameters.Add(new NpgsqlParameter("tipotitulo", NpgsqlDbType.Unknown) { Value = (object)TipoTitulo ?? DBNull.Value });
                        Cmd1.Parameters.Add(new NpgsqlParameter("dataini", NpgsqlDbType.Unknown) { Value = (object)DataINI ?? DBNull.Value });
                        Cmd1.Parameters.Add(new NpgsqlParameter("datafim", NpgsqlDbType.Unknown) { Value = (object)DataFIM ?? DBNull.Value });
                        // A null Busca concatenates to '%%', which matches any non-null value.
                        Cmd1.Parameters.Add(new NpgsqlParameter("busca", NpgsqlDbType.Unknown) { Value = "%" + Busca + "%" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("texto", NpgsqlDbType.Unknown) { Value = (object)Texto ?? DBNull.Value });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // No rows means the loop is skipped and the empty collection from the
                            // start of the method is returned.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // These locals are recreated for every row, so a null column
                                    // never inherits the previous row's value. Numeric ids default
                                    // to 0 and indpag to -1.
                                    int metodpag = 0;
                                    int id_conta_contabil = 0;
                                    int num_serie_nf = 0;
                                    int id_nfentrada = 0;
                                    int id_nfs = 0;
                                    int id_avulso = 0;
                                    int num_nfe = 0;
                                    int id_nf = 0;
                                    int id_carteira = 0;

                                    int indpag = -1;
                                    string DataBaixa = "";
                                    string imgPago = "";
                                    string imgCheck = "";
                                    string obs = "";
                                    string cod_banco = "";
                                    string metodpag_nfe = "";
                                    string xpag = "";
                                    string boleto_aceito = "";
                                    decimal vpago = 0;
                                    bool EmAtrazo = false;
                                    bool gerou_boleto = false;

                                    // data_baixa is turned into a culture-dependent short date
                                    // string, and stays empty for unsettled titles.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_baixa"))) { DataBaixa = ds1.GetDateTime(ds1.GetOrdinal("data_baixa")).ToShortDateString(); }

                                    // Status icon precedence: paid and not cancelled shows the
                                    // blue check, then cancelled shows the X, then protestado
                                    // shows the hammer, and anything else shows the hourglass. A
                                    // cancelled title that is also protested therefore shows the
                                    // X.
                                    if (ds1.GetBoolean(ds1.GetOrdinal("pago")) && !ds1.GetBoolean(ds1.GetOrdinal("cancelado"))) { imgPago = "/Icons;component/Imagens_16x16\\Checks\\azul_checked.png"; imgCheck = ""; }
                                    else if (ds1.GetBoolean(ds1.GetOrdinal("cancelado"))) { imgPago = "/Icons;component/Imagens_16x16\\delete_X_16x16.png"; imgCheck = ""; }
                                    else if (ds1.GetBoolean(ds1.GetOrdinal("protestado"))) { imgPago = "/Icons;component/Imagens_16x16\\martelo16x16.png"; }
                                    else { imgPago = "/Icons;component/Imagens_16x16\\hourglass16x16.png"; }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag"))) { metodpag = ds1.GetInt32(ds1.GetOrdinal("metodpag")); }
                                    // Only open titles (neither cancelled nor paid) get the green
                                    // unchecked box. This overwrites whatever imgCheck the icon
                                    // chain above assigned.
                                    if (!ds1.GetBoolean(ds1.GetOrdinal("cancelado")) && !ds1.GetBoolean(ds1.GetOrdinal("pago"))) { imgCheck = "/Icons;component/Imagens_16x16\\Checks\\verde_unchecked.png"; } else { imgCheck = ""; }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_conta_contabil"))) { id_conta_contabil = ds1.GetInt32(ds1.GetOrdinal("id_conta_contabil")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nf"))) { id_nf = ds1.GetInt32(ds1.GetOrdinal("id_nf")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe"))) { num_nfe = ds1.GetInt32(ds1.GetOrdinal("num_nfe")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_serie_nf"))) { num_serie_nf = ds1.GetInt32(ds1.GetOrdinal("num_serie_nf")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("obs"))) { obs = ds1.GetString(ds1.GetOrdinal("obs")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_banco"))) { cod_banco = ds1.GetString(ds1.GetOrdinal("cod_banco")); }
                                    // id_carteira and the three ids read below use GetInt16, so
                                    // those columns are expected to hold 16-bit values. The
                                    // results are widened into int locals.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_carteira"))) { id_carteira = ds1.GetInt16(ds1.GetOrdinal("id_carteira")); }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("indpag"))) { indpag = ds1.GetInt16(ds1.GetOrdinal("indpag")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfentrada"))) { id_nfentrada = ds1.GetInt16(ds1.GetOrdinal("id_nfentrada")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfs"))) { id_nfs = ds1.GetInt16(ds1.GetOrdinal("id_nfs")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_avulso"))) { id_avulso = ds1.GetInt16(ds1.GetOrdinal("id_avulso")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag_nfe"))) { metodpag_nfe = ds1.GetString(ds1.GetOrdinal("metodpag_nfe")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xpag"))) { xpag = ds1.GetString(ds1.GetOrdinal("xpag")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("gerou_boleto"))) { gerou_boleto = ds1.GetBoolean(ds1.GetOrdinal("gerou_boleto")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("boleto_aceito"))) { boleto_aceito = ds1.GetString(ds1.GetOrdinal("boleto_aceito")); }

                                    // A title that has a generated boleto but no boleto_aceito
                                    // value is given the status 'AG', so the field is never empty
                                    // when gerou_boleto is true.
                                    if (gerou_boleto && string.IsNullOrEmpty(boleto_aceito)){ boleto_aceito = "AG"; }

                                    // EmAtrazo needs both a positive dias_atrazo and an unpaid
                                    // title. A title paid two days late has dias_atrazo 2 but
                                    // EmAtrazo false.
                                    if (ds1.GetInt32(ds1.GetOrdinal("dias_atrazo")) > 0 && !ds1.GetBoolean(ds1.GetOrdinal("pago"))) { EmAtrazo = true; } else { EmAtrazo = false; }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vpago"))) { vpago = ds1.GetDecimal(ds1.GetOrdinal("vpago")); }
                                    // Arguments are positional, so their order must match the
                                    // classTitulosReceber constructor exactly. Columns read here
                                    // without a null check (id, id_clifor, razaosocial, ndup, both
                                    // dates, vdup, juros, desconto, tipo_titulo, the status flags
                                    // and the cad_* flags) must be non-null. A null raises an
                                    // exception handled below, leaving the rows already added in
                                    // the list.
                                    ListTituloReceber.Add(new classTitulosReceber(imgCheck,
                                                                                imgPago,
                                                                                ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                                ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                                id_nf,
                                                                                id_nfentrada,
                                                                                id_nfs,
                                                                                id_avulso,
                                                                                num_nfe,
                                                                                num_serie_nf,
                                                                                ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                                                                ds1.GetString(ds1.GetOrdinal("ndup")),
                                                                                ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")),
                                                                                ds1.GetDateTime(ds1.GetOrdinal("dvenc")),
                                                                                ds1.GetDecimal(ds1.GetOrdinal("vdup")),
                                                                                DataBaixa,
                                                                                ds1.GetInt32(ds1.GetOrdinal("dias_atrazo")),
                                                                                ds1.GetBoolean(ds1.GetOrdinal("pago")),
                                                                                ds1.GetString(ds1.GetOrdinal("tipo_titulo")),
                                                                                ds1.GetDecimal(ds1.GetOrdinal("juros")),
                                                                                ds1.GetDecimal(ds1.GetOrdinal("desconto")),
                                                                                vpago,
                                                                                ds1.GetBoolean(ds1.GetOrdinal("cancelado")),
                                                                                false,
                                                                                metodpag,
                                                                                ds1.GetBoolean(ds1.GetOrdinal("protestado")),
                                                                                id_conta_contabil,
                                                                                obs,
                                                                                cod_banco,
                                                                                id_carteira,
                                                                                indpag,
                                                                                EmAtrazo,
                                                                                ds1.GetBoolean(ds1.GetOrdinal("cad_cliente")),
                                                                                ds1.GetBoolean(ds1.GetOrdinal("cad_fornecedor")),
                                                                                ds1.GetBoolean(ds1.GetOrdinal("cad_transportador")),
                                                                                ds1.GetBoolean(ds1.GetOrdinal("cad_representante")),
                                                                                ds1.GetBoolean(ds1.GetOrdinal("cad_funcionario")),
                                                                                metodpag_nfe,
                                                                                xpag,
                                                                                gerou_boleto,
                                                                                boleto_aceito));


                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same reporting rule as the other methods: an email and a message box only
                    // when Aux.MessagemErrosPostgres returns false. Execution then continues to
                    // return the rows collected so far.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro ListaTituloReceber()", ex.ToString());
                        System.Windows.MessageBox.Show("ListaTituloReceber()\r\n\r\n" + ex.ToString(), "SSL - Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                }

            }
            // Returns the shared ListTituloReceber field, which the next call to this method
            // replaces.
            return ListTituloReceber;
        }
    }
}
