/*
 * Sends form-encoded POST requests to the script NFe/ProdutoNFe.php under the configured web
 * service address, to list, count, delete and update the item rows of a note. The "Operacao" field
 * chooses the server action, and each request also carries the company CNPJ with its formatting
 * removed. The two list methods wrap the returned JSON array in a "rows" object and deserialize it
 * with Newtonsoft.Json. They then turn each row's string values into typed locals with defaults
 * and build one ViewModel.classNFeProduto per row. The other methods read a plain text reply: an
 * integer for SelectMaxID, or a body containing "Sucesso!" for the delete and update calls. Errors
 * are never rethrown; they end in a message box or a console line, and the caller gets an empty or
 * partial list, 0 or false.
 */
namespace EvreVik.classWebServiceRestFull
{
    /// <summary>
    /// Keeps no request state between calls: each method builds its own HttpClient and form values,
    /// and the only instance state is the three fields at the end, created when an object of this
    /// class is constructed.
    /// </summary>
    public class classWebNFeProduto
    {
        /// <summary>
        /// Lists the items of a note. Busca, TipoBusca, id_clifor and the dates are passed through
        /// unchanged, and the service decides how to apply them.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<ViewModel.classNFeProduto>>
            ListaNFeProduto(string Busca, string TipoBusca, int id_clifor = 0, string DataIni = "", string DataFim = "")
        {
            // The list is created before the try so it can be returned even when the request or
            // parsing fails; in that case it holds whatever rows were added before the exception,
            // possibly none.
            System.Collections.ObjectModel.ObservableCollection<ViewModel.classNFeProduto> ListProduto =
                new System.Collections.ObjectModel.ObservableCollection<ViewModel.classNFeProduto>();

            // Declared outside the try but only assigned and read inside it.
            ViewModel.RootNFeProduto root;
            try
            {
                // The client is disposed when the try block ends, after the response body has been
                // read.
                using var client = new System.Net.Http.HttpClient();
                // Every value goes into the form as text: id_clifor is sent as its decimal string,
                // so the default 0 arrives as "0", and empty DataIni and DataFim are sent as empty
                // fields rather than left out.
                var values = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Operacao","sProdutoNFe"},
                    {"Busca",Busca},
                    {"TipoBusca",TipoBusca},
                    {"id_clifor",id_clifor.ToString()},
                    {"DataIni",DataIni},
                    {"DataFim",DataFim},
                    {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };
                // FormUrlEncodedContent percent-encodes keys and values as
                // application/x-www-form-urlencoded, so search text with spaces or symbols reaches
                // the server as typed.
                var content = new System.Net.Http.FormUrlEncodedContent(values);
                // UrlWebService is joined to the relative path by plain string concatenation, so
                // it has to end with the path separator for the address to be well formed; the
                // HTTP status code is not consulted, and any body that comes back goes on to the
                // parsing step.
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + @"NFe/ProdutoNFe.php", content);
                // The whole body is read as one string before any parsing.
                var StringJson = await response.Content.ReadAsStringAsync();
                // The service answers with a bare JSON array, and wrapping it as {"rows": ...}
                // lets it map onto the root type's rows property. Example: a reply of [{"id":"7"}]
                // becomes {"rows":[{"id":"7"}]}. Tabs and the exact Environment.NewLine sequence
                // are removed first, then the outer whitespace is trimmed.
                StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";
                // If the reply is the JSON literal null, rows ends up null and the foreach below
                // throws; the catch then turns that into a message box and an empty list.
                root = Newtonsoft.Json.JsonConvert.DeserializeObject<ViewModel.RootNFeProduto>(StringJson);
                // Every row field arrives as a string, so each one is copied into a typed local
                // that starts at a default and is overwritten only when the string is neither null
                // nor empty.
                foreach (var c in root.rows)
                {
                    // Defaults kept when the service sends a null or empty value: 0 for numbers
                    // and "" for text, with the exceptions noted below.
                    var id = 0;
                    var id_nfe = 0;
                    var id_prod = 0;
                    var id_grupo = 0;
                    var codigo_prod = "";
                    var cod_barra = "";
                    var descricao = "";
                    var ncm = "";
                    var cest = "";
                    var cfop_nfe = 0;
                    var unid = "";
                    var val_unit = 0M;
                    var valor_total = 0M;
                    var ean_trib = "";
                    var unid_trib = "";
                    var valor_total_trib = 0M;
                    var vdesc = 0M;
                    var voutros = 0M;
                    var indtot = 0;
                    var xped = "";
                    // nitem_ped, orig, modbc and modbcst start at -1 rather than 0, so an absent
                    // value stays distinguishable from a real 0 sent by the server.
                    var nitem_ped = -1;
                    var inf_adprod = "";
                    var orig = -1;
                    var icms_cst = "";
                    var modbc = -1;
                    var predbc = 0M;
                    var vbc = 0M;
                    var picms = 0M;
                    var vicms = 0M;
                    var modbcst = -1;
                    var pmvast = 0M;
                    var predbcst = 0M;
                    var vbcst = 0M;
                    var picmsst = 0M;
                    var vicmsst = 0M;
                    // cenq is text but follows the same pattern, with "-1" as its default.
                    var cenq = "-1";
                    var ipi_cst = "";
                    var pis_cst = "";
                    var ipi_pipi = "";
                    var ipi_bc = 0M;
                    var ipi_vipi = 0M;
                    var pis_vbc = 0M;
                    var pis_ppis = 0M;
                    var pis_vpis = 0M;
                    var cofins_cst = "";
                    var cofins_vbc = 0M;
                    var cofins_pcofins = 0M;
                    var cofins_vcofins = 0M;
                    var nfci = "";
                    var vseg = 0M;
                    var vfrete = 0M;
                    var voutro = 0M;
                    var pcredsn = 0M;
                    var vcredicmssn = 0M;
                    var ind_escala = "";
                    var cnpj_fab = "";
                    // ax_padrao defaults to 1, not 0, when the field is absent.
                    var ax_padrao = 1;
                    var mot_des_icms = 0;
                    var icms_pst = 0M;
                    var qtd = 0M;
                    var qtd_trib = 0M;
                    // These last two locals exist only in this method; the entry list method below
                    // reads neither id_prod_nfe_entrada nor id_tipo_servico.
                    int id_prod_nfe_entrada = 0;
                    var id_tipo_servico = 0;

                    // Integer fields go through Aux.StringToInt and amounts through
                    // Aux.ConverterParaDecimal; the empty check means those helpers only ever see
                    // non-empty text for the guarded fields.
                    if (!string.IsNullOrEmpty(c.id))
                        id = Aux.StringToInt(c.id);
                    if (!string.IsNullOrEmpty(c.id_nfe))
                        id_nfe = Aux.StringToInt(c.id_nfe);
                    if (!string.IsNullOrEmpty(c.id_prod))
                        id_prod = Aux.StringToInt(c.id_prod);
                    if (!string.IsNullOrEmpty(c.id_grupo))
                        id_grupo = Aux.StringToInt(c.id_grupo);
                    // Text fields are copied as they are; an empty string and a null from the
                    // server both leave the "" default.
                    if (!string.IsNullOrEmpty(c.codigo_prod))
                        codigo_prod = c.codigo_prod;
                    if (!string.IsNullOrEmpty(c.cod_barra))
                        cod_barra = c.cod_barra;
                    if (!string.IsNullOrEmpty(c.descricao))
                        descricao = c.descricao;
                    if (!string.IsNullOrEmpty(c.ncm))
                        ncm = c.ncm;
                    if (!string.IsNullOrEmpty(c.cest))
                        cest = c.cest;
                    if (!string.IsNullOrEmpty(c.cfop_nfe))
                        cfop_nfe = Aux.StringToInt(c.cfop_nfe);
                    if (!string.IsNullOrEmpty(c.unid))
                        unid = c.unid;
                    // qtd and qtd_trib are read from separate fields here, unlike
                    // ListaProdutoXMLEntrada, which fills both from qtd_compra.
                    if (!string.IsNullOrEmpty(c.qtd))
                        qtd = Aux.ConverterParaDecimal(c.qtd);
                    if (!string.IsNullOrEmpty(c.val_unit))
                        val_unit = Aux.ConverterParaDecimal(c.val_unit);
                    if (!string.IsNullOrEmpty(c.valor_total))
                        valor_total = Aux.ConverterParaDecimal(c.valor_total);
                    if (!string.IsNullOrEmpty(c.ean_trib))
                        ean_trib = c.ean_trib;
                    if (!string.IsNullOrEmpty(c.unid_trib))
                        unid_trib = c.unid_trib;
                    if (!string.IsNullOrEmpty(c.qtd_trib))
                        qtd_trib = Aux.ConverterParaDecimal(c.qtd_trib);
                    if (!string.IsNullOrEmpty(c.vdesc))
                        vdesc = Aux.ConverterParaDecimal(c.vdesc);
                    if (!string.IsNullOrEmpty(c.valor_total_trib))
                        valor_total_trib = Aux.ConverterParaDecimal(c.valor_total_trib);
                    if (!string.IsNullOrEmpty(c.voutros))
                        voutros = Aux.ConverterParaDecimal(c.voutros);
                    if (!string.IsNullOrEmpty(c.indtot))
                        indtot = Aux.StringToInt(c.indtot);
                    if (!string.IsNullOrEmpty(c.xped))
                        xped = c.xped;
                    if (!string.IsNullOrEmpty(c.nitem_ped))
                        nitem_ped = Aux.StringToInt(c.nitem_ped);
                    if (!string.IsNullOrEmpty(c.inf_adprod))
                        inf_adprod = c.inf_adprod;
                    if (!string.IsNullOrEmpty(c.orig))
                        orig = Aux.StringToInt(c.orig);
                    if (!string.IsNullOrEmpty(c.icms_cst))
                        icms_cst = c.icms_cst;
                    if (!string.IsNullOrEmpty(c.modbc))
                        modbc = Aux.StringToInt(c.modbc);
                    if (!string.IsNullOrEmpty(c.predbc))
                        predbc = Aux.ConverterParaDecimal(c.predbc);
                    if (!string.IsNullOrEmpty(c.vbc))
                        vbc = Aux.ConverterParaDecimal(c.vbc);
                    if (!string.IsNullOrEmpty(c.picms))
                        picms = Aux.ConverterParaDecimal(c.picms);
                    if (!string.IsNullOrEmpty(c.vicms))
                        vicms = Aux.ConverterParaDecimal(c.vicms);
                    if (!string.IsNullOrEmpty(c.modbcst))
                        modbcst = Aux.StringToInt(c.modbcst);
                    if (!string.IsNullOrEmpty(c.pmvast))
                        pmvast = Aux.ConverterParaDecimal(c.pmvast);
                    if (!string.IsNullOrEmpty(c.predbcst))
                        predbcst = Aux.ConverterParaDecimal(c.predbcst);
                    if (!string.IsNullOrEmpty(c.vbcst))
                        vbcst = Aux.ConverterParaDecimal(c.vbcst);
                    if (!string.IsNullOrEmpty(c.picmsst))
                        picmsst = Aux.ConverterParaDecimal(c.picmsst);
                    if (!string.IsNullOrEmpty(c.vicmsst))
                        vicmsst = Aux.ConverterParaDecimal(c.vicmsst);
                    if (!string.IsNullOrEmpty(c.cenq))
                        cenq = c.cenq;
                    if (!string.IsNullOrEmpty(c.ipi_cst))
                        ipi_cst = c.ipi_cst;
                    if (!string.IsNullOrEmpty(c.pis_cst))
                        pis_cst = c.pis_cst;
                    if (!string.IsNullOrEmpty(c.ipi_pipi))
                        ipi_pipi = c.ipi_pipi;
                    if (!string.IsNullOrEmpty(c.ipi_bc))
                        ipi_bc = Aux.ConverterParaDecimal(c.ipi_bc);
                    if (!string.IsNullOrEmpty(c.ipi_vipi))
                        ipi_vipi = Aux.ConverterParaDecimal(c.ipi_vipi);
                    if (!string.IsNullOrEmpty(c.pis_vbc))
                        pis_vbc = Aux.ConverterParaDecimal(c.pis_vbc);
                    if (!string.IsNullOrEmpty(c.pis_ppis))
                        pis_ppis = Aux.ConverterParaDecimal(c.pis_ppis);
                    if (!string.IsNullOrEmpty(c.pis_vpis))
                        pis_vpis = Aux.ConverterParaDecimal(c.pis_vpis);
                    if (!string.IsNullOrEmpty(c.cofins_cst))
                        cofins_cst = c.cofins_cst;
                    if (!string.IsNullOrEmpty(c.cofins_vbc))
                        cofins_vbc = Aux.ConverterParaDecimal(c.cofins_vbc);
                    if (!string.IsNullOrEmpty(c.cofins_pcofins))
                        cofins_pcofins = Aux.ConverterParaDecimal(c.cofins_pcofins);
                    if (!string.IsNullOrEmpty(c.cofins_vcofins))
                        cofins_vcofins = Aux.ConverterParaDecimal(c.cofins_vcofins);
                    if (!string.IsNullOrEmpty(c.nfci))
                        nfci = c.nfci;
                    if (!string.IsNullOrEmpty(c.vseg))
                        vseg = Aux.ConverterParaDecimal(c.vseg);
                    if (!string.IsNullOrEmpty(c.vfrete))
                        vfrete = Aux.ConverterParaDecimal(c.vfrete);
                    if (!string.IsNullOrEmpty(c.voutro))
                        voutro = Aux.ConverterParaDecimal(c.voutro);
                    if (!string.IsNullOrEmpty(c.pcredsn))
                        pcredsn = Aux.ConverterParaDecimal(c.pcredsn);
                    if (!string.IsNullOrEmpty(c.vcredicmssn))
                        vcredicmssn = Aux.ConverterParaDecimal(c.vcredicmssn);
                    if (!string.IsNullOrEmpty(c.ind_escala))
                        ind_escala = c.ind_escala;
                    if (!string.IsNullOrEmpty(c.cnpj_fab))
                        cnpj_fab = c.cnpj_fab;
                    // A server value of "0" still replaces the default 1, because only a null or
                    // empty string keeps it.
                    if (!string.IsNullOrEmpty(c.ax_padrao))
                        ax_padrao = Aux.StringToInt(c.ax_padrao);
                    if (!string.IsNullOrEmpty(c.mot_des_icms))
                        mot_des_icms = Aux.StringToInt(c.mot_des_icms);
                    if (!string.IsNullOrEmpty(c.icms_pst))
                        icms_pst = Aux.ConverterParaDecimal(c.icms_pst);
                    // The value read here goes into the constructor slot that
                    // ListaProdutoXMLEntrada fills with the row's own id.
                    if (!string.IsNullOrEmpty(c.id_prod_nfe_entrada))
                        id_prod_nfe_entrada = Aux.StringToInt(c.id_prod_nfe_entrada);
                    if (!string.IsNullOrEmpty(c.id_tipo_servico))
                        id_tipo_servico = Aux.StringToInt(c.id_tipo_servico);

                    // Arguments are positional and must follow the classNFeProduto constructor
                    // order exactly. The item number comes straight from c.num_item_nfe. Several
                    // amounts are converted inline without the empty check, so their handling of
                    // empty text is whatever Aux.ConverterParaDecimal does. Fixed values fill the
                    // third argument, the slot after vicms_uf_remet, the date (default(DateTime)),
                    // the four decimals after it and the second-to-last flag; the last flag comes
                    // from c.calc_auto.
                    ListProduto.Add(new ViewModel.classNFeProduto(id, id_nfe, 0, id_prod, id_grupo, Aux.StringToInt(c.num_item_nfe), codigo_prod,
                        cod_barra, descricao, ncm, cest, ind_escala, cnpj_fab, cfop_nfe, unid, qtd, val_unit, valor_total,
                        ean_trib, unid_trib, qtd_trib, vdesc, valor_total_trib, voutros, indtot, xped, nitem_ped, inf_adprod,
                        orig, icms_cst, modbc, predbc, vbc, picms, vicms, modbcst, pmvast, predbcst, vbcst, picmsst, vicmsst,
                        Aux.ConverterParaDecimal(c.icms_vbcstret), Aux.ConverterParaDecimal(c.icms_vicmsstret), Aux.ConverterParaDecimal(c.icms_vicmsdeson),
                        mot_des_icms, cenq, ipi_cst, ipi_pipi, ipi_bc, ipi_vipi, Aux.ConverterParaDecimal(c.ipi_vipidevol),
                        Aux.ConverterParaDecimal(c.ipi_pdevol), pis_cst, pis_vbc, pis_ppis, pis_vpis, cofins_cst, cofins_vbc,
                        cofins_pcofins, cofins_vcofins, nfci, vseg, vfrete, voutro, pcredsn, vcredicmssn, Aux.ConverterParaDecimal(c.peso_liq),
                        ax_padrao, Aux.ConverterParaDecimal(c.vii), icms_pst, Aux.ConverterParaDecimal(c.icms_pfcpstret), Aux.ConverterParaDecimal(c.icms_vfcpst),
                        Aux.ConverterParaDecimal(c.icms_vbcfcpstret), Aux.ConverterParaDecimal(c.vbc_uf_dest), Aux.ConverterParaDecimal(c.vbc_fcpuf_dest),
                        Aux.ConverterParaDecimal(c.pfcp_uf_dest), Aux.ConverterParaDecimal(c.picms_uf_dest), Aux.ConverterParaDecimal(c.picms_inter),
                        Aux.ConverterParaDecimal(c.picms_inter_part), Aux.ConverterParaDecimal(c.vfcp_uf_dest), Aux.ConverterParaDecimal(c.vicms_uf_dest),
                        Aux.ConverterParaDecimal(c.vicms_uf_remet), 0, id_prod_nfe_entrada, Aux.ConverterParaDecimal(c.prc_desconto),
                        id_tipo_servico,
                        Aux.ConvertToBoolean(c.controlar_estoque), Aux.StringToInt(c.ipi_ex),
                        Aux.ConverterParaDecimal(c.prc_desc_avista), default(System.DateTime), 0, 0, 0, 0,
                        Aux.ConvertToBoolean(c.desc_por_atacado), false, Aux.ConvertToBoolean(c.calc_auto)));
                }
            }
            catch (System.Exception ex)
            {
                // Any failure in the request, the deserialization or the loop is shown as the full
                // exception text in a dialog, and the method still returns normally.
                System.Windows.MessageBox.Show(ex.ToString());
            }

