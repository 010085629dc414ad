/*
 * Fetches CFOP rows from the web service and turns them into classCFOP objects for binding.
 * ListaCFOP posts a form with the search filters and the shared company CNPJ. It then wraps the
 * returned JSON array as {"rows": [...]}, deserializes it into Rootobject/Row and converts each
 * row. Errors never reach the caller: they are written to the console, and the list built so far,
 * often empty, is returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebCFOP
    {
        private App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        #region Busca CFOP
        public async Task<ObservableCollection<classCFOP>> ListaCFOP(string Pesquisa, string ForaEstado, string EntSaida)
        {
            ObservableCollection<classCFOP> ListCFOP = new ObservableCollection<classCFOP>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    // Operacao selects the query on the endpoint; Pesquisa, ForaEstado and
                    // EntSaida are sent exactly as given, so the caller decides their format.
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sCFOP" },
                       { "Pesquisa", Pesquisa },
                       { "ForaEstado", ForaEstado },
                       { "EntSaida", EntSaida },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "AuxNFe/CFOP.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // The service replies with a bare array, so it is wrapped in an object whose
                    // "rows" key matches Rootobject.rows, after tabs and newlines are removed. An
                    // empty body gives {"rows":}, which fails to parse and ends in the catch.
                    StringJson = @"{""rows"":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<Rootobject>(StringJson);
                    foreach (Row c in root.rows)
                    {
                        // Convert.ToInt32 yields 0 for a null string but throws on non-numeric
                        // text, which stops the loop and keeps only the rows added before it.
                        ListCFOP.Add(new classCFOP(Convert.ToInt32(c.id), Convert.ToInt32(c.codigo), c.descricao, Convert.ToInt32(c.cfopentrada), Convert.ToInt32(c.tipo), c.aplicacao, c.status));
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }
            return ListCFOP;
        }

        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// Each value is read as a string, matched to the JSON keys by property name.
        /// </summary>
        public class Row
        {
            public string id { get; set; }
            public string codigo { get; set; }
            public string descricao { get; set; }
            public string cfopentrada { get; set; }
            public string tipo { get; set; }
            public string aplicacao { get; set; }
            public string index { get; set; }
            public string ent_saida { get; set; }
            public string fora_estado { get; set; }
            public string status { get; set; }
        }
        #endregion

    }
}
