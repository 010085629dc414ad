/*
 * Reads and writes production-planning data for orders: reserved stock, demand items, per-client
 * product details, production lines, processes and routing steps. Most public methods first check
 * SharedVariables.apps.VersaoWeb. When it is set, they hand the call to a web-service client and
 * return its result unchanged. Otherwise they open their own Npgsql connection, run SQL, and map
 * each row into a view-model object added to an ObservableCollection, which is also stored in the
 * matching public property. Save methods insert a row and then return the table's Max(id) as the
 * new id, with 0 meaning failure. Most database errors are caught inside the method and reported
 * by email and message box unless Aux.MessagemErrosPostgres returns true.
 */
using Npgsql;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectsPCP
    {
        /// <summary>
        /// The as cast yields null instead of throwing when the running WPF application is not an
        /// EvreVik.App.
        /// </summary>
        private EvreVik.App app = System.Windows.Application.Current as EvreVik.App;
        /// <summary>
        /// Runs the raw statements built by RemoveRoteiro, UpdateIdSeq and UpdateDados through
        /// ExcSql, whose bool result those methods pass straight back.
        /// </summary>
        private global::ViewModel.ClassUpdate Update = new global::ViewModel.ClassUpdate();
        /// <summary>
        /// Every catch block in this class that reports an error sends the method label and the
        /// full exception text through EnviaErro before showing the same text on screen.
        /// </summary>
        private EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        /// <summary>
        /// Only its MessagemErrosPostgres(string) is used here; when it returns true for an
        /// exception text, the catch blocks skip both the email and the message box.
        /// </summary>
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Each list method assigns a fresh collection to its property at the start of every call.
        /// Code that kept a reference to an earlier collection therefore keeps the old contents and
        /// does not see the new rows.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.classDemanda> ListDemandaOrdem { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.DadosAuxProduto> ListDadosAuxProduto { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<global::ViewModel.classLinhaProducao> ListLinhaProducao { get; set; }        
        public System.Collections.ObjectModel.ObservableCollection<classProcessos> ListProcessosProducao { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<classProcessosRoteiro> ListProcessosRoteiro { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<classEstoqueReservado> ListEstoqueReservado { get; set;}
        public System.Collections.ObjectModel.ObservableCollection<classRoteiroRelatorio> ListRoteiroRelatorio { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.ItensPreParaRoteiro> ListItensPreParaRoteiro { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<classTodosProcessos> ListProcessosTodosProducao { get; set; }

        /// <summary>
        /// Returns the rows reserved in estoque_prod_reservado for one order, each joined to
        /// produto_cad for ax_padrao and controlar_estoque. The result is empty when nothing
        /// matches, and holds only the rows read so far when an error stops the read.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<classEstoqueReservado>> ListaEstoqueReservado(string StrCnn, int Id_pedido)
        {
            classWebServiceRestFull.classWebEstoque wEstoque = new classWebServiceRestFull.classWebEstoque();
            // The collection is reset before the branch, so neither path can return rows left over
            // from an earlier call.
            this.ListEstoqueReservado = new System.Collections.ObjectModel.ObservableCollection<classEstoqueReservado>();

            // The web path has no try/catch, so any exception from the service client reaches the
            // caller instead of being reported here.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListEstoqueReservado = await wEstoque.ListaEstoqueReservado(Id_pedido.ToString());
                return ListEstoqueReservado;
            }

            // The using block closes the connection even when the catch below swallows the
            // exception.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    // The join on id_prod drops any reservation whose product has no produto_cad
                    // row. The order id is written into the SQL as a quoted literal, which
                    // PostgreSQL converts to the column type.
                    string SQL = "select e.id, e.id_prod, e.id_user, e.id_pedido, e.qtd, p.ax_padrao, p.controlar_estoque, e.producao_auxiliar from estoque_prod_reservado e, produto_cad p where e.id_prod = p.id_prod and id_pedido = '" + Id_pedido.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            // When HasRows is false the loop is skipped, and the caller gets the
                            // empty collection created above.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {

                                    // These typed getters throw on a NULL column. Such an
                                    // exception lands in the catch, and rows already added stay in
                                    // the list.
                                    ListEstoqueReservado.Add(new classEstoqueReservado(ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_pedido")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                        ds1.GetInt16(ds1.GetOrdinal("ax_padrao")),
                                        ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")),
                                        ds1.GetBoolean(ds1.GetOrdinal("producao_auxiliar"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    // The error is emailed and shown only when the helper returns false; either
                    // way the method goes on to return the collection.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - ListaEstoqueReservado()", ex.ToString());
                        MessageBox.Show("SelectsPCP - ListaEstoqueReservado()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                }
            }

            return this.ListEstoqueReservado;
        }

        //LISTA TODOS OS ITENS DA DEMANDA DA ORDEM DE PRODUÇÃO E OS ITENS PRECISA RESERVAR NO ESTOQUE
        public async Task<System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.classDemanda>> ListaDemandaOrdem(string StrCnn, int Id_pedido)
        {
            // Built before the web check so the desktop path always starts from an empty list.
            this.ListDemandaOrdem = new System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.classDemanda>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                this.ListDemandaOrdem = await wOrdem.ListaDemandaOrdem(Id_pedido.ToString());

                return ListDemandaOrdem;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    
                    Conex1.Open();
                    // 04/10/2020 - foi add pd.cancelado
                    string SQL = "select pd.id_demanda, pd.id_pedido, pd.id_prod, p.codigo, p.descricao, pd.qtd, p.estoq_min, p.unid_uso, pd.tercerizado, p.contem_estrutura, pd.cancelado, p.localizador, p.qtd_estq_mp, p.qtd_estq_pa, p.qtd_compras, p.ax_padrao, p.controlar_estoque, pd.tem_qtd_reservada from produto_demanda pd, produto_cad p where pd.id_prod = p.id_prod and pd.id_pedido = '" + Id_pedido.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // localizador is the only column here read with a NULL check;
                                    // it becomes an empty string when absent.
                                    string localizador = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("localizador"))) localizador = ds1.GetString(ds1.GetOrdinal("localizador"));

                                    // The stock figure depends on contem_estrutura: true takes
                                    // qtd_estq_pa, false takes qtd_estq_mp. For example, with
                                    // qtd_estq_pa 10 and qtd_estq_mp 3, a product with a structure
                                    // gets 10 and one without gets 3. contem_estrutura is read
                                    // twice, once as a flag and once for this choice.
                                    ListDemandaOrdem.Add(new EvreVik.ViewModel.classDemanda(ds1.GetInt32(ds1.GetOrdinal("id_demanda")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_pedido")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                        ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        ds1.GetBoolean(ds1.GetOrdinal("tercerizado")),
                                        ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")),
                                        ds1.GetBoolean(ds1.GetOrdinal("cancelado")),
                                        localizador,
                                        ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")) ? ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pa")) : ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_mp")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_compras")),
                                        ds1.GetInt16(ds1.GetOrdinal("ax_padrao")),
                                        ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")), 
                                        ds1.GetBoolean(ds1.GetOrdinal("tem_qtd_reservada")),
                                        ds1.GetDecimal(ds1.GetOrdinal("estoq_min"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    // After reporting, the method still returns the list, which may hold only the
                    // rows read before the failure.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - ListaDemandaOrdem()", ex.ToString());
                        MessageBox.Show("SelectsPCP - ListaDemandaOrdem()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    
                }
            }

            return ListDemandaOrdem;
        }

        /// <summary>
        /// This method has no web branch and always queries the database with the given connection
        /// string. Id_pedido is compared against aux_ordem_pcp.id_ordem, together with the product
        /// and parent ids.
        /// </summary>
        public async Task<decimal> ListaQtdReservada(string StrCnn, int Id_pedido, int id_prod, int id_pai)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    string SQL = "select qtd_usado from aux_ordem_pcp where id_prod = '" + id_prod.ToString() + "' and id_pai ='" + id_pai.ToString() + "' and id_ordem = '" + Id_pedido.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            // The loop returns on its first row, so only the first matching
                            // qtd_usado counts even if several rows match.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetDecimal(ds1.GetOrdinal("qtd_usado"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - ListaQtdReservada()", ex.ToString());
                        MessageBox.Show("SelectsPCP - ListaQtdReservada()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    
                }
            }

            // 0 is returned both when no row matches and after a reported error, so callers cannot
            // tell the two apart.
            return 0;
        }

        /// <summary>
        /// Returns 1 when the order's demand contains the product and 0 otherwise; on the desktop
        /// path 0 is also returned after an error.
        /// </summary>
        public async Task<int> TemItemDemanda(string StrCnn, int Id_pedido, int id_prod)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();                
                return await wOrdem.TemItemDemanda(Id_pedido.ToString(), id_prod.ToString());
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    // Only the existence of a row matters; the selected id_prod value is never
                    // read.
                    string SQL = "select pd.id_prod from produto_demanda pd where pd.id_prod ='" + id_prod.ToString() + "' and pd.id_pedido = '" + Id_pedido.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                // Returns on the first row read, so duplicate demand rows for the
                                // same product still give 1.
                                while (ds1.Read())
                                {
                                    return 1;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - TemItemDemanda ()", ex.ToString());
                        MessageBox.Show("SelectsPCP - TemItemDemanda()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    } 
                }
            }

            return 0;
        }

        //LISTA INFORMAÇÕES ADICIONAIS PARA ITEM DA DEMANDA NA ORDEM DE PRODUÇÃO
        public async Task<System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.DadosAuxProduto>> ListaDadosAuxProduto(int id_clifor, int Id_Produto)
        {
            // Reset first so that a failed or empty query returns an empty list, not an earlier
            // result.
            this.ListDadosAuxProduto = new System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.DadosAuxProduto>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                this.ListDadosAuxProduto = await wOrdem.ListaDadosAuxProduto(id_clifor.ToString(), Id_Produto.ToString());

                return ListDadosAuxProduto;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    
                    Conex1.Open();
                    // The LEFT OUTER JOIN keeps the product row even when the client has no
                    // produto_cliente entry; the pf columns are then NULL. em_estoq comes from
                    // ax_padrao: 1 gives qtd_estq_mp, 2 gives qtd_estq_pe, and any other value
                    // gives qtd_estq_pa. For example, ax_padrao 3 reads qtd_estq_pa. aliq_ipi is
                    // looked up from ncm_cest through the product's cod_ncm.
                    string SQL = "SELECT pf.id, p.id_prod, p.codigo, p.descricao, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi, p.valor_venda, pf.qtd_min_venda, p.unid_uso, pf.vlr_venda_cliente, p.ax_padrao, CASE WHEN (p.ax_padrao = 1) THEN p.qtd_estq_mp WHEN(p.ax_padrao = 2) THEN p.qtd_estq_pe ELSE p.qtd_estq_pa END as em_estoq FROM produto_cad p LEFT OUTER JOIN(select * from produto_cliente where id_clifor = '" + id_clifor.ToString() + "') as pf USING(id_prod) where p.id_prod = '" + Id_Produto.ToString() + "'";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = pgCom.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string aliq_ipi = "";                                    
                                    // The minimum sale quantity defaults to 1 when the client has
                                    // no specific row, because the left join then leaves
                                    // qtd_min_venda NULL.
                                    decimal qtd_min_venda = 1;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_min_venda"))) qtd_min_venda = ds1.GetDecimal(ds1.GetOrdinal("qtd_min_venda"));
                                    // aliq_ipi stays an empty string when the NCM has no ncm_cest
                                    // match.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliq_ipi"))) aliq_ipi = ds1.GetString(ds1.GetOrdinal("aliq_ipi"));

                                    ListDadosAuxProduto.Add(new EvreVik.ViewModel.DadosAuxProduto(ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        qtd_min_venda,
                                        aliq_ipi,
                                        ds1.GetInt16(ds1.GetOrdinal("ax_padrao")),
                                        ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        ds1.GetDecimal(ds1.GetOrdinal("em_estoq"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - ListaDadosAuxProduto()", ex.ToString());
                        MessageBox.Show("SelectsPCP - ListaDadosAuxProduto()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }                    
                }
            }

            return ListDadosAuxProduto;
        }

        /// <summary>
        /// On the desktop path this lists every production line, whether active or not.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<global::ViewModel.classLinhaProducao>> ListaLinhaProducao(string StrCnn)
        {

            ListLinhaProducao = new System.Collections.ObjectModel.ObservableCollection<global::ViewModel.classLinhaProducao>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                ListLinhaProducao = await wOrdem.ListaLinhaProducao();
                return ListLinhaProducao;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    
                    Conex1.Open();
                    // Ordering by ativo desc places active lines (true) before inactive ones, and
                    // each group is sorted by name.
                    string SQL = "select * from pcp_linha_producao order by ativo desc, nome_linha";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // id is read as a 16-bit integer here, so the column must fit
                                    // Int16 for the mapping to succeed.
                                    ListLinhaProducao.Add(new global::ViewModel.classLinhaProducao(ds1.GetInt16(ds1.GetOrdinal("id")),
                                        ds1.GetString(ds1.GetOrdinal("nome_linha")),
                                        ds1.GetBoolean(ds1.GetOrdinal("ativo"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - ListaLinhaProducao()", ex.ToString());
                        MessageBox.Show("SelectsPCP - ListaLinhaProducao()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }                    
                }
            }

            return ListLinhaProducao;
        }

        /// <summary>
        /// Saves a production line and returns its new id, or 0 on failure. On the web path the
        /// service method MaxIdLinhaProducao receives the name and Ativo encoded as "T" or "F", and
        /// its int is returned as is.
        /// </summary>
        public async Task<int> SalvarLinha(string StrConn, string NomeLinha, bool Ativo)
        {

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                return await wOrdem.MaxIdLinhaProducao(NomeLinha, Ativo ? "T" : "F");
            }
            
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                // Declared outside the try so the catch can put the statement text in the error
                // email.
                string INSERT = "";

                try
                {
                    Conex1.Open();
                    // The values travel as named parameters, so quotes in the line name need no
                    // escaping.
                    INSERT = "insert into pcp_linha_producao (nome_linha, ativo ) values ( @nome_linha, @ativo ) ";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("nome_linha", NomeLinha);
                        pgCom.Parameters.AddWithValue("ativo", Ativo);

                        pgCom.ExecuteNonQuery();

                        // The new id is taken as the table's Max(id), read over a second
                        // connection opened by MaxIdLinhaProducao. If that read fails, it reports
                        // the error itself and the 0 it returns is passed on.
                        return MaxIdLinhaProducao(StrConn);
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - SalvarLinha()", INSERT + "; " + ex.ToString());
                        MessageBox.Show("SelectsPCP - SalvarLinha()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    
                    // 0 tells the caller that nothing was saved or the id could not be read.
                    return 0;
                }
            }
        }
        /// <summary>
        /// Synchronous helper that returns the highest id in pcp_linha_producao, or 0 on error.
        /// </summary>
        public int MaxIdLinhaProducao(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT Max(id) as id from pcp_linha_producao";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            // An aggregate query always returns one row. On an empty table that
                            // row holds NULL, so GetInt32 throws, the catch reports it, and 0 is
                            // returned.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - MaxId()", ex.ToString());
                        MessageBox.Show("SelectsPCP - MaxId()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    
                }
            }
            return 0;
        }

        /// <summary>
        /// Lists the processes of one production line, with active processes first and each group
        /// sorted by name.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<classProcessos>> ListaProcessosProducao(string StrCnn, int id_linha)
        {

            ListProcessosProducao = new System.Collections.ObjectModel.ObservableCollection<classProcessos>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                ListProcessosProducao = await wOrdem.ListaProcessosProducao(id_linha.ToString());
                return ListProcessosProducao;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    // id_linha is written into the SQL as a quoted literal, in the same way as the
                    // order ids elsewhere in this class.
                    string SQL = "select * from pcp_processos where id_linha ='" + id_linha.ToString() + "' order by ativo desc, nome_processo";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string desc_processo = "";
                                    // desc_processo may be NULL, which SalvarProcesso stores for
                                    // an empty description, so it is read back as an empty string.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_processo"))) desc_processo = ds1.GetString(ds1.GetOrdinal("desc_processo"));

                                    ListProcessosProducao.Add(new classProcessos(ds1.GetInt16(ds1.GetOrdinal("id")),
                                        ds1.GetInt16(ds1.GetOrdinal("id_linha")),
                                        ds1.GetString(ds1.GetOrdinal("nome_processo")),
                                        desc_processo,
                                        ds1.GetBoolean(ds1.GetOrdinal("ativo"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - ListaProcessosProducao()", ex.ToString());
                        MessageBox.Show("SelectsPCP - ListaProcessosProducao()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }                    
                }
            }

            return ListProcessosProducao;
        }

        /// <summary>
        /// Returns every active process that belongs to an active line, together with the line
        /// name, for use across all lines.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<classTodosProcessos>> ListaProcessosTodosProducao(string StrCnn)
        {
            ListProcessosTodosProducao = new System.Collections.ObjectModel.ObservableCollection<classTodosProcessos>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                ListProcessosTodosProducao = await wOrdem.ListaProcessosTodosProducao();
                return ListProcessosTodosProducao;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    // The inner join on id_linha also drops any process whose line row does not
                    // exist. Rows are sorted by line name and then by process name.
                    string SQL = "select p.id, p.id_linha, l.nome_linha, p.nome_processo from pcp_processos p, pcp_linha_producao l where p.id_linha = l.id and p.ativo = true and l.ativo = true order by l.nome_linha, p.nome_processo";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {

                                    ListProcessosTodosProducao.Add(new classTodosProcessos(ds1.GetInt16(ds1.GetOrdinal("id")),
                                        ds1.GetInt16(ds1.GetOrdinal("id_linha")),
                                        ds1.GetString(ds1.GetOrdinal("nome_linha")),
                                        ds1.GetString(ds1.GetOrdinal("nome_processo"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - ListaProcessosTodosProducao()", ex.ToString());
                        MessageBox.Show("SelectsPCP - ListaProcessosTodosProducao()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }                    
                }
            }

            return ListProcessosTodosProducao;
        }

        /// <summary>
        /// Saves a process under a line and returns its new id, or 0 on failure. The web path sends
        /// Ativo as "True" or "False" from bool.ToString(), unlike SalvarLinha, which sends "T" or
        /// "F".
        /// </summary>
        public async Task<int> SalvarProcesso(string StrConn, string NomeProcesso, string DescProcesso, bool Ativo, int id_linha)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();                
                return await wOrdem.SalvarProcesso(NomeProcesso, DescProcesso, Ativo.ToString(), id_linha.ToString());
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                // Open and command setup sit outside the try, so a connection failure reaches the
                // caller instead of being reported here.
                Conex1.Open();
                string INSERT = "insert into pcp_processos (nome_processo, desc_processo, ativo, id_linha ) values ( @nome_processo, @desc_processo, @ativo, @id_linha ) ";
                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.AddWithValue("nome_processo", NomeProcesso);
                    // A null or empty description is stored as NULL instead of an empty string.
                    if (string.IsNullOrEmpty(DescProcesso)) pgCom.Parameters.AddWithValue("desc_processo", DBNull.Value); else pgCom.Parameters.AddWithValue("desc_processo", DescProcesso);
                    pgCom.Parameters.AddWithValue("ativo", Ativo);
                    pgCom.Parameters.AddWithValue("id_linha", id_linha);

                    try
                    {
                        pgCom.ExecuteNonQuery();
                        // The id returned is Max(id) from pcp_processos, read by MaxIdProcesso
                        // after the insert.
                        return MaxIdProcesso(StrConn);
                    }
                    catch (Exception ex)
                    {
                        // An exception whose text names pcp_processos_idx is treated as a
                        // duplicate process name for the same line. It shows an information
                        // message and returns 0 without sending an email.
                        if (ex.ToString().Contains("pcp_processos_idx"))
                        {
                            MessageBox.Show("Já existe um processo com esse nome cadastrado para essa linha!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            return 0;
                        }

                        // Any other database error follows the usual report path and also returns
                        // 0.
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("SelectsPCP - SalvarProcesso()", INSERT + "; " + ex.ToString());
                            MessageBox.Show("SelectsPCP - SalvarProcesso()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        
                        return 0;
                    }
                }
            }
        }
        /// <summary>
        /// Synchronous helper returning the highest pcp_processos id. It returns 0 when the read
        /// fails or the table is empty, because Max gives NULL and GetInt32 then throws.
        /// </summary>
        public int MaxIdProcesso(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT Max(id) as id from pcp_processos";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - MaxIdProcesso()", ex.ToString());
                        MessageBox.Show("SelectsPCP - MaxIdProcesso()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    
                }
            }
            return 0;
        }

        /// <summary>
        /// Lists the routing steps of a product or structure with line and process names. The web
        /// path passes only id_prod, so id_estrutura affects the desktop query alone.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<classProcessosRoteiro>> ListaProcessosRoteiro(string StrCnn, int id_prod, int id_estrutura)
        {

            ListProcessosRoteiro = new System.Collections.ObjectModel.ObservableCollection<classProcessosRoteiro>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                ListProcessosRoteiro = await wOrdem.ListaProcessosRoteiro(id_prod.ToString());
                return ListProcessosRoteiro;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    // 09/02/2021 - add r.id_seq
                    string SQL = "select r.id, r.id_estrutura, r.id_prod, r.id_processo, p.id_linha, (SELECT nome_linha from pcp_linha_producao where id = p.id_linha) as nome_linha, p.nome_processo, r.descricao_operacao, r.tempo_de_processo, r.id_seq from pcp_roteiro_producao r, pcp_processos p where r.id_processo = p.id and case WHEN r.id_estrutura is NULL THEN r.id_prod ='" + id_prod.ToString() + "' else r.id_estrutura ='" + id_estrutura.ToString() + "' end order by id_seq, nome_processo";

                    // Sequence numbers are renumbered 1, 2, 3… in result order instead of taking
                    // the stored id_seq. For example, stored values 2, 5 and 9 come out as 1, 2
                    // and 3.
                    int id_seq = 0;
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The id_estrutura argument is overwritten by each non-null
                                    // row value and never reset. A later row whose id_estrutura is
                                    // NULL therefore gets the last value seen, or the original
                                    // argument if no earlier row had one.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_estrutura"))) id_estrutura = ds1.GetInt32(ds1.GetOrdinal("id_estrutura"));

                                    // id, id_prod, id_processo and id_linha are all read as 16-bit
                                    // integers for this constructor.
                                    ListProcessosRoteiro.Add(new classProcessosRoteiro(ds1.GetInt16(ds1.GetOrdinal("id")),
                                        id_estrutura,
                                        ds1.GetInt16(ds1.GetOrdinal("id_prod")),
                                        ds1.GetInt16(ds1.GetOrdinal("id_processo")),
                                        ds1.GetInt16(ds1.GetOrdinal("id_linha")),
                                        ds1.GetString(ds1.GetOrdinal("nome_linha")),
                                        ds1.GetString(ds1.GetOrdinal("nome_processo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao_operacao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("tempo_de_processo")),
                                        ++id_seq));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - ListaProcessosRoteiro()", ex.ToString());
                        MessageBox.Show("SelectsPCP - ListaProcessosRoteiro()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }                    
                }
            }

            return ListProcessosRoteiro;
        }

        /// <summary>
        /// Inserts one routing step and returns its new id, or 0 on failure. The web call does not
        /// receive id_estrutura.
        /// </summary>
        public async Task<int> SalvarRoteiro(string StrConn, int id_estrutura, int id_prod, int id_processo, string descricao_operacao, decimal tempo_de_processo, int id_seq)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                // decimal.ToString follows the current culture, so a comma separator is turned
                // into a dot before sending; 1,5 becomes "1.5".
                return await wOrdem.SalvarRoteiro(id_prod.ToString(), id_processo.ToString(), descricao_operacao, tempo_de_processo.ToString().Replace(",", "."), id_seq.ToString());
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                // As in SalvarProcesso, opening the connection is outside the try, so connection
                // errors propagate to the caller.
                Conex1.Open();
                string INSERT = "insert into pcp_roteiro_producao (id_estrutura, id_prod, id_processo, descricao_operacao, tempo_de_processo, id_seq ) values (@id_estrutura, @id_prod, @id_processo, @descricao_operacao, @tempo_de_processo, @id_seq ) ";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {

                    // An id_estrutura of 0 is stored as NULL. ListaProcessosRoteiro then matches
                    // that step by id_prod instead of by structure.
                    if (id_estrutura == 0) pgCom.Parameters.AddWithValue("id_estrutura", DBNull.Value);
                    else pgCom.Parameters.AddWithValue("id_estrutura", id_estrutura);

                    pgCom.Parameters.AddWithValue("id_prod", id_prod);
                    pgCom.Parameters.AddWithValue("id_processo", id_processo);
                    pgCom.Parameters.AddWithValue("descricao_operacao", descricao_operacao);                  
                    pgCom.Parameters.AddWithValue("tempo_de_processo", tempo_de_processo);
                    pgCom.Parameters.AddWithValue("id_seq", id_seq);

                    try
                    {
                        pgCom.ExecuteNonQuery();
                        // The returned id is pcp_roteiro_producao's Max(id), read by MaxIdRoteiro
                        // after the insert.
                        return MaxIdRoteiro(StrConn);
                    }
                    catch (Exception ex)
                    {

                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("SelectsPCP - SalvarRoteiro()", INSERT + "; " + ex.ToString());
                            MessageBox.Show("SelectsPCP - SalvarRoteiro()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        
                        return 0;
                    }
                }
            }
        }
        /// <summary>
        /// Private helper for SalvarRoteiro. It returns the highest pcp_roteiro_producao id, or 0
        /// when the read fails or the table is empty.
        /// </summary>
        private int MaxIdRoteiro(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT Max(id) as id from pcp_roteiro_producao";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - MaxIdProcesso()", ex.ToString());
                        MessageBox.Show("SelectsPCP - MaxIdProcesso()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    
                }
            }
            return 0;
        }

        /// <summary>
        /// Deletes one routing step by id through ExcSql and returns its bool. There is no web
        /// branch, so this always goes through Update.
        /// </summary>
        public async Task<bool> RemoveRoteiro(string StrCnn, int id)
        {
            string delete = "delete from pcp_roteiro_producao where id ='" + id.ToString() + "';";                      
            return await Update.ExcSql(StrCnn, delete); 
        }

        /// <summary>
        /// Overwrites the stored id_seq of one routing step. The value is what
        /// ListaProcessosRoteiro orders by before it renumbers rows.
        /// </summary>
        public async Task<bool> UpdateIdSeq(string StrConn, int id_seq, int id)
        {
            return await Update.ExcSql(StrConn, "update pcp_roteiro_producao set id_seq='" + id_seq.ToString() + "' where id ='" + id.ToString() + "'");
        }

        /// <summary>
        /// Single quotes in Operacao are doubled so text such as d'água stays inside the SQL
        /// literal, and a null Operacao is written as an empty string. Horas has its culture comma
        /// replaced by a dot, so 2,25 becomes '2.25' for the numeric column.
        /// </summary>
        public async Task<bool> UpdateDados(string StrConn, string Operacao, decimal Horas, int id)
        {
            return await Update.ExcSql(StrConn, "update pcp_roteiro_producao set descricao_operacao ='" + (Operacao ?? "").Replace("'", "''") + "', tempo_de_processo ='" + Horas.ToString().Replace(",", ".") +"' where id = '" + id.ToString() + "';");
        }

        /// <summary>
        /// Lists the demand items of one order whose product has a structure and whose demand line
        /// is not cancelled. Unlike ListaDemandaOrdem, this drops cancelled lines and products
        /// without a structure.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.ItensPreParaRoteiro>> ListaItensPreParaRoteiros(string StrCnn, int Id_pedido)
        {
            ListItensPreParaRoteiro = new System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.ItensPreParaRoteiro>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                ListItensPreParaRoteiro = await wOrdem.ListaItensPreParaRoteiros(Id_pedido.ToString());
                return ListItensPreParaRoteiro;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    
                    Conex1.Open();
                    // Both filters sit in the SQL, so the returned items need no further checks
                    // before routing work.
                    string SQL = "select pd.id_pedido, pd.id_prod, p.codigo, p.descricao, pd.qtd, p.unid_uso, pd.tercerizado from produto_demanda pd, produto_cad p where pd.id_prod = p.id_prod and pd.id_pedido = '" + Id_pedido.ToString() + "' and p.contem_estrutura = true and pd.cancelado = false";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    
                                    ListItensPreParaRoteiro.Add(new EvreVik.ViewModel.ItensPreParaRoteiro(ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                        ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        ds1.GetBoolean(ds1.GetOrdinal("tercerizado"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - ListaItensPreParaRoteiros()", ex.ToString());
                        MessageBox.Show("SelectsPCP - ListaItensPreParaRoteiros()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }                    
                }
            }
            return ListItensPreParaRoteiro;
        }

        /// <summary>
        /// Builds report rows for the routing steps stored under one product id, joining the
        /// product, process and line tables. Only steps whose own id_prod equals Id_prod appear,
        /// even for steps matched by structure elsewhere.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<classRoteiroRelatorio>> ListaRoteiroRelatorio(string StrCnn, int Id_prod)
        {
            ListRoteiroRelatorio = new System.Collections.ObjectModel.ObservableCollection<classRoteiroRelatorio>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                ListRoteiroRelatorio = await wOrdem.ListaRoteiroRelatorio(Id_prod.ToString());
                return ListRoteiroRelatorio;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    // There is no ORDER BY, so report rows come back in whatever order PostgreSQL
                    // returns them, not by id_seq.
                    string SQL = "select cp.id_prod, cp.codigo, l.nome_linha, cp.descricao as desc_prod, p.nome_processo, r.descricao_operacao from pcp_roteiro_producao r, produto_cad cp, pcp_processos p, pcp_linha_producao l where r.id_prod = cp.id_prod and r.id_processo = p.id and p.id_linha = l.id and cp.id_prod ='" + Id_prod.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {

                                    // descricao_operacao is read without a NULL check, so a step
                                    // with no description throws and ends the list at that row.
                                    ListRoteiroRelatorio.Add(new classRoteiroRelatorio(ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("nome_linha")),
                                        ds1.GetString(ds1.GetOrdinal("desc_prod")),
                                        ds1.GetString(ds1.GetOrdinal("nome_processo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao_operacao"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    // As in the other list methods, the collection is still returned after
                    // reporting, holding only the rows read before the error.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPCP - ObservableCollection<classEstoqueReservado> ListaEstoqueReservado()", ex.ToString());
                        MessageBox.Show("SelectsPCP - ListaItensPreParaRoteiros()" + Environment.NewLine + Environment.NewLine + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }                    
                }
            }
            return ListRoteiroRelatorio;
        }
    }
}
