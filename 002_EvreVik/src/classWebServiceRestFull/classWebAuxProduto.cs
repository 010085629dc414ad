/*
 * Downloads one product photo from the web service and returns its bytes. Unlike the other
 * lookups, it posts the parameters as a JSON body and expects base64 text back. It has no catch,
 * so network and decoding exceptions reach the caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebAuxProduto
    {
        App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        public async Task<byte[]> SelectFotoProduto(string Id_Produto)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                        {
                            { "Operacao", "sFotoProd"},
                            { "Id_Produto", Id_Produto},
                            { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                        };
                string stringPayload = JsonConvert.SerializeObject(values);
                StringContent content = new StringContent(stringPayload, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Imagens.php", content);
                string responseString = await response.Content.ReadAsStringAsync();
                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                // A reply that is not valid base64, such as an error message, makes
                // FromBase64String throw FormatException.
                return Convert.FromBase64String(responseString);
            }
        }
    }
}
