/*
 * Builds the commission detail list for one clifor over a due-date range. Each row is a
 * non-cancelled nfe_duplicata of that clifor that is either flagged as commission or posted to one
 * fixed account id. It is combined with its invoice, if any, and with the title duplicate it
 * points to through id_dup_comissao. The single method fills ListComissaoDetalhe, turns NULL
 * columns from the optional joins into defaults, and returns the list. Errors go through
 * Aux.MessagemErrosPostgres and, when that returns false, to e_email.EnviaErro and a MessageBox;
 * the list is returned either way.
 */
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.Email;

namespace EvreVik.Selects
{
    public class SelectComissaoDetalhe
    {
        public ObservableCollection<ClassComissaoDetalhe> ListComissaoDetalhe { get; set; }

        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        EnviaEmailSSL e_email = new EnviaEmailSSL();
        /// <summary>
        /// dtIni and dtFim are strings passed to PostgreSQL untyped and compared with d.dvenc using
        /// BETWEEN, which includes both ends; results are ordered by the commission's due date.
        /// </summary>
        public async Task<ObservableCollection<ClassComissaoDetalhe>> BuscaComissaoDetalhe(string StrConn, int id_clifor, string dtIni, string dtFim)
        {
            ListComissaoDetalhe = new ObservableCollection<ClassComissaoDetalhe>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                string SQL = "";

                try
                {
                    Conex1.Open();

                        // c is the clifor owning the duplicate, so nome_rep is that clifor's
                        // razaosocial, and the closing and due days come from the same row. The
                        // LEFT JOIN keeps duplicates that have no invoice. Each of the three
                        // correlated subqueries reads one column of the duplicate named by
                        // d.id_dup_comissao and gives NULL when that id matches nothing.
                        SQL = "select d.id as id_dup, n.dest_razao_social, d.ndup as num_comissao, n.id as id_nfe, n.num_nfe, c.razaosocial as nome_rep, n.data_emissao, n.tot_vnf, " +
                          "c.repre_dia_fechamento, c.repre_dia_vcto, (select t.ndup from nfe_duplicata t where t.id = d.id_dup_comissao) as ndup_titulo, (select t.vdup from nfe_duplicata t where t.id = d.id_dup_comissao) as vlr_titulo, n.comissao as prc_comissao, d.vdup, " +
                          "(select t.dvenc from nfe_duplicata t where t.id = d.id_dup_comissao) as vct_titulo, d.dvenc as vct_comissao, d.pago " + 
                          "from clifor c, nfe_duplicata d LEFT JOIN nfe_cabecalho n ON d.id_nf = n.id where(d.id_conta_contabil = 158 or d.comissao = TRUE) and d.cancelado = false and d.id_clifor = c.id_clifor and c.id_clifor = '" + id_clifor.ToString() + "' " +
                          "and d.dvenc BETWEEN @dtIni and @dtFim order by d.dvenc";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            Cmd1.Parameters.Add(new NpgsqlParameter("@dtIni", NpgsqlDbType.Unknown) { Value = dtIni ?? "" });
                            Cmd1.Parameters.Add(new NpgsqlParameter("@dtFim", NpgsqlDbType.Unknown) { Value = dtFim ?? "" });

                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // When no title duplicate is linked, the title fields fall
                                        // back to an empty string, 0.00 and new DateTime(), which
                                        // is DateTime.MinValue, so consumers see that default date
                                        // rather than a null.
                                        string ndup_titulo = "";
                                        decimal vlr_titulo = 0.00M;
                                        DateTime vct_titulo = new DateTime();

                                        if (!ds1.IsDBNull(ds1.GetOrdinal("vlr_titulo"))) vlr_titulo = ds1.GetDecimal(ds1.GetOrdinal("vlr_titulo"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("vct_titulo"))) vct_titulo = ds1.GetDateTime(ds1.GetOrdinal("vct_titulo"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("ndup_titulo"))) ndup_titulo = ds1.GetString(ds1.GetOrdinal("ndup_titulo"));

                                        // Invoice fields are null when the duplicate has no nfe_cabecalho row.
                                        string dest_razao_social = "";
                                        int id_nfe = 0;
                                        int num_nfe = 0;
                                        DateTime data_emissao = new DateTime();
                                        decimal tot_vnf = 0.00M;
                                        decimal prc_comissao = 0.00M;

                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_razao_social"))) dest_razao_social = ds1.GetString(ds1.GetOrdinal("dest_razao_social"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfe"))) id_nfe = ds1.GetInt32(ds1.GetOrdinal("id_nfe"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe"))) num_nfe = ds1.GetInt32(ds1.GetOrdinal("num_nfe"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("data_emissao"))) data_emissao = ds1.GetDateTime(ds1.GetOrdinal("data_emissao"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tot_vnf"))) tot_vnf = ds1.GetDecimal(ds1.GetOrdinal("tot_vnf"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("prc_comissao"))) prc_comissao = ds1.GetDecimal(ds1.GetOrdinal("prc_comissao"));


                                        // num_comissao, nome_rep, vdup, vct_comissao, pago and the
                                        // two repre_dia columns are read without null checks. A
                                        // NULL in any of them throws into the catch, and the
                                        // method returns the rows added before it.
                                        ListComissaoDetalhe.Add(new ClassComissaoDetalhe(ds1.GetInt32(ds1.GetOrdinal("id_dup")), dest_razao_social,
                                            ds1.GetString(ds1.GetOrdinal("num_comissao")), id_nfe, num_nfe, ds1.GetString(ds1.GetOrdinal("nome_rep")),
                                            data_emissao, tot_vnf, vlr_titulo, ndup_titulo,
                                            prc_comissao, ds1.GetDecimal(ds1.GetOrdinal("vdup")), vct_titulo, ds1.GetDateTime(ds1.GetOrdinal("vct_comissao")),
                                            ds1.GetBoolean(ds1.GetOrdinal("pago")), ds1.GetInt32(ds1.GetOrdinal("repre_dia_fechamento")), ds1.GetInt32(ds1.GetOrdinal("repre_dia_vcto"))));
                                    }
                                }
                            }
                        }
                    }

                    catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {

                        e_email.EnviaErro("SelectComissaoDetalhe BuscaComissaoDetalhe()", ex.ToString());
                        MessageBox.Show("SelectComissaoDetalhe BuscaComissaoDetalhe()\r\n\r\n" + ex.ToString(), "Sistema Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }

            }

            return ListComissaoDetalhe;
        }

    }
}
