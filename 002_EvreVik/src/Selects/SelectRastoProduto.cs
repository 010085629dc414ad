/*
 * Manages product lots stored in produto_rastro, each with a lot quantity, a used quantity and an
 * expiry date. BaixaProdRastro consumes a quantity from lots in expiry order. Each round it calls
 * BuscaProdRastreabilidade for the single open lot that expires first, writes the new used amount
 * through ClassUpdate.ExcSql, and carries any leftover to the next round in the SaldoRestante
 * field. BuscaProdutos and BuscaProdProximoVencimento load lot rows joined with product, imported
 * invoice and client data, and compute days to expiry and a status letter. SelectMaxID and
 * VerificaSeTemProdVencendo each return a single value.
 */
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectRastoProduto
    {
        ClassUpdate Update = new ClassUpdate();
        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        /// <summary>
        /// Aux formats decimals for the update statements and is consulted first on every caught
        /// exception; only when MessagemErrosPostgres returns false is the error emailed and, in
        /// the list-loading methods, shown.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Written by BuscaProdRastreabilidade and read by BaixaProdRastro right after; it holds at
        /// most one lot because that query ends in LIMIT 1.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ListIdRastro> ListRastro { get; set; }
        /// <summary>
        /// Shared by BuscaProdutos and BuscaProdProximoVencimento; each call replaces it, so it
        /// holds the list from whichever ran last.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.ClassProdutoRasto> ListProdRastro { get; set; }
        /// <summary>
        /// Amount still to consume after a lot filled up; it carries between rounds of
        /// BaixaProdRastro and chooses which branch handles the next lot.
        /// </summary>
        decimal SaldoRestante = 0;


        /// <summary>
        /// Always returns true, whether or not the whole quantity was placed. Example with qtd =
        /// 10: the first lot has qtd_lote 20 and qtd_usada 15, so 25 &gt; 20; qtd_usada is set to
        /// 20 and SaldoRestante becomes 5. The next round fetches a lot with qtd_lote 50 and
        /// qtd_usada 0, and since 0 + 5 &lt; 50 it adds 5 and sets SaldoRestante to 0, ending the
        /// loop.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> BaixaProdRastro(string StrCnn, int id_prod, decimal qtd)
        {
            // Reset because the field survives between calls on the same instance; a leftover
            // value would send the first lot into the remainder branch and consume that amount
            // instead of qtd.
            SaldoRestante = 0;
            do
            {
                // Re-queried every round so each lot is compared with fresh numbers; a different
                // lot only comes back if the one just filled no longer matches finalizado = FALSE.
                await BuscaProdRastreabilidade(StrCnn, id_prod);
                foreach (ListIdRastro c in ListRastro)
                {
                    // Zero only in the first round, since the do-while stops as soon as
                    // SaldoRestante returns to 0, so here the full requested qtd is applied to the
                    // earliest lot.
                    if (SaldoRestante == 0)
                    {
                        // Overflow: the lot is marked full and the excess beyond qtd_lote becomes
                        // the remainder for the next round.
                        if ((c.qtd_usada + qtd) > c.qtd_lote)
                        {
                            await Update.ExcSql(StrCnn, "update produto_rastro set qtd_usada = qtd_lote where id ='" + c.id + "';");
                            SaldoRestante = ((c.qtd_usada + qtd) - c.qtd_lote);
                        }
                        else if ((c.qtd_usada + qtd) == c.qtd_lote)
                        {
                            await Update.ExcSql(StrCnn, "update produto_rastro set qtd_usada = qtd_lote where id ='" + c.id + "';");
                            SaldoRestante = 0;//Forço finalizar
                        }
                        else if ((c.qtd_usada + qtd) < c.qtd_lote)
                        {
                            // Fits with room to spare: qtd is added to the stored qtd_usada in
                            // SQL, with ConverterDecimalString producing the text form of the
                            // amount.
                            await Update.ExcSql(StrCnn, "update produto_rastro set qtd_usada = qtd_usada + '" + Aux.ConverterDecimalString(qtd) + "' where id ='" + c.id + "';");
                            SaldoRestante = 0;//Forço finalizar
                        }
                    }
                    else
                    {
                        // Later rounds apply the carried remainder instead of qtd, with the same
                        // three cases: overflow, exact fit or partial fill.
                        if ((c.qtd_usada + SaldoRestante) > c.qtd_lote)
                        {
                            await Update.ExcSql(StrCnn, "update produto_rastro set qtd_usada = qtd_lote where id ='" + c.id + "';");
                            // Uses the values captured in c before the update above ran, so the
                            // result is this lot's true excess.
                            SaldoRestante = ((c.qtd_usada + SaldoRestante) - c.qtd_lote);
                        }
                        else if ((c.qtd_usada + SaldoRestante) == c.qtd_lote)
                        {
                            await Update.ExcSql(StrCnn, "update produto_rastro set qtd_usada = qtd_lote where id ='" + c.id + "';");
                            SaldoRestante = 0;//Forço finalizar
                        }
                        else if ((c.qtd_usada + SaldoRestante) < c.qtd_lote)
                        {
                            await Update.ExcSql(StrCnn, "update produto_rastro set qtd_usada = qtd_usada + '" + Aux.ConverterDecimalString(SaldoRestante) + "' where id ='" + c.id + "';");
                            SaldoRestante = 0;//Forço finalizar
                        }
                    }
                }
            } while (ListRastro.Count > 0 && SaldoRestante > 0);

            // Reached when the remainder is used up or no open lot is left; in the second case the
            // unplaced quantity is not recorded anywhere.
            return true;
        }

        /// <summary>
        /// Returns the open lot of id_prod with the earliest expiry, as a list of zero or one
        /// ListIdRastro.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<ListIdRastro>> BuscaProdRastreabilidade(string StrCnn, int id_prod)
        {
            // Replaced before connecting, so a failed query yields an empty list, which also stops
            // BaixaProdRastro's loop.
            ListRastro = new System.Collections.ObjectModel.ObservableCollection<ListIdRastro>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // Grouping by id and data_vencimento makes min() each row's own expiry date.
                    // Ordering by it with LIMIT 1 keeps only the earliest lot, and lots that share
                    // that date have no defined order.
                    SQL = "SELECT r.id, r.qtd_usada, r.qtd_lote, min(r.data_vencimento) AS min_date FROM produto_rastro r WHERE r.id_prod = @id_prod and r.finalizado = FALSE GROUP by r.id, r.data_vencimento order by min_date LIMIT 1; ";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_prod", id_prod);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    ListRastro.Add(new ListIdRastro(ds1.GetInt32(ds1.GetOrdinal("id")), id_prod, ds1.GetDecimal(ds1.GetOrdinal("qtd_usada")), ds1.GetDecimal(ds1.GetOrdinal("qtd_lote"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectRastoProduto BuscaProdRastreabilidade()", ex.ToString());
                        MessageBox.Show("SelectRastoProduto BuscaProdRastreabilidade()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListRastro;
        }

        /// <summary>
        /// busca is placed after the AA subquery, so it must be empty or a complete clause, such as
        /// a WHERE over AA's columns; results are sorted by days to expiry, then by product code.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.ClassProdutoRasto>> BuscaProdutos(string StrCnn, string busca)
        {
            ListProdRastro = new System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.ClassProdutoRasto>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // Subtracting today's date from data_vencimento gives whole days; the LEFT
                    // JOINs keep lots with no imported invoice, leaving the invoice and client
                    // columns NULL.
                    SQL = "SELECT * FROM (" +
                          "select n.num_nfe as nfe_num, p.codigo, p.descricao, c.id_clifor, c.cnpj_cpf, c.razaosocial, r.*, " +
                          "(r.data_vencimento - date(now())) as dias_vencimento, p.alerta_vct, p.ax_padrao from produto_cad p, produto_rastro r " +
                          "LEFT JOIN nfe_imp_cab_xml n on r.id_nfe = n.id " +
                          "LEFT JOIN clifor c on n.id_clifor = c.id_clifor " +
                          "where r.id_prod = p.id_prod) as AA " + busca + " order by dias_vencimento, codigo";


                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    // These defaults stand in for NULL columns from the LEFT
                                    // JOINs; alerta_vct falls back to 30 days when the product has
                                    // none.
                                    int num_nfe = 0, nfe_num = 0, dias = 0, id_nfe = 0, id_clifor = 0, alerta_vct = 30;
                                    string cod_anvisa = "", status = "", cnpj_cpf = "", razaosocial = "";

                                    if (ds1.IsDBNull(ds1.GetOrdinal("id_nfe")) == false) id_nfe = ds1.GetInt32(ds1.GetOrdinal("id_nfe"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("num_nfe")) == false) num_nfe = ds1.GetInt32(ds1.GetOrdinal("num_nfe"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("nfe_num")) == false) nfe_num = ds1.GetInt32(ds1.GetOrdinal("nfe_num"));
                                    // The lot's own num_nfe takes precedence, and the invoice
                                    // header's number is used only when the lot has none; e.g.
                                    // num_nfe NULL and nfe_num 1234 gives 1234.
                                    if (num_nfe == 0 && nfe_num > 0) num_nfe = nfe_num;
                                    if (ds1.IsDBNull(ds1.GetOrdinal("cod_anvisa")) == false) cod_anvisa = ds1.GetString(ds1.GetOrdinal("cod_anvisa"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("alerta_vct")) == false) alerta_vct = ds1.GetInt32(ds1.GetOrdinal("alerta_vct"));
                                    dias = ds1.GetInt32(ds1.GetOrdinal("dias_vencimento"));
                                    // With alerta_vct 30: 12 days gives A, 45 gives N, and 0 or -5
                                    // gives V with dias clamped to 0, so expired lots never show
                                    // negative days.
                                    if (dias <= alerta_vct && dias > 0) status = "A"; else if (dias <= 0) { status = "V"; dias = 0; } else status = "N";
                                    if (ds1.IsDBNull(ds1.GetOrdinal("id_clifor")) == false) id_clifor = ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("cnpj_cpf")) == false) cnpj_cpf = ds1.GetString(ds1.GetOrdinal("cnpj_cpf"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("razaosocial")) == false) razaosocial = ds1.GetString(ds1.GetOrdinal("razaosocial"));

                                    // Columns read here without a NULL check (num_lote, the dates,
                                    // vlr_pcm, finalizado, notificar, ax_padrao) throw on NULL,
                                    // which ends the loop in the catch with the rows added so far.
                                    ListProdRastro.Add(new EvreVik.ViewModel.ClassProdutoRasto(ds1.GetInt32(ds1.GetOrdinal("id")), id_nfe, num_nfe, ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")), id_clifor, cnpj_cpf, razaosocial, ds1.GetString(ds1.GetOrdinal("num_lote")), ds1.GetDecimal(ds1.GetOrdinal("qtd_lote")), ds1.GetDecimal(ds1.GetOrdinal("qtd_usada")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_fabricacao")), ds1.GetDateTime(ds1.GetOrdinal("data_vencimento")), cod_anvisa, ds1.GetDecimal(ds1.GetOrdinal("vlr_pcm")), ds1.GetBoolean(ds1.GetOrdinal("finalizado")), dias, status,
                                        ds1.GetBoolean(ds1.GetOrdinal("notificar")), ds1.GetInt32(ds1.GetOrdinal("ax_padrao"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectRastoProduto BuscaProdutos()", ex.ToString());
                        MessageBox.Show("SelectRastoProduto BuscaProdutos()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListProdRastro;
        }

        /// <summary>
        /// Same row shape and status rules as BuscaProdutos, limited to lots within their product's
        /// alert window, including lots that have already expired.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.ClassProdutoRasto>> BuscaProdProximoVencimento(string StrCnn)
        {
            ListProdRastro = new System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.ClassProdutoRasto>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // dias_vencimento < alerta_vct + 1 means at most alerta_vct days left. A NULL
                    // alerta_vct makes the comparison NULL and drops the row, so the C# default of
                    // 30 never applies to rows returned here.
                    SQL = "SELECT * FROM (" +
                          "select n.num_nfe as nfe_num, p.codigo, p.descricao, c.id_clifor, c.cnpj_cpf, c.razaosocial, r.*, " +
                          "(r.data_vencimento - date(now())) as dias_vencimento, p.alerta_vct, p.ax_padrao from produto_cad p, produto_rastro r " +
                          "LEFT JOIN nfe_imp_cab_xml n on r.id_nfe = n.id " +
                          "LEFT JOIN clifor c on n.id_clifor = c.id_clifor " +
                          "where r.id_prod = p.id_prod) as AA " +
                          "where (dias_vencimento < alerta_vct + 1) order by dias_vencimento, codigo";


                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    int num_nfe = 0, nfe_num = 0, dias = 0, id_nfe = 0, id_clifor = 0, alerta_vct = 30;
                                    string cod_anvisa = "", status = "", cnpj_cpf = "", razaosocial = "";

                                    if (ds1.IsDBNull(ds1.GetOrdinal("id_nfe")) == false) id_nfe = ds1.GetInt32(ds1.GetOrdinal("id_nfe"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("num_nfe")) == false) num_nfe = ds1.GetInt32(ds1.GetOrdinal("num_nfe"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("nfe_num")) == false) nfe_num = ds1.GetInt32(ds1.GetOrdinal("nfe_num"));
                                    if (num_nfe == 0 && nfe_num > 0) num_nfe = nfe_num;
                                    if (ds1.IsDBNull(ds1.GetOrdinal("cod_anvisa")) == false) cod_anvisa = ds1.GetString(ds1.GetOrdinal("cod_anvisa"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("alerta_vct")) == false) alerta_vct = ds1.GetInt32(ds1.GetOrdinal("alerta_vct"));
                                    dias = ds1.GetInt32(ds1.GetOrdinal("dias_vencimento"));
                                    if (dias <= alerta_vct && dias > 0) status = "A"; else if (dias <= 0) { status = "V"; dias = 0; } else status = "N";
                                    if (ds1.IsDBNull(ds1.GetOrdinal("id_clifor")) == false) id_clifor = ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("cnpj_cpf")) == false) cnpj_cpf = ds1.GetString(ds1.GetOrdinal("cnpj_cpf"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("razaosocial")) == false) razaosocial = ds1.GetString(ds1.GetOrdinal("razaosocial"));

                                    ListProdRastro.Add(new EvreVik.ViewModel.ClassProdutoRasto(ds1.GetInt32(ds1.GetOrdinal("id")), id_nfe, num_nfe, ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")), id_clifor, cnpj_cpf, razaosocial, ds1.GetString(ds1.GetOrdinal("num_lote")), ds1.GetDecimal(ds1.GetOrdinal("qtd_lote")), ds1.GetDecimal(ds1.GetOrdinal("qtd_usada")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_fabricacao")), ds1.GetDateTime(ds1.GetOrdinal("data_vencimento")), cod_anvisa, ds1.GetDecimal(ds1.GetOrdinal("vlr_pcm")), ds1.GetBoolean(ds1.GetOrdinal("finalizado")), dias, status,
                                        ds1.GetBoolean(ds1.GetOrdinal("notificar")), ds1.GetInt32(ds1.GetOrdinal("ax_padrao"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectRastoProduto BuscaProdutos()", ex.ToString());
                        MessageBox.Show("SelectRastoProduto BuscaProdutos()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListProdRastro;
        }

        /// <summary>
        /// Returns the highest lot id, or 0 when the query fails; errors are emailed but not shown.
        /// </summary>
        public async System.Threading.Tasks.Task<int> SelectMaxID(string StrCnn)
        {
            int id = 0;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // On an empty table max(id) comes back NULL, GetInt32 throws, and the catch
                    // leaves id at 0.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT max(id) as id from produto_rastro", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    id = ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectRastoProduto - SelectMaxID()", ex.ToString());
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Returns the expiry date of the most urgent qualifying lot, or a date 100 years from
        /// today when none qualifies, which callers can compare against to detect no alert.
        /// </summary>
        public async System.Threading.Tasks.Task<DateTime> VerificaSeTemProdVencendo(string StrCnn)
        {
            DateTime dataVencimento = DateTime.Now.Date.AddYears(100);
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // A lot qualifies when it is within its product's alert window and either has
                    // notificar set or has already expired. For example, with alerta_vct 30, a lot
                    // 10 days out with notificar false is skipped, while one 2 days past expiry is
                    // kept. finalizado is not filtered, and LIMIT 1 keeps the soonest.
                    string SQL = "select dias_vencimento, aa.data_vencimento from (select r.data_vencimento, r.notificar, p.alerta_vct, (r.data_vencimento - date(now())) as dias_vencimento from produto_rastro r, produto_cad p where r.id_prod = p.id_prod) as AA where (notificar = TRUE or dias_vencimento <= 0) and dias_vencimento <= alerta_vct order by dias_vencimento limit 1";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    dataVencimento = ds1.GetDateTime(ds1.GetOrdinal("data_vencimento"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectRastoProduto - VerificaSeTemProdVencendo()", ex.ToString());
                    }
                }
            }
            return dataVencimento;
        }

    }

    /// <summary>
    /// Snapshot of one lot's quantities at query time, used by BaixaProdRastro to decide how much
    /// that lot can still absorb.
    /// </summary>
    public class ListIdRastro
    {
        public int id { get; set; }
        public int id_prod { get; set; }
        public decimal qtd_usada { get; set; }
        public decimal qtd_lote { get; set; }

        public ListIdRastro(int id, int id_prod, decimal qtd_usada, decimal qtd_lote)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.qtd_usada = qtd_usada;
            this.qtd_lote = qtd_lote;
        }
    }
}
