/*
 * Loads the payment-term list from AuxiliarPrazo.php and returns it as classPrazoPagamento
 * objects. The nested Rootobject and Row types mirror the server's JSON, and every field arrives
 * as a string. ListaPrazo wraps the returned array as {"rows": ...} so that it fits Rootobject,
 * then converts each row. A row with bad numbers is skipped on its own. Any other failure is shown
 * to the user and the rows collected so far are returned.
 */
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebPrazo
    {
        /// <summary>
        /// The target of deserialization after the body has been wrapped in a "rows" object.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// All values are strings because the server sends them that way. They are converted to
        /// numbers only when each classPrazoPagamento is built.
        /// </summary>
        public class Row
        {
            public string id { get; set; }
            public string desc_prazo { get; set; }
            public string dias_entre_parc { get; set; }
            public string qtd_parcela { get; set; }
        }

        App app = System.Windows.Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        public async Task<System.Collections.ObjectModel.ObservableCollection<classPrazoPagamento>> ListaPrazo()
        {
            System.Collections.ObjectModel.ObservableCollection<classPrazoPagamento> ListPrazo = new System.Collections.ObjectModel.ObservableCollection<classPrazoPagamento>();
            Rootobject root;
            try
            {
                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    var values = new Dictionary<string, string>  {
                       { "Operacao", "sPrazo" },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };


                    var content = new System.Net.Http.FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/AuxiliarPrazo.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // The reply is wrapped as {"rows": ...} so the bare array maps onto
                    // Rootobject.rows.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);


                    foreach (var c in root.rows)
                    {
                        // Convert maps a null field to 0 but throws on empty or non-numeric text.
                        // ToInt16 also throws outside -32768..32767. Such a row is skipped and the
                        // remaining rows are still read.
                        try
                        {
                            ListPrazo.Add(new classPrazoPagamento(System.Convert.ToInt32(c.id), c.desc_prazo, System.Convert.ToInt16(c.dias_entre_parc), System.Convert.ToInt16(c.qtd_parcela)));
                        }
                        catch (FormatException)
                        {
                        }
                        catch (OverflowException)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message text is shown. A null rows array, a bad JSON body or a network
                // error all land here, and the method returns the terms read before the failure.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return ListPrazo;
        }
    }
}
