/*
 * Reads product groups from a PHP web service and forwards group changes to it. Both calls are
 * form-encoded POSTs to Produto/GrupoProduto.php that carry an Operacao field and the company
 * identifier from SharedVariables.apps. ListaGrupo wraps the returned JSON array so it
 * deserializes into Rootobject and its Row items, then converts each Row's string fields into a
 * classGrupoProd. CrudGrupoProduto passes caller-built JSON and reports success by scanning the
 * reply text. Each call creates and disposes its own HttpClient, and nothing is kept between calls
 * beyond the class's two fields.
 */
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebGrupoProduto
    {
        private App app = Application.Current as App;
        /// <summary>
        /// Helper used here only to strip the identifier sent with each request (SemFormatacao) and
        /// to turn string columns into numbers (StringToInt).
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Returns a new collection on every call, filled in the order the service sends the rows;
        /// an exception inside the loop leaves only the groups added before it.
        /// </summary>
        public async Task<ObservableCollection<classGrupoProd>> ListaGrupo()
        {
            ObservableCollection<classGrupoProd> ListGrupo = new ObservableCollection<classGrupoProd>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sGrupo" },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    // The HTTP status is not checked; whatever body comes back, even an error
                    // page, goes on to parsing, and a body that is not JSON ends in the catch
                    // below.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/GrupoProduto.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // The service replies with a bare JSON array, so it is wrapped as an object
                    // with a rows property to match Rootobject: [{"id_grupo":"1"}] becomes
                    // {"rows":[{"id_grupo":"1"}]}. Tabs and Environment.NewLine sequences are
                    // removed first; on Windows that sequence is "\r\n", so a lone "\n" stays in
                    // the text.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);
                    foreach (Row c in root.rows)
                    {
                        // A flag counts as false when it is "F" in any case or null; every other
                        // value, including an empty one, counts as true. Empty or null
                        // path and extension fields become "".
                        ListGrupo.Add(new classGrupoProd(Aux.StringToInt(c.id_grupo),
                                                         c.descricao,
                                                         c.mascara,
                                                         c.unidade_padrao,
                                                         c.contem_estrutura?.ToUpper().Equals("F") == false ? true : false,
                                                         Aux.StringToInt(c.mercgru_categoria),
                                                         Aux.StringToInt(c.mercgru_contabil),
                                                         c.classif,
                                                         c.permite_venda_pdv?.ToUpper().Equals("F") == false ? true : false,
                                                         Aux.StringToInt(c.autonum_qtd),
                                                         c.grupo_pai?.ToUpper().Equals("F") == false ? true : false,
                                                         string.IsNullOrEmpty(c.caminho_des_prod) ? "" : c.caminho_des_prod,
                                                         string.IsNullOrEmpty(c.ext_arquivo) ? "" : c.ext_arquivo,
                                                         string.IsNullOrEmpty(c.caminho_des_supri) ? "" : c.caminho_des_supri,
                                                         string.IsNullOrEmpty(c.ext_des_supri) ? "" : c.ext_des_supri,
                                                         c.somar_calc_estoque?.ToUpper().Equals("F") == false ? true : false,
                                                         Aux.StringToInt(c.num_sequencial),
                                                         Aux.StringToInt(c.ax_padrao),
                                                         null));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure (network errors, bad JSON, a null root or null rows) is shown to the
                // user, as the database path of SelectGrupoProduto.ListaGrupo does; the caller then
                // gets whatever was collected, possibly an empty list.
                MessageBox.Show("classWebGrupoProduto - ListaGrupo()" + "\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return ListGrupo;
        }

        /// <summary>
        /// Shape of the wrapped reply; the property name rows must match the key added when the
        /// array is wrapped.
        /// </summary>
        public class Rootobject
        {
            public classWebGrupoProduto.Row[] rows { get; set; }
        }

        /// <summary>
        /// One group as sent by the service; every value stays a string here and is converted only
        /// when the classGrupoProd is built.
        /// </summary>
        public class Row
        {
            public string id_grupo { get; set; }
            public string descricao { get; set; }
            public string mascara { get; set; }
            public string unidade_padrao { get; set; }
            public string contem_estrutura { get; set; }
            public string mercgru_categoria { get; set; }
            public string mercgru_reajustarpreco { get; set; }
            public string somar_calc_estoque { get; set; }
            public string mercgru_contabil { get; set; }
            public string permite_venda_pdv { get; set; }
            public string autonum_qtd { get; set; }
            public string classif { get; set; }
            public string grupo_pai { get; set; }
            public string caminho_des_prod { get; set; }
            public string ext_arquivo { get; set; }
            public string caminho_des_supri { get; set; }
            public string ext_des_supri { get; set; }
            public string num_sequencial { get; set; }
            public string ax_padrao { get; set; }
        }

        /// <summary>
        /// Insere Altera ou Exclui um Grupo
        /// </summary>
        public async Task<bool> CrudGrupoProduto(string Tipo, string StringJSon)
        {
            // Tipo goes out as the Operacao value and StringJSon is sent unchanged, so the caller
            // chooses the operation and builds the payload. Unlike ListaGrupo, nothing is caught
            // here, so network errors reach the caller as exceptions from the awaited task.
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", Tipo },
                    { "StringJSon", StringJSon },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/GrupoProduto.php", content);
                var responseString = await response.Content.ReadAsStringAsync();

                // Success is a substring match: any reply containing "Sucesso!" anywhere returns
                // true, whatever the HTTP status; every other reply, including an empty one,
                // returns false.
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
