/*
 * Builds the data behind financial charts from nfe_duplicata rows: per-month totals for a year,
 * per-account breakdowns, a ratio of 'PAG' spending to 'REC' income, a single 'REC' total, the
 * available years, per-client shares and a duplicata id lookup. Most methods first check
 * SharedVariables.apps.VersaoWeb; when it is set they hand the work to a new classWebFinanceiro
 * and return its result. Otherwise they open their own Npgsql connection, run one SQL statement
 * (twelve in TotalVendas) and map the rows into view-model objects. Several methods replace a list
 * field on every call and return that same collection. Database errors are caught and passed to
 * Aux.MessagemErrosPostgres; when it returns false they are also emailed and shown in a message
 * box, and the method returns what it had gathered so far, or zero.
 */
using Dropbox.Api;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public partial class SelectFinanceiro
    {
        /// <summary>
        /// Current application cast to App; the cast yields null if the running Application is of
        /// another type.
        /// </summary>
        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Sends the error reports from the catch blocks below, but only when
        /// Aux.MessagemErrosPostgres returns false.
        /// </summary>
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        classWebServiceRestFull.classWebTitulos wTitulos = new classWebServiceRestFull.classWebTitulos();
        /// <summary>
        /// The result of its MessagemErrosPostgres decides whether a caught exception is also
        /// emailed and shown to the user.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Returns one entry per month of ano for duplicatas of type 'REC'. In web mode each month
        /// is fetched by its own awaited service call. If the service returns rows they are copied;
        /// otherwise a zero entry for that month is added, so every month 1 to 12 is present in
        /// order.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.TotalVendas>> TotalVendas(string StrConn, int ano)
        {
            // The shared field is replaced, so the field no longer points to a collection returned
            // by an earlier call.
            ListTotalVendas = new ObservableCollection<ViewModel.TotalVendas>();
            // When VersaoWeb is set the whole method runs through the service and StrConn is not
            // used.
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebFinanceiro wFinanc = new classWebServiceRestFull.classWebFinanceiro();
                for (int mes = 1; mes <= 12; mes++)
                {
               
                    await wFinanc.TotalVendas(mes.ToString(),ano.ToString());

                    if (wFinanc.ListTotalVendas.Count > 0)
                    {
                        foreach (ViewModel.TotalVendas c in wFinanc.ListTotalVendas)
                            ListTotalVendas.Add(new ViewModel.TotalVendas(c.vdup, c.mes));
                    }
                    else {
                        ListTotalVendas.Add(new ViewModel.TotalVendas(0, mes));
                    }

                }

                return ListTotalVendas;

            }

            // The database branch contains no await, so it runs synchronously on the calling
            // thread.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {

                try
                {
                    Conex1.Open();


                    // Twelve queries run on one open connection, one per month in order, each
                    // filtered by mes_lanc and ano_lanc.
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        // An aggregate without GROUP BY yields exactly one row even when nothing
                        // matches, and the CASE turns a null sum into 0, so each month adds one
                        // entry. The month number comes back as a literal column. E.g. mes 3 with
                        // no matching rows gives (0, 3).
                        string SQL = "select CASE WHEN sum(d.vdup) is NULL THEN '0' ELSE sum(d.vdup) END as vdup, " + mes.ToString() + " as mes  from nfe_duplicata d where d.mes_lanc = '" + mes.ToString() + "' and d.ano_lanc = '" + ano.ToString() + "' and d.cancelado = FALSE and d.tipo_titulo = 'REC' ";

                     

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {

                                    while (ds1.Read())
                                    {
                                        ListTotalVendas.Add(new ViewModel.TotalVendas(ds1.GetDecimal(ds1.GetOrdinal("vdup")), ds1.GetInt16(ds1.GetOrdinal("mes"))));
                                    }

                                }
                                else
                                {
                                    ListTotalVendas.Add(new ViewModel.TotalVendas(0, mes));

                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // If the connection or a query fails, the months already added stay in the
                    // list and are returned below, so the result can hold fewer than twelve
                    // entries.
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro TotalVendas()", ex.ToString());
                        MessageBox.Show("TotalVendas()" +
                        "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return ListTotalVendas;
        }

        /// <summary>
        /// Returns twelve monthly totals for 'PAG' duplicatas of ano. The web branch works like the
        /// one in TotalVendas. The database branch runs a single grouped query, then pads and
        /// orders the result afterwards.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.TotalCompras>> TotalCompras(string StrConn, int ano)
        {

            // Holds the raw query rows, which come in no guaranteed month order and leave out
            // months that have no rows.
            ObservableCollection<ViewModel.TotalCompras> nListTotCompras = new ObservableCollection<ViewModel.TotalCompras>();
            ListTotalCompras = new ObservableCollection<ViewModel.TotalCompras>();


            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebFinanceiro wFinanc = new classWebServiceRestFull.classWebFinanceiro();
                for (int mes = 1; mes <= 12; mes++)
                {

                    await wFinanc.TotalCompras(mes.ToString(), ano.ToString());

                    if (wFinanc.ListTotalCompras.Count > 0)
                    {
                        foreach (ViewModel.TotalCompras c in wFinanc.ListTotalCompras)
                            ListTotalCompras.Add(new ViewModel.TotalCompras(c.vdup, c.mes));
                    }
                    else
                    {
                        ListTotalCompras.Add(new ViewModel.TotalCompras(0, mes));
                    }

                }

                return ListTotalCompras;

            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {

                try
                {
                    Conex1.Open();

                    // Rows are filtered by ano_lanc but grouped by the month of dvenc, so each row
                    // lands in its dvenc month among the rows whose ano_lanc equals ano.
                    string SQL = "select CASE WHEN sum(d.vdup) is NULL THEN '0' ELSE sum(d.vdup) END as vdup, CAST(EXTRACT('month' FROM d.dvenc) as INTEGER) as mes from nfe_duplicata d where d.ano_lanc = '" + ano.ToString() + "' and d.cancelado = FALSE and d.tipo_titulo = 'PAG' GROUP BY mes";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {

                                while (ds1.Read())
                                {
                                    nListTotCompras.Add(new ViewModel.TotalCompras(ds1.GetDecimal(ds1.GetOrdinal("vdup")), ds1.GetInt16(ds1.GetOrdinal("mes"))));
                                }

                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro TotalCompras()", ex.ToString());
                        MessageBox.Show("TotalCompras()" +
                        "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }



            // Runs even after a caught error. Both branches give the same outcome: a zero entry
            // for each missing month. E.g. if only months 3 and 7 came back, ten zero entries are
            // appended for months 1, 2, 4 to 6 and 8 to 12.
            if (nListTotCompras.Count() == 0)
            {
                for (int mes = 1; mes <= 12; mes++)
                {
                    nListTotCompras.Add(new ViewModel.TotalCompras(0, mes));
                }
            }
            else
            {
                for (int mes = 1; mes <= 12; mes++)
                {
                    if (nListTotCompras.Where(x => x.mes == mes).Count() == 0)
                        nListTotCompras.Add(new ViewModel.TotalCompras(0, mes));
                }
            }


            // Copies into the returned field in month order 1 to 12, because the padded entries
            // were appended after the queried ones. In the example above the output runs from
            // January to December, with nonzero values only at 3 and 7.
            for (int mes = 1; mes <= 12; mes++)
            {
                foreach (ViewModel.TotalCompras c in nListTotCompras.Where(x => x.mes == mes))
                    ListTotalCompras.Add(new ViewModel.TotalCompras(c.vdup, mes));
            }

            return ListTotalCompras;
        }

        /// <summary>
        /// Returns vdup sums per conta_contabil description for one month and year of dvenc and one
        /// tipo_titulo, largest first. The web branch returns the service's collection directly.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.ClassContasContabil>> ContasContabil(string StrConn, string Mes, string Ano, string Tipo)
        {
            ListContaContabil = new ObservableCollection<ViewModel.ClassContasContabil>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebFinanceiro wFinanc = new classWebServiceRestFull.classWebFinanceiro();
                
                  ListContaContabil =  await wFinanc.ContasContabil(Mes,Ano,Tipo);
                  return ListContaContabil;

            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {

                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The LEFT JOIN keeps duplicatas that have no account; they are grouped under
                    // 'OUTROS NÃO INFORMADO'.
                    SQL = "Select sum(d.vdup) as valor, case when c.descricao is null THEN 'OUTROS NÃO INFORMADO' ELSE c.descricao END, CAST((EXTRACT('month' FROM d.dvenc)) as INTEGER) as mes, CAST((EXTRACT(YEAR FROM d.dvenc)) as INTEGER) as ano from nfe_duplicata d LEFT JOIN conta_contabil c ON d.id_conta_contabil = c.id where d.cancelado = FALSE and EXTRACT('month' FROM d.dvenc) = @mes and EXTRACT(YEAR FROM d.dvenc) = @ano and d.tipo_titulo = @tipo group by c.descricao, mes, ano order by valor desc";




                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The parameters are left untyped so PostgreSQL infers their types from
                        // the comparisons. A null argument is sent as SQL NULL, which matches no
                        // row.
                        Cmd1.Parameters.Add(new NpgsqlParameter("mes", NpgsqlDbType.Unknown) { Value = (object)Mes ?? DBNull.Value });
                        Cmd1.Parameters.Add(new NpgsqlParameter("ano", NpgsqlDbType.Unknown) { Value = (object)Ano ?? DBNull.Value });
                        Cmd1.Parameters.Add(new NpgsqlParameter("tipo", NpgsqlDbType.Unknown) { Value = (object)Tipo ?? DBNull.Value });

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {

                                while (ds1.Read())
                                {
                                    decimal Valor = ds1.GetDecimal(ds1.GetOrdinal("valor"));
                                    // The label is the description followed by the value in
                                    // Brazilian currency format, e.g. 1500 becomes "R$ 1.500,00".
                                    ListContaContabil.Add(new ViewModel.ClassContasContabil(Valor, ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetString(ds1.GetOrdinal("descricao")) + " " +
                                        String.Format(new CultureInfo("pt-BR"), "{0:C}", Valor), ds1.GetInt16(ds1.GetOrdinal("mes")),
                                        ds1.GetInt16(ds1.GetOrdinal("ano"))));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro ContasContabil()", ex.ToString());
                        MessageBox.Show("ContasContabil()" +
                        "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return ListContaContabil;
        }
        /// <summary>
        /// Lists each account's 'PAG' total for one calendar month together with its percentage of
        /// that month's 'REC' total, highest percentage first. The web branch sends only the two
        /// date strings and Qtd.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.classGraficDespReceita>> gDespVsReceita(string StrConn, int Mes, int Ano, int Qtd,string Tipo)
        {
            string SQL = "";
            // The dates are built as dd.MM.yyyy and cover the whole month; e.g. Mes 2 and Ano 2024
            // give 01.02.2024 and 29.02.2024. DaysInMonth throws for a Mes outside 1 to 12, and
            // this happens before the try, so the exception reaches the caller.
            string DataIni = "01." + Mes.ToString("00") + "." + Ano.ToString();
            string DataFinal = DateTime.DaysInMonth(Ano,Mes).ToString() + "." + Mes.ToString("00") + "." + Ano.ToString();
            ListGraficDespReceita = new ObservableCollection<ViewModel.classGraficDespReceita>();
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebFinanceiro wFinanc = new classWebServiceRestFull.classWebFinanceiro();
                ListGraficDespReceita = await wFinanc.gDespVsReceita(DataIni,DataFinal,Qtd);
                    return ListGraficDespReceita;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
               
                try
                {
                    Conex1.Open();

                    // Maps the caller's choice to a column name. Anything other than the two known
                    // column names falls back to d.dvenc, so only those two strings are ever
                    // placed into the SQL. A null Tipo throws here and is handled by the catch.
                    if (Tipo.Equals("VENCIMENTO"))
                        Tipo = "d.dvenc";
                    else if (Tipo.Equals("FATURAMENTO"))
                        Tipo = "d.data_lancamento";
                    else if (!Tipo.Equals("d.dvenc") && !Tipo.Equals("d.data_lancamento"))
                        Tipo = "d.dvenc";

                    // Tipo only chooses the date column for the 'REC' denominator; the 'PAG' sums
                    // always filter on d.dvenc. percent = tot_pagar * 100 / REC total, e.g. 250
                    // against 1000 gives 25. With no 'REC' rows the denominator is null, so
                    // percent is null and is read as 0 below.
                    SQL = "select tot_pagar, id_conta_contabil, ((tot_pagar * 100) / (select sum(d.vdup) as tot_receber from nfe_duplicata d where d.tipo_titulo = 'REC' and d.cancelado = FALSE and " + Tipo + " BETWEEN '" + DataIni + "' and '" + DataFinal + "')) as percent, desc_conta from(select sum(d.vdup) as tot_pagar, d.id_conta_contabil, (CASE WHEN c.descricao is null THEN 'OUTROS NÃO INFORMADO' ELSE upper(c.descricao) END) as desc_conta from nfe_duplicata d LEFT OUTER JOIN conta_contabil c on d.id_conta_contabil = c.id where d.tipo_titulo = 'PAG' and d.cancelado = FALSE and d.dvenc BETWEEN '" + DataIni + "' and '" + DataFinal + "' group by d.id_conta_contabil, c.descricao) as aa ORDER BY percent desc ;";
                   
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {

                                while (ds1.Read())
                                {
                                    // The defaults cover null columns. A group with no account has
                                    // a null id_conta_contabil and gets id 0.
                                    string desc_conta = "OUTROS NÃO INFORMADO";
                                    int id_conta_contabil = 0;
                                    decimal percent = 0, tot_pagar = 0;
                                    if(!ds1.IsDBNull(ds1.GetOrdinal("tot_pagar")))
                                        tot_pagar = ds1.GetDecimal(ds1.GetOrdinal("tot_pagar"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("percent")))
                                        percent = ds1.GetDecimal(ds1.GetOrdinal("percent"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_conta_contabil")))
                                        id_conta_contabil = ds1.GetInt32(ds1.GetOrdinal("id_conta_contabil"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_conta")))
                                        desc_conta = ds1.GetString(ds1.GetOrdinal("desc_conta"));

                                    ListGraficDespReceita.Add(new ViewModel.classGraficDespReceita(tot_pagar, id_conta_contabil,
                                        percent, desc_conta));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro gDespVsReceita()", ex.ToString());
                        MessageBox.Show("gDespVsReceita()" +
                        "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return ListGraficDespReceita;
        }

        /// <summary>
        /// Returns the vdup sum of non-cancelled 'REC' duplicatas whose chosen date column falls in
        /// the given month. Returns 0 when nothing matches or the query fails.
        /// </summary>
        public async Task<decimal> ValorFaturado(string StrCnn, int Mes, int Ano, string Tipo)
        {
            string SQL = "";
            string DataIni = "01." + Mes.ToString("00") + "." + Ano.ToString();
            string DataFinal = DateTime.DaysInMonth(Ano, Mes).ToString() + "." + Mes.ToString("00") + "." + Ano.ToString();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebFinanceiro wFinanc = new classWebServiceRestFull.classWebFinanceiro();
                return await wFinanc.ValorFaturado(DataIni,DataFinal);
            }

            // Same mapping as in gDespVsReceita, but outside the try, so a null Tipo throws to the
            // caller. The web branch above returns before Tipo is read.
            if (Tipo.Equals("VENCIMENTO"))
                Tipo = "d.dvenc";
            else if (Tipo.Equals("FATURAMENTO"))
                Tipo = "d.data_lancamento";
            else if (!Tipo.Equals("d.dvenc") && !Tipo.Equals("d.data_lancamento"))
                Tipo = "d.dvenc";

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
               
                try
                {
                    Conex1.Open();
                   
                    SQL = "select sum(d.vdup) as tot_receber from nfe_duplicata d where d.tipo_titulo = 'REC' and d.cancelado = FALSE and " + Tipo + " BETWEEN '" + DataIni + "' and '" + DataFinal + "';";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {

                                // The aggregate yields a single row, so the method returns during
                                // the first iteration. A null sum, meaning no matching rows,
                                // becomes 0.
                                while (ds1.Read())
                                {

                                    decimal tot_receber = 0;
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tot_receber")))
                                        tot_receber = ds1.GetDecimal(ds1.GetOrdinal("tot_receber"));

                                    return tot_receber;
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro ValorFaturado()", ex.ToString());
                        MessageBox.Show("ValorFaturado()" +
                        "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the distinct years of dvenc across all duplicatas as strings, newest first, with
        /// no filter on type or cancellation.
        /// </summary>
        public async Task<List<string>> SelectAnoVencDuplicatas(string StrCnn)
        {
            listAnos = new List<string>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebFinanceiro wFinanc = new classWebServiceRestFull.classWebFinanceiro();
                listAnos = await wFinanc.SelectAnoVencDuplicatas();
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
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {

                                while (ds1.Read())
                                {
                                    listAnos.Add(ds1[0].ToString());
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro SelectAnoVencDuplicatas()", ex.ToString());
                        MessageBox.Show("SelectAnoVencDuplicatas()" +
                        "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return listAnos;
        }

        /// <summary>
        /// Ranks clients by their 'REC' vdup for one mes_lanc and ano_lanc, counting only
        /// duplicatas linked to an nfe_cabecalho with status 'T'. Every client whose total is at or
        /// below ValorAgrupar is folded into a single 'OUTROS' entry. There is no web branch, so
        /// the database is always queried.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.classClienteParticipacao>> ClienteParticipacao(string StrConn, string Mes, string Ano, int ValorAgrupar)
        {
            decimal ValorAgrupado = 0;
            ListClienteParticipacao = new ObservableCollection<ViewModel.classClienteParticipacao>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    SQL = "select d.id_clifor, c.razaosocial, sum(d.vdup) as vdup from nfe_duplicata d, clifor c, nfe_cabecalho n WHERE d.id_clifor = c.id_clifor and d.id_nf = n.id and n.status = 'T' and d.tipo_titulo = 'REC' and d.cancelado = false and d.mes_lanc = @mes and d.ano_lanc = @ano group by d.id_clifor, c.razaosocial order by vdup desc";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(new NpgsqlParameter("mes", NpgsqlDbType.Unknown) { Value = (object)Mes ?? DBNull.Value });
                        Cmd1.Parameters.Add(new NpgsqlParameter("ano", NpgsqlDbType.Unknown) { Value = (object)Ano ?? DBNull.Value });

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {

                                while (ds1.Read())
                                {

                                    // The threshold test reads vdup as double, while the running
                                    // sum reads it as decimal.
                                    if (ValorAgrupar >= ds1.GetDouble(ds1.GetOrdinal("vdup")))
                                    {
                                        ValorAgrupado += ds1.GetDecimal(ds1.GetOrdinal("vdup"));
                                    }
                                    else
                                    {
                                        ListClienteParticipacao.Add(new ViewModel.classClienteParticipacao(ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                            ds1.GetString(ds1.GetOrdinal("razaosocial")), ds1.GetDecimal(ds1.GetOrdinal("vdup")), 0, 0));
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro ClienteParticipacao()", ex.ToString());
                        MessageBox.Show("ClienteParticipacao()" +
                        "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            // Total covers both listed and folded clients, so all the percentages, OUTROS
            // included, add up to about 100. E.g. with ValorAgrupar 100 and clients at 500, 300,
            // 80 and 20: 500 and 300 are listed, ValorAgrupado is 100 and Total is 900, giving
            // 55.6%, 33.3% and 11.1% for OUTROS. With no rows the list is empty and ValorAgrupado
            // is 0, so no division runs.
            decimal Total = ListClienteParticipacao.Sum(x => x.vVenda) + ValorAgrupado;
            foreach (ViewModel.classClienteParticipacao c in ListClienteParticipacao)
            {
                c.vTotal = Total;
                c.vPorcent = c.vVenda * 100 / Total;
            }

            if (ValorAgrupado > 0)
            {
                decimal Perc = ValorAgrupado * 100 / Total;
                // OUTROS has id 0 and is appended last, after the listed clients, which are
                // already in descending order.
                ListClienteParticipacao.Add(new ViewModel.classClienteParticipacao(0, "OUTROS", ValorAgrupado, Total, Perc));
            }

            return ListClienteParticipacao;
        }

        /// <summary>
        /// Looks up the id of the 'REC' duplicata with number num_dup on invoice id_nfe. Returns 0
        /// when none matches or the query fails. If several rows match, the last one read wins.
        /// </summary>
        public async Task<int> BuscaIdDupGerouComissao(string StrCnn, string num_dup, int id_nfe)
        {
            int id_dup = 0;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    SQL = "select id from nfe_duplicata d where d.ndup = @ndup and d.id_nf ='" + id_nfe.ToString() + "' and tipo_titulo ='REC';";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(new NpgsqlParameter("ndup", NpgsqlDbType.Unknown) { Value = (object)num_dup ?? DBNull.Value });

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {

                                while (ds1.Read())
                                {

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id")))
                                    {
                                        id_dup = ds1.GetInt32(ds1.GetOrdinal("id"));
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro BuscaIdDupGerouComissao()", ex.ToString());
                        MessageBox.Show("BuscaIdDupGerouComissao()" +
                        "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return id_dup;
        }
    }
}
