/*
 * Loads product structure links from PostgreSQL into observable collections for the screens. Each
 * link is a produto_estrutura row that ties a parent product (id_pai) to a child product
 * (id_prod), and the rows are joined with produto_cad for product details. When
 * SharedVariables.apps.VersaoWeb is set, the four list methods and RetUnidUso hand the request to
 * web-service clients instead of opening a connection; BuscaMaxId and VerificaSePasta always query
 * the database. Each list method replaces its public collection property, fills it row by row and
 * returns that same instance, so callers can use either the property or the return value. On any
 * exception the method first offers the text to Aux.MessagemErrosPostgres; only when that returns
 * false is the error emailed and shown in a message box. The method then returns whatever it
 * gathered before the failure: a partial list, "", 0 or false.
 */
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.Classes;
using EvreVik.Email;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectEstruturas
    {
        /// <summary>
        /// Current WPF application cast with as, so this holds null rather than throwing if the
        /// running application is not an App.
        /// </summary>
        private App app = Application.Current as App;
        /// <summary>
        /// Used only in the catch blocks, to email the full exception text together with the method
        /// label.
        /// </summary>
        EnviaEmailSSL eEmail = new EnviaEmailSSL();
        /// <summary>
        /// Its MessagemErrosPostgres result decides whether an exception still needs the email and
        /// the message box; false means it was not handled there.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Web client for structures; the four list methods use it instead of the database whenever
        /// VersaoWeb is set.
        /// </summary>
        EvreVik.classWebServiceRestFull.classWebEstruturas webEstruturas = new classWebServiceRestFull.classWebEstruturas();
        /// <summary>
        /// Replaced by a new collection on each ListaEstrutura call, so a collection returned
        /// earlier keeps its old rows and is not cleared.
        /// </summary>
        public ObservableCollection<classEstrutura> ListEstrutura { get; set; }
        /// <summary>
        /// Replaced on each ListaViewEstrutura call; rows carry the extra view-only values the
        /// constructor is given as zeros, false, an empty string and a zero Thickness.
        /// </summary>
        public ObservableCollection<classViewEstrutura> ListViewEstrutura { get; set; }
        /// <summary>
        /// Replaced on each ListaComposicao call; unlike ListEstrutura it only ever holds links
        /// whose validity window covers the database server's current date.
        /// </summary>
        public ObservableCollection<classEstrutura> ListComposicao { get; set; }
        /// <summary>
        /// Replaced on each ApenasNivel1MatPrima call; holds first-level children that have no
        /// structure of their own.
        /// </summary>
        public ObservableCollection<classEstruturaPCP> ListMatPrimaNivel1 { get; set; }
        public async Task<ObservableCollection<classViewEstrutura>> ListaViewEstrutura(string StrCnn, string ID_Codigo, string Tipo, int Aux_Id = 0)
        {
            // A fresh collection is created before the web branch, so even in web mode the
            // property is reset before the client result is assigned.
            ListViewEstrutura = new ObservableCollection<classViewEstrutura>();


            // Web mode ignores StrCnn and Aux_Id and returns exactly what the web client returns,
            // without the local error handling below.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListViewEstrutura = await webEstruturas.ListaViewEstrutura(ID_Codigo, Tipo);
                return ListViewEstrutura;
            }

            // The using block disposes the connection on both the normal path and after the catch
            // block has run.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                // Open, query and reading all sit inside this try, so a failure at any step,
                // including a NULL read by a typed getter, ends in the same catch.
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // In this mode cod_pai comes from a correlated subquery on the parent's
                    // product row, and there is no ORDER BY, so row order is whatever the database
                    // yields. Example: Aux_Id 0 adds nothing; Aux_Id 15 appends " and id='15'",
                    // and the quoted literal is converted by PostgreSQL to the id column's type.
                    if (Tipo.Equals("ID_FILHO"))
                        SQL = "SELECT (select r.codigo from produto_cad r where r.id_prod = e.id_pai) as cod_pai, p.codigo as cod_filho, p.descricao, p.contem_estrutura, p.localizador, p.unid_uso, p.peso, p.custo_com_imp, p.custo_sem_imp,p.ax_padrao, p.controlar_estoque, p.qtd_estq_pa, p.id_grupo, e.* from produto_estrutura e, produto_cad p where e.id_prod = p.id_prod and e.id_prod = @ID_Codigo" + (Aux_Id > 0 ? " and id='" + Aux_Id.ToString() + "'" : "");
                    else if (Tipo.Equals("IDs"))
                    {
                        // Derived table AA lists every link whose parent has id_prod equal to
                        // ID_Codigo, together with the parent's codigo as cod_pai. It is joined
                        // back to produto_estrutura on both parent and child, and to produto_cad
                        // for the child's details. The result is sorted by the child's code.
                        SQL = "select e.id, e.id_pai,aa.cod_pai, e.id_prod, p.id_grupo, p.codigo as cod_filho, p.descricao, e.qtd, p.unid_uso, p.peso, p.custo_com_imp, p.custo_sem_imp, e.flg_custo,e.check_list, e.packing_list,e.tercerizado, e.ini_validade, e.fim_validade,e.item_fantasma, p.contem_estrutura, e.pasta, e.item_valido " +
                            ", p.localizador, p.ax_padrao, p.controlar_estoque, p.qtd_estq_pa, e.data_criacao from produto_estrutura e, produto_cad p, (select es.id_pai, pr.codigo as cod_pai, es.id_prod from produto_estrutura es, produto_cad pr where es.id_pai = pr.id_prod and pr.id_prod = @ID_Codigo) as AA where aa.id_pai = e.id_pai and e.id_prod = p.id_prod and aa.id_prod = e.id_prod and aa.id_pai = @ID_Codigo order by cod_filho";
                    }
                    else
                    {
                        // Same join as the "IDs" branch, but the parent is found by its codigo
                        // text, so ID_Codigo must be a product code here rather than a numeric id.
                        SQL = "select e.id, e.id_pai,aa.cod_pai, e.id_prod, p.id_grupo, p.codigo as cod_filho, p.descricao, e.qtd, p.unid_uso, p.peso, p.custo_com_imp, p.custo_sem_imp, e.flg_custo,e.check_list, e.packing_list,e.tercerizado, e.ini_validade, e.fim_validade,e.item_fantasma,p.contem_estrutura, e.pasta, e.item_valido " +
                            " , p.localizador, p.ax_padrao, p.controlar_estoque, p.qtd_estq_pa, e.data_criacao from produto_estrutura e, produto_cad p, (select es.id_pai, pr.codigo as cod_pai, es.id_prod from produto_estrutura es, produto_cad pr where es.id_pai = pr.id_prod and pr.codigo = @ID_Codigo) as AA where aa.id_pai = e.id_pai and e.id_prod = p.id_prod and aa.id_prod = e.id_prod and aa.cod_pai = @ID_Codigo order by cod_filho";
                    }
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // NpgsqlDbType.Unknown sends the string untyped, letting PostgreSQL
                        // resolve it against the compared column. That is why one string parameter
                        // serves both the integer id columns and the codigo column. A null
                        // ID_Codigo is sent as "".
                        Cmd1.Parameters.AddWithValue("ID_Codigo", NpgsqlDbType.Unknown, ID_Codigo ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // An empty result skips the loop and returns the empty collection
                            // created above.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // View rows never get an icon; the empty string is passed
                                    // straight into the constructor.
                                    string img_contem_estrutura = "";
                                    string localizador = "";

                                    // localizador is the only column checked for NULL, and a NULL
                                    // becomes "". Every other column is read with a typed getter,
                                    // so a NULL in any of them throws and ends the loop in the
                                    // catch with the rows added so far.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("localizador")))
                                        localizador = ds1.GetString(ds1.GetOrdinal("localizador"));

                                    // Argument order must match the classViewEstrutura constructor
                                    // exactly. Values not read from the query are passed as
                                    // literal 0, false, "" and a zero Thickness, ax_padrao is read
                                    // as a 16-bit integer, and data_criacao comes last.
                                    ListViewEstrutura.Add(new classViewEstrutura(0,
                                                                              ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                              0,
                                                                              ds1.GetInt32(ds1.GetOrdinal("id_pai")),
                                                                              ds1.GetString(ds1.GetOrdinal("cod_pai")),
                                                                              ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                                                              ds1.GetInt32(ds1.GetOrdinal("id_grupo")),
                                                                              ds1.GetString(ds1.GetOrdinal("cod_filho")),
                                                                              ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                                                              ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("peso")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("flg_custo")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("check_list")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("packing_list")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("tercerizado")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("pasta")),
                                                                              ds1.GetDateTime(ds1.GetOrdinal("ini_validade")),
                                                                              ds1.GetDateTime(ds1.GetOrdinal("fim_validade")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("item_fantasma")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("item_valido")),
                                                                              img_contem_estrutura,
                                                                              ds1.GetDecimal(ds1.GetOrdinal("custo_com_imp")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("custo_sem_imp")),
                                                                              0,
                                                                              0,
                                                                              localizador,
                                                                              0,
                                                                              ds1.GetInt16(ds1.GetOrdinal("ax_padrao")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pa")),
                                                                              false,
                                                                              new Thickness(0, 0, 0, 0),
                                                                              "",
                                                                              ds1.GetDateTime(ds1.GetOrdinal("data_criacao"))
                                                                              )
                                                                       );
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The whole exception text, stack trace included, is passed to the helper; it
                    // is not just the message.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        // The label names this class and method so the emailed report identifies
                        // where the query failed.
                        eEmail.EnviaErro("SelectEstruturas - ListaViewEstrutura()", ex.ToString());
                        // The message box blocks until dismissed and shows the full exception text
                        // under an information icon.
                        MessageBox.Show("SelectEstruturas - ListaViewEstrutura()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // Reached both after a normal read and after a caught error, so callers cannot tell a
            // failed query from an empty one by the result alone.
            return ListViewEstrutura;
        }
        /// <summary>
        /// Same Tipo convention as ListaViewEstrutura, except that "ID_FILHO" uses the AA join on
        /// the child id and no Aux_Id filter exists. Each row also gets an icon path chosen from
        /// its flags and its validity window, computed here on the client. No rows are filtered out
        /// by validity; expired links are only marked.
        /// </summary>
        public async Task<ObservableCollection<classEstrutura>> ListaEstrutura(string StrCnn, string ID_Codigo, string Tipo)
        {
            ListEstrutura = new ObservableCollection<classEstrutura>();


            if (SharedVariables.apps.VersaoWeb)
            {
                ListEstrutura = await webEstruturas.ListaEstrutura(ID_Codigo, Tipo);
                return ListEstrutura;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Tipo is compared with ordinal, case-sensitive Equals, so "id_filho" falls
                    // through to the code-based branch.
                    if (Tipo.Equals("ID_FILHO"))
                    {
                        // AA here filters on es.id_prod, so the result is every link in which
                        // ID_Codigo is the child, one row per parent. Each row carries that
                        // parent's code as cod_pai. The product columns describe the child in
                        // every row.
                        SQL = "select e.id, e.id_pai,aa.cod_pai, e.id_prod, p.id_grupo, p.codigo as cod_prod, p.descricao, e.qtd, p.unid_uso, p.peso, p.custo_com_imp, p.custo_sem_imp, e.flg_custo,e.check_list, e.packing_list,e.tercerizado, e.ini_validade, e.fim_validade,e.item_fantasma, p.contem_estrutura, e.pasta, e.item_valido " +
                            ", p.localizador, p.ax_padrao, p.controlar_estoque, p.qtd_estq_pa from produto_estrutura e, produto_cad p, (select es.id_pai, pr.codigo as cod_pai, es.id_prod from produto_estrutura es, produto_cad pr where es.id_pai = pr.id_prod and es.id_prod = @ID_Codigo) as AA where aa.id_pai = e.id_pai and e.id_prod = p.id_prod and aa.id_prod = e.id_prod and aa.id_prod = @ID_Codigo order by cod_prod";

                    }
                    else if (Tipo.Equals("IDs"))
                    {
                        // Children of the parent whose id_prod equals ID_Codigo, with the child's
                        // code aliased cod_prod and used for ordering.
                        SQL = "select e.id, e.id_pai,aa.cod_pai, e.id_prod, p.id_grupo, p.codigo as cod_prod, p.descricao, e.qtd, p.unid_uso, p.peso, p.custo_com_imp, p.custo_sem_imp, e.flg_custo,e.check_list, e.packing_list,e.tercerizado, e.ini_validade, e.fim_validade,e.item_fantasma, p.contem_estrutura, e.pasta, e.item_valido " +
                            ", p.localizador, p.ax_padrao, p.controlar_estoque, p.qtd_estq_pa from produto_estrutura e, produto_cad p, (select es.id_pai, pr.codigo as cod_pai, es.id_prod from produto_estrutura es, produto_cad pr where es.id_pai = pr.id_prod and pr.id_prod = @ID_Codigo) as AA where aa.id_pai = e.id_pai and e.id_prod = p.id_prod and aa.id_prod = e.id_prod and aa.id_pai = @ID_Codigo order by cod_prod";
                    }
                    else
                    {
                        // Children of the parent whose codigo equals ID_Codigo; otherwise
                        // identical to the "IDs" query.
                        SQL = "select e.id, e.id_pai,aa.cod_pai, e.id_prod, p.id_grupo, p.codigo as cod_prod, p.descricao, e.qtd, p.unid_uso, p.peso, p.custo_com_imp, p.custo_sem_imp, e.flg_custo,e.check_list, e.packing_list,e.tercerizado, e.ini_validade, e.fim_validade,e.item_fantasma,p.contem_estrutura, e.pasta, e.item_valido  " +
                            ", p.localizador, p.ax_padrao, p.controlar_estoque, p.qtd_estq_pa from produto_estrutura e, produto_cad p, (select es.id_pai, pr.codigo as cod_pai, es.id_prod from produto_estrutura es, produto_cad pr where es.id_pai = pr.id_prod and pr.codigo = @ID_Codigo) as AA where aa.id_pai = e.id_pai and e.id_prod = p.id_prod and aa.id_prod = e.id_prod and aa.cod_pai = @ID_Codigo order by cod_prod";
                    }
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Same untyped parameter as in ListaViewEstrutura, so the value is
                        // compared against either an id column or a code column depending on the
                        // branch chosen.
                        Cmd1.Parameters.AddWithValue("ID_Codigo", NpgsqlDbType.Unknown, ID_Codigo ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string img_contem_estrutura = "";
                                    string localizador = "";

                                    // For a product with its own structure, each later assignment
                                    // overrides earlier ones, giving priority pasta, then phantom
                                    // or out-of-validity, then checklist and packing marks, then
                                    // the blue folder. Out of validity means now is at or before
                                    // ini_validade or at or after fim_validade, compared with the
                                    // client clock. Example: packing_list true, check_list false,
                                    // not phantom, within validity, pasta false gives
                                    // folder-mark-vermelho; setting pasta true turns it
                                    // orange-folder.
                                    if (ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")))
                                    {
                                        //Com filhos
                                        img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\blue-folder.png";

                                        // Both flags give the combined mark. With only one flag
                                        // set, the matching single-colour mark replaces the blue
                                        // folder.
                                        if (ds1.GetBoolean(ds1.GetOrdinal("packing_list")) && ds1.GetBoolean(ds1.GetOrdinal("check_list")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vd-vm.png";
                                        else if (ds1.GetBoolean(ds1.GetOrdinal("packing_list")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vermelho.png";
                                        else if (ds1.GetBoolean(ds1.GetOrdinal("check_list")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-verde.png";

                                        //fora da validade
                                        if (ds1.GetBoolean(ds1.GetOrdinal("item_fantasma")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\black-folder.png";
                                        else if (DateTime.Now <= ds1.GetDateTime(ds1.GetOrdinal("ini_validade")) || DateTime.Now >= ds1.GetDateTime(ds1.GetOrdinal("fim_validade")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\red-folder.png";

                                        //Pasta
                                        if (ds1.GetBoolean(ds1.GetOrdinal("pasta")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\orange-folder.png";
                                    }
                                    else
                                    {
                                        //Sem filhos
                                        if (ds1.GetBoolean(ds1.GetOrdinal("item_fantasma")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\ghost-icon.png";
                                        else
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folha16x16.png";

                                        // For a product without structure the ghost or leaf icon
                                        // is only a default: any checklist or packing mark
                                        // replaces it, and item_valido false replaces everything.
                                        // Example: phantom with check_list true shows mark_verde,
                                        // not the ghost icon.
                                        if (ds1.GetBoolean(ds1.GetOrdinal("check_list")) && ds1.GetBoolean(ds1.GetOrdinal("packing_list")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vd_vm.png";
                                        else if (ds1.GetBoolean(ds1.GetOrdinal("check_list")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_verde.png";
                                        else if (ds1.GetBoolean(ds1.GetOrdinal("packing_list")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vermelho.png";
                                        // An invalid item always shows the delete icon, whatever
                                        // the other flags say.
                                        if (!ds1.GetBoolean(ds1.GetOrdinal("item_valido")))
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\delete_x_16x16.png";
                                    }


                                    // NULL localizador becomes "", so the constructor never
                                    // receives null for it.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("localizador")))
                                    {
                                        localizador = ds1.GetString(ds1.GetOrdinal("localizador"));
                                    }

                                    // Argument order must match the classEstrutura constructor.
                                    // The literal 0 fills a slot the query does not supply, and
                                    // the computed icon path sits between item_valido and the two
                                    // cost columns.
                                    ListEstrutura.Add(new classEstrutura(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                              ds1.GetInt32(ds1.GetOrdinal("id_pai")),
                                                                              ds1.GetString(ds1.GetOrdinal("cod_pai")),
                                                                              ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                                                              ds1.GetInt32(ds1.GetOrdinal("id_grupo")),
                                                                              ds1.GetString(ds1.GetOrdinal("cod_prod")),
                                                                              ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                                                              ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("peso")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("flg_custo")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("check_list")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("packing_list")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("tercerizado")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("pasta")),
                                                                              ds1.GetDateTime(ds1.GetOrdinal("ini_validade")),
                                                                              ds1.GetDateTime(ds1.GetOrdinal("fim_validade")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("item_fantasma")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("item_valido")),
                                                                              img_contem_estrutura,
                                                                              ds1.GetDecimal(ds1.GetOrdinal("custo_com_imp")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("custo_sem_imp")),
                                                                              localizador,
                                                                              0,
                                                                              ds1.GetInt16(ds1.GetOrdinal("ax_padrao")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pa"))
                                                                              )
                                                                       );
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same reporting path as the other methods; when the helper returns true,
                    // nothing is emailed or shown.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        eEmail.EnviaErro("SelectEstruturas - ListaEstrutura()", ex.ToString());
                        MessageBox.Show("SelectEstruturas - ListaEstrutura()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // After an error this returns the rows read before the failure, or an empty
            // collection.
            return ListEstrutura;
        }
        /// <summary>
        /// Accepts "ID_FILHO", meaning links where ID_Codigo is the child, or "ID", meaning
        /// children of parent id ID_Codigo; note "ID" here, not "IDs". Both queries keep only links
        /// with ini_validade &lt;= CURRENT_DATE and fim_validade &gt; CURRENT_DATE on the server,
        /// so expired links never appear. The icon test still compares against the client clock,
        /// though, and the two clocks need not agree.
        /// </summary>
        public async Task<ObservableCollection<classEstrutura>> ListaComposicao(string StrCnn, string ID_Codigo, string Tipo)
        {
            ListComposicao = new ObservableCollection<classEstrutura>();


            // Web mode passes Tipo unchanged, so the web client receives the same "ID_FILHO" or
            // "ID" strings.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListComposicao = await webEstruturas.ListaComposicao(ID_Codigo, Tipo);
                return ListComposicao;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Like the other methods, this uses case-sensitive matching on the exact Tipo
                    // string.
                    if (Tipo.Equals("ID_FILHO"))
                    {
                        // Same child-based AA join as ListaEstrutura's "ID_FILHO" branch, plus the
                        // server-side validity window.
                        SQL = "select e.id, e.id_pai, aa.cod_pai, e.id_prod, p.id_grupo, p.codigo as cod_prod, p.descricao, e.qtd, p.unid_uso, p.peso, p.custo_com_imp, p.custo_sem_imp, e.flg_custo,e.check_list, e.packing_list,e.tercerizado, e.ini_validade, e.fim_validade,e.item_fantasma, p.contem_estrutura, e.pasta, e.item_valido" +
                            ", p.localizador, p.ax_padrao, p.controlar_estoque, p.qtd_estq_pa from produto_estrutura e, produto_cad p, (select es.id_pai, pr.codigo as cod_pai, es.id_prod from produto_estrutura es, produto_cad pr where es.id_pai = pr.id_prod and es.id_prod = @ID_Codigo) as AA where aa.id_pai = e.id_pai and e.id_prod = p.id_prod and aa.id_prod = e.id_prod and aa.id_prod = @ID_Codigo and e.ini_validade <= CURRENT_DATE and e.fim_validade > CURRENT_DATE order by cod_prod";
                    }
                    else if (Tipo.Equals("ID"))
                    {
                        // Same parent-id join as ListaEstrutura's "IDs" branch, plus the
                        // server-side validity window; a link whose fim_validade is today is
                        // already excluded.
                        SQL = "select e.id, e.id_pai, aa.cod_pai, e.id_prod, p.id_grupo, p.codigo as cod_prod, p.descricao, e.qtd, p.unid_uso, p.peso, p.custo_com_imp, p.custo_sem_imp, e.flg_custo,e.check_list, e.packing_list,e.tercerizado, e.ini_validade, e.fim_validade,e.item_fantasma, p.contem_estrutura, e.pasta, e.item_valido, " +
                            "p.localizador, p.ax_padrao, p.controlar_estoque, p.qtd_estq_pa from produto_estrutura e, produto_cad p, (select es.id_pai, pr.codigo as cod_pai, es.id_prod from produto_estrutura es, produto_cad pr where es.id_pai = pr.id_prod and pr.id_prod = @ID_Codigo) as AA where aa.id_pai = e.id_pai and e.id_prod = p.id_prod and aa.id_prod = e.id_prod and aa.id_pai = @ID_Codigo and e.ini_validade <= CURRENT_DATE and e.fim_validade > CURRENT_DATE order by cod_prod";
                    }
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Null ID_Codigo is sent as "", as in the other list methods.
                        Cmd1.Parameters.AddWithValue("ID_Codigo", NpgsqlDbType.Unknown, ID_Codigo ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string img_contem_estrutura = "";
                                    string localizador = "";

                                    // Same icon priority rules as ListaEstrutura; the two blocks
                                    // must stay identical or the two lists will show different
                                    // icons for the same link.
                                    if (ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")))
                                    {
                                        //Com filhos
                                        img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\blue-folder.png";

                                        // The combined mark needs both flags; with one flag only
                                        // the single-colour folder mark is used.
                                        if (ds1.GetBoolean(ds1.GetOrdinal("packing_list")) && ds1.GetBoolean(ds1.GetOrdinal("check_list")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vd-vm.png";
                                        }
                                        else if (ds1.GetBoolean(ds1.GetOrdinal("packing_list")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vermelho.png";
                                        }
                                        else if (ds1.GetBoolean(ds1.GetOrdinal("check_list")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-verde.png";
                                        }

                                        //fora da validade
                                        if (ds1.GetBoolean(ds1.GetOrdinal("item_fantasma")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\black-folder.png";
                                        }
                                        else if (DateTime.Now <= ds1.GetDateTime(ds1.GetOrdinal("ini_validade")) || DateTime.Now >= ds1.GetDateTime(ds1.GetOrdinal("fim_validade")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\red-folder.png";
                                        }

                                        //Pasta
                                        if (ds1.GetBoolean(ds1.GetOrdinal("pasta")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\orange-folder.png";
                                        }
                                    }
                                    else
                                    {
                                        //Sem filhos
                                        if (ds1.GetBoolean(ds1.GetOrdinal("item_fantasma")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\ghost-icon.png";
                                        }
                                        else
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folha16x16.png";
                                        }

                                        // Marks replace the ghost or leaf default set just above.
                                        if (ds1.GetBoolean(ds1.GetOrdinal("check_list")) && ds1.GetBoolean(ds1.GetOrdinal("packing_list")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vd_vm.png";
                                        }
                                        else if (ds1.GetBoolean(ds1.GetOrdinal("check_list")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_verde.png";
                                        }
                                        else if (ds1.GetBoolean(ds1.GetOrdinal("packing_list")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vermelho.png";
                                        }
                                        // Checked last in the leaf branch, so an invalid item
                                        // always shows the delete icon.
                                        if (!ds1.GetBoolean(ds1.GetOrdinal("item_valido")))
                                        {
                                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\delete_x_16x16.png";
                                        }
                                    }


                                    // NULL localizador becomes an empty string.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("localizador")))
                                    {
                                        localizador = ds1.GetString(ds1.GetOrdinal("localizador"));
                                    }

                                    // Same constructor and argument order as in ListaEstrutura, so
                                    // the two lists hold interchangeable classEstrutura rows.
                                    ListComposicao.Add(new classEstrutura(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                              ds1.GetInt32(ds1.GetOrdinal("id_pai")),
                                                                              ds1.GetString(ds1.GetOrdinal("cod_pai")),
                                                                              ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                                                              ds1.GetInt32(ds1.GetOrdinal("id_grupo")),
                                                                              ds1.GetString(ds1.GetOrdinal("cod_prod")),
                                                                              ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                                                              ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("peso")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("flg_custo")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("check_list")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("packing_list")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("tercerizado")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("pasta")),
                                                                              ds1.GetDateTime(ds1.GetOrdinal("ini_validade")),
                                                                              ds1.GetDateTime(ds1.GetOrdinal("fim_validade")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("item_fantasma")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("item_valido")),
                                                                              img_contem_estrutura,
                                                                              ds1.GetDecimal(ds1.GetOrdinal("custo_com_imp")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("custo_sem_imp")),
                                                                              localizador,
                                                                              0,
                                                                              ds1.GetInt16(ds1.GetOrdinal("ax_padrao")),
                                                                              ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pa"))
                                                                              )
                                                                       );
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors the helper does not handle are emailed and then shown.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        eEmail.EnviaErro("SelectEstruturas - ListaComposicao()", ex.ToString());
                        MessageBox.Show("SelectEstruturas - ListaComposicao()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // Returns the rows gathered so far, which may be partial after an error.
            return ListComposicao;
        }
        /// <summary>
        /// Returns the currently valid direct children of the parent whose id_prod equals
        /// ID_Codigo, keeping only children whose product has no structure of its own.
        /// Sub-assemblies are left out, not expanded, so materials below them are not listed.
        /// Example: a parent with a screw, a plate and a sub-assembly yields two rows.
        /// </summary>
        public async Task<ObservableCollection<classEstruturaPCP>> ApenasNivel1MatPrima(string StrCnn, string ID_Codigo)
        {
            ListMatPrimaNivel1 = new ObservableCollection<classEstruturaPCP>();


            if (SharedVariables.apps.VersaoWeb)
            {
                // Web mode delegates to the web client with the id alone; there is no Tipo in this
                // method.
                ListMatPrimaNivel1 = await webEstruturas.ApenasNivel1MatPrima(ID_Codigo);
                return ListMatPrimaNivel1;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The selected columns are a subset of those used elsewhere, with no costs,
                    // flags, validity dates or id_grupo, matching what classEstruturaPCP is given
                    // below. The contem_estrutura = false condition is what drops sub-assemblies.
                    SQL = "select e.id, e.id_pai, aa.cod_pai, e.id_prod, p.codigo as cod_prod, p.descricao, e.qtd, p.unid_uso, p.peso, e.tercerizado, p.contem_estrutura" +
                        ", p.localizador, p.ax_padrao, p.controlar_estoque from produto_estrutura e, produto_cad p, (select es.id_pai, pr.codigo as cod_pai, es.id_prod from produto_estrutura es, produto_cad pr where es.id_pai = pr.id_prod and pr.id_prod = @ID_Codigo) as AA where aa.id_pai = e.id_pai and e.id_prod = p.id_prod and aa.id_prod = e.id_prod and aa.id_pai = @ID_Codigo and e.ini_validade <= CURRENT_DATE and e.fim_validade > CURRENT_DATE and contem_estrutura = false order by cod_prod";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Untyped parameter compared with integer id columns; null becomes "".
                        Cmd1.Parameters.AddWithValue("ID_Codigo", NpgsqlDbType.Unknown, ID_Codigo ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Reset for each row, so one row's localizador never carries
                                    // into the next.
                                    string localizador = "";

                                    // Only localizador is NULL-tolerant here; a NULL in any other
                                    // selected column throws into the catch.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("localizador")))
                                    {
                                        localizador = ds1.GetString(ds1.GetOrdinal("localizador"));
                                    }

                                    // The first constructor argument is always "" here. The link
                                    // id e.id is selected but not passed, and ax_padrao is read as
                                    // a 16-bit integer.
                                    ListMatPrimaNivel1.Add(new classEstruturaPCP("",
                                                                            ds1.GetInt32(ds1.GetOrdinal("id_pai")),
                                                                            ds1.GetString(ds1.GetOrdinal("cod_pai")),
                                                                            ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                                                            ds1.GetString(ds1.GetOrdinal("cod_prod")),
                                                                            ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                            ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                                                            ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                                                            ds1.GetDecimal(ds1.GetOrdinal("peso")),
                                                                            ds1.GetBoolean(ds1.GetOrdinal("tercerizado")),
                                                                            ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")),
                                                                            localizador,
                                                                            ds1.GetInt16(ds1.GetOrdinal("ax_padrao")),
                                                                            ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque"))
                                                                            )
                                                                       );
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same reporting path as the other list methods.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        eEmail.EnviaErro("SelectEstruturas - ApenasNivel1MatPrima()", ex.ToString());
                        MessageBox.Show("SelectEstruturas - ApenasNivel1MatPrima()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // Returns the collection, which may be empty or partial.
            return ListMatPrimaNivel1;
        }
        /// <summary>
        /// Returns the unid_uso of one product. In web mode a new unit web client is created on
        /// each call. The empty string comes back when no product matches or when an error was
        /// caught.
        /// </summary>
        public async Task<string> RetUnidUso(string StrConn, string id_prod)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                // Built per call instead of being kept as a field like webEstruturas.
                EvreVik.classWebServiceRestFull.classWebUnidade wUnidade = new classWebServiceRestFull.classWebUnidade();
                return await wUnidade.RetUnidUso(id_prod);
            }

            using (NpgsqlConnection Conex = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex.Open();
                    // Matches on the product's id only; there is no join with produto_estrutura.
                    string SQL_ID = "select p.unid_uso from produto_cad p where p.id_prod = @id_prod";
                    using (NpgsqlCommand Cmd2 = new NpgsqlCommand(SQL_ID, Conex))
                    {
                        // The string id is sent untyped for PostgreSQL to compare with the id_prod
                        // column; null becomes "".
                        Cmd2.Parameters.AddWithValue("id_prod", NpgsqlDbType.Unknown, id_prod ?? "");
                        using (NpgsqlDataReader ds2 = Cmd2.ExecuteReader())
                        {
                            if (ds2.HasRows)
                            {
                                // The return inside the loop means only the first row is ever
                                // read.
                                while (ds2.Read())
                                {
                                    // A NULL unid_uso throws here and is handled by the catch,
                                    // after which "" is returned.
                                    return ds2.GetString(ds2.GetOrdinal("unid_uso"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors not handled by the helper are emailed and shown before falling
                    // through to "".
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        eEmail.EnviaErro("SelectEstruturas - RetUnidUso()", ex.ToString());
                        MessageBox.Show("SelectEstruturas - RetUnidUso()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // Reached when there was no matching row or when an error was caught.
            return "";
        }
        /// <summary>
        /// Synchronous, with no web branch, so it always needs a working connection string. Returns
        /// the largest link id in produto_estrutura. Example: ids 3, 7 and 12 give 12. An empty
        /// table and a caught error both return 0.
        /// </summary>
        public int BuscaMaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // MAX over an empty table still returns one row, holding NULL, so the IsDBNull
                    // check below is what yields 0 in that case.
                    SQL = "SELECT Max(id) as id from produto_estrutura;";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Only a non-NULL maximum is returned; a NULL falls out of the
                                    // loop to the final return.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id")))
                                        return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is reported and then the method returns 0, the same value as for
                    // an empty table.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        eEmail.EnviaErro("SelectEstruturas - BuscaMaxId()", ex.ToString());
                        MessageBox.Show("SelectEstruturas - BuscaMaxId()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // Default for an empty table, a NULL maximum or a caught error.
            return 0;
        }
        /// <summary>
        /// Despite the async signature it contains no await, so the query completes before the task
        /// is returned. It has no web branch. Returns true when the product's id_grupo is negative.
        /// Example: -1 gives true; 0 or 5 gives false. A missing product or a caught error also
        /// gives false.
        /// </summary>
        public async Task<bool> VerificaSePasta(string StrCnn, int id_pai)
        {

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The integer is written into the SQL as a quoted literal, which PostgreSQL
                    // converts to the id_prod column's type.
                    SQL = "SELECT id_grupo from produto_cad where id_prod ='" + id_pai.ToString() + "';";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Only the first matching row decides the result; a NULL
                                    // id_grupo throws into the catch and ends as false.
                                    return ds1.GetInt32(ds1.GetOrdinal("id_grupo")) < 0 ? true : false;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors not handled by the helper are emailed and shown before returning
                    // false.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        eEmail.EnviaErro("SelectEstruturas - VerificaSePasta()", ex.ToString());
                        MessageBox.Show("SelectEstruturas - VerificaSePasta()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // False covers three cases: no such product, an empty result and a caught error.
            return false;
        }
    }
}
