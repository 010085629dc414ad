/*
 * Posts a form-encoded request to the shared web-service base URL and turns the JSON array it
 * returns into an ObservableCollection of classAlmoxarifado. The nested Rootobject and Row classes
 * serve only as the deserialization target for that reply. Failures are printed to the console and
 * never thrown, so the caller always receives a collection, which may be empty or only partly
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ViewModel;
using EvreVik.Email;
using Newtonsoft.Json;

namespace EvreVik.classWebServiceRestFull {
    public class classWebAlmoxarifados {
        private App app = System.Windows.Application.Current as App;
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        //metodo Assinc para Listar Almoxarifados
        public async Task<ObservableCollection<classAlmoxarifado>> ListaEstoque() {

            ObservableCollection<classAlmoxarifado> ListEstoque = new ObservableCollection<classAlmoxarifado>();

            Rootobject root;
            try {

                using (HttpClient client = new HttpClient()) {

                    // Operacao selects the server action, and myCNPJ scopes it to the company held
                    // in SharedVariables.apps.
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sAlmoxarifados" },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                    };

                    FormUrlEncodedContent content = new FormUrlEncodedContent(values);

                    HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Almoxarifados.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();

                    // Wraps the array as {"rows":[...]} to match Rootobject. An empty body gives
                    // {"rows":}, which fails to parse and ends in the catch with an empty list.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    // permi_alterar maps "F" in either case to false and every other value,
                    // including an empty string, to true. A null value makes ToUpper throw, which
                    // leaves only the rows already added.
                    foreach (Row x in root.rows) {
                        ListEstoque.Add(new classAlmoxarifado(
                            Aux.StringToInt(x.id_ax),
                            x.descricao,
                            x.permi_alterar.ToUpper().Equals("F") ? false : true
                        ));

                    }
                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }
            return ListEstoque;
        }

        #region classe Auxiliar   
        public class Rootobject {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// All fields arrive as strings, and id_ax is converted through Aux.StringToInt. Json.NET
        /// matches these property names to the JSON keys without regard to case.
        /// </summary>
        public class Row {
            public string id_ax { get; set; }
            public string descricao { get; set; }
            public string permi_alterar { get; set; }
        }


        #endregion
    }
}
