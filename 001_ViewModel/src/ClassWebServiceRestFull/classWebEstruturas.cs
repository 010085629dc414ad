/*
 * Client-side calls for the product-structure web service. Every public method posts a
 * form-encoded request to EstruturaProduto.php under SharedVariables.apps.UrlWebService, picks the
 * server action with an Operacao field, and sends the company CNPJ after passing it through
 * Aux.SemFormatacao. Read methods wrap the returned JSON array as {"rows": ...}, deserialize it
 * into a root type, and convert each string field through Aux into objects collected in an
 * ObservableCollection. The three structure-listing methods also pick an icon path for each row
 * from its flags and validity dates. Write methods count a reply as success when it contains the
 * text "Sucesso!", and most methods catch exceptions, log them to the console and return what they
 * have so far.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace ViewModel.ClassWebServiceRestFull
{
    /// <summary>
    /// Has no state apart from Aux. Each method creates and disposes its own HttpClient in a using
    /// block, so nothing at this level is reused between calls.
    /// </summary>
    public class classWebEstruturas
    {
        /// <summary>
        /// The one helper instance that every method uses to prepare the CNPJ field and to convert
        /// each row's string fields before they reach the model constructors.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Sends sListaEstrutura for the given code and type and returns classViewEstrutura rows.
        /// If the request or parsing fails, the collection returned is empty or holds only the rows
        /// added before the exception.
        /// </summary>
        public async Task<ObservableCollection<classViewEstrutura>> ListaViewEstrutura(string ID_Codigo, string Tipo)
        {
            // Created before the try so it can still be returned when the request or the parsing
            // throws.
            ObservableCollection<classViewEstrutura> ListEstrutura = new ObservableCollection<classViewEstrutura>();
            RootEstrutura root;
            try
            {
                using (var client = new HttpClient())
                {
                    // Form fields: Operacao selects the server action, and ID_Codigo and Tipo are
                    // sent exactly as given.
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao", "sListaEstrutura"},
                        {"ID_Codigo", ID_Codigo },
                        {"Tipo", Tipo },
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    string StringJson = "";
                    using (var content = new FormUrlEncodedContent(values))
                    {
                        // The body is read whatever the HTTP status is. A body that is not a JSON
                        // array makes deserialization throw, which ends in the catch below.
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                        StringJson = await response.Content.ReadAsStringAsync();
                    }
                    // The reply is a bare JSON array, so it is wrapped as an object whose rows
                    // property RootEstrutura maps. For example, [{"id":"5"}] becomes
                    // {"rows":[{"id":"5"}]}. An empty reply becomes {"rows":}, which fails to
                    // parse, so an empty list is returned.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = JsonConvert.DeserializeObject<RootEstrutura>(StringJson);

                    // Each row is mapped on its own. A literal null reply gives rows = null; the
                    // loop then throws, and the catch returns the empty collection.
                    foreach (var c in root.rows)
                    {
                        // Both values start as empty strings, so the constructor gets an empty
                        // locator instead of null when the row has none.
                        string img_contem_estrutura = "";
                        string localizador = "";
                        // Rows that have a sub-structure get folder icons. Later checks overwrite
                        // earlier ones, so priority rises in this order: blue folder, then
                        // check/packing marks, then phantom (black) or out-of-validity (red), then
                        // pasta (orange) over everything.
                        if (Aux.ConvertToBoolean(c.contem_estrutura))
                        {
                            // The paths use the WPF /Icons;component/ resource prefix to load
                            // images from the Icons assembly.
                            img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\blue-folder.png";
                            // If both flags are set, the row gets the combined mark. Otherwise
                            // packing_list alone gives folder-mark-vermelho and check_list alone
                            // gives folder-mark-verde; for example, packing_list true and
                            // check_list false gives folder-mark-vermelho.
                            if (Aux.ConvertToBoolean(c.packing_list) && Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vd-vm.png";
                            else if (Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-vermelho.png";
                            else if (Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folder-mark-verde.png";
                            // A phantom item overrides the marks, and only non-phantom rows have
                            // their validity window tested. The window counts as open only
                            // strictly between the two dates: if now equals ini_validade or
                            // fim_validade, the row already counts as outside and gets the red
                            // folder.
                            if (Aux.ConvertToBoolean(c.item_fantasma))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\black-folder.png";
                            else if (DateTime.Now <= Aux.ConverterParaData(c.ini_validade) || DateTime.Now >= Aux.ConverterParaData(c.fim_validade))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\red-folder.png";
                            // Tested last, so a pasta row shows the orange folder even when it is
                            // phantom, out of validity or marked.
                            if (Aux.ConvertToBoolean(c.pasta))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\orange-folder.png";
                        }
                        else
                        {

                            // Rows with no sub-structure start with a ghost icon (phantom) or a
                            // plain leaf icon. This branch does not look at the validity dates.
                            if (Aux.ConvertToBoolean(c.item_fantasma))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\ghost-icon.png";
                            else
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Folder\\folha16x16.png";
                            // Check and packing marks replace the ghost or leaf icon. For example,
                            // a phantom leaf with check_list true and packing_list false ends with
                            // mark_verde, not the ghost.
                            if (Aux.ConvertToBoolean(c.check_list) && Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vd_vm.png";
                            else if (Aux.ConvertToBoolean(c.check_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_verde.png";
                            else if (Aux.ConvertToBoolean(c.packing_list))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\Checks\\mark_vermelho.png";
                            // An invalid item replaces every other leaf icon with the delete
                            // cross, so item_valido has the highest priority in this branch.
                            if (!Aux.ConvertToBoolean(c.item_valido))
                                img_contem_estrutura = "/Icons;component/Imagens_16x16\\delete_x_16x16.png";
                        }
                        if (!String.IsNullOrEmpty(c.localizador))
                        {
                            localizador = c.localizador;
                        }
                        // Arguments are positional and must match the order of the
                        // classViewEstrutura constructor. Besides the converted row fields, fixed
                        // values are passed: two leading zeros, two Decimal.Zero values, a zero
                        // after localizador, true, a zero Thickness, "▷" for rows with a
                        // sub-structure (an empty string otherwise), and data_criacao last.
                        ListEstrutura.Add(new classViewEstrutura(0, Aux.StringToInt(c.id), 0, Aux.StringToInt(c.id_pai), c.cod_pai, Aux.StringToInt(c.id_prod), Aux.StringToInt(c.id_grupo),
                            c.cod_prod, c.descricao, Aux.ConverterParaDecimal(c.qtd), c.unid_uso, Aux.ConverterParaDecimal(c.peso), Aux.ConvertToBoolean(c.flg_custo), Aux.ConvertToBoolean(c.check_list),
                            Aux.ConvertToBoolean(c.packing_list), Aux.ConvertToBoolean(c.tercerizado), Aux.ConvertToBoolean(c.pasta), Aux.ConverterParaData(c.ini_validade), 
                            Aux.ConverterParaData(c.fim_validade), Aux.ConvertToBoolean(c.item_fantasma), Aux.ConvertToBoolean(c.contem_estrutura), Aux.ConvertToBoolean(c.item_valido), 
                            img_contem_estrutura, Aux.ConverterParaDecimal(c.custo_com_imp), Aux.ConverterParaDecimal(c.custo_sem_imp), Decimal.Zero, Decimal.Zero, localizador, 0, Aux.StringToInt(c.ax_padrao), 
                            Aux.ConvertToBoolean(c.controlar_estoque), Aux.ConverterParaDecimal(c.qtd_estq_pa), true, new Thickness(0,0,0,0), Aux.ConvertToBoolean(c.contem_estrutura)?"▷":"", Aux.ConverterParaData(c.data_criacao) ));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console and not rethrown, so the caller gets the
                // collection as it was when the failure happened.
                Console.WriteLine(ex.ToString());
            }
            return ListEstrutura;
        }

        /// <summary>
        /// Same request and icon rules as ListaViewEstrutura, but it builds classEstrutura objects.
        /// These take none of the extra values, such as the Thickness, the "▷" marker or the
        /// creation date.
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
                        {"Operacao", "sListaEstrutura"},
                        {"ID_Codigo", ID_Codigo },
                        {"Tipo", Tipo },
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    string StringJson = "";
                    using (var content = new FormUrlEncodedContent(values))
                    {
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                        StringJson = await response.Content.ReadAsStringAsync();
                    }
                    // Same array-to-rows wrapping and whitespace cleanup as ListaViewEstrutura.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = JsonConvert.DeserializeObject<RootEstrutura>(StringJson);

                    foreach (var c in root.rows)
                    {
                        string img_contem_estrutura = "";
                        string localizador = "";
                        // The icon rules match ListaViewEstrutura and ListaComposicao line for
                        // line. Keep all three in step when changing an icon or its priority.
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
                        if (!String.IsNullOrEmpty(c.localizador))
                        {
                            localizador = c.localizador;
                        }
                        // Differs from the classViewEstrutura call: there are no leading zeros and
                        // no Decimal.Zero pair, and localizador is followed by a literal 0 before
                        // ax_padrao.
                        ListEstrutura.Add(new classEstrutura(Aux.StringToInt(c.id), Aux.StringToInt(c.id_pai), c.cod_pai, Aux.StringToInt(c.id_prod), Aux.StringToInt(c.id_grupo),
                            c.cod_prod, c.descricao, Aux.ConverterParaDecimal(c.qtd), c.unid_uso, Aux.ConverterParaDecimal(c.peso), Aux.ConvertToBoolean(c.flg_custo), Aux.ConvertToBoolean(c.check_list),
                            Aux.ConvertToBoolean(c.packing_list), Aux.ConvertToBoolean(c.tercerizado), Aux.ConvertToBoolean(c.pasta), Aux.ConverterParaData(c.ini_validade), Aux.ConverterParaData(c.fim_validade), Aux.ConvertToBoolean(c.item_fantasma),
                            Aux.ConvertToBoolean(c.contem_estrutura), Aux.ConvertToBoolean(c.item_valido), img_contem_estrutura, Aux.ConverterParaDecimal(c.custo_com_imp), Aux.ConverterParaDecimal(c.custo_sem_imp), localizador, 0, Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque),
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
        /// Sends sEstSubstProduto for one product id and returns classEstrutura objects. Only id,
        /// id_pai, id_prod and qtd are read from each row.
        /// </summary>
        public async Task<ObservableCollection<classEstrutura>> SelectEstruturaParaSubstituirProduto(int id_prod)
        {
            ObservableCollection<classEstrutura> ListEstrutura = new ObservableCollection<classEstrutura>();
            RootobjectEstruturaQtd root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao", "sEstSubstProduto"},
                        {"id_prod", id_prod.ToString() },
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    using (var content = new FormUrlEncodedContent(values))
                    {
                        // Here the response is also disposed by its own using block, and all
                        // parsing happens inside it.
                        using (var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content))
                        {
                            string StringJson = await response.Content.ReadAsStringAsync();
                            // There is no Trim here, unlike ListaEstrutura. Surrounding spaces do
                            // not bother the JSON parser, but an empty reply still fails as
                            // {"rows":}.
                            StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                            root = JsonConvert.DeserializeObject<RootobjectEstruturaQtd>(StringJson);

                            foreach (var c in root.rows)
                            {
                                // Every field other than id, id_pai, id_prod and qtd gets a fixed
                                // value: empty strings, zeros, false flags, DateTime.Now for both
                                // validity dates, and true where ListaEstrutura passes
                                // controlar_estoque. These objects therefore carry no description,
                                // icon or cost.
                                ListEstrutura.Add(new classEstrutura(Aux.StringToInt(c.id), Aux.StringToInt(c.id_pai), "", Aux.StringToInt(c.id_prod), 0, "", "", Aux.ConverterParaDecimal(c.qtd), 
                                    "", 0, false, false, false, false, false, DateTime.Now, DateTime.Now, false, false, false, "", 0, 0, "", 0, 0, true, 0));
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
        /// Posts the caller's JSON string with Operacao iEstrutura and returns true when the reply
        /// contains "Sucesso!". There is no try/catch, so network and parsing exceptions reach the
        /// caller.
        /// </summary>
        public async Task<bool> IncluirItemEstrutura (string StrJSon)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                        {"Operacao", "iEstrutura"},
                        {"StringJson", StrJSon},
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                using (var content = new FormUrlEncodedContent(values))
                {
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    // Removing tabs and line breaks here only affects the substring tests below.
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                    // Success is found by substring, so any reply that contains Sucesso! counts,
                    // whatever else it holds.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        // A primary-key violation on produto_estrutura_pkey shows an information
                        // box saying the same product cannot appear twice at the same structure
                        // level. Any other failure returns false with no message.
                        if(responseString.Contains("duplicate key value violates unique constraint \"produto_estrutura_pkey\""))
                            MessageBox.Show("Um mesmo produto não pode conter duas vezes em um mesmo nível de estrutura!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Sends sEstruCusto for one parent id. It returns one classCalcCusto per row, holding
        /// parent id, product id, the contem_estrutura flag and both cost figures; no totals are
        /// computed here.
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
                        {"Operacao", "sEstruCusto"},
                        {"ID_PAI", ID_PAI.ToString() },
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    using (var content = new FormUrlEncodedContent(values))
                    {
                        using (var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content))
                        {
                            string StringJson = await response.Content.ReadAsStringAsync();
                            // Same wrapping as the other reads, without Trim. An empty or
                            // non-array reply ends in the catch with an empty list.
                            StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                            root = JsonConvert.DeserializeObject<RootCalcCusto>(StringJson);

                            foreach (var c in root.rows)
                            {
                                // Arguments are id_pai, id_prod, contem_estrutura, then the cost
                                // with taxes and the cost without taxes, in that order.
                                ListCusto.Add(new classCalcCusto(Aux.StringToInt(c.id_pai), Aux.StringToInt(c.id_prod), Aux.ConvertToBoolean(c.contem_estrutura), Aux.ConverterParaDecimal(c.custo_com_imp), Aux.ConverterParaDecimal(c.custo_sem_imp)));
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
        /// Same as ListaEstrutura, including the icon rules and the constructor order, except that
        /// the server action is sListaComposicao. Keep the two in step when either changes.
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
                        {"Operacao", "sListaComposicao"},
                        {"ID_Codigo", ID_Codigo },
                        {"Tipo", Tipo },
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    string StringJson = "";
                    using (var content = new FormUrlEncodedContent(values))
                    {
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                        StringJson = await response.Content.ReadAsStringAsync();
                    }
                    // Same wrapping and whitespace cleanup as ListaEstrutura.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = JsonConvert.DeserializeObject<RootEstrutura>(StringJson);

                    foreach (var c in root.rows)
                    {
                        string img_contem_estrutura = "";
                        string localizador = "";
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
                        if (!String.IsNullOrEmpty(c.localizador))
                        {
                            localizador = c.localizador;
                        }
                        // Same argument order as the classEstrutura call in ListaEstrutura, with
                        // the literal 0 between localizador and ax_padrao.
                        ListComposicao.Add(new classEstrutura(Aux.StringToInt(c.id), Aux.StringToInt(c.id_pai), c.cod_pai, Aux.StringToInt(c.id_prod), Aux.StringToInt(c.id_grupo),
                            c.cod_prod, c.descricao, Aux.ConverterParaDecimal(c.qtd), c.unid_uso, Aux.ConverterParaDecimal(c.peso), Aux.ConvertToBoolean(c.flg_custo), Aux.ConvertToBoolean(c.check_list),
                            Aux.ConvertToBoolean(c.packing_list), Aux.ConvertToBoolean(c.tercerizado), Aux.ConvertToBoolean(c.pasta), Aux.ConverterParaData(c.ini_validade), Aux.ConverterParaData(c.fim_validade), Aux.ConvertToBoolean(c.item_fantasma),
                            Aux.ConvertToBoolean(c.contem_estrutura), Aux.ConvertToBoolean(c.item_valido), img_contem_estrutura, Aux.ConverterParaDecimal(c.custo_com_imp), Aux.ConverterParaDecimal(c.custo_sem_imp), localizador, 0, Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque), 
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
        /// Sends sApenasNivel1MatPrima for a code and maps each row to classEstruturaPCP. No icon
        /// is chosen, and the first constructor argument here is always an empty string.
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
                        {"Operacao", "sApenasNivel1MatPrima"},
                        {"ID_Codigo", ID_Codigo },
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Same array-to-rows wrapping, with Trim, as the listing methods.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = JsonConvert.DeserializeObject<RootEstruturaPCP>(StringJson);

                    foreach (var c in root.rows)//table_name, id_pai, cod_pai, id_prod, cod_prod, descricao, qtd, unid_uso, peso, tercerizado, contem_estrutura, localizador, ax_padrao, controlar_estoque
                    {
                        string localizador = "";
                        // A null or empty locator becomes an empty string, as in the listing
                        // methods.
                        if (!string.IsNullOrEmpty(c.localizador))
                            localizador = c.localizador;
                        // Numbers and flags are converted through Aux; cod_pai, cod_prod,
                        // descricao and unid_uso are passed unchanged, as the reply gave them.
                        ListMatPrimaNivel1.Add(new classEstruturaPCP("", Aux.StringToInt(c.id_pai), c.cod_pai, Aux.StringToInt(c.id_prod), c.cod_prod, c.descricao, Aux.ConverterParaDecimal(c.qtd), c.unid_uso, Aux.ConverterParaDecimal(c.peso), 
                            Aux.ConvertToBoolean(c.tercerizado), Aux.ConvertToBoolean(c.contem_estrutura), localizador, Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque)));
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
        /// Sends the caller's JSON string with Operacao iPasta and returns true only when the reply
        /// contains "Sucesso!". Any other reply is shown to the user, and exceptions are logged to
        /// the console; both cases give false.
        /// </summary>
        public async Task<bool> CriarPasta(string StringJson)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao", "iPasta"},
                        {"StringJson", StringJson },
                        {"myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estruturas/EstruturaProduto.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        // The full reply text is shown as received, so whatever the server sent
                        // back, error text included, reaches the user.
                        MessageBox.Show(responseString, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // Reached after the message box or after a caught exception.
            return false;
        }
    }
}
