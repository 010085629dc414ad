/*
 * Wraps one production-order web service that answers form-encoded POST requests at
 * SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php" and turns its replies
 * into view-model objects. Every request carries an "Operacao" value that selects the server
 * action, plus the company CNPJ with its formatting removed. List methods wrap the reply in
 * {"rows": ...}, deserialize it into a Root type with a rows collection, and convert each row's
 * string fields through the Aux helpers. Scalar methods read the reply as an int, a bool or raw
 * text instead. Failures are caught in each method, reported by email and message box, and turned
 * into an empty or partial collection, 0, false or the exception text.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using ViewModel;


namespace EvreVik.classWebServiceRestFull
{
    public class classWebOrdemProducao
    {
        /// <summary>
        /// Used only by ListaRelatoriOrdemAtrazo, which asks getByte to turn each order-phase icon
        /// into the byte array stored on the report item.
        /// </summary>
        private classFoto AuxImg = new classFoto();
        App app = Application.Current as App;

        /// <summary>
        /// Sends the exception text from every catch block below, so that errors are reported by
        /// email as well as shown on screen.
        /// </summary>
        EvreVik.Email.EnviaEmailSSL eEmail = new EvreVik.Email.EnviaEmailSSL();

        /// <summary>
        /// Shared conversion helper: it strips the CNPJ formatting, parses the string fields (ints,
        /// decimals, dates, booleans), and through MessagemErrosPostgres decides whether some
        /// errors are reported at all.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Posts sRelatoriOrdemAtrazo with the report type and returns one
        /// classRelatOrdemPoducaoAtrazo per row, each paired with an icon chosen from the row's
        /// fase_pedido code. If a failure happens partway, the rows already added are still
        /// returned.
        /// </summary>
        public async Task<ObservableCollection<classRelatOrdemPoducaoAtrazo>> ListaRelatoriOrdemAtrazo(string TipoRelatorio)
        {
            ObservableCollection<classRelatOrdemPoducaoAtrazo> ListRelatOrdemAtrazo = new ObservableCollection<classRelatOrdemPoducaoAtrazo>();
            try
            {
                // Each call builds its own HttpClient, and the using block disposes it once the
                // awaited reply has been read. No client is shared between methods.
                using (var client = new HttpClient())
                {
                    // The form fields sent to the PHP script. "Operacao" names the query, and
                    // myCNPJ goes through SemFormatacao so that the server receives the CNPJ
                    // without punctuation.
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sRelatoriOrdemAtrazo" },
                               { "TipoRelatorio", TipoRelatorio },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    // The reply body is read whatever the HTTP status code is. A body that is not
                    // a JSON array, such as an error page, makes the deserialization throw, and
                    // the catch below handles it.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    // The reply is expected to be a bare JSON array, so it is wrapped to match the
                    // Root type's rows property. For example, the body [{"id":"1"}] becomes
                    // {"rows":[{"id":"1"}]}. Tabs and Environment.NewLine sequences are removed
                    // everywhere, including inside string values. An empty body produces
                    // {"rows":}, which fails to parse and ends in the catch.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootRelatOrdemPoducaoAtrazo root = JsonConvert.DeserializeObject<RootRelatOrdemPoducaoAtrazo>(StringJson);

                    // Every field on the row arrives as a string and is converted here before it
                    // reaches the constructor.
                    foreach (RowRelatOrdemPoducaoAtrazo c in root.rows)
                    {
                        string fone = "";

                        // A null or empty phone number becomes "", so the item never holds null
                        // for fone.
                        if (!string.IsNullOrEmpty(c.fone))
                            fone = c.fone;

                        // Both stay null when fase_pedido matches no case in the switch, and the
                        // item is then built with a null image.
                        byte[] imgByte = null;
                        BitmapImage img = null;

                        // Codes -3 and 0 through 6 each select one icon. Any other result of
                        // StringToInt leaves the image unset.
                        switch (Aux.StringToInt(c.fase_pedido))
                        {
                            case -3:
                                // A pack URI that loads the icon from the resources of the
                                // assembly named Icons. getByte then converts the decoded bitmap
                                // to bytes for the item.
                                img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/star-icon16x16.png", UriKind.RelativeOrAbsolute));
                                imgByte = AuxImg.getByte(img);
                                break;
                            case 0:
                                img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
                                imgByte = AuxImg.getByte(img);
                                break;
                            case 1:
                                img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/teclado-add16x16.png", UriKind.RelativeOrAbsolute));
                                imgByte = AuxImg.getByte(img);
                                break;
                            case 2:
                                img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/Hourglass16x16.png", UriKind.RelativeOrAbsolute));
                                imgByte = AuxImg.getByte(img);
                                break;
                            case 3:
                                img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/vendas_16x16.png", UriKind.RelativeOrAbsolute));
                                imgByte = AuxImg.getByte(img);
                                break;
                            case 4:
                                img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/trabalho_16x16.png", UriKind.RelativeOrAbsolute));
                                imgByte = AuxImg.getByte(img);
                                break;
                            case 5:
                                img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/palet-04-20x20.png", UriKind.RelativeOrAbsolute));
                                imgByte = AuxImg.getByte(img);
                                break;
                            case 6:
                                img = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/caminhao_vm_16x16.png", UriKind.RelativeOrAbsolute));
                                imgByte = AuxImg.getByte(img);
                                break;
                        }

                        // fase_pedido is converted a second time, so the item keeps the numeric
                        // phase next to its icon. Dates go through ConverterParaData and
                        // quantities through ConverterParaDecimal.
                        ListRelatOrdemAtrazo.Add(new classRelatOrdemPoducaoAtrazo(Aux.StringToInt(c.fase_pedido), imgByte, Aux.StringToInt(c.id_pedido), Aux.StringToInt(c.id_clifor),
                            c.razaosocial, fone, Aux.StringToInt(c.id_prod), c.codigo, c.descricao, Aux.ConverterParaDecimal(c.qtd_pedido), Aux.ConverterParaDecimal(c.qtd_faltante),
                            c.unid_uso, Aux.ConverterParaData(c.data_pedido), Aux.ConverterParaData(c.data_entrega)
                            ));

                        imgByte = null;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // This method reports every exception. Unlike most methods below, it does not
                // first ask MessagemErrosPostgres whether the error should be suppressed.
                eEmail.EnviaErro("classWebOrdemProducao - ListaRelatoriOrdemAtrazo()", ex.ToString());
                MessageBox.Show("classWebOrdemProducao - ListaRelatoriOrdemAtrazo()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Empty when the request failed before any row was read, or partial when a row failed
            // during conversion.
            return ListRelatOrdemAtrazo;
        }


        /// <summary>
        /// Posts sListaOrdemProducao with the date range and search fields exactly as given, and
        /// maps each row to a classOrcamentoPedido. Optional fields receive fixed defaults when
        /// they are missing.
        /// </summary>
        public async Task<ObservableCollection<classOrcamentoPedido>> ListaOrdemProducao(string DataINI, string DataFIM, string Busca, string TipoBusca, string Coluna, string Texto)
        {
            ObservableCollection<classOrcamentoPedido> ListOrdemProducao = new ObservableCollection<classOrcamentoPedido>();
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sListaOrdemProducao" },
                               { "DataINI", DataINI },
                               { "DataFIM", DataFIM },
                               { "Busca", Busca },
                               { "TipoBusca", TipoBusca },
                               { "Coluna", Coluna },
                               { "Texto", Texto },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Same array-to-{"rows":...} wrapping as in ListaRelatoriOrdemAtrazo. An empty
                    // reply fails to parse and returns an empty collection through the catch.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootOrcamentoPedido root = JsonConvert.DeserializeObject<RootOrcamentoPedido>(StringJson);

                    foreach (RowOrcamentoPedido c in root.rows)
                    {
                        // Defaults used when the matching field is null or empty: "" for text and
                        // 0 for ids and counts. tipo_frete is the exception and starts at -1, so a
                        // missing freight type is not stored as 0.
                        string ped_obs = "";
                        string desc_prazo = "";
                        string fase_pcp = "";
                        string num_oc_cliente = "";
                        int id_transp = 0;
                        int tipo_frete = -1;
                        int fracionamento = 0;
                        int dias_atrazo = 0;
                        int id_email = 0;
                        int id_prazo_pag = 0;

                        string finalizacao_op = "";

                        string fone = "";
                        string email = "";

                        if (!string.IsNullOrEmpty(c.ped_obs))
                            ped_obs = c.ped_obs;

                        if (!string.IsNullOrEmpty(c.id_transp))
                            id_transp = Aux.StringToInt(c.id_transp);

                        // finalizacao_op is reformatted by FormatDataToString only when present.
                        // Otherwise the item receives "".
                        if (!string.IsNullOrEmpty(c.finalizacao_op))
                            finalizacao_op = Aux.FormatDataToString(c.finalizacao_op);

                        if (!string.IsNullOrEmpty(c.tipo_frete))
                            tipo_frete = Aux.StringToInt(c.tipo_frete);

                        if (!string.IsNullOrEmpty(c.fracionamento))
                            fracionamento = Aux.StringToInt(c.fracionamento);

                        if (!string.IsNullOrEmpty(c.id_prazo_pag))
                            id_prazo_pag = Aux.StringToInt(c.id_prazo_pag);

                        if (!string.IsNullOrEmpty(c.desc_prazo))
                            desc_prazo = c.desc_prazo;

                        if (!string.IsNullOrEmpty(c.fone))
                            fone = c.fone;

                        if (!string.IsNullOrEmpty(c.dias_atrazo))
                            dias_atrazo = Aux.StringToInt(c.dias_atrazo);

                        if (!string.IsNullOrEmpty(c.id_email))
                            id_email = Aux.StringToInt(c.id_email);

                        // email, fase_pcp and num_oc_cliente are trimmed, but only after the null
                        // check, so missing values become "" and not null.
                        if (!string.IsNullOrEmpty(c.email))
                            email = c.email.Trim();

                        if (!string.IsNullOrEmpty(c.fase_pcp))
                            fase_pcp = c.fase_pcp.Trim();

                        if (!string.IsNullOrEmpty(c.num_oc_cliente))
                            num_oc_cliente = c.num_oc_cliente.Trim();

                        // fase_pedido and tipo are trimmed with no null check. A row where either
                        // is null throws, the loop stops, and only the rows before it are
                        // returned. The three boolean flags go through ConvertToBoolean.
                        ListOrdemProducao.Add(new classOrcamentoPedido(Aux.StringToInt(c.id_pedido), Aux.StringToInt(c.id_clifor), c.cnpj_cpf, c.razaosocial, fone,
                            Aux.ConverterParaData(c.data_pedido), id_prazo_pag, desc_prazo, c.fase_pedido.Trim(),
                            Aux.ConverterParaDecimal(c.vlr_tot_ped), tipo_frete, Aux.StringToInt(c.id_user), ped_obs, finalizacao_op,
                            id_transp, Aux.ConvertToBoolean(c.orcamento_conf), fracionamento, dias_atrazo, Aux.ConvertToBoolean(c.cancelado), Aux.ConvertToBoolean(c.libera_producao), id_email, email, c.tipo.Trim(), fase_pcp,
                            num_oc_cliente, c.uf, Aux.StringToInt(c.id_representante)));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // When MessagemErrosPostgres returns true for the exception text, the error is
                // neither emailed nor shown here, and the caller still gets the collection built
                // so far.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - ListaOrdemProducao()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - ListaOrdemProducao()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return ListOrdemProducao;
        }


        /// <summary>
        /// Posts sListaDemandaOrdem for one order id and returns its demand items as classDemanda,
        /// including stock, purchase and reservation figures.
        /// </summary>
        public async Task<ObservableCollection<classDemanda>> ListaDemandaOrdem(string Id_pedido)
        {
            ObservableCollection<classDemanda> ListDemandaOrdem = new ObservableCollection<classDemanda>();
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sListaDemandaOrdem" },
                               { "Id_pedido", Id_pedido },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootDemanda root = JsonConvert.DeserializeObject<RootDemanda>(StringJson);

                    foreach (RowDemanda c in root.rows)
                    {
                        string localizador = "";

                        // A missing localizador becomes "", so the item never carries null for it.
                        if (!string.IsNullOrEmpty(c.localizador))
                            localizador = c.localizador;

                        // The stock figure depends on contem_estrutura. When it converts to true,
                        // qtd_estq_pa is used; otherwise qtd_estq_mp is used. For example, with
                        // qtd_estq_pa "12" and qtd_estq_mp "3", an item with a structure gets 12
                        // and one without gets 3.
                        ListDemandaOrdem.Add(new classDemanda(Aux.StringToInt(c.id_demanda), Aux.StringToInt(c.id_pedido), Aux.StringToInt(c.id_prod), c.codigo, c.descricao,
                            Aux.ConverterParaDecimal(c.qtd), c.unid_uso, Aux.ConvertToBoolean(c.tercerizado), Aux.ConvertToBoolean(c.contem_estrutura), Aux.ConvertToBoolean(c.cancelado),
                            localizador, Aux.ConvertToBoolean(c.contem_estrutura) ? Aux.ConverterParaDecimal(c.qtd_estq_pa) : Aux.ConverterParaDecimal(c.qtd_estq_mp),
                            Aux.ConverterParaDecimal(c.qtd_compras), Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque), Aux.ConvertToBoolean(c.tem_qtd_reservada),
                            Aux.ConverterParaDecimal(c.estoq_min)));
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - ListaDemandaOrdem()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - ListaDemandaOrdem()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return ListDemandaOrdem;
        }


        /// <summary>
        /// Asks the server whether the order already has a demand row for the product. It returns 1
        /// when the reply holds at least one row, and 0 when it holds none or when the request
        /// fails, so 0 alone does not tell an absent item from an error.
        /// </summary>
        public async Task<int> TemItemDemanda(string Id_pedido, string id_prod)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sTemItemDemanda" },
                               { "Id_pedido", Id_pedido },
                               { "id_prod", id_prod },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootDemanda root = JsonConvert.DeserializeObject<RootDemanda>(StringJson);

                    // The loop body runs at most once: the first row found proves that one exists,
                    // and the remaining rows are never looked at.
                    foreach (RowDemanda c in root.rows)
                    {
                        return 1;
                    }
                }
            }
            catch (System.Exception ex)
            {
                eEmail.EnviaErro("classWebOrdemProducao - TemItemDemanda()", ex.ToString());
                MessageBox.Show("classWebOrdemProducao - TemItemDemanda()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return 0;
        }


        /// <summary>
        /// Sends caller-built JSON under whichever Operacao the caller names. The result is true
        /// only when the reply text contains "Sucesso!".
        /// </summary>
        public async Task<bool> InsertOrUpdate(string Operacao, string StringJson)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // StringJson is sent as one form field, untouched. The caller is responsible
                    // for it matching what the chosen Operacao expects.
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", Operacao },
                               { "StringJson", StringJson },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // The test is a case-sensitive substring search, so "Sucesso!" anywhere in a
                    // longer message still counts as success.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        // Any other reply is shown to the user as it stands, and the method then
                        // falls through to return false.
                        MessageBox.Show(responseString, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (System.Exception ex)
            {
                eEmail.EnviaErro("classWebOrdemProducao - InsertOrUpdate()", ex.ToString());
                MessageBox.Show("classWebOrdemProducao - InsertOrUpdate()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return false;
        }


        /// <summary>
        /// Posts sDadosAuxProduto for a client and product pair, and returns the product's code,
        /// description, minimum sale quantity, IPI rate, default value, unit and stock on hand.
        /// </summary>
        public async Task<ObservableCollection<DadosAuxProduto>> ListaDadosAuxProduto(string id_clifor, string Id_Produto)
        {
            ObservableCollection<DadosAuxProduto> ListDadosAuxProduto = new ObservableCollection<DadosAuxProduto>();
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sDadosAuxProduto" },
                               { "id_clifor", id_clifor },
                               { "Id_Produto", Id_Produto },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootDadosAuxProduto root = JsonConvert.DeserializeObject<RootDadosAuxProduto>(StringJson);

                    foreach (RowDadosAuxProduto c in root.rows)
                    {
                        string aliq_ipi = "";
                        // The minimum sale quantity defaults to 1, not 0, when the field is
                        // missing. aliq_ipi stays a string and becomes "" when absent.
                        decimal qtd_min_venda = 1;

                        if (!string.IsNullOrEmpty(c.qtd_min_venda))
                            qtd_min_venda = Aux.ConverterParaDecimal(c.qtd_min_venda);

                        if (!string.IsNullOrEmpty(c.aliq_ipi))
                            aliq_ipi = c.aliq_ipi;

                        ListDadosAuxProduto.Add(new DadosAuxProduto(c.codigo, c.descricao, qtd_min_venda, aliq_ipi, Aux.StringToInt(c.ax_padrao), c.unid_uso, Aux.ConverterParaDecimal(c.em_estoq)));
                    }
                }
            }
            catch (System.Exception ex)
            {
                eEmail.EnviaErro("classWebOrdemProducao - ListaDadosAuxProduto()", ex.ToString());
                MessageBox.Show("classWebOrdemProducao - ListaDadosAuxProduto()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return ListDadosAuxProduto;
        }


        /// <summary>
        /// Posts iProduto with the product JSON and returns the server's reply text as it stands.
        /// No success check is made here, so the caller must read the text itself.
        /// </summary>
        public async Task<string> InsertProduto(string StringJson)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "iProduto" },
                               { "StringJson", StringJson },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    // The return sits inside the using block, so the client is disposed only after
                    // the awaited body read has finished.
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (System.Exception ex)
            {
                eEmail.EnviaErro("classWebOrdemProducao - InsertProduto()", ex.ToString());
                MessageBox.Show("classWebOrdemProducao - InsertProduto()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);

                // On failure the exception text is returned in place of a reply, so the caller
                // receives a string in both cases and can tell them apart only by content.
                return ex.ToString();
            }
        }


        /// <summary>
        /// Posts sLinhaProducao with only the CNPJ and returns every production line with its id,
        /// name and active flag.
        /// </summary>
        public async Task<ObservableCollection<classLinhaProducao>> ListaLinhaProducao()
        {
            ObservableCollection<classLinhaProducao> ListLinhaProducao = new ObservableCollection<classLinhaProducao>();
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sLinhaProducao" },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootLinhaProducao root = JsonConvert.DeserializeObject<RootLinhaProducao>(StringJson);

                    foreach (RowLinhaProducao c in root.rows)
                    {
                        ListLinhaProducao.Add(new classLinhaProducao(Aux.StringToInt(c.id), c.nome_linha, Aux.ConvertToBoolean(c.ativo)));
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - ListaLinhaProducao()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - ListaLinhaProducao()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return ListLinhaProducao;
        }


        /// <summary>
        /// Posts sProcessosRoteiro for a product and returns its routing steps, each numbered by
        /// its position in the reply.
        /// </summary>
        public async Task<ObservableCollection<classProcessosRoteiro>> ListaProcessosRoteiro(string id_prod)
        {
            ObservableCollection<classProcessosRoteiro> ListProcessosRoteiro = new ObservableCollection<classProcessosRoteiro>();
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sProcessosRoteiro" },
                               { "id_prod", id_prod },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootProcessosRoteiro root = JsonConvert.DeserializeObject<RootProcessosRoteiro>(StringJson);

                    // A local sequence counter that is not read from the server. The pre-increment
                    // gives the first row 1, the second 2 and so on, in the order the rows arrive.
                    int id_seq = 0;

                    foreach (RowProcessosRoteiro c in root.rows)
                    {
                        ListProcessosRoteiro.Add(new classProcessosRoteiro(Aux.StringToInt(c.id), Aux.StringToInt(c.id_estrutura), Aux.StringToInt(c.id_prod),
                            Aux.StringToInt(c.id_processo), Aux.StringToInt(c.id_linha), c.nome_linha, c.nome_processo, c.descricao_operacao,
                            Aux.ConverterParaDecimal(c.tempo_de_processo), ++id_seq));
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - ListaProcessosRoteiro()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - ListaProcessosRoteiro()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return ListProcessosRoteiro;
        }


        /// <summary>
        /// Posts sProcessos for one production line and returns its processes. A missing
        /// description becomes "".
        /// </summary>
        public async Task<ObservableCollection<classProcessos>> ListaProcessosProducao(string id_linha)
        {
            ObservableCollection<classProcessos> ListProcessosProducao = new ObservableCollection<classProcessos>();
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sProcessos" },
                               { "id_linha", id_linha },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootProcessos root = JsonConvert.DeserializeObject<RootProcessos>(StringJson);

                    foreach (RowProcessos c in root.rows)
                    {
                        string desc_processo = "";

                        if (!string.IsNullOrEmpty(c.desc_processo))
                            desc_processo = c.desc_processo;

                        ListProcessosProducao.Add(new classProcessos(Aux.StringToInt(c.id), Aux.StringToInt(c.id_linha), c.nome_processo, desc_processo, Aux.ConvertToBoolean(c.ativo)));
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - ListaProcessosProducao()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - ListaProcessosProducao()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return ListProcessosProducao;
        }


        /// <summary>
        /// Posts sMaxIdLinhaProducao with a line name and active flag, and reads the plain-text
        /// reply as an integer. It returns 0 for an empty reply or for a failure.
        /// </summary>
        public async Task<int> MaxIdLinhaProducao(string NomeLinha, string Ativo)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sMaxIdLinhaProducao" },
                               { "NomeLinha", NomeLinha },
                               { "Ativo", Ativo },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    // The reply is not JSON, so there is no wrapping. Only tabs and newlines are
                    // removed, and other surrounding spaces are left for StringToInt.
                    StringJson = StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "");

                    // Trim is used only for the emptiness test. For example, a reply of "  \r\n"
                    // becomes "  ", counts as empty and yields 0, while "15\r\n" becomes "15" and
                    // yields 15.
                    if (string.IsNullOrEmpty(StringJson.Trim()))
                        StringJson = "0";

                    return Aux.StringToInt(StringJson);
                }
            }
            catch (System.Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - MaxIdLinhaProducao()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - MaxIdLinhaProducao()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return 0;
        }


        /// <summary>
        /// Posts iSalvarProcesso with the process fields as strings and returns the integer the
        /// server replies with. An empty reply or a failure gives 0.
        /// </summary>
        public async Task<int> SalvarProcesso(string NomeProcesso, string DescProcesso, string Ativo, string id_linha)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "iSalvarProcesso" },
                               { "NomeProcesso", NomeProcesso },
                               { "DescProcesso", DescProcesso },
                               { "Ativo", Ativo },
                               { "id_linha", id_linha },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Same plain-text handling as MaxIdLinhaProducao: tabs and newlines are
                    // removed, and an all-blank reply is replaced by "0" before parsing.
                    StringJson = StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "");

                    if (string.IsNullOrEmpty(StringJson.Trim()))
                        StringJson = "0";

                    return Aux.StringToInt(StringJson);
                }
            }
            catch (System.Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - SalvarProcesso()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - SalvarProcesso()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return 0;
        }


        /// <summary>
        /// Posts sTodosProcessos and returns every process across all lines, each paired with its
        /// line id and line name.
        /// </summary>
        public async Task<ObservableCollection<classTodosProcessos>> ListaProcessosTodosProducao()
        {
            ObservableCollection<classTodosProcessos> ListProcessosTodosProducao = new ObservableCollection<classTodosProcessos>();
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sTodosProcessos" },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootTodosProcessos root = JsonConvert.DeserializeObject<RootTodosProcessos>(StringJson);

                    foreach (RowTodosProcessos c in root.rows)
                    {
                        ListProcessosTodosProducao.Add(new classTodosProcessos(Aux.StringToInt(c.id), Aux.StringToInt(c.id_linha), c.nome_linha, c.nome_processo));
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - ListaProcessosTodosProducao()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - ListaProcessosTodosProducao()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return ListProcessosTodosProducao;
        }


        /// <summary>
        /// Posts iSalvarRoteiro for one routing step, with every value (including the sequence
        /// number) passed as a string exactly as given. It returns the server's integer reply, or 0
        /// when the reply is blank or the call fails.
        /// </summary>
        public async Task<int> SalvarRoteiro(string id_prod, string id_processo, string descricao_operacao, string tempo_de_processo, string id_seq)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "iSalvarRoteiro" },
                               { "id_prod", id_prod },
                               { "id_processo", id_processo },
                               { "descricao_operacao", descricao_operacao },
                               { "tempo_de_processo", tempo_de_processo },
                               { "id_seq", id_seq },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    // The reply is treated as a bare number, handled the same way as in
                    // SalvarProcesso.
                    StringJson = StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "");

                    if (string.IsNullOrEmpty(StringJson.Trim()))
                        StringJson = "0";

                    return Aux.StringToInt(StringJson);
                }
            }
            catch (System.Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - SalvarRoteiro()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - SalvarRoteiro()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return 0;
        }


        /// <summary>
        /// Posts sItensPreParaRoteiros for an order and returns the items listed for it, with
        /// quantity, unit and the outsourced flag.
        /// </summary>
        public async Task<ObservableCollection<ItensPreParaRoteiro>> ListaItensPreParaRoteiros(string Id_pedido)
        {
            ObservableCollection<ItensPreParaRoteiro> ListItensPreParaRoteiro = new ObservableCollection<ItensPreParaRoteiro>();
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sItensPreParaRoteiros" },
                               { "Id_pedido", Id_pedido },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootPreParaRoteiro root = JsonConvert.DeserializeObject<RootPreParaRoteiro>(StringJson);

                    foreach (RowPreParaRoteiro c in root.rows)
                    {
                        // Each row is converted with no defaults, so null text fields are passed
                        // to the constructor as null.
                        ListItensPreParaRoteiro.Add(new ItensPreParaRoteiro(Aux.StringToInt(c.id_prod), c.codigo, c.descricao, Aux.ConverterParaDecimal(c.qtd), c.unid_uso, Aux.ConvertToBoolean(c.tercerizado)));
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - ListaItensPreParaRoteiros()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - ListaItensPreParaRoteiros()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return ListItensPreParaRoteiro;
        }


        /// <summary>
        /// Posts sRoteiroRelatorio for a product and returns flat report rows that join the
        /// product's code and description with each line, process and operation description.
        /// </summary>
        public async Task<ObservableCollection<classRoteiroRelatorio>> ListaRoteiroRelatorio(string Id_prod)
        {
            ObservableCollection<classRoteiroRelatorio> ListRoteiroRelatorio = new ObservableCollection<classRoteiroRelatorio>();
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                           {
                               { "Operacao", "sRoteiroRelatorio" },
                               { "Id_prod", Id_prod },
                               { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                           };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "OrdemProducao/OrdemProducao.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "").Trim() + "}";

                    // Atribuicao
                    RootRoteiroRelatorio root = JsonConvert.DeserializeObject<RootRoteiroRelatorio>(StringJson);

                    foreach (RowRoteiroRelatorio c in root.rows)
                    {
                        // Rows are added in the order the server sends them. No sequence number is
                        // added here, unlike in ListaProcessosRoteiro.
                        ListRoteiroRelatorio.Add(new classRoteiroRelatorio(Aux.StringToInt(c.id_prod), c.codigo, c.nome_linha, c.desc_prod, c.nome_processo, c.descricao_operacao));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // As in the other list methods, errors that MessagemErrosPostgres returns true for
                // are suppressed, and the caller gets an empty or partial collection.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    eEmail.EnviaErro("classWebOrdemProducao - ListaRoteiroRelatorio()", ex.ToString());
                    MessageBox.Show("classWebOrdemProducao - ListaRoteiroRelatorio()" + System.Environment.NewLine + System.Environment.NewLine + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return ListRoteiroRelatorio;
        }
    }
}
