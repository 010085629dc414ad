/*
 * Talks to a remote web service for fiscal document headers. Each public method opens its own
 * HttpClient and posts named fields: an Operacao code, the method's arguments, and the myCNPJ
 * value from SharedVariables.apps after Aux.SemFormatacao. ListaNFeCab and SelectCartaNumEvento
 * wrap the returned JSON array in a "rows" object, deserialize it and convert each row's string
 * fields into typed model objects. The other methods count as successful only when the reply text
 * contains "Sucesso!". Form-encoded calls to NFe/NFe.php show a failing reply in a message box,
 * while the JSON-encoded XML uploads to AuxNFe/ByteA_XML.php just return false. Exceptions inside
 * the calls are caught and written to the console, and each call stands alone with no required
 * order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = System.Windows.MessageBox;
using Newtonsoft.Json;
using EvreVik.ViewModel;
using EvreVik.Email;
using ViewModel;


namespace EvreVik.classWebServiceRestFull
{
    public class classWebNFe
    {
        App app = Application.Current as App;

        /// <summary>
        /// One shared helper does every conversion in this class. StringToInt, ConverterParaData,
        /// ConverterParaDecimal, ConvertToBoolean and SemFormatacao all come from this instance, so
        /// every request and parsed row follows the same conversion rules.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Used only when a row carries a non-empty csc_token, which is passed through Decrypt
        /// before it reaches the header object.
        /// </summary>
        global::ViewModel.Criptografia cp = new global::ViewModel.Criptografia();

        /// <summary>
        /// Fetches header rows matching TipoPesquisa and Parametro from NFe/NFe.php and turns each
        /// into a classNFeCabecalho. Both search values are forwarded unchanged. The result is
        /// never null: after a failed request, a bad reply or a conversion error it holds the rows
        /// converted before the failure, possibly none.
        /// </summary>
        public async Task<ObservableCollection<classNFeCabecalho>> ListaNFeCab(string TipoPesquisa, string Parametro)
        {
            // Created before the try so the catch path can still return it; rows added before an
            // exception stay in it.
            ObservableCollection<classNFeCabecalho> ListNFeCab = new ObservableCollection<classNFeCabecalho>();
            RootNFeCab root;

            try
            {
                // A new client is made per call and disposed at the end of the using block, after
                // the awaited body has been read in full.
                using (HttpClient client = new HttpClient())
                {
                    // These are the form fields of the request. Operacao names the server action,
                    // and myCNPJ is sent the same way by every method in this class.
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sNFeCab" },
                       { "TipoPesquisa", TipoPesquisa },
                       { "Parametro", Parametro },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    // The base address and the relative path are joined by plain concatenation, so
                    // UrlWebService has to end with a slash. The HTTP status is not inspected; the
                    // body is parsed whatever the status.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "NFe/NFe.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The reply is a bare JSON array, and wrapping it as {"rows": ...} lets it
                    // deserialize into RootNFeCab, whose rows member holds the array. Tabs and
                    // Environment.NewLine sequences are stripped first, even inside string values,
                    // and then the ends are trimmed. Example: [{"id":"7"}] followed by a line
                    // break becomes {"rows":[{"id":"7"}]}.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    // If the wrapped text is not valid JSON, Newtonsoft throws. A reply of null
                    // leaves rows null, so the foreach throws. Either way control lands in the
                    // catch with the list still empty.
                    root = JsonConvert.DeserializeObject<RootNFeCab>(StringJson);
                    foreach (var c in root.rows)
                    {
                        // Each string local holds a default that stays when the server sends null
                        // or an empty string. All start empty except fin_nfe, so a row without it
                        // yields "-1" instead of "".
                        string chave_nfe = "", img = "", cnf = "", transp_ie = "", transp_ender = "", transp_uf = "",
                               infcpl = "", emi_im = "", dest_im = "", nat_operacao = "", emi_iest = "", dest_email = "",
                               emi_complemento = "", emi_email = "", transp_rntc = "", transp_placa = "", transp_placa_uf = "",
                               tipo_cadastro = "", transp_especie = "", transp_xname = "", transp_xmun = "", transp_cnpj = "",
                               infadfisco = "", nprot = "", xjust = "", ref_nfe = "", emi_num = "", carta_correcao = "",
                               desc_cfop = "", tipo_nf = "", dest_razao_social = "", dest_nome_fantasia = "", dest_cnpj_cpf = "",
                               dest_ie = "", dest_logradouro = "", dest_numero = "", dest_complemento = "", dest_bairro = "",
                               dest_cep = "", fin_nfe = "-1", dest_uf = "", dest_cidade = "", dest_xpais = "", dest_fone = "",
                               csc_token = "";
                        // Integer defaults used when the matching field is null or empty:
                        // ind_pres, tpemis, indpag and transp_modfrete fall back to -1, tpimp and
                        // ind_final to 1, and the rest to 0. Example: tpimp "" keeps 1, while
                        // tpimp "2" becomes whatever Aux.StringToInt returns for "2".
                        int ind_pres = -1, emi_cnae = 0, id_dest = 0, tpemis = -1, tpimp = 1, ind_final = 1, dest_cpais = 0,
                            c_dv = 0, ind_ie_dest = 0, serie = 0, indpag = -1, transp_id = 0, id_lote = 0, canc_nseqevento = 0,
                            carta_nseqevento = 0, transp_modfrete = -1, cfop_nf = 0, id_destinatario = 0, dest_ibge = 0,
                            id_csc = 0, serie_nfce = 0, id_representante = 0;
                        uint num_nfe = 0, num_nfce = 0;
                        // Both dates default to DateTime's zero value, which equals
                        // DateTime.MinValue, when the field is missing.
                        DateTime dhrecbto = new DateTime(), data_saida = new DateTime();

                        // Every optional field follows this pattern: only a non-empty value is
                        // converted or copied, otherwise the default above stands.
                        if (!string.IsNullOrEmpty(c.num_nfe))
                        {
                            // The int from Aux.StringToInt is cast to uint. In the default
                            // unchecked context a negative result wraps, so -1 becomes 4294967295.
                            num_nfe = (uint)Aux.StringToInt(c.num_nfe);
                        }
                        if (!string.IsNullOrEmpty(c.id_dest))
                        {
                            id_dest = Aux.StringToInt(c.id_dest);
                        }
                        if (!string.IsNullOrEmpty(c.serie))
                        {
                            serie = Aux.StringToInt(c.serie);
                        }
                        if (!string.IsNullOrEmpty(c.chave_nfe))
                        {
                            chave_nfe = c.chave_nfe;
                        }
                        if (!string.IsNullOrEmpty(c.ind_pres))
                        {
                            ind_pres = Aux.StringToInt(c.ind_pres);
                        }
                        if (!string.IsNullOrEmpty(c.tipo_nf))
                        {
                            tipo_nf = c.tipo_nf;
                        }
                        if (!string.IsNullOrEmpty(c.cfop_nf))
                        {
                            cfop_nf = Aux.StringToInt(c.cfop_nf);
                        }
                        if (!string.IsNullOrEmpty(c.desc_cfop))
                        {
                            desc_cfop = c.desc_cfop;
                        }
                        if (!string.IsNullOrEmpty(c.indpag))
                        {
                            indpag = Aux.StringToInt(c.indpag);
                        }
                        if (!string.IsNullOrEmpty(c.nat_operacao))
                        {
                            nat_operacao = c.nat_operacao;
                        }
                        if (!string.IsNullOrEmpty(c.tpemis))
                        {
                            tpemis = Aux.StringToInt(c.tpemis);
                        }
                        if (!string.IsNullOrEmpty(c.tpimp))
                        {
                            tpimp = Aux.StringToInt(c.tpimp);
                        }
                        // fin_nfe is the only copied string that is trimmed, so spaces around the
                        // server's value are dropped before it reaches the header object.
                        if (!string.IsNullOrEmpty(c.fin_nfe))
                        {
                            fin_nfe = c.fin_nfe.Trim();
                        }
                        if (!string.IsNullOrEmpty(c.ref_nfe))
                        {
                            ref_nfe = c.ref_nfe;
                        }
                        if (!string.IsNullOrEmpty(c.ind_final))
                        {
                            ind_final = Aux.StringToInt(c.ind_final);
                        }
                        if (!string.IsNullOrEmpty(c.cnf))
                        {
                            cnf = c.cnf;
                        }
                        if (!string.IsNullOrEmpty(c.c_dv))
                        {
                            c_dv = Aux.StringToInt(c.c_dv);
                        }
                        // num_nfce takes the same int-to-uint cast as num_nfe, with the same wrap
                        // for negative values.
                        if (!string.IsNullOrEmpty(c.num_nfce))
                            num_nfce = (uint)Aux.StringToInt(c.num_nfce);
                        if (!string.IsNullOrEmpty(c.serie_nfce))
                            serie_nfce = Aux.StringToInt(c.serie_nfce);
                        if (!string.IsNullOrEmpty(c.emi_iest))
                        {
                            emi_iest = c.emi_iest;
                        }
                        if (!string.IsNullOrEmpty(c.emi_cnae))
                        {
                            emi_cnae = Aux.StringToInt(c.emi_cnae);
                        }
                        if (!string.IsNullOrEmpty(c.emi_num))
                        {
                            emi_num = c.emi_num;
                        }
                        if (!string.IsNullOrEmpty(c.emi_im))
                        {
                            emi_im = c.emi_im;
                        }
                        if (!string.IsNullOrEmpty(c.emi_complemento))
                        {
                            emi_complemento = c.emi_complemento;
                        }
                        if (!string.IsNullOrEmpty(c.emi_email))
                        {
                            emi_email = c.emi_email;
                        }
                        if (!string.IsNullOrEmpty(c.id_destinatario))
                        {
                            id_destinatario = Aux.StringToInt(c.id_destinatario);
                        }
                        if (!string.IsNullOrEmpty(c.dest_razao_social))
                        {
                            dest_razao_social = c.dest_razao_social;
                        }
                        if (!string.IsNullOrEmpty(c.dest_nome_fantasia))
                        {
                            dest_nome_fantasia = c.dest_nome_fantasia;
                        }
                        if (!string.IsNullOrEmpty(c.dest_cnpj_cpf))
                        {
                            dest_cnpj_cpf = c.dest_cnpj_cpf;
                        }
                        if (!string.IsNullOrEmpty(c.dest_ie))
                        {
                            dest_ie = c.dest_ie;
                        }
                        if (!string.IsNullOrEmpty(c.ind_ie_dest))
                        {
                            ind_ie_dest = Aux.StringToInt(c.ind_ie_dest);
                        }
                        if (!string.IsNullOrEmpty(c.dest_email))
                        {
                            dest_email = c.dest_email;
                        }
                        if (!string.IsNullOrEmpty(c.dest_im))
                        {
                            dest_im = c.dest_im;
                        }
                        if (!string.IsNullOrEmpty(c.dest_logradouro))
                        {
                            dest_logradouro = c.dest_logradouro;
                        }
                        if (!string.IsNullOrEmpty(c.dest_numero))
                        {
                            dest_numero = c.dest_numero;
                        }
                        if (!string.IsNullOrEmpty(c.dest_complemento))
                        {
                            dest_complemento = c.dest_complemento;
                        }
                        if (!string.IsNullOrEmpty(c.dest_bairro))
                        {
                            dest_bairro = c.dest_bairro;
                        }
                        if (!string.IsNullOrEmpty(c.dest_cep))
                        {
                            dest_cep = c.dest_cep;
                        }
                        if (!string.IsNullOrEmpty(c.dest_uf))
                        {
                            dest_uf = c.dest_uf;
                        }
                        if (!string.IsNullOrEmpty(c.dest_ibge))
                        {
                            dest_ibge = Aux.StringToInt(c.dest_ibge);
                        }
                        if (!string.IsNullOrEmpty(c.dest_cidade))
                        {
                            dest_cidade = c.dest_cidade;
                        }
                        if (!string.IsNullOrEmpty(c.dest_cpais))
                        {
                            dest_cpais = Aux.StringToInt(c.dest_cpais);
                        }
                        if (!string.IsNullOrEmpty(c.dest_xpais))
                        {
                            dest_xpais = c.dest_xpais;
                        }
                        if (!string.IsNullOrEmpty(c.dest_fone))
                        {
                            dest_fone = c.dest_fone;
                        }
                        if (!string.IsNullOrEmpty(c.transp_rntc))
                        {
                            transp_rntc = c.transp_rntc;
                        }
                        if (!string.IsNullOrEmpty(c.transp_id))
                        {
                            transp_id = Aux.StringToInt(c.transp_id);
                        }
                        if (!string.IsNullOrEmpty(c.transp_uf))
                        {
                            transp_uf = c.transp_uf;
                        }
                        if (!string.IsNullOrEmpty(c.transp_placa_uf))
                        {
                            transp_placa_uf = c.transp_placa_uf;
                        }
                        if (!string.IsNullOrEmpty(c.transp_placa))
                        {
                            transp_placa = c.transp_placa;
                        }
                        if (!string.IsNullOrEmpty(c.transp_especie))
                        {
                            transp_especie = c.transp_especie;
                        }
                        if (!string.IsNullOrEmpty(c.transp_xname))
                        {
                            transp_xname = c.transp_xname;
                        }
                        if (!string.IsNullOrEmpty(c.transp_xmun))
                        {
                            transp_xmun = c.transp_xmun;
                        }
                        if (!string.IsNullOrEmpty(c.transp_cnpj))
                        {
                            transp_cnpj = c.transp_cnpj;
                        }
                        if (!string.IsNullOrEmpty(c.transp_modfrete))
                        {
                            transp_modfrete = Aux.StringToInt(c.transp_modfrete);
                        }
                        if (!string.IsNullOrEmpty(c.transp_ie))
                        {
                            transp_ie = c.transp_ie;
                        }
                        if (!string.IsNullOrEmpty(c.transp_ender))
                        {
                            transp_ender = c.transp_ender;
                        }
                        if (!string.IsNullOrEmpty(c.infadfisco))
                        {
                            infadfisco = c.infadfisco;
                        }
                        if (!string.IsNullOrEmpty(c.infcpl))
                        {
                            infcpl = c.infcpl;
                        }
                        if (!string.IsNullOrEmpty(c.nprot))
                        {
                            nprot = c.nprot;
                        }
                        if (!string.IsNullOrEmpty(c.id_lote))
                        {
                            id_lote = Aux.StringToInt(c.id_lote);
                        }
                        if (!string.IsNullOrEmpty(c.canc_nseqevento))
                        {
                            canc_nseqevento = Aux.StringToInt(c.canc_nseqevento);
                        }
                        if (!string.IsNullOrEmpty(c.carta_nseqevento))
                        {
                            carta_nseqevento = Aux.StringToInt(c.carta_nseqevento);
                        }
                        if (!string.IsNullOrEmpty(c.xjust))
                        {
                            xjust = c.xjust;
                        }
                        // Dates go through Aux.ConverterParaData only when present; data_emissao
                        // in the constructor call is converted without that guard.
                        if (!string.IsNullOrEmpty(c.dhrecbto))
                        {
                            dhrecbto = Aux.ConverterParaData(c.dhrecbto);
                        }
                        if (!string.IsNullOrEmpty(c.data_saida))
                        {
                            data_saida = Aux.ConverterParaData(c.data_saida);
                        }
                        if (!string.IsNullOrEmpty(c.carta_correcao))
                        {
                            carta_correcao = c.carta_correcao;
                        }
                        if (!string.IsNullOrEmpty(c.tipo_cadastro))
                        {
                            tipo_cadastro = c.tipo_cadastro;
                        }
                        if (!string.IsNullOrEmpty(c.id_csc))
                        {
                            id_csc = Aux.StringToInt(c.id_csc);
                        }
                        // The token is decrypted once per row, so the header object receives the
                        // decrypted value and never the stored one.
                        if (!string.IsNullOrEmpty(c.csc_token))
                            csc_token = cp.Decrypt(c.csc_token);
                        if (!string.IsNullOrEmpty(c.id_representante))
                            id_representante = Aux.StringToInt(c.id_representante);

                        // Arguments are positional and must follow the constructor's parameter
                        // order exactly, mixing the guarded locals with fields converted inline.
                        // Inline conversions such as c.id, c.cuf, c.tpamb, c.modelo, the totals
                        // and the transport weights get no empty check. Their result for a missing
                        // value is whatever the Aux converters return for null or "". Plain
                        // strings such as c.emi_cnpj are passed as received and may be null.
                        ListNFeCab.Add(new classNFeCabecalho(
                            Aux.StringToInt(c.id),
                            Aux.StringToInt(c.cuf),
                            num_nfe,
                            cnf,
                            chave_nfe,
                            Aux.StringToInt(c.tpamb),
                            tipo_nf,
                            serie,
                            Aux.StringToInt(c.modelo),
                            c_dv,
                            cfop_nf,
                            desc_cfop,
                            nat_operacao,
                            indpag,
                            ind_pres,
                            id_dest,
                            tpemis,
                            tpimp,
                            fin_nfe,
                            ref_nfe,
                            ind_final,
                            c.ver_proc,
                            Aux.ConverterParaData(c.data_emissao),
                            data_saida,
                            c.emi_cnpj,
                            c.emi_xnome,
                            c.emi_xfantasia,
                            c.emi_logradouro,
                            emi_num,
                            emi_complemento,
                            c.emi_bairro,
                            Aux.StringToInt(c.emi_ibge),
                            c.emi_cidade,
                            c.emi_uf,
                            c.emi_cep,
                            Aux.StringToInt(c.emi_idpais),
                            c.emi_xpais,
                            c.emi_fone,
                            emi_email,
                            c.emi_ie,
                            emi_iest,
                            emi_im,
                            Aux.StringToInt(c.emi_crt),
                            emi_cnae,
                            id_destinatario,
                            dest_razao_social,
                            dest_nome_fantasia,
                            dest_cnpj_cpf,
                            dest_ie,
                            dest_im,
                            dest_logradouro,
                            dest_numero,
                            dest_complemento,
                            dest_bairro,
                            dest_cep,
                            dest_uf,
                            dest_ibge,
                            dest_cidade,
                            dest_cpais,
                            dest_xpais,
                            dest_fone,
                            dest_email,
                            ind_ie_dest,
                            Aux.ConverterParaDecimal(c.tot_vbc),
                            Aux.ConverterParaDecimal(c.tot_vicms),
                            Aux.ConverterParaDecimal(c.tot_vicms_deson),
                            Aux.ConverterParaDecimal(c.tot_vbcst),
                            Aux.ConverterParaDecimal(c.tot_vst),
                            Aux.ConverterParaDecimal(c.tot_vprod),
                            Aux.ConverterParaDecimal(c.tot_vfrete),
                            Aux.ConverterParaDecimal(c.tot_vseg),
                            Aux.ConverterParaDecimal(c.tot_vdesc),
                            Aux.ConverterParaDecimal(c.tot_vii),
                            Aux.ConverterParaDecimal(c.tot_vipi),
                            Aux.ConverterParaDecimal(c.tot_vipidevol),
                            Aux.ConverterParaDecimal(c.tot_vpis),
                            Aux.ConverterParaDecimal(c.tot_vcofins),
                            Aux.ConverterParaDecimal(c.tot_voutros),
                            Aux.ConverterParaDecimal(c.tot_vnf),
                            Aux.ConverterParaDecimal(c.tot_vtot_trib),
                            Aux.ConverterParaDecimal(c.tot_vfcp),
                            Aux.ConverterParaDecimal(c.tot_vfcpst),
                            Aux.ConverterParaDecimal(c.tot_vfcpstret),
                            Aux.ConverterParaDecimal(c.tot_vicms_ufdest),
                            Aux.ConverterParaDecimal(c.tot_vicms_ufremet),
                            transp_id,
                            transp_modfrete,
                            transp_cnpj,
                            transp_xname,
                            transp_ie,
                            transp_ender,
                            transp_xmun,
                            transp_uf,
                            transp_placa,
                            transp_placa_uf,
                            transp_rntc,
                            Aux.StringToInt(c.transp_qvol),
                            transp_especie,
                            Aux.ConverterParaDecimal(c.transp_pesol),
                            Aux.ConverterParaDecimal(c.transp_pesob),
                            c.cobr_nfat,
                            Aux.ConverterParaDecimal(c.cobr_vorig),
                            Aux.ConverterParaDecimal(c.cobr_vdesc),
                            Aux.ConverterParaDecimal(c.cobr_vliq),
                            c.status,
                            img,
                            Aux.ConverterParaDecimal(c.tot_vfcp_ufdest),
                            Aux.StringToInt(c.tipo_pis),
                            infcpl,
                            null,
                            tipo_cadastro,
                            infadfisco,
                            nprot,
                            id_lote,
                            canc_nseqevento,
                            carta_nseqevento,
                            xjust,
                            dhrecbto,
                            carta_correcao,
                            id_csc,
                            csc_token,
                            Aux.ConverterParaDecimal(c.vtroco),
                            num_nfce,
                            serie_nfce,
                            id_representante,
                            Aux.ConverterParaDecimal(c.comissao),
                            c.pdv_tipo,
                            c.obs_duplicata,
                            Aux.ConvertToBoolean(c.num_reserv)
                            ));
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from the network, JSON parsing, a null rows member or a
                // converter, is only written to the console. The caller gets a shorter list
                // instead of an exception.
                Console.WriteLine(ex.ToString());
            }
            return ListNFeCab;
        }

        /// <summary>
        /// Sends new document total and billing values for the header with the given id. All four
        /// values are forwarded as strings exactly as received, so their number format is left to
        /// the caller. Returns true only when the reply contains "Sucesso!".
        /// </summary>
        public async Task<bool> UpdateTotaisNFe(string tot_vnf, string cobr_vorig, string cobr_vliq, string id)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "uTotais" },
                       { "tot_vnf", tot_vnf },
                       { "cobr_vorig", cobr_vorig },
                       { "cobr_vliq", cobr_vliq },
                       { "id", id },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    // Same address and plain concatenation as ListaNFeCab; only the Operacao value
                    // and fields differ.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "NFe/NFe.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // Success comes from a case-sensitive substring test on the body, not from the
                    // HTTP status. Any reply lacking the marker counts as failure.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }

                    // A reply without the marker is shown to the user word for word, and the
                    // method then returns false. This box appears only for replies, never for
                    // exceptions.
                    MessageBox.Show(responseString, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // Network and other errors skip the message box, go to the console and fall
                // through to return false.
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Posts caller-built JSON text as the StringJson form field under uCabNFe. The text is
        /// sent as is, so its shape must match what the server reads. Result and error handling are
        /// the same as UpdateTotaisNFe.
        /// </summary>
        public async Task<bool> UpdateNFeCab(string StringJson)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "uCabNFe" },
                       { "StringJson", StringJson },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "NFe/NFe.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // Same marker test; a false result means either a shown reply or a logged
                    // exception.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }

                    MessageBox.Show(responseString, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Same request pattern as UpdateNFeCab with operation iTituloSemPg. The JSON payload is
        /// opaque here, and only the "Sucesso!" marker decides the result.
        /// </summary>
        public async Task<bool> InsertTituloSemPagamento(string StringJson)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "iTituloSemPg" },
                       { "StringJson", StringJson },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "NFe/NFe.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // As in the other form-based writes, any reply text without the marker leads
                    // to the message box below.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }

                    MessageBox.Show(responseString, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Same pattern again with operation uNFeCabChave. A false result follows either a shown
        /// reply without "Sucesso!" or an exception logged to the console.
        /// </summary>
        public async Task<bool> UpdateNFeCabChave(string StringJson)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "uNFeCabChave" },
                       { "StringJson", StringJson },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "NFe/NFe.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // The result depends only on the reply text, so a reply that merely mentions
                    // "Sucesso!" inside a longer message still returns true.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }

                    MessageBox.Show(responseString, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Uploads an XML document with its header id and issue date to AuxNFe/ByteA_XML.php.
        /// Unlike the methods above, the fields go as a JSON body. Failure is reported only by the
        /// false result, with no message box.
        /// </summary>
        public async Task<bool> InsertXMLSaida(string xml, string Id_NFe, string dataEmisao)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "iXMLSaida" },
                       { "xml", xml },
                       { "Id_NFe", Id_NFe },
                       { "dataEmisao", dataEmisao },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    // Newtonsoft serializes the field dictionary into a flat JSON object of string
                    // keys and values, escaping the XML text as a JSON string.
                    var stringPayload = JsonConvert.SerializeObject(values);

                    // The body is sent as UTF-8 with the application/json media type, so the
                    // server has to read the raw body instead of form fields.
                    var content = new StringContent(stringPayload, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/ByteA_XML.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // Same "Sucesso!" substring test as the form-based methods.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }

                    // A reply without the marker returns false at once, with nothing shown or
                    // logged.
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Same as InsertXMLSaida but under operation iXMLCancelamento. Both post to the same
        /// address and differ only in the Operacao value.
        /// </summary>
        public async Task<bool> InsertXMLCancelamento(string xml, string Id_NFe, string dataEmisao)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "iXMLCancelamento" },
                       { "xml", xml },
                       { "Id_NFe", Id_NFe },
                       { "dataEmisao", dataEmisao },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var stringPayload = JsonConvert.SerializeObject(values);

                    var content = new StringContent(stringPayload, Encoding.UTF8, "application/json");

                    // Shares the address with the other XML methods; the JSON Operacao field is
                    // what tells the requests apart.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/ByteA_XML.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sends a correction XML for the record with the given id as a JSON body under
        /// uXMLCartaCorrecao. The parameters come in the order id then xml, the reverse of the
        /// insert methods. Result rules match InsertXMLSaida.
        /// </summary>
        public async Task<bool> UpdateXMLCartaCorrecao(string id, string xml)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Unlike the insert methods, no date field is sent; only the id, the XML and
                    // myCNPJ go with the operation.
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "uXMLCartaCorrecao" },
                       { "id", id },
                       { "xml", xml },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var stringPayload = JsonConvert.SerializeObject(values);

                    var content = new StringContent(stringPayload, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/ByteA_XML.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }

                    // A reply without the marker is a silent false, as in the other XML uploads.
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Reads the correction event rows for one document id. Each row becomes a
        /// classNumCartaCorrecao holding carta_nseqevento and id_lote as ints.
        /// </summary>
        public async Task<List<classNumCartaCorrecao>> SelectCartaNumEvento(string id_nfe)
        {
            List<classNumCartaCorrecao> ListNumCartaCorrecao = new List<classNumCartaCorrecao>();
            RootNumCartaCorrecao root;

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sCartaNumEvento" },
                       { "id_nfe", id_nfe },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "NFe/NFe.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Uses the same array-to-rows wrapping as ListaNFeCab, so the reply must be a
                    // bare JSON array for deserialization to succeed.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = JsonConvert.DeserializeObject<RootNumCartaCorrecao>(StringJson);
                    foreach (var c in root.rows)
                    {
                        // Both values are converted without an empty check, unlike the guarded
                        // fields in ListaNFeCab. A missing value yields whatever Aux.StringToInt
                        // returns for it.
                        ListNumCartaCorrecao.Add(new classNumCartaCorrecao(
                            Aux.StringToInt(c.carta_nseqevento),
                            Aux.StringToInt(c.id_lote)
                            ));
                    }

                }
            }
            catch (Exception ex)
            {
                // On failure the list keeps the rows added so far, often none, and no exception
                // reaches the caller.
                Console.WriteLine(ex.ToString());
            }
            return ListNumCartaCorrecao;
        }

        /// <summary>
        /// Asks the server for a document's QR code text and returns it cleaned, or an empty string
        /// on any error. The caller cannot tell an error from an empty reply, since both give "".
        /// </summary>
        public async Task<string> QRCode(string IdNfe)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sQRCode" },
                       { "IdNfe", IdNfe },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "NFe/NFe.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // Any reply containing the uppercase text "ERRO" anywhere is treated as a
                    // failure and mapped to an empty string.
                    if (responseString.Contains("ERRO"))
                    {
                        return "";
                    }

                    // Tabs and Environment.NewLine sequences are removed throughout the text, then
                    // the ends are trimmed. A value with inner line breaks therefore comes back
                    // joined onto one line.
                    return responseString.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // Reached only after an exception; it returns the same empty string as an ERRO reply.
            return "";
        }
    }
}
