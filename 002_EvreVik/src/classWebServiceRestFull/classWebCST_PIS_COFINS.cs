/*
 * Retrieves the CST list for PIS/COFINS from AuxNFe/CST_PIS_COFINS.php as classCST_PIS_COFINS
 * objects. Unlike the other lookups it takes no filter: only the operation name and the processed
 * myCNPJ are posted. The reply is wrapped under "rows", deserialized into Rootobject, and each
 * codigo/descricao pair is copied. On any exception the message goes to the console and the partly
 * filled or empty collection is returned.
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
    public class classWebCST_PIS_COFINS
    {
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        #region [REMOTO - SSH]
        public async System.Threading.Tasks.Task<ObservableCollection<classCST_PIS_COFINS>> ListaCST_PIS_COFINS()
        {
            ObservableCollection<classCST_PIS_COFINS> ListCST_PIS_COFINS = new ObservableCollection<classCST_PIS_COFINS>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sCST_PIS_COFINS" },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    // FormUrlEncodedContent sends the pairs as an
                    // application/x-www-form-urlencoded body and escapes each value.
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/CST_PIS_COFINS.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        ListCST_PIS_COFINS.Add(new classCST_PIS_COFINS(c.codigo, c.descricao));
                    }
                }
            }
            catch (Exception ex)
            {
                // The HTTP status code is not inspected, so an error page from the server shows up
                // here as a deserialization exception.
                System.Console.WriteLine(ex.ToString());
                return ListCST_PIS_COFINS;
            }
            return ListCST_PIS_COFINS;
        }
        #endregion

        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        public class Row
        {
            public string codigo { get; set; }
            public string descricao { get; set; }
        }
    }
}
