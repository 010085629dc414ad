/*
 * Wraps calls to a remote PHP service: most methods send a form-encoded POST to
 * ImportNFe/ImportNFe.php under SharedVariables.apps.UrlWebService, and one method sends a JSON
 * POST to AuxNFe/ByteA_XML.php. Every request carries an Operacao field, which selects the server
 * action, plus the myCNPJ value passed through Aux.SemFormatacao. The list methods wrap the
 * returned array as {"rows": ...} so Newtonsoft.Json can bind it to a Root* type, then map each
 * row into view-model objects. The insert methods report success only when the reply text contains
 * "Sucesso!", and two of them resync a database sequence when the reply names a primary-key
 * constraint. The lookup methods take growing parameter sets (none; ano; ano and id_clifor; mes,
 * ano and id_clifor), so each one can be fed from the results of the one before.
 */
using static EvreVik.Selects.SelectsTelaXml;
using EvreVik.ViewModel;
using EvreVik.Functions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    /// <summary>
    /// No state is shared between calls except the helper instances below. Each method creates its
    /// own HttpClient and disposes it, so calls do not depend on each other or on any call order.
    /// </summary>
    public class classWebImportNFe
    {
        /// <summary>
        /// The "as" cast leaves this null instead of throwing when the current application object
        /// is not of type App.
        /// </summary>
        private App app = Application.Current as App;
        /// <summary>
        /// Shared conversion helper used by every method, both for the outgoing myCNPJ value and
        /// for turning the string fields of response rows into ints, decimals, dates and booleans.
        /// </summary>
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        /// <summary>
        /// Used by InsertXMLEntrada to resync a sequence after a duplicate-key reply. InsertCab
        /// declares its own local ClassUpdate instead of using this one.
        /// </summary>
        private ClassUpdate sql = new ClassUpdate();

        /// <summary>
        /// Asks the service for the emission years on record for myCNPJ and returns one
        /// classAnoEmissao per returned row, in the order the server sends them.
        /// </summary>
        public async Task<ObservableCollection<classAnoEmissao>> ListaAnoEmissao()
        {
            // The collection is created before the try block, so the caller always receives a
            // collection, even when the request or the parsing fails.
            var ListAnoEmissao = new ObservableCollection<classAnoEmissao>();
            RootobjectAno root;
            try
            {
                // A new client is created for this single request and disposed when the using
                // block ends.
                using (var client = new HttpClient())
                {
                    //URL e parametros enviados.
                    var values = new Dictionary<string, string>
                {
                    { "Operacao", "sAnoEmissao" },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                    // FormUrlEncodedContent sends the pairs as an
                    // application/x-www-form-urlencoded body, which the PHP endpoint reads as
                    // ordinary POST fields.
                    var content = new FormUrlEncodedContent(values);
                    // The path is appended directly to UrlWebService, so that setting must already
                    // end with a slash. The HTTP status code is not checked: whatever body comes
                    // back is read and parsed.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // The service returns a bare JSON array, and the Root* types expect an object
                    // with a rows property. For example, [{...},{...}] becomes
                    // {"rows":[{...},{...}]}. Tabs and Environment.NewLine sequences are removed
                    // from the whole body, including any inside string values. An empty body gives
                    // {"rows":}, which fails to deserialize and ends in the catch block.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    // If the service sends the literal null, rows deserializes as null. The
                    // foreach below then throws, and the catch block handles it like any other
                    // failure.
                    root = JsonConvert.DeserializeObject<RootobjectAno>(StringJson);

                    // Rows are added one at a time. If a later row throws, the rows added before
                    // it remain in the collection that is returned.
                    foreach (var c in root.rows)
                    {
                        // The year arrives as a string in the row and is converted with
                        // Aux.StringToInt before the view-model object is built.
                        ListAnoEmissao.Add(new classAnoEmissao(Aux.StringToInt(c.ano)));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures are only written to the console. The user sees an empty or partial list
                // rather than an error.
                System.Console.WriteLine(ex.ToString());
            }
            // Returns the collection whether it is filled, partial or empty.
            return ListAnoEmissao;
        }

        /// <summary>
        /// Returns the suppliers that have records for the given year. The year string is forwarded
        /// exactly as received, so the caller controls its format.
        /// </summary>
        public async Task<ObservableCollection<classfornecedor>> Listafornecedor(string ano)
        {
            var Listfornecedor = new ObservableCollection<classfornecedor>();
            RootFornecedor root;
            try
            {
                using (var client = new HttpClient())
                {
                    //URL e parametros enviados.
                    var values = new Dictionary<string, string>
                {
                    { "Operacao", "sFornecedor" },
                    { "ano", ano },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // The same bare-array wrapping as in ListaAnoEmissao: the body becomes
                    // {"rows":[...]} after tabs and newlines are stripped.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<RootFornecedor>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // Each supplier keeps its numeric id (converted from the row's id_clifor
                        // string) and its razaosocial text, so the id can be passed straight into
                        // ListaMesEmissao and ListaForneProd.
                        Listfornecedor.Add(new classfornecedor(Aux.StringToInt(c.id_clifor), c.razaosocial));
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return Listfornecedor;
        }

        /// <summary>
        /// Returns the months within one year that have records for one supplier. Each month is
        /// paired with a display label built on the client side.
        /// </summary>
        public async Task<ObservableCollection<classMesEmissao>> ListaMesEmissao(string ano, string id_clifor)
        {
            var ListMesEmissao = new ObservableCollection<classMesEmissao>();
            RootMesEmissao root;
            try
            {
                using (var client = new HttpClient())
                {
                    //URL e parametros enviados.
                    var values = new Dictionary<string, string>
                {
                    { "Operacao", "sMesEmissao" },
                    { "ano", ano },
                    { "id_clifor", id_clifor },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Uses the same {"rows":...} wrapping and stripping of tabs and newlines as
                    // the other list methods.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<RootMesEmissao>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // The label is the month number, " - ", and the upper-cased month name
                        // from the current culture. For example, mes "3" gives 3 and "3 - MARCH"
                        // under an English culture. GetMonthName accepts only 1 to 13, so a row
                        // whose mes converts to 0 throws here and ends the loop through the catch
                        // block.
                        ListMesEmissao.Add(new classMesEmissao(Aux.StringToInt(c.mes), $"{Aux.StringToInt(c.mes).ToString()} - {System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(Aux.StringToInt(c.mes)).ToUpper()}"));
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return ListMesEmissao;
        }

        /// <summary>
        /// Returns the invoices for one supplier in one month and year, each reduced to its number
        /// and its key.
        /// </summary>
        public async Task<ObservableCollection<classForneProd>> ListaForneProd(string mes, string ano, string id_clifor)
        {
            var Listforneprod = new ObservableCollection<classForneProd>();
            RootForneProd root;
            try
            {
                using (var client = new HttpClient())
                {
                    //URL e parametros enviados.
                    var values = new Dictionary<string, string>
                {
                    { "Operacao", "sForneProd" },
                    { "mes", mes },
                    { "ano", ano },
                    { "id_clifor", id_clifor },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Uses the same wrapping into {"rows":...}, so an empty or non-array reply
                    // reaches the catch block and yields an empty collection.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<RootForneProd>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // num_nfe is converted with Aux.StringToInt, and chave is kept as the raw
                        // string the service sent.
                        Listforneprod.Add(new classForneProd(Aux.StringToInt(c.num_nfe), c.chave));
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return Listforneprod;
        }
        
        /// <summary>
        /// Posts a caller-built header JSON string as the StringJson field. There is no try/catch,
        /// so network and HTTP exceptions reach the caller, unlike in the list methods.
        /// </summary>
        public async Task<bool> InsertCab(string StringJson)
        {
            using (var client = new HttpClient())
            {
                //URL e parametros enviados.
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "InsertCab" },
                    { "StringJson", StringJson },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                // Success is detected by a substring of the reply, not by the HTTP status. Any
                // reply without "Sucesso!" counts as failure.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }


                // When the reply mentions the nfe_imp_cab_xml_pkey constraint, the id sequence is
                // behind the table. Setting it to max(id) makes the next generated id max(id)+1;
                // for example, with max 57 the next insert gets 58.
                if (responseString.Contains("nfe_imp_cab_xml_pkey"))
                {
                    //Apos verificar erro de duplicidade, o sql deve ser atualizado.
                    ClassUpdate sql = new ClassUpdate();
                    // The setval runs on the local connection string,
                    // SharedVariables.apps.StrConn, not through the web service. The method still
                    // returns false afterwards, so the header is not inserted until the caller
                    // tries again.
                    await sql.ExcSql(SharedVariables.apps.StrConn, "select setval('nfe_imp_cab_xml_id_seq', (select max(id) from nfe_imp_cab_xml));");
                }

                // Reached both for the duplicate-key reply and for any other reply without
                // "Sucesso!".
                return false;
            }
        }

        /// <summary>
        /// Builds the product JSON by string concatenation, as an array holding one object per
        /// product, and posts it as a form field named StringJson.
        /// </summary>
        public async Task<bool> InsertPordutoNFe(ObservableCollection<DetProd> prod, nfeProcNFeInfNFeDet[] det, int id_cab_nfe, int id_clifor)
        {
            // Starts empty. If prod has no items the loop never runs, and an empty StringJson
            // field is posted.
            string StringJSon = "";
            // Each product in prod becomes one JSON object. Its tax and detail fields come from
            // the det entry whose cProd matches the product's cProd.
            foreach (var c in prod)
            {
                // The first product opens the array with "["; each later product trims the "]"
                // left by the previous one and adds a comma. For example, "[{A}]" becomes "[{A},"
                // before the next object is appended. The closing "}]" is written only inside the
                // det match, so every product needs a det entry with the same cProd. All values
                // are written as quoted strings. The barcode below uses the text null when cEAN is
                // empty or equals "SEM GTIN".
                StringJSon = (StringJSon.Length == 0 ? "[" : StringJSon.TrimEnd(']') + ",") + "{\"id_nf\":\"" + id_cab_nfe.ToString() + "\"," +
                   "\"id_clifor\":\"" + id_clifor.ToString() + "\"," +
                   "\"id_prod\":\"" + c.id_prod.ToString() + "\"," +
                   "\"cod_forn\":\"" + JsonTexto(c.cProd) + "\",";
                //CODIGO DE BARRA.
                if (!string.IsNullOrEmpty(c.cEAN?.ToString()) && !c.cEAN.Equals("SEM GTIN"))
                    StringJSon += "\"cod_barra\":\"" + JsonTexto(c.cEAN) + "\",";
                else
                    StringJSon += "\"cod_barra\":\"null\",";

                // Line breaks are removed from the description and the text is upper-cased before
                // escaping. For cest, a null value writes the text "null", but an empty string is
                // written as an empty value.
                StringJSon += "\"descricao\":\"" + JsonTexto(c.xProd.Replace(Environment.NewLine, "").ToUpper()) + "\"," +
                   "\"ncm\":\"" + JsonTexto(c.nCM) + "\",";
                //CEST
                if (c.Cest == null)
                    StringJSon += "\"cest\":\"null\",";
                else
                    StringJSon += "\"cest\":\"" + JsonTexto(c.Cest) + "\",";

                // Quantities and amounts go through Aux.ConverterDecimalString. qtd_aux_falcon
                // repeats qtd_uso, and the units are upper-cased before escaping.
                StringJSon += "\"cfop_nfe\":\"" + JsonTexto(c.cFOP) + "\"," +
                   "\"unid_uso\":\"" + JsonTexto(c.unid_uso.ToUpper()) + "\"," +
                   "\"unid_compra\":\"" + JsonTexto(c.uCom.ToUpper()) + "\"," +
                   "\"qtd_compra\":\"" + Aux.ConverterDecimalString(c.qCom) + "\"," +
                   "\"qtd_uso\":\"" + Aux.ConverterDecimalString(c.qtd_uso) + "\"," +
                   "\"qtd_aux_falcon\":\"" + Aux.ConverterDecimalString(c.qtd_uso) + "\"," +
                   "\"val_unit\":\"" + Aux.ConverterDecimalString(c.vUnCom) + "\"," +
                   "\"valor_total\":\"" + Aux.ConverterDecimalString(c.vProd) + "\",";
                //DETALHES DO PRODUTO.
                foreach (var x in det)
                {
                    // Only the first det entry with the same cProd is used, because of the break
                    // at the end of this block. If several items share a product code, they all
                    // take the first item's details.
                    if (x.prod.cProd.Equals(c.cProd))
                    {
                        // vdesc and voutros use the value's own ToString(), not
                        // Aux.ConverterDecimalString, so their text follows whatever ToString
                        // gives for that type. ind_escala and cnpj_fab are always the text "null".
                        StringJSon += "\"num_item\":\"" + x.nItem.ToString() + "\"," +
                           "\"ind_escala\":\"null\"," +
                           "\"cnpj_fab\":\"null\"," +
                           "\"vdesc\":\"" + x.prod.vDesc.ToString() + "\"," +
                           "\"voutros\":\"" + x.prod.vOutro.ToString() + "\"," +
                           "\"indtot\":\"" + JsonTexto(x.prod.indTot) + "\",";
                        //IMPOSTOS.
                        if (x.imposto.ICMS.ICMS00 != null)
                        {//ICMS00
                            // The ICMS groups are tested in a fixed order, and only the first
                            // non-null one is written. Every branch emits the same 17 keys, from
                            // orig to vcredicmssn, so the server always sees the same set of
                            // fields; keys a group lacks get 0 or "null". For the CST groups a "0"
                            // is put in front of the CST, so a CST of "20" is sent as "020". If no
                            // group matches, none of these keys are written.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMS00.orig) + "\"," +
                                "\"icms_cst\":\"0" + JsonTexto(x.imposto.ICMS.ICMS00.CST) + "\"," +
                                "\"modbc\":\"" + JsonTexto(x.imposto.ICMS.ICMS00.modBC) + "\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS00.vBC) + "\"," +
                                "\"picms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS00.pICMS) + "\"," +
                                "\"vicms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS00.vICMS) + "\"," +
                                "\"modbcst\":\"" + 0.ToString() + "\"," +
                                "\"pmvast\":\"" + 0.ToString() + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + 0.ToString() + "\"," +
                                "\"picmsst\":\"" + 0.ToString() + "\"," +
                                "\"vicmsst\":\"" + 0.ToString() + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";

                        }
                        else if (x.imposto.ICMS.ICMS10 != null)//ICMS10
                        {
                            // ICMS10 also fills the substitution fields. modBCST is cast to
                            // decimal so it can go through the same converter as the amounts.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMS10.orig) + "\"," +
                                "\"icms_cst\":\"0" + JsonTexto(x.imposto.ICMS.ICMS10.CST) + "\"," +
                                "\"modbc\":\"" + JsonTexto(x.imposto.ICMS.ICMS10.modBC) + "\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS10.vBC) + "\"," +
                                "\"picms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS10.pICMS) + "\"," +
                                "\"vicms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS10.vICMS) + "\"," +
                                "\"modbcst\":\"" + Aux.ConverterDecimalString((decimal)x.imposto.ICMS.ICMS10.modBCST) + "\"," +
                                "\"pmvast\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS10.pMVAST) + "\"," +
                                "\"predbcst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS10.pRedBCST) + "\"," +
                                "\"vbcst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS10.vBCST) + "\"," +
                                "\"picmsst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS10.pICMSST) + "\"," +
                                "\"vicmsst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS10.vICMSST) + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";

                        }
                        else if (x.imposto.ICMS.ICMS20 != null) //ICMS20
                        {
                            // ICMS20 sends its base, rate and value, but predbc stays 0 here. Only
                            // the ICMS70 branch sends a real pRedBC.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMS20.orig) + "\"," +
                                "\"icms_cst\":\"0" + JsonTexto(x.imposto.ICMS.ICMS20.CST) + "\"," +
                                "\"modbc\":\"" + JsonTexto(x.imposto.ICMS.ICMS20.modBC) + "\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS20.vBC) + "\"," +
                                "\"picms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS20.pICMS) + "\"," +
                                "\"vicms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS20.vICMS) + "\"," +
                                "\"modbcst\":\"" + 0.ToString() + "\"," +
                                "\"pmvast\":\"" + 0.ToString() + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + 0.ToString() + "\"," +
                                "\"picmsst\":\"" + 0.ToString() + "\"," +
                                "\"vicmsst\":\"" + 0.ToString() + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";
                        }
                        else if (x.imposto.ICMS.ICMS30 != null) //ICMS30
                        {
                            // ICMS30 writes the text "null" for modbc, vbc, picms and vicms. Its
                            // modBCST goes through JsonTexto, not the decimal converter used in
                            // ICMS10 and ICMS70.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMS30.orig) + "\"," +
                                "\"icms_cst\":\"0" + JsonTexto(x.imposto.ICMS.ICMS30.CST) + "\"," +
                                "\"modbc\":\"null\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"null\"," +
                                "\"picms\":\"null\"," +
                                "\"vicms\":\"null\"," +
                                "\"modbcst\":\"" + JsonTexto(x.imposto.ICMS.ICMS30.modBCST) + "\"," +
                                "\"pmvast\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS30.pMVAST) + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS30.vBCST) + "\"," +
                                "\"picmsst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS30.pICMSST) + "\"," +
                                "\"vicmsst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS30.vICMSST) + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";
                        }
                        else if (x.imposto.ICMS.ICMS40 != null) //ICMS40
                        {
                            // ICMS40 takes only orig and CST from the invoice; every numeric field
                            // is sent as 0.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMS40.orig) + "\"," +
                                "\"icms_cst\":\"0" + JsonTexto(x.imposto.ICMS.ICMS40.CST) + "\"," +
                                "\"modbc\":\"null\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + 0.ToString() + "\"," +
                                "\"picms\":\"" + 0.ToString() + "\"," +
                                "\"vicms\":\"" + 0.ToString() + "\"," +
                                "\"modbcst\":\"" + 0.ToString() + "\"," +
                                "\"pmvast\":\"" + 0.ToString() + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + 0.ToString() + "\"," +
                                "\"picmsst\":\"" + 0.ToString() + "\"," +
                                "\"vicmsst\":\"" + 0.ToString() + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";
                        }
                        else if (x.imposto.ICMS.ICMS51 != null) //ICMS51
                        {
                            // ICMS51 sends modBC from the invoice, but all of its amounts as 0.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMS51.orig) + "\"," +
                                "\"icms_cst\":\"0" + JsonTexto(x.imposto.ICMS.ICMS51.CST) + "\"," +
                                "\"modbc\":\"" + JsonTexto(x.imposto.ICMS.ICMS51.modBC) + "\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + 0.ToString() + "\"," +
                                "\"picms\":\"" + 0.ToString() + "\"," +
                                "\"vicms\":\"" + 0.ToString() + "\"," +
                                "\"modbcst\":\"" + 0.ToString() + "\"," +
                                "\"pmvast\":\"" + 0.ToString() + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + 0.ToString() + "\"," +
                                "\"picmsst\":\"" + 0.ToString() + "\"," +
                                "\"vicmsst\":\"" + 0.ToString() + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";
                        }
                        else if (x.imposto.ICMS.ICMS60 != null) //ICMS60
                        {
                            // ICMS60 sends only the retained-substitution amounts, vBCSTRet and
                            // vICMSSTRet, into the icms_vbcstret and icms_vicmsstret keys.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMS60.orig) + "\"," +
                                "\"icms_cst\":\"0" + JsonTexto(x.imposto.ICMS.ICMS60.CST) + "\"," +
                                "\"modbc\":\"null\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + 0.ToString() + "\"," +
                                "\"picms\":\"" + 0.ToString() + "\"," +
                                "\"vicms\":\"" + 0.ToString() + "\"," +
                                "\"modbcst\":\"" + 0.ToString() + "\"," +
                                "\"pmvast\":\"" + 0.ToString() + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + 0.ToString() + "\"," +
                                "\"picmsst\":\"" + 0.ToString() + "\"," +
                                "\"vicmsst\":\"" + 0.ToString() + "\"," +
                                "\"icms_vbcstret\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS60.vBCSTRet) + "\"," +
                                "\"icms_vicmsstret\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS60.vICMSSTRet) + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";
                        }
                        else if (x.imposto.ICMS.ICMS70 != null) //ICMS70
                        {
                            // ICMS70 is the only branch that fills both the reduction and the
                            // substitution fields from the invoice, including predbc from pRedBC.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMS70.orig) + "\"," +
                                "\"icms_cst\":\"0" + JsonTexto(x.imposto.ICMS.ICMS70.CST) + "\"," +
                                "\"modbc\":\"" + JsonTexto(x.imposto.ICMS.ICMS70.modBC) + "\"," +
                                "\"predbc\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS70.pRedBC) + "\"," +
                                "\"vbc\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS70.vBC) + "\"," +
                                "\"picms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS70.pICMS) + "\"," +
                                "\"vicms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS70.vICMS) + "\"," +
                                "\"modbcst\":\"" + Aux.ConverterDecimalString((decimal)x.imposto.ICMS.ICMS70.modBCST) + "\"," +
                                "\"pmvast\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS70.pMVAST) + "\"," +
                                "\"predbcst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS70.pRedBCST) + "\"," +
                                "\"vbcst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS70.vBCST) + "\"," +
                                "\"picmsst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS70.pICMSST) + "\"," +
                                "\"vicmsst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS70.vICMSST) + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";
                        }
                        else if (x.imposto.ICMS.ICMS90 != null) //ICMS90
                        {
                            // The zeros here go through Aux.ConverterDecimalString(0) rather than
                            // 0.ToString(), so their text is whatever that converter returns for
                            // zero.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMS90.orig) + "\"," +
                                "\"icms_cst\":\"0" + JsonTexto(x.imposto.ICMS.ICMS90.CST) + "\"," +
                                "\"modbc\":\"" + JsonTexto(x.imposto.ICMS.ICMS90.modBC) + "\"," +
                                "\"predbc\":\"" + Aux.ConverterDecimalString(0) + "\"," +
                                "\"vbc\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS90.vBC) + "\"," +
                                "\"picms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS90.pICMS) + "\"," +
                                "\"vicms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMS90.vICMS) + "\"," +
                                "\"modbcst\":\"" + Aux.ConverterDecimalString(0) + "\"," +
                                "\"pmvast\":\"" + Aux.ConverterDecimalString(0) + "\"," +
                                "\"predbcst\":\"" + Aux.ConverterDecimalString(0) + "\"," +
                                "\"vbcst\":\"" + Aux.ConverterDecimalString(0) + "\"," +
                                "\"picmsst\":\"" + Aux.ConverterDecimalString(0) + "\"," +
                                "\"vicmsst\":\"" + Aux.ConverterDecimalString(0) + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";
                        }
                        else if (x.imposto.ICMS.ICMSSN101 != null) //ICMSSN101
                        {
                            // From here on the CSOSN groups put CSOSN into icms_cst without the
                            // "0" prefix. Only ICMSSN101 and ICMSSN900 fill pcredsn and
                            // vcredicmssn.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN101.orig) + "\"," +
                                "\"icms_cst\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN101.CSOSN) + "\"," +
                                "\"modbc\":\"null\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + 0.ToString() + "\"," +
                                "\"picms\":\"" + 0.ToString() + "\"," +
                                "\"vicms\":\"" + 0.ToString() + "\"," +
                                "\"modbcst\":\"" + 0.ToString() + "\"," +
                                "\"pmvast\":\"" + 0.ToString() + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + 0.ToString() + "\"," +
                                "\"picmsst\":\"" + 0.ToString() + "\"," +
                                "\"vicmsst\":\"" + 0.ToString() + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN101.pCredSN) + "\"," +
                                "\"vcredicmssn\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN101.vCredICMSSN) + "\",";
                        }
                        else if (x.imposto.ICMS.ICMSSN102 != null) //ICMSSN102
                        {
                            // ICMSSN102 sends only orig and CSOSN; every numeric field is 0.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN102.orig) + "\"," +
                                "\"icms_cst\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN102.CSOSN) + "\"," +
                                "\"modbc\":\"null\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + 0.ToString() + "\"," +
                                "\"picms\":\"" + 0.ToString() + "\"," +
                                "\"vicms\":\"" + 0.ToString() + "\"," +
                                "\"modbcst\":\"" + 0.ToString() + "\"," +
                                "\"pmvast\":\"" + 0.ToString() + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + 0.ToString() + "\"," +
                                "\"picmsst\":\"" + 0.ToString() + "\"," +
                                "\"vicmsst\":\"" + 0.ToString() + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";
                        }
                        else if (x.imposto.ICMS.ICMSSN202 != null) //ICMSSN202
                        {
                            // ICMSSN202 sends the substitution base, rate and value, and casts
                            // modBCST to decimal as the ICMS10 branch does.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN202.orig) + "\"," +
                                "\"icms_cst\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN202.CSOSN) + "\"," +
                                "\"modbc\":\"null\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + 0.ToString() + "\"," +
                                "\"picms\":\"" + 0.ToString() + "\"," +
                                "\"vicms\":\"" + 0.ToString() + "\"," +
                                "\"modbcst\":\"" + Aux.ConverterDecimalString((decimal)x.imposto.ICMS.ICMSSN202.modBCST) + "\"," +
                                "\"pmvast\":\"" + 0.ToString() + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN202.vBCST) + "\"," +
                                "\"picmsst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN202.pICMSST) + "\"," +
                                "\"vicmsst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN202.vICMSST) + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";
                        }
                        else if (x.imposto.ICMS.ICMSSN500 != null) //ICMSSN500
                        {
                            // ICMSSN500 mirrors ICMS60: only the retained-substitution amounts
                            // come from the invoice.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN500.orig) + "\"," +
                                "\"icms_cst\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN500.CSOSN) + "\"," +
                                "\"modbc\":\"null\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + 0.ToString() + "\"," +
                                "\"picms\":\"" + 0.ToString() + "\"," +
                                "\"vicms\":\"" + 0.ToString() + "\"," +
                                "\"modbcst\":\"" + 0.ToString() + "\"," +
                                "\"pmvast\":\"" + 0.ToString() + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + 0.ToString() + "\"," +
                                "\"picmsst\":\"" + 0.ToString() + "\"," +
                                "\"vicmsst\":\"" + 0.ToString() + "\"," +
                                "\"icms_vbcstret\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN500.vBCSTRet) + "\"," +
                                "\"icms_vicmsstret\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN500.vICMSSTRet) + "\"," +
                                "\"pcredsn\":\"" + 0.ToString() + "\"," +
                                "\"vcredicmssn\":\"" + 0.ToString() + "\",";

                        }
                        else if (x.imposto.ICMS.ICMSSN900 != null) //ICMSSN900
                        {
                            // ICMSSN900 fills the most fields among the CSOSN groups: the normal
                            // base and value, the substitution amounts and the credit fields.
                            StringJSon += "\"orig\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN900.orig) + "\"," +
                                "\"icms_cst\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN900.CSOSN) + "\"," +
                                "\"modbc\":\"" + JsonTexto(x.imposto.ICMS.ICMSSN900.modBC) + "\"," +
                                "\"predbc\":\"" + 0.ToString() + "\"," +
                                "\"vbc\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN900.vBC) + "\"," +
                                "\"picms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN900.pICMS) + "\"," +
                                "\"vicms\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN900.vICMS) + "\"," +
                                "\"modbcst\":\"" + Aux.ConverterDecimalString((decimal)x.imposto.ICMS.ICMSSN900.modBCST) + "\"," +
                                "\"pmvast\":\"" + 0.ToString() + "\"," +
                                "\"predbcst\":\"" + 0.ToString() + "\"," +
                                "\"vbcst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN900.vBCST) + "\"," +
                                "\"picmsst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN900.pICMSST) + "\"," +
                                "\"vicmsst\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN900.vICMSST) + "\"," +
                                "\"icms_vbcstret\":\"" + 0.ToString() + "\"," +
                                "\"icms_vicmsstret\":\"" + 0.ToString() + "\"," +
                                "\"pcredsn\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN900.pCredSN) + "\"," +
                                "\"vcredicmssn\":\"" + Aux.ConverterDecimalString(x.imposto.ICMS.ICMSSN900.vCredICMSSN) + "\",";
                        }

                        //IMPOSTOS IPI.
                        if (x.imposto.IPI != null)
                        {
                            // cenq is written whenever an IPI group exists. If IPI exists but
                            // neither IPINT nor IPITrib is set, the ipi_cst, ipi_pipi, ipi_bc and
                            // ipi_vipi keys are left out of this object.
                            StringJSon += "\"cenq\":\"" + JsonTexto(x.imposto.IPI.cEnq) + "\",";
                            //ipint
                            if (x.imposto.IPI.IPINT != null)
                                StringJSon += "\"ipi_cst\":\"" + JsonTexto(x.imposto.IPI.IPINT.CST) + "\"," +
                                   "\"ipi_pipi\":\"" + 0.ToString() + "\"," +
                                   "\"ipi_bc\":\"" + 0.ToString() + "\"," +
                                   "\"ipi_vipi\":\"" + 0.ToString() + "\",";
                            //ipitrib
                            else if (x.imposto.IPI.IPITrib != null)
                            {
                                // A taxed IPI sends its rate, base and value. A non-taxed IPI (the
                                // branch above) sends its CST with zeros.
                                StringJSon += "\"ipi_cst\":\"" + JsonTexto(x.imposto.IPI.IPITrib.CST) + "\"," +
                                   "\"ipi_pipi\":\"" + Aux.ConverterDecimalString(x.imposto.IPI.IPITrib.pIPI) + "\"," +
                                   "\"ipi_bc\":\"" + Aux.ConverterDecimalString(x.imposto.IPI.IPITrib.vBC) + "\"," +
                                   "\"ipi_vipi\":\"" + Aux.ConverterDecimalString(x.imposto.IPI.IPITrib.vIPI) + "\",";
                            }

                        }
                        else
                            StringJSon += "\"cenq\":\"null\"," +
                               "\"ipi_cst\":\"null\"," +
                               "\"ipi_pipi\":\"" + 0.ToString() + "\"," +
                               "\"ipi_bc\":\"" + 0.ToString() + "\"," +
                               "\"ipi_vipi\":\"" + 0.ToString() + "\",";

                        //IMPOSTO PIS.
                        if (x.imposto.PIS != null)
                        {
                            //pisnt.
                            if (x.imposto.PIS.PISNT != null)
                                StringJSon += "\"pis_cst\":\"" + JsonTexto(x.imposto.PIS.PISNT.CST) + "\"," +
                                   "\"pis_vbc\":\"" + 0.ToString() + "\"," +
                                   "\"pis_ppis\":\"" + 0.ToString() + "\"," +
                                   "\"pis_vpis\":\"" + 0.ToString() + "\",";
                            //pisaliq
                            else if (x.imposto.PIS.PISAliq != null)
                            {
                                // PIS is checked as PISNT, then PISAliq, then PISOutr. A PIS
                                // object holding none of these writes no pis_ keys at all, while a
                                // missing PIS writes "null" and zeros.
                                StringJSon += "\"pis_cst\":\"" + JsonTexto(x.imposto.PIS.PISAliq.CST) + "\"," +
                                   "\"pis_vbc\":\"" + Aux.ConverterDecimalString(x.imposto.PIS.PISAliq.vBC) + "\"," +
                                   "\"pis_ppis\":\"" + Aux.ConverterDecimalString(x.imposto.PIS.PISAliq.pPIS) + "\"," +
                                   "\"pis_vpis\":\"" + Aux.ConverterDecimalString(x.imposto.PIS.PISAliq.vPIS) + "\",";

                            }
                            else if (x.imposto.PIS.PISOutr != null)
                            {
                                // PISOutr carries the same three amounts as PISAliq and is written
                                // to the same keys.
                                StringJSon += "\"pis_cst\":\"" + JsonTexto(x.imposto.PIS.PISOutr.CST) + "\"," +
                                   "\"pis_vbc\":\"" + Aux.ConverterDecimalString(x.imposto.PIS.PISOutr.vBC) + "\"," +
                                   "\"pis_ppis\":\"" + Aux.ConverterDecimalString(x.imposto.PIS.PISOutr.pPIS) + "\"," +
                                   "\"pis_vpis\":\"" + Aux.ConverterDecimalString(x.imposto.PIS.PISOutr.vPIS) + "\",";
                            }

                        }
                        else
                            StringJSon += "\"pis_cst\":\"null\"," +
                               "\"pis_vbc\":\"" + 0.ToString() + "\"," +
                               "\"pis_ppis\":\"" + 0.ToString() + "\"," +
                               "\"pis_vpis\":\"" + 0.ToString() + "\",";

                        //IMPOSTO COFINS.
                        if (x.imposto.COFINS != null)
                        {//cofinsnt
                            // COFINS follows the same pattern as PIS: COFINSNT, COFINSAliq,
                            // COFINSOutr, and "null" with zeros when the whole group is absent.
                            if (x.imposto.COFINS.COFINSNT != null)
                                StringJSon += "\"cofins_cst\":\"" + JsonTexto(x.imposto.COFINS.COFINSNT.CST) + "\"," +
                                   "\"cofins_vbc\":\"" + 0.ToString() + "\"," +
                                   "\"cofins_pcofins\":\"" + 0.ToString() + "\"," +
                                   "\"cofins_vcofins\":\"" + 0.ToString() + "\",";
                            //cofinsaliq.
                            else if (x.imposto.COFINS.COFINSAliq != null)
                            {
                                // Rate-based COFINS sends its base, rate and value through the
                                // decimal converter.
                                StringJSon += "\"cofins_cst\":\"" + JsonTexto(x.imposto.COFINS.COFINSAliq.CST) + "\"," +
                                   "\"cofins_vbc\":\"" + Aux.ConverterDecimalString(x.imposto.COFINS.COFINSAliq.vBC) + "\"," +
                                   "\"cofins_pcofins\":\"" + Aux.ConverterDecimalString(x.imposto.COFINS.COFINSAliq.pCOFINS) + "\"," +
                                   "\"cofins_vcofins\":\"" + Aux.ConverterDecimalString(x.imposto.COFINS.COFINSAliq.vCOFINS) + "\",";
                            }
                            else if (x.imposto.COFINS.COFINSOutr != null)
                            {
                                // COFINSOutr fills the same keys as COFINSAliq.
                                StringJSon += "\"cofins_cst\":\"" + JsonTexto(x.imposto.COFINS.COFINSOutr.CST) + "\"," +
                                   "\"cofins_vbc\":\"" + Aux.ConverterDecimalString(x.imposto.COFINS.COFINSOutr.vBC) + "\"," +
                                   "\"cofins_pcofins\":\"" + Aux.ConverterDecimalString(x.imposto.COFINS.COFINSOutr.pCOFINS) + "\"," +
                                   "\"cofins_vcofins\":\"" + Aux.ConverterDecimalString(x.imposto.COFINS.COFINSOutr.vCOFINS) + "\",";
                            }

                        }
                        else
                            StringJSon += "\"cofins_cst\":\"null\"," +
                               "\"cofins_vbc\":\"" + 0.ToString() + "\"," +
                               "\"cofins_pcofins\":\"" + 0.ToString() + "\"," +
                               "\"cofins_vcofins\":\"" + 0.ToString() + "\",";

                        //PARTE INFORMATIVA.
                        //NFCI
                        if (!string.IsNullOrEmpty(x.prod.nFCI))
                            StringJSon += "\"nfci\":\"" + JsonTexto(x.prod.nFCI) + "\",";
                        else
                            StringJSon += "\"nfci\":\"null\",";

                        // This closes both the object and the array with "}]", which the next
                        // product's TrimEnd removes. A fator_conv of 0 is sent as 1, so 0 becomes
                        // "1" while 12 stays "12". Before this, nfci is written as the text "null"
                        // when empty.
                        StringJSon += "\"vseg\":\"" + Aux.ConverterDecimalString(x.prod.vSeg) + "\"," +
                           "\"vfrete\":\"" + Aux.ConverterDecimalString(x.prod.vFrete) + "\"," +
                           "\"voutro\":\"" + Aux.ConverterDecimalString(x.prod.vOutro) + "\"," +
                           "\"fator_conv\":\"" + (c.fator_conv == 0 ? 1 : c.fator_conv).ToString() + "\"," +
                           "\"tipo_conv\":\"" + JsonTexto(c.tipo_conv) + "\"}]";
                        // Stops scanning det once a match has been written, so each product
                        // contributes exactly one object.
                        break;
                    }

                }

            }

            // All products are sent in one request after the loop, with Operacao iPordutoNFe.
            using (var client = new HttpClient())
            {
                //URL e parametros enviados.
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "iPordutoNFe" },
                    { "StringJson", StringJSon },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                var content = new FormUrlEncodedContent(values);
                // There is no try/catch here, so network and HTTP exceptions reach the caller.
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                // As in the other insert methods, success means the reply contains "Sucesso!".
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    // Any other reply is shown to the user as raw text before the method reports
                    // failure.
                    MessageBox.Show(responseString.ToString());
                    return false;
                }
            }


        }

        /// <summary>
        /// Escapes a value for embedding between quotes that the caller has already written.
        /// JsonConvert.ToString returns a quoted JSON string, and the outer quotes are cut off, so
        /// a"b becomes a\"b. Non-string values are escaped through their ToString() text, and null
        /// gives "".
        /// </summary>
        private static string JsonTexto(object valor)
        {
            if (valor == null)
                return "";
            // Converting to string first makes every value escaped as JSON string content, even
            // numbers or enums.
            var texto = JsonConvert.ToString(valor.ToString());
            // The result of JsonConvert.ToString always starts and ends with a quote character, so
            // cutting one character from each end leaves only the escaped content.
            return texto.Substring(1, texto.Length - 2);
        }

        /// <summary>
        /// Asks whether a supplier with the given CNPJ exists and returns the integer the service
        /// sends back. An empty reply and any failure both give 0.
        /// </summary>
        public async Task<int> VerificExistFornecedor(string CNPJ)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    //URL e parametros enviados.
                    var values = new Dictionary<string, string>
                {
                    { "Operacao", "sExistFornecedor" },
                    { "CNPJ", CNPJ },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    // An empty reply is treated as "0" so that Convert.ToInt32 does not throw on
                    // it.
                    if (string.IsNullOrEmpty(StringJson))
                        StringJson = "0";
                    // Any non-numeric reply throws a FormatException here, which the catch block
                    // turns into 0.
                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Looks up this company's product entries that match a supplier's product code. Each row
        /// becomes a prodFornecedor with ids, code, description, unit, ax_padrao, stock flag and
        /// entry CFOP.
        /// </summary>
        public async Task<List<prodFornecedor>> BuscaMeuCodigo(string CodFonecedor, string id_fornec)
        {
            // Created before the try block, so the caller gets an empty list when the request
            // fails.
            var myList = new List<prodFornecedor>() { };
            RootProdFornecedor root;
            try
            {

                using (var client = new HttpClient())
                {

                    //URL e parametros enviados.
                    var values = new Dictionary<string, string>
                {
                    { "Operacao", "sMeuCodigo" },
                    { "CodFonecedor", CodFonecedor },
                    { "id_fornec", id_fornec },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    // The reply is wrapped as {"rows":[...]}, as in the other list methods, before
                    // it is bound to RootProdFornecedor.
                    root = JsonConvert.DeserializeObject<RootProdFornecedor>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // Null or empty cfop_entrada values are normalized to "", so
                        // prodFornecedor never receives null for that field.
                        string cfop_entrada = "";
                        if (!string.IsNullOrEmpty(c.cfop_entrada))
                            cfop_entrada = c.cfop_entrada;
                        // ax_padrao becomes an int and controlar_estoque becomes a bool through
                        // the helper converters. codigo, descricao and unid_uso are passed on as
                        // raw strings.
                        myList.Add(new prodFornecedor(Aux.StringToInt(c.id), Aux.StringToInt(c.id_prod), c.codigo, c.descricao, c.unid_uso, Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque), cfop_entrada));
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return myList;
        }


        /// <summary>
        /// Returns the header id stored for an invoice key, or 0 when the reply is empty, blank or
        /// not a number, or when the request fails.
        /// </summary>
        public async Task<int> IdCabNFEntrada(string Chave)
        {
            try
            {

                using (var client = new HttpClient())
                {

                    //URL e parametros enviados.
                    var values = new Dictionary<string, string>
                {
                    { "Operacao", "sIdCabNFEntrada" },
                    { "Chave", Chave },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Only tabs and Environment.NewLine sequences are removed here. Spaces are
                    // handled by the Trim calls below.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");

                    // Unlike VerificExistFornecedor, this trims before the empty check, so a reply
                    // made only of spaces also becomes 0.
                    if (string.IsNullOrEmpty(StringJson.Trim()))
                        StringJson = "0";

                    // A non-numeric reply throws here and is turned into 0 by the catch block.
                    return Convert.ToInt32(StringJson.Trim());
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Links a product to a supplier code and unit through the iProdutoFornec operation. There
        /// is no try/catch and no message on failure; the caller only gets the bool.
        /// </summary>
        public async Task<bool> InsertProdutoFornec(string id_prod, string id_clifor, string cod_fornecedor, string Unidade)
        {
            using (var client = new HttpClient())
            {
                //URL e parametros enviados.
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "iProdutoFornec" },
                    { "id_prod", id_prod },
                    { "id_clifor", id_clifor },
                    { "cod_fornecedor", cod_fornecedor },
                    { "Unidade", Unidade },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                // Success is judged by the "Sucesso!" substring alone, so any other reply,
                // including an error page, returns false.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// Posts a caller-built titles JSON string. A non-success reply is shown in a message box;
        /// a thrown exception is only logged, and both return false.
        /// </summary>
        public async Task<bool> InsertTitulos(string StringJSon)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    //URL e parametros enviados.
                    var values = new Dictionary<string, string>
                {
                    { "Operacao", "iTitulos" },
                    { "StringJson", StringJSon },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    // The raw reply is shown so the user can see the server's error text.
                    MessageBox.Show(responseString);
                    return false;
                }

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            // Reached only when an exception was caught.
            return false;
        }

        /// <summary>
        /// Stores the invoice XML with its header id and emission date. Unlike the other calls,
        /// this one sends a JSON body to AuxNFe/ByteA_XML.php instead of form fields.
        /// </summary>
        public async Task<bool> InsertXMLEntrada(string xml, string Id_NFe, string dataEmisao)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    //URL e parametros enviados.
                    var values = new Dictionary<string, string>
                {
                    { "Operacao", "iXMLEntrada" },
                    { "xml", xml },
                    { "Id_NFe", Id_NFe },
                    { "dataEmisao", dataEmisao },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                    // The dictionary serializes as a flat JSON object with one string property per
                    // entry, and the xml text is escaped as a JSON string.
                    var stringPayload = JsonConvert.SerializeObject(values);

                    // The body is explicitly marked as UTF-8 application/json, so the PHP side
                    // must read it from the raw request body rather than from form fields.
                    var content = new StringContent(stringPayload, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/ByteA_XML.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    // The success check is the same "Sucesso!" substring test used elsewhere.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else if (responseString.Contains("nfe_xml_entrada_pkey"))
                    {
                        // On a duplicate-key reply for nfe_xml_entrada_pkey, the id sequence is
                        // moved to max(id) using the class-level sql instance. The method still
                        // returns false, so the XML is not stored until the caller tries again.
                        await sql.ExcSql(SharedVariables.apps.StrConn, "select setval('nfe_xml_entrada_id_seq', (select max(id) from nfe_xml_entrada));");
                        return false;
                    }
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Fetches the header and issuer data for one invoice id and builds classNFeCabXmlEntrada
        /// objects. Optional fields get defaults when the service returns them empty.
        /// </summary>
        public async Task<ObservableCollection<classNFeCabXmlEntrada>> ListaPorID_NFeEntrada(string id_nfe)
        {
            var ListNFeEntradaDadosEmi = new ObservableCollection<classNFeCabXmlEntrada>();
            RootNFeCabXmlEntrada root;
            try
            {
                using (var client = new HttpClient())
                {
                    //URL e parametros enviados.
                    var values = new Dictionary<string, string>
                {
                    { "Operacao", "sPorID_NFeEntrada" },
                    { "id_nfe", id_nfe },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/ImportNFe.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // This is the only list method that trims the body before wrapping it.
                    // Trailing spaces are harmless in JSON either way, but a body made only of
                    // spaces still fails to deserialize.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = JsonConvert.DeserializeObject<RootNFeCabXmlEntrada>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // crt stays -1 when the service sends no value, so a missing crt can be
                        // told apart from any value that was actually sent.
                        int crt = -1;
                        string email = "", dest_fone = "", inscricao_municipal = "";
                        // email, dest_fone and inscricao_municipal are normalized from null or
                        // empty to "", while the other string fields pass through as they arrive,
                        // possibly null.
                        if (!string.IsNullOrEmpty(c.email))
                            email = c.email;

                        if (!string.IsNullOrEmpty(c.dest_fone))
                            dest_fone = c.dest_fone;

                        if (!string.IsNullOrEmpty(c.inscricao_municipal))
                            inscricao_municipal = c.inscricao_municipal;

                        if (!string.IsNullOrEmpty(c.crt))
                            crt = Aux.StringToInt(c.crt);

                        // num_nfe is converted to int and then cast to uint. cancelado, tot_vnf
                        // and data_emissao go through the boolean, decimal and date converters,
                        // and ind_ie_dest becomes an int.
                        ListNFeEntradaDadosEmi.Add(new classNFeCabXmlEntrada(Aux.StringToInt(c.id), (uint)Aux.StringToInt(c.num_nfe), c.chave,
                           c.razaosocial, c.nomefantasia, c.cnpj_cpf, c.cidade, c.uf, Aux.StringToInt(c.id_clifor), c.inscricao_ci,
                           inscricao_municipal, Aux.StringToInt(c.codcidade), c.logradouro, c.numero, c.complemento, c.bairro,
                           c.cep, c.emi_idpais, c.emi_xpais, crt, c.tipo_cadastro, dest_fone,
                           email, Aux.ConvertToBoolean(c.cancelado), Aux.ConverterParaDecimal(c.tot_vnf), Aux.ConverterParaData(c.data_emissao), Aux.StringToInt(c.ind_ie_dest)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed row, is only logged. The rows added before
                // the failure are still returned.
                Console.WriteLine(ex.ToString());
            }
            return ListNFeEntradaDadosEmi;
        }
    }
}
