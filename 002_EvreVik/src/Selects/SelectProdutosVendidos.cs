/*
 * Lists the products sold in a date range, optionally only those on invoices to one recipient, and
 * matches them by code or description. A single SQL query sums quantity and net value per product
 * and emission date. Each result row becomes a ClassProdutosVendidos in ListProdutoVendidos, which
 * is kept as a property and also returned. Failures go to Aux.MessagemErrosPostgres first. Only
 * when that returns false is the error emailed and shown in a message box. Rows read before a
 * failure stay in the returned list.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectProdutosVendidos
    {
        App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        EnviaEmailSSL email = new EnviaEmailSSL();
        public ObservableCollection<ClassProdutosVendidos> ListProdutoVendidos { get; set; }
        /// <summary>
        /// An id_clifor of "-1" turns off the recipient filter. DataINI and DataFIM bound
        /// DATE(n.data_saida) inclusively, and Busca is matched as a substring of codigo or
        /// descricao.
        /// </summary>
        public async Task<ObservableCollection<ClassProdutosVendidos>> BuscaProdutosVendidosCliente(string StrConn, string DataINI, string DataFIM, string Busca, string id_clifor)
        {
            // A fresh collection is built on every call, so a collection returned by an earlier
            // call is neither cleared nor added to.
            ListProdutoVendidos = new ObservableCollection<ClassProdutosVendidos>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                string SQL = "";
                try
                {
                    Conex1.Open();

                    string Parametro = "";
                    // The placeholder added here and the parameter added below use the same "-1"
                    // test and must stay in step. A placeholder with no parameter, or a parameter
                    // with no placeholder, makes the command fail.
                    if(!id_clifor.Equals("-1"))
                    {
                        Parametro = "and nf.id_destinatario = @id_clifor";
                    }

                    // The subquery keeps only invoices with status 'T' and groups by product and
                    // emission date, so one product sold on two dates gives two rows. For example,
                    // 3 units at 30 and 2 units at 20 with a 5 discount on the same date give
                    // qtd_vendida 5 and vtotal 45. Results are ordered by qtd_vendida ascending.
                    SQL = "select p.id_prod, p.id_grupo, p.codigo, p.descricao, p.situacao, p.localizador, p.unid_compra, "
                        + "p.unid_uso, p.qtd_compras, p.ax_padrao, p.qtd_estq_mp, p.qtd_estq_pe, p.qtd_estq_pa, p.custo_sem_imp, "
                        + "p.custo_com_imp, p.valor_venda, np.qtd_vendida, np.vtotal, np.data_emissao  " +
                        "from produto_cad p, (select pc.id_prod, nf.data_emissao, sum(n.qtd) as qtd_vendida, " +
                        "sum(n.valor_total - n.vdesc) as vtotal from produto_cad pc, nfe_produtos n, nfe_cabecalho nf where pc.id_prod = n.id_prod " +
                        "and nf.id = n.id_nfe and nf.status ='T' " + Parametro + " and DATE(n.data_saida) BETWEEN @DataINI and @DataFIM GROUP by pc.id_prod, nf.data_emissao) as np where p.id_prod = np.id_prod and (p.codigo like @Busca or p.descricao like @Busca) order by qtd_vendida, p.codigo, p.descricao";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        if (!id_clifor.Equals("-1"))
                        {
                            Cmd1.Parameters.Add(new NpgsqlParameter("id_clifor", NpgsqlDbType.Unknown) { Value = id_clifor });
                        }
                        Cmd1.Parameters.Add(new NpgsqlParameter("DataINI", NpgsqlDbType.Unknown) { Value = DataINI ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("DataFIM", NpgsqlDbType.Unknown) { Value = DataFIM ?? "" });
                        // Busca "abc" becomes "%abc%". A null Busca concatenates to "%%", which
                        // matches every product.
                        Cmd1.Parameters.Add(new NpgsqlParameter("Busca", NpgsqlDbType.Unknown) { Value = "%" + Busca + "%" });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // With no matching rows, the returned collection is simply empty.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string unid_compra = "";
                                    string localizador = "";
                                    decimal qtd_estoque = 0;

                                    // ax_padrao chooses which stock column is reported: 1 reads
                                    // qtd_estq_mp, 2 reads qtd_estq_pe and 3 reads qtd_estq_pa.
                                    // Any other value leaves qtd_estoque at 0.
                                    if (ds1.GetInt32(ds1.GetOrdinal("ax_padrao")) == 1) qtd_estoque = ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_mp"));
                                    if (ds1.GetInt32(ds1.GetOrdinal("ax_padrao")) == 2) qtd_estoque = ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pe"));
                                    if (ds1.GetInt32(ds1.GetOrdinal("ax_padrao")) == 3) qtd_estoque = ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pa"));
                                    // Only unid_compra and localizador are checked for NULL and
                                    // default to "". The other columns are read directly, so a
                                    // NULL in any of them throws and ends reading in the catch
                                    // below.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_compra"))) unid_compra = (ds1.GetString(ds1.GetOrdinal("unid_compra")));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("localizador"))) localizador = (ds1.GetString(ds1.GetOrdinal("localizador")));

                                    ListProdutoVendidos.Add(new ClassProdutosVendidos(
                                    id_prod: ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                    id_grupo: ds1.GetInt32(ds1.GetOrdinal("id_grupo")),
                                    codigo: ds1.GetString(ds1.GetOrdinal("codigo")),
                                    descricao: ds1.GetString(ds1.GetOrdinal("descricao")),
                                    situacao: ds1.GetString(ds1.GetOrdinal("situacao")),
                                    localizador: localizador,
                                    unid_compra: unid_compra,
                                    unid_uso: ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                    qtd_compras: ds1.GetDecimal(ds1.GetOrdinal("qtd_compras")),
                                    ax_padrao: ds1.GetInt32(ds1.GetOrdinal("ax_padrao")),
                                    qtd_estq: qtd_estoque,
                                    custo_sem_imp: ds1.GetDecimal(ds1.GetOrdinal("custo_sem_imp")),
                                    custo_com_imp: ds1.GetDecimal(ds1.GetOrdinal("custo_com_imp")),
                                    valor_venda: ds1.GetDecimal(ds1.GetOrdinal("valor_venda")),
                                    qtd_vendida: ds1.GetDecimal(ds1.GetOrdinal("qtd_vendida")),
                                    vtotal: ds1.GetDecimal(ds1.GetOrdinal("vtotal")),
                                    data_emissao: ds1.GetDateTime(ds1.GetOrdinal("data_emissao"))
                                    ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("BuscaProdutosVendidosCliente - ObservableCollection<ClassProdutosVendidos> BuscaProdutosVendidos()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
                return ListProdutoVendidos;
            }
        }
    }
}
