namespace ViewModel.ClassWebServiceRestFull
{
    using Email;
    using Newtonsoft.Json;
    using SharedVariables;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class classWebConfigEmail
    {
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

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

        public class RowSMTP
        {
            public string id { get; set; }
            public string smtp { get; set; }
            public string porta { get; set; }
            public string habilita_ssl { get; set; }
            public string use_default_credentials { get; set; }

        }

        private ViewModel.classAuxiliarTelas Aux = new ViewModel.classAuxiliarTelas();


        /// <summary>
        /// Lists users' e-mail credentials filtered by TipoBusca and Paramento. Any network, parse
        /// or conversion failure is written to the console and whatever rows were already added are
        /// returned, so an error can look like a short or empty list.
        /// </summary>
        public async Task<ObservableCollection<classUserEmailSenha>> ListaEmailUser(string TipoBusca, string Paramento)
        {
            ObservableCollection<classUserEmailSenha> ListEmailUser = new ObservableCollection<classUserEmailSenha>();

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sEmailUser" },
                        { "TipoBusca", TipoBusca },
                        { "Paramento", Paramento },
                        { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(apps.UrlWebService + "AuxGeral/ConfigEmail.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    // The service returns a bare JSON array, so it is wrapped as {"rows": ...} to
                    // fit Rootobject. For example [{"id_user":"3"}] becomes
                    // {"rows":[{"id_user":"3"}]}.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                    var root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    // If the body is empty or "null", root or root.rows is null and this loop
                    // throws, which the catch turns into an empty result.
                    foreach (var c in root.rows)
                    {
                        int id_user = 0;
                        string nome = "";
                        string email = "";
                        string senha = "";

                        // Missing fields fall back to 0 or an empty string; a non-numeric id_user
                        // makes Convert.ToInt32 throw and ends the listing at this row.
                        if (!string.IsNullOrEmpty(c.id_user))
                            id_user = Convert.ToInt32(c.id_user);
                        if (!string.IsNullOrEmpty(c.nome))
                            nome = c.nome;
                        if (!string.IsNullOrEmpty(c.email))
                            email = (c.email);
                        if (!string.IsNullOrEmpty(c.senha))
                            senha = (c.senha);

                        ListEmailUser.Add(new classUserEmailSenha(id_user, nome, email, senha));
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }

            return ListEmailUser;
        }

        /// <summary>
        /// Lists the company's outgoing mail server settings with the same wrapping and error
        /// handling as ListaEmailUser.
        /// </summary>
        public async Task<ObservableCollection<classConfigSMTP>> ListaConfgSMTP()
        {
            ObservableCollection<classConfigSMTP> ListConfgSMTP = new ObservableCollection<classConfigSMTP>();

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sSMTP" },
                        { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(apps.UrlWebService + "AuxGeral/ConfigEmail.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                    var root = JsonConvert.DeserializeObject<RootobjectSMTP>(StringJson);

                    foreach (var c in root.rows)
                    {
                        int id = 0;
                        int porta = 0;
                        string smtp = "";
                        bool habilita_ssl = false;
                        // With no value from the service, default credentials are assumed on while
                        // SSL is assumed off.
                        bool use_default_credentials = true;

                        if (!string.IsNullOrEmpty(c.id))
                            id = Aux.StringToInt(c.id);
                        if (!string.IsNullOrEmpty(c.porta))
                            porta = Aux.StringToInt(c.porta);
                        if (!string.IsNullOrEmpty(c.smtp))
                            smtp = c.smtp;
                        if (!string.IsNullOrEmpty(c.habilita_ssl))
                            habilita_ssl = !c.habilita_ssl.ToUpper().Equals("F");
                        if (!string.IsNullOrEmpty(c.use_default_credentials))
                            use_default_credentials = !c.use_default_credentials.ToUpper().Equals("F");


                        ListConfgSMTP.Add(new classConfigSMTP(id, smtp, porta, habilita_ssl, use_default_credentials));
                    }


                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }

            return ListConfgSMTP;
        }

        /// <summary>
        /// Returns true only when the reply text contains "Sucesso!"; any other reply, including an
        /// error page with a success status, returns false. Network failures are not caught here
        /// and reach the caller.
        /// </summary>
        public async Task<bool> InsertEmail_SMTP(string smtp, string porta, string habilita_ssl)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "iSMTP" },
                    { "smtp", smtp },
                    { "porta", porta },
                    { "habilita_ssl", habilita_ssl },
                    { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(apps.UrlWebService + "AuxGeral/ConfigEmail.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
                responseString = responseString.Replace("\t", "").Replace(System.Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same success rule as InsertEmail_SMTP; idSmtp selects the row to change.
        /// </summary>
        public async Task<bool> UpdateEmail_SMTP(string smtp, string porta, string habilita_ssl, string idSmtp)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "uSMTP" },
                    { "smtp", smtp },
                    { "porta", porta },
                    { "habilita_ssl", habilita_ssl },
                    { "idSmtp", idSmtp },
                    { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(apps.UrlWebService + "AuxGeral/ConfigEmail.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
                responseString = responseString.Replace("\t", "").Replace(System.Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same success rule as InsertEmail_SMTP; idSmtp selects the row to remove.
        /// </summary>
        public async Task<bool> Deleta_SMTP(string idSmtp)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "dSMTP" },
                    { "idSmtp", idSmtp },
                    { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(apps.UrlWebService + "AuxGeral/ConfigEmail.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
                responseString = responseString.Replace("\t", "").Replace(System.Environment.NewLine, "");

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
