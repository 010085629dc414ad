/*
 * Loads CST_IPI entries from AuxNFe/CST_IPI.php and returns them as classCST_IPI objects.
 * ListaCST_IPI sends the operation name, the TipoNFE filter and the processed myCNPJ as form
 * fields. It wraps the array reply under "rows", deserializes it into Rootobject and copies each
 * codigo/descricao pair. Errors are written to the console, and the collection built up to that
 * point is returned.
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
    public class classWebCST_IPI
    {
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        #region [REMOTO - SSH]
        public async System.Threading.Tasks.Task<ObservableCollection<classCST_IPI>> ListaCST_IPI(string TipoNFE)
        {
            ObservableCollection<classCST_IPI> ListCST_IPI = new ObservableCollection<classCST_IPI>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sCST_IPI" },
                        { "TipoNFE", TipoNFE },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/CST_IPI.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Wrapping turns the bare array reply into {"rows":[...]} so it matches
                    // Rootobject. A reply of null leaves rows null, so the foreach below throws
                    // and the catch returns an empty result.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        ListCST_IPI.Add(new classCST_IPI(c.codigo, c.descricao));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                return ListCST_IPI;
            }
            return ListCST_IPI;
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