            // On success the list holds one item per row, in the order the service returned them;
            // an empty array gives an empty list.
            return ListProduto;
        }

        /// <summary>
        /// Lists the rows returned by the "sProdutoNFeEntrada" operation. It uses the same
        /// wrap-and-deserialize steps as ListaNFeProduto, but with the RootProdutoNFeEntrada row
        /// type and its own field mapping. Items are numbered locally instead of taking their
        /// number from the server.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<ViewModel.classNFeProduto>>
            ListaProdutoXMLEntrada(string Busca, string TipoBusca)
        {
            // The counter lives outside the loop, so numbering runs across the rows of one call
            // and restarts on each call; the first row gets 1 because the += 1 happens before the
            // value is passed.
            var num_item_nfe = 0;
            System.Collections.ObjectModel.ObservableCollection<ViewModel.classNFeProduto> ListProduto =
                new System.Collections.ObjectModel.ObservableCollection<ViewModel.classNFeProduto>();

            ViewModel.RootProdutoNFeEntrada root;
            try
            {
                using var client = new System.Net.Http.HttpClient();
                // Only Busca and TipoBusca are sent besides the operation and the CNPJ; this
                // request has no client or date filters.
                var values = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Operacao","sProdutoNFeEntrada"},
                    {"Busca",Busca},
                    {"TipoBusca",TipoBusca},
                    {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };
                var content = new System.Net.Http.FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + @"NFe/ProdutoNFe.php", content);
                var StringJson = await response.Content.ReadAsStringAsync();
                // Same wrapping as in ListaNFeProduto: the bare array reply becomes {"rows":[...]}
                // before deserializing.
                StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";
                root = Newtonsoft.Json.JsonConvert.DeserializeObject<ViewModel.RootProdutoNFeEntrada>(StringJson);
                // Rows are handled in server order, which fixes the local item numbers: the third
                // row returned becomes item 3.
                foreach (var c in root.rows)
                {
                    var id = 0;
                    var id_nfe = 0;
                    var id_prod = 0;
                    var id_grupo = 0;
                    var codigo_prod = "";
                    var cod_barra = "";
                    var descricao = "";
                    var ncm = "";
                    var cest = "";
                    var cfop_nfe = 0;
                    var unid = "";
                    var val_unit = 0M;
                    var valor_total = 0M;
                    var ean_trib = "";
                    var unid_trib = "";
                    // qtd_aux_falcon has no counterpart in ListaNFeProduto; it goes into the
                    // constructor slot that the other method fills with 0.
                    var qtd_aux_falcon = 0M;
                    var valor_total_trib = 0M;
                    var vdesc = 0M;
                    var voutros = 0M;
                    var indtot = 0;
                    var xped = "";
                    // Same defaults as in ListaNFeProduto: -1 for nitem_ped, orig, modbc and
                    // modbcst, "-1" for cenq, and 1 for ax_padrao.
                    var nitem_ped = -1;
                    var inf_adprod = "";
                    var orig = -1;
                    var icms_cst = "";
                    var modbc = -1;
                    var predbc = 0M;
                    var vbc = 0M;
                    var picms = 0M;
                    var vicms = 0M;
                    var modbcst = -1;
                    var pmvast = 0M;
                    var predbcst = 0M;
                    var vbcst = 0M;
                    var picmsst = 0M;
                    var vicmsst = 0M;
                    var cenq = "-1";
                    var ipi_cst = "";
                    var pis_cst = "";
                    var ipi_pipi = "";
                    var ipi_bc = 0M;
                    var ipi_vipi = 0M;
                    var pis_vbc = 0M;
                    var pis_ppis = 0M;
                    var pis_vpis = 0M;
                    var cofins_cst = "";
                    var cofins_vbc = 0M;
                    var cofins_pcofins = 0M;
                    var cofins_vcofins = 0M;
                    var nfci = "";
                    var vseg = 0M;
                    var vfrete = 0M;
                    var voutro = 0M;
                    var pcredsn = 0M;
                    var vcredicmssn = 0M;
                    var ind_escala = "";
                    var cnpj_fab = "";
                    var ax_padrao = 1;
                    var mot_des_icms = 0;
                    var icms_pst = 0M;
                    var qtd = 0M;
                    var qtd_trib = 0M;

                    if (!string.IsNullOrEmpty(c.id))
                        id = Aux.StringToInt(c.id);
                    if (!string.IsNullOrEmpty(c.id_nfe))
                        id_nfe = Aux.StringToInt(c.id_nfe);
                    if (!string.IsNullOrEmpty(c.id_prod))
                        id_prod = Aux.StringToInt(c.id_prod);
                    if (!string.IsNullOrEmpty(c.id_grupo))
                        id_grupo = Aux.StringToInt(c.id_grupo);
                    // This row type names the product code "codigo", and it is stored as
                    // codigo_prod.
                    if (!string.IsNullOrEmpty(c.codigo))
                        codigo_prod = c.codigo;
                    if (!string.IsNullOrEmpty(c.cod_barra))
                        cod_barra = c.cod_barra;
                    if (!string.IsNullOrEmpty(c.descricao))
                        descricao = c.descricao;
                    if (!string.IsNullOrEmpty(c.ncm))
                        ncm = c.ncm;
                    if (!string.IsNullOrEmpty(c.cest))
                        cest = c.cest;
                    if (!string.IsNullOrEmpty(c.cfop_nfe))
                        cfop_nfe = Aux.StringToInt(c.cfop_nfe);
                    // The purchase unit fills unid here and unid_trib below, so both units hold
                    // the same value for items built by this method.
                    if (!string.IsNullOrEmpty(c.unid_compra))
                        unid = c.unid_compra;
                    // Likewise qtd_compra fills both qtd and qtd_trib: a row with qtd_compra "10"
                    // gives both quantities whatever Aux.ConverterParaDecimal returns for "10".
                    if (!string.IsNullOrEmpty(c.qtd_compra))
                        qtd = Aux.ConverterParaDecimal(c.qtd_compra);
                    if (!string.IsNullOrEmpty(c.val_unit))
                        val_unit = Aux.ConverterParaDecimal(c.val_unit);
                    if (!string.IsNullOrEmpty(c.valor_total))
                        valor_total = Aux.ConverterParaDecimal(c.valor_total);
                    if (!string.IsNullOrEmpty(c.ean_trib))
                        ean_trib = c.ean_trib;
                    // Reuses unid_compra, not a separate tax unit field.
                    if (!string.IsNullOrEmpty(c.unid_compra))
                        unid_trib = c.unid_compra;
                    // Reuses qtd_compra, so the tax quantity always equals the purchase quantity
                    // here.
                    if (!string.IsNullOrEmpty(c.qtd_compra))
                        qtd_trib = Aux.ConverterParaDecimal(c.qtd_compra);
                    if (!string.IsNullOrEmpty(c.vdesc))
                        vdesc = Aux.ConverterParaDecimal(c.vdesc);
                    if (!string.IsNullOrEmpty(c.valor_total_trib))
                        valor_total_trib = Aux.ConverterParaDecimal(c.valor_total_trib);
                    if (!string.IsNullOrEmpty(c.voutros))
                        voutros = Aux.ConverterParaDecimal(c.voutros);
                    if (!string.IsNullOrEmpty(c.indtot))
                        indtot = Aux.StringToInt(c.indtot);
                    if (!string.IsNullOrEmpty(c.xped))
                        xped = c.xped;
                    if (!string.IsNullOrEmpty(c.nitem_ped))
                        nitem_ped = Aux.StringToInt(c.nitem_ped);
                    if (!string.IsNullOrEmpty(c.inf_adprod))
                        inf_adprod = c.inf_adprod;
                    if (!string.IsNullOrEmpty(c.orig))
                        orig = Aux.StringToInt(c.orig);
                    if (!string.IsNullOrEmpty(c.icms_cst))
                        icms_cst = c.icms_cst;
                    if (!string.IsNullOrEmpty(c.modbc))
                        modbc = Aux.StringToInt(c.modbc);
                    if (!string.IsNullOrEmpty(c.predbc))
                        predbc = Aux.ConverterParaDecimal(c.predbc);
                    if (!string.IsNullOrEmpty(c.vbc))
                        vbc = Aux.ConverterParaDecimal(c.vbc);
                    if (!string.IsNullOrEmpty(c.picms))
                        picms = Aux.ConverterParaDecimal(c.picms);
                    if (!string.IsNullOrEmpty(c.vicms))
                        vicms = Aux.ConverterParaDecimal(c.vicms);
                    if (!string.IsNullOrEmpty(c.modbcst))
                        modbcst = Aux.StringToInt(c.modbcst);
                    if (!string.IsNullOrEmpty(c.pmvast))
                        pmvast = Aux.ConverterParaDecimal(c.pmvast);
                    if (!string.IsNullOrEmpty(c.predbcst))
                        predbcst = Aux.ConverterParaDecimal(c.predbcst);
                    if (!string.IsNullOrEmpty(c.vbcst))
                        vbcst = Aux.ConverterParaDecimal(c.vbcst);
                    if (!string.IsNullOrEmpty(c.picmsst))
                        picmsst = Aux.ConverterParaDecimal(c.picmsst);
                    if (!string.IsNullOrEmpty(c.vicmsst))
                        vicmsst = Aux.ConverterParaDecimal(c.vicmsst);
                    if (!string.IsNullOrEmpty(c.cenq))
                        cenq = c.cenq;
                    if (!string.IsNullOrEmpty(c.ipi_cst))
                        ipi_cst = c.ipi_cst;
                    if (!string.IsNullOrEmpty(c.pis_cst))
                        pis_cst = c.pis_cst;
                    if (!string.IsNullOrEmpty(c.ipi_pipi))
                        ipi_pipi = c.ipi_pipi;
                    if (!string.IsNullOrEmpty(c.ipi_bc))
                        ipi_bc = Aux.ConverterParaDecimal(c.ipi_bc);
                    if (!string.IsNullOrEmpty(c.ipi_vipi))
                        ipi_vipi = Aux.ConverterParaDecimal(c.ipi_vipi);
                    if (!string.IsNullOrEmpty(c.pis_vbc))
                        pis_vbc = Aux.ConverterParaDecimal(c.pis_vbc);
                    if (!string.IsNullOrEmpty(c.pis_ppis))
                        pis_ppis = Aux.ConverterParaDecimal(c.pis_ppis);
                    if (!string.IsNullOrEmpty(c.pis_vpis))
                        pis_vpis = Aux.ConverterParaDecimal(c.pis_vpis);
                    if (!string.IsNullOrEmpty(c.cofins_cst))
                        cofins_cst = c.cofins_cst;
                    if (!string.IsNullOrEmpty(c.cofins_vbc))
                        cofins_vbc = Aux.ConverterParaDecimal(c.cofins_vbc);
                    if (!string.IsNullOrEmpty(c.cofins_pcofins))
                        cofins_pcofins = Aux.ConverterParaDecimal(c.cofins_pcofins);
                    if (!string.IsNullOrEmpty(c.cofins_vcofins))
                        cofins_vcofins = Aux.ConverterParaDecimal(c.cofins_vcofins);
                    if (!string.IsNullOrEmpty(c.nfci))
                        nfci = c.nfci;
                    if (!string.IsNullOrEmpty(c.vseg))
                        vseg = Aux.ConverterParaDecimal(c.vseg);
                    if (!string.IsNullOrEmpty(c.vfrete))
                        vfrete = Aux.ConverterParaDecimal(c.vfrete);
                    if (!string.IsNullOrEmpty(c.voutro))
                        voutro = Aux.ConverterParaDecimal(c.voutro);
                    if (!string.IsNullOrEmpty(c.pcredsn))
                        pcredsn = Aux.ConverterParaDecimal(c.pcredsn);
                    if (!string.IsNullOrEmpty(c.vcredicmssn))
                        vcredicmssn = Aux.ConverterParaDecimal(c.vcredicmssn);
                    if (!string.IsNullOrEmpty(c.ind_escala))
                        ind_escala = c.ind_escala;
                    if (!string.IsNullOrEmpty(c.cnpj_fab))
                        cnpj_fab = c.cnpj_fab;
                    if (!string.IsNullOrEmpty(c.ax_padrao))
                        ax_padrao = Aux.StringToInt(c.ax_padrao);
                    if (!string.IsNullOrEmpty(c.mot_des_icms))
                        mot_des_icms = Aux.StringToInt(c.mot_des_icms);
                    if (!string.IsNullOrEmpty(c.icms_pst))
                        icms_pst = Aux.ConverterParaDecimal(c.icms_pst);
                    // Optional like the rest: stays 0 when absent.
                    if (!string.IsNullOrEmpty(c.qtd_aux_falcon))
                        qtd_aux_falcon = Aux.ConverterParaDecimal(c.qtd_aux_falcon);

                    // Compared with ListaNFeProduto, this call takes the item number from the
                    // local counter and passes qtd_aux_falcon after vicms_uf_remet. It then passes
                    // the row's own id in the next slot, 0 for the two after it and 0 for the
                    // decimal after ipi_ex. It fills the four decimals after the date from the
                    // icms_*efet fields and always passes true as the last flag instead of reading
                    // calc_auto.
                    ListProduto.Add(new ViewModel.classNFeProduto(id, id_nfe, 0, id_prod, id_grupo, num_item_nfe += 1, codigo_prod, cod_barra, descricao,
                        ncm, cest, ind_escala, cnpj_fab, cfop_nfe, unid, qtd, val_unit, valor_total,
                        ean_trib, unid_trib, qtd_trib, vdesc, valor_total_trib, voutros, indtot, xped, nitem_ped, inf_adprod,
                        orig, icms_cst, modbc, predbc, vbc, picms, vicms, modbcst, pmvast, predbcst, vbcst, picmsst, vicmsst,
                        Aux.ConverterParaDecimal(c.icms_vbcstret), Aux.ConverterParaDecimal(c.icms_vicmsstret), Aux.ConverterParaDecimal(c.icms_vicmsdeson),
                        mot_des_icms, cenq, ipi_cst, ipi_pipi, ipi_bc, ipi_vipi, Aux.ConverterParaDecimal(c.ipi_vipidevol), Aux.ConverterParaDecimal(c.ipi_pdevol),
                        pis_cst, pis_vbc, pis_ppis, pis_vpis, cofins_cst, cofins_vbc, cofins_pcofins, cofins_vcofins, nfci, vseg, vfrete, voutro,
                        pcredsn, vcredicmssn, Aux.ConverterParaDecimal(c.peso_liq), ax_padrao, Aux.ConverterParaDecimal(c.vii), icms_pst, Aux.ConverterParaDecimal(c.icms_pfcpstret),
                        Aux.ConverterParaDecimal(c.icms_vfcpst), Aux.ConverterParaDecimal(c.icms_vbcfcpstret), Aux.ConverterParaDecimal(c.vbc_uf_dest), Aux.ConverterParaDecimal(c.vbc_fcpuf_dest),
                        Aux.ConverterParaDecimal(c.pfcp_uf_dest), Aux.ConverterParaDecimal(c.picms_uf_dest), Aux.ConverterParaDecimal(c.picms_inter),
                        Aux.ConverterParaDecimal(c.picms_inter_part), Aux.ConverterParaDecimal(c.vfcp_uf_dest), Aux.ConverterParaDecimal(c.vicms_uf_dest),
                        Aux.ConverterParaDecimal(c.vicms_uf_remet), qtd_aux_falcon, id, 0, 0,
                        Aux.ConvertToBoolean(c.controlar_estoque), Aux.StringToInt(c.ipi_ex), 0, default(System.DateTime), Aux.ConverterParaDecimal(c.icms_predbcefet), Aux.ConverterParaDecimal(c.icms_vbcefet),
                        Aux.ConverterParaDecimal(c.icms_picmsefet), Aux.ConverterParaDecimal(c.icms_vicmsefet),
                        Aux.ConvertToBoolean(c.desc_por_atacado), false, true));
                }
            }
            catch (System.Exception ex)
            {
                // Same handling as in ListaNFeProduto: a dialog with the full exception, then the
                // list is returned as far as it was filled.
                System.Windows.MessageBox.Show(ex.ToString());
            }

