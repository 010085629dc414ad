/*
 * Merges duplicate products into the product with id id_prod: for every entry in the collection
 * with a different id, it re-points that product's references in the related tables to id_prod,
 * deletes some of its rows, folds its bill-of-materials and stock quantities into the kept
 * product, and finally deletes the duplicate from produto_cad. Statements run one at a time
 * through ClassUpdate.ExcSql, each awaited before the next, because later ones depend on rows
 * earlier ones changed. The bill-of-materials rows come either from a web service or from a direct
 * query, depending on a shared flag.
 */
using System;
using System.Threading.Tasks;
using Npgsql;
using ViewModel;
using System.Collections.ObjectModel;
using System.Windows;
using ViewModel.ClassWebServiceRestFull;

namespace Selects
{
    public class SelectUnificarProduto
    {
        /// <summary>
        /// Runs each SQL statement against the connection string it is given; the method does not
        /// read its result.
        /// </summary>
        ClassUpdate Sql = new ClassUpdate();

        /// <summary>
        /// The kept product may appear in Produto and is skipped; an empty collection changes
        /// nothing and returns true.
        /// </summary>
        public async Task<bool> UnificarProduto(string StrConn, int id_prod, ObservableCollection<classProduto> Produto)
        {
            foreach (classProduto c in Produto)
            {
                if (!(c.id_prod == id_prod))
                {
                    await Sql.ExcSql(StrConn, "update produto_obs_restaurante set id_prod = '" + id_prod + "' where id_prod = '"+c.id_prod+"';");
                    await Sql.ExcSql(StrConn, "update produto_rastro set id_prod = '" + id_prod + "' where id_prod = '"+c.id_prod+"';");
                    await Sql.ExcSql(StrConn, "update estoque_sucata set id_prod = '" + id_prod + "' where id_prod = '"+c.id_prod+"';");
                    await Sql.ExcSql(StrConn, "update nfe_imp_produto set id_prod = '" + id_prod + "' where id_prod = '"+c.id_prod+"';");
                    await Sql.ExcSql(StrConn, "update nfe_produtos set id_prod = '" + id_prod + "' where id_prod = '" + c.id_prod + "';");
                    await Sql.ExcSql(StrConn, "update produto_cliente set id_prod = '" + id_prod + "' where id_prod = '" + c.id_prod + "';");
                    await Sql.ExcSql(StrConn, "update produto_demanda set id_prod = '" + id_prod + "' where id_prod = '" + c.id_prod + "';");
                    // Supplier links of the duplicate are deleted rather than moved to the kept
                    // product.
                    await Sql.ExcSql(StrConn, "delete from produto_fornecedor where id_prod = '" + c.id_prod + "';");
                    await Sql.ExcSql(StrConn, "update preco_venda_cliente set id_prod = '" + id_prod + "' where id_prod = '" + c.id_prod + "';");
                    await Sql.ExcSql(StrConn, "update pedido_prod_cliente set id_prod = '" + id_prod + "' where id_prod = '" + c.id_prod + "';");
                    await Sql.ExcSql(StrConn, "update pedido_prod_fornec set id_prod = '" + id_prod + "' where id_prod = '" + c.id_prod + "';");
                    await Sql.ExcSql(StrConn, "update produto_cod_barra_ean set id_prod = '" + id_prod + "' where id_prod = '" + c.id_prod + "';");
                    await Sql.ExcSql(StrConn, "delete from produto_foto where id_produto = '" + c.id_prod + "';");
                    await Sql.ExcSql(StrConn, "delete from preco_venda_cliente where id_prod = '" + c.id_prod + "';");
                    // Structures in which the duplicate is the parent are handed to the kept
                    // product; rows where it is a component are handled further down.
                    await Sql.ExcSql(StrConn, "update produto_estrutura set id_pai = '" + id_prod + "' where id_pai = '" + c.id_prod + "';");
                    await Sql.ExcSql(StrConn, "update estoque_prod_reservado set id_prod = '" + id_prod + "' where id_prod = '" + c.id_prod + "';");
                    // Holds the structure rows in which the duplicate is a component.
                    ObservableCollection<classEstrutura> ListEstrutura = null;

                    // SharedVariables.apps.VersaoWeb picks the web service path; otherwise the
                    // rows are read straight from the database.
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        #region WEBSERVICE
                        classWebEstruturas wEstru = new classWebEstruturas();
                        ListEstrutura = await wEstru.SelectEstruturaParaSubstituirProduto(c.id_prod);
                        #endregion
                    }
                    else
                    {
                        using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                        {
                            try
                            {
                                Conex1.Open();
                                string SQL = "select e.id, e.id_pai, e.id_prod, e.qtd from produto_estrutura e where e.id_prod = '" + c.id_prod + "';";
                                ListEstrutura = new ObservableCollection<classEstrutura>();
                                using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                                {
                                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                                    {
                                        if (ds1.HasRows)
                                        {
                                            while (ds1.Read())
                                            {
                                                // Only id, id_pai, id_prod and qtd are taken from
                                                // the row; the other constructor arguments are fixed
                                                // placeholder values.
                                                ListEstrutura.Add(new classEstrutura(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                    ds1.GetInt32(ds1.GetOrdinal("id_pai")), "",
                                                    ds1.GetInt32(ds1.GetOrdinal("id_prod")), 0, "", "", ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                                    "", decimal.Zero, false, false, false, false, false, DateTime.Now, DateTime.Now,
                                                    false, false, false, "", decimal.Zero, decimal.Zero, "", 0, 0, true, decimal.Zero));
                                            }
                                        }
                                    }
                                }
                            }//FIM TRY
                            catch (Exception ex)
                            {
                                // Errors here are written to the console, and the merge stops
                                // before the duplicate is deleted.
                                Console.WriteLine(ex.ToString());
                                // Products handled earlier in the loop, and the statements already
                                // run for this one, stay applied.
                                return false;
                            }
                        }
                    }
                    // Stays null when the web service returns null, in which case no structure
                    // rows are merged.
                    if(ListEstrutura != null)
                    {
                        foreach (classEstrutura x in ListEstrutura)
                        {
                            // Decimal separators are changed to dots so a comma culture gives
                            // valid SQL, e.g. 2,5 becomes 2.5. With parent 10, duplicate 7 qty 2
                            // and kept 5 qty 3, this sets the kept row to 5 and the next line
                            // deletes the duplicate row; if the kept product has no row under
                            // parent 10, nothing is added here and the re-pointing line moves the
                            // duplicate row instead.
                            await Sql.ExcSql(StrConn, "update produto_estrutura set qtd = qtd + '" + x.qtd.ToString().Replace(",", ".") + "' where id_pai ='" + x.id_pai + "' and id_prod = '" + id_prod + "';");
                            // Deletes the duplicate row only when the kept product already has a
                            // row under the same parent, so quantities were merged above.
                            await Sql.ExcSql(StrConn, "delete from produto_estrutura where id_pai = '" + x.id_pai + "' and id_prod = '" + x.id_prod + "' and exists (select 1 from produto_estrutura where id_pai = '" + x.id_pai + "' and id_prod = '" + id_prod + "');");
                            await Sql.ExcSql(StrConn, "update produto_estrutura set id_prod = '" + id_prod + "' where id_pai = '" + x.id_pai + "' and id_prod = '" + x.id_prod + "';");
                        }
                    }
                    
                    // ListaEstoque fills est.ListEstoque with the duplicate's stock rows, one per
                    // id_ax.
                    SelectEstoque est = new SelectEstoque();
                    await est.ListaEstoque(StrConn, c.id_prod);

                    foreach (classEstoque x in est.ListEstoque)
                    {
                        // The subquery reads the duplicate's stock row, so it must run before that
                        // row is deleted below. If the kept product has no row for this id_ax, the
                        // duplicate's row is moved to it below instead.
                        await Sql.ExcSql(StrConn, "update estoque set qtd = qtd + (select qtd from estoque where id_prod = '" + c.id_prod + "' and id_ax = '" + x.id_ax + "') where id_prod = '" + id_prod + "' and id_ax = '"+x.id_ax+"';");
                        
                        // id_ax values 1, 2 and 3 are also added to the kept product's
                        // qtd_estq_mp, qtd_estq_pe and qtd_estq_pa totals in produto_cad; other
                        // id_ax values only change estoque.
                        if (x.id_ax == 1)
                        {
                            await Sql.ExcSql(StrConn, "UPDATE produto_cad set qtd_estq_mp = qtd_estq_mp + (select qtd from estoque where id_prod = '" + c.id_prod + "' and id_ax = '" + x.id_ax + "') where id_prod = '" + id_prod + "';");
                            c.qtd_estq_mp = c.qtd_estq_mp + x.qtd;
                        }
                        else if (x.id_ax == 2)
                        {
                            await Sql.ExcSql(StrConn, "UPDATE produto_cad set qtd_estq_pe = qtd_estq_pe + (select qtd from estoque where id_prod = '" + c.id_prod + "' and id_ax = '" + x.id_ax + "') where id_prod = '" + id_prod + "';");
                            c.qtd_estq_pe = c.qtd_estq_pe + x.qtd;
                        }
                        else if (x.id_ax == 3)
                        {
                            await Sql.ExcSql(StrConn, "UPDATE produto_cad set qtd_estq_pa = qtd_estq_pa + (select qtd from estoque where id_prod = '" + c.id_prod + "' and id_ax = '" + x.id_ax + "') where id_prod = '" + id_prod + "';");
                            c.qtd_estq_pa = c.qtd_estq_pa + x.qtd;
                        }
                        await Sql.ExcSql(StrConn, "update estoque set id_prod = '" + id_prod + "' where id_prod = '" + c.id_prod + "' and id_ax = '" + x.id_ax + "' and not exists (select 1 from estoque where id_prod = '" + id_prod + "' and id_ax = '" + x.id_ax + "');");
                        // After a move on the previous line this matches nothing; otherwise it
                        // removes the duplicate row whose quantity was already added to the kept
                        // row.
                        await Sql.ExcSql(StrConn, "delete from estoque where id_prod = '" + c.id_prod + "' and id_ax = '" + x.id_ax + "';");
                    }
                    // Stock movement history is kept and moved to the kept product rather than
                    // deleted.
                    await Sql.ExcSql(StrConn, "update estoque_movimentos set id_prod = '" + id_prod + "' where id_prod = '" + c.id_prod + "';");
                    // Runs last, after every reference listed above has been moved or deleted.
                    await Sql.ExcSql(StrConn, "delete from produto_cad where id_prod = '" + c.id_prod + "';");

                    ListEstrutura = null;
                }
            }
            // Returns true unless the structure rows could not be loaded. The individual statements report no result here.
            return true;
        }
    }
}
