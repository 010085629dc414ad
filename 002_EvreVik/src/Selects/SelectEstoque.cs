/*
 * Reads inventory data (stock balances per warehouse, movement history, valued stock listings,
 * reservations and the warehouse list) either from a web service or directly from PostgreSQL, and
 * turns each result into an ObservableCollection that a screen can bind to. Methods with a web
 * path check SharedVariables.apps.VersaoWeb first and return the service result without using the
 * connection string. Otherwise they open their own Npgsql connection, run their queries and map
 * each row into a model object. Each list method puts a new collection in its backing property
 * before filling it, so the property holds the result of the latest call. Errors are caught inside
 * each method and reported, and the method then returns whatever it has gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Npgsql;
using System.Windows;
using System.Data;
using Dropbox.Api;
using ViewModel;
using System.Threading.Tasks;
using EvreVik.classWebServiceRestFull;

namespace EvreVik.Selects
{
    /// <summary>
    /// Holds no connection between calls. Every method takes the connection string and opens and
    /// disposes its own connection, so calls do not depend on one another, except that ListaEstoque
    /// fills ListAx through ListaAx.
    /// </summary>
    public class SelectEstoque
    {
        private App app = Application.Current as App;
        /// <summary>
        /// Used only in the catch blocks to email the error text, when the Postgres error helper
        /// does not handle it.
        /// </summary>
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Its MessagemErrosPostgres is asked first with each exception text. When it returns
        /// false, the error is also emailed and shown in a message box.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// The result properties below are replaced with a new instance on every call rather than
        /// cleared. A view bound to the old instance keeps the old rows unless it rebinds.
        /// ListEstoque is shared by ListaEstoque and ListaEstoquePorAx, so calling one overwrites
        /// what the other returned.
        /// </summary>
        public ObservableCollection<classEstoque> ListEstoque { get; set; }
        public ObservableCollection<classEstoqReservado> ListEstoqReservado { get; set; }
        public ObservableCollection<classAlmoxarifado> ListAx { get; set; }
        public ObservableCollection<classProdEstoqCusto> ListProdEstoqCusto { get; set; }
        public ObservableCollection<classProdEstoqVenda> ListProdEstoqVenda { get; set; }
        public ObservableCollection<class_hist_mov_estoque> ListHistorico { get; set; }

        /// <summary>
        /// Backing field for AX. Nothing in this class assigns it, so it stays null until a caller
        /// sets AX.
        /// </summary>
        private ObservableCollection<classAlmoxarifado> myAX;
        /// <summary>
        /// Raised with the property name "AX" when AX is given a different collection reference. It
        /// is not raised for items added to the same collection.
        /// </summary>
        public event PropertyChangedEventHandler ChangedAX;
        public ObservableCollection<classAlmoxarifado> AX
        {
            get
            {
                return myAX;
            }
            set
            {
                // Compares references only, so assigning the same collection instance raises no
                // event, while an equal but separate collection does.
                if (value != myAX)
                {
                    myAX = value;
                    ChangedAX?.Invoke(this, new PropertyChangedEventArgs("AX"));
                }
            }
        }

        /// <summary>
        /// Returns one entry per warehouse and stock row for a product. In desktop mode, each
        /// warehouse with no stock row for the product still gets a placeholder entry, so the
        /// result always covers every warehouse that ListaAx returns.
        /// </summary>
        public async Task<ObservableCollection<classEstoque>> ListaEstoque(string StrCnn, int id_prod)
        {
            classWebEstoque w_web = new classWebEstoque();

            // In web mode the service result is returned as is, with no placeholders added and no
            // connection opened.
            if (SharedVariables.apps.VersaoWeb == true)
            {
                ListEstoque = new ObservableCollection<classEstoque>();
                ListEstoque = await w_web.SelectEstoque(id_prod);

                return ListEstoque;
            }


            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Created only after the connection opens. If Open throws, the method returns
                    // whatever ListEstoque held before the call.
                    ListEstoque = new ObservableCollection<classEstoque>();
                    // VersaoWeb is false on this path, so ListaAx also reads from the database. It
                    // uses its own connection and fills ListAx, which the loop below iterates.
                    await ListaAx(StrCnn);
                    foreach (classAlmoxarifado c in ListAx)
                    {
                        // One query per warehouse, joining stock, warehouse and product. It
                        // returns the product's stock row for that warehouse along with the
                        // warehouse description, which becomes the tip_estoque column.
                        string SQL = "SELECT e.id, e.id_prod, p.codigo, p.descricao, e.qtd, p.unid_uso, e.id_ax, ea.descricao AS tip_estoque FROM estoque e, estoque_almoxarifado ea, produto_cad p where e.id_ax = ea.id_ax and e.id_prod = p.id_prod and p.id_prod ='" + id_prod.ToString() + "' and e.id_ax = '" + c.id_ax.ToString() + "'";
                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        decimal qtd = 0;
                                        // A NULL quantity becomes 0. The text columns are read
                                        // with GetString and have no such guard, so a NULL there
                                        // throws and ends up in the catch block.
                                        if (ds1.IsDBNull(ds1.GetOrdinal("qtd")) == false) qtd = ds1.GetDecimal(ds1.GetOrdinal("qtd"));
                                        ListEstoque.Add(new classEstoque(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")), qtd, ds1.GetString(ds1.GetOrdinal("unid_uso")), ds1.GetInt32(ds1.GetOrdinal("id_ax")), ds1.GetString(ds1.GetOrdinal("tip_estoque")), "", 0, 0, false));
                                    }
                                }
                                else
                                {
                                    // Placeholder row with id 0 and quantity 0. For example, with
                                    // 3 warehouses and stock only in warehouse 2, the result has 3
                                    // entries, and the entries for warehouses 1 and 3 have id 0
                                    // and carry the warehouse's own id and description.
                                    ListEstoque.Add(new classEstoque(0, id_prod, "CODIGO", "DESCRIÇÃO", 0, "PC", c.id_ax, c.descricao, "", 0, 0, false));
                                }
                                ds1.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors that the helper recognises are left to it. Only the rest are emailed
                    // and shown. Either way, the partially filled list is returned below.
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectEstoque SelectEstoque()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaEstoque()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListEstoque;
        }
      
        /// <summary>
        /// Returns up to 1000 stock movements between two dates, newest first. A positive id_prod
        /// selects a single product. Otherwise, TermoDaBusca is matched against the product code or
        /// the start of the description.
        /// </summary>
        public async Task<ObservableCollection<class_hist_mov_estoque>> ListaHistoricoMovi(string StrCnn, int id_prod, string DataINI, string DataFIM, string TermoDaBusca)
        {
            // Reset before the mode check, so both the web and database paths start from an empty
            // list.
            ListHistorico = new ObservableCollection<class_hist_mov_estoque>();

            if (SharedVariables.apps.VersaoWeb == true)
            {
                classWebEstoque wEstoq = new classWebEstoque();
                ListHistorico = await wEstoq.ListaHistoricoMovi(id_prod.ToString(), DataINI, DataFIM, TermoDaBusca);

                return ListHistorico;
            }


            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // Picks the filter. Any id_prod of zero or below switches to the text search
                    // below.
                    if (id_prod > 0)
                    {
                        SQL = "select id_movimento, tipo_mov, a.sigla as almoxarifado, tipo_ajuste, " +
                             "e.id_prod, p.codigo, p.descricao, qtd, p.unid_uso, e.id_ax, por as detalhe, data_ajuste, u.nome " +
                                     " from estoque_movimentos e, usuarios u, produto_cad p, estoque_almoxarifado a where e.id_user = u.id " +
                                     "and e.id_prod = p.id_prod and e.id_ax = a.id_ax " +
                                     "and data_ajuste BETWEEN CAST(@DataINI AS timestamp) and CAST(@DataFIM AS timestamp) and e.id_prod ='" + id_prod.ToString() + "' order by id_movimento desc, e.id_ax asc Limit 1000";


                    }
                    else
                    {
                        // Text search: an exact match on codigo, or a description that starts with
                        // the term (LIKE with a trailing %). PostgreSQL's LIKE is case-sensitive.
                        SQL = "select id_movimento, tipo_mov, a.sigla as almoxarifado, tipo_ajuste, " +
                             "e.id_prod, p.codigo, p.descricao, qtd, p.unid_uso, e.id_ax, por as detalhe, data_ajuste, u.nome " +
                                     " from estoque_movimentos e, usuarios u, produto_cad p, estoque_almoxarifado a where e.id_user = u.id " +
                                     "and e.id_prod = p.id_prod and e.id_ax = a.id_ax and data_ajuste  BETWEEN CAST(@DataINI AS timestamp) and CAST(@DataFIM AS timestamp) and (p.codigo = @Termo or p.descricao like @TermoInicio) order by id_movimento desc, e.id_ax asc Limit 1000";


                    }



                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The dates are passed as strings and converted by CAST(... AS timestamp)
                        // in SQL. A null date becomes an empty string, which the cast rejects, and
                        // that error ends in the catch block.
                        Cmd1.Parameters.AddWithValue("DataINI", DataINI ?? "");
                        Cmd1.Parameters.AddWithValue("DataFIM", DataFIM ?? "");
                        Cmd1.Parameters.AddWithValue("Termo", TermoDaBusca ?? "");
                        // All four parameters are added whatever the query used. With a null
                        // TermoDaBusca, the C# concatenation gives just "%", so the description
                        // filter matches every description in the date range.
                        Cmd1.Parameters.AddWithValue("TermoInicio", TermoDaBusca + "%");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The quantity is read with GetDouble here, while the other
                                    // methods read quantities as decimal. detalhe comes from the
                                    // por column. Any NULL text column throws and is handled by
                                    // the catch block.
                                    ListHistorico.Add(new class_hist_mov_estoque(

                                        ds1.GetInt32(ds1.GetOrdinal("id_movimento")),
                                        ds1.GetString(ds1.GetOrdinal("tipo_mov")),
                                        ds1.GetString(ds1.GetOrdinal("almoxarifado")),
                                        ds1.GetString(ds1.GetOrdinal("tipo_ajuste")),

                                        ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetDouble(ds1.GetOrdinal("qtd")),
                                        ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_ax")),

                                        ds1.GetString(ds1.GetOrdinal("detalhe")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_ajuste")),
                                        ds1.GetString(ds1.GetOrdinal("nome"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same reporting as the other methods. After an error, ListHistorico keeps the
                    // rows read before the failure.
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectEstoque ListaHistoricoMovi()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaHistoricoMovi()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListHistorico;
        }

        /// <summary>
        /// Builds a valued stock list for one of four report modes named by Tipo. Quantities come
        /// from the product table, not from the per-warehouse stock table. The quantity column is
        /// chosen by ax_padrao, and the costs are that quantity times the unit costs.
        /// </summary>
        public ObservableCollection<classProdEstoqCusto> ListaProdEstoqCusto(string StrCnn, string Tipo)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Replaced only after Open succeeds. A failed connection returns the previous
                    // list, or null on the first call.
                    ListProdEstoqCusto = new ObservableCollection<classProdEstoqCusto>();
                    // Listed in the report as MP, PE, PA and RE: ax_padrao 1 to 4 choose
                    // qtd_estq_mp, _pe, _pa or _re. The outer query multiplies that quantity by
                    // each unit cost, so 10 units at custo_com_imp 2.5 gives 25. An ax_padrao
                    // outside 1 to 4 yields NULL for qtd and tipo, and the final CASE > 0 test
                    // drops such rows here.
                    if (Tipo.Equals("TodoEstoquePositivo"))
                    {
                        SQL = "select codigo, descricao, qtd, unid_uso, tipo, (qtd*custo_com_imp) as custo_com_imp, (qtd * custo_sem_imp) as custo_sem_imp " +
                              "from ( " +
                              "select p.codigo, p.descricao, " +
                              "CASE " +
                              "WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp " +
                              "WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe " +
                              "WHEN(p.ax_padrao = 3) THEN p.qtd_estq_pa " +
                              "WHEN(p.ax_padrao = 4) THEN p.qtd_estq_re " +
                              "END as qtd, p.unid_uso, " +
                              "CASE " +
                              "WHEN(p.ax_padrao = 1) THEN 'MP' " +
                              "WHEN(p.ax_padrao = 2) THEN 'PE' " +
                              "WHEN(p.ax_padrao = 3) THEN 'PA' " +
                              "WHEN(p.ax_padrao = 4) THEN 'RE' " +
                              "END as tipo, " +
                              "p.custo_com_imp, p.custo_sem_imp " +
                              "from produto_cad p " +
                              "where p.id_grupo > 0 and p.situacao = 'A' and p.soma_estoque = TRUE and " +
                              "CASE " +
                              "WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp " +
                              "WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe " +
                              "WHEN(p.ax_padrao = 3) THEN p.qtd_estq_pa " +
                              "WHEN(p.ax_padrao = 4) THEN p.qtd_estq_re " +
                              "END > 0 " +
                              "order by tipo, p.codigo) a ";
                    }
                    // The same projection as above, but it keeps zero and negative balances. Only
                    // active products (situacao 'A') with soma_estoque set are included.
                    if (Tipo.Equals("TodoEstoque"))
                    {
                        SQL = "select codigo, descricao, qtd, unid_uso, tipo, (qtd*custo_com_imp) as custo_com_imp, (qtd * custo_sem_imp) as custo_sem_imp " +
                              "from ( " +
                              "select p.codigo, p.descricao, " +
                              "CASE " +
                              "WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp " +
                              "WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe " +
                              "WHEN(p.ax_padrao = 3) THEN p.qtd_estq_pa " +
                              "WHEN(p.ax_padrao = 4) THEN p.qtd_estq_re " +
                              "END as qtd, p.unid_uso, " +
                              "CASE " +
                              "WHEN(p.ax_padrao = 1) THEN 'MP' " +
                              "WHEN(p.ax_padrao = 2) THEN 'PE' " +
                              "WHEN(p.ax_padrao = 3) THEN 'PA' " +
                              "WHEN(p.ax_padrao = 4) THEN 'RE' " +
                              "END as tipo, " +
                              "p.custo_com_imp, p.custo_sem_imp " +
                              "from produto_cad p " +
                              "where p.id_grupo > 0 and p.situacao = 'A' and p.soma_estoque = TRUE order by tipo, p.codigo) a ";
                    }
                    // Drops the situacao and soma_estoque filters, keeping every product with
                    // id_grupo > 0. This branch belongs to the if/else if pair with
                    // ApenasMateriaPrima, separate from the two independent ifs above.
                    if (Tipo.Equals("TodosCadastrado"))
                    {
                        SQL = "select codigo, descricao, qtd, unid_uso, tipo, (qtd * custo_com_imp) as custo_com_imp, (qtd * custo_sem_imp) as custo_sem_imp " +
                              "from ( " +
                              "select p.codigo, p.descricao, " +
                              "CASE " +
                              "WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp " +
                              "WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe " +
                              "WHEN(p.ax_padrao = 3) THEN p.qtd_estq_pa " +
                              "WHEN(p.ax_padrao = 4) THEN p.qtd_estq_re " +
                              "END as qtd, p.unid_uso, " +
                              "CASE " +
                              "WHEN(p.ax_padrao = 1) THEN 'MP' " +
                              "WHEN(p.ax_padrao = 2) THEN 'PE' " +
                              "WHEN(p.ax_padrao = 3) THEN 'PA' " +
                              "WHEN(p.ax_padrao = 4) THEN 'RE' " +
                              "END as tipo, " +
                              "p.custo_com_imp, p.custo_sem_imp " +
                              "from produto_cad p " +
                              "where p.id_grupo > 0  order by tipo, p.codigo) a ";
                    }
                    else if (Tipo.Equals("ApenasMateriaPrima"))
                    {
                        // Raw material only: reads qtd_estq_mp directly for products whose default
                        // ax_padrao is 1. Tipo is fixed to 'MP' and the rows are ordered by code.
                        SQL = "select p.codigo, p.descricao, p.qtd_estq_mp as qtd, p.unid_uso, 'MP' as tipo, (p.qtd_estq_mp * custo_com_imp) as custo_com_imp, (p.qtd_estq_mp * p.custo_sem_imp) as custo_sem_imp " +
                              "from produto_cad p " +
                              "where p.id_grupo > 0 and p.situacao = 'A' and p.soma_estoque = TRUE and p.ax_padrao = 1 " +
                              "order by p.codigo, p.descricao";

                    }
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal qtd = 0;
                                    decimal custo_completo = 0;
                                    decimal custo_ipi = 0;
                                    string tipo = "";
                                    // Each value that may be NULL (qty, tipo and both cost
                                    // products) falls back to 0 or "". This is needed because a
                                    // NULL quantity from an out-of-range ax_padrao makes both cost
                                    // products NULL as well.
                                    if (ds1.IsDBNull(ds1.GetOrdinal("qtd")) == false) qtd = ds1.GetDecimal(ds1.GetOrdinal("qtd"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("tipo")) == false) tipo = ds1.GetString(ds1.GetOrdinal("tipo"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("custo_com_imp")) == false) custo_completo = ds1.GetDecimal(ds1.GetOrdinal("custo_com_imp"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("custo_sem_imp")) == false) custo_ipi = ds1.GetDecimal(ds1.GetOrdinal("custo_sem_imp"));

                                    // custo_sem_imp is stored in the local named custo_ipi and
                                    // passed as the last constructor argument. custo_com_imp goes
                                    // in as custo_completo.
                                    ListProdEstoqCusto.Add(new classProdEstoqCusto(
                                        ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        qtd,
                                        ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        tipo, custo_completo, custo_ipi));
                                }
                            }
                            ds1.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure leaves the rows read so far in ListProdEstoqCusto, and that
                    // partial list is returned.
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectEstoque ListaProdEstoqCusto()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaProdEstoqCusto()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                }
            }


            return ListProdEstoqCusto;
        }

        /// <summary>
        /// Lists active products that count toward stock (soma_estoque), with their sale price and
        /// a single quantity. The Tipo argument plays no part in the query.
        /// </summary>
        public ObservableCollection<classProdEstoqVenda> BuscaEstoqVenda(string StrCnn, string Tipo)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    ListProdEstoqVenda = new ObservableCollection<classProdEstoqVenda>();
                    // Only the MP and PA quantity columns are fetched, because the loop picks
                    // between just these two.
                    SQL = "select p.codigo, p.descricao, p.qtd_estq_mp, p.qtd_estq_pa, p.unid_uso,  valor_venda, ax_padrao " +
                                   "from produto_cad p " +
                                   "where p.id_grupo > 0 and p.situacao = 'A' and p.soma_estoque = TRUE order by p.codigo, p.descricao";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal qtd = 0;
                                    decimal venda = 0;
                                    // ax_padrao 3 uses qtd_estq_pa. Every other value, including 2
                                    // or 4, falls back to qtd_estq_mp. These quantities are read
                                    // without a NULL check, so a NULL throws and ends the listing
                                    // in the catch block.
                                    if(ds1.GetInt32(ds1.GetOrdinal("ax_padrao")) == 3) qtd = ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pa"));
                                    else qtd = ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_mp"));
                                    
                                    // A product without a sale price is listed at 0 rather than
                                    // skipped.
                                    if (ds1.IsDBNull(ds1.GetOrdinal("valor_venda")) == false) venda = ds1.GetDecimal(ds1.GetOrdinal("valor_venda"));

                                    ListProdEstoqVenda.Add(new classProdEstoqVenda(
                                        ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        qtd,
                                        ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        venda));
                                }
                            }
                            ds1.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectEstoque BuscaEstoqVenda()", ex.ToString());
                        MessageBox.Show("SelectEstoque BuscaEstoqVenda()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                }
            }


            return ListProdEstoqVenda;
        }

        /// <summary>
        /// Returns the raw stock rows of one warehouse whose quantity is not zero. Only the ids and
        /// the quantity are filled in. Code, description, unit and warehouse name are left empty,
        /// so callers needing them must look them up.
        /// </summary>
        public ObservableCollection<classEstoque> ListaEstoquePorAx(string StrCnn, int id_ax)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Overwrites the same ListEstoque that ListaEstoque fills.
                    ListEstoque = new ObservableCollection<classEstoque>();

                    // Negative balances pass the qtd <> 0 filter, and only exact zeros are left
                    // out.
                    string SQL = "SELECT * FROM estoque where id_ax ='" + id_ax.ToString() + "' and qtd <> 0";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal qtd = 0;
                                    if (ds1.IsDBNull(ds1.GetOrdinal("qtd")) == false) qtd = ds1.GetDecimal(ds1.GetOrdinal("qtd"));
                                    // The trailing arguments ("", 0, 0, false) are the same fixed
                                    // values ListaEstoque passes for every row.
                                    ListEstoque.Add(new classEstoque(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")), "", "", qtd, "", ds1.GetInt32(ds1.GetOrdinal("id_ax")), "", "", 0, 0, false));
                                }
                            }
                            ds1.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectEstoque ListaEstoquePorAx()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaEstoquePorAx()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            // Returns the list as it was when the loop stopped, or the earlier ListEstoque if the
            // connection failed to open.
            return ListEstoque;
        }

        /// <summary>
        /// Loads all warehouses ordered by description, with their permi_alterar flag. ListaEstoque
        /// depends on this method to know which warehouses to report.
        /// </summary>
        public async Task<ObservableCollection<classAlmoxarifado>> ListaAx(string StrCnn)
        {
            classWebAlmoxarifados w_webAx = new classWebAlmoxarifados();
                 
            // The web path calls the service's ListaEstoque, which returns the warehouse
            // collection that is stored in ListAx.
            if (SharedVariables.apps.VersaoWeb == true)
            {
                ListAx = new ObservableCollection<classAlmoxarifado>();
                ListAx = await w_webAx.ListaEstoque();
                
                return ListAx;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "SELECT id_ax, descricao, permi_alterar from estoque_almoxarifado order by descricao";
                    // Created after Open. If the connection fails, ListAx keeps its previous
                    // value, which is null before any successful call, and ListaEstoque then
                    // iterates that value.
                    ListAx = new ObservableCollection<classAlmoxarifado>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // permi_alterar is read with GetBoolean without a NULL check,
                                    // so a NULL flag ends the load in the catch block with the
                                    // warehouses read up to that point.
                                    ListAx.Add(new classAlmoxarifado(ds1.GetInt32(ds1.GetOrdinal("id_ax")), ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetBoolean(ds1.GetOrdinal("permi_alterar"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectEstoque ListaAx()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaAx()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            return ListAx;
        }

        /// <summary>
        /// Lists stock reservations whose product description contains textBusca or whose code
        /// starts with it. Each reservation gets a source label worked out from the document ids it
        /// carries.
        /// </summary>
        public async Task<ObservableCollection<classEstoqReservado>> ListaEstoqueReservado(string StrCnn, string textBusca)
        {
            // Reset before the mode check, so both paths start from an empty list.
            ListEstoqReservado = new ObservableCollection<classEstoqReservado>();
            if (SharedVariables.apps.VersaoWeb == true)
            {
                classWebEstoque w_web = new classWebEstoque();
                ListEstoqReservado = await w_web.SelectEstoqueReservadoTela(textBusca);

                return ListEstoqReservado;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Joins the reservation, the product and the reserving user. Reservations
                    // whose user or product no longer exists drop out of the result.
                    string SQL = "select r.id, r.id_prod,p.codigo, p.descricao, r.id_user, u.nome, r.id_pedido, r.qtd, p.unid_uso, r.id_nfe, r.id_nfse, r.id_nf_prod, p.ax_padrao " +
                                 "from estoque_prod_reservado r, produto_cad p, usuarios u " +
                                 "where r.id_prod = p.id_prod and u.id = r.id_user and (p.descricao like @BuscaContem or p.codigo like @BuscaInicio) order by p.codigo, p.desc_reduzida; ";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The description is matched anywhere and the code only from the start. A
                        // null textBusca becomes "%" in both patterns, which lists every
                        // reservation.
                        Cmd1.Parameters.AddWithValue("BuscaContem", "%" + textBusca + "%");
                        Cmd1.Parameters.AddWithValue("BuscaInicio", textBusca + "%");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Missing document ids become 0, and the label starts as
                                    // MANUAL.
                                    string Tipo = "MANUAL";
                                    int id_nfe = 0, id_nfse = 0, id_nf_prod = 0, id_pedido = 0;
                                    if (ds1.IsDBNull(ds1.GetOrdinal("id_nfe")) == false) id_nfe = ds1.GetInt32(ds1.GetOrdinal("id_nfe"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("id_nfse")) == false) id_nfse = ds1.GetInt32(ds1.GetOrdinal("id_nfse"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("id_nf_prod")) == false) id_nf_prod = ds1.GetInt32(ds1.GetOrdinal("id_nf_prod"));
                                    if (ds1.IsDBNull(ds1.GetOrdinal("id_pedido")) == false) id_pedido = ds1.GetInt32(ds1.GetOrdinal("id_pedido"));
                                    // Order matters: the pedido check runs last, so a reservation
                                    // with both id_nfe 12 and id_pedido 7 is labelled ORDEM.
                                    // id_nfse and id_nf_prod are passed through but never change
                                    // the label.
                                    if (id_nfe > 0) Tipo = "NFE";
                                    if (id_pedido > 0) Tipo = "ORDEM";
                                    ListEstoqReservado.Add(new classEstoqReservado(Tipo,
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                        ds1.GetString(ds1.GetOrdinal("nome")),
                                        id_pedido,
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                        ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        id_nfe,
                                        id_nfse,
                                        id_nf_prod,
                                        ds1.GetInt32(ds1.GetOrdinal("ax_padrao"))

                                        ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectEstoque ListaEstoqueReservado()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaEstoqueReservado()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            return ListEstoqReservado;
        }

        /// <summary>
        /// Returns the highest reservation id, or 0 when the table is empty or the query fails. In
        /// web mode the service's value is returned instead.
        /// </summary>
        public async Task<int> SelectMaxID(string StrCnn)
        {
            int id = 0;
            classWebEstoque w_web = new classWebEstoque();
            if (SharedVariables.apps.VersaoWeb == true)
            {
                return await w_web.SelectMaxID();
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // max(id) always yields one row. On an empty table that row is NULL, which the
                    // check below turns into 0.
                    string SQL = "SELECT max(id) as id from estoque_prod_reservado";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (ds1.IsDBNull(ds1.GetOrdinal("id")) == false) id = ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectEstoque SelectMaxID()", ex.ToString());
                        MessageBox.Show("SelectEstoque SelectMaxID()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    // Reset so callers get 0 rather than a value read before the error.
                    id = 0;
                }
            }

            return id;
        }

        /// <summary>
        /// Reports whether a product appears in production orders at phase 3 (fase_pcp = 3). If it
        /// does, it shows the order numbers with a warning chosen by the user's PDG_ESTOQUE
        /// permission. There is no await in the body, so the whole check, message box included,
        /// finishes before the returned task does.
        /// </summary>
        public async Task<bool> EstaEmUsoOrdem(string StrCnn, int id_prod)
        {
            List<string> ListaOrdem = new List<string>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {                 
                    Conex1.Open();
                    // Two sources joined with UNION ALL: order items not cancelled and with fase <
                    // 4, and demand rows not cancelled with qtd > 0. An order matching both, or
                    // with several matching rows, appears more than once.
                    string SQL = "select pc.id_pedido from pedido_cliente pc, pedido_prod_cliente p where pc.id_pedido = p.id_pedido and pc.fase_pcp = 3 and p.cancelado_ordem = false and p.cancelado_pedido = false and p.id_prod = '" + id_prod.ToString() + "' and p.fase < 4 " +
                        "UNION ALL select pc.id_pedido from pedido_cliente pc, produto_demanda p where pc.id_pedido = p.id_pedido and pc.fase_pcp = 3 and p.cancelado = false and p.qtd > 0 and p.id_prod = '" + id_prod.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListaOrdem.Add(ds1.GetInt32(ds1.GetOrdinal("id_pedido")).ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectEstoque EstaEmUsoOrdem()", ex.ToString());
                        MessageBox.Show("SelectEstoque EstaEmUsoOrdem()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // A query error leaves the list empty, which reads as "not in use" and returns false.
            if (ListaOrdem.Count > 0)
            {
               string msg = "";
               // Every PDG_ESTOQUE entry overwrites msg, so the last one in uPermissaoTelas
               // decides the text. permissao false gives the text saying the stock cannot be
               // adjusted, and true gives the caution text.
               foreach( PermissaoTelas a in SharedList.appl.uPermissaoTelas)
               {
                    if (a.cod_tela.Equals("PDG_ESTOQUE") && a.permissao == false) msg = "Este Produto está sendo usado nas seguintes Ordem de Produção e não pode ser Ajustado seu estoque. Após finalizar as ordem que estão abertas você pode ajustar seu estoque.\r\n\r\n";
                    else if (a.cod_tela.Equals("PDG_ESTOQUE") && a.permissao == true) msg = "Este Produto está sendo usado nas seguintes Ordem de Produção. Altere com cuidado!\r\n\r\n";
               }

                // With no PDG_ESTOQUE entry at all, the caution text is used.
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "Este Produto está sendo usado nas seguintes Ordem de Produção. Altere com cuidado!\r\n\r\n";
                }

                // One line per row returned. With the duplicates from UNION ALL, an order such as
                // 15 can be listed twice.
                foreach (string a in ListaOrdem) msg = msg + "Ordem Produção Nº " + a + "\r\n";
                MessageBox.Show(msg, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                // Returns true whether the user has the permission or not. Only the message text
                // differs, so blocking the adjustment is up to the caller.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same flow as EstaEmUsoOrdem, but for NFe documents with status 'D' that contain the
        /// product. The dialog lists their num_nfe values.
        /// </summary>
        public async Task<bool> EstaEmUsoNFe(string StrCnn, int id_prod)
        {
            List<string> ListaNFe = new List<string>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // One row per matching NFe item line, so an NFe that lists the product twice
                    // shows its number twice.
                    string SQL = "select n.num_nfe from nfe_cabecalho n, nfe_produtos p where n.id = p.id_nfe and n.status = 'D' and p.id_prod = '" + id_prod.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                   
                                        // num_nfe is read as an integer. A NULL or non-integer
                                        // column throws and is handled by the catch block, leaving
                                        // the list as it was.
                                        ListaNFe.Add(ds1.GetInt32(ds1.GetOrdinal("num_nfe")).ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectEstoque EstaEmUsoNFe()", ex.ToString());
                        MessageBox.Show("SelectEstoque EstaEmUsoNFe()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // An empty list, including after a query error, skips the dialog and returns false.
            if (ListaNFe.Count > 0)
            {
                string msg = "";
                // As in EstaEmUsoOrdem, the last PDG_ESTOQUE entry decides between the blocking
                // text and the caution text.
                foreach (PermissaoTelas a in SharedList.appl.uPermissaoTelas)
                {
                    if (a.cod_tela.Equals("PDG_ESTOQUE") && a.permissao == false) msg = "Este Produto está sendo usado nas seguintes NFe, e não pode ser Ajustado seu estoque. Após finalizar as NFs que estão abertas você pode ajustar seu estoque.\r\n\r\n";
                    else if (a.cod_tela.Equals("PDG_ESTOQUE") && a.permissao == true) msg = "Este Produto está sendo usado nas seguintes NFe. Altere com cuidado!\r\n\r\n";
                }

                if (string.IsNullOrEmpty(msg))
                {
                    msg = "Este Produto está sendo usado nas seguintes NFe. Altere com cuidado!\r\n\r\n";
                }
                foreach (string a in ListaNFe) msg = msg + "NFe Nº " + a + "\r\n";
                MessageBox.Show(msg, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                // true means "in use" only. The permission affects the wording, not the return
                // value.
                return true;
            }
            return false;
        }


    }
}
