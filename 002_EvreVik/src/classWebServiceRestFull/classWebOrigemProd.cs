/*
 * Fetches product origin records by posting a form with an operation code and a CNPJ value to a
 * web service. The returned JSON array is wrapped in an object, deserialized into Rootobject, and
 * each row becomes a classOrigemProd. Any exception is written to the console, and whatever list
 * was built so far is returned.
 */
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebOrigemProd
    {

        public async Task<ObservableCollection<classOrigemProd>> ListaOrigemProd()
        {

            ObservableCollection<classOrigemProd> ListOrigemProd = new ObservableCollection<classOrigemProd>();


            Rootobject root;


            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sOrigem" },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    HttpResponseMessage response = await client.PostAsync($"{SharedVariables.apps.UrlWebService}Produto/OrigemProduto.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                        
                    // The service replies with a bare array, so it is wrapped as {"rows": ...} to
                    // map onto Rootobject.rows. Tabs and Environment.NewLine sequences are removed
                    // first.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    // A null root or rows throws here, which the catch below handles, leaving the
                    // list empty.
                    foreach (var c in root.rows)
                    {
                        ListOrigemProd.Add(new classOrigemProd(Aux.StringToInt(c.id_codigo), c.descricao, c.explicacao));
                    };
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // On failure this holds only the rows added before the exception.
            return ListOrigemProd;
        }



        private App app = Application.Current as App;
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();


        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// Property names must match the JSON keys exactly, because no mapping attributes are used.
        /// </summary>
        public class Row
        {
            public string id_codigo { get; set; }
            public string descricao { get; set; }
            public string explicacao { get; set; }
        }
    }
}
