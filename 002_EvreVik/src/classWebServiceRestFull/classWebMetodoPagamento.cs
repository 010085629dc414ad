/*
 * Lists, creates, changes and deletes payment methods through Titulos/MetodoPagamento.php, sending
 * the company CNPJ with every request. ListaMetodoPag and SelectMaxID read data and turn
 * exceptions into an empty list or 0. InsertUpdateMetodo and DeletarMetodo judge success from the
 * text of the reply. On a failed write, those two show the raw reply in a message box and pass it
 * to EnviaErro. They have no try block, so network or HTTP exceptions reach their caller.
 * Rootobject and Row carry the deserialized list rows.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ViewModel;
using EvreVik.ViewModel;
using System.Windows;
using EvreVik.Email;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebMetodoPagamento
    {

        private App app = Application.Current as App;
        private EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Retorna a lista de métodos de pagamento do web Service
        /// </summary>
        /// <returns></returns>
        public async Task<System.Collections.ObjectModel.ObservableCollection<ViewModel.classAuxMetodo>> ListaMetodoPag(string ListarBanco)
        {
            // Created up front so that any failure still returns a list, holding whatever rows
            // were added before the exception.
            System.Collections.ObjectModel.ObservableCollection<ViewModel.classAuxMetodo> ListMetodoPag = new System.Collections.ObjectModel.ObservableCollection<ViewModel.classAuxMetodo>();

            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                {
                   {"Operacao", "sMetodoPag"   },
                   {"ListarBanco", ListarBanco },
                   {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/MetodoPagamento.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();


                    // The bare array reply is wrapped as {"rows":[...]} to match Rootobject. An
                    // empty reply becomes invalid JSON and ends in the catch below.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);


                    foreach (var c in root.rows)
                    {
                        // id_metodo is converted with Aux.StringToInt, while descricao and
                        // codigo_banco are copied as text.
                        ListMetodoPag.Add(new classAuxMetodo(Aux.StringToInt(c.id_metodo), c.descricao, c.codigo_banco));
                    }


                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListMetodoPag;
        }

        /// <summary>
        /// Faz o insert ou o update no banco de dados. Retorna True de inseriu e update e False caso não inseriu
        /// </summary>
        public async Task<bool> InsertUpdateMetodo(string Tipo, string descricao, string id_metodo)
        {
            using (var client = new HttpClient())
            {
                // Tipo is sent as the operation name, so the caller's value decides whether this
                // request inserts or updates.
                var values = new Dictionary<string, string>
            {
                { "Operacao",Tipo},
                { "descricao",descricao},
                { "id_metodo",id_metodo},
                { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
            };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/MetodoPagamento.php", content);
                var responseString = await response.Content.ReadAsStringAsync();

                // Success is judged only by the reply containing "Sucesso!". Any other text,
                // including an empty body, counts as failure.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    // The raw reply is shown to the user and also sent through EnviaErro with a
                    // fixed subject before returning false.
                    MessageBox.Show(responseString);
                    email.EnviaErro("Erro Insert Upadate Metodo Pagamento Web", responseString);
                    return false;
                }
            }
        }

        /// <summary>
        /// Retorna o maior ID da tabela de metodo de pagamento
        /// </summary>
        public async Task<int> SelectMaxID()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                {
                   { "Operacao","sMaxId"},
                   { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/MetodoPagamento.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    // An empty reply becomes "0", so the method returns 0. A non-numeric reply
                    // makes Convert.ToInt32 throw FormatException, which the catch also turns into
                    // 0.
                    if (String.IsNullOrEmpty(StringJson)) StringJson = "0";

                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Faz o Delete do metodo no banco de dados.
        /// </summary>
        public async Task<bool> DeletarMetodo(string id_metodo, string codigo_banco)
        {
            using (var client = new HttpClient())
            {
                // codigo_banco is sent alongside id_metodo with the dMetodoPag operation; both
                // values appear in each row that ListaMetodoPag returns.
                var values = new Dictionary<string, string>
            {
                { "Operacao","dMetodoPag"},
                { "id_metodo",id_metodo},
                { "codigo_banco",codigo_banco },
                { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
            };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/MetodoPagamento.php", content);
                var responseString = await response.Content.ReadAsStringAsync();

                // Uses the same "Sucesso!" check as InsertUpdateMetodo. The failure path reuses
                // its message box and the same e-mail subject.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    MessageBox.Show(responseString);
                    email.EnviaErro("Erro Insert Upadate Metodo Pagamento Web", responseString);
                    return false;
                }
            }
        }


        /// <summary>
        /// Nested shapes for the wrapped reply, where Rootobject.rows holds each array element. Row
        /// keeps every column as a string, so Json.NET accepts numeric ids whether they arrive
        /// quoted or bare, and the list method converts them afterwards.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        public class Row
        {
            public string id_metodo { get; set; }
            public string descricao { get; set; }
            public string codigo_banco { get; set; }

        }

    }
}
