/*
 * Fetches and saves NCM records through the web service's AuxNFe/NCM.php endpoint, sending the
 * company CNPJ without formatting on both calls. ListaNCM wraps the returned JSON array in an
 * object so Newtonsoft can map it onto Rootobject and Row, then copies each row into a classNCM.
 * Insert posts a prepared JSON string and judges success by the response text.
 */
using EvreVik.Email;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.ViewModel
{
    public class classWebNCM
    {
        private App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        EnviaEmailSSL email = new EnviaEmailSSL();

        /// <summary>
        /// Returns the collection even on error: any exception, including a response that is null
        /// or not a JSON array, is written to the console, e-mailed and shown, and the collection,
        /// possibly empty, is still returned.
        /// </summary>
        public async Task<ObservableCollection<classNCM>> ListaNCM(string Pesquisa)
        {
            ObservableCollection<classNCM> ListNCM = new ObservableCollection<classNCM>();
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                  {
                      { "Operacao", "sNCM" },
                      { "Pesquisa", Pesquisa },
                      { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };


                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/NCM.php", content);

                    String StringJson = await response.Content.ReadAsStringAsync();


                    // The endpoint answers with a bare array such as [{...},{...}]; wrapping it as
                    // {"rows":[...]} gives Rootobject a property to bind to. Tabs and line breaks
                    // are stripped first.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    var root = Newtonsoft.Json.JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var n in root.rows)
                    {
                        string cest = "";
                        string ex = "";
                        string aliq_ipi = "";
                        string segmento = "";
                        string item = "";
                        string situacao = "";


                        // Missing or empty optional fields become "" so classNCM never receives
                        // null for them. ncm and descricao are passed as they are, and the four
                        // rate strings go through Aux.ConverterParaDecimal.
                        if (!string.IsNullOrEmpty(n.cest))
                            cest = n.cest;
                        if (!string.IsNullOrEmpty(n.ex))
                            ex = n.ex;
                        if (!string.IsNullOrEmpty(n.aliq_ipi))
                            aliq_ipi = n.aliq_ipi;
                        if (!string.IsNullOrEmpty(n.segmento))
                            segmento = n.segmento;
                        if (!string.IsNullOrEmpty(n.item))
                            item = n.item;
                        if (!string.IsNullOrEmpty(n.situacao))
                            situacao = n.situacao;



                        ListNCM.Add(new classNCM(n.ncm, cest, ex, aliq_ipi, n.descricao, Aux.ConverterParaDecimal(n.aliqnac), Aux.ConverterParaDecimal(n.aliqimp), Aux.ConverterParaDecimal(n.aliqestadual), Aux.ConverterParaDecimal(n.aliqmunicipal), segmento, item, situacao));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                email.EnviaErro("classWebNCM - ListaNCM() \r\n\r\n\r\n", ex.ToString());
                MessageBox.Show("Houve um erro ao buscar suas NCMs.", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            return ListNCM;
        }

        /// <summary>
        /// Posts StringJson under the iNCM operation. Only a response containing "Sucesso!" counts
        /// as saved; anything else is shown to the user with the raw response and returns false.
        /// Network errors are not caught here.
        /// </summary>
        public async Task<bool> Insert(string StringJson)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "iNCM" },
                    { "StringJson", StringJson },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/NCM.php", content);
                var responseString = await response.Content.ReadAsStringAsync();

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    MessageBox.Show("Houve um erro ao salvar esse cadastro. \r\n\r\n\r\n" + responseString, "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
        }

        #region Json
        /// <summary>
        /// Deserialization target; rows receives the array that ListaNCM wraps.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// Every field is a string, as sent by the service; Newtonsoft matches them to JSON keys
        /// ignoring case, and keys that are absent leave the field null.
        /// </summary>
        public class Row
        {
            public string ncm { get; set; }
            public string cest { get; set; }
            public string ex { get; set; }
            public string aliq_ipi { get; set; }
            public string descricao { get; set; }
            public string aliqnac { get; set; }
            public string aliqimp { get; set; }
            public string aliqestadual { get; set; }
            public string aliqmunicipal { get; set; }
            public string segmento { get; set; }
            public string item { get; set; }
            public string situacao { get; set; }
        }
        #endregion
    }
}
