/*
 * Sends insert, update and delete requests for a user's email entry to AuxGeral/EmailUsuario.php
 * as URL-encoded form posts, and turns each reply into a bool. Each method builds its own field
 * set with an Operacao code plus the myCNPJ value from SharedVariables.apps passed through
 * Aux.SemFormatacao. The methods share only the Aux helper and the service base URL, so they can
 * be called in any order.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebEmailUsuario
    {
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Returns true only when the reply body contains "Sucesso!"; any other text, including an
        /// HTTP error page, gives false. Network and HTTP exceptions are not caught here and reach
        /// the caller.
        /// </summary>
        public async Task<bool>
        InsertEmailUser(string id_user, string email, string senha)
        {
            using (HttpClient client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "iEmailUser" },
                    { "id_user", id_user },
                    { "email", email },
                    { "senha", senha },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/EmailUsuario.php", content);
                string responseString = await response.Content.ReadAsStringAsync();

                // Tabs and Environment.NewLine sequences are removed first, so a marker split by
                // those characters still matches. The test is a case-sensitive substring check, so
                // "Sucesso!" anywhere in the body counts.
                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Uses the same request and reply handling as InsertEmailUser and differs only in the
        /// uEmailUser code. id_user and the CNPJ are the only identifying fields sent.
        /// </summary>
        public async Task<bool>
        UpdateEmail(string id_user, string email, string senha)
        {
            using (HttpClient client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "uEmailUser" },
                    { "id_user", id_user },
                    { "email", email },
                    { "senha", senha },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/EmailUsuario.php", content);
                string responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends only id_user and the CNPJ with the dEmailUser code, so no email or senha is
        /// needed. The result follows the same "Sucesso!" rule, and exceptions still propagate.
        /// </summary>
        public async Task<bool>
        DeleteEmailUser(string id_user)
        {
            using (HttpClient client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "dEmailUser" },
                    { "id_user", id_user },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };
                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/EmailUsuario.php", content);
                string responseString = await response.Content.ReadAsStringAsync();

                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
