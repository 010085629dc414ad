/*
 * Talks to the web service at SharedVariables.apps.UrlWebService for user records and user
 * wallpaper images. Each method opens its own HttpClient, posts an Operacao code together with
 * myCNPJ passed through Aux.SemFormatacao, and reads the reply as text. User calls go to
 * Usuarios.php as form fields, while image calls go to Imagens.php as a JSON body. Lists are
 * decoded through Rootobject and Row into classUsuarioSenha, and write calls judge success by the
 * text Sucesso! in the reply rather than by the HTTP status.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebUsuariosSenha
    {
        /// <summary>
        /// Wraps the JSON that the list methods build, in which the service's bare array is placed
        /// under a rows key.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// Every field is kept as the string received. Ids and discount limits are converted only
        /// when mapped into classUsuarioSenha.
        /// </summary>
        public class Row
        {
            public string id { get; set; }
            public string nome { get; set; }
            public string id_setor { get; set; }
            public string setor { get; set; }
            public string senha { get; set; }
            public string senha_cripto { get; set; }
            public string email { get; set; }
            public string status { get; set; }
            public string max_desc_venda { get; set; }
            public string max_desc_dia { get; set; }
            public string max_desc_mes { get; set; }

        }

        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Sends SENHA and USER with the sUsuarioSenha operation and returns whatever rows come
        /// back, or an empty collection if the call fails before any row is added.
        /// </summary>
        public async Task<ObservableCollection<classUsuarioSenha>> ListaUsuarioSenha(string SENHA, string USER)
        {
            ObservableCollection<classUsuarioSenha> ListUsuarioSenha = new ObservableCollection<classUsuarioSenha>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sUsuarioSenha" },
                        { "SENHA", SENHA },
                        { "USER", USER },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                    };

                    var content = new FormUrlEncodedContent(values);
                    // The HTTP status isn't checked, so an error body still goes on to the JSON
                    // step.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"AuxGeral/Usuarios.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Tabs and newlines are stripped and the body is wrapped, so [{"id":"1"}]
                    // becomes {"rows":[{"id":"1"}]}. An empty body gives invalid JSON, and a body
                    // of null leaves rows null; both end in the catch.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    // Rows added before a failing row stay in the returned collection, because the
                    // catch falls through to return what was built so far.
                    foreach (Row c in root.rows)
                    {
                        ListUsuarioSenha.Add(new classUsuarioSenha(Aux.StringToInt(c.id), 
                                                                   c.nome, 
                                                                   Aux.StringToInt(c.id_setor), 
                                                                   c.setor, 
                                                                   c.senha, 
                                                                   c.senha_cripto, 
                                                                   c.email, 
                                                                   c.status, 
                                                                   Aux.ConverterParaDecimal(c.max_desc_venda), 
                                                                   Aux.ConverterParaDecimal(c.max_desc_dia), 
                                                                   Aux.ConverterParaDecimal(c.max_desc_mes)
                                                                   )
                                            );
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are shown here and not rethrown, so callers always get a normal return.
                MessageBox.Show(ex.ToString(), "SSL - Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return ListUsuarioSenha;
        }

        /// <summary>
        /// Uses the same request and mapping as ListaUsuarioSenha, but with the sTodosUsuario
        /// operation and no user or password fields.
        /// </summary>
        public async Task<ObservableCollection<classUsuarioSenha>> ListaTodosUsuario()
        {
            ObservableCollection<classUsuarioSenha> ListTodosUsuario = new ObservableCollection<classUsuarioSenha>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sTodosUsuario" },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Usuarios.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (Row c in root.rows)
                    {
                        ListTodosUsuario.Add(new classUsuarioSenha(Aux.StringToInt(c.id),
                                                                   c.nome,
                                                                   Aux.StringToInt(c.id_setor),
                                                                   c.setor,
                                                                   c.senha,
                                                                   c.senha_cripto,
                                                                   c.email,
                                                                   c.status,
                                                                   Aux.ConverterParaDecimal(c.max_desc_venda),
                                                                   Aux.ConverterParaDecimal(c.max_desc_dia),
                                                                   Aux.ConverterParaDecimal(c.max_desc_mes)
                                                                   )
                                            );
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SSL - Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return ListTodosUsuario;
        }


        /// <summary>
        /// Posts a JSON body instead of form fields and returns the reply text with tabs and
        /// newlines removed. Nothing is caught here, so network errors reach the caller.
        /// </summary>
        public async Task<string> SelectPapelParedeUser(string id)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "sPAPEL_PAREDE" },
                    { "id", id },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                };

                var stringPayload = JsonConvert.SerializeObject(values);

                var content = new StringContent(stringPayload, System.Text.Encoding.UTF8, "appslication/json");
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Imagens.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                return responseString;
            }

        }

        /// <summary>
        /// An empty reply counts as 0. A non-numeric reply throws FormatException inside the try,
        /// shows the message box and also returns 0, so callers can't tell a failure from an empty
        /// result.
        /// </summary>
        public async Task<int> MaxIdUser()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sMaxIdUser" },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Usuarios.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    if (String.IsNullOrEmpty(StringJson))
                        StringJson = "0";

                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SSL - Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return 0;

        }

        public async Task<int> BuscaIdRepresentante(string CPFouCNPJ)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sIdRep" },
                        { "CPFouCNPJ", CPFouCNPJ },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Usuarios.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Unlike MaxIdUser, this trims the reply. A reply of only whitespace therefore
                    // becomes empty and quietly gives 0 instead of failing to parse.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                    if (String.IsNullOrEmpty(StringJson))
                        StringJson = "0";

                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SSL - Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return 0;

        }

        /// <summary>
        /// The caller supplies the Operacao code in Valor and the record as StringJson, so this one
        /// method sends any operation of that shape.
        /// </summary>
        public async Task<bool> InsertUpdateUser(string Valor, string StringJson)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", Valor },
                    { "StringJson", StringJson },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Usuarios.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                // A reply containing usuarios_nome_key shows the duplicate-user message, but the
                // method still returns false unless the reply also contains Sucesso!.
                if (responseString.Contains("usuarios_nome_key"))
                {
                    MessageBox.Show("Este usuário já está cadastrado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                // Returns true only when the body contains Sucesso!; nothing is caught, so
                // exceptions reach the caller.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }

                return false;
            }

        }

        /// <summary>
        /// Sends the image string under imagem as a JSON body to Imagens.php. Exceptions are not
        /// caught.
        /// </summary>
        public async Task<bool> UpdatePapelParede(string id, string StringImage)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "uPAPEL_PAREDE" },
                    { "id", id },
                    { "imagem", StringImage },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                };

                var stringPayload = JsonConvert.SerializeObject(values);

                var content = new StringContent(stringPayload, System.Text.Encoding.UTF8, "appslication/json");
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Imagens.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }

                return false;
            }

        }

        /// <summary>
        /// Posts the DELETAR operation for id and checks the reply the same way InsertUpdateUser
        /// does, including the usuarios_nome_key message.
        /// </summary>
        public async Task<bool> DeletarUser(string id)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "DELETAR" },
                    { "id", id },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                };
                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Usuarios.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                if (responseString.Contains("usuarios_nome_key"))
                {
                    MessageBox.Show("Este usuário já está cadastrado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }

                return false;
            }

        }
    }
}
