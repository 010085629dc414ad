/*
 * Reads and writes purchase-order data through a remote PHP endpoint. Every method posts a
 * form-encoded request to the same script under SharedVariables.apps.UrlWebService, and the
 * Operacao field selects the server action. Each request also carries myCNPJ, the shared CNPJ
 * after Aux.SemFormatacao. List methods wrap the returned JSON array in a rows object, deserialize
 * it and map each row into a view-model object, filling defaults for empty optional fields, while
 * scalar methods parse a plain-text number from the reply. Every exception is printed to the
 * console and swallowed, so callers get an empty or partial collection, or zero, when anything
 * fails.
 */
using System;

using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    /// <summary>
    /// The methods share only the Aux helper; each one creates, uses and disposes its own
    /// HttpClient for a single request.
    /// </summary>
    public class classWebOrdemCompra
    {
        /// <summary>
        /// The as cast leaves this null when the current application object is not of type App,
        /// instead of throwing.
        /// </summary>
        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Conversion helper used by every method for integers, decimals, dates, booleans and the
        /// unformatted CNPJ.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Sends operation sOrdemCompra with the four filter strings passed through unchanged for
        /// the server to interpret, and returns one classOrdemCompra per row of the reply, in reply
        /// order.
        /// </summary>
        public async Task<ObservableCollection<classOrdemCompra>> ListaOrdemCompra(string DataINI, string DataFIM, string RazaoSocial, string TipoBusca)
        {
            ObservableCollection<classOrdemCompra> ListOrdemCompra = new ObservableCollection<classOrdemCompra>();
            RootOrdemCompra root;

            try
            {
                using (var client = new HttpClient())
                {
                    // FormUrlEncodedContent encodes these pairs as a standard form body; the
                    // server reads them as POST fields.
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sOrdemCompra" },
                       { "DataINI", DataINI },
                       { "DataFIM", DataFIM },
                       { "RazaoSocial", RazaoSocial },
                       { "TipoBusca", TipoBusca },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    // The status code is not inspected, so the body is read even for an error
                    // response; a body that is not a JSON array then fails in deserialization and
                    // ends in the catch.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemCompra/OrdemCompra.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    // The reply is a bare JSON array, so it is wrapped to fit the rows property of
                    // the root type: [{"id_ordem":"7"}] becomes {"rows":[{"id_ordem":"7"}]}. An
                    // empty reply becomes {"rows":}, which is invalid JSON, so it throws and the
                    // method returns an empty collection. Only tabs and the exact
                    // Environment.NewLine sequence are removed, including any inside text values.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    // A reply of null gives a null rows, and the foreach below then throws a
                    // NullReferenceException that the catch absorbs.
                    root = JsonConvert.DeserializeObject<RootOrdemCompra>(StringJson);

                    // If a row throws during mapping, the rows already added stay in the
                    // collection, and that partial collection is returned.
                    foreach (var c in root.rows)
                    {
                        // Optional text fields fall back to an empty string, so the constructor
                        // never receives null for them.
                        string obs = "";
                        if (!string.IsNullOrEmpty(c.ped_obs)) obs = c.ped_obs;

                        int transp = 0;
                        if(!string.IsNullOrEmpty(c.id_transp)) transp = Aux.StringToInt(c.id_transp);

                        string data_entrega = "";
                        // ToShortDateString formats with the current culture, so the text depends
                        // on machine settings; an absent date stays an empty string rather than a
                        // default date.
                        if (!string.IsNullOrEmpty(c.data_entrega)) data_entrega = Aux.ConverterParaData(c.data_entrega).ToShortDateString();

                        // Starts at -1 rather than 0, so a missing freight type stays distinct
                        // from a real value of 0.
                        int tipo_frete = -1;
                        if(!string.IsNullOrEmpty(c.tipo_frete)) tipo_frete = Aux.StringToInt(c.tipo_frete);

                        int fracionamento = 0;
                        if (!string.IsNullOrEmpty(c.fracionamento)) fracionamento = Aux.StringToInt(c.fracionamento);

                        string desc_prazo = "";
                        if (!string.IsNullOrEmpty(c.desc_prazo)) desc_prazo = c.desc_prazo;

                        string fone = "";
                        if (!string.IsNullOrEmpty(c.fone)) fone = c.fone;

                        // Missing numeric fields such as delay days and email id default to 0.
                        int dias_atrazo = 0;
                        if (!string.IsNullOrEmpty(c.dias_atrazo)) dias_atrazo = Aux.StringToInt(c.dias_atrazo);

                        int id_email = 0;
                        if (!string.IsNullOrEmpty(c.id_email)) id_email = Aux.StringToInt(c.id_email);

                        string email = "";
                        if (!string.IsNullOrEmpty(c.email)) email = c.email;

                        // Arguments are positional and must follow the classOrdemCompra
                        // constructor order. The unlabelled trailing arguments are delay days, the
                        // cancelled flag, email id, email and expected delivery date. Fields
                        // without an emptiness check go straight to the Aux converters. fase makes
                        // a round trip through an integer and back to text.
                        ListOrdemCompra.Add(new classOrdemCompra(
                            Aux.StringToInt(c.id_ordem), //Id Ordem
                            Aux.StringToInt(c.id_clifor), //Id Clifor
                            c.cnpj_cpf, //cnpj_cpf
                            c.razaosocial, //razaosocial
                            fone, //fone
                            Aux.ConverterParaData(c.data_pedido), //data_pedido
                            Aux.StringToInt(c.id_prazo_pag), //Id_prazo_pagamento
                            desc_prazo, //desc_prazo
                            Aux.StringToInt(c.fase).ToString(), //fase
                            Aux.ConverterParaDecimal(c.vlr_tot_ped), //Total
                            tipo_frete, //Id_tipo_frete
                            Aux.StringToInt(c.id_user), //Id_usuario
                            obs,  //OBS
                            data_entrega, //Data de entrega
                            transp, //Id Transportadora
                            fracionamento, //Fracionamento
                            dias_atrazo,
                            Aux.ConvertToBoolean(c.cancelada),
                            id_email,
                            email,
                            Aux.ConverterParaData(c.data_prev_entrega)
                            ));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; the caller cannot tell a failed request
                // from a search with no results.
                Console.WriteLine(ex.ToString());
            }

            // Reached both after success and after a caught exception, returning whatever rows
            // were added before any failure.
            return ListOrdemCompra;
        }

        /// <summary>
        /// Same request and mapping as ListaOrdemCompra, but with operation sOrdemCompraID and a
        /// single id_ordem field. Every row returned is mapped, so the collection holds more than
        /// one item if the server sends several. The mapping is duplicated, so a change to one copy
        /// must be repeated in the other.
        /// </summary>
        public async Task<ObservableCollection<classOrdemCompra>> ListaOrdemCompraID(string id_ordem)
        {
            ObservableCollection<classOrdemCompra> ListOrdemCompra = new ObservableCollection<classOrdemCompra>();
            RootOrdemCompra root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sOrdemCompraID" },
                       { "id_ordem", id_ordem },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemCompra/OrdemCompra.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Wraps the bare array in a rows object exactly as in ListaOrdemCompra, with
                    // the same failure on an empty reply.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootOrdemCompra>(StringJson);

                    foreach (var c in root.rows)
                    {
                        string obs = "";
                        if (!string.IsNullOrEmpty(c.ped_obs)) obs = c.ped_obs;

                        int transp = 0;
                        if(!string.IsNullOrEmpty(c.id_transp)) transp = Aux.StringToInt(c.id_transp);

                        string data_entrega = "";
                        if (!string.IsNullOrEmpty(c.data_entrega)) data_entrega = Aux.ConverterParaData(c.data_entrega).ToShortDateString();

                        string email = "";
                        if (!string.IsNullOrEmpty(c.email)) email = c.email;

                        // -1 again marks a missing freight type, keeping this mapping identical to
                        // the list version.
                        int tipo_frete = -1;
                        if (!string.IsNullOrEmpty(c.tipo_frete)) tipo_frete = Aux.StringToInt(c.tipo_frete);

                        int fracionamento = 0;
                        if (!string.IsNullOrEmpty(c.fracionamento)) fracionamento = Aux.StringToInt(c.fracionamento);

                        string desc_prazo = "";
                        if (!string.IsNullOrEmpty(c.desc_prazo)) desc_prazo = c.desc_prazo;

                        string fone = "";
                        if (!string.IsNullOrEmpty(c.fone)) fone = c.fone;

                        int dias_atrazo = 0;
                        if (!string.IsNullOrEmpty(c.dias_atrazo)) dias_atrazo = Aux.StringToInt(c.dias_atrazo);

                        int id_email = 0;
                        if (!string.IsNullOrEmpty(c.id_email)) id_email = Aux.StringToInt(c.id_email);

                        // Positional arguments in the same order as in ListaOrdemCompra.
                        ListOrdemCompra.Add(new classOrdemCompra(
                            Aux.StringToInt(c.id_ordem), //Id Ordem
                            Aux.StringToInt(c.id_clifor), //Id Clifor
                            c.cnpj_cpf, //cnpj_cpf
                            c.razaosocial, //razaosocial
                            fone, //fone
                            Aux.ConverterParaData(c.data_pedido), //data_pedido
                            Aux.StringToInt(c.id_prazo_pag), //Id_prazo_pagamento
                            desc_prazo, //desc_prazo
                            Aux.StringToInt(c.fase).ToString(), //fase
                            Aux.ConverterParaDecimal(c.vlr_tot_ped), //Total
                            tipo_frete, //Id_tipo_frete
                            Aux.StringToInt(c.id_user), //Id_usuario
                            obs,  //OBS
                            data_entrega, //Data de entrega
                            transp, //Id Transportadora
                            fracionamento, //Fracionamento
                            dias_atrazo,
                            Aux.ConvertToBoolean(c.cancelada),
                            id_email,
                            email,
                            Aux.ConverterParaData(c.data_prev_entrega)
                            ));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are swallowed here as well, returning an empty or partial collection.
                Console.WriteLine(ex.ToString());
            }

            return ListOrdemCompra;
        }

        /// <summary>
        /// Fetches the product lines of one order with operation sOrdemProduto, returning one
        /// classOrdemProduto per row.
        /// </summary>
        public async Task<ObservableCollection<classOrdemProduto>> ListaOrdemProduto(string Id_pedido)
        {
            ObservableCollection<classOrdemProduto> ListOrdemProduto = new ObservableCollection<classOrdemProduto>();
            RootOrdemProduto root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                       {
                           { "Operacao", "sOrdemProduto" },
                           { "Id_pedido", Id_pedido },
                           { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemCompra/OrdemCompra.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Same array wrapping as the order queries; an empty reply ends in the catch
                    // with an empty result.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootOrdemProduto>(StringJson);

                    foreach (var c in root.rows)
                    {
                        string data_entrega = "";
                        // Same culture-dependent short date text, or empty when the server sends
                        // no delivery date.
                        if (!string.IsNullOrEmpty(c.data_entrega)) data_entrega = Aux.ConverterParaData(c.data_entrega).ToShortDateString();
                        string cod_fornecedor = "";
                        if (!string.IsNullOrEmpty(c.cod_fornecedor)) cod_fornecedor = c.cod_fornecedor;
                        string num_ra = "";
                        if (!string.IsNullOrEmpty(c.num_ra)) num_ra = c.num_ra;
                        
                        // A line whose cancelado converts to true gets phase "5" whatever its own
                        // fase is; otherwise fase is passed through unchanged, so a row with
                        // cancelado "1" and fase "2" gets phase "5" only if ConvertToBoolean reads
                        // "1" as true. codigo, descricao, unid_compra, usuario and obs are passed
                        // as received and may be null.
                        ListOrdemProduto.Add(new classOrdemProduto(
                            Aux.StringToInt(c.id), //Id
                            Aux.StringToInt(c.id_ordem), //Id Ordem
                            Aux.StringToInt(c.id_prod), //Id Produto
                            (Aux.ConvertToBoolean(c.cancelado) ? "5" : c.fase), //Fase
                            cod_fornecedor, //CodFornecedor
                            c.codigo, //codigo
                            num_ra, //Num Ra
                            c.descricao, //descricao
                            Aux.ConverterParaDecimal(c.qtd), //Quantidade
                            c.unid_compra, //Unid Compra
                            Aux.ConverterParaDecimal(c.vlr_unit), //Valor Unitário
                            Aux.ConverterParaDecimal(c.vlr_desc), //Valor Desconto
                            Aux.ConverterParaDecimal(c.vlr_total), //Valor Total
                            Aux.ConverterParaDecimal(c.qtd_entregue), //Quantidade Entregue
                            data_entrega, //Data de entrega
                            Aux.ConvertToBoolean(c.cancelado), //Cancelada ou não
                            c.usuario, //Usuário
                            c.obs //obs
                            ));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and dropped, leaving any lines added so far.
                Console.WriteLine(ex.ToString());
            }

            return ListOrdemProduto;
        }

        /// <summary>
        /// Fetches supplier-specific purchase data for a product with operation sProdFornecedor and
        /// computes an expected delivery date for each row.
        /// </summary>
        public async Task<ObservableCollection<classAuxProdForn>> ListaProdFornecedor(string id_clifor, string id_prod)
        {
            ObservableCollection<classAuxProdForn> ListProdFornecedor = new ObservableCollection<classAuxProdForn>();
            RootAuxProdForn root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sProdFornecedor" },
                       { "id_clifor", id_clifor },
                       { "id_prod", id_prod },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemCompra/OrdemCompra.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootAuxProdForn>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // Each optional field starts at 0 or an empty string and is replaced only
                        // when the server sends a non-empty value.
                        Decimal qtd_min_compra = 0;
                        Decimal vlr_padrao_compra = 0;
                        int idClifor = 0;
                        int prazo_entrega = 0;
                        string cod_fornecedor = "";
                        string unid_compra = "";
                        string tipo_prazo = "";

                        // The default delivery date is today at midnight and is used when no
                        // lead-time unit is given or the unit is not recognized.
                        DateTime DataEntrega = DateTime.Now.Date;

                        if (!string.IsNullOrEmpty(c.id_clifor)) idClifor = Aux.StringToInt(c.id_clifor);
                        if (!string.IsNullOrEmpty(c.cod_fornecedor)) cod_fornecedor = c.cod_fornecedor;
                        if (!string.IsNullOrEmpty(c.qtd_min_compra)) qtd_min_compra = Aux.ConverterParaDecimal(c.qtd_min_compra);
                        if (!string.IsNullOrEmpty(c.unid_compra)) unid_compra = c.unid_compra;
                        if (!string.IsNullOrEmpty(c.vlr_padrao_compra)) vlr_padrao_compra = Aux.ConverterParaDecimal(c.vlr_padrao_compra);
                        if (!string.IsNullOrEmpty(c.tipo_prazo)) tipo_prazo = c.tipo_prazo;
                        if (!string.IsNullOrEmpty(c.prazo_entrega)) prazo_entrega = Aux.StringToInt(c.prazo_entrega);

                        // Lead time is counted from the current moment, so computed dates keep the
                        // time of day, unlike the midnight default. Example: prazo_entrega 2 with
                        // tipo_prazo "S" gives now plus 14 days. An empty prazo_entrega with "D"
                        // gives now plus 0 days.
                        if (!string.IsNullOrEmpty(tipo_prazo))
                        {
                            switch (tipo_prazo)
                            {
                                case "D": DataEntrega = DateTime.Now.AddDays(prazo_entrega); break;
                                case "S": DataEntrega = DateTime.Now.AddDays(prazo_entrega * 7); break;
                                // Months are counted as a fixed 30 days, not calendar months, so 2
                                // with "M" gives now plus 60 days.
                                case "M": DataEntrega = DateTime.Now.AddDays(prazo_entrega * 30); break; //30 dias
                            }
                        }

                        // The total is set to 0 here; only the unit price comes from the server's
                        // standard purchase value.
                        ListProdFornecedor.Add(new classAuxProdForn(
                            idClifor, //Id Cliente Fornecedor
                            Aux.StringToInt(c.id_prod), //Id Produto
                            c.codigo, //codigo
                            cod_fornecedor, //CodFornecedor
                            c.descricao, //descricao
                            qtd_min_compra, //QtdMinCompra
                            unid_compra, //UnidCompra
                            vlr_padrao_compra, //VlrUnit
                            0, //VlrTotal
                            prazo_entrega, //Prazo
                            tipo_prazo, //TipoPrazo
                            DataEntrega, //DataEntrega
                            Aux.ConvertToBoolean(c.forne_padrao) //forne_padrao
                        ));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListProdFornecedor;
        }

        /// <summary>
        /// Fetches a supplier's default order settings with operation sDadosFornecedor, returning
        /// one classDadosAuxFornecedor per row.
        /// </summary>
        public async Task<ObservableCollection<classDadosAuxFornecedor>> ListaAuxDadosFornecedor(string id_clifor)
        {
            ObservableCollection<classDadosAuxFornecedor> ListAuxDadosFornecedor = new ObservableCollection<classDadosAuxFornecedor>();
            RootAuxFornecedor root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sDadosFornecedor" },
                       { "id_clifor", id_clifor },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemCompra/OrdemCompra.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Same array wrapping and empty-reply behaviour as the other list queries.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootAuxFornecedor>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // Only the email id is checked for emptiness; the other ids go straight to
                        // StringToInt.
                        int id_email = 0;
                        if (!string.IsNullOrEmpty(c.id_email)) id_email = Aux.StringToInt(c.id_email);

                        // Positional arguments: supplier id, payment term, default carrier,
                        // default freight payment and email id.
                        ListAuxDadosFornecedor.Add(new classDadosAuxFornecedor(
                            Aux.StringToInt(c.id_clifor), //Id Clifor
                            Aux.StringToInt(c.id_prazopagamento), //prazo de pagamento
                            Aux.StringToInt(c.transportadorpadrao), //Transportador Padrao
                            Aux.StringToInt(c.default_pagtofrete), //Default Pagto Frete
                            id_email
                        ));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListAuxDadosFornecedor;
        }

        /// <summary>
        /// Sends a caller-built JSON string as the StringJson form field with operation iProduto
        /// and returns the integer the server writes back.
        /// </summary>
        public async Task<int> InsertProduto(string StringJson)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "iProduto" },
                       { "StringJson", StringJson },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemCompra/OrdemCompra.php", content);

                    string responseString = await response.Content.ReadAsStringAsync();
                    // The reply is plain text, not JSON, so no wrapping is done; only tabs and
                    // Environment.NewLine sequences are removed.
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                    
                    // A reply that is empty or only spaces becomes "0". The Trim affects only this
                    // check, so a reply with surrounding spaces reaches StringToInt with them.
                    if (string.IsNullOrEmpty(responseString.Trim())) responseString = "0";
                    return Aux.StringToInt(responseString);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // Returned after any exception, which looks the same to the caller as a server reply
            // of 0.
            return 0;
        }

        /// <summary>
        /// Same pattern as InsertProduto with operation iOrdem: posts the caller's JSON string and
        /// returns the server's integer reply, or 0 on an empty reply or failure.
        /// </summary>
        public async Task<int> InsertOrdem(string StringJson)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "iOrdem" },
                       { "StringJson", StringJson },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemCompra/OrdemCompra.php", content);

                    string responseString = await response.Content.ReadAsStringAsync();
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                    
                    if (string.IsNullOrEmpty(responseString.Trim())) responseString = "0";
                    // The parsed reply is returned from inside the using block, so the client is
                    // disposed after the value is computed.
                    return Aux.StringToInt(responseString);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Asks the server, with operation sOrdemDigitacao, about a supplier's orders and returns
        /// its integer reply. An empty reply and a failure both give 0.
        /// </summary>
        public async Task<int> VerificaSeTemOrdemEmDigitacao(string id_clifor)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sOrdemDigitacao" },
                       { "id_clifor", id_clifor },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemCompra/OrdemCompra.php", content);

                    string responseString = await response.Content.ReadAsStringAsync();
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                    
                    // Blank replies map to "0" here, as in the insert methods.
                    if (string.IsNullOrEmpty(responseString.Trim())) responseString = "0";
                    return Aux.StringToInt(responseString);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Sends operation SeJaTemProduto for an order and product and returns the reply parsed as
        /// a decimal. An empty reply or an exception gives 0.
        /// </summary>
        public async Task<Decimal> VerificaSeJaTemProduto(string id_ordem, string id_prod)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "SeJaTemProduto" },
                       { "id_ordem", id_ordem },
                       { "id_prod", id_prod },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemCompra/OrdemCompra.php", content);

                    string responseString = await response.Content.ReadAsStringAsync();
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                    
                    if (string.IsNullOrEmpty(responseString.Trim())) responseString = "0";
                    // Parsed with ConverterParaDecimal rather than StringToInt, so a fractional
                    // reply is not cut down to an integer by this method.
                    return Aux.ConverterParaDecimal(responseString);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Requests the order total with operation sTotalProd and returns it as a decimal,
        /// following the same empty-reply and error rules as VerificaSeJaTemProduto.
        /// </summary>
        public async Task<Decimal> SelectTotalProd(string id_ordem)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sTotalProd" },
                       { "id_ordem", id_ordem },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemCompra/OrdemCompra.php", content);

                    string responseString = await response.Content.ReadAsStringAsync();
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                    
                    if (string.IsNullOrEmpty(responseString.Trim())) responseString = "0";
                    return Aux.ConverterParaDecimal(responseString);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // A failed request yields 0, indistinguishable from an order whose total is 0.
            return 0;
        }
    }
}
