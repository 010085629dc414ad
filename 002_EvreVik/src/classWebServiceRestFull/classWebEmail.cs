/*
 * Reads, searches, saves and deletes a client's e-mail addresses through Clifor/Email.php. The two
 * ListaEmail overloads and BuscaEmail post an Operacao name with their filters and wrap the bare
 * JSON array reply under "rows". They deserialize it into Rootobject and map every Row to a
 * classEmail, with an icon chosen by the email_nfe flag. InsertUpdateEmail and DeletarEmail
 * instead read the reply as plain text and report success when it contains "Sucesso!". The read
 * methods show any exception in a message box and return what they collected; the write methods
 * have no catch, so failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebEmail
    {
        App app = Application.Current as App;
        /// <summary>
        /// Aux supplies the processing applied to SharedVariables.apps.myCNPJ, which every request
        /// sends as myCNPJ.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        #region [REMOTO - SSH]
        /// <summary>
        /// Lists all e-mails of one client via Operacao "sEmail"; id_clifor is sent in its decimal
        /// string form.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<classEmail>> ListaEmail(int id_clifor)
        {
            ObservableCollection<classEmail> ListEmail = new ObservableCollection<classEmail>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sEmail" },
                       { "id_clifor", id_clifor.ToString() },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    using (var content = new FormUrlEncodedContent(values))
                    {
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Email.php", content);

                        var StringJson = await response.Content.ReadAsStringAsync();
                        // Prefixing {"rows": and appending } turns the array reply into an object
                        // that matches Rootobject; tabs and Environment.NewLine sequences are
                        // removed first. If the reply is null, rows is null and the foreach throws
                        // into the catch.
                        StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                        root = JsonConvert.DeserializeObject<Rootobject>(StringJson);
					
                        foreach (var c in root.rows)
                        {
                            int e_id_setor = 0;
                            BitmapImage Img;
                            // An email_nfe of "F" or "f" selects thunderbird_16x16.png and makes
                            // the flag passed to classEmail false; any other value selects
                            // nfe_16x16.png with a true flag. A null email_nfe throws and stops
                            // the loop, so later rows are lost.
                            if (c.email_nfe.ToUpper().Equals("F"))
                            {
                                // The relative pack URI names a resource in the referenced
                                // assembly Icons; a new BitmapImage is built for every row.
                                Img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/thunderbird_16x16.png", UriKind.RelativeOrAbsolute));
                            }
                            else
                            {
                                Img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/nfe_16x16.png", UriKind.RelativeOrAbsolute));
                            }

                            // The guard keeps an absent sector at 0. Convert.ToInt32 returns 0 for
                            // null but throws FormatException on "", so without the check an empty
                            // e_id_setor would abort the list.
                            if (!string.IsNullOrEmpty(c.e_id_setor))
                            {
                                e_id_setor = Convert.ToInt32(c.e_id_setor);
                            }
                            // id_email and id_clifor use Convert.ToInt32 directly. A null becomes
                            // 0, and non-numeric text throws, which ends the loop with the rows
                            // read so far.
                            ListEmail.Add(new classEmail(Convert.ToInt32(c.id_email), c.email_nfe.ToUpper().Equals("F") ? false : true, c.email, c.e_contato, e_id_setor, c.e_setor, Convert.ToInt32(c.id_clifor), Img));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // MessageBox.Show displays the full exception text and blocks until dismissed; the
                // partial collection is returned after that.
                MessageBox.Show(ex.ToString());
                return ListEmail;
            }
            return ListEmail;
        }

        /// <summary>
        /// Searches a client's e-mails with Operacao "sBuscaEmail". Unlike ListaEmail it takes
        /// id_clifor as a string and also disposes the response; the row mapping is identical.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<classEmail>> BuscaEmail(string Busca,string id_clifor)
        {
            ObservableCollection<classEmail> ListEmail = new ObservableCollection<classEmail>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sBuscaEmail" },
                       { "Busca", Busca },
                       { "id_clifor", id_clifor },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    using (var content = new FormUrlEncodedContent(values))
                    {
                        using (var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Email.php", content))
                        {
                            var StringJson = await response.Content.ReadAsStringAsync();
                            StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                            root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                            foreach (var c in root.rows)
                            {
                                int e_id_setor = 0;
                                BitmapImage Img;
                                if (c.email_nfe.ToUpper().Equals("F"))
                                {
                                    Img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/thunderbird_16x16.png", UriKind.RelativeOrAbsolute));
                                }
                                else
                                {
                                    Img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/nfe_16x16.png", UriKind.RelativeOrAbsolute));
                                }

                                if (!string.IsNullOrEmpty(c.e_id_setor))
                                {
                                    e_id_setor = Convert.ToInt32(c.e_id_setor);
                                }
                                ListEmail.Add(new classEmail(Convert.ToInt32(c.id_email), c.email_nfe.ToUpper().Equals("F") ? false : true, c.email, c.e_contato, e_id_setor, c.e_setor, Convert.ToInt32(c.id_clifor), Img));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return ListEmail;
            }
            return ListEmail;
        }

        /// <summary>
        /// Valor is sent as Operacao, so the caller chooses which write action the server runs.
        /// StringJson is passed unchanged as one form field.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> InsertUpdateEmail(string Valor, string StringJson)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", Valor },
                    { "StringJson", (StringJson) },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Email.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
                // Success is a substring test on the reply text. Any body containing "Sucesso!"
                // yields true whatever the HTTP status; everything else, including an empty body,
                // yields false.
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
        /// Deletes one e-mail by id with Operacao "DELETAR". id_email is a string here, while the
        /// read methods parse it as an int. Exceptions from the post are not caught.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DeletarEmail(string id_email)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                   { "Operacao", "DELETAR" },
                   { "id_email", id_email },
                   { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Email.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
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
        /// This overload also filters by sector, using Operacao "sEmailSetor" with both ids sent as
        /// strings. The row mapping matches the other list methods.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<classEmail>> ListaEmail(int id_clifor, int id_setor)
        {
            ObservableCollection<classEmail> ListEmail = new ObservableCollection<classEmail>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sEmailSetor" },
                       { "id_clifor", id_clifor.ToString() },
                       { "id_setor", id_setor.ToString() },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Email.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);
					
                    foreach (var c in root.rows)
                    {
                        int e_id_setor = 0;
                        BitmapImage Img;
                        if (c.email_nfe.ToUpper().Equals("F"))
                            Img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/thunderbird_16x16.png", UriKind.RelativeOrAbsolute));
                        else
                            Img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/nfe_16x16.png", UriKind.RelativeOrAbsolute));

                        if (!string.IsNullOrEmpty(c.e_id_setor))
                        {
                            e_id_setor = Convert.ToInt32(c.e_id_setor);
                        }
                        ListEmail.Add(new classEmail(Convert.ToInt32(c.id_email), c.email_nfe.ToUpper().Equals("F") ? false : true, c.email, c.e_contato, e_id_setor, c.e_setor, Convert.ToInt32(c.id_clifor), Img));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return ListEmail;
            }
            return ListEmail;
        }
        #endregion

        public class Rootobject
        {
            public Row[] rows { get; set; }

        }

        /// <summary>
        /// All fields are strings. e_id_setor may be empty or null, and the mapping treats either
        /// as sector 0.
        /// </summary>
        public class Row
        {
            public string id_email { get; set; }
            public string id_clifor { get; set; }
            public string email_nfe { get; set; }
            public string email { get; set; }
            public string e_contato { get; set; }
            public string e_id_setor { get; set; }
            public string e_setor { get; set; }
        }
    }
}
