/*
 * Reads stock data for the desktop screens: product quantities per warehouse, movement history,
 * stock valued at cost, reserved stock, the warehouse list, and whether a product is tied to open
 * production orders or NFe. When apps.VersaoWeb is set, the async methods hand the request to a
 * web-service client and return its result without touching the database. Otherwise they open an
 * Npgsql connection from StrCnn, run their query, and fill a public collection on this instance,
 * which they also return. Each call replaces the collection a caller may still hold or be bound
 * to. ListaEstoque calls ListaAx first and then reads the ListAx it fills.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Npgsql;
using System.Collections.ObjectModel;
using ViewModel;
using ViewModel.Email;
using ViewModel.ClassWebServiceRestFull;
using SharedVariables;
using SharedList;

namespace Selects
{
    public class SelectEstoque
    {
        /// <summary>
        /// Used only in the catch blocks, to send the exception text together with the method
        /// label.
        /// </summary>
        private EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Each catch block passes the full exception text to MessagemErrosPostgres. Only when it
        /// returns false is the error emailed and shown; when it returns true, nothing more happens
        /// here.
        /// </summary>
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Shared by ListaEstoque and ListaEstoquePorAx. Each one assigns a new collection, so
        /// whichever ran last owns this property.
        /// </summary>
        public ObservableCollection<classEstoque> ListEstoque { get; set; }

        public ObservableCollection<classEstoqReservado> ListEstoqReservado { get; set; }

        /// <summary>
        /// Backing field for AX. Only the AX setter writes it.
        /// </summary>
        private ObservableCollection<classAlmoxarifado> myAX;
        /// <summary>
        /// Filled by ListaAx. ListaEstoque iterates it to build one query per warehouse.
        /// </summary>
        public ObservableCollection<classAlmoxarifado> ListAx { get; set; }
        /// <summary>
        /// The setter compares references. ChangedAX is raised only when a different collection
        /// instance is assigned; adding or removing items in the current one raises nothing.
        /// </summary>
        public ObservableCollection<classAlmoxarifado> AX
        {
            get { return myAX; }
            set
            {
                if (value != myAX)
                {
                    myAX = value;
                    OnPropertyChangedAx();
                }
            }
        }
        public ObservableCollection<classProdEstoqCusto> ListProdEstoqCusto { get; set; }
        public ObservableCollection<class_hist_mov_estoque> ListHistorico { get; set; }

        /// <summary>
        /// The class does not declare INotifyPropertyChanged, so a listener has to subscribe to
        /// this event directly to learn that AX changed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler ChangedAX;
        void OnPropertyChangedAx()
        {
            // The event args carry the name "AX", so a handler can tell which property changed.
            ChangedAX?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("AX"));
        }

        #region ESTOQUE
        /// <summary>
        /// Returns the stock of one product for each warehouse in ListAx. A warehouse with no row
        /// for the product still gets a placeholder entry. For example, with three warehouses and
        /// stock stored only in the second, the result has three items, two of them placeholders
        /// with id 0 and quantity 0.
        /// </summary>
        public async Task<ObservableCollection<classEstoque>> ListaEstoque(string StrCnn, int id_prod)
        {
            var w_web = new classWebEstoque();
            // The web path returns the service's list as it is. It does not call ListaAx and does
            // not add placeholders per warehouse.
            if (apps.VersaoWeb)
            {
                ListEstoque = new ObservableCollection<classEstoque>();
                ListEstoque = await w_web.SelectEstoque(id_prod);
                return ListEstoque;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    // If Open throws, ListEstoque is not reset. The method then returns whatever
                    // the previous call left in it.
                    Conex1.Open();
                    ListEstoque = new ObservableCollection<classEstoque>();

                    // ListaAx opens its own connection and refills ListAx before the loop. If it
                    // fails before creating its collection, ListAx keeps its earlier value. When
                    // that value is null, the foreach throws and the catch block below handles it.
                    await ListaAx(StrCnn);

                    foreach(var c in ListAx)
                    {
                        // Runs one query per warehouse, joining stock, warehouse and product.
                        // id_prod and id_ax are written into the text as quoted literals instead
                        // of parameters.
                        string SQL = "SELECT e.id, e.id_prod, p.codigo, p.descricao, e.qtd, p.unid_uso, e.id_ax, ea.descricao AS tip_estoque FROM estoque e, estoque_almoxarifado ea, produto_cad p where e.id_ax = ea.id_ax and e.id_prod = p.id_prod and p.id_prod ='" +
                        id_prod + "' and e.id_ax = '" + c.id_ax + "'";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            // This reader sits outside a using block, so it is closed explicitly
                            // below. The connection can serve only one open reader, so the next
                            // warehouse's command needs this one closed first.
                            NpgsqlDataReader ds1 = Cmd1.ExecuteReader();
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal qtd = 0;
                                    // A NULL quantity is read as 0. The other columns are read
                                    // without NULL checks.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd"))) qtd = ds1.GetDecimal(ds1.GetOrdinal("qtd"));
                                    // The last four arguments are fixed defaults: an empty string,
                                    // two zero decimals and false. This query does not supply
                                    // them.
                                    ListEstoque.Add(new classEstoque(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")), qtd, ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_ax")), ds1.GetString(ds1.GetOrdinal("tip_estoque")), "", 0.00m, 0.00m, false));
                                }
                            }
                            else
                            {
                                // Placeholder for a warehouse with no stock row. It keeps the real
                                // id_prod and the warehouse's id and description but uses dummy
                                // code, description and unit, with quantity 0.
                                ListEstoque.Add(new classEstoque(0, id_prod, "CODIGO", "DESCRIÇÃO", 0.00m, "PC",
                                    c.id_ax, c.descricao, "", 0.00m, 0.00m, false));
                            }
                            ds1.Close();
                        }
                    }
                   
                }
                catch (Exception ex)
                {
                    // When the error is shown, the method still returns the rows gathered before
                    // the exception.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEstoque SelectEstoque()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaEstoque()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }

            }
            return ListEstoque;
        }

        /// <summary>
        /// Lists up to 1000 stock movements in a date range, newest id_movimento first. A positive
        /// id_prod filters by product. Otherwise TermoDaBusca must equal the product code exactly
        /// or be a prefix of its description.
        /// </summary>
        public async Task<ObservableCollection<class_hist_mov_estoque>> ListaHistoricoMovi(string StrCnn, int id_prod, string DataINI, string DataFIM, string TermoDaBusca)
        {
            // Reset before the web check, so both paths start from an empty list. A database
            // failure returns an empty or partial list.
            ListHistorico = new ObservableCollection<class_hist_mov_estoque>();
            if (apps.VersaoWeb)
            {
                var wEstoq = new classWebEstoque();
                ListHistorico = await wEstoq.ListaHistoricoMovi(id_prod.ToString(), DataINI, DataFIM, TermoDaBusca);
                return ListHistorico;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The product filter is a quoted literal in the text. In this branch
                    // TermoDaBusca is ignored.
                    if (id_prod > 0)
                    {
                        SQL = "select id_movimento, tipo_mov, a.sigla as almoxarifado, tipo_ajuste, e.id_prod, p.codigo, p.descricao, qtd, p.unid_uso, e.id_ax, por as detalhe, data_ajuste, u.nome from estoque_movimentos e, usuarios u, produto_cad p, estoque_almoxarifado a where e.id_user = u.id and e.id_prod = p.id_prod and e.id_ax = a.id_ax and data_ajuste BETWEEN CAST(@DataINI AS timestamp) and CAST(@DataFIM AS timestamp) and e.id_prod ='" + id_prod + "' order by id_movimento desc, e.id_ax asc Limit 1000";
                    }
                    else
                    {
                        // Search mode for id_prod of zero or less. It matches p.codigo exactly or
                        // p.descricao by prefix, with the same date range and limit.
                        SQL = "select id_movimento, tipo_mov, a.sigla as almoxarifado, tipo_ajuste, e.id_prod, p.codigo, p.descricao, qtd, p.unid_uso, e.id_ax, por as detalhe, data_ajuste, u.nome from estoque_movimentos e, usuarios u, produto_cad p, estoque_almoxarifado a where e.id_user = u.id and e.id_prod = p.id_prod and e.id_ax = a.id_ax and data_ajuste  BETWEEN CAST(@DataINI AS timestamp) and CAST(@DataFIM AS timestamp) and (p.codigo = @Termo or p.descricao like @TermoLike) order by id_movimento desc, e.id_ax asc Limit 1000";
                    }

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Both dates travel as text and are cast to timestamp inside the SQL, so
                        // they must be text that PostgreSQL parses, such as yyyy-MM-dd. A null
                        // date becomes an empty string.
                        Cmd1.Parameters.AddWithValue("@DataINI", DataINI ?? "");
                        Cmd1.Parameters.AddWithValue("@DataFIM", DataFIM ?? "");
                        if (id_prod <= 0)
                        {
                            // The two search parameters are added only in search mode, matching
                            // the placeholders in that branch. For example, "ABC" gives codigo =
                            // 'ABC' or descricao like 'ABC%'. A null term gives "" and "%", so
                            // every description in the date range matches.
                            Cmd1.Parameters.AddWithValue("@Termo", TermoDaBusca ?? "");
                            Cmd1.Parameters.AddWithValue("@TermoLike", TermoDaBusca + "%");
                        }

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Nothing here checks for NULL. A NULL in any read column
                                    // makes its Get call throw, which ends the loop in the catch
                                    // block with the rows read so far. Here qtd is read as a
                                    // double, while the other methods read it as a decimal.
                                    ListHistorico.Add(new class_hist_mov_estoque(ds1.GetInt32(ds1.GetOrdinal("id_movimento")), ds1.GetString(ds1.GetOrdinal("tipo_mov")), 
                                        ds1.GetString(ds1.GetOrdinal("almoxarifado")), ds1.GetString(ds1.GetOrdinal("tipo_ajuste")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetDouble(ds1.GetOrdinal("qtd")), 
                                        ds1.GetString(ds1.GetOrdinal("unid_uso")), ds1.GetInt32(ds1.GetOrdinal("id_ax")), 
                                        ds1.GetString(ds1.GetOrdinal("detalhe")), ds1.GetDateTime(ds1.GetOrdinal("data_ajuste")), ds1.GetString(ds1.GetOrdinal("nome"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEstoque ListaHistoricoMovi()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaHistoricoMovi()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListHistorico;
        }

        /// <summary>
        /// Synchronous, with no web path. It returns product stock valued at cost for the report
        /// chosen by Tipo. The quantity comes from the column for the product's default warehouse:
        /// ax_padrao 1 to 4 maps to qtd_estq_mp, pe, pa or re, labeled MP, PE, PA or RE. Both cost
        /// columns are multiplied by that quantity. For example, ax_padrao 3 with qtd_estq_pa 10
        /// and custo_com_imp 2.50 gives tipo PA, qtd 10 and custo_com_imp 25.00.
        /// </summary>
        public ObservableCollection<classProdEstoqCusto> ListaProdEstoqCusto(string StrCnn, string Tipo)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Reset only after Open succeeds. If the connection fails, the previous call's
                    // list is returned.
                    ListProdEstoqCusto = new ObservableCollection<classProdEstoqCusto>();

                    // A null Tipo throws here and goes to the catch block. This option keeps
                    // active products in a group with soma_estoque set and a positive
                    // default-warehouse quantity.
                    if (Tipo.Equals("TodoEstoquePositivo"))
                    {
                        SQL = "select codigo, descricao, qtd, unid_uso, tipo, (qtd*custo_com_imp) as custo_com_imp, (qtd * custo_sem_imp) as custo_sem_imp from ( select p.codigo, p.descricao, CASE WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe WHEN(p.ax_padrao = 3) THEN p.qtd_estq_pa WHEN(p.ax_padrao = 4) THEN p.qtd_estq_re END as qtd, p.unid_uso, CASE WHEN(p.ax_padrao = 1) THEN 'MP' WHEN(p.ax_padrao = 2) THEN 'PE' WHEN(p.ax_padrao = 3) THEN 'PA' WHEN(p.ax_padrao = 4) THEN 'RE' END as tipo, p.custo_com_imp, p.custo_sem_imp from produto_cad p where p.id_grupo > 0 and p.situacao = 'A' and p.soma_estoque = TRUE and CASE WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe WHEN(p.ax_padrao = 3) THEN p.qtd_estq_pa WHEN(p.ax_padrao = 4) THEN p.qtd_estq_re END > 0 order by tipo, p.codigo) a ";
                    }

                    // Same filters as the positive-stock option, without the quantity > 0
                    // condition. Zero and negative quantities are included.
                    if (Tipo.Equals("TodoEstoque"))
                    {
                        SQL = "select codigo, descricao, qtd, unid_uso, tipo, (qtd*custo_com_imp) as custo_com_imp, (qtd * custo_sem_imp) as custo_sem_imp from ( select p.codigo, p.descricao, CASE WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe WHEN(p.ax_padrao = 3) THEN p.qtd_estq_pa WHEN(p.ax_padrao = 4) THEN p.qtd_estq_re END as qtd, p.unid_uso, CASE WHEN(p.ax_padrao = 1) THEN 'MP' WHEN(p.ax_padrao = 2) THEN 'PE' WHEN(p.ax_padrao = 3) THEN 'PA' WHEN(p.ax_padrao = 4) THEN 'RE' END as tipo, p.custo_com_imp, p.custo_sem_imp from produto_cad p where p.id_grupo > 0 and p.situacao = 'A' and p.soma_estoque = TRUE order by tipo, p.codigo) a ";
                    }

                    // Filters only on id_grupo > 0, so inactive products and those with
                    // soma_estoque off are listed too. Because Tipo can equal only one of these
                    // strings, at most one branch sets SQL.
                    if (Tipo.Equals("TodosCadastrado"))
                    {
                        SQL = "select codigo, descricao, qtd, unid_uso, tipo, (qtd * custo_com_imp) as custo_com_imp, (qtd * custo_sem_imp) as custo_sem_imp from ( select p.codigo, p.descricao, CASE WHEN(p.ax_padrao = 1) THEN p.qtd_estq_mp WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe WHEN(p.ax_padrao = 3) THEN p.qtd_estq_pa WHEN(p.ax_padrao = 4) THEN p.qtd_estq_re END as qtd, p.unid_uso, CASE WHEN(p.ax_padrao = 1) THEN 'MP' WHEN(p.ax_padrao = 2) THEN 'PE' WHEN(p.ax_padrao = 3) THEN 'PA' WHEN(p.ax_padrao = 4) THEN 'RE' END as tipo, p.custo_com_imp, p.custo_sem_imp from produto_cad p where p.id_grupo > 0  order by tipo, p.codigo) a ";
                    }
                    else if(Tipo.Equals("ApenasMateriaPrima"))
                    {
                        // Covers only products whose default warehouse is 1. It reads qtd_estq_mp
                        // directly, labels every row MP and sorts by code, then description.
                        SQL = "select p.codigo, p.descricao, p.qtd_estq_mp as qtd, p.unid_uso, 'MP' as tipo, (p.qtd_estq_mp * custo_com_imp) as custo_com_imp, (p.qtd_estq_mp * p.custo_sem_imp) as custo_sem_imp from produto_cad p where p.id_grupo > 0 and p.situacao = 'A' and p.soma_estoque = TRUE and p.ax_padrao = 1 order by p.codigo, p.descricao";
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
                                    decimal custo_com_imp = 0;
                                    decimal custo_sem_imp = 0;
                                    string tipo = "";

                                    // An ax_padrao outside 1 to 4 leaves qtd and tipo NULL in the
                                    // SQL. They arrive here as 0 and "", and NULL costs also
                                    // become 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd"))) qtd = ds1.GetDecimal(ds1.GetOrdinal("qtd"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo"))) tipo = ds1.GetString(ds1.GetOrdinal("tipo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("custo_com_imp"))) custo_com_imp = ds1.GetDecimal(ds1.GetOrdinal("custo_com_imp"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("custo_sem_imp"))) custo_sem_imp = ds1.GetDecimal(ds1.GetOrdinal("custo_sem_imp"));

                                    // codigo, descricao and unid_uso are read without NULL checks,
                                    // so a NULL there throws into the catch block.
                                    ListProdEstoqCusto.Add(new classProdEstoqCusto(ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")), 
                                        qtd, ds1.GetString(ds1.GetOrdinal("unid_uso")), tipo, custo_com_imp, custo_sem_imp));
                                }
                            }
                            ds1.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEstoque ListaProdEstoqCusto()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaProdEstoqCusto()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListProdEstoqCusto;
        }

        /// <summary>
        /// Synchronous, with no web path. It returns the raw stock rows of one warehouse whose
        /// quantity is not zero, so negative quantities are included. Only id, id_prod, qtd and
        /// id_ax are filled; the text fields stay empty. This replaces ListEstoque, the same list
        /// ListaEstoque fills.
        /// </summary>
        public ObservableCollection<classEstoque> ListaEstoquePorAx(string StrCnn, int id_ax)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    ListEstoque = new ObservableCollection<classEstoque>();
                    // SELECT * still reads columns by name below, so the estoque table must have
                    // id, id_prod, qtd and id_ax.
                    string SQL = "SELECT * FROM estoque where id_ax ='" + id_ax + "' and qtd <> 0";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal qtd = 0;
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd"))) qtd = ds1.GetDecimal(ds1.GetOrdinal("qtd"));
                                    ListEstoque.Add(new classEstoque(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")), "", "", qtd, "",
                                        ds1.GetInt32(ds1.GetOrdinal("id_ax")), "", "", 0.00m, 0.00m, false));
                                }
                            }
                            ds1.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEstoque ListaEstoquePorAx()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaEstoquePorAx()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListEstoque;
        }

        /// <summary>
        /// Loads every warehouse, ordered by description. ListaEstoque calls it to decide which
        /// warehouses get a row. The web path takes the list from the warehouse service instead.
        /// </summary>
        public async Task<ObservableCollection<classAlmoxarifado>> ListaAx(string StrCnn)
        {
            var w_webAx = new classWebAlmoxarifados();
            if (apps.VersaoWeb)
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
                    // Created after Open. If the connection fails, ListAx keeps its earlier value,
                    // which is null before any successful call.
                    ListAx = new ObservableCollection<classAlmoxarifado>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // permi_alterar is read with GetBoolean and no NULL check. A
                                    // NULL throws and leaves ListAx with the warehouses read so
                                    // far.
                                    ListAx.Add(new classAlmoxarifado(ds1.GetInt32(ds1.GetOrdinal("id_ax")), ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetBoolean(ds1.GetOrdinal("permi_alterar"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEstoque ListaAx()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaAx()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    
                }
            }
            return ListAx;
        }



        #endregion

        #region ESTOQUE RESERVADO

        /// <summary>
        /// Lists stock reservations whose product description contains textBusca anywhere or whose
        /// code starts with it. For example, "PAR" gives descricao like '%PAR%' or codigo like
        /// 'PAR%'. A null textBusca gives "%%" and "%", which match every product.
        /// </summary>
        public async Task<ObservableCollection<classEstoqReservado>> ListaEstoqueReservado(string StrCnn, string textBusca)
        {
            // Reset before the web check, so a database error returns an empty or partial list.
            ListEstoqReservado = new ObservableCollection<classEstoqReservado>();

            if (apps.VersaoWeb)
            {
                var w_web = new classWebEstoque();
                ListEstoqReservado = await w_web.SelectEstoqueReservadoTela(textBusca);
                return ListEstoqReservado;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select r.id, r.id_prod,p.codigo, p.descricao, r.id_user, u.nome, r.id_pedido, r.qtd, p.unid_uso, r.id_nfe, r.id_nfse, r.id_nf_prod, p.ax_padrao from estoque_prod_reservado r, produto_cad p, usuarios u where r.id_prod = p.id_prod and u.id = r.id_user and (p.descricao like @BuscaDescricao or p.codigo like @BuscaCodigo) order by p.codigo, p.desc_reduzida; ";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@BuscaDescricao", "%" + textBusca + "%");
                        Cmd1.Parameters.AddWithValue("@BuscaCodigo", textBusca + "%");

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Each row is classified by origin. The default is MANUAL. A
                                    // positive id_nfe gives NFE, and a positive id_pedido gives
                                    // ORDEM, which wins because it is checked last. For example,
                                    // id_nfe 5 with id_pedido 12 yields ORDEM. id_nfse and
                                    // id_nf_prod do not affect Tipo.
                                    var Tipo = "MANUAL";
                                    int id_nfe = 0;
                                    int id_nfse = 0;
                                    int id_nf_prod = 0;
                                    int id_pedido = 0;

                                    // These four link columns may be NULL and are read as 0. A
                                    // zero means no link for the Tipo checks below.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfe"))) id_nfe = ds1.GetInt32(ds1.GetOrdinal("id_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfse"))) id_nfse = ds1.GetInt32(ds1.GetOrdinal("id_nfse"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nf_prod"))) id_nf_prod = ds1.GetInt32(ds1.GetOrdinal("id_nf_prod"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_pedido"))) id_pedido = ds1.GetInt32(ds1.GetOrdinal("id_pedido"));

                                    if (id_nfe > 0) Tipo = "NFE";
                                    if (id_pedido > 0) Tipo = "ORDEM";

                                    // qtd, ax_padrao and the text columns are read without NULL
                                    // checks. A NULL there throws into the catch block and stops
                                    // the loop.
                                    ListEstoqReservado.Add(new classEstoqReservado(Tipo, ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                        ds1.GetString(ds1.GetOrdinal("nome")), id_pedido, ds1.GetDecimal(ds1.GetOrdinal("qtd")), ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        id_nfe, id_nfse, id_nf_prod, ds1.GetInt32(ds1.GetOrdinal("ax_padrao"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEstoque ListaEstoqueReservado()", ex.ToString());
                        MessageBox.Show("SelectEstoque ListaEstoqueReservado()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListEstoqReservado;
        }

        /// <summary>
        /// Returns the highest id in estoque_prod_reservado, or 0 when the query fails. The web
        /// path returns the service's value directly.
        /// </summary>
        public async Task<int> SelectMaxID(string StrCnn)
        {
            int id = 0;
            var w_web = new classWebEstoque();
            if (apps.VersaoWeb)
            {
                return await w_web.SelectMaxID();
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT max(id) as id from estoque_prod_reservado", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // max() on an empty table returns one row with a NULL id.
                                    // GetInt32 then throws and the catch block sets id to 0.
                                    id = ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEstoque SelectMaxID()", ex.ToString());
                        MessageBox.Show("SelectEstoque SelectMaxID()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    // Any failure resets the result to 0. A caller cannot tell a failure from an
                    // empty table.
                    id = 0;
                }
            }
            return id;
        }


        /// <summary>
        /// Returns true, after showing a message box that lists the orders, when the product is
        /// used by a production order with fase_pcp = 3. It checks order items that are not
        /// cancelled and have fase below 4, and demand rows that are not cancelled and have
        /// positive quantity. If the query fails, the list stays empty and the method returns
        /// false.
        /// </summary>
        public async Task<Boolean> EstaEmUsoOrdem(string StrCnn, int id_prod)
        {
            List<String> ListaOrdem = new List<String>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // UNION ALL keeps duplicates. An order matched by several items, or by both
                    // sources, is listed once per match.
                    string SQL = "select pc.id_pedido from pedido_cliente pc, pedido_prod_cliente p where pc.id_pedido = p.id_pedido and pc.fase_pcp = 3 and p.cancelado_ordem = false and p.cancelado_pedido = false and p.id_prod = '"+id_prod + "' and p.fase < 4 UNION ALL select pc.id_pedido from pedido_cliente pc, produto_demanda p where pc.id_pedido = p.id_pedido and pc.fase_pcp = 3 and p.cancelado = false and p.qtd > 0 and p.id_prod = '"+ id_prod + "'";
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
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEstoque EstaEmUsoOrdem()", ex.ToString());
                        MessageBox.Show("SelectEstoque EstaEmUsoOrdem()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            // The message box is shown for any user. Only its wording depends on the PDG_ESTOQUE
            // permission, and the method returns true either way, leaving any blocking to the
            // caller.
            if (ListaOrdem.Count > 0)
            {
                var msg = "";

                // Reads the PDG_ESTOQUE permission entry. permissao false picks the wording that
                // says stock cannot be adjusted; true picks the "alter with care" wording. If
                // several entries match, the last one wins.
                foreach(var c in appl.uPermissaoTelas)
                {
                    if (c.cod_tela.Equals("PDG_ESTOQUE") && c.permissao == false)
                        msg = "Este Produto está sendo usado nas seguintes Ordem de Produção e não pode ser Ajustado seu estoque. Após finalizar as ordem que estão abertas você pode ajustar seu estoque.\r\n\r\n";
                    else if (c.cod_tela.Equals("PDG_ESTOQUE") && c.permissao == true)
                        msg = "Este Produto está sendo usado nas seguintes Ordem de Produção. Altere com cuidado!\r\n\r\n";
                }

                // With no PDG_ESTOQUE entry, msg is still empty and falls back to the "alter with
                // care" wording.
                if (String.IsNullOrEmpty(msg))
                {
                    msg = "Este Produto está sendo usado nas seguintes Ordem de Produção. Altere com cuidado!\r\n\r\n";
                }

                // Adds one line per matched order. Orders 15 and 22 add "Ordem Produção Nº 15" and
                // "Ordem Produção Nº 22" after the header.
                foreach (var c in ListaOrdem)
                {
                    msg = msg + "Ordem Produção Nº " + c + "\r\n";
                }

                MessageBox.Show(msg, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as EstaEmUsoOrdem, but it looks for NFe with status 'D' that contain the
        /// product. It lists their num_nfe values, shows them, and returns true when any exist; a
        /// failed query returns false.
        /// </summary>
        public async Task<Boolean> EstaEmUsoNFe(string StrCnn, int id_prod)
        {
            List<String> ListaNFe = new List<String>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // The join is on the item table, so an NFe holding the product in several
                    // items appears once per item.
                    string SQL = "select n.num_nfe from nfe_cabecalho n, nfe_produtos p where n.id = p.id_nfe and n.status = 'D' and p.id_prod = '"+ id_prod + "'";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListaNFe.Add(ds1.GetInt32(ds1.GetOrdinal("num_nfe")).ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectEstoque EstaEmUsoNFe()", ex.ToString());
                        MessageBox.Show("SelectEstoque EstaEmUsoNFe()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            if (ListaNFe.Count > 0)
            {
                var msg = "";

                // The same PDG_ESTOQUE choice as for orders. The last matching entry sets the
                // wording, and a missing entry falls back to the caution text below.
                foreach (var c in appl.uPermissaoTelas)
                {
                    if (c.cod_tela.Equals("PDG_ESTOQUE") && c.permissao == false)
                        msg = "Este Produto está sendo usado nas seguintes NFe, e não pode ser Ajustado seu estoque. Após finalizar as NFs que estão abertas você pode ajustar seu estoque.\r\n\r\n";
                    else if (c.cod_tela.Equals("PDG_ESTOQUE") && c.permissao == true)
                        msg = "Este Produto está sendo usado nas seguintes NFe. Altere com cuidado!\r\n\r\n";
                }

                if (String.IsNullOrEmpty(msg))
                {
                    msg = "Este Produto está sendo usado nas seguintes NFe. Altere com cuidado!\r\n\r\n";
                }

                // Each NFe number becomes its own "NFe Nº" line under the header.
                foreach (var c in ListaNFe)
                {
                    msg = msg + "NFe Nº " + c + "\r\n";
                }

                MessageBox.Show(msg, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                // Returns true whatever the permission; the permission changes only the wording of
                // the message.
                return true;
            }
            return false;
        }

        #endregion
    }
}
