/*
 * Reads the extra products attached to an NFC-e from nfe_produto_extra, joined to produto_cad for
 * code, description, unit, price and stock flag. It also totals the value of a parent item's
 * extras. BuscaExtraProdNFCe fills ListExtraProdNFCe with one ClassProdutoExtraNFCe per row and
 * computes each line total in C#, while SomaProdFilho lets the database compute the sum. Both open
 * their own connection from the string passed in. Exceptions are filtered by
 * Aux.MessagemErrosPostgres, then emailed and written to the console, and the caller gets the
 * partial list or 0.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ViewModel;
using EvreVik.ViewModel;
using System.Windows.Threading;
using System.Data;
using System.Windows;
using Npgsql;
using EvreVik.Email;
using Selects;
using System.Windows.Controls;

namespace EvreVik.Selects
{
    public class SelectProdExtraNFCe
    {
        public ObservableCollection<ClassProdutoExtraNFCe> ListExtraProdNFCe { get; set; }
        
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        private App app = Application.Current as App;
        
        public async Task<ObservableCollection<ClassProdutoExtraNFCe>> BuscaExtraProdNFCe(string StrCnn, int id_nfe, int id_pai)
        {
            // Reset on every call before the connection opens, so callers holding the previous
            // collection keep their own rows.
            ListExtraProdNFCe = new ObservableCollection<ClassProdutoExtraNFCe>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // An id_pai of 0 selects every extra of the invoice, while a positive id_pai
                    // narrows the result to the extras under that parent item.
                    if (id_pai == 0)
                    {
                        // The comma join on p.id_prod = ex.id_prod drops any extra whose product
                        // has no produto_cad row.
                        SQL = "select ex.*, p.codigo, p.descricao, p.unid_uso, p.ax_padrao, p.valor_venda, p.controlar_estoque from nfe_produto_extra ex, produto_cad p " +
                                "where p.id_prod = ex.id_prod and ex.id_nfe = @id_nfe;";
                    }
                    else if (id_pai > 0)
                    {
                        SQL = "select ex.*, p.codigo, p.descricao, p.unid_uso, p.ax_padrao, p.valor_venda, p.controlar_estoque from nfe_produto_extra ex, produto_cad p " +
                                "where p.id_prod = ex.id_prod and ex.id_nfe = @id_nfe and ex.id_pai = @id_pai;";
                    }

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1 ) )
                    {
                        Cmd1.Parameters.AddWithValue("@id_nfe", id_nfe);
                        // Bound in both branches, although the query used when id_pai is 0 does
                        // not reference it.
                        Cmd1.Parameters.AddWithValue("@id_pai", id_pai);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The line total is the catalog valor_venda times qtd,
                                    // computed per row: a price of 12.50 with qtd 3 gives 37.50.
                                    // Columns are read without NULL checks, so a NULL value aborts
                                    // the loop through the catch.
                                    ListExtraProdNFCe.Add(new ClassProdutoExtraNFCe(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_nfe")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_pai")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                                                                    ds1.GetString(ds1.GetOrdinal("codigo")),
                                                                                    ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                                                                    ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("ax_padrao")), 
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("valor_venda")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("valor_venda")) * ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                                                                    ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque"))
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
                        e_email.EnviaErro("SelectProdExtraNFCe ListExtraProdNFCe()\r\n\r\n" + ex.ToString(), ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            return ListExtraProdNFCe;
        }

        /// <summary>
        /// Sums valor_venda times qtd over every extra whose id_pai matches, across all invoices,
        /// because id_nfe is not filtered. Two extras, qty 2 at 5.00 and qty 1 at 3.00, give 13.00.
        /// </summary>
        public async Task<decimal> SomaProdFilho(string StrCnn, int id_pai)
        {    
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    
                    SQL = "select sum(p.valor_venda * ex.qtd) as vlrTotal from nfe_produto_extra ex, produto_cad p " +
                            "where p.id_prod = ex.id_prod and ex.id_pai = @id_pai;";
                    
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1 ) )
                    {
                        Cmd1.Parameters.AddWithValue("@id_pai", id_pai);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // SUM yields one row, which is NULL when no extras match. That
                                    // NULL is returned as 0 instead of being read as a decimal.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vlrTotal")))
                                        return ds1.GetDecimal(ds1.GetOrdinal("vlrTotal"));
                                    else
                                        return 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProdExtraNFCe SomaProdFilho()\r\n\r\n" + ex.ToString(), ex.ToString());
                        Console.WriteLine(ex.ToString());                        
                    }
                }
            }
            // Reached after an exception, so a 0 here cannot be told apart from a parent with no
            // extras.
            return 0;
        }

    }
}
