using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace EvreVik.ApiBoletos.Itau.Retornos
{
    /// <summary>
    /// Talks to the bank's slip registration API (the flat request of ItauParamentros): an OAuth
    /// client-credentials token, then the registration of one slip as JSON. Both return the
    /// response body as text for the caller to deserialize.
    /// </summary>
    public class ItauEnvio
    {
        // The bank's endpoints for the token and for slip registration.
        const string UrlToken = "https://oauth.itau.com.br/identity/connect/token";
        const string UrlBoletos = "https://gerador-boletos.itau.com.br/router-gateway-app/public/codigo_barras/registro";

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
                        { "scope", "readonly" },
                        { "grant_type", "client_credentials" }
                    };
                    // Basic credentials are Base64 of "id:secret" in UTF-8.
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(client_id + ":" + client_secret)));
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
        /// Sends one slip. The token goes in the access_token header, api_chave in itau-chave and
        /// the issuer's CNPJ (digits only) in identificador. Returns the body (an error or the
        /// registered slip); a failure gives "".
        /// </summary>
        public async Task<string> EnviaJson(string Json, string api_chave, string access_token, string cnpj)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "application/vnd.itau");
                    client.DefaultRequestHeaders.TryAddWithoutValidation("access_token", access_token);
                    client.DefaultRequestHeaders.TryAddWithoutValidation("itau-chave", api_chave);
                    client.DefaultRequestHeaders.TryAddWithoutValidation("identificador", cnpj);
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
