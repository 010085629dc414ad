/*
 * Wraps the representative operations of the Clifor/Representante.php endpoint as async calls.
 * Each method builds a form-encoded POST whose Operacao field picks the server action and whose
 * myCNPJ field carries SharedVariables.apps.myCNPJ after Aux.SemFormatacao; the URL base comes
 * from SharedVariables.apps.UrlWebService. The two list reads wrap the returned JSON array as
 * {"rows":...}, deserialize it and map each string field through the Aux converters into
 * view-model objects, swallowing any failure. The update treats any reply containing "Sucesso!" as
 * success and shows any other reply in a message box, while the insert returns the number the
 * server replies with, or 0.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebRepresentante
    {
        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Holds the conversions used by every method here: turning the service's string fields
        /// into int, decimal and similar values, and preparing the CNPJ sent with each request.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        private EnviaEmailSSL email = new EnviaEmailSSL();

        /// <summary>
        /// Asks for operation sClientes filtered by id_representante and returns one
        /// classClienteRepresentante per row. Any network, parse or conversion error is printed to
        /// the console, and whatever the collection holds at that point is returned, so callers get
        /// an empty or partial list rather than an exception.
        /// </summary>
        public async Task<ObservableCollection<classClienteRepresentante>> ListaClienteRepresentante(string id_representante)
        {
            // Created before the try block so it can still be returned when the request or parsing
            // fails.
            ObservableCollection<classClienteRepresentante> ListClienteRepresentante = new ObservableCollection<classClienteRepresentante>();
            RootClienteRepresentante root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sClientes" },
                       { "id_representante", id_representante },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Representante.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The server replies with a bare JSON array; wrapping it gives the root type a
                    // rows property to fill. Tabs and Environment.NewLine pairs are removed and
                    // the ends trimmed first, so "[\t{...}]\r\n" becomes {"rows":[{...}]}. An
                    // empty reply gives {"rows":}, which fails to parse and lands in the catch.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootClienteRepresentante>(StringJson);

                    // If the reply was the literal null, rows is null, the foreach throws, and the
                    // catch returns an empty list.
                    foreach (var c in root.rows)
                    {
                        // Ids go through Aux.StringToInt and comissao through
                        // Aux.ConverterParaDecimal; cnpj_cpf and razaosocial are passed on as
                        // received.
                        ListClienteRepresentante.Add(new classClienteRepresentante(
                                                Aux.StringToInt(c.id),
                                                Aux.StringToInt(c.id_representante),
                                                Aux.StringToInt(c.id_clifor),
                                                c.cnpj_cpf,
                                                c.razaosocial,
                                                Aux.ConverterParaDecimal(c.comissao)
                                             ));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListClienteRepresentante;
        }

        /// <summary>
        /// Same request-and-map pattern with operation sRepre, filtered by both id_clifor and
        /// id_representante. Each row becomes a classRepresentanteDoCliente, with the due-day and
        /// closing-day fields converted to int.
        /// </summary>
        public async Task<ObservableCollection<classRepresentanteDoCliente>> RepresentanteDoCliente(string id_clifor, string id_representante)
        {
            ObservableCollection<classRepresentanteDoCliente> ListRepresentanteDoCliente = new ObservableCollection<classRepresentanteDoCliente>();
            RootRepresentanteDoCliente root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sRepre" },
                       { "id_clifor", id_clifor },
                       { "id_representante", id_representante },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Representante.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootRepresentanteDoCliente>(StringJson);

                    foreach (var c in root.rows)
                    {
                        ListRepresentanteDoCliente.Add(new classRepresentanteDoCliente(
                                                Aux.StringToInt(c.id),
                                                c.razaosocial,
                                                Aux.ConverterParaDecimal(c.comissao),
                                                Aux.StringToInt(c.repre_dia_vcto),
                                                Aux.StringToInt(c.repre_dia_fechamento)
                                             ));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListRepresentanteDoCliente;
        }

        /// <summary>
        /// Sends uCliente with the row id and the commission text unchanged, so the commission must
        /// already be in a format the server accepts. There is no try/catch, so a network failure
        /// reaches the caller as an exception.
        /// </summary>
        public async Task<bool> UpdateClienteRepresentante(int id, string comissao)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "uCliente" },
                    { "id", id.ToString() }, 
                    { "comissao", comissao },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Representante.php", content);
                string responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                // Success is a substring test. Any other reply is shown to the user in a warning
                // box and reported as false.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    System.Windows.MessageBox.Show(responseString, "SSL - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends iCliente and reads the reply as an integer. 0 stands for every failure: a reply
        /// containing "ERRO", an empty reply, a non-numeric reply (its FormatException is caught)
        /// or a network error.
        /// </summary>
        public async Task<int> InsertClienteRepresentante(int id_representante, int id_clifor, string comissao)
        {
            try 
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "iCliente" },
                       { "id_representante", id_representante.ToString() },
                       { "id_clifor", id_clifor.ToString() },
                       { "comissao", comissao },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Representante.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();

                    // Example: a reply of "\t42\r\n" becomes "42", and the method returns 42.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                    if (StringJson.Contains("ERRO"))
                        return 0;

                    // Convert.ToInt32 throws on an empty string, so an empty body is turned into
                    // "0" to return 0 directly.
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
        
    }
}
