/*
 * Loads the price-change history for one product and one client/supplier pair from PostgreSQL,
 * joined with the users and products tables to add the product code and the user's name. Rows are
 * collected into ListHistorico, which is replaced on each call and then returned. On an exception
 * the error text is first passed to Aux.MessagemErrosPostgres. Only when that returns false is the
 * error emailed through EnviaErro and shown in a message box; either way the method returns
 * whatever list exists at that point.
 */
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
    public class SelectHistoricoPrecoVenda
    {
        /// <summary>
        /// Replaced by ListaHistorico only after the connection opens; if Open throws first, the
        /// caller gets the previous call's list, or null on a fresh instance.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.classHistoricoPrecoVenda> ListHistorico { get; set; }
        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.classHistoricoPrecoVenda>> ListaHistorico(string StrCnn, int id_prod, int id_clifor)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // The inner joins drop history rows whose user or product is missing; order by
                    // id desc returns the highest ids first.
                    string SQL = "select h.*, p.codigo, u.nome as usuario_nome from hist_preco_venda_cliente h, usuarios u, produto_cad p WHERE h.id_prod = p.id_prod and h.usuario = u.id and h.id_prod = @id_prod and h.id_clifor = @id_clifor order by id desc";
                    ListHistorico = new System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.classHistoricoPrecoVenda>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_prod", id_prod);
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    // Columns are read by name; a NULL in codigo or usuario_nome
                                    // makes GetString throw, which ends the loop in the catch with
                                    // the rows added so far left in the list.
                                    ListHistorico.Add(new EvreVik.ViewModel.classHistoricoPrecoVenda(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")), ds1.GetDecimal(ds1.GetOrdinal("valor_anterior")), ds1.GetDecimal(ds1.GetOrdinal("valor_atual")), ds1.GetDateTime(ds1.GetOrdinal("data")), ds1.GetInt32(ds1.GetOrdinal("usuario")), ds1.GetString(ds1.GetOrdinal("usuario_nome"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectHistoricoPrecoVenda - ListaHistorico()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return ListHistorico;
        }
    }
}
