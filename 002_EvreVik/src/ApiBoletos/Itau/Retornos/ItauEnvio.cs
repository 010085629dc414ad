using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EvreVik.ApiBoletos.Itau.Retornos
{
    /// <summary>
    /// Talks to the bank's slip API: an OAuth client-credentials token, then the registration of
    /// one slip as JSON. Both return the response body as text for the caller to deserialize.
    /// </summary>
    public class ItauEnvio
    {
        // The bank's published endpoints for the token and for slip registration.
        const string UrlToken = "https://sts.itau.com.br/api/oauth/token";
        const string UrlBoletos = "https://api.itau.com.br/cash_management/v2/boletos";

        /// <summary>
        /// Asks for an access token with the account's client id and secret. The body (the
        /// class_ret_token JSON) is returned whatever the status; a failure gives "".
        /// </summary>
        public async Task<string> BuscaToken(string client_id, string client_secret)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "grant_type", "client_credentials" },
                        { "client_id", client_id },
                        { "client_secret", client_secret }
                    };
                    var response = await client.PostAsync(UrlToken, new FormUrlEncodedContent(values));
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// Sends one slip. api_chave goes in the API key header, the token as Bearer, and the
        /// company CNPJ identifies the flow. Returns the body (an error or the registered slip);
        /// a failure gives "".
        /// </summary>
        public async Task<string> EnviaJson(string Json, string api_chave, string access_token, string cnpj)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", access_token);
                    client.DefaultRequestHeaders.TryAddWithoutValidation("x-itau-apikey", api_chave);
                    client.DefaultRequestHeaders.TryAddWithoutValidation("x-itau-correlationID", Guid.NewGuid().ToString());
                    client.DefaultRequestHeaders.TryAddWithoutValidation("x-itau-flowID", cnpj);
                    var content = new StringContent(Json, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(UrlBoletos, content);
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return "";
        }
    }
}
