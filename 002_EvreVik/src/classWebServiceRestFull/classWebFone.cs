/*
 * Reads, saves and deletes phone entries tied to an id_clifor through the Clifor/Telefones.php
 * endpoint. Each request posts a form with an Operacao value and the company number passed through
 * SemFormatacao. ListaFone turns the returned JSON array into classFone items with a type icon and
 * shows any error in a message box. InsertUpdateFone and DeletarFone return true only when the
 * reply text contains "Sucesso!" and let exceptions reach the caller. Rootobject and Row are the
 * shapes the wrapped JSON is bound to.
 */
using EvreVik;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using ViewModel;
using static EvreVik.classWebServiceRestFull.classWebFone;
using static ViewModel.classAuxiliarTelas;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebFone
    {

        /// <summary>
        /// Created once per instance and only added to by ListaFone, never cleared. Repeated calls
        /// on the same object therefore return this same collection with the earlier rows still in
        /// it.
        /// </summary>
        public ObservableCollection<classFone> ListFone = new ObservableCollection<classFone>();

        App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Requests the phones for id_clifor filtered by codtipofone, wraps the reply as {"rows":
        /// ...} and binds it to Rootobject.
        /// </summary>
        public async Task<ObservableCollection<classFone>> ListaFone(int id_clifor, int codtipofone)
        {
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sTelefone" },
                       { "id_clifor", id_clifor.ToString() },
                       { "codtipofone", codtipofone.ToString() },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Telefones.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);
                    foreach (Row c in root.rows)
                    {
                        BitmapImage Img = null;
                        // Convert.ToInt32 gives 0 for a null code and throws FormatException for
                        // non-numeric text, which ends the loop in the catch. Codes outside 0 to 5
                        // leave Img null. The URIs are WPF pack paths into the Imagens_16x16
                        // folder of the referenced Icons assembly.
                        switch (Convert.ToInt32(c.codtipofone))
                        {
                            case 0: Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/residencial_16x16.png", UriKind.RelativeOrAbsolute)); break;
                            case 1: Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/fixo_16x16.png", UriKind.RelativeOrAbsolute)); break;
                            case 2: Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/industria_16x16.png", UriKind.RelativeOrAbsolute)); break;
                            case 3: Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/whatsapp_16x16.png", UriKind.RelativeOrAbsolute)); break;
                            case 4: Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/viber_16x16.png", UriKind.RelativeOrAbsolute)); break;
                            case 5: Img = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/telegram_16x16.png", UriKind.RelativeOrAbsolute)); break;
                        }


                        // Numeric fields go through StringToInt, while ddd, numerofone, f_contato
                        // and setor are passed on unchanged.
                        ListFone.Add(new classFone(Aux.StringToInt(c.id_fone), Aux.StringToInt(c.id_clifor), Aux.StringToInt(c.codtipofone), c.ddd, c.numerofone, c.f_contato, Aux.StringToInt(c.f_setor), c.setor, Img));
                        Img = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are shown in a message box rather than the console, and the rows
                // added before the failure stay in ListFone.
                MessageBox.Show(ex.ToString());
            }
            return ListFone;
        }

        /// <summary>
        /// Valor is sent as the Operacao, so the caller chooses the server operation, and
        /// StringJson carries phone data the caller has already serialized. There is no try/catch
        /// here, so network exceptions propagate to the caller.
        /// </summary>
        public async Task<bool> InsertUpdateFone(string Valor, string StringJson)
        {
            using (var client = new HttpClient())
            {

                var values = new Dictionary<string, string>
                   {
                       { "Operacao", Valor },
                       { "StringJson", StringJson },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Telefones.php", content);

                string responseString = await response.Content.ReadAsStringAsync();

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
        /// Deletes one phone by id_fone with Operacao DELETAR, using the same "Sucesso!" test and
        /// exception behaviour as InsertUpdateFone.
        /// </summary>
        public async Task<bool> DeletarFone(string id_fone)
        {
            using (var client = new HttpClient())
            {

                var values = new Dictionary<string, string>
                   {
                       { "Operacao", "DELETAR" },
                       { "id_fone", id_fone },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Clifor/Telefones.php", content);

                string responseString = await response.Content.ReadAsStringAsync();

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
        /// Root type for the wrapped reply; its rows property binds to the "rows" key added in
        /// ListaFone.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// One phone as the server returns it. Every field is a string, converted in ListaFone, and
        /// bound to the JSON key of the same name.
        /// </summary>
        public class Row
        {
            public string id_fone { get; set; }
            public string id_clifor { get; set; }
            public string codtipofone { get; set; }
            public string ddd { get; set; }
            public string numerofone { get; set; }
            public string f_contato { get; set; }
            public string f_setor { get; set; }
            public string setor { get; set; }
        }
    }
}
