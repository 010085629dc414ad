/*
 * Loads discount entries from AuxGeral/cadDesconto.php as classDesconto objects. ListaDesconto
 * posts only the operation name and the processed myCNPJ, then wraps the bare array reply under
 * "rows" and deserializes it. Each id_desc and valor is converted with Aux helpers. Exceptions are
 * swallowed without logging, which leaves the caller with the entries read so far.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows;
using EvreVik.ViewModel;
using Newtonsoft.Json;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebDesconto
    {
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        #region [REMOTO - SSH]
        public async System.Threading.Tasks.Task<ObservableCollection<classDesconto>> ListaDesconto()
        {
            ObservableCollection<classDesconto> ListDesconto = new ObservableCollection<classDesconto>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sDesconto" },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/cadDesconto.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // id_desc goes through StringToInt and valor through ConverterParaDecimal.
                        // Both arrive as strings in Row, so their parsing follows the Aux helpers,
                        // not Json.NET.
                        ListDesconto.Add(new classDesconto(Aux.StringToInt(c.id_desc) , Aux.ConverterParaDecimal(c.valor)));
                    }
                }
            }
            catch (Exception)
            {
                // An empty collection here cannot be told apart from a server that returned no
                // discounts.
                return ListDesconto;
            }
            return ListDesconto;
        }
        #endregion

        public class Rootobject
        {
            public Row[] rows { get; set; }

        }

        public class Row
        {
            public string id_desc { get; set; }
            public string valor { get; set; }
        }
    }
}
