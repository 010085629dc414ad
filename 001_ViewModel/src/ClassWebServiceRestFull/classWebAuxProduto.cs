namespace ViewModel.ClassWebServiceRestFull
{
    using SharedVariables;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class classWebAuxProduto
    {
        private ViewModel.classAuxiliarTelas Aux = new ViewModel.classAuxiliarTelas();




        /// <summary>
        /// Posts the product id and the unformatted company tax number as JSON and returns the
        /// decoded photo bytes.
        /// </summary>
        public async Task<byte[]> SelectFotoProduto(string Id_Produto)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sFotoProd" },
                        { "Id_Produto", Id_Produto },
                        { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ) }
                    };

                var stringPayload = Newtonsoft.Json.JsonConvert.SerializeObject(values);
                var content = new StringContent(stringPayload, System.Text.Encoding.UTF8, "application/json");

                var response = await client.PostAsync(apps.UrlWebService + "AuxGeral/Imagens.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
                // Tabs and line breaks are stripped so the body is one base64 string; an empty
                // body yields an empty array, and any other non-base64 text throws FormatException
                // to the caller.
                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                return Convert.FromBase64String(responseString);
            }
        }
    }
}
