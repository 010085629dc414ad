/*
 * Reads and changes a company's e-mail user and SMTP settings through form-encoded POST requests
 * to a single PHP endpoint under the shared web service base URL. An "Operacao" field selects the
 * action, and every request carries the company's tax number with its formatting removed. The two
 * list methods wrap the returned JSON array in a "rows" object, deserialize it into the nested row
 * classes, and turn each row's text fields into typed objects with defaults. They catch all
 * exceptions and return whatever was collected. The insert, update and delete methods report
 * success only by finding "Sucesso!" in the reply text, and they let request errors reach the
 * caller.
 */
using System;
using System.Net.Http;
using System.Linq;
using Newtonsoft.Json;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvreVik.Email;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebConfigEmail
    {
        private App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Helper used here only to strip formatting from the tax number and to parse the numeric
        /// SMTP fields.
        /// </summary>
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Wrapper that gives the bare array reply a named property, so it can be deserialized
        /// after the list method adds the "rows" key around it.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }
        /// <summary>
        /// One e-mail user record with every field as text. Any field may be null or empty, and
        /// ListaEmailUser replaces those with defaults.
        /// </summary>
        public class Row
        {
            public string id_user { get; set; }
            public string nome { get; set; }
            public string email { get; set; }
            public string senha { get; set; }
        }
        public class RootobjectSMTP
        {
            public RowSMTP[] rows { get; set; }
        }
        /// <summary>
        /// One SMTP record as text. The SSL and credentials flags arrive as letters and are turned
        /// into booleans in ListaConfgSMTP.
        /// </summary>
        public class RowSMTP
        {
            public string id { get; set; }
            public string smtp { get; set; }
            public string porta { get; set; }
            public string habilita_ssl { get; set; }
            public string use_default_credentials { get; set; }
        }
        /// <summary>
        /// Posts the "sEmailUser" operation with TipoBusca and Paramento passed through unchanged.
        /// It returns a new collection that may be empty or partial when the request or parsing
        /// fails.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<classUserEmailSenha>> ListaEmailUser(string TipoBusca, string Paramento)
        {
            ObservableCollection<classUserEmailSenha> ListEmailUser = new ObservableCollection<classUserEmailSenha>();

            Rootobject root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       {"Operacao","sEmailUser" },
                       {"TipoBusca",TipoBusca },
                       {"Paramento",Paramento },
                       {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigEmail.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // Tabs and line breaks are removed before the reply is wrapped. For example,
                    // the reply [{"id_user":"3"}] becomes {"rows":[{"id_user":"3"}]}, which
                    // matches Rootobject.
                    responseString = "{\"rows\":" + responseString.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<Rootobject>(responseString);
                    // If deserialization throws or leaves rows null, the exception is handled by
                    // the catch below, and the caller receives an empty list.
                    foreach (Row item in root.rows)
                    {
                        int idUser = 0;
                        string nome = "";
                        string email = "";
                        string senha = "";

                        // Convert.ToInt32 throws on non-numeric text. That exception ends the loop
                        // through the catch, so rows already added are kept and the later rows are
                        // dropped.
                        if (!string.IsNullOrEmpty(item.id_user))
                            idUser = Convert.ToInt32(item.id_user);

                        if (!string.IsNullOrEmpty(item.nome))
                            nome = item.nome;

                        if (!string.IsNullOrEmpty(item.email))
                            email = item.email;

                        if (!string.IsNullOrEmpty(item.senha))
                            senha = item.senha;


                        // Missing or empty fields arrive here as 0 or "", never as null.
                        ListEmailUser.Add(new classUserEmailSenha(idUser, nome, email, senha));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, so an empty result looks the same to the
                // caller whether it came from a failure or from no data.
                Console.WriteLine(ex);
            }

            return ListEmailUser;
        }
        /// <summary>
        /// Posts the "sSMTP" operation with only the tax number and maps each returned row to a
        /// classConfigSMTP. Errors are handled the same way as in ListaEmailUser.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<classConfigSMTP>> ListaConfgSMTP()
        {
            ObservableCollection<classConfigSMTP> ListConfgSMTP = new ObservableCollection<classConfigSMTP>();

            RootobjectSMTP root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       {"Operacao","sSMTP" },
                       {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigEmail.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    responseString = "{\"rows\":" + responseString.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<RootobjectSMTP>(responseString);
                    foreach (RowSMTP item in root.rows)
                    {
                        int id = 0;
                        int porta = 0;
                        string smtp = "";
                        bool habilita_ssl = false;
                        // Defaults differ: a missing SSL flag means false, while a missing
                        // credentials flag means true.
                        bool use_default_credentials = true;

                        if (!string.IsNullOrEmpty(item.id))
                            id = Aux.StringToInt(item.id);
                        if (!string.IsNullOrEmpty(item.porta))
                            porta = Aux.StringToInt(item.porta);

                        if (!string.IsNullOrEmpty(item.smtp))
                            smtp = item.smtp;

                        if (!string.IsNullOrEmpty(item.habilita_ssl))
                            habilita_ssl = item.habilita_ssl.ToUpper().Equals("F") == true ? false : true;

                        if (!string.IsNullOrEmpty(item.use_default_credentials))
                            use_default_credentials = item.use_default_credentials.ToUpper().Equals("F") == true ? false : true;

                        ListConfgSMTP.Add(new classConfigSMTP(id, smtp, porta, habilita_ssl, use_default_credentials));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return ListConfgSMTP;
        }
        /// <summary>
        /// Sends the host, port and SSL flag as raw strings with the "iSMTP" operation. No
        /// credentials flag is sent. The HTTP status code is not checked, so only the body text
        /// decides the result.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> InsertEmail_SMTP(string smtp, string porta, string habilita_ssl)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                       {"Operacao","iSMTP" },
                       {"smtp",smtp},
                       {"porta",porta},
                       {"habilita_ssl",habilita_ssl},
                       {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigEmail.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                // A substring test is used, so any text around "Sucesso!" still counts as success,
                // and any reply without that word returns false.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Same request as InsertEmail_SMTP with the "uSMTP" operation, plus idSmtp to pick the
        /// record. The result is decided by the same "Sucesso!" check on the reply.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateEmail_SMTP(string smtp, string porta, string habilita_ssl, string idSmtp)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                       {"Operacao","uSMTP" },
                       {"smtp",smtp},
                       {"porta",porta},
                       {"habilita_ssl",habilita_ssl},
                       {"idSmtp",idSmtp},
                       {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigEmail.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }

                return false;
            }
        }
       
        /// <summary>
        /// Posts the "dSMTP" operation for the record with id idSmtp. It returns true only when the
        /// reply contains "Sucesso!", and request exceptions propagate to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Deleta_SMTP(string idSmtp)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                       {"Operacao","dSMTP" },
                       {"idSmtp",idSmtp},
                       {"myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ConfigEmail.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }

                return false;
            }
        }
    }
}
