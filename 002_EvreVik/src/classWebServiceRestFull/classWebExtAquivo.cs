/*
 * Reads and writes the file-extension list through Produto/ExtensaoArquivo.php, posting form
 * fields that include the unformatted company CNPJ. ListaExtensao wraps the returned JSON array as
 * {"rows": ...}, deserializes it into the nested Rootobject and Row types and yields
 * classExtArquivos items. InsertUpdateExtArqui passes its Tipo argument straight through as the
 * server's Operacao code.
 */
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebExtAquivo
    {
        App app = App.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Errors are caught and logged to the console, so callers receive an empty or partial list
        /// instead of an exception.
        /// </summary>
        public async Task<ObservableCollection<classExtArquivos>> ListaExtensao()
        {
            ObservableCollection<classExtArquivos> ListExtensao = new ObservableCollection<classExtArquivos>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sExtArqui"},
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };
                    FormUrlEncodedContent content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/ExtensaoArquivo.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // An empty reply becomes {"rows":}, which fails to parse and returns the empty
                    // list through the catch.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        ListExtensao.Add(new classExtArquivos(Aux.StringToInt(c.id), c.extensao));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListExtensao;
        }
        /// <summary>
        /// The caller picks the server operation through Tipo. The result is true only when the
        /// reply contains "Sucesso!". Exceptions are not caught here.
        /// </summary>
        public async Task<bool> InsertUpdateExtArqui(string Tipo, string Valor, string id)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", Tipo},
                    { "id", id},
                    { "Valor", Valor},
                    {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };
                FormUrlEncodedContent content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/ExtensaoArquivo.php", content);
                var responseString = await response.Content.ReadAsStringAsync();

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Deserialization target; its rows property matches the key that ListaExtensao wraps
        /// around the reply.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        public class Row
        {
            /// <summary>
            /// Kept as a string and converted with Aux.StringToInt during mapping.
            /// </summary>
            public string id { get; set; }
            public string extensao { get; set; }
        }
    }
}
