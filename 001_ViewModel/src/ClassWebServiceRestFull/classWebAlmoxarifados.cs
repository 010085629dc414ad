using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using ViewModel.Email;

namespace ViewModel.ClassWebServiceRestFull
{
    /// <summary>
    /// Loads the current company's warehouses from the web service.
    /// </summary>
    public class classWebAlmoxarifados
    {
        ViewModel.Email.EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// On any failure, network or JSON, returns the rows added so far, possibly none, and
        /// writes the error only to the console.
        /// </summary>
        public async Task<ObservableCollection<classAlmoxarifado>> ListaEstoque()
        {
            ObservableCollection<classAlmoxarifado> ListEstoque = new ObservableCollection<classAlmoxarifado>();
            Rootobject Root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sAlmoxarifados" },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + @"Produto/Almoxarifados.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The service returns a bare JSON array, and wrapping it lets it bind to
                    // Rootobject. Example: [{"id_ax":"1"}] becomes {"rows":[{"id_ax":"1"}]}.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    Root = JsonConvert.DeserializeObject<Rootobject>(StringJson);
                    foreach (Row item in Root.rows)
                    {
                        // Only "F" or "f" means changes are not allowed; any other value,
                        // including empty, allows them. A null permi_alterar throws and ends the
                        // load.
                        ListEstoque.Add(new classAlmoxarifado(Aux.StringToInt(item.id_ax), item.descricao, (item.permi_alterar.ToUpper().Equals("F") ? false : true)));
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListEstoque;
        }

        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        public class Row
        {
            public string id_ax { get; set; }
            public string descricao { get; set; }
            public string permi_alterar { get; set; }
        }
    }
}
