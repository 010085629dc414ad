/*
 * Fetches the summarized ICMS rules for one CST from AuxNFe/RegraICMsResumida.php and returns them
 * as classRegraICMsResumida pairs of field and rule. The nested Rootobject and Row types give the
 * shape the wrapped JSON reply is parsed into.
 */
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebRegraICMsResumida
    {
        App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Posts operation "sRegras" with the CST, wraps the returned array as {"rows":...} and
        /// adds one entry per row. Any exception, such as an empty reply that fails to parse, is
        /// printed to the console and the rows gathered so far are returned, possibly none.
        /// </summary>
        public async Task<ObservableCollection<classRegraICMsResumida>> ListaRegraTrib(string CST)
        {
            ObservableCollection<classRegraICMsResumida> ListRegraTrib = new ObservableCollection<classRegraICMsResumida>();

            Rootobject root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sRegras" },
                        { "CST", CST },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/RegraICMsResumida.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (Row c in root.rows)
                    {
                        ListRegraTrib.Add(new classRegraICMsResumida(c.campo, c.regra));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListRegraTrib;
        }

        /// <summary>
        /// Newtonsoft matches these property names to the JSON keys rows, campo and regra, so
        /// renaming them would leave the values null.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        public class Row
        {
            public string campo { get; set; }
            public string regra { get; set; }
        }


    }
}
