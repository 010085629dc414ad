/*
 * Wraps one PHP endpoint, Pedido/OrcamentoPedido.php under the configured service URL, in async
 * methods that each POST a form with an "Operacao" code, the operation's own parameters and the
 * company CNPJ with formatting removed. Query methods wrap the returned JSON array in a {"rows":
 * ...} object so Newtonsoft.Json can fill a Root type, then map each row into a view-model object,
 * substituting defaults for empty optional fields. Command methods report success only when the
 * response text contains "Sucesso!", and scalar queries parse the stripped body as a number. Each
 * method catches its own exceptions and returns an empty or partial collection, zero, null or
 * false instead of throwing, so callers cannot tell a failed request from an empty result. Every
 * call creates and disposes its own HttpClient; the state the methods share is the Aux helper and
 * the static SharedVariables.apps settings (service URL and CNPJ).
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Diagnostics;
using EvreVik.Email;
using System.Windows.Media.Imaging;
using System.Windows;

namespace EvreVik.ViewModel
{
    /// <summary>
    /// Each public method is one independent round trip to the same endpoint, so the methods can be
    /// called in any order; only the Operacao value and the extra form fields differ between them.
    /// </summary>
    public class classWebOrcamentoPedido
    {
        //Variaveis 
        private App app = Application.Current as App;
        /// <summary>
        /// Used by every method to strip formatting from myCNPJ before sending it and to convert
        /// the server's string fields into int, decimal, DateTime and bool values.
        /// </summary>
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Created with each instance of this class; inside the two order-list methods a local
        /// string also named email shadows this field.
        /// </summary>
        private EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Fetches the orders matching a date range, company name filter and search type by sending
        /// operation sOrcamentoPedido; the four strings are sent as given, so their format is
        /// whatever the server accepts. Returns one classOrcamentoPedido per returned row, in the
        /// server's order.
        /// </summary>
        public async Task<ObservableCollection<classOrcamentoPedido>> ListaOrcamentoPedido(string DataINI, string DataFIM, string RazaoSocial, string TipoBusca)
        {
            // Created before the try so it is returned even on failure: empty if the request or
            // parsing fails, partial if a row conversion throws midway through the loop.
            ObservableCollection<classOrcamentoPedido> ListOrcamentoPedido = new ObservableCollection<classOrcamentoPedido>();
           
            RootOrcamentoPedido root;
            try
            {
                // A new HttpClient per call, disposed when the using block ends, whether the
                // method returns normally or throws.
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","sOrcamentoPedido"},
                        {"DataINI",DataINI},
                        {"DataFIM",DataFIM},
                        {"RazaoSocial",RazaoSocial},
                        {"TipoBusca",TipoBusca},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    // Encodes the dictionary as application/x-www-form-urlencoded, so names and
                    // dates containing spaces, slashes or accented letters are percent-encoded for
                    // the PHP side.
                    var content = new FormUrlEncodedContent(values);

                    // The HTTP status code is not checked; whatever body comes back, including an
                    // error page, goes on to parsing, and invalid JSON then throws into the catch
                    // below.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The server returns a bare JSON array, and RootOrcamentoPedido expects it
                    // under a rows property. For example, a body [{"id_pedido":"7"}] followed by
                    // CRLF becomes {"rows":[{"id_pedido":"7"}]}. An empty body becomes {"rows":},
                    // which is invalid JSON, so the deserializer throws and the method returns an
                    // empty list.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootOrcamentoPedido>(StringJson);

                    // A literal null body yields rows == null, so this foreach throws and is
                    // caught, again returning an empty list.
                    foreach (RowOrcamentoPedido c in root.rows)
                    {
                        // Defaults used when an optional field arrives null or empty: empty
                        // strings for text, 0 for ids and counts, and -1 for tipo_frete.
                        string ped_obs = "";
                        string desc_prazo = "";
                        string fase_pcp = "";
                        string num_oc_cliente = "";
                        int id_transp = 0;
                        int tipo_frete = -1;
                        int fracionamento = 0;
                        int dias_atrazo = 0;
                        int id_email = 0;
                        int id_prazo_pag = 0;
                        string finalizacao_op = "";
                        string fone = "";
                        string email = "";

                        // Each optional field is copied or converted only when non-empty, so the
                        // Aux converters never receive null or "" for these fields; finalizacao_op
                        // is turned into a display string by FormatDataToString.
                        if (!string.IsNullOrEmpty(c.ped_obs)) ped_obs = c.ped_obs;
                        if (!string.IsNullOrEmpty(c.id_transp)) id_transp = Aux.StringToInt(c.id_transp);
                        if (!string.IsNullOrEmpty(c.finalizacao_op)) finalizacao_op = Aux.FormatDataToString(c.finalizacao_op);
                        if (!string.IsNullOrEmpty(c.tipo_frete)) tipo_frete = Aux.StringToInt(c.tipo_frete);
                        if (!string.IsNullOrEmpty(c.fracionamento)) fracionamento = Aux.StringToInt(c.fracionamento);
                        if (!string.IsNullOrEmpty(c.id_prazo_pag)) id_prazo_pag = Aux.StringToInt(c.id_prazo_pag);
                        if (!string.IsNullOrEmpty(c.desc_prazo)) desc_prazo = c.desc_prazo;
                        if (!string.IsNullOrEmpty(c.fone)) fone = c.fone;
                        if (!string.IsNullOrEmpty(c.dias_atrazo)) dias_atrazo = Aux.StringToInt(c.dias_atrazo);
                        if (!string.IsNullOrEmpty(c.id_email)) id_email = Aux.StringToInt(c.id_email);
                        if (!string.IsNullOrEmpty(c.email)) email = c.email;
                        if (!string.IsNullOrEmpty(c.fase_pcp)) fase_pcp = c.fase_pcp;
                        if (!string.IsNullOrEmpty(c.num_oc_cliente)) num_oc_cliente = c.num_oc_cliente;

                        // Arguments are positional and must follow classOrcamentoPedido's
                        // constructor order exactly. Fields such as id_pedido, id_clifor,
                        // data_pedido, vlr_tot_ped and the boolean flags are converted without an
                        // empty check, so what they become for empty input depends on Aux.
                        ListOrcamentoPedido.Add(new classOrcamentoPedido(
                            Aux.StringToInt(c.id_pedido),
                            Aux.StringToInt(c.id_clifor),
                            c.cnpj_cpf,
                            c.razaosocial,
                            fone,
                            Aux.ConverterParaData(c.data_pedido),
                            id_prazo_pag,
                            desc_prazo,
                            c.fase_pedido,
                            Aux.ConverterParaDecimal(c.vlr_tot_ped),
                            Aux.StringToInt(c.tipo_frete),
                            Aux.StringToInt(c.id_user),
                            ped_obs,
                            finalizacao_op,
                            id_transp,
                            Aux.ConvertToBoolean(c.orcamento_conf),
                            fracionamento,
                            dias_atrazo,
                            Aux.ConvertToBoolean(c.cancelado),
                            Aux.ConvertToBoolean(c.libera_producao),
                            id_email,
                            email,
                            c.tipo,
                            fase_pcp,
                            num_oc_cliente,
                            c.uf,
                            Aux.StringToInt(c.id_representante)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console; the caller receives whatever rows were
                // collected before the exception.
                Console.WriteLine(ex.ToString());
            }
            return ListOrcamentoPedido;
        }


        /// <summary>
        /// Loads a single order by id through operation sOrcamentoPedidoID. Request, response
        /// wrapping and row mapping are the same as in ListaOrcamentoPedido, and it still returns a
        /// collection, so callers take the first element and must handle an empty collection when
        /// the id is not found or the call fails.
        /// </summary>
        public async Task<ObservableCollection<classOrcamentoPedido>> ListaOrcamentoPedidoID(string id_pedido)
        {
            // Returned as-is on failure, so an empty collection here also means the request
            // failed.
            ObservableCollection<classOrcamentoPedido> ListOrcamentoPedido = new ObservableCollection<classOrcamentoPedido>();

            RootOrcamentoPedido root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","sOrcamentoPedidoID"},
                        {"id_pedido",id_pedido},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Same wrapping into {"rows": ...} as the other list queries; an empty body
                    // again ends in the catch with no rows.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootOrcamentoPedido>(StringJson);

                    // This loop duplicates the mapping in ListaOrcamentoPedido; a change to the
                    // fields or constructor arguments there has to be repeated here to keep both
                    // screens consistent.
                    foreach (RowOrcamentoPedido c in root.rows)
                    {
                        string ped_obs = "";
                        string desc_prazo = "";
                        string fase_pcp = "";
                        string num_oc_cliente = "";
                        int id_transp = 0;
                        int tipo_frete = -1;
                        int fracionamento = 0;
                        int dias_atrazo = 0;
                        int id_email = 0;
                        int id_prazo_pag = 0;
                        string finalizacao_op = "";
                        string fone = "";
                        string email = "";

                        // Same empty checks and defaults as in ListaOrcamentoPedido, including -1
                        // for tipo_frete.
                        if (!string.IsNullOrEmpty(c.ped_obs)) ped_obs = c.ped_obs;
                        if (!string.IsNullOrEmpty(c.id_transp)) id_transp = Aux.StringToInt(c.id_transp);
                        if (!string.IsNullOrEmpty(c.finalizacao_op)) finalizacao_op = Aux.FormatDataToString(c.finalizacao_op);
                        if (!string.IsNullOrEmpty(c.tipo_frete)) tipo_frete = Aux.StringToInt(c.tipo_frete);
                        if (!string.IsNullOrEmpty(c.fracionamento)) fracionamento = Aux.StringToInt(c.fracionamento);
                        if (!string.IsNullOrEmpty(c.id_prazo_pag)) id_prazo_pag = Aux.StringToInt(c.id_prazo_pag);
                        if (!string.IsNullOrEmpty(c.desc_prazo)) desc_prazo = c.desc_prazo;
                        if (!string.IsNullOrEmpty(c.fone)) fone = c.fone;
                        if (!string.IsNullOrEmpty(c.dias_atrazo)) dias_atrazo = Aux.StringToInt(c.dias_atrazo);
                        if (!string.IsNullOrEmpty(c.id_email)) id_email = Aux.StringToInt(c.id_email);
                        if (!string.IsNullOrEmpty(c.email)) email = c.email;
                        if (!string.IsNullOrEmpty(c.fase_pcp)) fase_pcp = c.fase_pcp;
                        if (!string.IsNullOrEmpty(c.num_oc_cliente)) num_oc_cliente = c.num_oc_cliente;

                        // Constructor arguments in the same order as the list method above.
                        ListOrcamentoPedido.Add(new classOrcamentoPedido(
                            Aux.StringToInt(c.id_pedido),
                            Aux.StringToInt(c.id_clifor),
                            c.cnpj_cpf,
                            c.razaosocial,
                            fone,
                            Aux.ConverterParaData(c.data_pedido),
                            id_prazo_pag,
                            desc_prazo,
                            c.fase_pedido,
                            Aux.ConverterParaDecimal(c.vlr_tot_ped),
                            Aux.StringToInt(c.tipo_frete),
                            Aux.StringToInt(c.id_user),
                            ped_obs,
                            finalizacao_op,
                            id_transp,
                            Aux.ConvertToBoolean(c.orcamento_conf),
                            fracionamento,
                            dias_atrazo,
                            Aux.ConvertToBoolean(c.cancelado),
                            Aux.ConvertToBoolean(c.libera_producao),
                            id_email,
                            email,
                            c.tipo,
                            fase_pcp,
                            num_oc_cliente,
                            c.uf,
                            Aux.StringToInt(c.id_representante)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go only to the console.
                Console.WriteLine(ex.ToString());
            }
            return ListOrcamentoPedido;
        }

        /// <summary>
        /// Loads the item lines of an order through operation sProdOrcamentoPedido, sending both
        /// Id_pedido and id. Each row becomes a classPedidoProdCliente with a placeholder image.
        /// Unlike the other methods, a failure is shown to the user in a message box instead of
        /// being logged to the console.
        /// </summary>
        public async Task<ObservableCollection<classPedidoProdCliente>> ListaPedidoProduto(string Id_pedido, string id)
        {
            ObservableCollection<classPedidoProdCliente> ListPedidoProduto = new ObservableCollection<classPedidoProdCliente>();
            // Times the whole request, parsing and mapping; it is stopped after the try/catch, so
            // failed calls are timed too.
            Stopwatch watch = new Stopwatch();
            RootPedidoProdCliente root;
            try
            {
                watch.Start();
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","sProdOrcamentoPedido"},
                        {"Id_pedido",Id_pedido},
                        {"id",id},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The body is wrapped under rows for RootPedidoProdCliente; an empty body
                    // makes invalid JSON and shows the exception text in the message box.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootPedidoProdCliente>(StringJson);

                    foreach (RowPedidoProdCliente c in root.rows)
                    {
                        // Display defaults for optional fields; aliq_ipi starts as the string "0".
                        string data_entrega = "";
                        string cod_fornecedor = "";
                        string obs_produto = "";
                        string aliq_ipi = "0";
                        
                        // The delivery date is converted and formatted with ToShortDateString, so
                        // its text follows the current culture's short date pattern; an empty
                        // server value stays "".
                        if (!string.IsNullOrEmpty(c.data_entrega)) data_entrega = Aux.ConverterParaData(c.data_entrega).ToShortDateString();
                        // The server's cod_cliente value fills the local named cod_fornecedor,
                        // which is what the constructor receives.
                        if (!string.IsNullOrEmpty(c.cod_cliente)) cod_fornecedor = c.cod_cliente;
                        if (!string.IsNullOrEmpty(c.obs_produto)) obs_produto = c.obs_produto;
                        // aliq_ipi stays a string. "NT" becomes "0", any other non-empty value
                        // passes through unchanged, and empty keeps the "0" default, so "12.5"
                        // stays "12.5".
                        if (!string.IsNullOrEmpty(c.aliq_ipi))
                        {
                            if (c.aliq_ipi.Equals("NT")) aliq_ipi = "0";
                            else aliq_ipi = c.aliq_ipi;
                        }
                        BitmapImage imgProd = null;

                        // Every row gets its own BitmapImage of semfoto.png from the Icons
                        // assembly's ImagensComum folder, loaded through a component URI; no
                        // product photo is fetched from the server.
                        if (imgProd == null)
                        {
                            imgProd = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        }

                        // Positional constructor arguments. When cancelado_pedido is true, both
                        // fase and fase_pcp_prod are replaced by "4", so every item of a cancelled
                        // order carries that value whatever the server sent. num_nfe_entrada is
                        // cast from int to uint; in the default unchecked context a negative value
                        // such as -1 becomes 4294967295.
                        ListPedidoProduto.Add(new classPedidoProdCliente("F", imgProd,
                            Aux.StringToInt(c.id),
                            Aux.StringToInt(c.id_pedido),
                            Aux.StringToInt(c.id_prod),
                            Aux.ConvertToBoolean(c.cancelado_pedido) ? "4" : c.fase,
                            Aux.ConvertToBoolean(c.cancelado_pedido) ? "4" : c.fase_pcp_prod,
                            cod_fornecedor,
                            c.codigo,
                            c.descricao,
                            Aux.ConverterParaDecimal(c.qtd),
                            Aux.ConverterParaDecimal(c.usar_estoque),
                            Aux.ConverterParaDecimal(c.produzir),
                            Aux.ConverterParaDecimal(c.em_estoq),
                            c.unid_uso,
                            0, //estoque_fiscal
                            Aux.ConverterParaDecimal(c.vlr_unit),
                            Aux.ConverterParaDecimal(c.vlr_desc),
                            Aux.ConverterParaDecimal(c.vlr_total),
                            Aux.ConverterParaDecimal(c.qtd_entregue),
                            data_entrega,
                            Aux.ConvertToBoolean(c.cancelado_pedido),
                            Aux.ConvertToBoolean(c.cancelado_ordem),
                            aliq_ipi,
                            Aux.StringToInt(c.ax_padrao),
                            Aux.ConverterParaDecimal(c.qtd_produzida),
                            Aux.ConvertToBoolean(c.controlar_estoque),
                            obs_produto,
                            Aux.StringToInt(c.id_tipo_servico),
                            Aux.ConvertToBoolean(c.producao_auxiliar),
                            Aux.StringToInt(c.id_prod_pai),
                            Aux.ConvertToBoolean(c.aux_verificado),
                            Aux.ConverterParaDecimal(c.prc_desc_promo),
                            Aux.StringToInt(c.num_item_cli),
                            0, //peso_bruto_total
                            Aux.StringToInt(c.id_nfe_entrada),
                            (uint)Aux.StringToInt(c.num_nfe_entrada),
                            c.TipoDesconto));
                        // Cleared after the item is added, so the next row builds a new image.
                        imgProd = null;
                    }
                }                
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is shown to the user; rows added
                // before the failure are still returned.
                System.Windows.MessageBox.Show(ex.ToString());
            }
            watch.Stop();
            // Elapsed milliseconds for the request and mapping, read after the watch is stopped.
            var responseTimeForRequest = watch.ElapsedMilliseconds;
            return ListPedidoProduto;
        }
        
        /// <summary>
        /// Asks the server for a maximum id with operation sMaxId and returns it as an int. Returns
        /// 0 both for an empty body and on any failure, so callers cannot tell "no records" from an
        /// error.
        /// </summary>
        public async Task<int> SelectMaxID()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","sMaxId"},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Only tabs and the platform newline are removed and there is no Trim. For
                    // example "42" followed by CRLF becomes "42" and returns 42, while a body of
                    // only spaces is not empty, so Convert.ToInt32 throws and the method returns
                    // 0.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    // An empty body means no value, so it is treated as "0" instead of letting
                    // Convert.ToInt32 throw.
                    if (string.IsNullOrEmpty(StringJson)) StringJson = "0";
                    // Non-numeric text, such as a PHP warning or a decimal like "12.5", makes
                    // Convert.ToInt32 throw, and the catch below turns that into 0.
                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Fetches the data needed to insert a product for a client through operation
        /// sProdutoInsert. Returns the deserialized RootProdutoInsert without mapping it, or null
        /// on any failure, including an empty body, so callers must check for null before reading
        /// rows.
        /// </summary>
        public async Task<RootProdutoInsert> SelectProdutoInsert(string id_clifor, string Id_Produto)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","sProdutoInsert"},
                        {"id_clifor",id_clifor},
                        {"Id_Produto",Id_Produto},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Same {"rows": ...} wrapping as the list queries, matching the rows property
                    // of RootProdutoInsert.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    RootProdutoInsert root = JsonConvert.DeserializeObject<RootProdutoInsert>(StringJson);

                    return root;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Sends an already-serialized JSON payload for a client's product, with the caller's Tipo
        /// used as the Operacao code, so the same method serves whichever insert or update
        /// operation the caller names. True only when the reply text contains "Sucesso!".
        /// </summary>
        public async Task<bool> InsertUpdateProdutoCliente(string Tipo, string StringJson)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao",Tipo},
                        {"StringJson",StringJson},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    // Contains is an ordinal, case-sensitive match anywhere in the body, so
                    // "sucesso!" does not count, while a longer message that includes "Sucesso!"
                    // does, whatever the HTTP status.
                    if(responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch(Exception ex)
            {
                // Network or read failures are logged and reported as false, the same result as a
                // server refusal.
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Same protocol as SelectMaxID, using operation sMaxIdProd. An empty body gives 0, and
        /// non-numeric text or a failure also gives 0.
        /// </summary>
        public async Task<int> SelectMaxIDProd()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","sMaxIdProd"},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Tabs and newlines are removed but there is no Trim, so surrounding spaces
                    // are left for Convert.ToInt32 to handle.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    if (string.IsNullOrEmpty(StringJson)) StringJson = "0";
                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        
        /// <summary>
        /// Order-level counterpart of InsertUpdateProdutoCliente: Tipo selects the server
        /// operation, StringJson carries the caller's serialized order, and success is detected by
        /// "Sucesso!" in the reply.
        /// </summary>
        public async Task<bool> InsertUpdatePedidoCliente(string Tipo, string StringJson)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao",Tipo},
                        {"StringJson",StringJson},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if(responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Asks for an order total with operation sTotalPedido and converts the body through
        /// Aux.ConverterParaDecimal. An empty body is turned into "0" first; 0 is also returned on
        /// failure, so a zero total and an error look the same.
        /// </summary>
        public async Task<decimal> SelectTotalPedido(string id_pedido)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","sTotalPedido"},
                        {"id_pedido",id_pedido},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    if (string.IsNullOrEmpty(StringJson)) StringJson = "0";
                    // Decimal parsing, including which decimal separator is expected, is left to
                    // Aux.ConverterParaDecimal.
                    return Aux.ConverterParaDecimal(StringJson);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Deletes a single product line, identified by its id rather than by the order id, through
        /// operation dProdCliente; true only when the reply contains "Sucesso!".
        /// </summary>
        public async Task<bool> DeletarProdutoCliente(string id)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","dProdCliente"},
                        {"id",id},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if(responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sends operation uSetaComoVenda for an order id; which fields change is decided by the
        /// server, and the result is true only on a "Sucesso!" reply.
        /// </summary>
        public async Task<bool> SetaComoVenda(string id_pedido)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","uSetaComoVenda"},
                        {"id_pedido",id_pedido},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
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
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }


        /// <summary>
        /// Cancels a whole order with operation uCancelarPedido. Item-level cancellation goes
        /// through CancelarItemPedido instead.
        /// </summary>
        public async Task<bool> CancelarPedido(string id_pedido)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","uCancelarPedido"},
                        {"id_pedido",id_pedido},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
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
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }


        /// <summary>
        /// Sends operation uSolicitaProducao for the order; false covers both a server refusal and
        /// a failed request.
        /// </summary>
        public async Task<bool> SolicitaProducao(string id_pedido)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","uSolicitaProducao"},
                        {"id_pedido",id_pedido},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if(responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }


        /// <summary>
        /// Deletes an order by id through operation dPedidoCliente. Deleting a single item uses
        /// DeletarProdutoCliente with the item id.
        /// </summary>
        public async Task<bool> DeletaPedidoCliente(string id_pedido)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","dPedidoCliente"},
                        {"id_pedido",id_pedido},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if(responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sends operation uEmDigitacao with only the order id; TrocaDeFase sends the same
        /// operation with an added Fase field.
        /// </summary>
        public async Task<bool> ColocarEmDigitacaoProduto(string id_pedido)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","uEmDigitacao"},
                        {"id_pedido",id_pedido},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if(responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sends the same uEmDigitacao operation as ColocarEmDigitacaoProduto plus a Fase field, so
        /// the two requests differ only in that field and the server's handling of Fase determines
        /// the resulting phase.
        /// </summary>
        public async Task<bool> TrocaDeFase(string id_pedido, string Fase)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Dictionary order does not matter to a form post; the PHP side reads each
                    // field by name.
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","uEmDigitacao"},
                        {"Fase",Fase},
                        {"id_pedido",id_pedido},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if(responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sends operation uConfirmacao for the order id; true only when the reply contains
        /// "Sucesso!".
        /// </summary>
        public async Task<bool> AguardandoConfimacao(string id_pedido)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","uConfirmacao"},
                        {"id_pedido",id_pedido},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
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
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Cancels a single order item, identified by its item id, through operation cItemPedido;
        /// the same "Sucesso!" check decides the result.
        /// </summary>
        public async Task<bool> CancelarItemPedido(string id)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","cItemPedido"},
                        {"id",id},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if(responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }


        /// <summary>
        /// Checks whether a client's purchase order number is already in use by sending operation
        /// sOrdemClienteJaExiste, and returns the id_pedido of each matching order. An empty list
        /// means either no match or a failed request, for example an empty body producing invalid
        /// JSON.
        /// </summary>
        public async Task<List<int>> VerificaSeOrdemClienteJaExiste(string id_clifor, string num_oc_cliente)
        {
            List<int> ListClienteJaExiste = new List<int>();

            RootOrdemClienteJaExiste root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao","sOrdemClienteJaExiste"},
                        {"id_clifor",id_clifor},
                        {"num_oc_cliente",num_oc_cliente},
                        {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Pedido/OrcamentoPedido.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The server's array is wrapped under rows, as in the other list queries, to
                    // fit RootOrdemClienteJaExiste.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootOrdemClienteJaExiste>(StringJson);

                    foreach (RowOrdemClienteJaExiste c in root.rows)
                    {
                        // Only the order ids are kept; callers can test Count > 0 to detect a
                        // duplicate and show the ids found.
                        ListClienteJaExiste.Add(Aux.StringToInt(c.id_pedido));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListClienteJaExiste;
        }
    }
}
