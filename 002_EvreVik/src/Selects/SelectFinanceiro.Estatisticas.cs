/*
 * Builds financial statistics from the nfe_duplicata table: monthly totals of payable titles for a
 * year, daily receivable totals for a month with a per-payment-method breakdown for one day, and
 * text summaries of overdue, to-fall-due and settled titles filtered by a date range and part of a
 * company name. When SharedVariables.apps.VersaoWeb is set, the methods that check it hand the
 * work to web-service wrappers instead of querying PostgreSQL; the two daily methods have no such
 * branch. Each database path opens its own connection from the given string and runs one
 * parameterised query synchronously. On error, the exception text goes to
 * Aux.MessagemErrosPostgres, and it is emailed and shown only when that returns false. The grouped
 * queries also leave their results in class fields that every call replaces. The summary methods
 * return a display string with the raw total appended after '|', send 'PAG' titles to separate
 * payable variants, and return the exception text when a query fails.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace EvreVik.Selects
{
    public partial class SelectFinanceiro
    {
        /// <summary>
        /// Returns twelve month entries in order from 1 to 12, each holding the sum of vdup for
        /// non-cancelled 'PAG' titles due in year Ano, with 0 for months that have no titles. The
        /// web path returns the service result as is, without this padding. Example: if the query
        /// returns month 3 = 200 and month 7 = 50, ten zero entries are appended, and the final
        /// loop copies everything in month order, giving 0,0,200,0,0,0,50,0,0,0,0,0.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<AgrupamentoReceber>> ListaAgrupamentoPagar(string StrCnn, string Ano)
        {
            // Holds the query rows in arrival order followed by padding; ListAgrupamento is
            // rebuilt from it in month order at the end.
            ObservableCollection<AgrupamentoReceber> FluxoAgrupamento = new ObservableCollection<AgrupamentoReceber>();
            // Resetting the field first means callers reading ListAgrupamento never see the
            // previous call's months, even if the query fails.
            ListAgrupamento = new ObservableCollection<AgrupamentoReceber>();
            
            if (SharedVariables.apps.VersaoWeb)
            {
                ListAgrupamento = new ObservableCollection<AgrupamentoReceber>();
                // The service gets the year and the 'PAG' type, and its collection replaces the
                // field directly; none of the code below runs.
                ListAgrupamento = await wTitulos.ListaAgrupamento(Ano, "PAG");
                return ListAgrupamento;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Groups by the month of the due date dvenc and takes the year from the same
                    // column, so each month appears at most once.
                    string SQL = "select CAST(EXTRACT(MONTH from d.dvenc)as INTEGER) as mes, sum(d.vdup) as total from nfe_duplicata d where d.tipo_titulo ='PAG' and EXTRACT(YEAR from d.dvenc) = @ano and d.cancelado = 'F' group by mes";

                    ListAgrupamento = new ObservableCollection<AgrupamentoReceber>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The year is sent untyped, so PostgreSQL resolves its type against the
                        // EXTRACT result on the server.
                        Cmd1.Parameters.AddWithValue("@ano", NpgsqlDbType.Unknown, Ano);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    FluxoAgrupamento.Add(new AgrupamentoReceber( ds1.GetInt16(ds1.GetOrdinal("mes")), ds1.GetDecimal(ds1.GetOrdinal("total"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is absorbed here: the full exception is emailed and shown only
                    // when Aux.MessagemErrosPostgres returns false, and in both cases execution
                    // continues to the padding below with whatever rows were read.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro ListaAgrupamento()", ex.ToString());
                        MessageBox.Show("ListaAgrupamento()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }

            // Reached after success and after a caught error alike, so a failed query still
            // produces twelve zero months.
            if (FluxoAgrupamento.Count() == 0)
            {
                for (int mes = 1; mes <= 12; mes++)
                {
                    FluxoAgrupamento.Add(new AgrupamentoReceber(mes, 0));
                }
            }
            else
            {
                // Adds only the months missing from the query result; because the query grouped by
                // month, no month ends up duplicated.
                for (int mes = 1; mes <= 12; mes++)
                {
                    if (FluxoAgrupamento.Where(x => x.mes == mes).Count() == 0)
                        FluxoAgrupamento.Add(new AgrupamentoReceber(mes, 0));
                }
            }

            // FluxoAgrupamento has query months first and padding after, so this pass orders the
            // output by walking months 1 to 12 and copying each matching entry into a new object.
            for (int mes = 1; mes <= 12; mes++)
            {
                foreach (AgrupamentoReceber c in FluxoAgrupamento.Where(x => x.mes == mes))
                    ListAgrupamento.Add(new AgrupamentoReceber(mes, c.total));
            }

            return ListAgrupamento;
        }
        /// <summary>
        /// Returns the sum of vdup for non-cancelled 'REC' titles per day of data_lancamento,
        /// filtered by the stored mes_lanc and ano_lanc columns rather than by the date itself.
        /// Only days that have titles appear, ordered by day; there is no zero padding and no web
        /// branch. The list is also left in ListGroupDiario, and it is empty when nothing matches
        /// or the query fails.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<AgrupamentoDia>> SelectFaturamentoDiario(string StrCnn, string Mes, string Ano)
        {
            ListGroupDiario = new ObservableCollection<AgrupamentoDia>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // The inner query already sums per day; the outer level groups by the same day
                    // again and adds the ORDER BY, so each day still yields one row.
                    string SQL = "select dia, sum(total) as total from "
                    + "(select cast(EXTRACT(day from d.data_lancamento) as INTEGER) as dia, sum(d.vdup) as total from nfe_duplicata d where d.tipo_titulo = 'REC' and d.cancelado = 'F' and d.mes_lanc = @mes and d.ano_lanc = @ano group by dia) as g "
                    + "group by dia order by dia";

                    ListGroupDiario = new ObservableCollection<AgrupamentoDia>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Month and year are sent as untyped text and compared with mes_lanc and
                        // ano_lanc on the server.
                        Cmd1.Parameters.AddWithValue("@mes", NpgsqlDbType.Unknown, Mes);
                        Cmd1.Parameters.AddWithValue("@ano", NpgsqlDbType.Unknown, Ano);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListGroupDiario.Add(new AgrupamentoDia(ds1.GetInt16(ds1.GetOrdinal("dia")), ds1.GetDecimal(ds1.GetOrdinal("total"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is absorbed, and the list keeps any rows read before the failure.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro SelectFaturamentoDiario()", ex.ToString());
                        MessageBox.Show("SelectFaturamentoDiario()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            return ListGroupDiario;
        }
        /// <summary>
        /// Breaks one day's receivables down by payment method. Each title is joined to its invoice
        /// header (status 'T' only) and to aux_metodpag by casting metodpag_nfe to an integer id.
        /// Titles without an invoice header drop out in the join, so the per-method totals can add
        /// up to less than that day's figure from SelectFaturamentoDiario. Rows come ordered by
        /// ascending total and are also kept in ListFatDiarioDetalhe.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<FatDiarioDetalhe>> SelectFaturamentoDiarioDetalhe(string StrCnn, string dia, string Mes, string Ano)
        {
            ListFatDiarioDetalhe = new ObservableCollection<FatDiarioDetalhe>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The day filter repeats the EXTRACT expression because PostgreSQL does not
                    // allow the output alias dia in WHERE; grouping by both description and id
                    // keeps one row per method.
                    SQL = "select cast(EXTRACT(day from d.data_lancamento) as INTEGER) as dia, sum(d.vdup) as total, m.id_metodo, m.descricao as metodo from nfe_duplicata d, nfe_cabecalho n, aux_metodpag m "
                        + "where d.id_nf = n.id and n.status = 'T' and d.tipo_titulo = 'REC' and d.cancelado = 'F' and cast(EXTRACT(day from d.data_lancamento) as INTEGER) = @dia and d.mes_lanc = @mes and d.ano_lanc = @ano and CAST(d.metodpag_nfe as INTEGER) = m.id_metodo group by dia, m.descricao, m.id_metodo order by dia, total";

                    ListFatDiarioDetalhe = new ObservableCollection<FatDiarioDetalhe>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // dia, Mes and Ano are all sent untyped; dia is compared with the integer
                        // day taken from data_lancamento.
                        Cmd1.Parameters.AddWithValue("@dia", NpgsqlDbType.Unknown, dia);
                        Cmd1.Parameters.AddWithValue("@mes", NpgsqlDbType.Unknown, Mes);
                        Cmd1.Parameters.AddWithValue("@ano", NpgsqlDbType.Unknown, Ano);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListFatDiarioDetalhe.Add(new FatDiarioDetalhe(ds1.GetInt16(ds1.GetOrdinal("dia")), ds1.GetDecimal(ds1.GetOrdinal("total")),ds1.GetInt16(ds1.GetOrdinal("id_metodo")),ds1.GetString(ds1.GetOrdinal("metodo"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is absorbed, and the list keeps any rows read before the failure.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro SelectFaturamentoDiarioDetalhe()", ex.ToString());
                        MessageBox.Show("SelectFaturamentoDiarioDetalhe()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            return ListFatDiarioDetalhe;
        }
        /// <summary>
        /// Summarises overdue titles as display text: the count, the total in pt-BR currency and
        /// the largest number of days overdue, then '|' and the raw total. On the web path
        /// TipoTitulo goes to the service and TipoRelatorio is not passed on. On the desktop path
        /// 'PAG' goes to EstatisticaAtrazoPagar and any other value is treated as receivables.
        /// TipoTitulo must not be null there, since Equals runs outside the try block.
        /// </summary>
        public async System.Threading.Tasks.Task<string> EstatisticaAtrazo(string StrCnn, string DataINI, string DataFIM, string RazaoSocial, string TipoTitulo, string TipoRelatorio = "REC")
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebTitulosEstatisticas w_web = new classWebTitulosEstatisticas();
                return await w_web.EstatisticaAtrazo(DataINI, DataFIM, RazaoSocial, TipoTitulo);
            }

            if (TipoTitulo.Equals("PAG"))
            {
                return await EstatisticaAtrazoPagar(StrCnn, DataINI, DataFIM, RazaoSocial);
            }
            // Picks the date column that the range applies to: the due date dvenc for 'REC'
            // reports and data_lancamento for any other. Only these two fixed names are ever
            // concatenated into the SQL.
            string TipoDeData = (TipoRelatorio.Equals("REC")) ? "dvenc" : "data_lancamento";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // UNION ALL joins two branches: titles linked to an invoice header with status
                    // 'T', and titles with no invoice (id_nf null). Each branch counts and sums
                    // unpaid, non-cancelled 'REC' titles with no data_baixa that are past their
                    // due date, and a scalar subquery gives the most days overdue among unsettled
                    // titles in the range. The outer query adds the counts and values and keeps
                    // the larger maximum. Example: 2 titles totalling 300 at 10 days, plus 1 of 50
                    // at 25 days, give 3 titles, 350 and 25.
                    string SQL = "select sum(registros) as registros, sum(val_pagar) as val_pagar, max(max_atrazo) as max_atrazo from (select count(*) AS registros, sum(vdup) as val_pagar, " +
                    "(select max( case when(data_baixa IS NULL and(current_date - dvenc) > 0) then(current_date - dvenc) else(data_baixa - dvenc) END) " +
                    "from nfe_duplicata d, clifor c, nfe_cabecalho n WHERE n.id = d.id_nf and n.status = 'T' and d.id_clifor = c.id_clifor and d.cancelado = 'F' " +
                    "and d.tipo_titulo = 'REC' and data_baixa is null and c.razaosocial LIKE @razao and d." + TipoDeData + " between @dataini and @datafim " +
                    ")as max_atrazo FROM nfe_duplicata dp, clifor cl, nfe_cabecalho nf " +
                    "WHERE  nf.id = dp.id_nf and nf.status = 'T' and dp.id_clifor = cl.id_clifor and pago = 'F' and cancelado = 'F' and data_baixa IS NULL " +
                    "and case when(data_baixa IS NULL) then(current_date - dvenc) else(data_baixa - dvenc) END > 0 " +
                    "and cl.razaosocial LIKE @razao " +
                    "and dp.tipo_titulo = 'REC' " +
                    "and dp." + TipoDeData + " between @dataini and @datafim " +
                    "UNION ALL " +
                    "select registros, (case when val_pagar IS NULL THEN 0 else val_pagar END) as val_pagar, (case when max_atrazo IS NULL THEN 0 else max_atrazo END) as max_atrazo from(select count(*) AS registros, sum(vdup) as val_pagar, " +
                    "(select max( case when(data_baixa IS NULL and(current_date - dvenc) > 0) then(current_date - dvenc) else(data_baixa - dvenc) END) " +
                    "from nfe_duplicata d, clifor c WHERE d.id_nf is null and d.id_clifor = c.id_clifor and d.cancelado = 'F' " +
                    "and d.tipo_titulo = 'REC' and data_baixa is null and c.razaosocial LIKE @razao and d." + TipoDeData + " between @dataini and @datafim " +
                    ")as max_atrazo FROM nfe_duplicata dp, clifor cl " +
                    "WHERE dp.id_nf is null and dp.id_clifor = cl.id_clifor and pago = 'F' and cancelado = 'F' and data_baixa IS NULL " +
                    "and case when(data_baixa IS NULL) then(current_date - dvenc) else(data_baixa - dvenc) END > 0 " +
                    "and cl.razaosocial LIKE @razao " +
                    "and dp.tipo_titulo = 'REC' " +
                    "and dp." + TipoDeData + " between @dataini and @datafim) as S) as T";

                    // The second branch turns null sums and maxima into 0, so the outer figures
                    // stay defined even when no title matches.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The company name is wrapped in % so that any razaosocial containing it
                        // matches; PostgreSQL LIKE is case-sensitive.
                        Cmd1.Parameters.AddWithValue("@razao", "%" + RazaoSocial + "%");
                        // Dates are sent untyped, so the text must be something PostgreSQL can
                        // cast to a date; BETWEEN includes both ends.
                        Cmd1.Parameters.AddWithValue("@dataini", NpgsqlDbType.Unknown, DataINI);
                        Cmd1.Parameters.AddWithValue("@datafim", NpgsqlDbType.Unknown, DataFIM);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal val_pagar = 0.0M;
                                    decimal max_atrazo = 0.0M;
                                    // Both values are read only when the total is not null;
                                    // otherwise they stay 0. max_atrazo is an integer day count
                                    // held in a decimal, so it prints without decimals.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("val_pagar")))
                                    {
                                        val_pagar = ds1.GetDecimal(ds1.GetOrdinal("val_pagar"));
                                        max_atrazo = ds1.GetInt32(ds1.GetOrdinal("max_atrazo"));
                                    }
                                    // Returns on the first row, since an aggregate query with no
                                    // GROUP BY yields exactly one. The raw total after '|' uses
                                    // the decimal's default ToString in the current culture, not
                                    // the pt-BR text. Example: 3 titles, 350 and 25 days give 'Em
                                    // atraso: ( 3 Títulos ) Total de: R$ 350,00', a line break,
                                    // then 'Máx. dias em atraso: 25 dia(s)|' and the raw 350.
                                    return "Em atraso: ( " + ds1.GetInt32(ds1.GetOrdinal("registros")).ToString().ToString() + " Títulos ) "
                                        + "Total de: " + string.Format(new CultureInfo("pt-BR"), "{0:c}", val_pagar) + "\r\nMáx. dias em atraso: " + max_atrazo + " dia(s)" + "|" + val_pagar;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure returns the full exception text as the result string, so there is
                    // no '|' numeric part to split off.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro EstatisticaAtrazo()", ex.ToString());
                        MessageBox.Show("EstatisticaAtrazo()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    return ex.ToString();
                }
            }
            // Reached only if the reader returns no row.
            return "";
        }
        /// <summary>
        /// Payable counterpart of EstatisticaAtrazo with the same output format. It filters 'PAG'
        /// titles by due date dvenc only. It runs a single query with no invoice-header join, so
        /// payable titles count whether or not they have an invoice and whatever that invoice's
        /// status. On the web path it asks the service with type 'PAG'.
        /// </summary>
        public async System.Threading.Tasks.Task<string> EstatisticaAtrazoPagar(string StrCnn, string DataINI, string DataFIM, string RazaoSocial)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebTitulosEstatisticas w_web = new classWebTitulosEstatisticas();
                return await w_web.EstatisticaAtrazo(DataINI, DataFIM, RazaoSocial, "PAG");
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // With no UNION and no CASE, sum(vdup) is null when no title matches, while
                    // count(*) still gives 0.
                    string SQL = "select count(*) AS registros, sum(vdup) as val_pagar, " +
                    "(select max( case when(data_baixa IS NULL and(current_date - dvenc) > 0) then(current_date - dvenc) else(data_baixa - dvenc) END) " +
                    "from nfe_duplicata d, clifor c WHERE d.id_clifor = c.id_clifor and d.cancelado = 'F' " +
                    "and d.tipo_titulo ='PAG' and data_baixa is null and c.razaosocial LIKE @razao and d.dvenc between @dataini and @datafim " +
                    ")as max_atrazo FROM nfe_duplicata dp, clifor cl " +
                    "WHERE dp.id_clifor = cl.id_clifor and pago = 'F' and cancelado = 'F' and data_baixa IS NULL " +
                    "and case when(data_baixa IS NULL) then(current_date - dvenc) else(data_baixa - dvenc) END > 0 " +
                    "and cl.razaosocial LIKE @razao " +
                    "and dp.tipo_titulo ='PAG' " +
                    "and dp.dvenc between @dataini and @datafim";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@razao", "%" + RazaoSocial + "%");
                        Cmd1.Parameters.AddWithValue("@dataini", NpgsqlDbType.Unknown, DataINI);
                        Cmd1.Parameters.AddWithValue("@datafim", NpgsqlDbType.Unknown, DataFIM);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal val_pagar = 0.0M;
                                    decimal max_atrazo = 0.0M;
                                    // When no title matched, val_pagar and max_atrazo stay 0 and
                                    // registros still reads the 0 count, giving 'Em atraso: ( 0
                                    // Títulos ) Total de: R$ 0,00' followed by '0 dia(s)|0'.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("val_pagar")))
                                    {
                                        val_pagar = ds1.GetDecimal(ds1.GetOrdinal("val_pagar"));
                                        max_atrazo = ds1.GetInt32(ds1.GetOrdinal("max_atrazo"));
                                    }
                                    return "Em atraso: ( " + ds1.GetInt32(ds1.GetOrdinal("registros")).ToString().ToString() + " Títulos ) "
                                        + "Total de: " + string.Format(new CultureInfo("pt-BR"), "{0:c}", val_pagar) + "\r\nMáx. dias em atraso: " + max_atrazo + " dia(s)" + "|" + val_pagar;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged under the EstatisticaAtrazo name, the same as the receivable path.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro EstatisticaAtrazo()", ex.ToString());
                        MessageBox.Show("EstatisticaAtrazo()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    // The exception text is returned in place of the summary.
                    return ex.ToString();
                }
            }
            return "";
        }
        /// <summary>
        /// Summarises unpaid titles that are not yet overdue: the count and total of non-cancelled
        /// titles with pago 'F' whose due date is today or later, returned as 'Total à vencer: ( N
        /// Títulos ) Total de: &lt;pt-BR currency&gt;|&lt;raw total&gt;'. A title due today has a
        /// day difference of 0, so it is counted here and not in EstatisticaAtrazo, which needs
        /// more than 0. TipoTitulo and TipoRelatorio are routed as in EstatisticaAtrazo.
        /// </summary>
        public async System.Threading.Tasks.Task<string> EstatisticaParaVencer(string StrCnn, string DataINI, string DataFIM, string RazaoSocial, string TipoTitulo, string TipoRelatorio = "REC")
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebTitulosEstatisticas w_web = new classWebTitulosEstatisticas();
                return await w_web.EstatisticaParaVencer(DataINI, DataFIM, RazaoSocial, TipoTitulo);
            }
            if (TipoTitulo.Equals("PAG")) return await EstatisticaParaVencerPagar(StrCnn, DataINI, DataFIM, RazaoSocial);

            // Same column choice as EstatisticaAtrazo: dvenc for 'REC' reports, data_lancamento
            // otherwise.
            string TipoDeData = (TipoRelatorio.Equals("REC")) ? "dvenc" : "data_lancamento";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Both branches turn a null sum into 0 and the outer query adds them. The CASE
                    // also accepts titles whose data_baixa is on or before dvenc, so a title with
                    // a settlement date but pago still 'F' is counted. Example: due in 5 days
                    // gives -5 and counts; due yesterday gives 1 and does not.
                    string SQL = "select sum(registros) as registros, sum(val_pagar) as val_pagar from (select count(*) AS registros, " +
                    "(case when sum(vdup) is NULL THEN 0 else sum(vdup) end) as val_pagar " +
                    "from nfe_duplicata d, clifor c, nfe_cabecalho n WHERE n.id = d.id_nf and n.status = 'T' and d.id_clifor = c.id_clifor and cancelado = 'F' " +
                    "and pago = 'F' " +
                    "and d.tipo_titulo = 'REC' " +
                    "and case when(data_baixa IS NULL) then(current_date - dvenc) else(data_baixa - dvenc) END <= 0 " +
                    "and c.razaosocial LIKE @razao " +
                    "and d." + TipoDeData + " between @dataini and @datafim " +
                    "UNION ALL " +
                    "select count(*) AS registros,(case when sum(vdup) is NULL THEN 0 else sum(vdup) end) as val_pagar from nfe_duplicata d, clifor c WHERE d.id_nf is NULL and d.id_clifor = c.id_clifor and cancelado = 'F' " +
                    "and pago = 'F' " +
                    "and d.tipo_titulo = 'REC' " +
                    "and case when(data_baixa IS NULL) then(current_date - dvenc) else(data_baixa - dvenc) END <= 0 " +
                    "and c.razaosocial LIKE @razao " +
                    "and d." + TipoDeData + " between @dataini and @datafim) as E";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Same partial-name match and inclusive date range as EstatisticaAtrazo.
                        Cmd1.Parameters.AddWithValue("@razao", "%" + RazaoSocial + "%");
                        Cmd1.Parameters.AddWithValue("@dataini", NpgsqlDbType.Unknown, DataINI);
                        Cmd1.Parameters.AddWithValue("@datafim", NpgsqlDbType.Unknown, DataFIM);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal ValPagar = 0.0M;
                                    string registros = "0";
                                    // registros is read only together with a non-null total;
                                    // otherwise the text shows '0' titles and a zero amount.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("val_pagar")))
                                    {
                                        ValPagar = ds1.GetDecimal(ds1.GetOrdinal("val_pagar"));
                                        registros = ds1.GetInt32(ds1.GetOrdinal("registros")).ToString().ToString();
                                    }
                                    // The raw total after '|' uses the current culture's default
                                    // decimal format.
                                    return "Total à vencer: ( " + registros + " Títulos ) "
                                        + "Total de: " + string.Format(new CultureInfo("pt-BR"), "{0:c}", ValPagar) + "|" + ValPagar;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error text is returned as the result string.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro EstatisticaParaVencer()", ex.ToString());
                        MessageBox.Show("EstatisticaParaVencer()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    return ex.ToString();
                }
            }
            // Reached only if the reader returns no row.
            return "";
        }
        /// <summary>
        /// Payable counterpart of EstatisticaParaVencer; it always filters 'PAG' titles by due date
        /// dvenc. The first branch keeps the invoice-header join with status 'T' and the second
        /// takes titles with id_nf null, so payable titles whose invoice has any other status are
        /// not counted here.
        /// </summary>
        public async System.Threading.Tasks.Task<string> EstatisticaParaVencerPagar(string StrCnn, string DataINI, string DataFIM, string RazaoSocial)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebTitulosEstatisticas w_web = new classWebTitulosEstatisticas();
                return await w_web.EstatisticaParaVencer(DataINI, DataFIM, RazaoSocial, "PAG");
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // A title counts when it is unpaid and the day difference is 0 or less, such
                    // as due today (0) or due in 3 days (-3); each branch turns a null sum into 0
                    // before the outer sum.
                    string SQL = "select sum(registros) as registros, sum(val_pagar) as val_pagar from (select count(*) AS registros, " +
                    "(case when sum(vdup) is NULL THEN 0 else sum(vdup) end) as val_pagar " +
                    "from nfe_duplicata d, clifor c, nfe_cabecalho n WHERE n.id = d.id_nf and n.status = 'T' and d.id_clifor = c.id_clifor and cancelado = 'F' " +
                    "and pago = 'F' " +
                    "and d.tipo_titulo = 'PAG' " +
                    "and case when(data_baixa IS NULL) then(current_date - dvenc) else(data_baixa - dvenc) END <= 0 " +
                    "and c.razaosocial LIKE @razao " +
                    "and d.dvenc between @dataini and @datafim " +
                    "UNION ALL " +
                    "select count(*) AS registros,(case when sum(vdup) is NULL THEN 0 else sum(vdup) end) as val_pagar " +
                    "from nfe_duplicata d, clifor c WHERE d.id_nf is NULL and d.id_clifor = c.id_clifor and cancelado = 'F' " +
                    "and pago = 'F' " +
                    "and d.tipo_titulo = 'PAG' " +
                    "and case when(data_baixa IS NULL) then(current_date - dvenc) else(data_baixa - dvenc) END <= 0 " +
                    "and c.razaosocial LIKE @razao " +
                    "and d.dvenc between @dataini and @datafim) as E";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@razao", "%" + RazaoSocial + "%");
                        Cmd1.Parameters.AddWithValue("@dataini", NpgsqlDbType.Unknown, DataINI);
                        Cmd1.Parameters.AddWithValue("@datafim", NpgsqlDbType.Unknown, DataFIM);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal ValPagar = 0.0M;
                                    string registros = "0";
                                    // A null total leaves the count at '0' and the amount at 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("val_pagar")))
                                    {
                                        ValPagar = ds1.GetDecimal(ds1.GetOrdinal("val_pagar"));
                                        registros = ds1.GetInt32(ds1.GetOrdinal("registros")).ToString().ToString();
                                    }
                                    return "Total à vencer: ( " + registros + " Títulos ) "
                                        + "Total de: " + string.Format(new CultureInfo("pt-BR"), "{0:c}", ValPagar) + "|" + ValPagar;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reported under the EstatisticaParaVencer name, the same as the receivable
                    // path.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro EstatisticaParaVencer()", ex.ToString());
                        MessageBox.Show("EstatisticaParaVencer()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    // The error text is returned as the result string.
                    return ex.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Summarises settled titles: non-cancelled titles that have a data_baixa, within the date
        /// range and partial company name, returned as 'Total Liquidado: ( N Títulos ) Total de:
        /// &lt;pt-BR currency&gt;|&lt;raw total&gt;'. Only the presence of a settlement date is
        /// checked; the pago flag is not. 'PAG' goes to EstatisticaQuitadosPagar, and the web path
        /// passes TipoTitulo to the service.
        /// </summary>
        public async System.Threading.Tasks.Task<string> EstatisticaQuitados(string StrCnn, string DataINI, string DataFIM, string RazaoSocial, string TipoTitulo, string TipoRelatorio = "REC")
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebTitulosEstatisticas w_web = new classWebTitulosEstatisticas();
                return await w_web.EstatisticaQuitados(DataINI, DataFIM, RazaoSocial, TipoTitulo);
            }

            if (TipoTitulo.Equals("PAG")) return await EstatisticaQuitadosPagar(StrCnn, DataINI, DataFIM, RazaoSocial);
            // dvenc for 'REC' reports and data_lancamento otherwise, as in the other receivable
            // summaries.
            string TipoDeData = (TipoRelatorio.Equals("REC")) ? "dvenc" : "data_lancamento";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // The first branch takes titles whose invoice header has status 'T' and the
                    // second takes titles with no invoice. Only the second branch turns a null sum
                    // into 0, and the outer sum skips a null from the first, so the total stays
                    // defined when either branch is empty.
                    string SQL = "select sum(registros) as registros, sum(val_pagar) as val_pagar from (select count(*) AS registros, sum(vdup) as val_pagar " +
                    "FROM nfe_duplicata d, clifor c, nfe_cabecalho n WHERE  d.id_nf = n.id and n.status = 'T' " +
                    "and d.id_clifor = c.id_clifor " +
                    "AND data_baixa is not null " +
                    "and cancelado = 'F' " +
                    "and tipo_titulo = 'REC' " +
                    "and c.razaosocial like @razao " +
                    "and d." + TipoDeData + " between @dataini and @datafim " +
                    "UNION ALL " +
                    "select count(*) AS registros, (case when sum(vdup) is NULL THEN 0 else sum(vdup) end) as val_pagar " +
                    "FROM nfe_duplicata d, clifor c WHERE d.id_nf is null and d.id_clifor = c.id_clifor " +
                    "AND data_baixa is not null " +
                    "and cancelado = 'F' " +
                    "and tipo_titulo = 'REC' " +
                    "and c.razaosocial like @razao " +
                    "and d." + TipoDeData + " between @dataini and @datafim) as T";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@razao", "%" + RazaoSocial + "%");
                        Cmd1.Parameters.AddWithValue("@dataini", NpgsqlDbType.Unknown, DataINI);
                        Cmd1.Parameters.AddWithValue("@datafim", NpgsqlDbType.Unknown, DataFIM);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal ValPagar = 0.0M;
                                    string registros = "0";
                                    // The count and the total are read together; a null total
                                    // leaves the text at '0' titles.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("val_pagar")))
                                    {
                                        ValPagar = ds1.GetDecimal(ds1.GetOrdinal("val_pagar"));
                                        registros = ds1.GetInt32(ds1.GetOrdinal("registros")).ToString().ToString();
                                    }
                                    return "Total Liquidado: ( " + registros + " Títulos ) "
                                        + "Total de: " + string.Format(new CultureInfo("pt-BR"), "{0:c}", ValPagar) + "|" + ValPagar;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is emailed and shown only when Aux.MessagemErrosPostgres returns
                    // false.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro EstatisticaQuitados()", ex.ToString());
                        MessageBox.Show("EstatisticaQuitados()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    // The exception text is returned in place of the summary.
                    return ex.ToString();
                }
            }
            // Reached only if the reader returns no row.
            return "";
        }
    }
}
