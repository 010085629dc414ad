/*
 * Client for the unit-of-measure part of the web service: it lists units, checks and maintains
 * them, and lists and maintains conversions between units. Every method posts a form to
 * Produto/Unidade.php with a method-specific Operacao value, always alongside the unformatted
 * myCNPJ from SharedVariables. The list methods wrap the returned JSON array as {"rows": ...} and
 * map each row into a new ObservableCollection; on any exception they show it in a message box and
 * return whatever was collected. Scalar queries return trimmed text, or an int with "" or 0 on
 * failure. The two Crud methods let exceptions reach the caller and report success by looking for
 * "Sucesso!" in the reply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using ViewModel;
using EvreVik.ViewModel;

using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace EvreVik.classWebServiceRestFull
{
#pragma warning disable IDE1006 // Estilos de Nomenclatura
    public class classWebUnidade
    {
        private App app = Application.Current as App;
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Fetches all units with Operacao sUnidade into a fresh collection on each call. The
        /// collection is created before the request, so a failed request returns an empty list,
        /// never null.
        /// </summary>
        public async Task<ObservableCollection<classUnidade>> ListaUnidades()
        {
            ObservableCollection<classUnidade> ListUnidades = new ObservableCollection<classUnidade>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sUnidade" },
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Produto/Unidade.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var item in root.rows)
                    {
                        // id goes through Aux.StringToInt and unid_valor through
                        // Aux.ConverterParaDecimal. The last argument is false only when
                        // flgexcluir is "F" in any case, so "f" gives false while "T", "S" or ""
                        // give true. A null flgexcluir throws here, and the catch then returns
                        // only the rows added before it.
                        ListUnidades.Add(new classUnidade(
                            Aux.StringToInt(item.id),
                            item.sigla,
                            item.descricao,
                            Aux.ConverterParaDecimal(item.unid_valor),
                            (item.flgexcluir.ToUpper().Equals("F") == true ? false : true)
                            ));
                    }
                }
            }
            catch(Exception e)
            {
                // The full exception text is shown to the user in a message box and is not
                // rethrown, so callers see only an empty or shortened collection.
                MessageBox.Show(e.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            return ListUnidades;
        }


        /// <summary>
        /// Works like ListaUnidades but uses Operacao sUnidadeTipo and sends the caller's value
        /// under the exact key Paramentro. The reply is also trimmed before wrapping, which removes
        /// spaces around the array.
        /// </summary>
        public async Task<ObservableCollection<classUnidade>> ListaUnidadesTipo(String Paramentro)
        {
            ObservableCollection<classUnidade> ListUnidades = new ObservableCollection<classUnidade>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sUnidadeTipo" },
                         { "Paramentro", Paramentro },
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Produto/Unidade.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var item in root.rows)
                    {
                        ListUnidades.Add(new classUnidade(
                            Aux.StringToInt(item.id),
                            item.sigla,
                            item.descricao,
                            Aux.ConverterParaDecimal(item.unid_valor),
                            (item.flgexcluir.ToUpper().Equals("F") == true ? false : true)
                            ));
                    }
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(e.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            return ListUnidades;
        }


        /// <summary>
        /// Creates, updates or deletes a unit. Tipo is sent as Operacao, so the caller chooses the
        /// server action, and every value, including unid_valor and id, travels as a string. There
        /// is no try/catch, so network errors reach the caller.
        /// </summary>
        public async Task<Boolean> CrudExtUnidade(String Tipo, String sigla, String descricao, String unid_valor, String id)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", Tipo },
                    { "sigla", sigla },
                    { "descricao", descricao },
                    { "unid_valor", unid_valor },
                    { "id", id },
                    { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                };
                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Produto/Unidade.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                // Contains is a substring test: a reply with "Sucesso!" anywhere counts as
                // success, and any other reply returns false without showing a message.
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
        /// Sends the unit under the key Unidade with Operacao sExisteUnid. It returns the reply
        /// with tabs, Windows line breaks and outer spaces removed, leaving its meaning to the
        /// caller. On failure it shows a message box and returns an empty string.
        /// </summary>
        public async Task<String> VerifExisteUnid(String Unidade)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sExisteUnid" },
                        { "Unidade", Unidade },
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Produto/Unidade.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                    return responseString;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            return "";
        }

        /// <summary>
        /// Follows the same pattern as VerifExisteUnid, using Operacao sUnidUso and the product id
        /// sent as id_prod.
        /// </summary>
        public async Task<String> RetUnidUso(String id_prod)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sUnidUso" },
                        { "id_prod", id_prod },
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Produto/Unidade.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                    return responseString;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            return "";
        }

        /// <summary>
        /// Lists every unit conversion with Operacao sTodasConvUnidades as classConvUnidade items,
        /// trimming de, para and acao. A null in any of those three fields throws, so the list ends
        /// at the rows already added.
        /// </summary>
        public async Task<ObservableCollection<classConvUnidade>> TodasConvUnidades()
        {
            ObservableCollection<classConvUnidade> ListConvUnidades = new ObservableCollection<classConvUnidade>();
            RootConvUnidade root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sTodasConvUnidades" },
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Produto/Unidade.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootConvUnidade>(StringJson);

                    foreach (var item in root.rows)
                    {
                        ListConvUnidades.Add(new classConvUnidade(
                            Aux.StringToInt(item.id),
                            item.de.Trim(),
                            item.para.Trim(),
                            item.acao.Trim(),
                            Aux.ConverterParaDecimal(item.valor)
                            ));
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            return ListConvUnidades;
        }


        /// <summary>
        /// Works like TodasConvUnidades but sends the source unit as de with Operacao
        /// sDeConvUnidades, so the server returns only conversions from that unit.
        /// </summary>
        public async Task<ObservableCollection<classConvUnidade>> DeConvUnidades(String de)
        {
            ObservableCollection<classConvUnidade> ListConvUnidades = new ObservableCollection<classConvUnidade>();
            RootConvUnidade root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sDeConvUnidades" },
                        { "de", de },
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Produto/Unidade.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootConvUnidade>(StringJson);

                    foreach (var item in root.rows)
                    {
                        ListConvUnidades.Add(new classConvUnidade(
                            Aux.StringToInt(item.id),
                            item.de.Trim(),
                            item.para.Trim(),
                            item.acao.Trim(),
                            Aux.ConverterParaDecimal(item.valor)
                            ));
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            return ListConvUnidades;
        }

        /// <summary>
        /// Returns the sMaxId reply as an int after stripping whitespace: " 12\r\n" gives 12 and ""
        /// becomes "0", which gives 0. Non-numeric text makes Convert.ToInt32 throw
        /// FormatException, which shows a message box and also returns 0.
        /// </summary>
        public async Task<int> SelectMaxID()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sMaxId" },
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Produto/Unidade.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                    if(String.IsNullOrEmpty(StringJson) == true)
                        StringJson = "0";

                    return System.Convert.ToInt32(StringJson);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            return 0;
        }

        /// <summary>
        /// Sends UN upper-cased, so "kg" and "KG" produce the same request. The sPossibilidade
        /// reply becomes an int under the same empty-is-0 rule as SelectMaxID. A null UN throws
        /// inside the try, shows the message box and returns 0.
        /// </summary>
        public async Task<int> VerificaPossibilidade(String UN)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sPossibilidade" },
                        { "UN",  UN.ToUpper()},
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Produto/Unidade.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                    if (String.IsNullOrEmpty(StringJson) == true)
                        StringJson = "0";

                    return System.Convert.ToInt32(StringJson);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            return 0;
        }

        /// <summary>
        /// Creates, updates or deletes a conversion, with Tipo sent as Operacao. Like
        /// CrudExtUnidade it has no try/catch, and a reply containing "Sucesso!" counts as success.
        /// </summary>
        public async Task<Boolean> CrudConvUnidade(String Tipo, String de, String para, String acao, String valor, String id)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", Tipo },
                    { "de", de },
                    { "para", para },
                    { "acao", acao },
                    { "valor", valor },
                    { "id", id },
                    { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                };
                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Produto/Unidade.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    // Failure replies are shown to the user. A reply that mentions
                    // unidade_conversoes_idx is treated as an existing conversion for the same
                    // pair, and a message naming de -> para replaces the raw text; any other reply
                    // is shown as it is.
                    if(responseString.Contains("unidade_conversoes_idx") == false)
                    {
                        MessageBox.Show(responseString.ToString());
                    }
                    else
                    {
                        MessageBox.Show("Já existe uma conversão de " + de.Trim() + " -> " + para.Trim() + "\r\n\r\n" +
                            "Por favor cadastre uma conversao diferente.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    
                    return false;
                }
            }
        }
       
        /// <summary>
        /// Target for the rows wrapper used by the two unit list methods.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// One unit as sent by the server, with every field a string converted where it is used.
        /// flgexcluir must be non-null for the mapping to add the row.
        /// </summary>
        public class Row
        {
            public string id { get; set; }
            public string sigla { get; set; }
            public string descricao { get; set; }
            public string unid_valor { get; set; }
            public string flgexcluir { get; set; }
            public string tipo { get; set; }
        }
    }

#pragma warning restore IDE1006 // Estilos de Nomenclatura
}
