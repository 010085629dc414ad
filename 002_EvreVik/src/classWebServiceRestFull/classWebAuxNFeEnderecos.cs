/*
 * Loads the addresses linked to an id_nfe and tipo from the web service as classEndEntrega
 * objects. ListaEndEntrega posts both values as a form, together with the operation code and the
 * unformatted CNPJ. It wraps the JSON array reply under rows so that it deserializes into
 * RootEndEntrega, then maps each row field by field. Errors are only logged to the console, and
 * the caller receives whatever was added before the failure. An empty collection can therefore
 * mean either that there are no addresses or that the call failed.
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
    public class classWebAuxNFeEnderecos
    {
        App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        EnviaEmailSSL email = new EnviaEmailSSL();
        public async Task<ObservableCollection<classEndEntrega>> ListaEndEntrega(string id_nfe, string tipo)
        {
            ObservableCollection<classEndEntrega> ListEndEntrega = new ObservableCollection<classEndEntrega>();

            try
            {
                RootEndEntrega root;

                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "sEndEntrega"},
                            { "id_nfe", id_nfe},
                            { "tipo", tipo},
                            { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                        };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/Enderecos.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Wrapping turns the bare array reply into {"rows":[...]}, the shape
                    // RootEndEntrega expects. A reply of null gives null rows, so the foreach
                    // below throws, and the catch absorbs that exception.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootEndEntrega>(StringJson);

                    foreach (var c in root.rows)
                    {
                        string complemento = "";
                        // Only complemento is defaulted to an empty string; the other text fields
                        // pass through as received, including null.
                        if (!string.IsNullOrEmpty(c.complemento)) complemento = c.complemento;

                        // id and id_nfe arrive as strings and go through Aux.StringToInt, unlike
                        // the other fields.
                        ListEndEntrega.Add(new classEndEntrega(Aux.StringToInt(c.id),
                                                               Aux.StringToInt(c.id_nfe),
                                                               c.cnpj_cpf,
                                                               c.logradouro,
                                                               c.numero,
                                                               complemento,
                                                               c.bairro,
                                                               c.c_municipio,
                                                               c.x_municipio,
                                                               c.uf));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListEndEntrega;
        }
    }
}
