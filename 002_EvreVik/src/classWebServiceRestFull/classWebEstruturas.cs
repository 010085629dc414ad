/*
 * Wraps the product-structure web service. Every method posts form-encoded fields to
 * Estruturas/EstruturaProduto.php under SharedVariables.apps.UrlWebService: an Operacao code plus
 * the company CNPJ with its formatting stripped. The list methods take the bare JSON array the
 * server returns and wrap it as {"rows": ...}. They deserialize it with Newtonsoft.Json and map
 * each row's string fields into view-model objects through the classAuxiliarTelas converters.
 * ListaViewEstrutura, ListaEstrutura and ListaComposicao also choose a 16x16 tree icon for each
 * row from its flags. All methods except IncluirItemEstrutura catch exceptions, write them to the
 * console and return what they hold so far, and the write methods report success by finding
 * "Sucesso!" in the reply.
 */
using EvreVik.ViewModel;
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
    /// <summary>
    /// Keeps no per-request state in fields, and each method creates and disposes its own
    /// HttpClient, so calls can be awaited independently of one another.
    /// </summary>
    public class classWebEstruturas
    {
        /// <summary>
        /// The cast uses "as", so the field is null if Application.Current is not an App.
        /// </summary>
        App app = App.Current as App;
        /// <summary>
        /// Shared converter helper used to turn the service's string fields into ints, decimals,
        /// booleans and dates, and to strip formatting from the CNPJ before it is sent.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Fetches the structure rows for ID_Codigo and Tipo through operation sListaEstrutura and
        /// turns each row into a classViewEstrutura for display. The result collection is created
        /// before the try block and returned even when the request, the parse or a row conversion
        /// throws, so callers get an empty or partial list rather than an exception.
        /// </summary>
        public async Task<ObservableCollection<classViewEstrutura>> ListaViewEstrutura(string ID_Codigo, string Tipo)
        {
            ObservableCollection<classViewEstrutura> ListEstrutura = new ObservableCollection<classViewEstrutura>();
            RootEstrutura root;
            try
            {
                using (var client = new HttpClient())
                {
                    // Form fields read by the PHP endpoint; Operacao selects the server query, and
                    // ListaEstrutura sends the same operation with the same fields, so both
                    // methods receive identical rows.
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sListaEstrutura"},
                        { "ID_Codigo", ID_Codigo},
                        { "Tipo", Tipo},
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };
                    string StringJson = "";

                    // The request content is disposed as soon as the reply body has been read into
                    // StringJson; parsing happens afterwards, outside this block.
                    using (var content = new FormUrlEncodedContent(values))
                    {
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                        StringJson = await response.Content.ReadAsStringAsync();
                    }

                    // The service replies with a bare JSON array, so tabs and newlines are removed
                    // and the text is wrapped to fit RootEstrutura.rows. Example: a reply of
                    // [{"id":"5"}] becomes {"rows":[{"id":"5"}]}. An empty reply gives {"rows":},
                    // which does not parse, so control goes to the catch and the empty list is
                    // returned.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootEstrutura>(StringJson);

                    // If rows deserialize as null, this loop throws and the catch returns the list
                    // as it stands.
                    foreach (var c in root.rows)
                    {
                        // Both values are reset for every row; each branch below assigns an icon
                        // before the row is added.
                        string img_contem_estrutura = "";
                        string localizador = "";

                        // Rows that contain a structure of their own get folder icons. Each later
                        // check overrides the earlier ones, so precedence is pasta (orange), then
                        // item_fantasma (black), then the validity window (red), then the
                        // packing/check marks, then plain blue. Example: packing_list and
                        // check_list both true, not phantom and inside the window gives
                        // folder-mark-vd-vm; the same row with pasta true ends orange.
                        if (Aux.ConvertToBoolean(c.contem_estrutura))
                        {
                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\blue-folder.png";
                            // Both marks together give the combined icon; otherwise a single mark
                            // decides between the red-marked and green-marked folder.
                            if (Aux.ConvertToBoolean(c.packing_list) && Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vd-vm.png";
                            else if (Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vermelho.png";
                            else if (Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-verde.png";

                            // A phantom item shows black whatever its dates. Only non-phantom rows
                            // are tested against the window, turning red when the current time is
                            // on or before ini_validade or on or after fim_validade.
                            if (Aux.ConvertToBoolean(c.item_fantasma))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\black-folder.png";
                            else if (DateTime.Now <= Aux.ConverterParaData(c.ini_validade) || DateTime.Now >= Aux.ConverterParaData(c.fim_validade))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\red-folder.png";

                            // Checked last, so a pasta row shows orange over every other folder
                            // icon.
                            if (Aux.ConvertToBoolean(c.pasta))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\orange-folder.png";
                        }
                        else
                        {
                            // Leaf rows start as the ghost icon (phantom) or the leaf icon. A
                            // check/packing mark then replaces that start icon, and an invalid
                            // item finally shows the delete cross over everything. Example: a
                            // phantom with check_list true, packing_list false and item_valido
                            // true ends with mark_verde, not the ghost.
                            if (Aux.ConvertToBoolean(c.item_fantasma))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\ghost-icon.png";
                            else
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folha16x16.png";

                            // Mark order here tests both flags, then check_list alone, then
                            // packing_list alone.
                            if (Aux.ConvertToBoolean(c.check_list) && Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vd_vm.png";
                            else if (Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_verde.png";
                            else if (Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vermelho.png";

                            if (!Aux.ConvertToBoolean(c.item_valido))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\delete_x_16x16.png";
                        }

                        // A null or empty locator is passed on as an empty string, so the view
                        // model never gets null in this slot.
                        if (!string.IsNullOrEmpty(c.localizador))
                        {
                             localizador = c.localizador;
                        }

                        // Arguments are positional and must keep the classViewEstrutura
                        // constructor order. The literal zeros, the true flag and the zero
                        // Thickness take no value from the row. The "▷" marker is set only for
                        // rows that contain a structure.
                        ListEstrutura.Add(new classViewEstrutura(0, Aux.StringToInt(c.id), 0, 
                            Aux.StringToInt(c.id_pai), c.cod_pai, 
                            Aux.StringToInt(c.id_prod), Aux.StringToInt(c.id_grupo),
                            c.cod_prod, c.descricao, Aux.ConverterParaDecimal(c.qtd),
                            c.unid_uso, Aux.ConverterParaDecimal(c.peso),
                            Aux.ConvertToBoolean(c.flg_custo), Aux.ConvertToBoolean(c.check_list),
                            Aux.ConvertToBoolean(c.packing_list), Aux.ConvertToBoolean(c.tercerizado),
                            Aux.ConvertToBoolean(c.pasta), Aux.ConverterParaData(c.ini_validade),
                            Aux.ConverterParaData(c.fim_validade), Aux.ConvertToBoolean(c.item_fantasma),
                            Aux.ConvertToBoolean(c.contem_estrutura), Aux.ConvertToBoolean(c.item_valido),
                            img_contem_estrutura, Aux.ConverterParaDecimal(c.custo_com_imp),
                            Aux.ConverterParaDecimal(c.custo_sem_imp), 0, 0, localizador, 0,
                            Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque),
                            Aux.ConverterParaDecimal(c.qtd_estq_pa), true, new Thickness(0, 0, 0, 0),
                            Aux.ConvertToBoolean(c.contem_estrutura) ? "▷" : "", 
                            Aux.ConverterParaData(c.data_criacao)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console; nothing is shown to the user and the
                // caller cannot tell an error from an empty result.
                Console.WriteLine(ex.ToString());
            }

            return ListEstrutura;
        }
        /// <summary>
        /// Same request, wrapping, parsing and icon rules as ListaViewEstrutura, but builds
        /// classEstrutura objects, which take a shorter argument list without the extra constants
        /// and Thickness. Any change to the icon rules has to be repeated here, in
        /// ListaViewEstrutura and in ListaComposicao to keep the three consistent.
        /// </summary>
        public async Task<ObservableCollection<classEstrutura>> ListaEstrutura(string ID_Codigo, string Tipo)
        {
            ObservableCollection<classEstrutura> ListEstrutura = new ObservableCollection<classEstrutura>();
            RootEstrutura root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sListaEstrutura"},
                        { "ID_Codigo", ID_Codigo},
                        { "Tipo", Tipo},
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };
                    string StringJson = "";

                    using (var content = new FormUrlEncodedContent(values))
                    {
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                        StringJson = await response.Content.ReadAsStringAsync();
                    }

                    // Wrapped as {"rows": ...} in the same way as in ListaViewEstrutura, with the
                    // same empty-reply outcome.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootEstrutura>(StringJson);

                    foreach (var c in root.rows)
                    {
                        string img_contem_estrutura = "";
                        string localizador = "";

                        // Folder icon precedence matches ListaViewEstrutura: pasta, then phantom,
                        // then validity window, then marks, then blue.
                        if (Aux.ConvertToBoolean(c.contem_estrutura))
                        {
                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\blue-folder.png";
                            if (Aux.ConvertToBoolean(c.packing_list) && Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vd-vm.png";
                            else if (Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vermelho.png";
                            else if (Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-verde.png";

                            if (Aux.ConvertToBoolean(c.item_fantasma))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\black-folder.png";
                            else if (DateTime.Now <= Aux.ConverterParaData(c.ini_validade) || DateTime.Now >= Aux.ConverterParaData(c.fim_validade))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\red-folder.png";

                            if (Aux.ConvertToBoolean(c.pasta))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\orange-folder.png";
                        }
                        else
                        {
                            // Leaf icon rules match ListaViewEstrutura: ghost or leaf, then marks,
                            // then the delete cross for invalid items.
                            if (Aux.ConvertToBoolean(c.item_fantasma))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\ghost-icon.png";
                            else
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folha16x16.png";

                            if (Aux.ConvertToBoolean(c.check_list) && Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vd_vm.png";
                            else if (Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_verde.png";
                            else if (Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vermelho.png";

                            if (!Aux.ConvertToBoolean(c.item_valido))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\delete_x_16x16.png";
                        }

                        // A missing locator becomes an empty string.
                        if (!string.IsNullOrEmpty(c.localizador))
                        {
                            localizador = c.localizador;
                        }

                        // Positional arguments follow the classEstrutura constructor; localizador
                        // is followed by a literal 0 that comes from no row field.
                        ListEstrutura.Add(new classEstrutura(Aux.StringToInt(c.id),
                            Aux.StringToInt(c.id_pai), c.cod_pai, 
                            Aux.StringToInt(c.id_prod), Aux.StringToInt(c.id_grupo),
                            c.cod_prod, c.descricao, Aux.ConverterParaDecimal(c.qtd),
                            c.unid_uso, Aux.ConverterParaDecimal(c.peso),
                            Aux.ConvertToBoolean(c.flg_custo), Aux.ConvertToBoolean(c.check_list),
                            Aux.ConvertToBoolean(c.packing_list), Aux.ConvertToBoolean(c.tercerizado),
                            Aux.ConvertToBoolean(c.pasta), Aux.ConverterParaData(c.ini_validade),
                            Aux.ConverterParaData(c.fim_validade), Aux.ConvertToBoolean(c.item_fantasma),
                            Aux.ConvertToBoolean(c.contem_estrutura), Aux.ConvertToBoolean(c.item_valido),
                            img_contem_estrutura, Aux.ConverterParaDecimal(c.custo_com_imp), 
                            Aux.ConverterParaDecimal(c.custo_sem_imp), localizador, 0,
                            Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque),
                            Aux.ConverterParaDecimal(c.qtd_estq_pa)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListEstrutura;
        }
        /// <summary>
        /// Sends operation sEstSubstProduto with id_prod. Only id, id_pai, id_prod and qtd are read
        /// from each returned row. The remaining constructor arguments are fixed empty strings,
        /// zeros, false flags and DateTime.Now dates, so callers should read only those four fields
        /// from these objects.
        /// </summary>
        public async Task<ObservableCollection<classEstrutura>> SelectEstruturaParaSubstituirProduto(int id_prod)
        {
            ObservableCollection<classEstrutura> ListEstrutura = new ObservableCollection<classEstrutura>();
            // This method deserializes into RootobjectEstruturaQtd rather than RootEstrutura.
            RootobjectEstruturaQtd root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sEstSubstProduto"},
                        {"id_prod", id_prod.ToString()},
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };
                    using (var content = new FormUrlEncodedContent(values))
                    {
                        // Here the response is disposed as well, and parsing runs inside its using
                        // block.
                        using (var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content))
                        {
                            var StringJson = await response.Content.ReadAsStringAsync();
                            // No Trim is applied before wrapping, unlike the list methods;
                            // surrounding spaces sit outside the JSON tokens, which the parser
                            // skips.
                            StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                            root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootobjectEstruturaQtd>(StringJson);
                            foreach (var c in root.rows)
                            {
                                // The four row values go into the id, id_pai, id_prod and qtd
                                // positions; every other argument is a constant.
                                ListEstrutura.Add(new classEstrutura(Aux.StringToInt(c.id), Aux.StringToInt(c.id_pai), "", Aux.StringToInt(c.id_prod), 0, "", "", Aux.ConverterParaDecimal(c.qtd), 
                                    "", 0.0m, false, false, false, false, false, DateTime.Now, DateTime.Now, false, false, false,"", 
                                    0.0m, 0.0m, "", 0, 0, true, 0.0m));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListEstrutura;
        }
        /// <summary>
        /// Posts StrJSon unchanged under operation iEstrutura and returns true only when the reply
        /// contains "Sucesso!". There is no try/catch, so a failed request throws to the caller
        /// instead of returning false.
        /// </summary>
        public async Task<bool> IncluirItemEstrutura(string StrJSon)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "iEstrutura"},
                    { "StringJson", StrJSon},
                    {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                };

                using (var content = new FormUrlEncodedContent(values))
                {
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    // Tabs and newlines are removed before matching. Both checks are substring
                    // searches, so surrounding text in the reply does not stop a match.
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                    // The database's duplicate-key error on produto_estrutura_pkey is turned into
                    // a message that the same product cannot appear twice on one structure level.
                    // Any other failure text returns false with no message.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else if (responseString.Contains("duplicate key value violates unique constraint \"produto_estrutura_pkey\""))
                        MessageBox.Show("Um mesmo produto não pode conter duas vezes em um mesmo nível de estrutura!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);

                    return false;
                }
            }
        }
        /// <summary>
        /// Sends operation sEstruCusto with ID_PAI and maps each row's id_pai, id_prod,
        /// contem_estrutura and both cost figures into classCalcCusto. No totals are computed here;
        /// the list holds one entry per returned row.
        /// </summary>
        public async Task<ObservableCollection<classCalcCusto>> CustoEstrutura(int ID_PAI)
        {
            ObservableCollection<classCalcCusto> ListCusto = new ObservableCollection<classCalcCusto>();
            RootCalcCusto root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sEstruCusto"},
                        { "ID_PAI", ID_PAI.ToString()},
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };
                    using (var content = new FormUrlEncodedContent(values))
                    {
                        using (var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content))
                        {
                            var StringJson = await response.Content.ReadAsStringAsync();
                            // Same {"rows": ...} wrapping as the other list calls, without Trim.
                            StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                            root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootCalcCusto>(StringJson);
                            foreach (var c in root.rows)
                            {
                                ListCusto.Add(new classCalcCusto(Aux.StringToInt(c.id_pai), Aux.StringToInt(c.id_prod),
                                    Aux.ConvertToBoolean(c.contem_estrutura), Aux.ConverterParaDecimal(c.custo_com_imp), 
                                    Aux.ConverterParaDecimal(c.custo_sem_imp)));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListCusto;
        }
        /// <summary>
        /// Identical to ListaEstrutura except that the operation is sListaComposicao. The rows come
        /// from a different server query but are mapped and given icons by the same rules.
        /// </summary>
        public async Task<ObservableCollection<classEstrutura>> ListaComposicao(string ID_Codigo, string Tipo)
        {
            ObservableCollection<classEstrutura> ListComposicao = new ObservableCollection<classEstrutura>();
            RootEstrutura root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sListaComposicao"},
                        { "ID_Codigo", ID_Codigo},
                        { "Tipo", Tipo},
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };
                    string StringJson = "";

                    using (var content = new FormUrlEncodedContent(values))
                    {
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                        StringJson = await response.Content.ReadAsStringAsync();
                    }

                    // Wrapped as {"rows": ...}; an empty reply ends in the catch with an empty
                    // list.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootEstrutura>(StringJson);

                    foreach (var c in root.rows)
                    {
                        string img_contem_estrutura = "";
                        string localizador = "";

                        // Folder icon precedence: pasta, then phantom, then validity window, then
                        // marks, then blue.
                        if (Aux.ConvertToBoolean(c.contem_estrutura))
                        {
                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\blue-folder.png";
                            if (Aux.ConvertToBoolean(c.packing_list) && Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vd-vm.png";
                            else if (Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vermelho.png";
                            else if (Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-verde.png";

                            if (Aux.ConvertToBoolean(c.item_fantasma))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\black-folder.png";
                            else if (DateTime.Now <= Aux.ConverterParaData(c.ini_validade) || DateTime.Now >= Aux.ConverterParaData(c.fim_validade))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\red-folder.png";

                            if (Aux.ConvertToBoolean(c.pasta))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\orange-folder.png";
                        }
                        else
                        {
                            // Leaf icon rules: ghost or leaf, then marks, then the delete cross
                            // for invalid items.
                            if (Aux.ConvertToBoolean(c.item_fantasma))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\ghost-icon.png";
                            else
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folha16x16.png";

                            if (Aux.ConvertToBoolean(c.check_list) && Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vd_vm.png";
                            else if (Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_verde.png";
                            else if (Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vermelho.png";

                            if (!Aux.ConvertToBoolean(c.item_valido))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\delete_x_16x16.png";
                        }

                        if (!string.IsNullOrEmpty(c.localizador))
                        {
                            localizador = c.localizador;
                        }

                        // Same positional mapping as ListaEstrutura, including the literal 0 after
                        // localizador.
                        ListComposicao.Add(new classEstrutura(Aux.StringToInt(c.id),
                            Aux.StringToInt(c.id_pai), c.cod_pai,
                            Aux.StringToInt(c.id_prod), Aux.StringToInt(c.id_grupo),
                            c.cod_prod, c.descricao, Aux.ConverterParaDecimal(c.qtd),
                            c.unid_uso, Aux.ConverterParaDecimal(c.peso),
                            Aux.ConvertToBoolean(c.flg_custo), Aux.ConvertToBoolean(c.check_list),
                            Aux.ConvertToBoolean(c.packing_list), Aux.ConvertToBoolean(c.tercerizado),
                            Aux.ConvertToBoolean(c.pasta), Aux.ConverterParaData(c.ini_validade),
                            Aux.ConverterParaData(c.fim_validade), Aux.ConvertToBoolean(c.item_fantasma),
                            Aux.ConvertToBoolean(c.contem_estrutura), Aux.ConvertToBoolean(c.item_valido),
                            img_contem_estrutura, Aux.ConverterParaDecimal(c.custo_com_imp),
                            Aux.ConverterParaDecimal(c.custo_sem_imp), localizador, 0,
                            Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque),
                            Aux.ConverterParaDecimal(c.qtd_estq_pa)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListComposicao;
        }
        /// <summary>
        /// Sends operation sApenasNivel1MatPrima with ID_Codigo only, without Tipo. Rows are mapped
        /// into classEstruturaPCP, which carries no icon, and its first argument is always an empty
        /// string.
        /// </summary>
        public async Task<ObservableCollection<classEstruturaPCP>> ApenasNivel1MatPrima(string ID_Codigo)
        {
            ObservableCollection<classEstruturaPCP> ListMatPrimaNivel1 = new ObservableCollection<classEstruturaPCP>();
            RootEstruturaPCP root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sApenasNivel1MatPrima"},
                        { "ID_Codigo", ID_Codigo},
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };
                    FormUrlEncodedContent content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    // Deserializes into RootEstruturaPCP, whose rows expose the subset of fields
                    // read below.
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootEstruturaPCP>(StringJson);

                    foreach (var c in root.rows)
                    {
                        string localizador = "";

                        // A missing locator becomes an empty string, as in the other list methods.
                        if (!string.IsNullOrEmpty(c.localizador))
                            localizador = c.localizador;

                        ListMatPrimaNivel1.Add(new classEstruturaPCP("", Aux.StringToInt(c.id_pai), c.cod_pai,
                                            Aux.StringToInt(c.id_prod),
                                            c.cod_prod, c.descricao, Aux.ConverterParaDecimal(c.qtd),
                                            c.unid_uso, Aux.ConverterParaDecimal(c.peso),
                                            Aux.ConvertToBoolean(c.tercerizado),
                                            Aux.ConvertToBoolean(c.contem_estrutura), localizador,
                                            Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListMatPrimaNivel1;
        }
        /// <summary>
        /// Posts StringJson under operation iPasta. A reply without "Sucesso!" is shown to the user
        /// in full in a message box. An exception is written to the console, and that path also
        /// ends at the final return false.
        /// </summary>
        public async Task<bool> CriarPasta(string StringJson)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "iPasta"},
                        { "StringJson", StringJson },
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                    };

                    FormUrlEncodedContent content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    // Success is a substring match, so any reply that contains the marker counts.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                        MessageBox.Show(responseString, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return false;
        }
    }
}
