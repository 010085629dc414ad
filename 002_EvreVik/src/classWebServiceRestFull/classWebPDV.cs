/*
 * Wraps the point-of-sale operations of a remote web service. Each public async method posts a
 * form-encoded request to PDV/PDV.php under SharedVariables.apps.UrlWebService, naming the server
 * action in "Operacao" and also sending the unformatted company CNPJ as myCNPJ. Query methods read
 * the reply as a bare JSON array, wrap it into an object with a rows property, and deserialize it
 * with Newtonsoft.Json. They then map each row into a view-model object, converting text fields
 * through the shared classAuxiliarTelas helper. Insert methods send a JSON string built by the
 * caller and turn the text reply into an integer. Every method catches all exceptions, writes them
 * to the console and returns what it has so far: an empty or partial collection, 0, or "|".
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebPDV
    {
        App app = Application.Current as App;

        /// <summary>
        /// Supplies every conversion used here: SemFormatacao for the CNPJ, StringToInt,
        /// ConverterParaDecimal and ConverterParaData. Changing its parsing rules changes every
        /// mapped field in this class.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        EnviaEmailSSL email = new EnviaEmailSSL();
        #region PDV
        /// <summary>
        /// Fetches the registers linked to the given uid through the sInfoCaixa action. Returns one
        /// pdv_caixas per row, carrying the id and register number as ints plus the uid and
        /// description. The result is never null.
        /// </summary>
        public async Task<ObservableCollection<pdv_caixas>> BuscaInfoCaixa(string uid)
        {
            var ListNomeCaixas = new ObservableCollection<pdv_caixas>();
            RootPDVCAIXA root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // The server picks its action from Operacao. myCNPJ is stripped of formatting
                    // by Aux.SemFormatacao so the server receives only the bare number.
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sInfoCaixa" },
                       { "uid", uid },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    // The base URL and the path are joined as plain text, so UrlWebService has to
                    // end with "/" for the path to land in the right place.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "PDV/PDV.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    // The service answers with a bare JSON array such as [{"id":"1"}]. Wrapping it
                    // gives {"rows":[{"id":"1"}]}, which binds to the rows property of
                    // RootPDVCAIXA. Tabs and Environment.NewLine sequences are stripped first,
                    // including any that sit inside string values.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootPDVCAIXA>(StringJson);

                    // An empty reply becomes {"rows":}, which fails to parse. A literal null reply
                    // gives null rows, which makes the loop throw. Both cases end in the catch
                    // below with an empty list.
                    foreach (RowPDVCAIXA c in root.rows)
                    {
                        // A null or empty descricao is replaced by "", so pdv_caixas never
                        // receives null for the description.
                        string descricao = "";
                        if (!string.IsNullOrEmpty(c.descricao))
                            descricao = c.descricao;
                        ListNomeCaixas.Add(new pdv_caixas(Aux.StringToInt(c.id),
                                                          Aux.StringToInt(c.num_caixa),
                                                          c.uid_caixa,
                                                          descricao));

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception lands here, whether from the network, the JSON parser or a null
                // field. The method still returns the list, holding whatever rows were added
                // before the failure.
                Console.WriteLine(ex.ToString());
            }
            return ListNomeCaixas;
        }

        /// <summary>
        /// Loads the open and close records for an operator and register through the
        /// sAbreFechaCaixa action. Opening amount, sales, informed amount and difference become
        /// decimals. The posting date becomes a date, and the ids and day, month and year become
        /// ints. The same failure rule applies: an empty or partial list on error.
        /// </summary>
        public async Task<ObservableCollection<Abre_Fecha_cx>> ListaAbreFechaCaixa(string id_user_pdv, string id_caixa)
        {
            ObservableCollection<Abre_Fecha_cx> ListAbreFechaCaixa = new ObservableCollection<Abre_Fecha_cx>();
            RootAbreFechaCx root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sAbreFechaCaixa" },
                       { "id_user_pdv", id_user_pdv },
                       { "id_caixa", id_caixa },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "PDV/PDV.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootAbreFechaCx>(StringJson);

                    foreach (RowAbreFechaCx c in root.rows)
                    {
                        // tipo is trimmed, so padded values from the server compare equal to their
                        // short form. A data_lancamento longer than 20 characters is cut to its
                        // first 19 before conversion. For example, a 26-character value shaped
                        // like "yyyy-MM-dd HH:mm:ss.ffffff" keeps only "yyyy-MM-dd HH:mm:ss". A
                        // value of 20 or fewer characters is converted as it is.
                        ListAbreFechaCaixa.Add(new Abre_Fecha_cx(Aux.StringToInt(c.id),                                                                 
                                                                Aux.ConverterParaDecimal(c.vlr_abertura_caixa),
                                                                Aux.ConverterParaDecimal(c.vlr_venda),
                                                                Aux.ConverterParaDecimal(c.vlr_informado),
                                                                Aux.ConverterParaDecimal(c.dif_valor),
                                                                c.tipo.Trim(),
                                                                Aux.ConverterParaData(c.data_lancamento.Length> 20? c.data_lancamento.Substring(0,19) : c.data_lancamento),
                                                                Aux.StringToInt(c.id_user),
                                                                Aux.StringToInt(c.id_caixa),
                                                                Aux.StringToInt(c.dia),
                                                                Aux.StringToInt(c.mes),
                                                                Aux.StringToInt(c.ano)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListAbreFechaCaixa;
        }

        /*Operaçao de venda
         Gravação de CAB*/
        public async Task<int> GravarCab(string StringJSon)
        {
            // Sends the caller's JSON under the iCab action and returns the integer the service
            // prints. A blank reply and any exception both produce 0, so a caller cannot tell them
            // apart by the returned value.
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "iCab" },
                       { "StringJSon", StringJSon},
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    // FormUrlEncodedContent percent-encodes each value, so quotes, braces and
                    // ampersands in the JSON reach the server as one field.
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "PDV/PDV.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                    if (string.IsNullOrEmpty(responseString.Trim()))
                        responseString = "0";                    
                    // A reply of "\t125\r\n" is reduced to "125" before StringToInt. Any other
                    // text is left to that helper to interpret.
                    return Aux.StringToInt(responseString);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        /* TELA DE RECUPERAÇÃO E DIGITAR CPF PARA PDV
         * Lista pendencia de NFCe*/
        public async Task<ObservableCollection<classPDV_Pendencias>> ListaPendenciasNFCe(string OrcamentoOrCupom)
        {
            // Lists pending NFC-e records for the given OrcamentoOrCupom value through the
            // sPendencias action. Each row becomes a classPDV_Pendencias with its number, key,
            // emission date, recipient data, operator, total, cancellation flag, protocol,
            // justification and state code.
            ObservableCollection<classPDV_Pendencias> ListPendencias = new ObservableCollection<classPDV_Pendencias>();
            RootPendencias root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sPendencias" },
                       { "OrcamentoOrCupom",OrcamentoOrCupom},
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "PDV/PDV.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootPendencias>(StringJson);

                    foreach (RowPendencias c in root.rows)
                    {
                        // Six optional text fields default to "" when they are null or empty, so
                        // the constructor gets non-null strings for them. status and operador are
                        // passed through unchanged.
                        string dest_cnpj_cpf = "";
                        string chave_nfe = "";
                        string pdv_nome_cliente = "";
                        string xjust = "";
                        string nprot = "";
                        string dest_razao_social = "";
                        if (!string.IsNullOrEmpty(c.pdv_nome_cliente))
                            pdv_nome_cliente = c.pdv_nome_cliente;
                        if (!string.IsNullOrEmpty(c.dest_cnpj_cpf))
                            dest_cnpj_cpf = c.dest_cnpj_cpf;
                        if (!string.IsNullOrEmpty(c.chave_nfe))
                            chave_nfe = c.chave_nfe;
                        if (!string.IsNullOrEmpty(c.dest_razao_social))
                            dest_razao_social = c.dest_razao_social;
                        if (!string.IsNullOrEmpty(c.nprot))
                            nprot = c.nprot;
                        if (!string.IsNullOrEmpty(c.xjust))
                            xjust = c.xjust;
                        // num_nfce is parsed as an int and then cast to uint. Unless the project
                        // enables checked arithmetic, a negative value wraps, so -1 becomes
                        // 4294967295. The boolean argument is true only when status is exactly
                        // "C", and the comparison is case-sensitive.
                        ListPendencias.Add(new classPDV_Pendencias(Aux.StringToInt(c.id),
                                                                   c.status,
                                                                   (uint)Aux.StringToInt(c.num_nfce),
                                                                   chave_nfe,
                                                                   Aux.ConverterParaData(c.data_emissao),
                                                                   Aux.StringToInt(c.id_destinatario),
                                                                   dest_cnpj_cpf,
                                                                   dest_razao_social,
                                                                   pdv_nome_cliente,
                                                                   c.operador,
                                                                   Aux.ConverterParaDecimal(c.tot_vnf),
                                                                   c.status.Equals("C"),
                                                                   nprot,
                                                                   xjust,
                                                                   Aux.StringToInt(c.uf_ibge)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListPendencias;
        }


        // Buscar Pagamentos
        public async Task<ObservableCollection<Pagamentos>> ListaPagamentos(string id_nfe)
        {
            // Loads the payment installments of an NF-e id through the sPagamentos action. Each
            // row gets a readable method name from the code table in the switch, plus its number,
            // amount, due date and bank account id.
            var ListPagamentos = new ObservableCollection<Pagamentos>();
            RootPagamentos root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sPagamentos" },
                       { "id_nfe", id_nfe },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "PDV/PDV.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootPagamentos>(StringJson);

                    foreach (RowPagamentos c in root.rows)
                    {
                        // The switch matches on the trimmed code, but the untrimmed metodpag_nfe
                        // is stored in Pagamentos. So " 03" shows "Cartão de Crédito" while the
                        // code field keeps its space. Any code not listed, such as "06", leaves
                        // the name as "".
                        String menatp = "";
                        /*01=Dinheiro
                        02=Cheque
                        03=Cartão de Crédito
                        04=Cartão de Débito
                        05=Crédito Loja
                        10=Vale Alimentação
                        11=Vale Refeição
                        15=Boleto Bancário
                        99=Outros
                        */
                        switch (c.metodpag_nfe.Trim())
                        {
                            case "01":
                                menatp = "Dinheiro";
                                break;
                            case "02":
                                menatp = "Cheque";
                                break;
                            case "03":
                                menatp = "Cartão de Crédito";
                                break;
                            case "04":
                                menatp = "Cartão de Débito";
                                break;
                            case "05":
                                menatp = "Crédito Loja";
                                break;
                            case "10":
                                menatp = "Vale Alimentação";
                                break;
                            case "11":
                                menatp = "Vale Refeição";
                                break;
                            case "15":
                                menatp = "Boleto Bancário";
                                break;
                            case "99":
                                menatp = "Outros";
                                break;
                            default:
                                break;
                        }

                        ListPagamentos.Add(new Pagamentos(Aux.StringToInt(c.id),
                                                          c.ndup,
                                                          c.metodpag_nfe,
                                                          menatp,
                                                          Aux.ConverterParaDecimal(c.vdup),
                                                          Aux.ConverterParaData(c.data_vencimento),
                                                          Aux.StringToInt(c.id_banco_contas)));


                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListPagamentos;
        }
        // Buscar Pagamentos
        public async Task<ObservableCollection<Pagamentos>> ListaPagamentoCupom(string id_nfe)
        {
            // Uses the same request and mapping as ListaPagamentos, differing only in the
            // sPagamentosCupom action. Any change to the code table has to be repeated in both
            // switches to keep the names consistent.
            ObservableCollection<Pagamentos> ListPagamentos = new ObservableCollection<Pagamentos>();
            RootPagamentos root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sPagamentosCupom" },
                       { "id_nfe", id_nfe },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "PDV/PDV.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootPagamentos>(StringJson);

                    foreach (RowPagamentos c in root.rows)
                    {
                        // Matches on the trimmed code and stores the raw code, as in
                        // ListaPagamentos. Unlisted codes keep the name "".
                        String menatp = "";
                        /*01=Dinheiro
                        02=Cheque
                        03=Cartão de Crédito
                        04=Cartão de Débito
                        05=Crédito Loja
                        10=Vale Alimentação
                        11=Vale Refeição
                        15=Boleto Bancário
                        99=Outros
                        */
                        switch (c.metodpag_nfe.Trim())
                        {
                            case "01":
                                menatp = "Dinheiro";
                                break;
                            case "02":
                                menatp = "Cheque";
                                break;
                            case "03":
                                menatp = "Cartão de Crédito";
                                break;
                            case "04":
                                menatp = "Cartão de Débito";
                                break;
                            case "05":
                                menatp = "Crédito Loja";
                                break;
                            case "10":
                                menatp = "Vale Alimentação";
                                break;
                            case "11":
                                menatp = "Vale Refeição";
                                break;
                            case "15":
                                menatp = "Boleto Bancário";
                                break;
                            case "99":
                                menatp = "Outros";
                                break;
                            default:
                                break;
                        }

                        ListPagamentos.Add(new Pagamentos(Aux.StringToInt(c.id),
                                                          c.ndup,
                                                          c.metodpag_nfe,
                                                          menatp,
                                                          Aux.ConverterParaDecimal(c.vdup),
                                                          Aux.ConverterParaData(c.data_vencimento),
                                                          Aux.StringToInt(c.id_banco_contas)));


                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListPagamentos;
        }

        /// <summary>
        /// Posts the caller's JSON under the iPagamento action. The reply is handled exactly as in
        /// GravarCab: a blank reply or any failure returns 0.
        /// </summary>
        public async Task<int> InsertPagamento(string StringJSon)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "iPagamento" },
                       { "StringJSon", StringJSon },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "PDV/PDV.php", content);

                    string responseString = await response.Content.ReadAsStringAsync();
                    // Only tabs and Environment.NewLine are removed here. The blank check then
                    // trims, so a reply made of spaces still becomes "0".
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                    if (string.IsNullOrEmpty(responseString.Trim()))
                        responseString = "0";
                    return Aux.StringToInt(responseString);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }


        // Busca CNPJ de destinatário e Nome do cliente caso exista
        public async Task<string> BuscaCNPJeNome(string id_nfe)
        {
            // Returns the raw text of the sCNPJeNome reply, with tabs and newlines removed and
            // outer whitespace trimmed. A blank reply and any exception both yield "|", so the
            // result is never empty. This method does not split the text; any separation into
            // parts is left to the caller.
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sCNPJeNome" },
                       { "id_nfe", id_nfe },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "PDV/PDV.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                    if (string.IsNullOrEmpty(responseString))
                        responseString = "|";
                    return responseString;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return "|";
        }

        /// <summary>
        /// Fetches per-method totals for an opening id and register through the sSomaFechamento
        /// action. Each row becomes a pdvfechamento holding the payment method code and the amount
        /// paid as a decimal.
        /// </summary>
        public async Task<ObservableCollection<pdvfechamento>> ListaSomaFechamento(string id_abertura_cx, string id_caixa)
        {
            ObservableCollection<pdvfechamento> ListSomaFechamento = new ObservableCollection<pdvfechamento>();
            RootFechamento root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sSomaFechamento" },
                       { "id_abertura_cx", id_abertura_cx},
                       { "id_caixa", id_caixa },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "PDV/PDV.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootFechamento>(StringJson);

                    foreach (RowFechamento c in root.rows)
                    {
                        // The method code is passed exactly as received and not mapped to a name,
                        // unlike in ListaPagamentos. vpago goes through ConverterParaDecimal.
                        ListSomaFechamento.Add(new pdvfechamento(c.metodpag_nfe, Aux.ConverterParaDecimal(c.vpago)));
                      
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // Returns an empty collection when the server sends no rows or when any step above
            // failed.
            return ListSomaFechamento;
        }

        #endregion
    }
}
