/*
 * Fetches CST_ICMS rows from the web service and turns them into classCST_ICMS objects.
 * ListaCST_ICMS posts a form to AuxNFe/CST_ICMS.php with the operation name, the search parameter
 * and the processed myCNPJ. It then wraps the reply so it deserializes into Rootobject and maps
 * each Row. On any failure it writes the exception to the console and returns whatever was
 * collected so far, often an empty collection.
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
    public class classWebCST_ICMS
    {
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        #region [REMOTO - SSH]
        public async System.Threading.Tasks.Task<ObservableCollection<classCST_ICMS>> ListaCST_ICMS(string ParamBusca)
        {
            ObservableCollection<classCST_ICMS> ListCST_ICMS = new ObservableCollection<classCST_ICMS>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sCST_ICMS" },
                        { "ParamBusca", ParamBusca },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/CST_ICMS.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    // The reply is expected to be a bare JSON array; prefixing {"rows": and
                    // closing with } lets it bind to Rootobject.rows. Tabs and Environment.NewLine
                    // sequences are stripped first.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // The display text joins code and description, so cst "10" with descricao
                        // "abc" gives "10 - abc". pdv and ex_sublimite become false only for "F"
                        // or "f" and true for any other value; a null value throws and ends the
                        // loop.
                        ListCST_ICMS.Add(new classCST_ICMS(c.cst, c.cst + " - " + c.descricao, c.pdv.ToUpper().Equals("F") ? false : true, c.uso, c.situacao, c.ex_sublimite.ToUpper().Equals("F") ? false : true, c.desc_uso));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                return ListCST_ICMS;
            }
            return ListCST_ICMS;
        }
        #endregion

        public class Rootobject
        {
            public Row[] rows { get; set; }

        }

        public class Row
        {
            public string cst { get; set; }
            public string descricao { get; set; }
            public string pdv { get; set; }
            public string uso { get; set; }
            public string situacao { get; set; }
            public string ex_sublimite { get; set; }
            public string desc_uso { get; set; }

        }
    }
}
