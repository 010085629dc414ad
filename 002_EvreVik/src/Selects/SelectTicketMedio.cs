/*
 * Builds a per-month summary of the nfe_cabecalho and nfs_cabecalho invoices that have a
 * non-cancelled nfe_duplicata row: their summed total, their count, and the total divided by the
 * count. BuscaTicketMedio builds one SQL statement, reads each result row into a ClassTicketMedio,
 * and keeps the list in ListTicketMedio. An error goes first to Aux.MessagemErrosPostgres. Only
 * when that returns false is the error sent through e_email and shown in a message box.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using static ViewModel.classAuxiliarTelas;
using Npgsql;
using EvreVik.ViewModel;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Data;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectTicketMedio
    {
        public ObservableCollection<ClassTicketMedio> ListTicketMedio { get; set; }

        App app = Application.Current as App;
        Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Busca Ticket Medio e Número de Vendas por Mês/Ano
        /// </summary>
        public async Task<ObservableCollection<ClassTicketMedio>> BuscaTicketMedio(string StrConn, int Ano)
        {
            // The method has no await, so the whole query runs on the calling thread before the
            // returned task completes.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                string SQL = "";                
                string BuscaNF = "";
                string BuscaNFs = "";

                try
                {
                    Conex1.Open();
                    // This runs only after Open succeeds. If Open fails, the method returns
                    // whatever ListTicketMedio held before, which is null on a first call.
                    ListTicketMedio = new ObservableCollection<ClassTicketMedio>();

                    // With Ano = 0 no filter is added, so every year is included and n.status is
                    // not checked at all. Any other value keeps only the status 'T' invoices dated
                    // in that year. Ano is an int, so only digits and a minus sign can enter the
                    // SQL text.
                    if (Ano != 0)
                    {
                        BuscaNF = "and n.status = 'T' and CAST(EXTRACT(YEAR FROM n.data_saida) as INTEGER) = '" + Ano.ToString() + "'";
                        BuscaNFs = "and n.status = 'T' and CAST(EXTRACT(YEAR FROM n.demi) as INTEGER) = '" + Ano.ToString() + "'";
                    }

                    // Each source is grouped by month and year on its own date column (data_saida
                    // or demi), and then the two are summed per month. qtd counts each invoice
                    // that has at least one non-cancelled duplicata row once, and its total is
                    // added once. ticket_medio is the summed total divided by the summed count.
                    // For example, NF-e 1000/4 plus NFS 300/3 gives 1300/7, while tot_vnf
                    // is 1300 and qtd is 7.
                    SQL = "select sum(tot_vnf) as tot_vnf, sum(qtd) as qtd, mes, ano, sum(tot_vnf)/sum(qtd) as ticket_medio from(" +
                          "select s.*, s.tot_vnf/qtd as ticket_medio from (select sum(n.tot_vnf) as tot_vnf, count(*) as qtd, CAST(EXTRACT(MONTH FROM n.data_saida) as INTEGER) as mes, CAST(EXTRACT(YEAR FROM n.data_saida) as INTEGER) as ano from nfe_cabecalho n where exists (select 1 from nfe_duplicata d where d.id_nf = n.id and d.cancelado = false) " + BuscaNF + " group by mes, ano) as s " +
                          "where s.mes is not null and s.ano is not null " +
                          "UNION all " +
                          "select s.*, s.tot_vnf / qtd as ticket_medio from(select sum(n.vtnf) as tot_vnf, count(*) as qtd, CAST(EXTRACT(MONTH FROM n.demi) as INTEGER) as mes, CAST(EXTRACT(YEAR FROM n.demi) as INTEGER) as ano from nfs_cabecalho n where exists (select 1 from nfe_duplicata d where d.id_nfs = n.id and d.cancelado = false) " + BuscaNFs + " group by mes, ano) as s " +
                          "where s.mes is not null and s.ano is not null) as aa group by ano, mes order by ano, mes";

                    // Neither division can be by zero, because every grouped row counts at least
                    // one invoice. Invoices with a null date give a null month and year and are
                    // dropped before the outer sum.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Arguments go in the order total, count, average, month,
                                    // year, and the rows arrive sorted by year and then month.
                                    ListTicketMedio.Add(new ClassTicketMedio(ds1.GetDecimal(ds1.GetOrdinal("tot_vnf")),
                                                                             ds1.GetInt32(ds1.GetOrdinal("qtd")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("ticket_medio")), 
                                                                             ds1.GetInt32(ds1.GetOrdinal("mes")),
                                                                             ds1.GetInt32(ds1.GetOrdinal("ano"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If reading fails midway, the months read so far stay in the list, and that
                    // partial list is still returned below.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectTicketMedio BuscaTicketMedio()", ex.ToString());
                        MessageBox.Show("SelectTicketMedio BuscaTicketMedio()" + "\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }

                return ListTicketMedio;
            }
        }
    }
}
