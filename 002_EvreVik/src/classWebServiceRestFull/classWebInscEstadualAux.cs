/*
 * Reads and adds a client's state registrations through Clifor/InscEstadualAux.php. Both methods
 * post form fields that include the company CNPJ, each through its own HttpClient.
 * ListaInscEstadual turns the returned JSON array into classInscEstadual items for binding.
 * InsertProduto sends one new registration and converts the service's reply into the new id.
 * Exceptions are written to the console and reduced to an empty list or 0 instead of being
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using EvreVik.Email;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebInscEstadualAux
    {
        private App app = Application.Current as App;
        private EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Retorna a lista de Inscrições Estaduais do web Service
        /// </summary>
        /// <returns></returns>
        public async Task<System.Collections.ObjectModel.ObservableCollection<ViewModel.classInscEstadual>> ListaInscEstadual(string id_clifor)
        {
            // Created before the request so that a failure still returns a list. Rows added before
            // an exception stay in it.
            System.Collections.ObjectModel.ObservableCollection<ViewModel.classInscEstadual> ListInscEstadual = new System.Collections.ObjectModel.ObservableCollection<ViewModel.classInscEstadual>();
            RootInscEstadual root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                {
                   {"Operacao", "sInscEstadual"   },
                   {"id_clifor",id_clifor },
                   {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/InscEstadualAux.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();


                    // A bare array reply such as [{"id":"3",...}] becomes {"rows":[...]} to match
                    // RootInscEstadual. An empty or malformed body fails to deserialize and ends
                    // in the catch below.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootInscEstadual>(StringJson);


                    foreach (var c in root.rows)
                    {
                        // Both ids arrive as strings and go through Aux.StringToInt, while
                        // insc_estadual and uf are passed through unchanged.
                        ListInscEstadual.Add(new classInscEstadual(Aux.StringToInt(c.id), Aux.StringToInt(c.id_clifor), c.insc_estadual, c.uf));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListInscEstadual;
        }

        /// <summary>
        /// Faz o insert no banco de dados. Retorna o id inserido ou 0 caso não inseriu
        /// </summary>
        public async Task<int> InsertProduto(string id_clifor, string insc_estadual, string uf)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                {
                    { "Operacao","INSERT"},
                    { "id_clifor",id_clifor},
                    { "insc_estadual",insc_estadual},
                    { "uf",uf},
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/InscEstadualAux.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    // Tabs and CRLF line breaks are stripped before the reply is checked and
                    // converted.
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                    // A blank or whitespace-only reply is replaced with "0", so the method returns
                    // 0 through the conversion below.
                    if (string.IsNullOrEmpty(responseString.Trim())) responseString = "0";

                    // A reply that names the clifor_insc_estadual_idx index is taken as a
                    // duplicate. The user is told a registration already exists for that state,
                    // and the method returns 0 without converting the reply.
                    if (responseString.Contains("clifor_insc_estadual_idx"))
                    {
                        MessageBox.Show("Já existe uma Inscrição cadastrada para este estado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                        return 0;
                    }


                    return Aux.StringToInt(responseString);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return 0;
        }


    }
}
