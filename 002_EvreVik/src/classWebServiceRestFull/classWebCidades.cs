/*
 * Loads the cities of one state from the web service as classCidades objects. BuscaCidades posts
 * the UF and the shared CNPJ, wraps the reply array as {"rows": ...}, deserializes it into
 * Rootobject/Row and converts each row. The parse-and-map part is timed with a Stopwatch. Failures
 * are printed to the console, and the list collected so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebCidades
    {
        private App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        #region Busca Cidades
        public async Task<ObservableCollection<classCidades>> BuscaCidades(string UF)
        {
            ObservableCollection<classCidades> ListCidades = new ObservableCollection<classCidades>();
            Stopwatch watch = new Stopwatch();

            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sCidades" },
                       { "UF", UF },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "AuxGeral/Cidades.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = @"{""rows"":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    // The watch starts after the response has arrived, so the elapsed time covers
                    // only deserialization and mapping, not the network call.
                    watch.Start();
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<Rootobject>(StringJson);
                    foreach (Row c in root.rows)
                    {
                        // cod_ibge and cod_estado go through Convert.ToInt32: null gives 0, and
                        // non-numeric text throws and stops the loop.
                        ListCidades.Add(new classCidades(Convert.ToInt32(c.cod_ibge), c.nom_municipio, Convert.ToInt32(c.cod_estado), c.est_ibge));
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }
            // Stop follows the catch, so it runs on both the success and the failure path.
            watch.Stop();
            long responseTimeForCompleteRequest = watch.ElapsedMilliseconds;
            return ListCidades;
        }

        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// Field names match the JSON keys, and each value arrives as a string.
        /// </summary>
        public class Row
        {
            public string cod_ibge { get; set; }
            public string nom_municipio { get; set; }
            public string cod_estado { get; set; }
            public string nom_estado { get; set; }
            public string est_ibge { get; set; }
        }
        #endregion

    }
}
