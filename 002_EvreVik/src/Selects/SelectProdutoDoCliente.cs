/*
 * Builds the list of products to sell to a client, each with the client's price, last purchase
 * date and a margin over cost. It also increments the cost-update counter on a product's latest
 * import row. ListaProdutoDoCliente picks one of two queries by id_clifor. It then computes the
 * margin in C# from the tax regime in SharedVariables.apps.CRT before creating each
 * classProdutoDoCliente. AtualizaCusto runs a single UPDATE and reports success as a bool. Errors
 * inside the try blocks are filtered by Aux.MessagemErrosPostgres, then emailed with the SQL text
 * and shown in a MessageBox.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Npgsql;
using EvreVik.Email;
using EvreVik.Enumeradores;
using EvreVik.ViewModel;

namespace EvreVik.Selects
{
    public class SelectProdutoDoCliente
    {
        public ObservableCollection<classProdutoDoCliente> ListProdutoDoCliente { get; set; }

        private App app = Application.Current as App;
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Conex1.Open() runs outside the try, so a connection failure is not reported here.
        /// Because the method is async, that exception is stored in the returned task and surfaces
        /// when the task is awaited.
        /// </summary>
        public async Task<ObservableCollection<classProdutoDoCliente>> ListaProdutoDoCliente(string StrConn, int id_clifor, int id_grupo)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();

                ListProdutoDoCliente = new ObservableCollection<classProdutoDoCliente>();
                string ConditionGrupo = "";
                string SQL = "";

                // A positive id_grupo limits the result to that group. Otherwise id_grupo is
                // compared with the literal '0', keeping rows whose group is above zero. The
                // clause is appended to the outer query in either branch.
                if (id_grupo > 0)
                    ConditionGrupo = " where id_grupo = @id_grupo ";
                else
                    ConditionGrupo = " where id_grupo > '0' ";
                

                // -1 means no specific client: the whole produto_cad catalog is listed with the
                // catalog valor_venda as client price, now() as last purchase and venda_sem_cad
                // false.
                if (id_clifor == -1)
                {
                    SQL = "select p.*, p.valor_venda as vlr_venda_cliente, now() as utima_compra, false as venda_sem_cad from produto_cad p " + ConditionGrupo + " order by codigo";

                }
                else
                {
                    // The first half of the union lists products registered for the client in
                    // produto_cliente, with the stored client price. The second half, A, takes
                    // products with situacao 'A' that appear on the client's invoices. Each is
                    // priced at val_unit from an invoice line whose emission date, cast to date,
                    // equals the latest date s found for that product. The LEFT JOIN to B with
                    // B.id_prod IS NULL keeps only products missing from produto_cliente, and
                    // these rows carry venda_sem_cad true. Wrapping both halves in AA lets the
                    // group filter and the ordering apply to the whole union, putting unregistered
                    // products first.
                    SQL = "select * from (select DISTINCT pc.id_prod, p.id_grupo, p.codigo, p.descricao, p.custo_com_imp, " +
                          "p.custo_sem_imp, pc.vlr_venda_cliente, pc.utima_compra, false as venda_sem_cad, p.contem_estrutura from produto_cliente pc, produto_cad p " +
                          "where pc.id_prod = p.id_prod and pc.id_clifor = @id_clifor " +
                          "UNION all " +
                          "SELECT A.id_prod, A.id_grupo, A.codigo, A.descricao, A.custo_com_imp, A.custo_sem_imp, A.vlr_venda_cliente, A.utima_compra, true as venda_sem_cad, A.contem_estrutura FROM(" +
                            "select p.id_prod, p.id_grupo, p.codigo, p.descricao, p.custo_com_imp, p.custo_sem_imp, " +
                            "np.val_unit as vlr_venda_cliente, s.utima_compra, p.contem_estrutura " +
                            "from nfe_produtos np, produto_cad p, nfe_cabecalho n, " +
                            "(select np.id_prod, max(n.data_emissao) AS utima_compra from nfe_produtos np, nfe_cabecalho n " +
                            "where np.id_nfe = n.id and n.id_destinatario = @id_clifor group by np.id_prod) as s " +
                            "where(s.id_prod = np.id_prod and s.utima_compra = CAST(n.data_emissao as date)) and np.id_nfe = n.id and np.id_prod = p.id_prod and p.situacao = 'A') as A" +
                            " LEFT JOIN" +
                            "(select DISTINCT pc.id_prod, p.id_grupo, p.codigo, p.descricao, " +
                            "pc.vlr_venda_cliente, pc.utima_compra from produto_cliente pc, produto_cad p where pc.id_prod = p.id_prod " +
                            "and pc.id_clifor = @id_clifor) as B ON" +
                            "(A.id_prod = B.id_prod) WHERE B.id_prod IS NULL ) AA " + ConditionGrupo + " order by venda_sem_cad desc, codigo";
                }

                try
                { 
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Both parameters are bound for both queries. The -1 query never uses
                        // @id_clifor, and @id_grupo appears only when id_grupo is positive.
                        Cmd1.Parameters.AddWithValue("@id_grupo", id_grupo);
                        Cmd1.Parameters.AddWithValue("@id_clifor", id_clifor);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {                        
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // NULL purchase dates become DateTime.MinValue.
                                    DateTime utima_compra = default(DateTime);
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("utima_compra")))
                                        utima_compra = ds1.GetDateTime(ds1.GetOrdinal("utima_compra"));

                                    decimal margem = 0;
                                    decimal custo_com_imp = ds1.GetDecimal(ds1.GetOrdinal("custo_com_imp"));
                                    decimal custo_sem_imp = ds1.GetDecimal(ds1.GetOrdinal("custo_sem_imp"));
                                    decimal vlr_venda_cliente = ds1.GetDecimal(ds1.GetOrdinal("vlr_venda_cliente"));

                                    // The margin base depends on the regime. Simples Nacional and
                                    // MEI measure against the cost with taxes, and any other CRT
                                    // against the cost without taxes. The formula is
                                    // price*100/cost passed to Aux.Truncar with 2, minus 100: a
                                    // price of 15 on a cost of 10 gives 1500/10 = 150, and 150 -
                                    // 100 = 50.
                                    if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_MEI )
                                    {
                                        if (id_clifor == -1)
                                        {
                                            // Only the catalog query selects p.*, which supplies
                                            // margem_venda. The stored value is scaled by 100, so
                                            // 0.35 becomes 35.
                                            margem = ds1.GetDecimal(ds1.GetOrdinal("margem_venda")) * 100;
                                        }
                                        else
                                        {
                                            // A zero or negative cost leaves margem at 0, so no
                                            // division by zero occurs.
                                            if (custo_com_imp > 0)
                                            {
                                                margem = Aux.Truncar((vlr_venda_cliente * 100) / custo_com_imp, 2) - 100;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (custo_sem_imp > 0)
                                        {
                                            margem = Aux.Truncar((vlr_venda_cliente * 100) / custo_sem_imp, 2) - 100;
                                        }
                                    }

                                    // The 0 and true arguments are the same for every row. The
                                    // other values come from the query or from the values computed
                                    // above.
                                    ListProdutoDoCliente.Add(new classProdutoDoCliente
                                                             (ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                                              ds1.GetInt32(ds1.GetOrdinal("id_grupo")),
                                                              ds1.GetString(ds1.GetOrdinal("codigo")),
                                                              ds1.GetString(ds1.GetOrdinal("descricao")),
                                                              custo_com_imp,
                                                              custo_sem_imp,
                                                              vlr_venda_cliente,
                                                              0,
                                                              utima_compra,
                                                              ds1.GetBoolean(ds1.GetOrdinal("venda_sem_cad")),
                                                              margem,
                                                              true,
                                                              ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        // The SQL text is placed before the error so the email shows which query
                        // variant failed.
                        e_email.EnviaErro("SelectProdutoDoCliente - ListaProdutoDoCliente", SQL + "\r\n\r\n" + ex.ToString() );
                        MessageBox.Show( "SelectProdutoDoCliente \r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    
                }

                return ListProdutoDoCliente;
            }
        }

        /// <summary>
        /// Increments atualiza_custo on the nfe_imp_produto row with the highest id for the
        /// product, which the subquery's MAX selects.
        /// </summary>
        public async Task<bool> AtualizaCusto(string StrCnn, int id_prod)
        {
            string SQL = "";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    SQL = "UPDATE nfe_imp_produto SET atualiza_custo=atualiza_custo+1 " +
                          "FROM(select max(id) as id from nfe_imp_produto where id_prod = @id_prod) AS subquery " +
                          "WHERE nfe_imp_produto.id = subquery.id; ";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("@id_prod", id_prod);
                        // If the product has no import rows, MAX is NULL, nothing is updated and
                        // true is still returned. False comes only after an exception.
                        pgCom.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProdutoDoCliente - AtualizaCusto()", SQL + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show( "SelectProdutoDoCliente \r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                      
                    }
                    
                }
            }
            return false;
        }

    }

}
