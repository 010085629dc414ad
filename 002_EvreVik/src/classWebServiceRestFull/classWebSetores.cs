/*
 * Fetches the list of sectors from the web service. ListaSetor posts an operation code and the
 * unformatted CNPJ as form fields, then wraps the returned JSON array so it deserializes into
 * Rootobject. Each Row becomes a classSetor added to the instance's ListSetores.
 */
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebSetores
    {
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Held on the instance and not cleared by ListaSetor, so each call appends after the rows
        /// of earlier calls and returns this same collection.
        /// </summary>
        public ObservableCollection<classSetor> ListSetores = new ObservableCollection<classSetor>();
        public async Task<ObservableCollection<classSetor>> ListaSetor()
        {
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                     {
                       { "Operacao", "sSetores" },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"AuxGeral/Setores.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    // Cria a Classe e Converte para Tirar os //
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    // Tabs and newlines are removed and the bare array is wrapped as
                    // {"rows":[...]}, which lets it fill Rootobject.rows.
                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // Convert.ToInt32 gives 0 for a null id and throws on non-numeric text; a
                        // throw ends the loop in the catch below, keeping the sectors added so
                        // far.
                        ListSetores.Add(new classSetor(Convert.ToInt32(c.id_setor), c.setor));
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, JSON and null-rows failures are only written to the console, and the
                // method still returns the collection.
                Console.WriteLine(ex.ToString());
            }

            return ListSetores;
        }
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }
        public class Row
        {
            public string id_setor { get; set; }
            public string setor { get; set; }
        }
    }
}
