/*
 * Searches EnqIPI records through AuxNFe/EnqIPI.php and converts the JSON reply into classEnqIPI
 * items. ListaEnqIPI posts the search text, CST and CNPJ, wraps the returned array so it binds to
 * Rootobject.rows, and maps each Row with an extra shortened, upper-case description.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;
using EvreVik.ViewModel;
using Newtonsoft.Json;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebEnqIPI
    {
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// These nested DTOs match the wrapped reply: Rootobject holds the array and Row holds one
        /// record, with every field kept as the string the server sends.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }
        public class Row
        {
            public string codigo { get; set; }
            public string grupo_cst { get; set; }
            public string descricao { get; set; }
        }

        /// <summary>
        /// Never throws. Any failure is written to the console and the list built so far is
        /// returned, which is empty if the request or parsing fails.
        /// </summary>
        public async Task<ObservableCollection<classEnqIPI>>
        ListaEnqIPI(string Pesquisa, string CST)
        {
            ObservableCollection<classEnqIPI> ListEnqIPI = new ObservableCollection<classEnqIPI>();
            Rootobject root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sEnqIPI" },
                        { "Pesquisa", Pesquisa },
                        { "CST", CST },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/EnqIPI.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The body is expected to be a bare JSON array, so [{...}] becomes
                    // {"rows":[{...}]}. An empty body produces invalid JSON and an exception.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        string desc_reduziada = "";

                        // Descriptions over 100 characters are cut to the first 100 plus "...", so
                        // a 130-character text becomes 103 characters. Only this shortened form is
                        // upper-cased; the full description is passed unchanged. A null descricao
                        // throws here and ends the loop.
                        if (c.descricao.Length > 100)
                            desc_reduziada = c.descricao.Substring(0, 100) + "...";
                        else
                            desc_reduziada = c.descricao;

                        ListEnqIPI.Add(new classEnqIPI(c.codigo, c.grupo_cst, c.descricao, desc_reduziada.ToUpper()));
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return ListEnqIPI;
        }
    }
}
