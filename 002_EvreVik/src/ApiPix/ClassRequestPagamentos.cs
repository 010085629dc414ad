/*
 * Gets a client-credentials token for a Pix API over a TLS connection with a client certificate,
 * then uses a bearer token to query a charge. getToken loads the certificate from
 * SharedVariables.apps into the Certificado field, posts the grant with Basic credentials, and on
 * success stores the token and its lifetime in minutes back in SharedVariables.apps.
 * VerificaSeTevePagamento reuses Certificado, so it relies on getToken having run on the same
 * instance. It reports non-success responses and exceptions in message boxes. Two helpers convert
 * between UTF-8 text and base64.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using ViewModel;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using RootToken = EvreVik.ApiBoletos.Itau.class_ret_token;

namespace EvreVik.ApiPix
{
    public class ClassRequestPagamentos
    {
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Assigned in getToken and read by VerificaSeTevePagamento, so the token call has to come
        /// first on the same instance.
        /// </summary>
        private X509Certificate2 Certificado = null;
        App app = Application.Current as App;

        public async System.Threading.Tasks.Task<RootToken> getToken(ClassAuxBancoPixPag c)
        {
            // Sets TLS 1.2 process-wide through ServicePointManager before any request is made.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            string CaminhoCetificado = SharedVariables.apps.CaminhoCertificado;
            string SenhaCertificado = SharedVariables.apps.SenhaCertificado;

            // The certificate is attached manually to the handler below, so the server can
            // authenticate this client during the handshake.
            Certificado = new X509Certificate2(@CaminhoCetificado, SenhaCertificado);

            var handler = new HttpClientHandler();
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;
            handler.ClientCertificates.Add(Certificado);

            // Stays null when the request throws, because the catch below swallows the exception.
            // Callers therefore get null both on an HTTP failure and on an error.
            RootToken Token = null;

            try
            {

                using (var client = new HttpClient(handler))
                {
                    var values = new Dictionary<string, string>{
                   { "grant_type", "client_credentials" },
                    };

                    var content = new FormUrlEncodedContent(values);

                    // The Basic credential is base64 of the UTF-8 text "client_id:client_secret".
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Base64Encode(c.client_id + ":" + c.client_secret));

                    client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");

                    HttpResponseMessage response = await client.PostAsync(c.pix_url_token, content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
                    {
                        Token = JsonConvert.DeserializeObject<RootToken>(responseString);

                        // Conversão em minutos da propriedade expires_in, adiantada em 2 minutos para evitar que se perca algum request. Os dados do token são salvos no objeto singleton

                        SharedVariables.apps.pix_expires_in = (Token.expires_in / 60) - 2;
                        // Worked example: an expires_in of 3600 seconds is stored as 3600 / 60 − 2
                        // = 58 minutes.
                        SharedVariables.apps.pix_token = Token.access_token;

                    }
                    else
                    {
                        // A status other than 200 or 204 returns null without raising anything or
                        // showing a message.
                        return null;
                    }
                }
            }
            catch (Exception) {}

            return Token;

        }


        public async void VerificaSeTevePagamento(ClassAuxBancoPixPag c)
        {

            // A fixed txid is appended directly to the base consultation URL, so that URL must
            // already end where the txid belongs.
            string txid = "a53233d6138446d5b83a39d64da3dbb3";
            string url = c.pix_url_consulta_receb + txid;


            var handler = new HttpClientHandler();
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;
            handler.ClientCertificates.Add(Certificado);

            string responseString = "";

            try
            {

                using (var client = new HttpClient(handler))
                {
                    // The dictionary is form-encoded into the request body as a field named
                    // Content-Type; it does not set a header.
                    var values = new Dictionary<string, string>{
                    { "Content-Type", "application/json" }
                    };

                    var content = new FormUrlEncodedContent(values);

                    // The bearer token is taken from c.Token, not from
                    // SharedVariables.apps.pix_token, which getToken writes.
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", c.Token);

                    HttpResponseMessage response = await client.PostAsync(url, content);

                    responseString = await response.Content.ReadAsStringAsync();

                    // On 200 or 204 nothing else happens. Any other status shows the raw response
                    // body.
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
                    {
                        //aqui retorna OK
                    }
                    else
                    {
                        MessageBox.Show(responseString);
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Exceptions end here as a message box. Because the method is async void, callers
                // cannot await it or observe a failure.
                MessageBox.Show(ex.ToString());
            }

        }


        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Convert.FromBase64String throws a FormatException when the input is not valid base64.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }


    }
}
