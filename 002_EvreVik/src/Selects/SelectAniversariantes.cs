/*
 * Loads the customers whose birthday is today, with their sales figures, from PostgreSQL into an
 * observable collection. BuscaAniversariantes opens a connection from the given string and runs
 * one query. It fills ListaAniversariantes, replacing the previous collection, and then returns
 * that same property. Errors are caught inside the method. Aux.MessagemErrosPostgres sees the
 * exception text first, and only when it returns false is the error passed to e_email.EnviaErro.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectAniversariantes
    {
        /// <summary>
        /// If an exception occurs before this property is reassigned, the call returns whatever it
        /// held before, which is null on a fresh instance. If the exception occurs while rows are
        /// being read, the rows added so far are returned.
        /// </summary>
        public ObservableCollection<ClassAniversariantes> ListaAniversariantes { get; set; }

        App app = Application.Current as App;
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        public async System.Threading.Tasks.Task<ObservableCollection<ClassAniversariantes>> BuscaAniversariantes(string StrCnn)
        {
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // The inner query picks customers whose birth day and month equal those of the
                    // database's now(), ignoring the year. Someone born 1990-03-15 matches on
                    // every March 15, and a 29 February birth matches only in leap years. The left
                    // join to per-recipient note totals keeps customers with no sales, whose
                    // totals come back NULL. tickt_medio is the total divided by the count, so
                    // three notes summing 300 give 100. A phone built with || is NULL when the
                    // customer has no phone row.
                    string SQL = "select * from " +
                                "(SELECT c.id_clifor, c.razaosocial, ('(' || f.ddd || ') ' || f.numerofone) as fone " +
                                "FROM clifor c " +
                                "LEFT JOIN clifor_fone f ON c.id_clifor = f.id_clifor " +
                                "WHERE c.data_nascto IS NOT NULL AND " +
	                            "EXTRACT(DAY FROM c.data_nascto) = EXTRACT(DAY FROM now()) " +
                                "AND EXTRACT(MONTH FROM c.data_nascto) = EXTRACT(MONTH FROM now())) as cl " +
                        " LEFT JOIN" +
                            "(select n.id_destinatario as id_clifor, sum(n.tot_vnf) as tot_vendas, (sum(n.tot_vnf) / count(*)) as tickt_medio, count(*) qtd_vendas" +
                            " from nfe_cabecalho n" +
                            " group by n.id_destinatario) as nf on cl. id_clifor = nf.id_clifor " +
                            "ORDER by razaosocial";

                    ListaAniversariantes = new ObservableCollection<ClassAniversariantes>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {

                        // The join to clifor_fone yields one row per phone. Comparing each id with
                        // the previous one collapses consecutive rows of the same customer into
                        // one entry, which carries the first phone read.
                        int id = 0;
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int newid = ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                    if (newid != id)
                                    {
                                        id = newid;

                                        // These defaults stand in for NULL columns, so a customer
                                        // without a phone or sales gets an empty phone and zero
                                        // totals.
                                        string fone = "";
                                        decimal tot_vendas = 0;
                                        decimal tickt_medio = 0;
                                        decimal qtd_vendas = 0;
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("fone"))) fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tot_vendas"))) tot_vendas = ds1.GetDecimal(ds1.GetOrdinal("tot_vendas"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tickt_medio"))) tickt_medio = ds1.GetDecimal(ds1.GetOrdinal("tickt_medio"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_vendas"))) qtd_vendas = ds1.GetDecimal(ds1.GetOrdinal("qtd_vendas"));
                                        ListaAniversariantes.Add(new ClassAniversariantes(
                                                                    id,
                                                                    ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                                                    fone,
                                                                    tot_vendas,
                                                                    tickt_medio,
                                                                    qtd_vendas));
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
                        e_email.EnviaErro("SelectAniversariantes BuscaAniversariantes()", ex.ToString());
                    }
                }
            }

            return ListaAniversariantes;
        }
    }
}
