/*
 * Wraps HTTP POST calls to a remote web service that reads and updates per-company settings:
 * version and licence data, registered machine MAC entries, the logo image, and the general system
 * configuration. Each call sends an "Operacao" code and the company's CNPJ, after the shared Aux
 * helper strips its formatting. Each call posts to a path appended to
 * SharedVariables.apps.UrlWebService, so both shared values must be set before any method runs.
 * The two list readers wrap the service's JSON array in a {"rows": ...} object, deserialize it
 * into nested row classes whose fields are all strings, and convert each row into ClassVersao or
 * classConfigSistema. The update methods report success only when the reply text contains
 * "Sucesso!".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;

namespace ViewModel.ClassWebServiceRestFull
{
    public class classWebConfigGerais
    {
        /// <summary>
        /// One helper instance per object. It removes the CNPJ's formatting before each request and
        /// turns the service's string fields into int, date, decimal and bool values.
        /// </summary>
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Envelope that ListaVersao builds around the service's raw JSON array, so Json.NET has a
        /// named property, rows, to fill.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// One version record as the service returns it. Property names must match the JSON keys in
        /// spelling. Every value is kept as a string, and ListaVersao converts them through Aux.
        /// </summary>
        public class Row
        {
            
            public string id { get; set; }
            public string versao_apps { get; set; }
            public string qtd_maq { get; set; }
            public string versao_banco { get; set; }
            public string data_ultima_modificacao { get; set; }
            public string tipo_versao { get; set; }
            public string verif_ssl_net { get; set; }
            public string dias_backup { get; set; }
            public string ultimo_backup { get; set; }
            public string faz_backup { get; set; }
            public string comprado { get; set; }
            public string versao_ibpt { get; set; }
        }
        /// <summary>
        /// Fetches version and licence rows with operation "sVersao" and maps each one, in the
        /// order received, to a ClassVersao. Any exception from the network, JSON parsing or a
        /// conversion is caught and printed. The method then returns whatever was added before the
        /// failure, so an error and a reply with no rows both reach the caller as a short or empty
        /// collection.
        /// </summary>
        public async Task<ObservableCollection<ClassVersao>> ListaVersao()
        {
            ObservableCollection<ClassVersao> ListVersao = new ObservableCollection<ClassVersao>();
            Rootobject root;
            try
            {
                // A new HttpClient is created for this call and disposed when the using block
                // ends.
                using (var client = new HttpClient())
                {
                    // Form fields: the operation code selects what ConfigGerais.php does, and
                    // myCNPJ selects the company after Aux.SemFormatacao has processed it.
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao", "sVersao"},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}

                    };

                    var content = new FormUrlEncodedContent(values);

                    // The path is concatenated directly, so UrlWebService must already end with a
                    // separator. The HTTP status code is not read here, so whatever body comes
                    // back goes on to parsing.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Tabs and Environment.NewLine sequences are removed, then the array is
                    // wrapped. A reply of [{"id":"1"}] becomes {"rows":[{"id":"1"}]}, which
                    // matches Rootobject. An empty reply yields {"rows":}, which is not valid
                    // JSON, so deserialization throws into the catch below.
                    StringJson = "{" + "\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";


                    //Json Customizar
                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    // If the reply was the literal null, root.rows is null and this loop throws,
                    // which also ends in the catch with an empty collection.
                    foreach (Row c in root.rows)
                    {
                        // Arguments are positional and must stay in the order the ClassVersao
                        // constructor expects. Numeric fields go through StringToInt, the two date
                        // fields through ConverterParaData, and faz_backup through
                        // ConvertToBoolean. versao_apps, tipo_versao, comprado and versao_ibpt
                        // pass through as raw strings.
                        ListVersao.Add(new ClassVersao(Aux.StringToInt(c.id),
                       c.versao_apps,
                       Aux.StringToInt(c.qtd_maq),
                       Aux.StringToInt(c.versao_banco),
                       Aux.ConverterParaData(c.data_ultima_modificacao),
                       c.tipo_versao,
                       Aux.StringToInt(c.verif_ssl_net),
                       Aux.StringToInt(c.dias_backup),
                       Aux.ConverterParaData(c.ultimo_backup),
                       Aux.ConvertToBoolean(c.faz_backup),
                       c.comprado,
                        c.versao_ibpt
                       ));
                    }


                }
            }
            //Erro generico (sem imternet ou algo assim)
            catch (Exception ex)
            {
                // Only logging happens here; execution falls through to return the collection
                // built so far.
                Console.WriteLine(ex.ToString());
            }
            return ListVersao;
        }

        /// <summary>
        /// Asks the service, with operation "sMac", about the given MAC for this company. It
        /// returns true only when the trimmed reply converts to a number above zero. Network, read
        /// and conversion exceptions are caught, printed, and give false.
        /// </summary>
        public async Task<bool> BuscaMac(string Mac)
        {

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao", "sMac"},
                       {"Mac",Mac},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                    var StringJson = await response.Content.ReadAsStringAsync();

                    // This reply is a bare number rather than a JSON array, so it is only cleaned
                    // and trimmed. For example, " 2\r\n" becomes "2" and gives true, while "0"
                    // gives false.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();

                    // An empty reply is mapped to "0", so the comparison below gives false instead
                    // of depending on how StringToInt treats an empty string.
                    if (String.IsNullOrEmpty(StringJson))
                        StringJson = "0";


                    if (Aux.StringToInt(StringJson) > 0)
                    {
                        return true;
                    }


                }
            }
            //Erro generico (sem imternet ou algo assim)
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }


            return false;
        }


        /// <summary>
        /// Registers the MAC for this company with operation "iMAC". There is no try/catch, so
        /// network and read exceptions reach the caller. A reply without "Sucesso!" returns false.
        /// </summary>
        public async Task<bool> InsertMac(string MAC)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "iMAC"},
                        {"Mac",MAC},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                // Tabs and newline sequences are stripped before the check. The same
                // clean-then-Contains step repeats in every update method below except
                // UpdateLogoMarca.
                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                // This is a substring test: a reply containing the marker anywhere, even with
                // other text around it, counts as success.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }
        
         /// <summary>
         /// Sends the machine count under operation "uLicenca", exactly as the caller passes it.
         /// Success follows the same "Sucesso!" rule as InsertMac, and exceptions likewise
         /// propagate to the caller.
         /// </summary>
         public async Task<bool> UpdateLicenca(string qtd_maq)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "uLicenca"},
                        {"qtd_maq",qtd_maq},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Downloads the company logo from Imagens.php. This endpoint receives a JSON body built
        /// from the dictionary instead of form fields, and its reply is treated as Base64 text.
        /// </summary>
        public async Task<byte[]> SelectLogoMarca()
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                        {"Operacao", "sLOGO"},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                // Serializing the dictionary gives a flat JSON object with the keys Operacao and
                // myCNPJ.
                var stringPayload = JsonConvert.SerializeObject(values);

                var content = new StringContent(stringPayload, Encoding.UTF8, "appslication/json");

                // Imagens.php is a different endpoint from the ConfigGerais.php used by most of
                // the methods here.
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Imagens.php", content);

                var responseString = await response.Content.ReadAsStringAsync();


                

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                // Convert.FromBase64String throws FormatException on text that is not valid
                // Base64. There is no catch here, so that exception reaches the caller. An empty
                // reply decodes to an empty array.
                var img = Convert.FromBase64String(responseString);;

                return img;

            }
        }
        
        
        
         /// <summary>
         /// Envelope for the general configuration array, filled the same way as Rootobject.
         /// </summary>
         public class RootObjectConfigGeral
        {
            public RowConfigGeral[] rows { get; set; }
        }

        /// <summary>
        /// Raw configuration row. All fields are strings, and BuscaConfigSitema decides the
        /// defaults and conversions. Property names must match the JSON keys the service sends.
        /// </summary>
        public class RowConfigGeral
        {

            public string id { get; set; }
            public string caminho_certificado { get; set; }
            public string senha_certificado { get; set; }
            public string qtd_itens_custo { get; set; }
            public string casas_decimal { get; set; }
            public string tpamb { get; set; }
            public string nfe_4_0 { get; set; }
            public string ramo_atividade { get; set; }
            public string id_csc { get; set; }
            public string csc_token { get; set; }
            public string id_csc_homo { get; set; }
            public string csc_token_homo { get; set; }
            public string infcpl { get; set; }
            public string email_env_nfe { get; set; }
            public string email_nfe_senha { get; set; }
            public string formato { get; set; }
            public string tpamb_nfse { get; set; }
            public string nfs_canhoto { get; set; }
            public string margem_venda { get; set; }
            public string verificar_cfop_entrada { get; set; }
            public string aceita_quebra_produ { get; set; }
            public string custom_msg_cupom { get; set; }
            public string tipo_comercio { get; set; }
            public string caminho_foto_pet { get; set; }
            public string token_ibpt { get; set; }
            public string habilit_cashback { get; set; }
            public string prc_cashback { get; set; }
            public string tipo_cupom { get; set; }
            public string permitir_venda_estoq_zerado { get; set; }
            public string nfce_xml_indsinc { get; set; }
            public string nfe_xml_indsinc { get; set; }
            public string opcao_impresao_cupom { get; set; }
            public string vrl_minimo_opcao_cupom { get; set; }
            public string prc_acrecimo_crediario { get; set; }
            public string prc_multa_atraso { get; set; }
            public string prc_juro_atraso { get; set; }
            public string prod_cod_estruturado { get; set; }
            public string qtd_zeros_num_seq { get; set; }
            public string pdv_recalcula_peso { get; set; }
            public string pdv_hab_filtro_forne { get; set; }
            public string op_wifi { get; set; }
            public string download_nfe { get; set; }
            public string env_obs_pedido_orc_nfe { get; set; }
            public string env_obs_pedido_serv_nfe { get; set; }

        }

        /// <summary>
        /// Reads the company's general settings with operation "sConfigGerais" and turns each row
        /// into a classConfigSistema. Error handling matches ListaVersao: exceptions are printed,
        /// and the collection built so far is returned.
        /// </summary>
        public async Task<ObservableCollection<classConfigSistema>> BuscaConfigSitema()
        {
            ObservableCollection<classConfigSistema> ListConfig = new ObservableCollection<classConfigSistema>();
            RootObjectConfigGeral root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao", "sConfigGerais"},
                         { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Same wrapping as in ListaVersao, so an empty reply or a literal null reply
                    // ends in the catch in the same way.
                    StringJson = "{" + "\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";


                    //Json Customizar
                    root = JsonConvert.DeserializeObject<RootObjectConfigGeral>(StringJson);

                    // Defaults are declared inside the loop, so each row starts from fresh values
                    // and nothing carries over from the row before.
                    foreach (RowConfigGeral c in root.rows)
                    {

                        // These defaults apply when the service leaves a field null or empty: both
                        // CSC ids start at 1, ramo_atividade starts at "I", and the text fields
                        // start as empty strings. As a result, the constructor never receives null
                        // for these fields.
                        int id_csc = 1;
                        int id_csc_homo = 1;
                        string csc_token = "";
                        string token_ibpt = "";
                        string infcpl = "";
                        string email_env_nfe = "";
                        string email_nfe_senha = "";
                        string ramo_atividade = "I";
                        string csc_token_homo = "";

                        // Each override happens only for a non-empty value. For example, id_csc ""
                        // keeps 1 and id_csc "3" gives 3. Fields without such a default, such as
                        // margem_venda, custom_msg_cupom or caminho_foto_pet, are passed as they
                        // arrive and may be null.
                        if (!String.IsNullOrEmpty(c.id_csc))
                            id_csc = Aux.StringToInt(c.id_csc);

                        if (!String.IsNullOrEmpty(c.csc_token))
                            csc_token = c.csc_token;
                        
                        if(!string.IsNullOrEmpty(c.id_csc_homo))
                            id_csc_homo =  Aux.StringToInt(c.id_csc_homo);

                        if(!string.IsNullOrEmpty(c.csc_token_homo))
                            csc_token_homo = c.csc_token_homo;
                        
                        if (!String.IsNullOrEmpty(c.infcpl))
                            infcpl = c.infcpl;

                        if (!String.IsNullOrEmpty(c.email_env_nfe))
                            email_env_nfe = c.email_env_nfe;
                        if (!String.IsNullOrEmpty(c.email_nfe_senha))
                            email_nfe_senha = c.email_nfe_senha;

                        if (!String.IsNullOrEmpty(c.ramo_atividade))
                            ramo_atividade = c.ramo_atividade;

                        if (!String.IsNullOrEmpty(c.token_ibpt))
                            token_ibpt = c.token_ibpt;


                        // Positional arguments must match the classConfigSistema constructor
                        // order. nfe_4_0 is false only for "F" or "f"; null becomes "" through ??
                        // and so gives true, as do empty and any other value. The prc_ and vrl_
                        // fields use ConverterParaDecimal, the flag fields ConvertToBoolean, and
                        // the code fields StringToInt.
                        ListConfig.Add(new classConfigSistema(Aux.StringToInt(c.id),
                       Aux.StringToInt(c.casas_decimal),
                       Aux.StringToInt(c.tpamb),Aux.StringToInt(c.tpamb_nfse),
                       Aux.StringToInt(c.qtd_itens_custo),
                       (c.nfe_4_0 ?? "").ToUpper().Equals("F")?false:true, 
                       ramo_atividade, 
                       id_csc, 
                       csc_token,id_csc_homo,csc_token_homo,
                       infcpl, 
                       email_env_nfe, 
                       email_nfe_senha, 
                       Aux.StringToInt(c.nfs_canhoto),
                       c.margem_venda,
                       Aux.ConvertToBoolean(c.verificar_cfop_entrada), 
                       Aux.ConvertToBoolean(c.aceita_quebra_produ),
                       c.custom_msg_cupom,
                       Aux.StringToInt(c.tipo_comercio),
                        c.caminho_foto_pet,
                        token_ibpt,
                        Aux.ConvertToBoolean(c.habilit_cashback),
                        Aux.ConverterParaDecimal(c.prc_cashback),
                        Aux.StringToInt(c.tipo_cupom),
                        Aux.ConvertToBoolean(c.permitir_venda_estoq_zerado),
                        Aux.StringToInt(c.nfce_xml_indsinc),
                        Aux.StringToInt(c.nfe_xml_indsinc),
                        Aux.StringToInt(c.opcao_impresao_cupom),
                        Aux.ConverterParaDecimal(c.vrl_minimo_opcao_cupom),
                        Aux.ConverterParaDecimal(c.prc_acrecimo_crediario),
                        Aux.ConverterParaDecimal(c.prc_multa_atraso),
                        Aux.ConverterParaDecimal(c.prc_juro_atraso),
                        Aux.ConvertToBoolean(c.prod_cod_estruturado),
                        Aux.StringToInt(c.qtd_zeros_num_seq),Aux.ConvertToBoolean(c.pdv_recalcula_peso),Aux.ConvertToBoolean(c.pdv_hab_filtro_forne),Aux.ConvertToBoolean(c.op_wifi),Aux.ConvertToBoolean(c.download_nfe),Aux.ConvertToBoolean(c.env_obs_pedido_orc_nfe),Aux.ConvertToBoolean(c.env_obs_pedido_serv_nfe)));

          }


                    }
            }
            //Erro generico (sem imternet ou algo assim)
            catch (Exception ex)
            {
                // Logging only; the method still returns the collection, which may hold rows added
                // before the exception.
                Console.WriteLine(ex.ToString());
            }
            return ListConfig;
        }

        /// <summary>
        /// Posts email_env_nfe and email_nfe_senha together under operation "uEmailNFe", as given.
        /// Failures other than a missing "Sucesso!" propagate as exceptions.
        /// </summary>
        public async Task<bool> UpateEmailNFe(string email_env_nfe,string email_nfe_senha)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "uEmailNFe"},
                        {"email_env_nfe",email_env_nfe},
                        {"email_nfe_senha",email_nfe_senha},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Uploads a logo to Imagens.php as a JSON body with operation "uLOGO", putting StringImage
        /// in imagem and FileExt in uExtensao unchanged. The reply is not cleaned before the check,
        /// which makes no difference to a substring match.
        /// </summary>
        public async Task<bool> UpdateLogoMarca(string StringImage,string FileExt)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                        {"Operacao", "uLOGO"},
                        {"imagem", StringImage},
                        {"uExtensao", FileExt},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var stringPayload = JsonConvert.SerializeObject(values);

                // The body is a JSON string, which matches how SelectLogoMarca talks to the same
                // endpoint.
                var content = new StringContent(stringPayload, Encoding.UTF8, "appslication/json");

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Imagens.php", content);

                var responseString = await response.Content.ReadAsStringAsync();

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends the removal request with operation "dLogoMarca" to ConfigGerais.php rather than to
        /// Imagens.php, as form fields.
        /// </summary>
        public async Task<bool> DeletaLogoMarca()
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                        {"Operacao", "dLogoMarca"},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends the number of decimal places, as a string, in the CasasDecimal form field with
        /// operation "uCasasDecimal". No parsing happens on this side.
        /// </summary>
        public async Task<bool> UpdateCasaDecimal(string QtdCasaDecimal)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "uCasasDecimal"},
                        {"CasasDecimal",QtdCasaDecimal},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends tpamb and tpamb_nfse together in one request with operation "uTipoAmbiente", so
        /// both values are always posted, even if only one changed.
        /// </summary>
        public async Task<bool> UpdateTipoAmbiente(string tpamb, string tpamb_nfse)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "uTipoAmbiente"},
                        {"tpamb",tpamb},
                        {"tpamb_nfse",tpamb_nfse},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Posts qtd_itens_custo, as given, with operation "uQtdItensCusto".
        /// </summary>
        public async Task<bool> UpdateQtdItensCusto(string qtd_itens_custo)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "uQtdItensCusto"},
                        {"qtd_itens_custo",qtd_itens_custo},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Posts the two sequence numbers and their two series together with operation "uNumNFe";
        /// all four travel as strings.
        /// </summary>
        public async Task<bool> UpdateNumNFe(string nfe_num_seq,string serie ,string nfce_num_seq,string serie_nfce)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "uNumNFe"},
                        {"nfe_num_seq",nfe_num_seq},
                        {"serie",serie},
                        {"nfce_num_seq",nfce_num_seq},
                        {"serie_nfce",serie_nfce},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Posts nfse_num_seq, nfse_serie and nfs_canhoto under operation "uNumNFCe", so this
        /// method and UpdateNumNFe send different field sets.
        /// </summary>
        public async Task<bool> UpdateNumNFCe(string nfse_num_seq,string nfse_serie,string nfs_canhoto)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "uNumNFCe"},
                        {"nfse_num_seq",nfse_num_seq},
                        {"nfse_serie",nfse_serie},
                        {"nfs_canhoto",nfs_canhoto},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                  return false;
                }
            }
        }

        /// <summary>
        /// Posts ramo_atividade as given. When reading, BuscaConfigSitema substitutes "I" if this
        /// field comes back empty.
        /// </summary>
        public async Task<bool> UpdateRamoAtividade(string ramo_atividade)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "uRamoAtividade"},
                        {"ramo_atividade",ramo_atividade},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Posts the CSC id and token as strings. When reading, BuscaConfigSitema converts id_csc
        /// to an int and uses 1 when it is empty.
        /// </summary>
        public async Task<bool> UpdateCSC(string id_csc, string csc_token)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "uCSC"},
                        {"id_csc",id_csc},
                        {"csc_token",csc_token},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Posts the complementary text under the key InfCpl, with operation "uInfCpl". When
        /// reading, BuscaConfigSitema takes the infcpl field and uses an empty string when it is
        /// missing.
        /// </summary>
        public async Task<bool> UpdateInfCpl(string InfCpl)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {

                        {"Operacao", "uInfCpl"},
                        {"InfCpl",InfCpl},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigGerais.php", content);


                var responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


    }
}
