/*
 * Loads invoice product lines into ObservableCollection<classNFeProduto> lists, either from a web
 * service when SharedVariables.apps.VersaoWeb is set or straight from PostgreSQL through Npgsql.
 * ListaNFeProduto reads lines stored in nfe_produtos joined with produto_cad, and picks one of
 * four queries by TipoBusca. ListaProdutoXMLEntrada reads imported lines from nfe_imp_produto
 * joined with produto_cad, shapes them into the same classNFeProduto type and numbers the items
 * itself. Each method stores its result in its own public property, replacing the previous
 * collection, and returns that same instance. Database errors are caught inside each method, so
 * callers get a possibly partial or empty list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using EvreVik.Email;
using EvreVik.classWebServiceRestFull;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System.Threading.Tasks;
using ViewModel;

namespace EvreVik.Selects
{
    /// <summary>
    /// Keeps no connection between calls: each method opens, uses and disposes its own
    /// NpgsqlConnection from the string it is given. An instance can therefore serve many calls,
    /// but each call replaces the collection that the matching property points at.
    /// </summary>
    public class SelectNFeProduto
    {
        /// <summary>
        /// Application.Current is cast with as, so this is null when the running application object
        /// is not an App.
        /// </summary>
        private App app = Application.Current as App;
        /// <summary>
        /// email, Aux and wProduto are created once per instance and shared by both methods. email
        /// mails error reports, Aux screens PostgreSQL error text and converts extipi, and wProduto
        /// serves the web edition.
        /// </summary>
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        classWebNFeProduto wProduto = new classWebNFeProduto();

        /// <summary>
        /// Each ListaNFeProduto call assigns a new collection here before filling it, so code bound
        /// to an earlier instance does not see later results. The returned value and this property
        /// are the same object.
        /// </summary>
        public ObservableCollection<classNFeProduto> ListProduto { get; set; }
        /// <summary>
        /// Set by ListaProdutoXMLEntrada in the same way. Because it is kept apart from
        /// ListProduto, the two lookups can run on one instance without overwriting each other's
        /// list.
        /// </summary>
        public ObservableCollection<classNFeProduto> ListProdNFeEntrada { get; set; }

        public async Task<ObservableCollection<classNFeProduto>> ListaNFeProduto(string StrCnn, string Busca, string TipoBusca, int id_clifor = 0, string DataIni = "", string DataFim = "")
        {
            // Assigned before the branch, so the database path returns an empty, non-null
            // collection when the query yields no rows or fails before the first row.
            ListProduto = new ObservableCollection<classNFeProduto>();
            // The web edition hands Busca, TipoBusca, id_clifor and the dates to the service. StrCnn
            // is not used on that path, and the service's collection is returned as is.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListProduto = await wProduto.ListaNFeProduto(Busca, TipoBusca, id_clifor, DataIni, DataFim);
                return ListProduto;
            }

            // The using block disposes the connection on every exit, including after the catch has
            // handled an error.
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                // The try covers Open, the choice of query and all reading. A bad connection
                // string, a null TipoBusca (its Equals call throws) and a failed column read all
                // land in the same catch.
                try
                {
                    // The connection is opened before the query text is chosen, so a failure here
                    // reaches the catch with the list still empty.
                    Conex1.Open();

                    string SQL;
                    // Parameters are collected here and attached in one step later, because the
                    // command is only created once the query text is known.
                    List<NpgsqlParameter> parametros = new List<NpgsqlParameter>();
                    // The TipoBusca checks are exact and case-sensitive, so a value such as id_nfe
                    // in lower case falls through to the text search.
                    if (TipoBusca.Equals("ID_NFE"))
                    {
                        // Returns every line of one invoice, each joined to its produto_cad row
                        // for group, service type, stock control and the two discount settings. A
                        // line whose id_prod has no produto_cad row is dropped by the join.
                        SQL = "SELECT n.*, p.id_grupo, p.id_tipo_servico, p.controlar_estoque, p.prc_desc_avista, p.desc_por_atacado from nfe_produtos n, produto_cad p where n.id_prod = p.id_prod and id_nfe = @busca order by id, codigo_prod, descricao";
                        // NpgsqlDbType.Unknown sends the value as text with no declared type, so
                        // PostgreSQL infers the type from the column it is compared with. A null
                        // Busca is sent as an empty string.
                        parametros.Add(new NpgsqlParameter("busca", NpgsqlDbType.Unknown) { Value = Busca ?? "" });
                    }
                    else if (TipoBusca.Equals("ID"))
                    {
                        // Same columns and ordering as the ID_NFE search, but the filter is on the
                        // line's own id column instead of id_nfe.
                        SQL = "SELECT n.*, p.id_grupo, p.id_tipo_servico, p.controlar_estoque, p.prc_desc_avista, p.desc_por_atacado from nfe_produtos n, produto_cad p where n.id_prod = p.id_prod and id = @busca order by id, codigo_prod, descricao";
                        parametros.Add(new NpgsqlParameter("busca", NpgsqlDbType.Unknown) { Value = Busca ?? "" });
                    }
                    else if (TipoBusca.Equals("TODOS_DO_PERIODO"))
                    {
                        // Lists every line of every invoice addressed to id_clifor whose emission
                        // date lies in the range, oldest first. id_clifor is written into the text
                        // as a quoted literal, so 57 becomes n.id_destinatario ='57' and the
                        // default 0 gives '0'. The ::date cast drops the time of day before the
                        // inclusive BETWEEN, so a line emitted late on the end day is still
                        // included. The bare id in ORDER BY resolves to the output column coming
                        // from np.*, because no id from n is selected.
                        SQL = "SELECT coalesce(n.num_nfe, n.num_nfce, 0) as num_nfe, n.data_emissao, np.*, p.id_grupo, p.id_tipo_servico, p.controlar_estoque, p.prc_desc_avista, p.desc_por_atacado from nfe_cabecalho n, nfe_produtos np, produto_cad p where  n.id = np.id_nfe and n.id_destinatario ='" + id_clifor.ToString() + "' and np.id_prod = p.id_prod and n.data_emissao::date BETWEEN @dataini and @datafim order by n.data_emissao, id, codigo_prod, descricao";
                        // Both dates go in as untyped text, so they must be in a form PostgreSQL
                        // can read as a date. A null becomes an empty string.
                        parametros.Add(new NpgsqlParameter("dataini", NpgsqlDbType.Unknown) { Value = DataIni ?? "" });
                        parametros.Add(new NpgsqlParameter("datafim", NpgsqlDbType.Unknown) { Value = DataFim ?? "" });
                    }
                    else
                    {
                        // Any other TipoBusca runs a prefix search on description or product code.
                        // Busca + "%" turns CAB into CAB%, which matches CABO and CABIDE but not
                        // ACABAMENTO. A null Busca becomes just %, which matches every line. LIKE
                        // here is case-sensitive, and any % or _ inside Busca also act as
                        // wildcards.
                        SQL = "SELECT n.*, p.id_grupo, p.id_tipo_servico, p.controlar_estoque, p.prc_desc_avista, p.desc_por_atacado from nfe_produtos n, produto_cad p where n.id_prod = p.id_prod and (n.descricao like @busca or codigo_prod LIKE @busca) order by codigo_prod, descricao";
                        parametros.Add(new NpgsqlParameter("busca", NpgsqlDbType.Text) { Value = Busca + "%" });
                    }

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Only the parameters that the chosen query names are attached.
                        Cmd1.Parameters.AddRange(parametros.ToArray());
                        // The reader sits inside the command's using block, so it is closed before
                        // the command and the connection are disposed.
                        using (var ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            // With no rows the loop is skipped and the collection stays empty.
                            if (ds1.HasRows)
                            {
                                // Each Read moves to the next row, and each row becomes one
                                // classNFeProduto appended in reader order. The list therefore
                                // keeps the ORDER BY of the chosen query.
                                while (ds1.Read())
                                {
                                    // Every column is first copied into a local that starts at a
                                    // default, and a NULL column leaves that default in place.
                                    // Most defaults are 0 or "". nitem_ped, orig, modbc and
                                    // modbcst start at -1, cenq at "-1" and ax_padrao at 1, so a
                                    // NULL in those columns stays distinguishable from a stored 0.
                                    int id = 0;
                                    int id_nfe = 0;
                                    int id_prod = 0;
                                    int id_grupo = 0;
                                    int cfop_nfe = 0;
                                    int indtot = 0;
                                    int nitem_ped = -1;
                                    int orig = -1;
                                    int modbc = -1;
                                    int modbcst = -1;

                                    int ax_padrao = 1;
                                    int mot_des_icms = 0;
                                    int id_prod_nfe_entrada = 0;
                                    int id_tipo_servico = 0;


                                    string codigo_prod = "";
                                    string cod_barra = "";
                                    string descricao = "";
                                    string ncm = "";
                                    string unid = "";
                                    string ean_trib = "";
                                    string unid_trib = "";
                                    string xped = "";
                                    string inf_adprod = "";
                                    string icms_cst = "";
                                    string ipi_cst = "";
                                    string pis_cst = "";
                                    string cofins_cst = "";
                                    string cenq = "-1";
                                    string nfci = "";
                                    string cest = "";
                                    string ipi_pipi = "";
                                    string ind_escala = "";
                                    string cnpj_fab = "";


                                    decimal val_unit = 0;
                                    decimal valor_total_trib = 0;
                                    decimal voutros = 0;
                                    decimal predbc = 0;
                                    decimal picms = 0;
                                    decimal vicms = 0;
                                    decimal pmvast = 0;
                                    decimal predbcst = 0;
                                    decimal vbcst = 0;
                                    decimal picmsst = 0;
                                    decimal pis_vbc = 0;
                                    decimal pis_ppis = 0;
                                    decimal pis_vpis = 0;
                                    decimal cofins_vbc = 0;
                                    decimal cofins_pcofins = 0;
                                    decimal cofins_vcofins = 0;
                                    decimal ipi_bc = 0;
                                    decimal ipi_vipi = 0;
                                    decimal vfrete = 0;
                                    decimal voutro = 0;
                                    decimal pcredsn = 0;
                                    decimal vcredicmssn = 0;
                                    decimal icms_pst = 0;
                                    decimal qtd = 0;
                                    decimal qtd_trib = 0;
                                    decimal vseg = 0;
                                    decimal vbc = 0;
                                    decimal vicmsst = 0;
                                    decimal vdesc = 0;
                                    decimal valor_total = 0;

                                    // Each read looks the column up by name twice, once for the
                                    // NULL test and once for the value. GetOrdinal throws when a
                                    // name is absent, so every column named here must be present
                                    // in all four result shapes; the period query supplies them
                                    // through np.*.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id"))) { id = ds1.GetInt32(ds1.GetOrdinal("id")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfe"))) { id_nfe = ds1.GetInt32(ds1.GetOrdinal("id_nfe")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prod"))) { id_prod = ds1.GetInt32(ds1.GetOrdinal("id_prod")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_grupo"))) { id_grupo = ds1.GetInt32(ds1.GetOrdinal("id_grupo")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("codigo_prod"))) { codigo_prod = ds1.GetString(ds1.GetOrdinal("codigo_prod")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_barra"))) { cod_barra = ds1.GetString(ds1.GetOrdinal("cod_barra")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("descricao"))) { descricao = ds1.GetString(ds1.GetOrdinal("descricao")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ncm"))) { ncm = ds1.GetString(ds1.GetOrdinal("ncm")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cest"))) { cest = ds1.GetString(ds1.GetOrdinal("cest")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_nfe"))) { cfop_nfe = ds1.GetInt32(ds1.GetOrdinal("cfop_nfe")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid"))) { unid = ds1.GetString(ds1.GetOrdinal("unid")); }
                                    // Quantities and amounts are read as decimal, so they keep the
                                    // database's exact digits rather than passing through floating
                                    // point.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd"))) { qtd = ds1.GetDecimal(ds1.GetOrdinal("qtd")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("val_unit"))) { val_unit = ds1.GetDecimal(ds1.GetOrdinal("val_unit")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("valor_total"))) { valor_total = ds1.GetDecimal(ds1.GetOrdinal("valor_total")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ean_trib"))) { ean_trib = ds1.GetString(ds1.GetOrdinal("ean_trib")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_trib"))) { unid_trib = ds1.GetString(ds1.GetOrdinal("unid_trib")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_trib"))) { qtd_trib = ds1.GetDecimal(ds1.GetOrdinal("qtd_trib")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vdesc"))) { vdesc = ds1.GetDecimal(ds1.GetOrdinal("vdesc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("valor_total_trib"))) { valor_total_trib = ds1.GetDecimal(ds1.GetOrdinal("valor_total_trib")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("voutros"))) { voutros = ds1.GetDecimal(ds1.GetOrdinal("voutros")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("indtot"))) { indtot = ds1.GetInt32(ds1.GetOrdinal("indtot")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xped"))) { xped = ds1.GetString(ds1.GetOrdinal("xped")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nitem_ped"))) { nitem_ped = ds1.GetInt32(ds1.GetOrdinal("nitem_ped")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("inf_adprod"))) { inf_adprod = ds1.GetString(ds1.GetOrdinal("inf_adprod")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("orig"))) { orig = ds1.GetInt32(ds1.GetOrdinal("orig")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("icms_cst"))) { icms_cst = ds1.GetString(ds1.GetOrdinal("icms_cst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modbc"))) { modbc = ds1.GetInt32(ds1.GetOrdinal("modbc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("predbc"))) { predbc = ds1.GetDecimal(ds1.GetOrdinal("predbc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vbc"))) { vbc = ds1.GetDecimal(ds1.GetOrdinal("vbc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("picms"))) { picms = ds1.GetDecimal(ds1.GetOrdinal("picms")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vicms"))) { vicms = ds1.GetDecimal(ds1.GetOrdinal("vicms")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modbcst"))) { modbcst = ds1.GetInt32(ds1.GetOrdinal("modbcst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pmvast"))) { pmvast = ds1.GetDecimal(ds1.GetOrdinal("pmvast")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("predbcst"))) { predbcst = ds1.GetDecimal(ds1.GetOrdinal("predbcst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vbcst"))) { vbcst = ds1.GetDecimal(ds1.GetOrdinal("vbcst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("picmsst"))) { picmsst = ds1.GetDecimal(ds1.GetOrdinal("picmsst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vicmsst"))) { vicmsst = ds1.GetDecimal(ds1.GetOrdinal("vicmsst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cenq"))) { cenq = ds1.GetString(ds1.GetOrdinal("cenq")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ipi_cst"))) { ipi_cst = ds1.GetString(ds1.GetOrdinal("ipi_cst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pis_cst"))) { pis_cst = ds1.GetString(ds1.GetOrdinal("pis_cst")); }
                                    // ipi_pipi is read with GetString, unlike the other rates,
                                    // which are read as decimal.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ipi_pipi"))) { ipi_pipi = ds1.GetString(ds1.GetOrdinal("ipi_pipi")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ipi_bc"))) { ipi_bc = ds1.GetDecimal(ds1.GetOrdinal("ipi_bc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ipi_vipi"))) { ipi_vipi = ds1.GetDecimal(ds1.GetOrdinal("ipi_vipi")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pis_vbc"))) { pis_vbc = ds1.GetDecimal(ds1.GetOrdinal("pis_vbc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pis_ppis"))) { pis_ppis = ds1.GetDecimal(ds1.GetOrdinal("pis_ppis")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pis_vpis"))) { pis_vpis = ds1.GetDecimal(ds1.GetOrdinal("pis_vpis")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cofins_cst"))) { cofins_cst = ds1.GetString(ds1.GetOrdinal("cofins_cst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cofins_vbc"))) { cofins_vbc = ds1.GetDecimal(ds1.GetOrdinal("cofins_vbc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cofins_pcofins"))) { cofins_pcofins = ds1.GetDecimal(ds1.GetOrdinal("cofins_pcofins")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cofins_vcofins"))) { cofins_vcofins = ds1.GetDecimal(ds1.GetOrdinal("cofins_vcofins")); }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nfci"))) { nfci = ds1.GetString(ds1.GetOrdinal("nfci")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vseg"))) { vseg = ds1.GetDecimal(ds1.GetOrdinal("vseg")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vfrete"))) { vfrete = ds1.GetDecimal(ds1.GetOrdinal("vfrete")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("voutro"))) { voutro = ds1.GetDecimal(ds1.GetOrdinal("voutro")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pcredsn"))) { pcredsn = ds1.GetDecimal(ds1.GetOrdinal("pcredsn")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vcredicmssn"))) { vcredicmssn = ds1.GetDecimal(ds1.GetOrdinal("vcredicmssn")); }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ind_escala"))) { ind_escala = ds1.GetString(ds1.GetOrdinal("ind_escala")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cnpj_fab"))) { cnpj_fab = ds1.GetString(ds1.GetOrdinal("cnpj_fab")); }
                                    // ax_padrao and mot_des_icms are read with GetInt16 and
                                    // widened to int. A NULL ax_padrao keeps 1, and a NULL
                                    // mot_des_icms keeps 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ax_padrao"))) { ax_padrao = ds1.GetInt16(ds1.GetOrdinal("ax_padrao")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("mot_des_icms"))) { mot_des_icms = ds1.GetInt16(ds1.GetOrdinal("mot_des_icms")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("icms_pst"))) { icms_pst = ds1.GetDecimal(ds1.GetOrdinal("icms_pst")); }

                                    // id_prod_nfe_entrada keeps 0 when NULL. It goes into the
                                    // constructor slot that ListaProdutoXMLEntrada fills with the
                                    // nfe_imp_produto row's own id.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prod_nfe_entrada")))
                                        id_prod_nfe_entrada = ds1.GetInt32(ds1.GetOrdinal("id_prod_nfe_entrada"));
                                    // id_tipo_servico comes from produto_cad in all four queries.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_tipo_servico")))
                                        id_tipo_servico = ds1.GetInt32(ds1.GetOrdinal("id_tipo_servico"));

                                    uint num_nfe = 0;
                                    // Only the period query selects num_nfe and data_emissao. For
                                    // the other searches these keep 0 and default(DateTime),
                                    // unless nfe_produtos itself has columns with those names. The
                                    // check tests whether the column is present, not its value; the
                                    // period query gives an NFC-e's num_nfce in place of its NULL
                                    // num_nfe, and 0 for a draft that has neither number yet.
                                    if (HasColumn(ds1, "num_nfe"))
                                    {
                                        // The COALESCE in the period query never yields NULL, so
                                        // no IsDBNull test is made before the int is read and cast
                                        // to uint.
                                        num_nfe = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe"));
                                    }

                                    DateTime data_emissao = default;
                                    if (HasColumn(ds1, "data_emissao"))
                                    {
                                        // The emission date is read with no NULL test. When
                                        // present, it comes from the joined nfe_cabecalho row.
                                        data_emissao = ds1.GetDateTime(ds1.GetOrdinal("data_emissao"));
                                    }

                                    // Builds the line from the locals plus a set of columns read
                                    // inline, from num_item_nfe through calc_auto. The inline
                                    // reads have no NULL test, so a NULL in any of them throws
                                    // into the catch, leaving earlier rows in the list. The
                                    // literal 0 after vicms_uf_remet fills the slot that
                                    // ListaProdutoXMLEntrada fills with qtd_aux_falcon. The false
                                    // before calc_auto is passed on both paths.
                                    ListProduto.Add(new classNFeProduto(id, id_nfe, num_nfe, id_prod, id_grupo, ds1.GetInt32(ds1.GetOrdinal("num_item_nfe")), codigo_prod, cod_barra, descricao, ncm, cest, ind_escala, cnpj_fab,
                                        cfop_nfe, unid, qtd, val_unit, valor_total, ean_trib, unid_trib, qtd_trib, vdesc, valor_total_trib, voutros,
                                        indtot, xped, nitem_ped, inf_adprod, orig, icms_cst, modbc, predbc, vbc, picms, vicms,
                                        modbcst, pmvast, predbcst, vbcst, picmsst, vicmsst, ds1.GetDecimal(ds1.GetOrdinal("icms_vbcstret")), ds1.GetDecimal(ds1.GetOrdinal("icms_vicmsstret")), ds1.GetDecimal(ds1.GetOrdinal("icms_vicmsdeson")), mot_des_icms, cenq,
                                        ipi_cst, ipi_pipi, ipi_bc, ipi_vipi, ds1.GetDecimal(ds1.GetOrdinal("ipi_vipidevol")), ds1.GetDecimal(ds1.GetOrdinal("ipi_pdevol")), pis_cst, pis_vbc, pis_ppis, pis_vpis,
                                        cofins_cst, cofins_vbc, cofins_pcofins, cofins_vcofins, nfci, vseg, vfrete, voutro,
                                        pcredsn, vcredicmssn, ds1.GetDecimal(ds1.GetOrdinal("peso_liq")), ax_padrao, ds1.GetDecimal(ds1.GetOrdinal("vii")),
                                        icms_pst, ds1.GetDecimal(ds1.GetOrdinal("icms_pfcpstret")), ds1.GetDecimal(ds1.GetOrdinal("icms_vfcpst")),
                                        ds1.GetDecimal(ds1.GetOrdinal("icms_vbcfcpstret")), ds1.GetDecimal(ds1.GetOrdinal("vbc_uf_dest")), ds1.GetDecimal(ds1.GetOrdinal("vbc_fcpuf_dest")),
                                        ds1.GetDecimal(ds1.GetOrdinal("pfcp_uf_dest")), ds1.GetDecimal(ds1.GetOrdinal("picms_uf_dest")), ds1.GetDecimal(ds1.GetOrdinal("picms_inter")),
                                        ds1.GetDecimal(ds1.GetOrdinal("picms_inter_part")), ds1.GetDecimal(ds1.GetOrdinal("vfcp_uf_dest")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vicms_uf_dest")), ds1.GetDecimal(ds1.GetOrdinal("vicms_uf_remet")), 0, id_prod_nfe_entrada,
                                        ds1.GetDecimal(ds1.GetOrdinal("prc_desconto")), id_tipo_servico,
                                        ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")), ds1.GetInt32(ds1.GetOrdinal("ipi_ex")), ds1.GetDecimal(ds1.GetOrdinal("prc_desc_avista")),
                                        data_emissao,
                                        ds1.GetDecimal(ds1.GetOrdinal("icms_predbcefet")),
                                        ds1.GetDecimal(ds1.GetOrdinal("icms_vbcefet")),
                                        ds1.GetDecimal(ds1.GetOrdinal("icms_picmsefet")),
                                        ds1.GetDecimal(ds1.GetOrdinal("icms_vicmsefet")),
                                        ds1.GetBoolean(ds1.GetOrdinal("desc_por_atacado")),
                                        false,
                                        ds1.GetBoolean(ds1.GetOrdinal("calc_auto"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // MessagemErrosPostgres receives the full exception text, and when it returns
                    // true nothing more happens here. Otherwise the text is mailed through
                    // EnviaErro with a tag naming this class and method, then shown in a message
                    // box. In either case the exception is not rethrown, and the method goes on to
                    // return ListProduto with whatever rows were added before the failure.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("class SelectNFeProduto - ListaNFeProduto", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }

            // Reached both after success and after a handled error. A caller sees a failure only
            // as a shorter or empty list.
            return ListProduto;
        }

        /// <summary>
        /// Scans the reader's fields in order and returns true at the first name that matches under
        /// an invariant-culture, case-insensitive comparison, or false if none does. It tests the
        /// shape of the result set, not any row's value. Each call costs a pass over the fields,
        /// and ListaNFeProduto calls it twice per row.
        /// </summary>
        private bool HasColumn(IDataRecord dr, string columnName)
        {
            for (int a = 0; a < dr.FieldCount; a++)
            {
                // Because the comparison ignores case, NUM_NFE and num_nfe both match a column
                // named num_nfe.
                if (dr.GetName(a).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the lines of an imported invoice from nfe_imp_produto and maps them into
        /// classNFeProduto, the type ListaNFeProduto also returns. ParamentroBusca is the invoice
        /// id for the ID_NFE search. As in ListaNFeProduto, the only await is in the web branch, so
        /// the desktop path runs synchronously.
        /// </summary>
        public async Task<ObservableCollection<classNFeProduto>> ListaProdutoXMLEntrada(string StrCnn, string ParamentroBusca, string TipoBusca)
        {
            ListProdNFeEntrada = new ObservableCollection<classNFeProduto>();
            // The web edition passes only ParamentroBusca and TipoBusca to the service. StrCnn is
            // not used there, and the service's collection becomes both the property and the
            // result.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListProdNFeEntrada = await wProduto.ListaProdutoXMLEntrada(ParamentroBusca, TipoBusca);
                return ListProdNFeEntrada;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // SQL starts empty and is set only when TipoBusca is ID_NFE.
                    string SQL = "";

                    // Takes code, description, group, discount settings, ax_padrao, weight,
                    // service type, stock control, extipi and desc_por_atacado from produto_cad,
                    // then every nfe_imp_produto column. Only lines with qtd_aux_falcon above zero
                    // are returned, so a 0 or NULL there leaves the line out. There is no ORDER
                    // BY, so the row order, and with it the item numbers assigned below, follows
                    // whatever order the server returns.
                    if (TipoBusca.Equals("ID_NFE")) { SQL = "select p.codigo, p.descricao, p.id_grupo, p.prc_desc_avista, p.ax_padrao, p.peso, p.id_tipo_servico, p.controlar_estoque, p.extipi, p.desc_por_atacado, pn.* from nfe_imp_produto pn, produto_cad p where pn.id_prod = p.id_prod and pn.qtd_aux_falcon > 0 and pn.id_nf = @busca"; }

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Attached only for ID_NFE, the one query that names @busca. It is sent
                        // untyped, so PostgreSQL fits it to id_nf.
                        if (TipoBusca.Equals("ID_NFE")) { Cmd1.Parameters.Add(new NpgsqlParameter("busca", NpgsqlDbType.Unknown) { Value = ParamentroBusca ?? "" }); }

                        using (var ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            // The item counter spans the whole result. ++num_item_nfe hands out 1,
                            // 2, 3 and so on in reader order, so three returned rows become items
                            // 1, 2 and 3 regardless of what the import rows held.
                            int num_item_nfe = 0;
                            ListProdNFeEntrada = new ObservableCollection<classNFeProduto>();

                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Uses the same default scheme as ListaNFeProduto. xped,
                                    // inf_adprod, nitem_ped and mot_des_icms are never read here,
                                    // so they always reach the constructor at their defaults: "",
                                    // "", -1 and 0.
                                    int id = 0;
                                    int id_nfe = 0;
                                    int id_prod = 0;
                                    int id_grupo = 0;
                                    int cfop_nfe = 0;
                                    int indtot = 0;
                                    int nitem_ped = -1;
                                    int orig = -1;
                                    int modbc = -1;
                                    int modbcst = -1;

                                    int ax_padrao = 1;
                                    int mot_des_icms = 0;
                                    int id_tipo_servico = 0;


                                    string codigo_prod = "";
                                    string cod_barra = "";
                                    string descricao = "";
                                    string ncm = "";
                                    string unid_compra = "";
                                    string unid_trib = "";
                                    string xped = "";
                                    string inf_adprod = "";
                                    string icms_cst = "";
                                    string ipi_cst = "";
                                    string pis_cst = "";
                                    string extipi = "";
                                    string cofins_cst = "";
                                    string cenq = "-1";
                                    string nfci = "";
                                    string cest = "";
                                    string ipi_pipi = "";
                                    string ind_escala = "";
                                    string cnpj_fab = "";

                                    decimal val_unit = 0;
                                    decimal valor_total_trib = 0;
                                    decimal voutros = 0;
                                    decimal predbc = 0;
                                    decimal picms = 0;
                                    decimal vicms = 0;
                                    decimal pmvast = 0;
                                    decimal predbcst = 0;
                                    decimal vbcst = 0;
                                    decimal picmsst = 0;
                                    decimal pis_vbc = 0;
                                    decimal pis_ppis = 0;
                                    decimal pis_vpis = 0;
                                    decimal cofins_vbc = 0;
                                    decimal cofins_pcofins = 0;
                                    decimal cofins_vcofins = 0;
                                    decimal ipi_bc = 0;
                                    decimal ipi_vipi = 0;
                                    decimal vfrete = 0;
                                    decimal voutro = 0;
                                    decimal pcredsn = 0;
                                    decimal vcredicmssn = 0;
                                    decimal icms_pst = 0;
                                    decimal icms_pfcpstret = 0;
                                    decimal icms_vfcpst = 0;
                                    decimal icms_vbcfcpstret = 0;
                                    decimal vbc_uf_dest = 0;
                                    decimal vbc_fcpuf_dest = 0;
                                    decimal pfcp_uf_dest = 0;
                                    decimal picms_uf_dest = 0;
                                    decimal picms_inter = 0;
                                    decimal picms_inter_part = 0;
                                    decimal vfcp_uf_dest = 0;
                                    decimal vicms_uf_dest = 0;
                                    decimal vicms_uf_remet = 0;
                                    decimal qtd_aux_falcon = 0;

                                    decimal qtd_compra = 0;
                                    decimal qtd_trib = 0;
                                    decimal vseg = 0;
                                    decimal vbc = 0;
                                    decimal vicmsst = 0;
                                    decimal vdesc = 0;
                                    decimal valor_total = 0;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id"))) { id = ds1.GetInt32(ds1.GetOrdinal("id")); }
                                    // The import table names the invoice key id_nf. It is stored
                                    // in id_nfe so both methods fill the same field.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nf"))) id_nfe = ds1.GetInt32(ds1.GetOrdinal("id_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prod"))) id_prod = ds1.GetInt32(ds1.GetOrdinal("id_prod"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_grupo"))) id_grupo = ds1.GetInt32(ds1.GetOrdinal("id_grupo"));
                                    // The product code comes from produto_cad's codigo, not from
                                    // the imported line.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("codigo"))) { codigo_prod = ds1.GetString(ds1.GetOrdinal("codigo")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_barra"))) { cod_barra = ds1.GetString(ds1.GetOrdinal("cod_barra")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("descricao"))) { descricao = ds1.GetString(ds1.GetOrdinal("descricao")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ncm"))) { ncm = ds1.GetString(ds1.GetOrdinal("ncm")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cest"))) { cest = ds1.GetString(ds1.GetOrdinal("cest")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_nfe"))) { cfop_nfe = ds1.GetInt32(ds1.GetOrdinal("cfop_nfe")); }
                                    // The purchase unit and quantity feed both the commercial and
                                    // the taxable fields. unid_compra also goes to unid_trib, and
                                    // qtd_compra to qtd_trib, so a line with qtd_compra 12.5
                                    // carries 12.5 in both.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_compra"))) { unid_compra = ds1.GetString(ds1.GetOrdinal("unid_compra")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_compra"))) { unid_trib = ds1.GetString(ds1.GetOrdinal("unid_compra")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_compra"))) { qtd_compra = ds1.GetDecimal(ds1.GetOrdinal("qtd_compra")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_compra"))) { qtd_trib = ds1.GetDecimal(ds1.GetOrdinal("qtd_compra")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("val_unit"))) { val_unit = ds1.GetDecimal(ds1.GetOrdinal("val_unit")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("valor_total"))) { valor_total = ds1.GetDecimal(ds1.GetOrdinal("valor_total")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vdesc"))) { vdesc = ds1.GetDecimal(ds1.GetOrdinal("vdesc")); }
                                    // valor_total_trib is filled from valor_total, so both totals
                                    // come out equal.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("valor_total"))) { valor_total_trib = ds1.GetDecimal(ds1.GetOrdinal("valor_total")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("voutros"))) { voutros = ds1.GetDecimal(ds1.GetOrdinal("voutros")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("indtot"))) { indtot = ds1.GetInt32(ds1.GetOrdinal("indtot")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("orig"))) { orig = ds1.GetInt32(ds1.GetOrdinal("orig")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("icms_cst"))) { icms_cst = ds1.GetString(ds1.GetOrdinal("icms_cst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modbc"))) { modbc = ds1.GetInt32(ds1.GetOrdinal("modbc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("predbc"))) { predbc = ds1.GetDecimal(ds1.GetOrdinal("predbc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vbc"))) { vbc = ds1.GetDecimal(ds1.GetOrdinal("vbc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("picms"))) { picms = ds1.GetDecimal(ds1.GetOrdinal("picms")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vicms"))) { vicms = ds1.GetDecimal(ds1.GetOrdinal("vicms")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modbcst"))) { modbcst = ds1.GetInt32(ds1.GetOrdinal("modbcst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pmvast"))) { pmvast = ds1.GetDecimal(ds1.GetOrdinal("pmvast")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("predbcst"))) { predbcst = ds1.GetDecimal(ds1.GetOrdinal("predbcst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vbcst"))) { vbcst = ds1.GetDecimal(ds1.GetOrdinal("vbcst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("picmsst"))) { picmsst = ds1.GetDecimal(ds1.GetOrdinal("picmsst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vicmsst"))) { vicmsst = ds1.GetDecimal(ds1.GetOrdinal("vicmsst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cenq"))) { cenq = ds1.GetString(ds1.GetOrdinal("cenq")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ipi_cst"))) { ipi_cst = ds1.GetString(ds1.GetOrdinal("ipi_cst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pis_cst"))) { pis_cst = ds1.GetString(ds1.GetOrdinal("pis_cst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ipi_pipi"))) { ipi_pipi = ds1.GetString(ds1.GetOrdinal("ipi_pipi")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ipi_bc"))) { ipi_bc = ds1.GetDecimal(ds1.GetOrdinal("ipi_bc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ipi_vipi"))) { ipi_vipi = ds1.GetDecimal(ds1.GetOrdinal("ipi_vipi")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pis_vbc"))) { pis_vbc = ds1.GetDecimal(ds1.GetOrdinal("pis_vbc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pis_ppis"))) { pis_ppis = ds1.GetDecimal(ds1.GetOrdinal("pis_ppis")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pis_vpis"))) { pis_vpis = ds1.GetDecimal(ds1.GetOrdinal("pis_vpis")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cofins_cst"))) { cofins_cst = ds1.GetString(ds1.GetOrdinal("cofins_cst")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cofins_vbc"))) { cofins_vbc = ds1.GetDecimal(ds1.GetOrdinal("cofins_vbc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cofins_pcofins"))) { cofins_pcofins = ds1.GetDecimal(ds1.GetOrdinal("cofins_pcofins")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cofins_vcofins"))) { cofins_vcofins = ds1.GetDecimal(ds1.GetOrdinal("cofins_vcofins")); }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nfci"))) { nfci = ds1.GetString(ds1.GetOrdinal("nfci")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vseg"))) { vseg = ds1.GetDecimal(ds1.GetOrdinal("vseg")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vfrete"))) { vfrete = ds1.GetDecimal(ds1.GetOrdinal("vfrete")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("voutro"))) { voutro = ds1.GetDecimal(ds1.GetOrdinal("voutro")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pcredsn"))) { pcredsn = ds1.GetDecimal(ds1.GetOrdinal("pcredsn")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vcredicmssn"))) { vcredicmssn = ds1.GetDecimal(ds1.GetOrdinal("vcredicmssn")); }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ind_escala"))) { ind_escala = ds1.GetString(ds1.GetOrdinal("ind_escala")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cnpj_fab"))) { cnpj_fab = ds1.GetString(ds1.GetOrdinal("cnpj_fab")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ax_padrao"))) { ax_padrao = ds1.GetInt16(ds1.GetOrdinal("ax_padrao")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("icms_pst"))) { icms_pst = ds1.GetDecimal(ds1.GetOrdinal("icms_pst")); }
                                    // From icms_pfcpstret to vicms_uf_remet, the columns that
                                    // ListaNFeProduto reads inline without NULL tests are read
                                    // here with NULL tests, so a NULL just leaves 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("icms_pfcpstret"))) icms_pfcpstret = ds1.GetDecimal(ds1.GetOrdinal("icms_pfcpstret"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("icms_vfcpst"))) icms_vfcpst = ds1.GetDecimal(ds1.GetOrdinal("icms_vfcpst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("icms_vbcfcpstret"))) icms_vbcfcpstret = ds1.GetDecimal(ds1.GetOrdinal("icms_vbcfcpstret"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vbc_uf_dest"))) vbc_uf_dest = ds1.GetDecimal(ds1.GetOrdinal("vbc_uf_dest"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vbc_fcpuf_dest"))) vbc_fcpuf_dest = ds1.GetDecimal(ds1.GetOrdinal("vbc_fcpuf_dest"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pfcp_uf_dest"))) pfcp_uf_dest = ds1.GetDecimal(ds1.GetOrdinal("pfcp_uf_dest"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("picms_uf_dest"))) picms_uf_dest = ds1.GetDecimal(ds1.GetOrdinal("picms_uf_dest"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("picms_inter"))) picms_inter = ds1.GetDecimal(ds1.GetOrdinal("picms_inter"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("picms_inter_part"))) picms_inter_part = ds1.GetDecimal(ds1.GetOrdinal("picms_inter_part"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vfcp_uf_dest"))) vfcp_uf_dest = ds1.GetDecimal(ds1.GetOrdinal("vfcp_uf_dest"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vicms_uf_dest"))) vicms_uf_dest = ds1.GetDecimal(ds1.GetOrdinal("vicms_uf_dest"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vicms_uf_remet"))) vicms_uf_remet = ds1.GetDecimal(ds1.GetOrdinal("vicms_uf_remet"));
                                    // For any row returned, this is above zero because of the
                                    // query's filter.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_aux_falcon"))) qtd_aux_falcon = ds1.GetDecimal(ds1.GetOrdinal("qtd_aux_falcon"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_tipo_servico"))) id_tipo_servico = ds1.GetInt32(ds1.GetOrdinal("id_tipo_servico"));
                                    // extipi comes from produto_cad as text. It is turned into the
                                    // ipi_ex integer with Aux.StringToInt when the line is built.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("extipi"))) extipi = ds1.GetString(ds1.GetOrdinal("extipi"));

                                    // Compared with ListaNFeProduto, this passes 0 for num_nfe and
                                    // the counter as the item number. cod_barra goes where
                                    // ean_trib goes there, p.peso where peso_liq goes, the row's
                                    // own id where id_prod_nfe_entrada goes, qtd_aux_falcon where
                                    // 0 goes, default(DateTime) for the date and true for
                                    // calc_auto. The icms_vicmsdeson, ipi_vipidevol, ipi_pdevol,
                                    // vii and prc_desconto slots get 0. The inline reads here have
                                    // no NULL test, so a NULL in any of them throws into the
                                    // catch.
                                    ListProdNFeEntrada.Add(new classNFeProduto(id, id_nfe, 0, id_prod, id_grupo, ++num_item_nfe, codigo_prod, cod_barra, descricao, ncm, cest, ind_escala, cnpj_fab,
                                            cfop_nfe, unid_compra, qtd_compra, val_unit, valor_total, cod_barra, unid_trib, qtd_trib, vdesc, valor_total_trib, voutros,
                                            indtot, xped, nitem_ped, inf_adprod, orig, icms_cst, modbc, predbc, vbc, picms, vicms,
                                            modbcst, pmvast, predbcst, vbcst, picmsst, vicmsst, ds1.GetDecimal(ds1.GetOrdinal("icms_vbcstret")), ds1.GetDecimal(ds1.GetOrdinal("icms_vicmsstret")), 0 , mot_des_icms, cenq,
                                            ipi_cst, ipi_pipi, ipi_bc, ipi_vipi, 0, 0, pis_cst, pis_vbc, pis_ppis, pis_vpis,
                                            cofins_cst, cofins_vbc, cofins_pcofins, cofins_vcofins, nfci, vseg, vfrete, voutro, pcredsn, vcredicmssn,
                                            ds1.GetDecimal(ds1.GetOrdinal("peso")), ax_padrao, 0, icms_pst, icms_pfcpstret, icms_vfcpst, icms_vbcfcpstret, vbc_uf_dest, vbc_fcpuf_dest,
                                            pfcp_uf_dest, picms_uf_dest, picms_inter, picms_inter_part, vfcp_uf_dest, vicms_uf_dest, vicms_uf_remet, qtd_aux_falcon, id, 0, id_tipo_servico,
                                            ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")), Aux.StringToInt(extipi),
                                            ds1.GetDecimal(ds1.GetOrdinal("prc_desc_avista")), default(DateTime),
                                            ds1.GetDecimal(ds1.GetOrdinal("icms_predbcefet")), ds1.GetDecimal(ds1.GetOrdinal("icms_vbcefet")), ds1.GetDecimal(ds1.GetOrdinal("icms_picmsefet")), ds1.GetDecimal(ds1.GetOrdinal("icms_vicmsefet")),
                                            ds1.GetBoolean(ds1.GetOrdinal("desc_por_atacado")), false, true));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Handled as in ListaNFeProduto, but with this method's tag in the mailed
                    // report. The list returned afterwards holds any rows added before the error.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("class SelectNFeProduto - ListaProdutoXMLEntrada", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }

                }
            }
            // Returns the property's current collection, so the caller and ListProdNFeEntrada
            // share one instance.
            return ListProdNFeEntrada;
        }

    }
}
