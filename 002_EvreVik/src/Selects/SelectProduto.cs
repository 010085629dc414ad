/*
 * Reads product data from PostgreSQL through Npgsql and turns the rows into observable collections
 * and single values for the WPF screens. It covers product search, client and supplier links,
 * barcodes, NFe import lines, promotions, quantity discounts, best sellers and the PDV favourites
 * grid. Many methods first check SharedVariables.apps.VersaoWeb and, when it is set, return the
 * result of a REST service class without touching the database. In the database path a method
 * opens its own connection, runs one SQL statement, copies each row into local defaults guarded by
 * null checks, and fills a collection property that it recreates on every call. Query errors are
 * caught in the method that ran them: unless Aux.MessagemErrosPostgres returns true, the error is
 * e-mailed through EnviaErro, usually shown in a MessageBox, and the method returns what it has
 * gathered so far or a default. Barcode writes go through ClassUpdate.ExcSql and SalvarCodBarra,
 * and BuscaProdCodBarra reuses ListaProduto.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ViewModel;
using System.Windows;
using Npgsql;
using NpgsqlTypes;
using System.Data;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using EvreVik.ViewModel;

namespace EvreVik.Selects
{
    /// <summary>
    /// An instance keeps the latest result of each query in its public collection properties. A
    /// later call replaces the property with a new collection instead of clearing the old one, so a
    /// view still bound to the earlier collection keeps showing the earlier rows until it is given
    /// the new reference, which is also the method's return value.
    /// </summary>
    public class SelectProduto
    {
        /// <summary>
        /// Helper object used here for three things: building the accent-insensitive LIKE clause
        /// through LikeAprimorado, deciding through MessagemErrosPostgres whether an error gets
        /// reported, and truncating the best-seller percentages through Truncar.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        App app = Application.Current as App;
        public ObservableCollection<classProduto> ListProduto { get; set; }
        /// <summary>
        /// Turns the raw photo bytes read in SelectProdPreferencial into a BitmapImage through
        /// DecodificarFoto.
        /// </summary>
        classFoto auxFoto = new classFoto();
        public ObservableCollection<classProdBarra> ListCodBarras { get; set; }
        /// <summary>
        /// Runs standalone statements that take their own connection string: creating the unaccent
        /// extension, switching the padrao flag on barcodes, and resetting the barcode id sequence
        /// after a key clash.
        /// </summary>
        ClassUpdate CRUD = new ClassUpdate();
        /// <summary>
        /// Sends error reports. Each catch block passes a label naming the method plus the
        /// exception text, and ListaProduto and SalvarCodBarra also prepend the SQL that failed.
        /// </summary>
        EvreVik.Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        /// <summary>
        /// REST clients used when SharedVariables.apps.VersaoWeb is set; each one mirrors a
        /// database method of this class and returns objects of the same collection types, so
        /// callers get the same kind of result in both modes.
        /// </summary>
        EvreVik.classWebServiceRestFull.classWebProduto wProduto = new EvreVik.classWebServiceRestFull.classWebProduto();
        EvreVik.classWebServiceRestFull.classWebCodBarra webBarras = new EvreVik.classWebServiceRestFull.classWebCodBarra();
        EvreVik.classWebServiceRestFull.classWebAuxSelectNFe wAuxNFe = new EvreVik.classWebServiceRestFull.classWebAuxSelectNFe();
        public ObservableCollection<classProdForncedor> ListProdForn { get; set; }
        public ObservableCollection<ClassProdDescQtd> ListProdDescQtd { get; set; }
        public ObservableCollection<classProdCliente> ListProdCliente { get; set; }
        public ObservableCollection<ClassProdPromocao> ListProdPromocao { get; set; }
        public ObservableCollection<ClassProdMaisVendido> ListProdMaisVendido { get; set; }
        public ObservableCollection<ClassProdutoDetalheGram> ListProdDetalhe { get; set; }
        public ObservableCollection<PdvProdPreferencial> ListProdPreferencial { get; set; }
        public ObservableCollection<ClassProdutoDetalheGram> ListProdDetalheBarra { get; set; }

        private static NpgsqlParameter ParametroTexto(string nome, string valor)
        {
            return new NpgsqlParameter(nome, NpgsqlDbType.Unknown) { Value = valor ?? "" };
        }

        /// <summary>
        /// Main product search. TipoBusca chooses the WHERE clause, Busca is the search text, and
        /// id_cliflor other than 0 switches to a query that also returns that client's own product
        /// code. Every branch selects the full produto_cad row plus cst_desc from cst_icms and
        /// aliq_ipi from ncm_cest, because the row reader below asks for all of those columns by
        /// name. SemLimite only matters when Busca is empty and the branch appends Limite.
        /// </summary>
        public async Task<ObservableCollection<classProduto>>ListaProduto(string StrCnn,string Busca, string TipoBusca, int id_cliflor, bool SemLimite = false)
        {
            string SQL = "";
            // Recreated before the web check so that ListProduto is never left holding the result
            // of an earlier search when this call fails early.
            ListProduto = new ObservableCollection<classProduto>();
            // In web mode the REST service receives the same three search arguments; SemLimite and
            // StrCnn are not passed on.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListProduto = await wProduto.ListaProduto(Busca, TipoBusca, id_cliflor);
                return ListProduto;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    int Index = 0;
                    // Row cap used only when Busca is empty, so an empty search box lists at most
                    // 50 products. Example: Busca "" with SemLimite false ends the SQL with "
                    // Limit 50;", SemLimite true ends it with ";", and any non-empty Busca also
                    // ends with ";" and returns every match.
                    string Limite = " Limit 50;";
                    if (SemLimite) Limite = ";";
                    // Holds the trimmed codes of a pipe-separated CODIGO search; index i of this
                    // list becomes parameter cod{i} when the command is built, so the names
                    // written into the SQL and the parameters added later line up.
                    List<string> ListaCodigos = new List<string>();
                    // Branch for searches without a client. The default at the end of this chain
                    // matches Busca anywhere in codigo or, through LikeAprimorado, in p.descricao,
                    // restricted to id_grupo > 0 and ordered by code then description.
                    if (id_cliflor == 0)
                    {
                        // An exact single-code match unless the pipe form below replaces it.
                        string BuscaAvancadaCodigo = "codigo = @busca";

                        // Several codes can be given at once separated by '|'. Example: Busca "A10
                        // | B20" splits into "A10 " and " B20", ListaCodigos becomes ["A10",
                        // "B20"], and the clause becomes "(codigo =@cod0 or codigo =@cod1)". An
                        // empty piece, as in "A10|", adds a code equal to the empty string.
                        if (TipoBusca.Equals("CODIGO") && Busca.Contains("|"))
                        {
                            BuscaAvancadaCodigo = "";
                            string newBusca = "";
                            string[] ArrayBusca = Busca.Split('|');

                            foreach (string c in ArrayBusca)
                            {
                                // The name is taken from the count before the Add, so the first
                                // code gets @cod0, the second @cod1, and so on.
                                string nomeParam = "@cod" + ListaCodigos.Count.ToString();
                                ListaCodigos.Add(c.Trim());
                                if (string.IsNullOrEmpty(newBusca))
                                    newBusca = "(codigo =" + nomeParam;
                                else
                                    newBusca = newBusca + " or codigo =" + nomeParam;

                            }
                            BuscaAvancadaCodigo = newBusca + ")";
                        }
                        if (TipoBusca.Equals("ID"))
                        {
                            SQL = "SELECT p.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi from produto_cad p left join cst_icms cst on p.cst_icms = cst.cst where id_prod = @busca and id_grupo > '0' order by p.codigo, p.descricao;";
                        }
                        else if (TipoBusca.Equals("CODIGO"))
                        {
                            // CODIGO uses the clause built above and has no ORDER BY. The DESC_PDV
                            // branch that follows keeps only active products (situacao 'A')
                            // allowed on the PDV and sorts preferential ones first, so the
                            // favourites show at the top of the PDV list.
                            SQL = "SELECT p.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi from produto_cad p left join cst_icms cst on p.cst_icms = cst.cst where " + BuscaAvancadaCodigo + " and id_grupo > '0';";
                        }
                        else if (TipoBusca.Equals("DESC_PDV")) SQL = "SELECT p.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi from produto_cad p left join cst_icms cst on p.cst_icms = cst.cst where id_grupo > 0 and p.situacao = 'A' and permite_venda_pdv = true and (codigo LIKE '%' || @busca || '%' or (" + Aux.LikeAprimorado("p.descricao", Busca) + ")) order by p.preferencial desc, p.codigo, p.descricao" + ((!string.IsNullOrEmpty(Busca) ? ";" : Limite));
                        else if (TipoBusca.Equals("TODOS_ID"))
                        {
                            // Without the id_grupo filter this form also finds products whose
                            // group is 0 or lower, which every other branch of this chain except
                            // BARRA and MARCA excludes.
                            SQL = "SELECT p.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi from produto_cad p left join cst_icms cst on p.cst_icms = cst.cst where id_prod = @busca order by p.codigo, p.descricao;";
                        }
                        else if (TipoBusca.Equals("SERV"))
                            SQL = "SELECT p.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi from produto_cad p left join cst_icms cst on p.cst_icms = cst.cst where id_grupo > 0 and (p.descricao like '%' || @busca || '%' or p.codigo LIKE '%' || @busca || '%') and id_tipo_servico is not null order by p.codigo, p.descricao" + ((!string.IsNullOrEmpty(Busca) ? ";" : Limite));
                        else if (TipoBusca.Equals("ESTRUTURA"))
                            SQL = "SELECT p.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi from produto_cad p left join cst_icms cst on p.cst_icms = cst.cst where id_grupo > 0 and (p.descricao like '%' || @busca || '%' or p.codigo LIKE '%' || @busca || '%') and contem_estrutura = TRUE order by p.codigo, p.descricao" + ((!string.IsNullOrEmpty(Busca) ? ";" : Limite));
                        else if (TipoBusca.Equals("TUDO_ABAIXO_MINIMO"))
                        {
                            // Lists active products below their minimum stock once pending
                            // supplier orders (pf.fase < 4) are counted. Stock is qtd_estq_mp when
                            // ax_padrao is 1 and qtd_estq_pa when it is 3; for any other ax_padrao
                            // the CASE yields NULL and the product is left out. Example: ax_padrao
                            // 1, qtd_estq_mp 5, a pending order of 3 and estoq_min 10 give 8 < 10,
                            // so it is listed. A product with several pending order lines is
                            // tested once per line and can appear once per line that passes.
                            SQL = "SELECT p.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi from produto_cad p left OUTER JOIN pedido_prod_fornec pf on p.id_prod = pf.id_prod and pf.fase < 4  left join cst_icms cst on p.cst_icms = cst.cst where p.situacao = 'A' and" +
                                " CASE WHEN p.ax_padrao = 1 THEN(qtd_estq_mp + (case WHEN pf.qtd is null then 0 else pf.qtd END)) < estoq_min WHEN p.ax_padrao = 3 THEN(qtd_estq_pa + (case WHEN pf.qtd is null then 0 else pf.qtd END)) < estoq_min END " +
                                " and (p.descricao like '%' || @busca || '%' or codigo LIKE '%' || @busca || '%') order by p.codigo, p.descricao;";
                        }
                        else if (TipoBusca.Equals("BARRA"))
                        {
                            // Exact barcode lookup through produto_cod_barra_ean; a barcode linked
                            // to several products returns each of them. This branch has no
                            // id_grupo or situacao filter.
                            SQL = "SELECT p.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi from produto_cad p left join cst_icms cst on p.cst_icms = cst.cst, produto_cod_barra_ean b WHERE p.id_prod = b.id_prod and b.barra = @busca;";
                        }
                        else if (TipoBusca.Equals("MARCA"))
                        {
                            // Matches the brand name from produto_marcas anywhere in the text. The
                            // WHERE on m.marca drops products without a brand even though the join
                            // is LEFT, and there is no group filter or ordering.
                            SQL = "SELECT P.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi, m.marca FROM produto_cad p LEFT JOIN produto_marcas m ON m.id = p.id_marca left join cst_icms cst on p.cst_icms = cst.cst WHERE m.marca LIKE '%' || @busca || '%';";
                        }
                        else
                            SQL = "SELECT p.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi from produto_cad p left join cst_icms cst on p.cst_icms = cst.cst where id_grupo > 0 and (codigo LIKE '%' || @busca || '%' or (" + Aux.LikeAprimorado("p.descricao", Busca) + ")) order by p.codigo, p.descricao" + ((!string.IsNullOrEmpty(Busca) ? ";" : Limite));
                    }
                    else
                    {
                        //Busca quando CLIENTE e buscar COD CLIENTE
                        if (TipoBusca.Equals("TODOS_FORNE"))
                            SQL = "SELECT aa.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = aa.cod_ncm ) as aliq_ipi from (Select * from produto_cad LEFT OUTER JOIN (select pc.id_prod, pc.cod_fornecedor from produto_fornecedor pc) as pf USING(id_prod)) as AA left join cst_icms cst on AA.cst_icms = cst.cst where id_grupo > 0 and(AA.descricao like @busca || '%' or codigo LIKE @busca || '%' or cod_fornecedor like @busca || '%') order by codigo, AA.descricao" + ((!string.IsNullOrEmpty(Busca) ? ";" : Limite));
                        else
                        {
                            if (TipoBusca.Equals("ID"))  //Busca pelo ID
                            {
                                // id_cliflor is an int written into the SQL as a quoted literal.
                                // In the SERV and default forms that follow, codigo and
                                // cod_cliente are matched only from their start (@busca || '%'),
                                // unlike the substring search of the branch without a client,
                                // while the description still goes through LikeAprimorado.
                                SQL = "SELECT aa.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = aa.cod_ncm ) as aliq_ipi from (Select * from produto_cad LEFT OUTER JOIN (select pc.id_prod, pc.cod_cliente from produto_cliente pc where id_clifor = '" + id_cliflor.ToString() + "') as pf USING(id_prod)) as AA left join cst_icms cst on AA.cst_icms = cst.cst where id_prod = @busca and id_grupo > '0' order by codigo, AA.descricao;";
                            }
                            else if (TipoBusca.Equals("TODOS_ID"))
                            {
                                SQL = "SELECT aa.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = aa.cod_ncm ) as aliq_ipi from (Select * from produto_cad LEFT OUTER JOIN (select pc.id_prod, pc.cod_cliente from produto_cliente pc where id_clifor = '" + id_cliflor.ToString() + "') as pf USING(id_prod)) as AA left join cst_icms cst on AA.cst_icms = cst.cst where id_prod = @busca order by codigo, AA.descricao;";
                            }
                            else if (TipoBusca.Equals("SERV"))
                                SQL = "SELECT aa.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = aa.cod_ncm ) as aliq_ipi from(Select * from produto_cad LEFT OUTER JOIN (select pc.id_prod, pc.cod_cliente from produto_cliente pc where id_clifor = '" + id_cliflor.ToString() + "') as pf USING(id_prod)) as AA left join cst_icms cst on AA.cst_icms = cst.cst where id_grupo > 0 and (" + Aux.LikeAprimorado("AA.descricao", Busca) + " or codigo LIKE @busca || '%' or cod_cliente like @busca || '%') and id_tipo_servico is not null order by codigo, AA.descricao" + ((!string.IsNullOrEmpty(Busca) ? ";" : " Limit 300;")); //300 porque o autocomple do pedidoVenda normal usa o limit 300 
                            else
                                SQL = "SELECT aa.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = aa.cod_ncm ) as aliq_ipi from (Select * from produto_cad LEFT OUTER JOIN (select pc.id_prod, pc.cod_cliente from produto_cliente pc where id_clifor = '" + id_cliflor.ToString() + "') as pf USING(id_prod)) as AA left join cst_icms cst on AA.cst_icms = cst.cst where id_grupo > 0 and(" + Aux.LikeAprimorado("AA.descricao", Busca) + " or codigo LIKE @busca || '%' or cod_cliente like @busca || '%') order by codigo, AA.descricao"+ ((!string.IsNullOrEmpty(Busca) ? ";" : Limite));
                        }
                    }
                    
                    // Busca is bound as @busca for every form, including the pipe form whose SQL
                    // uses only the @codN names; the @codN parameters are added only when
                    // ListaCodigos has entries.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(ParametroTexto("busca", Busca));
                        for (int i = 0; i < ListaCodigos.Count; i++)
                            Cmd1.Parameters.Add(ParametroTexto("cod" + i.ToString(), ListaCodigos[i]));
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            // With no rows the method skips the reader loop and returns the empty
                            // collection created above.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults used when a nullable column is NULL. prod_origem,
                                    // modbc and modbcst start at -1 instead of 0, so a NULL in
                                    // those columns stays distinguishable from a stored 0; numbers
                                    // default to 0 and texts to "".
                                    int id_marca = 0;
                                    int prod_origem = -1;
                                    int forn_padrao = 0;
                                    int tipo_produto = 0;
                                    int id_grupo = 0;
                                    int cfop_entrada = 0;
                                    int cfop_saida = 0;
                                    int modbc = -1;
                                    int modbcst = -1;
                                    int id_tipo_servico = 0;
                                    decimal aliq_icms = 0;
                                    decimal aliq_icms_redu = 0;
                                    decimal pcredsn = 0;
                                    decimal icms_pfcpst = 0;
                                    decimal predbcst = 0;
                                    decimal picmsst = 0;
                                    decimal pmvast = 0;
                                    decimal predbc = 0;
                                    decimal valor_venda  = 0;
                                    decimal peso = 0;
                                    string codigo = "";
                                    string descricao = "";
                                    string desc_reduzida = "";
                                    string localizador = "";
                                    string unid_compra = "";
                                    string unid_uso = "";
                                    string cod_ncm = "";
                                    string cod_cest = "";
                                    string extipi = "";
                                    string cst_ipi = "";
                                    string enq_ipi = "";
                                    string cst_icms = "";
                                    string cod_barra_princ = "";
                                    string nfci = "";
                                    string cst_pis = "";
                                    string cst_cofins = "";
                                    string unid_dimensao = "";
                                    string peso_unidade = "";
                                    string ind_escala = "";
                                    string aux_cor = "";
                                    string aux_tamanho = "";
                                    string cnpj_fab = "";
                                    string inf_adprod = "";
                                    string Cod_Clifor = "";
                                    // Every column is looked up by name with GetOrdinal, so the
                                    // order of p.* in the table does not matter, but a renamed or
                                    // missing column throws and sends the whole search to the
                                    // catch below.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_grupo")))
                                        id_grupo = ds1.GetInt32(ds1.GetOrdinal("id_grupo"));
                                    //Tipo de produto - apenas para distinguir quando é serviço dos demais produtos
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_produto")))
                                    {
                                        tipo_produto = ds1.GetInt32(ds1.GetOrdinal("tipo_produto"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("codigo")))
                                    {
                                        codigo = ds1.GetString(ds1.GetOrdinal("codigo"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("descricao")))
                                    {
                                        descricao = ds1.GetString(ds1.GetOrdinal("descricao"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_reduzida")))
                                    {
                                        desc_reduzida = ds1.GetString(ds1.GetOrdinal("desc_reduzida"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("localizador")))
                                    {
                                        localizador = ds1.GetString(ds1.GetOrdinal("localizador"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_marca")))
                                    {
                                        id_marca = ds1.GetInt32(ds1.GetOrdinal("id_marca"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_compra")))
                                    {
                                        unid_compra = ds1.GetString(ds1.GetOrdinal("unid_compra"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_uso")))
                                    {
                                        unid_uso = ds1.GetString(ds1.GetOrdinal("unid_uso"));
                                    }
                                    // prod_origem, modbc and modbcst are read with GetInt16, which
                                    // matches a smallint column; a column of another integer type
                                    // would make these reads throw.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("prod_origem")))
                                    {
                                        prod_origem = ds1.GetInt16(ds1.GetOrdinal("prod_origem"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_ncm")))
                                    {
                                        cod_ncm = ds1.GetString(ds1.GetOrdinal("cod_ncm"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_cest")))
                                    {
                                        cod_cest = ds1.GetString(ds1.GetOrdinal("cod_cest"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("extipi")))
                                    {
                                        extipi = ds1.GetString(ds1.GetOrdinal("extipi"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_ipi")))
                                    {
                                        cst_ipi = ds1.GetString(ds1.GetOrdinal("cst_ipi"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("enq_ipi")))
                                    {
                                        enq_ipi = ds1.GetString(ds1.GetOrdinal("enq_ipi"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_icms")))
                                    {
                                        cst_icms = ds1.GetString(ds1.GetOrdinal("cst_icms"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliq_icms")))
                                    {
                                        aliq_icms = ds1.GetDecimal(ds1.GetOrdinal("aliq_icms"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliq_icms_redu")))
                                    {
                                        aliq_icms_redu = ds1.GetDecimal(ds1.GetOrdinal("aliq_icms_redu"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("valor_venda")))
                                    {
                                        valor_venda = ds1.GetDecimal(ds1.GetOrdinal("valor_venda"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_barra_princ")))
                                    {
                                        cod_barra_princ = ds1.GetString(ds1.GetOrdinal("cod_barra_princ"));
                                    }
                                    // cst_desc comes from the LEFT JOIN on cst_icms, so it is
                                    // NULL, and stays "", when the product's cst_icms has no match
                                    // in that table.
                                    string cst_desc = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_desc"))) cst_desc = ds1.GetString(ds1.GetOrdinal("cst_desc"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nfci"))) nfci = ds1.GetString(ds1.GetOrdinal("nfci"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_pis"))) cst_pis = ds1.GetString(ds1.GetOrdinal("cst_pis"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_cofins"))) cst_cofins = ds1.GetString(ds1.GetOrdinal("cst_cofins"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("peso")))
                                    {
                                        peso = ds1.GetDecimal(ds1.GetOrdinal("peso"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("peso_unidade")))
                                    {
                                        peso_unidade = ds1.GetString(ds1.GetOrdinal("peso_unidade"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_dimensao")))
                                    {
                                        unid_dimensao = ds1.GetString(ds1.GetOrdinal("unid_dimensao"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ind_escala")))
                                    {
                                        ind_escala = ds1.GetString(ds1.GetOrdinal("ind_escala"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cnpj_fab")))
                                    {
                                        cnpj_fab = ds1.GetString(ds1.GetOrdinal("cnpj_fab"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("forn_padrao")))
                                        forn_padrao = ds1.GetInt32(ds1.GetOrdinal("forn_padrao"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("inf_adprod")))
                                    {
                                        inf_adprod = ds1.GetString(ds1.GetOrdinal("inf_adprod"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_entrada")))
                                    {
                                        cfop_entrada = ds1.GetInt32(ds1.GetOrdinal("cfop_entrada"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_saida")))
                                    {
                                        cfop_saida = ds1.GetInt32(ds1.GetOrdinal("cfop_saida"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modbc"))) modbc = ds1.GetInt16(ds1.GetOrdinal("modbc"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modbcst"))) modbcst = ds1.GetInt16(ds1.GetOrdinal("modbcst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pcredsn"))) pcredsn = ds1.GetDecimal(ds1.GetOrdinal("pcredsn"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("predbc"))) predbc = ds1.GetDecimal(ds1.GetOrdinal("predbc"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pmvast"))) pmvast = ds1.GetDecimal(ds1.GetOrdinal("pmvast"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("picmsst"))) picmsst = ds1.GetDecimal(ds1.GetOrdinal("picmsst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("predbcst"))) predbcst = ds1.GetDecimal(ds1.GetOrdinal("predbcst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("icms_pfcpst"))) icms_pfcpst = ds1.GetDecimal(ds1.GetOrdinal("icms_pfcpst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_tipo_servico"))) id_tipo_servico = ds1.GetInt32(ds1.GetOrdinal("id_tipo_servico"));

                                    // aliq_ipi comes from a scalar subquery on ncm_cest by cod_ncm
                                    // and is read as a string. It stays "" when no row matches.
                                    // The subquery must not find more than one row for an NCM, or
                                    // PostgreSQL rejects the whole statement.
                                    string aliq_ipi = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliq_ipi")))
                                        aliq_ipi = ds1.GetString(ds1.GetOrdinal("aliq_ipi"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aux_cor"))) aux_cor = ds1.GetString(ds1.GetOrdinal("aux_cor"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aux_tamanho"))) aux_tamanho = ds1.GetString(ds1.GetOrdinal("aux_tamanho"));
                                    // cod_cliente exists only in the client queries. Without it
                                    // GetOrdinal throws, and this catch turns that into an empty
                                    // client code so the same reader serves every query form.
                                    try
                                    {
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("cod_cliente")))
                                        {
                                            Cod_Clifor = ds1.GetString(ds1.GetOrdinal("cod_cliente"));
                                        }
                                    }
                                    catch
                                    {
                                        Cod_Clifor = "";
                                    }
                                    // Index numbers the rows 0, 1, 2… in reading order. The
                                    // literal "F" fills one constructor slot with a fixed value.
                                    // Columns read here without an IsDBNull check, such as
                                    // situacao, num_ra, status_ra, custo_sem_imp, the promotion
                                    // dates and the boolean flags, must be non-null in
                                    // produto_cad, or the row throws and the search ends in the
                                    // catch with the rows read so far.
                                    ListProduto.Add(new classProduto(Index++, ds1.GetInt32(ds1.GetOrdinal("id_prod")), id_grupo, tipo_produto,
                                        codigo, Cod_Clifor, descricao, desc_reduzida, ds1.GetString(ds1.GetOrdinal("situacao")), id_marca, localizador,
                                        unid_compra, unid_uso, ds1.GetInt32(ds1.GetOrdinal("num_ra")), ds1.GetString(ds1.GetOrdinal("status_ra")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_conv")), ds1.GetDecimal(ds1.GetOrdinal("val_conv")), ds1.GetDecimal(ds1.GetOrdinal("qtd_compras")), ds1.GetBoolean(ds1.GetOrdinal("gerar_etiqueta")),
                                        ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")),
                                        ds1.GetBoolean(ds1.GetOrdinal("soma_estoque")),
                                        peso, peso_unidade, ds1.GetDecimal(ds1.GetOrdinal("altura")), ds1.GetDecimal(ds1.GetOrdinal("largura")), ds1.GetDecimal(ds1.GetOrdinal("comprimento")),
                                        unid_dimensao, aliq_ipi, ds1.GetDecimal(ds1.GetOrdinal("valor_cofins")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor_iss")), ds1.GetDecimal(ds1.GetOrdinal("valor_iof")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor_issqn")), forn_padrao, ds1.GetBoolean(ds1.GetOrdinal("cod_pai")), ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")),
                                        prod_origem, cod_ncm, cod_cest, ind_escala, cnpj_fab, extipi, cst_ipi, enq_ipi, cst_icms, aliq_icms, aliq_icms_redu, valor_venda,
                                        ds1.GetDecimal(ds1.GetOrdinal("margem_venda")), inf_adprod, cod_barra_princ, nfci, cst_pis, cst_cofins,
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_mp")), ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pe")), ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pa")),
                                        ds1.GetInt32(ds1.GetOrdinal("ax_padrao")), ds1.GetDecimal(ds1.GetOrdinal("custo_sem_imp")), ds1.GetDecimal(ds1.GetOrdinal("custo_com_imp")),
                                        "F", ds1.GetBoolean(ds1.GetOrdinal("permite_venda_pdv")), cfop_entrada, cfop_saida,
                                        modbc, pcredsn, predbc, modbcst, pmvast, picmsst, predbcst, icms_pfcpst,
                                        ds1.GetDecimal(ds1.GetOrdinal("aliq_pis")), ds1.GetDecimal(ds1.GetOrdinal("aliq_cofins")), id_tipo_servico, ds1.GetDecimal(ds1.GetOrdinal("estoq_min")),
                                        ds1.GetBoolean(ds1.GetOrdinal("em_promocao")), ds1.GetDateTime(ds1.GetOrdinal("data_ini_promo")), ds1.GetDateTime(ds1.GetOrdinal("data_fim_promo")),
                                        ds1.GetDecimal(ds1.GetOrdinal("prc_desc_promo")), ds1.GetDecimal(ds1.GetOrdinal("vlr_desc_promo")), aux_cor, aux_tamanho, cst_desc, ds1.GetDecimal(ds1.GetOrdinal("prc_desc_avista")),
                                        ds1.GetBoolean(ds1.GetOrdinal("preferencial")), ds1.GetBoolean(ds1.GetOrdinal("desc_por_atacado"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Returns the list as it stood when the error happened, usually empty, after
                    // asking the database to create the extension, so a later search can use it.
                    if (ex.ToString().Contains("unaccent"))
                    {
                        //Primeira vez que abrir o programa este vai falhar, porque na 1º vez ainda não existe as extensões do unaccent no postgres
                        await CRUD.ExcSql(SharedVariables.apps.StrConn, "CREATE EXTENSION unaccent;");
                        return ListProduto;
                    }

                    //Envia E-mail
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - ObservableCollection<classProduto> ListaProduto()", SQL + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Reached after a normal read or a reported error; callers get a non-null collection
            // in both cases.
            return ListProduto;
        }     
        /// <summary>
        /// Returns one row per matching product and per open production order for it. Products
        /// match by exact code or by description substring and are joined with the price stored for
        /// id_clifor. Orders come from pedido_cliente with fase_pcp = 3. There is no web-mode
        /// branch in this method.
        /// </summary>
        public async Task<ObservableCollection<ClassProdutoDetalheGram>> BuscaProdDetalhe(string StrCnn, string Busca, int id_clifor)
        {
            ListProdDetalhe = new ObservableCollection<ClassProdutoDetalheGram>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    // The outer LEFT JOIN keeps products that have no such order; they appear once
                    // with id_pedido, qtd_produzindo and data_entrega NULL. A product with two
                    // open orders appears twice, once with each order's quantity and delivery
                    // date.
                    string SQL = "";
                    // opção que inclui pedidos no PCP
                    SQL = "select * from (select p.id_prod, p.codigo, p.descricao, p.ax_padrao, p.qtd_estq_mp, p.qtd_estq_pa, p.valor_venda, p.unid_uso, c.vlr_venda_cliente from produto_cad p left JOIN "
                               + "(select id_prod, vlr_venda_cliente from produto_cliente where id_clifor = '" + id_clifor.ToString() + "') c on p.id_prod = c.id_prod "
                               + "WHERE p.codigo = @busca or p.descricao like '%' || @busca || '%') a " +
                               "left join (select pe.id_pedido, pp.id_prod, pp.qtd as qtd_produzindo, pp.data_entrega from pedido_cliente pe, pedido_prod_cliente pp where fase_pcp = 3 and pp.id_pedido = pe.id_pedido) b on a.id_prod = b.id_prod; ";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // @busca is used twice in the SQL, as the exact code and inside the
                        // description pattern, and one parameter serves both.
                        Cmd1.Parameters.Add(ParametroTexto("busca", Busca));
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {

                                    // Defaults for the joined columns: 0 for order and quantity
                                    // and the default DateTime, which is year 1, for a missing
                                    // delivery date. A product with no client price gets
                                    // vlr_venda_cliente 0 rather than its valor_venda.
                                    int id_pedido = 0;
                                    DateTime data_entrega = new DateTime();
                                    decimal vlr_venda_cliente = 0, qtd_produzindo = 0;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_pedido"))) id_pedido = ds1.GetInt32(ds1.GetOrdinal("id_pedido"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vlr_venda_cliente"))) vlr_venda_cliente = ds1.GetDecimal(ds1.GetOrdinal("vlr_venda_cliente"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_produzindo"))) qtd_produzindo = ds1.GetDecimal(ds1.GetOrdinal("qtd_produzindo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_entrega"))) data_entrega = ds1.GetDateTime(ds1.GetOrdinal("data_entrega"));

                                    // codigo, descricao, unid_uso and the stock and price columns
                                    // come from produto_cad without null checks, so a NULL there
                                    // makes the read throw and ends the loop in the catch.
                                    ListProdDetalhe.Add(new ClassProdutoDetalheGram(ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetInt32(ds1.GetOrdinal("ax_padrao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_mp")), ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pa")), ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor_venda")), vlr_venda_cliente, id_pedido, qtd_produzindo, data_entrega));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike most methods here, errors are only e-mailed and no MessageBox is
                    // shown; the caller just receives the rows read before the failure.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - BuscaProdDetalhe()", ex.ToString());
                    }
                }
            }
            return ListProdDetalhe;
        }
        /// <summary>
        /// Looks up products by exact barcode and returns them in the same detail type as
        /// BuscaProdDetalhe, with no client price or order data. Several products sharing the
        /// barcode give several entries.
        /// </summary>
        public async Task<ObservableCollection<ClassProdutoDetalheGram>> BuscaProdDetalheBarra(string StrCnn, string Barra)
        {
            ListProdDetalheBarra = new ObservableCollection<ClassProdutoDetalheGram>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    string SQL = "";
                    // The join starts from the barcode table, so only barcodes stored in
                    // produto_cod_barra_ean are found.
                    SQL = "select b.id_prod, p.codigo, p.descricao, p.ax_padrao, p.qtd_estq_mp, p.qtd_estq_pa, p.valor_venda, p.unid_uso from produto_cod_barra_ean b left JOIN produto_cad p on b.id_prod = p.id_prod WHERE b.barra = @barra";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(ParametroTexto("barra", Barra));
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    DateTime data_entrega = new DateTime();

                                    // The client price, order id and produced quantity are passed
                                    // as 0 and the delivery date as the default DateTime, since
                                    // this query does not look at orders or clients.
                                    ListProdDetalheBarra.Add(new ClassProdutoDetalheGram(ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetInt32(ds1.GetOrdinal("ax_padrao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_mp")), ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pa")), ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor_venda")), 0, 0, 0, data_entrega));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - BuscaProdDetalheBarra()", ex.ToString());
                    }
                }
            }
            return ListProdDetalheBarra;
        }

        /// <summary>
        /// Raised by the ProdForn setter with "ProdForn" as the property name, so a listener can
        /// refresh its binding for that property.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler ChangedProdForn;
        private System.Collections.ObjectModel.ObservableCollection<classProdForncedor> myProdForn;
        /// <summary>
        /// Backing store myProdForn is separate from ListProdForn, which ListaProdForn fills;
        /// assigning one does not change the other.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<classProdForncedor> ProdForn
        {
            get
            {
                return myProdForn;
            }
            set
            {
                // Compares references, so assigning the same collection again raises nothing,
                // while a new collection with identical contents still raises the event.
                if (value != myProdForn)
                {
                    myProdForn = value;
                    if (ChangedProdForn != null)
                        ChangedProdForn(this, new
                        System.ComponentModel.PropertyChangedEventArgs("ProdForn"));
                }
            }
        }

        public async Task<ObservableCollection<classProdForncedor>> ListaProdForn(string StrCnn, string Busca, string TipoBusca)
        {
            //WEB SERVICE
            if (SharedVariables.apps.VersaoWeb)
            {
                EvreVik.classWebServiceRestFull.classWebProdFornecedor w_web = new EvreVik.classWebServiceRestFull.classWebProdFornecedor();
                
                ListProdForn = new ObservableCollection<classProdForncedor>();
                ListProdForn = await w_web.ListaProdForn(Busca, TipoBusca);
                return ListProdForn;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    string SQL = "";
                    if (TipoBusca.Equals("ID"))
                    {
                        // The fone subquery takes the first clifor_fone row with f_setor 4 for the
                        // supplier and formats it as "(ddd) number"; without one the column is
                        // NULL and fone stays "". The ORDER BY turns prices of 0 or less into
                        // NULL, and PostgreSQL puts NULLs last in ascending order. Example: prices
                        // 10, 0 and 5 come out as 5, 10, 0, with ties broken by razaosocial.
                        SQL = "SELECT p.id,p.id_prod, p.cod_fornecedor,p.id_clifor, c.razaosocial,(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), p.utima_compra, p.utima_qtd_comp, p.unid, p.vlr_prod, p.vlr_padrao_compra, p.qtd_min_compra,forne_padrao,prazo_entrega,tipo_prazo from clifor c, produto_fornecedor p  where c.id_clifor = p.id_clifor and p.id_prod = @busca order by CASE WHEN(p.vlr_prod  > 0) THEN(p.vlr_prod) END,c.razaosocial";

                    }
                    else if (TipoBusca.Equals("TODOS_ID"))
                    {
                        SQL = "SELECT p.id,p.id_prod, p.cod_fornecedor,p.id_clifor, c.razaosocial,(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), p.utima_compra, p.utima_qtd_comp, p.unid, p.vlr_prod, p.vlr_padrao_compra, p.qtd_min_compra,forne_padrao,prazo_entrega,tipo_prazo from clifor c, produto_fornecedor p where c.id_clifor = p.id_clifor order by c.razaosocial";
                    }
                    // Recreated here, after the SQL is chosen and the connection is open, so a
                    // failed Open leaves the property as it was before the call.
                    ListProdForn = new ObservableCollection<classProdForncedor>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(ParametroTexto("busca", Busca));
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults for nullable supplier columns; tipo_prazo falls
                                    // back to "N" when the link has no deadline type.
                                    string fone = "";
                                    string utima_compra = "";
                                    string unid = "";
                                    string forne_padrao = "";
                                    string tipo_prazo = "N";
                                    decimal utima_qtd_comp = 0;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone")))
                                    {
                                        fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                    }
                                    // The date of the last purchase becomes text in the current
                                    // culture's short date format, or "" when there is none.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("utima_compra"))) utima_compra = ds1.GetDateTime(ds1.GetOrdinal("utima_compra")).ToShortDateString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid")))
                                    {
                                        unid = ds1.GetString(ds1.GetOrdinal("unid"));

                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("utima_qtd_comp")))
                                    {
                                        utima_qtd_comp = ds1.GetDecimal(ds1.GetOrdinal("utima_qtd_comp"));

                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_prazo")))
                                    {
                                        tipo_prazo = ds1.GetString(ds1.GetOrdinal("tipo_prazo"));

                                    }
                                    // The boolean forne_padrao column becomes "T" or "F" for the
                                    // classProdForncedor constructor; it is read without a null
                                    // check.
                                    forne_padrao = "F";
                                    if (ds1.GetBoolean(ds1.GetOrdinal("forne_padrao")))
                                        forne_padrao = "T";

                                    // cod_fornecedor, razaosocial, vlr_prod, vlr_padrao_compra,
                                    // qtd_min_compra and prazo_entrega are read without null
                                    // checks, and prazo_entrega with GetInt16, so these columns
                                    // have to hold values of those types for a row to load.
                                    ListProdForn.Add(new classProdForncedor(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("cod_fornecedor")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")), fone, utima_compra, utima_qtd_comp, unid,
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_prod")), ds1.GetDecimal(ds1.GetOrdinal("vlr_padrao_compra")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_min_compra")), forne_padrao, ds1.GetInt16(ds1.GetOrdinal("prazo_entrega")), tipo_prazo));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - ObservableCollection<classProdForncedor> ListaProdForn()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListProdForn;
        }

        public async Task<ObservableCollection<classProdCliente>> ListaProdCliente(string StrCnn, string Busca, string TipoBusca)
        {
            //WEB SERVICE
            if (SharedVariables.apps.VersaoWeb)
            {
                EvreVik.classWebServiceRestFull.classWebProdCliente w_web = new EvreVik.classWebServiceRestFull.classWebProdCliente();

                ListProdCliente = new ObservableCollection<classProdCliente>();
                ListProdCliente = await w_web.ListaProdCliente(Busca, TipoBusca);
                return ListProdCliente;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    if (TipoBusca.Equals("ID"))
                    {
                        // p.* supplies cod_cliente, vlr_venda_cliente, qtd_min_venda and
                        // data_alt_preco, which the reader asks for by name.
                        SQL = "SELECT p.*, c.razaosocial, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ) from clifor c, produto_cliente p where" +
                            " c.id_clifor = p.id_clifor and p.id_prod = @busca order by CASE WHEN(p.vlr_prod  > 0) THEN(p.vlr_prod) END,c.razaosocial";
                    }
                    else if (TipoBusca.Equals("TODOS_ID"))
                    {
                        SQL = "SELECT p.*, c.razaosocial, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ) from clifor c, produto_cliente p where" +
                            " c.id_clifor = p.id_clifor order by c.razaosocial";
                    }
                    ListProdCliente = new ObservableCollection<classProdCliente>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(ParametroTexto("busca", Busca));
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string fone = "";
                                    string utima_compra = "";
                                    string unid = "";
                                    decimal utima_qtd_comp = 0;
                                    // Stays the default DateTime when the row has no price-change
                                    // date.
                                    DateTime data_alt_preco = new DateTime();

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone")))
                                    {
                                        fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("utima_compra"))) utima_compra = ds1.GetDateTime(ds1.GetOrdinal("utima_compra")).ToShortDateString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid")))
                                    {
                                        unid = ds1.GetString(ds1.GetOrdinal("unid"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("utima_qtd_comp")))
                                    {
                                        utima_qtd_comp = ds1.GetDecimal(ds1.GetOrdinal("utima_qtd_comp"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_alt_preco")))
                                    {
                                        data_alt_preco = ds1.GetDateTime(ds1.GetOrdinal("data_alt_preco"));
                                    }
                                    ListProdCliente.Add(new classProdCliente(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("cod_cliente")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")), fone, utima_compra, utima_qtd_comp, unid,
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_prod")), ds1.GetDecimal(ds1.GetOrdinal("vlr_venda_cliente")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_min_venda")), data_alt_preco));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - ObservableCollection<classProdCliente> ListaProdCliente()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListProdCliente;
        }
        /// <summary>
        /// Returns the link between one product and one client for NFe use; in web mode the ids are
        /// sent to the NFe helper service as strings. The result normally holds zero or one entry,
        /// though the SQL does not limit it to one.
        /// </summary>
        public async Task<ObservableCollection<classProdCliente>> ListaProdClienteNFe(string StrCnn, int id_prod, int id_cliente)
        {
            ListProdCliente = new ObservableCollection<classProdCliente>();
            if (SharedVariables.apps.VersaoWeb)
            {
                ListProdCliente = await wAuxNFe.ListaProdClienteNFe(id_prod.ToString(), id_cliente.ToString());
                return ListProdCliente;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Both ids are ints written into the SQL as quoted literals; no parameters are
                    // bound to this command.
                    SQL = "SELECT p.*, c.razaosocial, (select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ) from clifor c, produto_cliente p where c.id_clifor = p.id_clifor and p.id_prod = '" + id_prod.ToString() + "' and c.id_clifor ='" + id_cliente.ToString() + "' order by CASE WHEN(p.vlr_prod > 0) THEN (p.vlr_prod) END, c.razaosocial";
                    
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    DateTime data_alt_preco = new DateTime();
                                    string fone = "";
                                    string utima_compra = "";
                                    string unid = "";
                                    decimal utima_qtd_comp = 0;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone")))
                                    {
                                        fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("utima_compra"))) utima_compra = ds1.GetDateTime(ds1.GetOrdinal("utima_compra")).ToShortDateString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid")))
                                    {
                                        unid = ds1.GetString(ds1.GetOrdinal("unid"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("utima_qtd_comp")))
                                    {
                                        utima_qtd_comp = ds1.GetDecimal(ds1.GetOrdinal("utima_qtd_comp"));
                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_alt_preco")))
                                    {
                                        data_alt_preco = ds1.GetDateTime(ds1.GetOrdinal("data_alt_preco"));
                                    }
                                    ListProdCliente.Add(new classProdCliente(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("cod_cliente")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")), fone, utima_compra, utima_qtd_comp, unid,
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_prod")), ds1.GetDecimal(ds1.GetOrdinal("vlr_venda_cliente")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_min_venda")), data_alt_preco));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - ObservableCollection<classProdCliente> ListaProdCliente()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListProdCliente;
        }
        /// <summary>
        /// Reads the current value of sequence sequenc_cod_prod without advancing it, so calling it
        /// repeatedly gives the same number. It returns 0 when the read fails or finds no row.
        /// </summary>
        public async Task<int> ProximoValorCodigoProd(string StrCnn)
        {
            //WEB SERVICE
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wProduto.ProximoValorCodigoProd();
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // last_value reflects the value most recently handed out by nextval, or the
                    // start value when nextval has never been called on the sequence.
                    string SQL = "SELECT last_value from public.sequenc_cod_prod";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The sequence has one row, so the first Read returns straight
                                    // away; the loop never reaches a second row.
                                    return ds1.GetInt32(ds1.GetOrdinal("last_value"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - ProximoValorCodigoProd", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return 0;
        }
        /// <summary>
        /// Takes the next code from sequenc_cod_prod with nextval in database mode. Each call
        /// consumes a number even if the caller never saves a product with it, so codes can have
        /// gaps.
        /// </summary>
        public async Task<int> NovoValorCodigoProd(string StrCnn)
        {
            //WEB SERVICE
            if (SharedVariables.apps.VersaoWeb)
            {
                // In web mode this calls the same service method as ProximoValorCodigoProd.
                return await wProduto.ProximoValorCodigoProd();
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // nextval advances the sequence at once, whatever happens afterwards, so two
                    // users calling at the same time get different numbers.
                    string SQL = "SELECT nextval('public.sequenc_cod_prod');";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("nextval"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - NovoValorCodigoProd", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Synchronous lookup of one product-client link by ids, with no web-mode branch. It
        /// replaces ListProdCliente, so callers that share this instance and bound that property
        /// see this result.
        /// </summary>
        public ObservableCollection<classProdCliente> SelectUnicoProdCliente(string StrCnn, int id_clifor, int id_prod)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    string SQL = "";

                        // Selects named columns instead of p.*, and data_alt_preco is not among
                        // them, so every entry gets the default DateTime for that field.
                        SQL = "SELECT p.id,p.id_prod, p.cod_cliente,p.id_clifor, c.razaosocial,(select ('(' || ddd || ') ' || f.numerofone)as fone from clifor_fone f WHERE f.f_setor = 4 and f.id_clifor = c.id_clifor limit 1 ), p.utima_compra, p.utima_qtd_comp, p.unid, p.vlr_prod, p.vlr_venda_cliente, p.qtd_min_venda from clifor c, produto_cliente p where" +
                            " c.id_clifor = p.id_clifor and p.id_prod ='" + id_prod.ToString() + "' and c.id_clifor ='" + id_clifor.ToString() + "' order by CASE WHEN(p.vlr_prod  > 0) THEN(p.vlr_prod) END,c.razaosocial";

                    ListProdCliente = new ObservableCollection<classProdCliente>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    DateTime data_alt_preco = new DateTime();
                                    string fone = "";
                                    string utima_compra = "";
                                    string unid = "";
                                    decimal utima_qtd_comp = 0;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone"))) fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("utima_compra"))) utima_compra = ds1.GetDateTime(ds1.GetOrdinal("utima_compra")).ToShortDateString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid"))) unid = ds1.GetString(ds1.GetOrdinal("unid"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("utima_qtd_comp"))) utima_qtd_comp = ds1.GetDecimal(ds1.GetOrdinal("utima_qtd_comp"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("utima_qtd_comp"))) utima_qtd_comp = ds1.GetDecimal(ds1.GetOrdinal("utima_qtd_comp"));

                                    ListProdCliente.Add(new classProdCliente(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("cod_cliente")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")), fone, utima_compra, utima_qtd_comp, unid,
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_prod")), ds1.GetDecimal(ds1.GetOrdinal("vlr_venda_cliente")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_min_venda")), data_alt_preco));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - ObservableCollection<classProdCliente> SelectUnicoProdCliente()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListProdCliente;
        }
        /// <summary>
        /// Lists every barcode stored for a product, with the padrao flag that marks the main one.
        /// In web mode the id goes to the barcode service as a string.
        /// </summary>
        public async Task<ObservableCollection<classProdBarra>> BuscaListaCodBarra(string StrCnn, int Id_Prod)
        {
            //WEB SERVICE
            if (SharedVariables.apps.VersaoWeb)
            {
                ListCodBarras = new ObservableCollection<classProdBarra>();
                ListCodBarras = await webBarras.BuscaListaCodBarra(Id_Prod.ToString());
                return ListCodBarras;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open(); string SQL = "";

                    // The product id is written into the SQL as a quoted literal; rows come back
                    // in whatever order PostgreSQL returns them.
                    SQL = "SELECT * from produto_cod_barra_ean where id_prod='" + Id_Prod.ToString() + "'";

                    ListCodBarras = new ObservableCollection<classProdBarra>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListCodBarras.Add(new classProdBarra(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetString(ds1.GetOrdinal("barra")), ds1.GetBoolean(ds1.GetOrdinal("padrao"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - BuscaCodBarra()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // The return sits inside the using block, so the list is returned after a normal
                // read or after a reported error alike.
                return ListCodBarras;
            }
        }
        /// <summary>
        /// Makes Barra the main barcode of Id_Prod. If the pair is already stored it is flagged
        /// padrao 'T' and the product's other barcodes 'F'; otherwise it is inserted as main
        /// through SalvarCodBarra. The database path returns true after success and after a
        /// reported error.
        /// </summary>
        public async Task<bool> BuscaCodBarraInsert(string StrCnn, int Id_Prod, string Barra)
        {
            //WEB SERVICE
            if (SharedVariables.apps.VersaoWeb)
            {
                // In web mode a barcode the service does not report is saved as the default, "T". The
                // method returns true whether or not anything was saved.
                if (!await webBarras.BuscaCodBarraInsert(Barra)) await SalvarCodBarra(StrCnn, Id_Prod, Barra, "T");
                return true;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // Checks the barcode for this product only; the same barcode stored under
                    // another product is not found and does not stop the insert.
                    SQL = "SELECT * from produto_cod_barra_ean WHERE barra = @barra and id_prod ='" + Id_Prod.ToString() + "';";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(ParametroTexto("barra", Barra));
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("barra")))
                                    {
                                        // The two updates run in this order so that after them
                                        // exactly the chosen barcode has padrao 'T': all of the
                                        // product's rows are set to 'F' first, then the match is
                                        // set to 'T'. Quotes in Barra are doubled for the literal
                                        // in the second statement, so a barcode containing a quote
                                        // still matches itself.
                                        await CRUD.ExcSql(StrCnn, "update produto_cod_barra_ean set padrao ='F' where id_prod ='" + Id_Prod.ToString() + "';");
                                        await CRUD.ExcSql(StrCnn, "update produto_cod_barra_ean set padrao ='T' where id_prod ='" + Id_Prod.ToString() + "' and barra='" + (Barra ?? "").Replace("'", "''") + "';");
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                // SalvarCodBarra also clears padrao on the product's other
                                // barcodes before inserting, so the new barcode ends up as the
                                // only main one.
                                await SalvarCodBarra(StrCnn, Id_Prod, Barra, "T");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - BuscaCodBarra()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // Also reached when the insert through SalvarCodBarra reported false, so callers
                // cannot tell a failed insert from a successful one by this result.
                return true;
            }
        }
        /// <summary>
        /// Tells whether the pair of product and barcode is already stored; it answers false both
        /// when there is no row and when the query fails.
        /// </summary>
        public async Task<bool> VerificaSeCodBarraJaCad(string StrCnn, int Id_Prod, string Barra)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT * from produto_cod_barra_ean WHERE barra = @barra and id_prod ='" + Id_Prod.ToString() + "';";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(ParametroTexto("barra", Barra));
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("barra")))
                                    {
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                // The row exists but barra is NULL only if the column allows NULL;
                                // in that case the loop ends and the method falls through to the
                                // final false.
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - VerificaSeCodBarraJaCad()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Inserts one barcode for a product with the given padrao text. The first update clears
        /// padrao on all of the product's barcodes, and it runs before the web-mode check, so it
        /// uses StrCnn against the database in both modes.
        /// </summary>
        public async Task<bool> SalvarCodBarra(string StrCnn, int Id_Prod, string Barra, string padrao)
        {
            await CRUD.ExcSql(StrCnn, "update produto_cod_barra_ean set padrao ='F' where id_prod ='" + Id_Prod.ToString() + "';");

            //WEB SERVICE
            if (SharedVariables.apps.VersaoWeb)
            {
                // Web mode hands the insert to the service with the operation name "iBarras" and
                // returns its answer.
                return await webBarras.InsertUpdateBarras("iBarras", Id_Prod.ToString(), Barra, padrao);
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                string SQL = "";
                try
                {
                    Conex1.Open();
                    // The id column is not in the insert, so its value comes from the table's own
                    // default.
                    SQL = "insert into produto_cod_barra_ean (id_prod, barra, padrao) values ('" + Id_Prod.ToString() + "', @barra, @padrao)";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conex1))
                    {
                        pgCom.Parameters.Add(ParametroTexto("barra", Barra));
                        pgCom.Parameters.Add(ParametroTexto("padrao", padrao));
                        // A successful insert returns true. The padrao value is stored as given;
                        // BuscaCodBarraInsert passes "T".
                        pgCom.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    //Envia E-mail
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                        // A clash on produto_cod_barra_ean_pkey means the id sequence is behind
                        // the ids already in the table. setval moves it to max(id), so the next
                        // insert gets max(id) + 1. Example: highest id 120 with the sequence at
                        // 100 becomes 120 and the next id is 121. This call still returns false
                        // and does not repeat the insert.
                        if (ex.ToString().Contains("produto_cod_barra_ean_pkey")){
                            await CRUD.ExcSql(SharedVariables.apps.StrConn, "select setval('produto_cod_barra_ean_id_seq', (select max(id) from produto_cod_barra_ean));");
                            return false;
                        }
                        else
                        {
                            // Any other failure is reported with the SQL text and shown, and the
                            // method returns false.
                            e_email.EnviaErro("SelectProduto - SalvarCodBarra()", SQL + "\r\n\r\n" + ex.ToString());
                            MessageBox.Show(ex.ToString());
                        }
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// Returns the highest barcode id, 0 when the table is empty, because MAX then yields a
        /// single NULL row, and 0 when the query fails. It runs synchronously.
        /// </summary>
        public int BuscaMaxIdBarra(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // An aggregate without GROUP BY always produces one row, so the loop returns
                    // on its first pass.
                    SQL = "SELECT Max(id) as id from produto_cod_barra_ean ";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int newID = 0;
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id"))) newID = ds1.GetInt32(ds1.GetOrdinal("id"));
                                    return newID;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - BuscaCodBarra()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return 0;
        }
        /// <summary>
        /// Barcode search for the full product record: it goes through ListaProduto with TipoBusca
        /// "BARRA" and no client, so in web mode the service is asked for a "BARRA" search as well.
        /// </summary>
        public async Task<ObservableCollection<classProduto>> BuscaProdCodBarra(string StrCnn, string Barra)
        {
            return await ListaProduto(StrCnn,Barra, "BARRA", 0);
        }
        /// <summary>
        /// Returns the code a supplier uses for a product, taken from produto_fornecedor. It
        /// answers "" when there is no link, when every matching code is NULL, or when the query
        /// fails; with several links the first non-null one read wins.
        /// </summary>
        public async Task<string> BuscaCodFornecedor(string StrCnn, int id_prod, int id_clifor)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // Both ids are ints written as quoted literals, and there is no ORDER BY, so
                    // which link counts as first is up to the database.
                    SQL = "SELECT cod_fornecedor from produto_fornecedor WHERE id_prod = '" + id_prod.ToString() + "' and id_clifor ='" + id_clifor.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_fornecedor")))
                                    {
                                        return ds1.GetString(ds1.GetOrdinal("cod_fornecedor"));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - BuscaCodFornecedor()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Public and already created so callers can bind to it before the first call;
        /// ListaProdImportNFe assigns a new collection each time it runs.
        /// </summary>
        public ObservableCollection<ProdImportNFeEntrada> prod_imp_nfe = new ObservableCollection<ProdImportNFeEntrada>();

        /// <summary>
        /// Loads the product lines of an imported inbound NFe, joined with produto_cad for the
        /// internal code, ax_padrao and the controlar_estoque flag. In web mode the invoice id goes
        /// to the import helper service as a string.
        /// </summary>
        public async Task<ObservableCollection<ProdImportNFeEntrada>> ListaProdImportNFe(string StrCnn, int id_nfe_entrada)
        {
            prod_imp_nfe = new ObservableCollection<ProdImportNFeEntrada>();

            //WEB SERVICE
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebSelectsAuxImport wImpNfeSelcAux = new classWebServiceRestFull.classWebSelectsAuxImport();
                prod_imp_nfe = await wImpNfeSelcAux.ListaProdImportNFe(id_nfe_entrada.ToString());
                return prod_imp_nfe;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The inner join keeps only lines whose id_prod exists in produto_cad, so
                    // lines not yet linked to a product are not returned. Lines come back in pn.id
                    // order, the order they were stored in.
                    SQL = "SELECT pn.id, pn.id_prod, pn.id_nf, p.codigo, pn.cod_forn, pn.cod_forn,cod_barra, pn.descricao, pn.ncm, pn.cest, pn.cfop_nfe, pn.unid_uso, pn.unid_compra, pn.qtd_compra, pn.qtd_uso, pn.val_unit, pn.valor_total, pn.vfrete, pn.icms_cst, pn.vicmsst, p.ax_padrao, p.controlar_estoque, pn.qtd_aux_falcon from nfe_imp_produto pn, produto_cad p where pn.id_prod = p.id_prod and pn.id_nf = '" + id_nfe_entrada.ToString() + "' order by pn.id";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string cod_barra = "", cest = "", unid_compra = "", ncm = "", icms_cst = "";
                                    int cfop_nfe = 0;
                                    decimal qtd_aux_falcon = 0;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_barra"))) cod_barra = ds1.GetString(ds1.GetOrdinal("cod_barra"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cest"))) cest = ds1.GetString(ds1.GetOrdinal("cest"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_compra"))) unid_compra = ds1.GetString(ds1.GetOrdinal("unid_compra"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ncm"))) ncm = ds1.GetString(ds1.GetOrdinal("ncm"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_nfe"))) cfop_nfe = ds1.GetInt32(ds1.GetOrdinal("cfop_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("icms_cst"))) icms_cst = ds1.GetString(ds1.GetOrdinal("icms_cst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_aux_falcon"))) qtd_aux_falcon = ds1.GetDecimal(ds1.GetOrdinal("qtd_aux_falcon"));

                                    // codigo, cod_forn, descricao, unid_uso, the quantities,
                                    // values and controlar_estoque are read without null checks;
                                    // the optional columns were read above with their defaults.
                                    prod_imp_nfe.Add(new ProdImportNFeEntrada(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetInt32(ds1.GetOrdinal("id_nf")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("cod_forn")), cod_barra, ds1.GetString(ds1.GetOrdinal("descricao")), ncm, cest,
                                        cfop_nfe, ds1.GetString(ds1.GetOrdinal("unid_uso")), unid_compra, ds1.GetDecimal(ds1.GetOrdinal("qtd_compra")), ds1.GetDecimal(ds1.GetOrdinal("qtd_uso")),
                                        ds1.GetDecimal(ds1.GetOrdinal("val_unit")), ds1.GetDecimal(ds1.GetOrdinal("valor_total")), ds1.GetDecimal(ds1.GetOrdinal("vfrete")), icms_cst,
                                        ds1.GetInt32(ds1.GetOrdinal("ax_padrao")), ds1.GetDecimal(ds1.GetOrdinal("vicmsst")), ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")),
                                        qtd_aux_falcon));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - ObservableCollection<classProdCliente> ListaProdCliente()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return prod_imp_nfe;
        }
        //PROMOÇÃO
        public async Task<ObservableCollection<ClassProdPromocao>> ListaProdPromocao(string StrCnn, string Busca)
        {
            // Lists active promoted products of groups above 0 whose code or description contains
            // Busca, and marks for each one whether its promotion period covers today and whether
            // it is flagged to be sent. There is no web-mode branch here.
            ListProdPromocao = new ObservableCollection<ClassProdPromocao>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    string SQL = "";
                    // em_estoque is the stock matching ax_padrao: qtd_estq_mp for 1 and
                    // qtd_estq_pa for 3. For any other value the column is NULL.
                    SQL = "select p.id_prod, p.id_grupo, p.codigo, p.descricao, p.unid_uso, p.ax_padrao, p.valor_venda, p.em_promocao, p.data_ini_promo, p.data_fim_promo, p.prc_desc_promo, p.vlr_desc_promo, (CASE WHEN p.ax_padrao = 1 THEN p.qtd_estq_mp WHEN p.ax_padrao = 3 THEN p.qtd_estq_pa END) as em_estoque " +
                        "from produto_cad p where p.em_promocao = TRUE and p.situacao = 'A'  and id_grupo > 0 and (descricao like '%' || @busca || '%' or codigo LIKE '%' || @busca || '%') order by codigo, descricao;";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(ParametroTexto("busca", Busca));
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                // Counts every row read, including rows whose promotion is out of
                                // date, and only the first seven rows (counter 0 to 6) can carry
                                // "T".
                                int ContaEnvio = 0;
                                while (ds1.Read())
                                {
                                    Boolean PromocaoValida = true;
                                    string Enviar = "F";
                                    // Example: ten rows with the third one expired give "T" to
                                    // rows 0, 1, 3, 4, 5 and 6 and "F" to row 2 and rows 7 to 9,
                                    // because the expired row still advances the counter.
                                    Enviar = ContaEnvio <= 6 ? "T" : "F";
                                    //Verifica promoções válidas
                                    DateTime Hoje = DateTime.Now.Date;
                                    // DateTime.Compare gives a negative, zero or positive result;
                                    // the test below treats both ends as inclusive, so a promotion
                                    // from the 1st to the 10th is valid on the 1st and on the
                                    // 10th. Today is taken at midnight, so a stored end date that
                                    // carries a time later than midnight still counts as valid on
                                    // that day.
                                    int dat1 = System.DateTime.Compare(Hoje, ds1.GetDateTime(ds1.GetOrdinal("data_ini_promo")));
                                    int dat2 = System.DateTime.Compare(Hoje, ds1.GetDateTime(ds1.GetOrdinal("data_fim_promo")));
                                    if (dat1 >= 0 && dat2 <= 0)
                                        PromocaoValida = true;
                                    else
                                    {
                                        PromocaoValida = false;
                                        Enviar = "F";
                                    }
                                    ListProdPromocao.Add(new ClassProdPromocao(ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetInt32(ds1.GetOrdinal("id_grupo")), ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetDecimal(ds1.GetOrdinal("em_estoque")), ds1.GetString(ds1.GetOrdinal("unid_uso")), ds1.GetInt32(ds1.GetOrdinal("ax_padrao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor_venda")), ds1.GetBoolean(ds1.GetOrdinal("em_promocao")), ds1.GetDateTime(ds1.GetOrdinal("data_ini_promo")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_fim_promo")), ds1.GetDecimal(ds1.GetOrdinal("prc_desc_promo")), ds1.GetDecimal(ds1.GetOrdinal("vlr_desc_promo")), Enviar, PromocaoValida));
                                    ContaEnvio++;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - ObservableCollection<ClassProdPromocao> ListaProdPromocao()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            return ListProdPromocao;
        }

        /// <summary>
        /// Returns the quantity still to arrive from supplier orders for a product: the total
        /// ordered minus the total delivered over order lines with fase above 1 and below 4. It
        /// returns 0 when no line matches or the query fails.
        /// </summary>
        public async Task<decimal>QuantidadeEmCompra(string StrCnn, int id_prod)
        {
            
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    // Example: lines of 10 ordered with 4 delivered and 5 ordered with 0 delivered
                    // give 15 - 4 = 11. If either SUM is NULL, which happens when no line matches,
                    // the difference is NULL too.
                    string SQL = "SELECT (sum(pp.qtd) - sum(pp.qtd_entregue)) as qtd FROM pedido_prod_fornec pp where pp.id_prod = '" + id_prod.ToString() + "' and " +
                        " pp.fase > 1 and pp.fase < 4 " ;
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The aggregate always returns one row, so this line decides
                                    // between the sum and 0 on the first pass.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd"))) return ds1.GetDecimal(ds1.GetOrdinal("qtd"));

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
                        e_email.EnviaErro("SelectProduto - QuantidadeEmCompra", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Ranks products by quantity sold in one month of one year and returns the top Qtd rows,
        /// each with its share of the total value returned. Only authorized outbound sales invoices
        /// with payment count, using the status, type and purpose filters in the SQL, and the CFOPs
        /// in the exclusion list are left out.
        /// </summary>
        public async Task<ObservableCollection<ClassProdMaisVendido>> BuscaProdMaisVendido(string StrCnn, int Anos, int Mes, int Qtd)
        {
            ListProdMaisVendido = new ObservableCollection<ClassProdMaisVendido>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    string SQL = "";
                    // Year, month and the limit are ints written straight into the SQL. Value is
                    // total minus discount per line. Grouping is by product and unit, so a product
                    // sold in two units appears as two separate rows.
                    SQL = "select np.id_prod, p.codigo, p.descricao, sum(np.qtd) as qtd, np.unid, sum(np.valor_total - np.vdesc) as vlr_total " +
                                "from produto_cad p, nfe_produtos np, nfe_cabecalho n where p.id_prod = np.id_prod and n.id = np.id_nfe and n.status = 'T' and n.tipo_nf = '1' and n.fin_nfe = '1' and n.tem_pagamento = true and EXTRACT(YEAR from n.data_emissao) = "
                                + Anos.ToString() + " and EXTRACT(MONTH from n.data_emissao) = " + Mes.ToString() +
                                " and np.cfop_nfe != '5901' and np.cfop_nfe != '6901' and np.cfop_nfe != '5911' and np.cfop_nfe != '6911' and np.cfop_nfe != '5915' and np.cfop_nfe != '6915' and np.cfop_nfe != '5902'" +
                                " and np.cfop_nfe != '6902' and np.cfop_nfe != '5920' and np.cfop_nfe != '6920' and np.cfop_nfe != '5555' and np.cfop_nfe != '6555' and np.cfop_nfe != '5914' and np.cfop_nfe != '6914' group by np.id_prod, p.codigo, p.descricao, np.unid order by qtd desc LIMIT " + Qtd.ToString();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The first argument and the last two are passed as 0, 0 and
                                    // ""; prc_faturamento is filled in after the read.
                                    ListProdMaisVendido.Add(new ClassProdMaisVendido(0, ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetDecimal(ds1.GetOrdinal("qtd")), ds1.GetString(ds1.GetOrdinal("unid")), ds1.GetDecimal(ds1.GetOrdinal("vlr_total")), 0, ""));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - BuscaProdMaisVendido()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            //Calcular % de Faturamento
            decimal SomaFaturamento = ListProdMaisVendido.Sum(x => x.vlr_total);
            // Each share is the row's value divided by the sum of the rows returned, not of all
            // sales of the month, and is passed through Aux.Truncar with 4. Example: 250 out of a
            // listed total of 1000 gives a ratio of 0.25. With an empty list the loop does not
            // run.
            foreach (ClassProdMaisVendido r in ListProdMaisVendido)
                r.prc_faturamento = Aux.Truncar((r.vlr_total / SomaFaturamento), 4);

            return ListProdMaisVendido;
        }

        /// <summary>
        /// Returns the restaurant notes of a product as a dictionary with the keys "id",
        /// "desc_prato" and "receita". The keys are always present; a product with no row keeps id
        /// "0" and empty texts.
        /// </summary>
        public async Task<Dictionary<string, string>> BuscaObsDoProduto(string StrCnn, int id_prod)
        {
            // Defaults are set before the query so a failure or a missing row still gives the
            // caller all three keys.
            Dictionary<string, string> values = new Dictionary<string, string>()
                    {
                        {"id","0" },
                        {"desc_prato","" },
                        {"receita","" }
                    };

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "SELECT * FROM produto_obs_restaurante pp where id_prod = '" + id_prod.ToString() + "';";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // With several rows for the product each row overwrites the
                                    // previous values, so the last row read wins for every column
                                    // that is not NULL.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id"))) values["id"] = ds1.GetInt32(ds1.GetOrdinal("id")).ToString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_prato"))) values["desc_prato"] = ds1.GetString(ds1.GetOrdinal("desc_prato"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("receita"))) values["receita"] = ds1.GetString(ds1.GetOrdinal("receita"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - BuscaObsDoProduto()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Builds the product tiles for the PDV with code, short description and photo.
        /// Synchronous. With id_grupo 0 it lists all preferential products by short description.
        /// With a group id it lists that group's products allowed on the PDV, preferential ones
        /// first.
        /// </summary>
        public ObservableCollection<PdvProdPreferencial> SelectProdPreferencial(string StrConn, int id_grupo = 0)
        {
            ListProdPreferencial = new ObservableCollection<PdvProdPreferencial>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                string comp1 = "p.preferencial = TRUE order by p.desc_reduzida";
                
                // The group id is an int written as a quoted literal into the WHERE text; the
                // ORDER BY is part of the same string and travels with it.
                if (id_grupo > 0)
                {
                    comp1 = "p.id_grupo='" + id_grupo.ToString() + "' and permite_venda_pdv=TRUE order by p.preferencial desc, p.desc_reduzida";
                }
                try
                {


                    Conex1.Open();
                    // The LEFT JOIN on produto_foto keeps products without a photo; a product with
                    // several photos appears once per photo.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("select p.id_prod, p.codigo, p.desc_reduzida, f.foto from produto_cad p LEFT JOIN produto_foto f ON p.id_prod = f.id_produto where " + comp1, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Default image from the Icons resource assembly, replaced
                                    // below only when the product has a photo.
                                    BitmapImage img = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("foto")))
                                    {
                                        // Calling GetBytes with a null buffer returns the total
                                        // length of the field, which sizes the array; the second
                                        // call copies the whole field into it.
                                        var blobSize = ds1.GetBytes(ds1.GetOrdinal("foto"), 0, null, 0, 0);
                                        byte[] bytes = new byte[blobSize];
                                        ds1.GetBytes(ds1.GetOrdinal("foto"), 0, bytes, 0, (int)blobSize);
                                        img = auxFoto.DecodificarFoto(bytes);
                                    }
                                    ListProdPreferencial.Add(new PdvProdPreferencial(ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("desc_reduzida")), img));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - SelectProdPreferencial()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListProdPreferencial;
        }
        //--DESCONTO POR QUANTIDADE
        public async Task<ObservableCollection<ClassProdDescQtd>> BuscaDescontoPorQuantidade(string StrCnn, int Id_Prod, string ordenar = "ASC")
        {
            // Lists the quantity-discount tiers of one product, each tier with the product's unit
            // and its desc_por_atacado flag. ordenar only picks the sort direction on qtd.
            ListProdDescQtd = new ObservableCollection<ClassProdDescQtd>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // Only the exact word DESC, with any case and surrounding spaces, gives a
                    // descending order; anything else, including null, gives ASC. Example: " desc
                    // " becomes DESC and "down" becomes ASC. The product id is written as a quoted
                    // literal.
                    SQL = "SELECT d.*, p.unid_uso, p.desc_por_atacado from produto_desc_qtd d, produto_cad p where p.id_prod = d.id_prod and p.id_prod='" + Id_Prod.ToString() + "' order by qtd " + (string.Equals((ordenar ?? "").Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC");

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The tier dates, percentage and quantity are read without
                                    // null checks, so each stored tier needs all of them.
                                    ListProdDescQtd.Add(new ClassProdDescQtd
                                        (ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                        ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                        ds1.GetDecimal(ds1.GetOrdinal("prc_desconto")), ds1.GetDateTime(ds1.GetOrdinal("data_ini")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_fim")),
                                        ds1.GetBoolean(ds1.GetOrdinal("desc_por_atacado"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - BuscaDescontoPorQuantidade()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                return ListProdDescQtd;
            }
        }
        /// <summary>
        /// Returns the highest id in produto_desc_qtd, 0 when the table is empty, because MAX then
        /// yields NULL, and 0 when the query fails.
        /// </summary>
        public async Task<int> BuscaMaxIdAtacado(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // One aggregate row always comes back, so the loop below returns on its first
                    // pass.
                    SQL = "SELECT Max(id) as id from produto_desc_qtd ";
                            using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int newID = 0;
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id"))) newID = ds1.GetInt32(ds1.GetOrdinal("id"));
                                    return newID;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - BuscaMaxIdAtacado()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Tells whether a product's promotion is on today: the flag must be true and today must
        /// lie between the start and end dates, both included. It returns false for an unknown
        /// product or a failed query.
        /// </summary>
        public async Task<Boolean> ProdutoEmPromocao(string StrCnn, int id_prod)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT  em_promocao, data_ini_promo, data_fim_promo from produto_cad where id_prod='" + id_prod.ToString() + "';";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    Boolean em_promocao = false;
                                    // NULL dates fall back to the default DateTime, year 1. A
                                    // missing start date therefore always passes the start test,
                                    // while a missing end date always fails the end test, so a
                                    // promotion without an end date never counts as on.
                                    DateTime data_ini_promo = new DateTime();
                                    DateTime data_fim_promo = new DateTime();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_ini_promo"))) data_ini_promo = ds1.GetDateTime(ds1.GetOrdinal("data_ini_promo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_fim_promo"))) data_fim_promo = ds1.GetDateTime(ds1.GetOrdinal("data_fim_promo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("em_promocao"))) em_promocao = ds1.GetBoolean(ds1.GetOrdinal("em_promocao"));
                                    //Verifica promoções válidas
                                    DateTime Hoje = DateTime.Now.Date;
                                    // Example: start on the 1st and end on the 10th checked on the
                                    // 10th gives dat1 > 0 and dat2 = 0, so the promotion counts as
                                    // on. Checked on the 11th, dat2 > 0 and the method falls
                                    // through to false.
                                    int dat1 = System.DateTime.Compare(Hoje, data_ini_promo);
                                    int dat2 = System.DateTime.Compare(Hoje, data_fim_promo);
                                    if (em_promocao && dat1 >= 0 && dat2 <= 0)
                                    {
                                        return true;
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectProduto - ProdutoEmPromocao()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Reached when the flag is off, the dates do not cover today, the product id has no
            // row, or the query failed.
            return false;
        }
    }
}
