/*
 * Downloads two pieces of tax-table data over HTTP, using a new HttpClient for each call: a
 * version string cut out of a small JSON body, and the SQL script for one state. Both methods
 * catch every exception, print it to the console and return an empty string, so a caller cannot
 * tell a failure from an empty answer.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace EvreVik.classWebServiceRestFull {
    public class ClassBuscaIBPTAccept {

        public async Task<string> BuscaVersao() {
            try {
                using (HttpClient client = new HttpClient()) {
                    HttpResponseMessage response = await client.GetAsync("http://tabelas-ibpt.example:8080/IBPT/versao.json");
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Strips the JSON by text replacement rather than parsing it, so {"versao":
                    // "X"} becomes X. The key is removed only when it is written with exactly one
                    // space after the colon.
                    StringJson = StringJson.Replace("{", "").Replace("}", "").Replace("\"versao\": \"", "").Replace("\"", "").Replace("\n", "").Trim();
                    return StringJson;
                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }
            return "";
        }

        public async Task<string> BuscaAtualizacao(string Estado) {
            try {
                using (HttpClient client = new HttpClient()) {
                    // Estado is inserted into the file name exactly as given.
                    HttpResponseMessage response = await client.GetAsync("http://tabelas-ibpt.example:8080/IBPT/IBPT" + Estado + ".sql");
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }
            return "";
        }
    }
}
