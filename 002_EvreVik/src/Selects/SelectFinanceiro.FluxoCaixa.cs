/*
 * Reads and deletes title records in nfe_duplicata and builds per-month cash-flow series for one
 * year from banco_movimentos and nfe_duplicata. Most methods first check
 * SharedVariables.apps.VersaoWeb: when it is set, the work goes to a web-service client, and
 * otherwise each call opens its own Npgsql connection from the given connection string. The three
 * monthly-series methods reset a class-level list, fill a local collection, and pad it so each
 * month from 1 to 12 has an entry. They then copy it month by month into that class-level list,
 * which they also return. In the desktop path, errors go to Aux.MessagemErrosPostgres, and when it
 * returns false they are also sent with email.EnviaErro and shown in a MessageBox before a default
 * result is returned.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Npgsql;
using NpgsqlTypes;
using EvreVik.classWebServiceRestFull;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik.Selects
{
    public partial class SelectFinanceiro
    {
        /// <summary>
        /// Builds a "display text|plain value" summary of settled payable titles whose due date
        /// (dvenc) falls between DataINI and DataFIM and whose client name contains RazaoSocial.
        /// The web path passes "PAG" so the service reports the same title type.
        /// </summary>
        public async Task<string> EstatisticaQuitadosPagar(string StrCnn, string DataINI, string DataFIM, string RazaoSocial)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebTitulosEstatisticas w_web = new classWebTitulosEstatisticas();
                return await w_web.EstatisticaQuitados(DataINI, DataFIM, RazaoSocial,"PAG");
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();

                        // A title counts only when it has a data_baixa, is not cancelled and is of
                        // type PAG. With no GROUP BY, count and sum always give exactly one row,
                        // and sum is NULL when nothing matches.
                        string SQL = " select count(*) AS registros, sum(vdup) as val_pagar FROM nfe_duplicata d, clifor c " +
                                     "WHERE d.id_clifor = c.id_clifor AND data_baixa is not null and cancelado = 'F' and tipo_titulo ='PAG' and c.razaosocial LIKE @razaosocial and d.dvenc between @dataini and @datafim";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            // Wrapping in % matches the name anywhere. An empty or null
                            // RazaoSocial gives "%%", which matches any non-null name.
                            Cmd1.Parameters.AddWithValue("@razaosocial", "%" + RazaoSocial + "%");
                            // NpgsqlDbType.Unknown sends the date text untyped, so the server
                            // converts it to the type of dvenc. A null date is sent as an empty
                            // string.
                            Cmd1.Parameters.Add(new NpgsqlParameter("@dataini", NpgsqlDbType.Unknown) { Value = DataINI ?? "" });
                            Cmd1.Parameters.Add(new NpgsqlParameter("@datafim", NpgsqlDbType.Unknown) { Value = DataFIM ?? "" });

                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // Defaults for the no-match case, where sum is NULL. The
                                        // count is read only when the sum is present, so a query
                                        // with no matching titles reports "0 Títulos" and 0.
                                        decimal ValPagar = 0.0m;
                                        string registros = "0";
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("val_pagar")))
                                        {
                                            ValPagar = ds1.GetDecimal(ds1.GetOrdinal("val_pagar"));
                                            registros = ds1.GetInt32(ds1.GetOrdinal("registros")).ToString();
                                        }

                                        // Formats as Brazilian currency, for example 1234.5
                                        // becomes "R$ 1.234,50". The raw value after the pipe uses
                                        // the thread's current culture instead.
                                        CultureInfo culture = new CultureInfo("pt-BR");
                                        // Returns on the first row read, which is the only row the
                                        // aggregate produces.
                                        return "Total Liquidado: ( " + registros + " Títulos ) Total de: " + string.Format(culture, "{0:c}", ValPagar) + "|" + ValPagar.ToString();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception EX)
                    {
                        // On failure the exception text itself is returned in place of the
                        // summary, so callers get no pipe-separated value in that case.
                        if(!Aux.MessagemErrosPostgres(EX.ToString()))
                        {
                            email.EnviaErro("SelectFinanceiro EstatisticaQuitados()", EX.ToString());
                            MessageBox.Show("EstatisticaQuitados()" + "\r\n\r\n" + EX.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        return EX.ToString();
                    }
                }
            }

            // Reached only if the reader reports no rows.
            return "";
        }

        /// <summary>
        /// Returns the highest id in nfe_duplicata, or 0 when the query fails or yields no readable
        /// row.
        /// </summary>
        public async Task<int> SelectMaxId(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                // wTitulos is a class member shared by the web calls in this class.
                return await wTitulos.SelectMaxID();
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();

                        string SQL = "select max(id) AS id FROM nfe_duplicata";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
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
                    catch (Exception EX)
                    {
                        if (!Aux.MessagemErrosPostgres(EX.ToString()))
                        {
                            email.EnviaErro("SelectFinanceiro SelectMaxId()", EX.ToString());
                            MessageBox.Show("SelectMaxId()" + "\r\n\r\n" + EX.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }

            // Also the result after any caught error, since the catch does not return.
            return 0;
        }

        /// <summary>
        /// Deletes the titles tied to note Id_NFe and returns whether the statement ran. It returns
        /// true even when no row matched.
        /// </summary>
        public async Task<bool> DeletarDuplicataNFe(string StrConn, int Id_NFe, int id_clifor)
        {
            if(SharedVariables.apps.VersaoWeb)
            {
                return await wTitulos.DeletarDuplicata(Id_NFe.ToString(), id_clifor.ToString());
            }
            else
            {
                string DELETAR = "";
                // A client id of 0 stands for "no client". In that case the delete targets rows
                // with a null id_clifor and does not filter by tipo_titulo, whereas a real client
                // id limits the delete to REC titles of that client.
                if (id_clifor != 0)
                {
                    DELETAR = "delete from nfe_duplicata where id_nf ='" + Id_NFe.ToString() + "' and id_clifor ='" + id_clifor.ToString() + "' and tipo_titulo ='REC'";
                }
                else
                {
                    DELETAR = "delete from nfe_duplicata where id_nf ='" + Id_NFe.ToString() + "' and id_clifor is null";
                }

                try
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                    {
                        Conex1.Open();
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETAR, Conex1))
                        {
                            // Only failures while executing the delete land here. They are written
                            // to the console and give false without the email or message box.
                            // Failures opening the connection go to the outer catch instead.
                            try
                            {
                                pgCom.ExecuteNonQuery();
                                return true;
                            }
                            catch (Exception EX)
                            {
                                Console.WriteLine(EX.ToString());
                                return false;
                            }
                        }
                    }
                }
                catch (Exception EX)
                {
                    if (!Aux.MessagemErrosPostgres(EX.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro DeletarDuplicataNFe()", EX.ToString());
                        MessageBox.Show("DeletarDuplicataNFe()" + "\r\n\r\n" + EX.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return false;
                }

            }
        }

        /// <summary>
        /// Deletes all TEF log rows of note Id_NFe. It has no VersaoWeb branch, so it always uses
        /// the direct connection. It contains no await, so it runs to completion before its task is
        /// returned.
        /// </summary>
        public async Task<bool> DeletarLogTef(string StrConn, int Id_NFe)
        {
            {
                string DELETAR = "";
                DELETAR = "delete from pdv_tef_logs where id_nfe ='" + Id_NFe.ToString() + "';";

                try
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                    {
                        Conex1.Open();
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETAR, Conex1))
                        {
                            
                            // Returns true whether or not any log row existed.
                            pgCom.ExecuteNonQuery();
                            return true;
                            
                        }
                    }
                }
                catch (Exception EX)
                {
                    if (!Aux.MessagemErrosPostgres(EX.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro DeletarLogTef()", EX.ToString());
                        MessageBox.Show("DeletarLogTef()" + "\r\n\r\n" + EX.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return false;
                }

            }
        }

        /// <summary>
        /// Synchronous counterpart for service notes. It removes every title whose id_nfs matches,
        /// of any tipo_titulo, and has no web branch.
        /// </summary>
        public bool DeletarDuplicataServico(string StrConn, int id_nfs)
        {
            

            string DELETAR = "";
            DELETAR = "delete from nfe_duplicata where id_nfs ='" + id_nfs.ToString() + "';";

            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    Conex1.Open();
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETAR, Conex1))
                    {
                        try
                        {
                            // Zero affected rows still counts as success.
                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                        catch (Exception EX)
                        {
                            Console.WriteLine(EX.ToString());
                            return false;
                        }
                    }
                }
            }
            catch (Exception EX)
            {
                if (!Aux.MessagemErrosPostgres(EX.ToString()))
                {
                    email.EnviaErro("SelectFinanceiro DeletarDuplicataServico()", EX.ToString());
                    MessageBox.Show("DeletarDuplicataServico()" + "\r\n\r\n" + EX.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }
        }

        /// <summary>
        /// Produces twelve monthly net values (entries minus exits) for the year, ordered by month,
        /// and stores them in ListFluxoDeCaixa as well as returning them.
        /// </summary>
        public async Task<ObservableCollection<fluxoCaixa>> FluxoDeCaixa(string StrConn, int ano)
        {
            ObservableCollection<fluxoCaixa> FluxoDeCaixa = new ObservableCollection<fluxoCaixa>();
            // Reset on every call so that repeated calls do not add to the previous year's list.
            ListFluxoDeCaixa = new ObservableCollection<fluxoCaixa>();            

            if(SharedVariables.apps.VersaoWeb)
            {
                classWebFinanceiro wFinanc = new classWebFinanceiro();

                // The web service is asked one month at a time.
                for (int mes = 1; mes <= 12; mes++)
                {
                    await wFinanc.FluxoDeCaixa(mes.ToString(), ano.ToString());
                    // Every item in the client's list after the call is copied, keeping the month
                    // from each item. When the list is empty, the value comes from
                    // SaldoTotalPeriodo, which is the cumulative balance from month 1 through mes
                    // rather than that month alone.
                    if (wFinanc.ListFluxoDeCaixa.Count > 0)
                    {                        
                        foreach (var item in wFinanc.ListFluxoDeCaixa)
                            ListFluxoDeCaixa.Add(new fluxoCaixa(item.saldo, item.mes));
                    }
                    else ListFluxoDeCaixa.Add(new fluxoCaixa(await SaldoTotalPeriodo(StrConn, mes, ano), mes));
                }

                return ListFluxoDeCaixa;
            }
            else 
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();
                        // All twelve queries share the one open connection. Each one returns a
                        // single row, so the local collection normally ends with one entry per
                        // month.
                        for (int mes = 1; mes <= 12; mes++)
                        {
                            // Each pass runs a cross join of two subqueries for that month. Neither
                            // has a GROUP BY, so each always yields one row, with the CASE turning an
                            // empty sum into 0.
                            string SQL = "select "+ mes.ToString() +" as mes, ee.ano, (ee.v_entrada - ss.v_saida) as realizado from "+
                                     "(select max(b.ano) as ano, CASE WHEN(sum(b.valor) IS NULL) THEN('0') ELSE sum(b.valor) END as v_entrada from banco_movimentos b where ano = '" + ano.ToString() + "' and b.mes = '" + mes.ToString() + "' and b.tipo_movimento = 'E') as ee, "+
                                     "(select CASE WHEN(sum(b.valor) IS NULL) THEN('0') ELSE sum(b.valor) END as v_saida from banco_movimentos b where ano = '" + ano.ToString() + "' and b.mes = '" + mes.ToString() + "' and b.tipo_movimento = 'S') as ss";

                            using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                            {
                                using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                                {
                                    if (ds1.HasRows)
                                    {
                                        while (ds1.Read())
                                        {
                                            // The month comes from the literal selected back by
                                            // the query. The ano column is selected but not read
                                            // here.
                                            FluxoDeCaixa.Add(new fluxoCaixa(ds1.GetDecimal(ds1.GetOrdinal("realizado")), ds1.GetInt16(ds1.GetOrdinal("mes"))));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception EX)
                    {
                        // An exception stops the loop. Months already read are kept, and the
                        // padding below fills the rest with 0.
                        if (!Aux.MessagemErrosPostgres(EX.ToString()))
                        {
                            email.EnviaErro("SelectFinanceiro FluxoDeCaixa()", EX.ToString());
                            MessageBox.Show("FluxoDeCaixa()" + "\r\n\r\n" + EX.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }

                // Ensures every month from 1 to 12 is present. For example, if only months 1 and 5
                // were read, months 2 to 4 and 6 to 12 are appended with 0.
                if (FluxoDeCaixa.Count() == 0)
                {
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        FluxoDeCaixa.Add(new fluxoCaixa(0m, mes));
                    }
                }
                else
                {
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        if (FluxoDeCaixa.Where(x => x.mes == mes).Count() == 0) FluxoDeCaixa.Add(new fluxoCaixa(0m, mes));
                    }
                }

                // Padding appends at the end, so this pass rebuilds the output in month order 1 to
                // 12. If a month had several entries, all of them are kept in their original
                // relative order.
                for (int mes = 1; mes <= 12; mes++)
                {
                    foreach (var item in FluxoDeCaixa.Where(x => x.mes == mes)) ListFluxoDeCaixa.Add(new fluxoCaixa(item.saldo, mes));
                }

                return ListFluxoDeCaixa;
            }
            
        }

        /// <summary>
        /// Returns the year-to-date bank balance through month mes, or 0 on error or when nothing
        /// can be read.
        /// </summary>
        public async Task<decimal> SaldoTotalPeriodo(string StrConn, int mes, int ano)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebFinanceiro wFinanc = new classWebFinanceiro();
                return await wFinanc.SaldoTotalPeriodo(mes.ToString(), ano.ToString());
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    try
                    {
                            Conex1.Open();

                            // Balance is cumulative from month 1 through mes, entries minus exits.
                            // For example, with mes = 3, 'E' totalling 1000 and 'S' totalling 400,
                            // the result is 600. A side with no rows counts as 0.
                            string SQL = "select (dd.entrada - cc.saida) as valor from (select coalesce(sum(b.valor), 0) as entrada from banco_movimentos b where b.mes BETWEEN '1' and '" + mes.ToString() + "' and ano = '" + ano.ToString() + "' and b.tipo_movimento = 'E') as dd, " +
                                                                                    "(select coalesce(sum(b.valor), 0) as saida from banco_movimentos b where b.mes BETWEEN '1' and '" + mes.ToString() + "' and ano = '" + ano.ToString() + "' and b.tipo_movimento = 'S') as cc ";

                            using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                            {
                                using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                                {
                                    if (ds1.HasRows)
                                    {
                                        while (ds1.Read())
                                        {
                                            // With coalesce on both sides the value should be
                                            // non-null. The check keeps a NULL from reaching
                                            // GetDecimal.
                                            if (!ds1.IsDBNull(ds1.GetOrdinal("valor")))
                                            {
                                                return ds1.GetDecimal(ds1.GetOrdinal("valor"));
                                            }
                                        }
                                    }
                                }
                            }
                        

                    }
                    catch (Exception EX)
                    {
                        if (!Aux.MessagemErrosPostgres(EX.ToString()))
                        {
                            email.EnviaErro("SelectFinanceiro SaldoTotalPeriodo()", EX.ToString());
                            MessageBox.Show("SaldoTotalPeriodo()" + "\r\n\r\n" + EX.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                
                // Fallback for an error or an unreadable row. Callers cannot tell it apart from a
                // real zero balance.
                return 0m;
            }
        }
        /// <summary>
        /// Builds twelve monthly exit totals for the year into ListFluxoSaidas. A Tipo of "BANCO"
        /// sums bank 'S' movements by their mes column, and any other value sums paid,
        /// non-cancelled PAG titles by the month of data_baixa.
        /// </summary>
        public async Task<ObservableCollection<fluxoCaixa>> FluxoTotalSaidas(string StrConn,string Tipo, int ano)
        {
            ListFluxoSaidas = new ObservableCollection<fluxoCaixa>();
            ObservableCollection<fluxoCaixa> FluxoSaidas = new ObservableCollection<fluxoCaixa>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebFinanceiro wFinanc = new classWebFinanceiro();

                // The client fills its own ListFluxoSaidas. The padding below adds zero months to
                // that client list in place before the ordered copy.
                await wFinanc.FluxoTotalSaidas(Tipo, ano.ToString());

                if (wFinanc.ListFluxoSaidas.Count() == 0)
                {
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        wFinanc.ListFluxoSaidas.Add(new fluxoCaixa(0m, mes));
                    }
                }
                else
                {
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        if (wFinanc.ListFluxoSaidas.Where(x => x.mes == mes).Count() == 0) wFinanc.ListFluxoSaidas.Add(new fluxoCaixa(0m, mes));
                    }
                }

                // Copies in month order, so the zero months appended above land in their correct
                // position.
                for (int mes = 1; mes <= 12; mes++)
                {
                    foreach (var item in wFinanc.ListFluxoSaidas.Where(x => x.mes == mes)) ListFluxoSaidas.Add(new fluxoCaixa(item.saldo, mes));
                }

                return ListFluxoSaidas;

            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();
                        string SQL = "";

                        // The comparison is ordinal and case-sensitive, so "banco" selects the
                        // titles query. A null Tipo throws inside the try and takes the error
                        // path, leaving all twelve months at 0.
                        if (Tipo.Equals("BANCO"))
                            SQL = "Select sum(b.valor) as valor, mes, ano from banco_movimentos b where b.tipo_movimento = 'S' and ano = '" + ano.ToString() + "' GROUP BY mes, ano";
                        else
                            SQL = "Select sum(d.vpago) as valor, CAST(EXTRACT('month' FROM d.data_baixa) as INTEGER) as mes, EXTRACT(YEAR FROM d.data_baixa) as ano from nfe_duplicata d where d.tipo_titulo = 'PAG' and EXTRACT(YEAR FROM d.data_baixa) = '" + ano.ToString() + "' and d.cancelado = false and d.pago = TRUE GROUP BY mes, ano ";


                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        FluxoSaidas.Add(new fluxoCaixa(ds1.GetDecimal(ds1.GetOrdinal("valor")), ds1.GetInt32(ds1.GetOrdinal("mes"))));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception EX)
                    {
                        if (!Aux.MessagemErrosPostgres(EX.ToString()))
                        {
                            email.EnviaErro("SelectFinanceiro FluxoTotalSaidas()", EX.ToString());
                            MessageBox.Show("FluxoTotalSaidas()" + "\r\n\r\n" + EX.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }

                // Same padding as in FluxoDeCaixa: a failed or empty query gives twelve zero
                // entries.
                if (FluxoSaidas.Count() == 0)
                {
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        FluxoSaidas.Add(new fluxoCaixa(0m, mes));
                    }
                }
                else
                {
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        if (FluxoSaidas.Where(x => x.mes == mes).Count() == 0) FluxoSaidas.Add(new fluxoCaixa(0m, mes));
                    }
                }

                // Builds the returned list in month order from the padded local collection.
                for (int mes = 1; mes <= 12; mes++)
                {
                    foreach (var item in FluxoSaidas.Where(x => x.mes == mes)) ListFluxoSaidas.Add(new fluxoCaixa(item.saldo, mes));
                }

                return ListFluxoSaidas;
            }
            
        }

        /// <summary>
        /// Builds twelve monthly entry totals for the year into ListFluxoEntradas. Unlike
        /// FluxoTotalSaidas, the bank query is the default here: only a Tipo of exactly "PagRec"
        /// switches to received titles (REC) grouped by payment month.
        /// </summary>
        public async Task<ObservableCollection<fluxoCaixa>> FluxoTotalEntradas(string StrConn, string Tipo, int ano)
        {
            ListFluxoEntradas = new ObservableCollection<fluxoCaixa>();
            ObservableCollection<fluxoCaixa> FluxoEntradas = new ObservableCollection<fluxoCaixa>();
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebFinanceiro wFinanc = new classWebFinanceiro();

                // The client's ListFluxoEntradas is padded in place below, as in FluxoTotalSaidas.
                await wFinanc.FluxoTotalEntradas(Tipo, ano.ToString());

                if (wFinanc.ListFluxoEntradas.Count() == 0)
                {
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        wFinanc.ListFluxoEntradas.Add(new fluxoCaixa(0m, mes));
                    }
                }
                else
                {
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        if (wFinanc.ListFluxoEntradas.Where(x => x.mes == mes).Count() == 0) wFinanc.ListFluxoEntradas.Add(new fluxoCaixa(0m, mes));
                    }
                }

                // Restores month order after the padding appended missing months at the end.
                for (int mes = 1; mes <= 12; mes++)
                {
                    foreach (var item in wFinanc.ListFluxoEntradas.Where(x => x.mes == mes)) ListFluxoEntradas.Add(new fluxoCaixa(item.saldo, mes));
                }

                return ListFluxoEntradas;
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();
                        string SQL = "";
                        // Case-sensitive match, so any other spelling, including "pagrec", falls
                        // through to the bank 'E' movements query.
                        if (Tipo.Equals("PagRec"))
                            SQL = "Select sum(d.vpago) as valor, CAST(EXTRACT('month' FROM d.data_baixa) as INTEGER) as mes, EXTRACT(YEAR FROM d.data_baixa) as ano from nfe_duplicata d where d.tipo_titulo = 'REC' and EXTRACT(YEAR FROM d.data_baixa) = '" + ano.ToString() + "' and d.cancelado = false and d.pago = TRUE GROUP BY mes, ano ";
                        else
                            SQL = "Select sum(b.valor) as valor, mes, ano from banco_movimentos b where b.tipo_movimento = 'E' and ano = '" + ano.ToString() + "' GROUP BY mes, ano";


                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // Each grouped row carries one month. The valor column
                                        // comes from sum over at least one row, so it is present
                                        // for every month returned.
                                        FluxoEntradas.Add(new fluxoCaixa(ds1.GetDecimal(ds1.GetOrdinal("valor")), ds1.GetInt16(ds1.GetOrdinal("mes"))));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception EX)
                    {
                        // On error the collected rows stay, and the padding that follows still
                        // yields twelve months.
                        if (!Aux.MessagemErrosPostgres(EX.ToString()))
                        {
                            email.EnviaErro("SelectFinanceiro FluxoTotalEntradas()", EX.ToString());
                            MessageBox.Show("FluxoTotalEntradas()" + "\r\n\r\n" + EX.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }

                // Guarantees one entry for each month, adding 0 where the query returned nothing
                // for that month.
                if (FluxoEntradas.Count() == 0)
                {
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        FluxoEntradas.Add(new fluxoCaixa(0m, mes));
                    }
                }
                else
                {
                    for (int mes = 1; mes <= 12; mes++)
                    {
                        if (FluxoEntradas.Where(x => x.mes == mes).Count() == 0) FluxoEntradas.Add(new fluxoCaixa(0m, mes));
                    }
                }
                
                // Copies by month 1 to 12 into the reset class-level list, which is also the
                // return value.
                for (int mes = 1; mes <= 12; mes++)
                {
                    foreach (var item in FluxoEntradas.Where(x => x.mes == mes)) ListFluxoEntradas.Add(new fluxoCaixa(item.saldo, mes));
                }

                return ListFluxoEntradas;
            }
           

        }
    }
}
