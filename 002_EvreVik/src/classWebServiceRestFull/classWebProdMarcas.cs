/*
 * Loads the product brand list and the highest brand id from Produto/Marcas.php. Both methods post
 * a form-encoded "Operacao" plus the unformatted CNPJ using their own HttpClient. ListaMarcas
 * wraps the returned array as {"rows": ...}, deserializes it into the nested Rootobject and Row
 * types, and builds one classMarca per row. Any failure is written to the console, and the method
 * returns the brands read so far or 0.
 */
using EvreVik.ViewModel;
using Newtonsoft.Json;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebProdMarcas
    {
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// Each brand row has only a string id and a name.
        /// </summary>
        public class Row
        {
            public string id { get; set; }
            public string marca { get; set; }
        }

        App app = System.Windows.Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        public async Task<ObservableCollection<classMarca>> ListaMarcas()
        {
            ObservableCollection<classMarca> ListMarcas = new ObservableCollection<classMarca>();            
            Rootobject root;
            try
            {
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    var values = new Dictionary<string, string>  {
                       { "Operacao", "sMarcas" },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new System.Net.Http.FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Marcas.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                                        
                    // The bare array reply is wrapped so that it deserializes into
                    // Rootobject.rows.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);


                    foreach (var c in root.rows)
                    {
                        // Here Convert.ToInt32 is used instead of Aux.StringToInt. A null id
                        // becomes 0, while text such as "abc" throws and ends the loop through the
                        // catch, keeping the brands added before it.
                        ListMarcas.Add(new classMarca(Convert.ToInt32(c.id), c.marca));
                    }
                }
            }
            catch (Exception ex)            
            {
                System.Console.WriteLine(ex.ToString());
            }
            return ListMarcas;
        }

        /// <summary>
        /// Same pattern as the other max-id reads. An empty reply gives 0, and a failure is logged
        /// and also gives 0.
        /// </summary>
        public async Task<int> SelectMaxID()
        {
            try
            {
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    var values = new Dictionary<string, string>  {
                       { "Operacao", "sMaxId" },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content =new System.Net.Http.FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Marcas.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // After removing tabs and CR-LF the body must be a bare integer, such as "12",
                    // for the conversion below to succeed.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    if (string.IsNullOrEmpty(StringJson)) StringJson = "0";
                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {

                System.Console.WriteLine(ex.ToString());
            }
            return 0;
        }




    }
}
