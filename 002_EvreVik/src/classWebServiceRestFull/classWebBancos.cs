/*
 * Reads bank and bank-wallet lists from the web service and changes a bank's preferential flag,
 * each by POSTing a form to the Bancos.php endpoint under SharedVariables.apps.UrlWebService.
 * Every request carries an Operacao code that selects the server action, plus the myCNPJ value
 * with its formatting removed by Aux.SemFormatacao. The two list methods wrap the returned JSON
 * array in a rows object, deserialize it with Newtonsoft.Json and map each row into view-model
 * objects. They swallow any failure, so callers receive whatever was built up to that point. The
 * update method judges success by searching the reply text for a marker string.
 */
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.classWebServiceRestFull
{
    /// <summary>
    /// Keeps no request state between calls, because each method creates its own HttpClient, form
    /// values and result collection and reads only the Aux helper and the SharedVariables.apps
    /// settings.
    /// </summary>
    public class classWebBancos
    {
        #region "GENERAL VAR"
        //Apps
        App app = Application.Current as App;

        //Email
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();

        //---------------------------------------
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        #endregion

        /// <summary>
        /// Returns the wallets matching ParamtroBusca. When Concatenar is true each description is
        /// prefixed with the wallet code, so cod_carteira "17" and nome_carteira "Simples" give "17
        /// - Simples"; otherwise only the name is used.
        /// </summary>
        public async Task<ObservableCollection<classAuxCarteira>>
            ListaCarteiraBanco(string ParamtroBusca, Boolean Concatenar)
        {
            ObservableCollection<EvreVik.ViewModel.classAuxCarteira> ListCarteira =
                       new ObservableCollection<EvreVik.ViewModel.classAuxCarteira>();

            EvreVik.ViewModel.RootAuxCarteira root;

            // A network error, an empty reply (which turns the wrapped text into the invalid JSON
            // {"rows":}) or a null rows array is written to the console. The method then returns
            // the collection as filled so far, which may be empty.
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sCarteiraBanco" },
                       { "ParamtroBusca", ParamtroBusca },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Bancos.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    // The server answers with a bare JSON array, and wrapping it as {"rows": ...}
                    // lets it bind to the rows property of RootAuxCarteira. Tabs and the exact
                    // Environment.NewLine sequence are removed before wrapping.
                    StringJson = "{\"rows\":"
                                 + StringJson.ToString().Replace("\t", "")
                                                        .Replace(Environment.NewLine, "")
                                 + "}";

                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<EvreVik.ViewModel.RootAuxCarteira>(StringJson);

                    foreach (EvreVik.ViewModel.RowAuxCarteira c in root.rows)
                    {
                        // A null or empty num_carteira is replaced with an empty string, so the
                        // view model never receives null for this field.
                        String num_carteira = "";
                        if (!String.IsNullOrEmpty(c.num_carteira))
                            num_carteira = c.num_carteira;

                        String Descricao = "";
                        if (Concatenar)
                            Descricao = c.cod_carteira + " - " + c.nome_carteira;
                        else
                            Descricao = c.nome_carteira;

                        // id_carteira arrives as text and is converted with Aux.StringToInt, while
                        // the remaining fields are passed through unchanged.
                        ListCarteira.Add(new EvreVik.ViewModel.classAuxCarteira(
                                            Aux.StringToInt(c.id_carteira),
                                            c.codigo_banco,
                                            c.cod_carteira,
                                            num_carteira,
                                            Descricao));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListCarteira;
        }



        /// <summary>
        /// Loads every bank returned by the sAuxBanco operation for the current myCNPJ. It uses the
        /// same wrap-and-deserialize steps and the same console-only error handling as
        /// ListaCarteiraBanco.
        /// </summary>
        public async Task<ObservableCollection<EvreVik.ViewModel.classAuxBanco>> ListaAuxBanco()
        {
            ObservableCollection<EvreVik.ViewModel.classAuxBanco> ListAuxBanco =
                      new ObservableCollection<EvreVik.ViewModel.classAuxBanco>();

           EvreVik.ViewModel.RootAuxBanco root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sAuxBanco" },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Bancos.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":"
                                 + StringJson.ToString().Replace("\t", "")
                                                        .Replace(Environment.NewLine, "")
                                 + "}";

                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<EvreVik.ViewModel.RootAuxBanco>(StringJson);

                    foreach (EvreVik.ViewModel.RowAuxBanco c in root.rows)
                    {
                        String imgCheck = "";
                        String banco_site = "";

                        // The preferencial text, converted by Aux.ConvertToBoolean, chooses one of
                        // two icon resource paths in the Icons assembly. The same converted flag
                        // is also passed to the constructor as a bool.
                        if (Aux.ConvertToBoolean(c.preferencial))
                            imgCheck = "/Icons;component/Imagens_16x16\\Checks\\mark_vermelho.png";
                        else
                            imgCheck = "/Icons;component/Imagens_16x16\\Checks\\laranja_unchecked.png";

                        if (!String.IsNullOrEmpty(c.banco_site))
                            banco_site = c.banco_site;

                        // descricao fills two consecutive constructor arguments, and the literal
                        // false fills the one after imgCheck. The pix URL fields are passed as
                        // received, with no empty-string substitution like the one applied to
                        // banco_site.
                        ListAuxBanco.Add(new ViewModel.classAuxBanco(
                                           Aux.StringToInt(c.id_banco),
                                           c.codigo_banco,
                                           c.descricao,
                                           c.descricao,
                                           banco_site,
                                           Aux.ConvertToBoolean(c.preferencial),
                                           imgCheck,
                                           false,
                                           Aux.ConvertToBoolean(c.boleto_homologado),
                                           c.pix_url_token,
                                           c.pix_url_consulta_receb,
                                           c.pix_url_consulta_periodo));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListAuxBanco;
        }



        /// <summary>
        /// Sends the new preferencial value for id_banco and returns true only when the reply
        /// contains "Sucesso!". It has no try/catch, so an HTTP or network failure reaches the
        /// caller as an exception.
        /// </summary>
        public async Task<Boolean> UpdatePreferencial(string preferencial, string id_banco)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                       { "Operacao", "uPreferencial" },
                       { "preferencial", preferencial },
                       { "id_banco", id_banco },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };


                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Bancos.php", content);

                var responseString = await response.Content.ReadAsStringAsync();


                if (responseString.ToString().Contains("Sucesso!"))
                {
                    return true;
                }

                // A reply mentioning the nfe_duplicata_fk3 constraint shows a warning box before
                // the method returns false. Any other non-success reply returns false without a
                // message.
                if (responseString.ToString().Contains("nfe_duplicata_fk3"))
                    MessageBox.Show("Este metodo de pagamento já foi utilizado e não pode mais ser apagado...",
                                   "SSL - Info",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return false;
            }
        }
    }
}
