/*
 * Fetches one error-log entry from the web service. BuscaErro posts the sLogErros operation and
 * the company CNPJ to AuxGeral/LogErros.php. It wraps the returned JSON array so it fits
 * RootLogErros, returns the first row's text and stores that row's id in id_erro. Any failure is
 * written to the console and yields an empty string.
 */
using EvreVik.Email;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebLogErros
    {
        private App app = Application.Current as App;        
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>The id_erro of the row the last BuscaErro returned.</summary>
        public int id_erro = 0;

        /// <summary>
        /// Retorna o erro do log do web Service
        /// </summary>
        /// <returns></returns>
        public async Task<string> BuscaErro()
        {          
            

            RootLogErros root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                {
                   {"Operacao", "sLogErros"   },                  
                   {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/LogErros.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();


                    // The service answers with a bare array such as [{"id_erro":"7","erro":"x"}].
                    // Wrapping it as {"rows":[...]} lets it map onto RootLogErros.rows.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";                

                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootLogErros>(StringJson);


                    // Only the first row is read. With an empty array the method falls through to
                    // return "", and id_erro keeps its previous value.
                    foreach (var c in root.rows)
                    {                        
                        id_erro = Aux.StringToInt(c.id_erro);
                        return c.erro;
                    }
                }
            }
            catch (Exception ex)
            {
                // An empty body makes the wrapped text invalid JSON and also ends here. A "null"
                // body leaves rows null, so the loop above throws and ends here too.
                Console.WriteLine(ex.ToString());
            }

            return "";
        }
    }
    public class RootLogErros
    {
        public RowLogErros[] rows { get; set; }
    }

    public class RowLogErros
    {
        public string id_erro { get; set; }
        public string erro { get; set; }

    }
}
