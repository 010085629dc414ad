/*
 * Client for two service endpoints. Servicos/ServicosCliente.php handles the services tied to a
 * client: listing them, create or update through a caller-chosen operation, deletion and reading
 * the highest id. Servicos/NFsAtividades.php handles searching municipal activity codes and
 * setting their preferencial flag. Each method creates its own HttpClient and posts a form-encoded
 * body whose Operacao field picks the server action, always including myCNPJ after
 * Aux.SemFormatacao. The reads swallow errors and return an empty or partial list or 0, while the
 * write calls let exceptions reach the caller and return true only when the reply contains
 * "Sucesso!". The nested Rootobject and Row classes give the JSON shape for the client-service
 * list.
 */
using EvreVik.Email;
using EvreVik.NFSe;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebServicos
    {
        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Converts the reply's string fields into typed values and prepares the CNPJ sent with
        /// every request.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Posts sServicoCliente for one id_clifor and maps each row to a classServicosCliente.
        /// Errors are printed and end with the list built so far.
        /// </summary>
        public async Task<ObservableCollection<classServicosCliente>> ListaServicosCliente(string id_clifor)
        {
            ObservableCollection<classServicosCliente> ListServicosCliente = new ObservableCollection<classServicosCliente>();
            Rootobject root;
            
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sServicoCliente" },
                       { "id_clifor", id_clifor },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Servicos/ServicosCliente.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Wraps the bare array as {"rows":...}. Unlike the other classes, this method
                    // does not trim the reply, but the JSON parser ignores whitespace around the
                    // array.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // id, id_clifor, id_servico, cod_servico, lei and codcidade become ints.
                        // alicota_iss, valor_servico and valor_desconto become decimals, while
                        // descricao, uf and unidade pass through.
                        ListServicosCliente.Add(new classServicosCliente(
                                                Aux.StringToInt(c.id),
                                                Aux.StringToInt(c.id_clifor),
                                                Aux.StringToInt(c.id_servico),
                                                Aux.StringToInt(c.cod_servico),
                                                Aux.StringToInt(c.lei),
                                                c.descricao,
                                                Aux.StringToInt(c.codcidade),
                                                c.uf,
                                                Aux.ConverterParaDecimal(c.alicota_iss),
                                                Aux.ConverterParaDecimal(c.valor_servico),
                                                Aux.ConverterParaDecimal(c.valor_desconto),
                                                c.unidade
                                             ));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListServicosCliente;
        }

        /// <summary>
        /// Searches activity codes with sAtividadeNFs using Pesquisa and ID as given, and maps each
        /// row to a classCodigosServicos.
        /// </summary>
        public async Task<ObservableCollection<classCodigosServicos>> ListaCodigosServicos(string Pesquisa, string ID)
        {
            ObservableCollection<classCodigosServicos> ListCodigosServicos = new ObservableCollection<classCodigosServicos>();
            RootobjectAtividades root;
            
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sAtividadeNFs" },
                       { "Pesquisa", Pesquisa },
                       { "ID", ID },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Servicos/NFsAtividades.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootobjectAtividades>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // An empty or missing lei becomes 0, and only non-empty values are
                        // converted.
                        int lei = 0;
                        if (!String.IsNullOrEmpty(c.lei))
                            lei = Aux.StringToInt(c.lei);

                        // The two flags are false only for "F" in either case: "f" gives false,
                        // and "T" or "" give true. A null situacao or preferencial makes ToUpper
                        // throw, which ends the loop in the catch with the rows added so far.
                        ListCodigosServicos.Add(new classCodigosServicos(
                                                Aux.StringToInt(c.id),
                                                Aux.StringToInt(c.cod_atv_municipio),
                                                lei,
                                                c.descricao,
                                                Aux.ConverterParaDecimal(c.alicota),
                                                Aux.StringToInt(c.cod_ibge),
                                                (c.situacao.ToUpper().Equals("F") ? 0 : 1) == 1,
                                                (c.preferencial.ToUpper().Equals("F") ? 0 : 1) == 1
                                             ));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListCodigosServicos;
        }

        /// <summary>
        /// Tipo is sent as Operacao as is, so the caller picks the server action; StringJSon
        /// travels as one form field holding already-serialized JSON. Failures throw to the caller,
        /// and any reply without "Sucesso!" returns false with no message to the user.
        /// </summary>
        public async Task<bool> CrudServicoCliente(string Tipo, string StringJSon)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", Tipo },
                    { "StringJSon", StringJSon },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Servicos/ServicosCliente.php", content);

                string responseString = await response.Content.ReadAsStringAsync();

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
        /// Reads the highest service id with sMaxId. An empty reply, a non-numeric reply or a
        /// network error all give 0.
        /// </summary>
        public async Task<int> SelectMaxID()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sMaxId" },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Servicos/ServicosCliente.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Example: "\t17\r\n" becomes "17", and the method returns 17. Convert.ToInt32
                    // also accepts leading and trailing spaces.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");

                    // Convert.ToInt32 throws on an empty string, so an empty body is mapped to "0"
                    // first.
                    if (string.IsNullOrEmpty(StringJson))
                        StringJson = "0";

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
        /// Sends dServicoCliente with the given id. Exceptions reach the caller, and the result is
        /// true only for a reply containing "Sucesso!".
        /// </summary>
        public async Task<bool> DeleteServicoCliente(string ID)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "dServicoCliente" },
                    { "id", ID },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Servicos/ServicosCliente.php", content);

                string responseString = await response.Content.ReadAsStringAsync();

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
        /// Posts uSetPreferencial to NFsAtividades.php, the activity-code endpoint rather than
        /// ServicosCliente.php. Valor and ID are forwarded as given, and success is again the
        /// "Sucesso!" substring test.
        /// </summary>
        public async Task<bool> SetaPreferencial(string Valor, string ID)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "uSetPreferencial" },
                    { "valor", Valor },
                    { "id", ID },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Servicos/NFsAtividades.php", content);

                string responseString = await response.Content.ReadAsStringAsync();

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

        #region servicos

        /// <summary>
        /// Target of the {"rows":[...]} text built in ListaServicosCliente. Json.NET fills rows
        /// from the JSON array, matching property names to keys without regard to case by default.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// One client-service row with every field kept as a string exactly as the server sent it.
        /// ListaServicosCliente converts the fields with Aux when it builds each
        /// classServicosCliente.
        /// </summary>
        public class Row
        {
            public string id { get; set; }
            public string id_clifor { get; set; }
            public string id_servico { get; set; }
            public string cod_servico { get; set; }
            public string lei { get; set; }
            public string descricao { get; set; }
            public string codcidade { get; set; }
            public string uf { get; set; }
            public string alicota_iss { get; set; }
            public string valor_servico { get; set; }
            public string valor_desconto { get; set; }
            public string unidade { get; set; }
        }
        #endregion
    }
}
