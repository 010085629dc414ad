/*
 * Looks up a company record by CNPJ through a web API and deserializes the reply into
 * ClassJSonBuscaCNPJ.JSonDados. Any exception, including a network failure or JSON that does not
 * fit the type, is printed to the console and turns into a null result.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ViewModel;
using EvreVik.ViewModel;
using Newtonsoft.Json;

namespace EvreVik.classWebServiceRestFull {
    public class ClassWebApiBuscaCNPJ {
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        public async Task<ClassJSonBuscaCNPJ.JSonDados> ApiBuscaCNPJ(string CNPJ) {

            ClassJSonBuscaCNPJ.JSonDados root;
            try {

                using (HttpClient client = new HttpClient()) {

                    HttpResponseMessage response = await client.GetAsync("https://receitaws.com.br/v1/cnpj/" + Aux.SemFormatacao(CNPJ));
                    string StringJson = await response.Content.ReadAsStringAsync();

                    // The raw reply is wrapped as {"rows": ...} so that it fits the rows property
                    // of JSonDados, after tabs and Environment.NewLine sequences are removed.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<ClassJSonBuscaCNPJ.JSonDados>(StringJson);

                    return root;

                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }
            return null;
        }
    }
}
