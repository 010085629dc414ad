/*
 * Reads NF-e entry data from the server for import screens. It covers invoice headers filtered
 * either by year, month, supplier and key or by search text, recipient and a date range; the
 * product lines of one entry record; and the stored XML of one invoice. Every call posts its
 * Operacao name plus myCNPJ, after Aux.SemFormatacao, to a PHP script under
 * SharedVariables.apps.UrlWebService. The list readers wrap the bare JSON array as {"rows":...},
 * deserialize it and map each string field into a view-model object, filling some empty optional
 * fields with defaults. Failures are printed to the console and end in an empty or partial
 * collection, or an empty string for the XML.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebSelectsAuxImport
    {
        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Converts the service's string fields into typed values and prepares the CNPJ sent with
        /// every request.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        private EnviaEmailSSL email = new EnviaEmailSSL();

        /// <summary>
        /// Posts sNFeEntradaAno with ano, mes, id_fornecedor and chave exactly as the caller passes
        /// them to ImportNFe/SelectsAuxImport.php, and turns each returned row into a
        /// classNFeCabXmlEntrada.
        /// </summary>
        public async Task<ObservableCollection<classNFeCabXmlEntrada>> ListaNFeEntradaAno(string ano, string mes, string id_fornecedor, string chave)
        {
            // Created before the try block so it is returned, possibly partly filled, when any
            // step fails.
            ObservableCollection<classNFeCabXmlEntrada> ListNFeEntradaXML = new ObservableCollection<classNFeCabXmlEntrada>();
            RootNFeCabXmlEntrada root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sNFeEntradaAno" },
                       { "ano", ano },
                       { "mes", mes },
                       { "id_fornecedor", id_fornecedor },
                       { "chave", chave },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/SelectsAuxImport.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Wraps the bare array so it deserializes into RootNFeCabXmlEntrada.rows; an
                    // empty reply becomes {"rows":} and ends in the catch.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootNFeCabXmlEntrada>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // Per-row defaults used when a field is null or empty: crt -1, ind_ie_dest
                        // 1, and empty strings for email, dest_fone and inscricao_municipal, so
                        // the constructor never receives null for these five. For example, crt ""
                        // stays -1, while crt "3" becomes Aux.StringToInt("3").
                        int crt = -1;
                        int ind_ie_dest = 1;
                        string email = "";
                        string dest_fone = "";
                        string inscricao_municipal = "";
                        if (!String.IsNullOrEmpty(c.email))
                            email = c.email;
                        if (!String.IsNullOrEmpty(c.dest_fone))
                            dest_fone = c.dest_fone;
                        if (!String.IsNullOrEmpty(c.inscricao_municipal))
                            inscricao_municipal = c.inscricao_municipal;
                        if (!String.IsNullOrEmpty(c.crt))
                            crt = Aux.StringToInt(c.crt);
                        if (!String.IsNullOrEmpty(c.ind_ie_dest))
                            ind_ie_dest = Aux.StringToInt(c.ind_ie_dest);

                        // Ids and codcidade go through StringToInt, and num_nfe goes through
                        // StringToInt and is then cast to uint. cancelado becomes a bool, tot_vnf
                        // a decimal and data_emissao a date, while the other text fields pass
                        // through. Many arguments are strings in a row, so a swap of order would
                        // still compile; keep this list aligned with the constructor's parameter
                        // order.
                        ListNFeEntradaXML.Add(new classNFeCabXmlEntrada(
                                                Aux.StringToInt(c.id),
                                                (uint)Aux.StringToInt(c.num_nfe),
                                                c.chave,
                                                c.razaosocial,
                                                c.nomefantasia,
                                                c.cnpj_cpf,
                                                c.cidade,
                                                c.uf,
                                                Aux.StringToInt(c.id_clifor),
                                                c.inscricao_ci,
                                                inscricao_municipal,
                                                Aux.StringToInt(c.codcidade),
                                                c.logradouro,
                                                c.numero,
                                                c.complemento,
                                                c.bairro,
                                                c.cep,
                                                c.emi_idpais,
                                                c.emi_xpais,
                                                crt,
                                                c.tipo_cadastro,
                                                dest_fone,
                                                email,
                                                Aux.ConvertToBoolean(c.cancelado),
                                                Aux.ConverterParaDecimal(c.tot_vnf),
                                                Aux.ConverterParaData(c.data_emissao),
                                                ind_ie_dest
                                             ));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListNFeEntradaXML;
        }
        
        /// <summary>
        /// Posts sProdImportNFe for one id_nfe_entrada and maps every returned row to a
        /// ProdImportNFeEntrada.
        /// </summary>
        public async Task<ObservableCollection<global::ViewModel.ProdImportNFeEntrada>> ListaProdImportNFe(string id_nfe_entrada)
        {
            ObservableCollection<global::ViewModel.ProdImportNFeEntrada> prod_imp_nfe = new ObservableCollection<global::ViewModel.ProdImportNFeEntrada>();
            global::ViewModel.RootProdImpNFeEnt root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sProdImportNFe" },
                       { "id_nfe_entrada", id_nfe_entrada },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/SelectsAuxImport.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Same wrapping as the header lists; the result fills RootProdImpNFeEnt.rows.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    // RootProdImpNFeEnt is taken from the root ViewModel namespace, not
                    // EvreVik.ViewModel. The global:: prefix keeps the two apart.
                    root = JsonConvert.DeserializeObject<global::ViewModel.RootProdImpNFeEnt>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // cod_barra and cest default to empty strings when missing. Other text
                        // fields such as codigo, cod_forn, ncm and icms_cst pass through as
                        // received.
                        string cod_barra = "";
                        string cest = "";
                        if (!String.IsNullOrEmpty(c.cod_barra))
                            cod_barra = c.cod_barra;
                        if (!String.IsNullOrEmpty(c.cest))
                            cest = c.cest;

                        // All quantity and money fields (qtd_compra, qtd_uso, val_unit,
                        // valor_total, vfrete, vicmsst, qtd_aux_falcon) go through
                        // Aux.ConverterParaDecimal. cfop_nfe and ax_padrao become ints and
                        // controlar_estoque a bool; the argument order must match the
                        // constructor's.
                        prod_imp_nfe.Add(new global::ViewModel.ProdImportNFeEntrada(
                                        Aux.StringToInt(c.id),
                                        Aux.StringToInt(c.id_prod),
                                        Aux.StringToInt(c.id_nf),
                                        c.codigo,
                                        c.cod_forn,
                                        cod_barra,
                                        c.descricao,
                                        c.ncm,
                                        cest,
                                        Aux.StringToInt(c.cfop_nfe),
                                        c.unid_uso,
                                        c.unid_compra,
                                        Aux.ConverterParaDecimal(c.qtd_compra),
                                        Aux.ConverterParaDecimal(c.qtd_uso),
                                        Aux.ConverterParaDecimal(c.val_unit),
                                        Aux.ConverterParaDecimal(c.valor_total),
                                        Aux.ConverterParaDecimal(c.vfrete),
                                        c.icms_cst,
                                        Aux.StringToInt(c.ax_padrao),
                                        Aux.ConverterParaDecimal(c.vicmsst),
                                        Aux.ConvertToBoolean(c.controlar_estoque),
                                        Aux.ConverterParaDecimal(c.qtd_aux_falcon)
                                    ));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return prod_imp_nfe;
        }

        /// <summary>
        /// Fetches the XML text stored for one Id_NFe from AuxNFe/ByteA_XML.php. Unlike every other
        /// call in this class, the fields go as a JSON object body rather than form-encoded, for
        /// example {"Operacao":"sXMLEntrada","Id_NFe":"...","myCNPJ":"..."}.
        /// </summary>
        public async Task<String> SelectXML_Entrada(string Id_NFe)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sXMLEntrada" },
                       { "Id_NFe", Id_NFe },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                   };
                                        
                    string stringPayload = JsonConvert.SerializeObject(values);
                    var content = new StringContent(stringPayload, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/ByteA_XML.php", content);

                    string responseString = await response.Content.ReadAsStringAsync();

                    // Only tabs and Environment.NewLine pairs are removed, which also strips them
                    // inside the XML text itself. The reply is not trimmed, wrapped or parsed, and
                    // it is returned whatever the HTTP status code was.
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                    return responseString;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // Failure value; callers cannot tell it apart from a reply that was empty or held only
            // removed characters.
            return "";
        }

        /// <summary>
        /// Same mapping as ListaNFeEntradaAno, filtered instead by ValorPesquisa, id_destinatario
        /// and a DataINI to DataFim range. The dates are sent as strings in whatever format the
        /// caller built.
        /// </summary>
        public async Task<ObservableCollection<classNFeCabXmlEntrada>> ListaNFeEntradaDadosEmi(string ValorPesquisa, string id_destinatario, string DataINI, string DataFim)
        {
            ObservableCollection<classNFeCabXmlEntrada> ListNFeEntradaDadosEmi = new ObservableCollection<classNFeCabXmlEntrada>();
            RootNFeCabXmlEntrada root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sNFeEntradaDadosEmi" },
                       { "ValorPesquisa", ValorPesquisa },
                       { "id_destinatario", id_destinatario },
                       { "DataINI", DataINI },
                       { "DataFim", DataFim },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ImportNFe/SelectsAuxImport.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootNFeCabXmlEntrada>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // Defaults here are crt -1 and empty strings for email, dest_fone and
                        // inscricao_municipal. ind_ie_dest gets no default, unlike
                        // ListaNFeEntradaAno: an empty value goes straight to Aux.StringToInt,
                        // where the other list would use 1.
                        int crt = -1;
                        string email = "";
                        string dest_fone = "";
                        string inscricao_municipal = "";
                        if (!String.IsNullOrEmpty(c.email))
                            email = c.email;
                        if (!String.IsNullOrEmpty(c.dest_fone))
                            dest_fone = c.dest_fone;
                        if (!String.IsNullOrEmpty(c.inscricao_municipal))
                            inscricao_municipal = c.inscricao_municipal;
                        if (!String.IsNullOrEmpty(c.crt))
                            crt = Aux.StringToInt(c.crt);

                        // Built with the same argument order as in ListaNFeEntradaAno; change both
                        // lists together if the constructor changes.
                        ListNFeEntradaDadosEmi.Add(new classNFeCabXmlEntrada(
                                                Aux.StringToInt(c.id),
                                                (uint)Aux.StringToInt(c.num_nfe),
                                                c.chave,
                                                c.razaosocial,
                                                c.nomefantasia,
                                                c.cnpj_cpf,
                                                c.cidade,
                                                c.uf,
                                                Aux.StringToInt(c.id_clifor),
                                                c.inscricao_ci,
                                                inscricao_municipal,
                                                Aux.StringToInt(c.codcidade),
                                                c.logradouro,
                                                c.numero,
                                                c.complemento,
                                                c.bairro,
                                                c.cep,
                                                c.emi_idpais,
                                                c.emi_xpais,
                                                crt,
                                                c.tipo_cadastro,
                                                dest_fone,
                                                email,
                                                Aux.ConvertToBoolean(c.cancelado),
                                                Aux.ConverterParaDecimal(c.tot_vnf),
                                                Aux.ConverterParaData(c.data_emissao),
                                                Aux.StringToInt(c.ind_ie_dest)
                                             ));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListNFeEntradaDadosEmi;
        }

    }
}