            return ListProduto;
        } // Procurar Produto

        /// <summary>
        /// Asks the service, through "sMaxId", for an integer for the given id_nfe and returns it
        /// as an int; a failure and an empty reply both give 0.
        /// </summary>
        public async System.Threading.Tasks.Task<int>
            SelectMaxID(string id_nfe)
        {
            try
            {
                // As in the other methods, a new client is created for this one request and
                // disposed when the try block exits.
                using var client = new System.Net.Http.HttpClient();
                var values = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Operacao","sMaxId"},
                    {"id_nfe",id_nfe},
                    {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };
                var content = new System.Net.Http.FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + @"NFe/ProdutoNFe.php", content);
                var StringJson = await response.Content.ReadAsStringAsync();
                // Unlike the list methods, the reply is neither wrapped nor trimmed; only tabs and
                // the Environment.NewLine sequence are removed.
                StringJson = StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "");
                // An empty reply is read as "0".
                if (string.IsNullOrEmpty(StringJson))
                    StringJson = "0";
                // Convert.ToInt32 parses the text as a base-10 integer: "42" returns 42.
                // Non-numeric text, such as an error message, throws FormatException, and a value
                // beyond the int range throws OverflowException; both land in the catch.
                return System.Convert.ToInt32(StringJson);

            }
            catch (System.Exception ex)
            {
                // Failures here are only written to the console, with no dialog, unlike the list
                // methods.
                System.Console.WriteLine(ex.ToString());
            }
            // Reached only after an exception, since the try returns on every other path.
            return 0;
        }

        /// <summary>
        /// Sends "dProduto" with the given id as "Id" and returns true only when the reply body
        /// contains "Sucesso!"; the HTTP status code is not consulted.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeletarItem(string Id_Produto)
        {
            try
            {
                using var client = new System.Net.Http.HttpClient();
                var values = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Operacao","dProduto"},
                    {"Id",Id_Produto},
                    {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };
                var content = new System.Net.Http.FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + @"NFe/ProdutoNFe.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                // Contains is an ordinal, case-sensitive substring test, so a reply holding
                // "Sucesso!" anywhere counts as success.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {

                    // A reply without the marker shows a fixed message rather than the server
                    // text, then falls through to return false.
                    System.Windows.MessageBox.Show("Houve um erro ao deletar este produto", "SSL - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (System.Exception ex)
            {
                // Network and read failures are only logged to the console, so the user sees no
                // dialog in that case; the method still returns false.
                System.Console.WriteLine(ex.ToString());
            }

            // false covers both a reply without "Sucesso!" and an exception.
            return false;
        } // Deletar Produto

        /// <summary>
        /// Sends "dTodosProduto" for a whole id_nfe rather than for one item; success detection and
        /// error handling match DeletarItem, including the same dialog text.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeletarTodosProduto(string id_nfe)
        {
            try
            {
                using var client = new System.Net.Http.HttpClient();
                var values = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Operacao","dTodosProduto"},
                    {"id_nfe",id_nfe},
                    {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };
                var content = new System.Net.Http.FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + @"NFe/ProdutoNFe.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                // Same ordinal "Sucesso!" substring test as in DeletarItem.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {

                    System.Windows.MessageBox.Show("Houve um erro ao deletar este produto", "SSL - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return false;
        } // Deletar Todos os Produtos inseridos na Nota

        /// <summary>
        /// Sends the caller's StringJson unchanged under "uProdNFe"; the text is not parsed or
        /// checked on this side, so the caller must build the JSON the service expects.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateProdutoNFe(string StringJson)
        {
            try
            {
                using var client = new System.Net.Http.HttpClient();
                // The JSON travels as a single form field, so FormUrlEncodedContent encodes its
                // braces, quotes and spaces.
                var values = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Operacao","uProdNFe"},
                    {"StringJson",StringJson },
                    {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };
                var content = new System.Net.Http.FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + @"NFe/ProdutoNFe.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                // Same success marker as the delete methods.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {

                    // The server reply is appended directly after the message text, with no
                    // separator, so the user sees what the service returned.
                    System.Windows.MessageBox.Show("Erro ao salvar este produto" + responseString, "SSL - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions go only to the console, and the method then returns false.
                System.Console.WriteLine(ex.ToString());
            }
            // false after either a reply without the marker or an exception.
            return false;
        }
        /// <summary>
        /// The as cast yields null, without an exception, when the current application object is
        /// not an App; the initializer runs each time this class is constructed.
        /// </summary>
        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Created with every instance of this class through its field initializer.
        /// </summary>
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();

        /// <summary>
        /// One helper instance per object. Every method uses it to remove the CNPJ formatting, and
        /// the list methods also use it to convert the service's strings to int, decimal and bool.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
