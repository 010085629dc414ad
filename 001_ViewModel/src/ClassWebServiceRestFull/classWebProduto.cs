/*
 * Wraps a remote web service for product records. Each public method builds a dictionary holding
 * an "Operacao" code, its own arguments and the unformatted company CNPJ from
 * SharedVariables.apps, then posts it to a PHP script under SharedVariables.apps.UrlWebService and
 * reads the reply as text. Success is recognised by the reply containing "Sucesso!", and list
 * replies are JSON arrays deserialized row by row into view-model objects. Every method catches
 * its own exceptions, writes them to the console and returns a default value (empty list, "",
 * false, 0 or "0"), so callers never see an exception. Some failures also show a MessageBox, send
 * an error e-mail, or run SQL against the local database.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows;
using Npgsql;
using ViewModel.Email;

namespace ViewModel.ClassWebServiceRestFull
{
    /// <summary>
    /// Stateless between calls apart from the three helper instances below, which are created once
    /// per object and reused by every method.
    /// </summary>
    public class classWebProduto
    {
        /// <summary>
        /// Used by DeleteFotoProduto and UpdadeSerialGrupo to send the raw server reply by e-mail
        /// when an operation does not report success.
        /// </summary>
        private ViewModel.Email.EnviaEmailSSL email = new ViewModel.Email.EnviaEmailSSL();
        /// <summary>
        /// Supplies the string-to-int, string-to-decimal, string-to-bool and string-to-date
        /// conversions used on every field, and strips formatting from the CNPJ before it is sent.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Used only by InsertProdutoNFeEntrada to run a statement directly against the local
        /// database through SharedVariables.apps.StrConn.
        /// </summary>
        ClassUpdate sql = new ClassUpdate();

        /// <summary>
        /// Fetches products matching Busca and TipoBusca for the given id_cliflor. The server reply
        /// is turned into RootobjectProduto rows, and each row becomes one classProduto in reply
        /// order. Any failure returns the list as filled so far, which is usually empty.
        /// </summary>
        public async Task<ObservableCollection<classProduto>> ListaProduto(string Busca, string TipoBusca, int id_cliflor)
        {

            // Running position given to each classProduto. It starts at 0 for every call and goes
            // up by one per row, so it matches the item's index in the returned collection.
            int Index = 0;
            ObservableCollection<classProduto> ListProduto = new ObservableCollection<classProduto>();
            RootobjectProduto root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "sProdutos" },
                            { "Busca", Busca },
                            { "TipoBusca", TipoBusca },
                            { "id_cliflor", id_cliflor.ToString() },
                            { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}

                        };

                    var content = new FormUrlEncodedContent(values);

                    // Sent as form-url-encoded fields to Produto/Produto.php, the same script used
                    // by most of the other product operations here.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // The service replies with a bare JSON array, so it is wrapped as an object
                    // with a "rows" property to fit RootobjectProduto. Tabs and newlines are
                    // removed first. For example, [{"id_prod":"7"}] becomes
                    // {"rows":[{"id_prod":"7"}]}.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    // If the reply is not a JSON array, deserialization throws, or rows ends up
                    // null and the foreach throws. Either way the outer catch returns an empty
                    // list.
                    root = JsonConvert.DeserializeObject<RootobjectProduto>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // Per-row defaults used when a field is null or empty. prod_origem, modbc
                        // and modbcst default to -1 instead of 0, so an absent value can be told
                        // apart from a real 0 sent by the server.
                        int id_marca = 0; int prod_origem = -1;
                        int forn_padrao = 0; int tipo_produto = 0;
                        int id_grupo = 0; int cfop_entrada = 0;
                        int cfop_saida = 0; int modbc = -1;
                        int modbcst = -1; int id_tipo_servico = 0;
                        string codigo = ""; string descricao = "";
                        string desc_reduzida = ""; string localizador = "";
                        string unid_compra = ""; string cod_ncm = "";
                        string cod_cest = ""; string extipi = "";
                        string cst_ipi = ""; string enq_ipi = "";
                        string cst_icms = ""; string cod_barra_princ = "";
                        string nfci = ""; string cst_pis = "";
                        string cst_cofins = ""; string unid_dimensao = "";
                        string peso_unidade = ""; string ind_escala = "";
                        string cnpj_fab = ""; string inf_adprod = "";
                        string Cod_Clifor = ""; string unid_uso = "";
                        decimal aliq_icms = 0;
                        decimal aliq_icms_redu = 0;
                        decimal pcredsn = 0;
                        decimal icms_pfcpst = 0;
                        decimal predbcst = 0;
                        decimal picmsst = 0; decimal pmvast = 0;
                        decimal predbc = 0; decimal valor_venda = 0;
                        decimal peso = 0;

                        // Each field is converted only when it is non-empty. Otherwise the default
                        // above is kept, so Aux conversions never see null or "" for these fields.
                        if (!string.IsNullOrEmpty(c.id_grupo)) id_grupo = Aux.StringToInt(c.id_grupo);
                        if (!string.IsNullOrEmpty(c.tipo_produto)) tipo_produto = Aux.StringToInt(c.tipo_produto);
                        if (!string.IsNullOrEmpty(c.codigo)) codigo = c.codigo;
                        if (!string.IsNullOrEmpty(c.descricao)) descricao = c.descricao;
                        if (!string.IsNullOrEmpty(c.desc_reduzida)) desc_reduzida = c.desc_reduzida;
                        if (!string.IsNullOrEmpty(c.localizador)) localizador = c.localizador;
                        if (!string.IsNullOrEmpty(c.id_marca)) id_marca = Aux.StringToInt(c.id_marca);
                        if (!string.IsNullOrEmpty(c.unid_compra)) unid_compra = c.unid_compra;
                        if (!string.IsNullOrEmpty(c.unid_uso)) unid_uso = c.unid_uso;
                        if (!string.IsNullOrEmpty(c.prod_origem)) prod_origem = Aux.StringToInt(c.prod_origem);
                        if (!string.IsNullOrEmpty(c.cod_ncm)) cod_ncm = c.cod_ncm;
                        if (!string.IsNullOrEmpty(c.cod_cest)) cod_cest = c.cod_cest;
                        if (!string.IsNullOrEmpty(c.extipi)) extipi = c.extipi;
                        if (!string.IsNullOrEmpty(c.cst_ipi)) cst_ipi = c.cst_ipi;
                        if (!string.IsNullOrEmpty(c.enq_ipi)) enq_ipi = c.enq_ipi;
                        if (!string.IsNullOrEmpty(c.cst_icms)) cst_icms = c.cst_icms;
                        if (!string.IsNullOrEmpty(c.aliq_icms)) aliq_icms = Aux.ConverterParaDecimal(c.aliq_icms);
                        if (!string.IsNullOrEmpty(c.aliq_icms_redu)) aliq_icms_redu = Aux.ConverterParaDecimal(c.aliq_icms_redu);
                        if (!string.IsNullOrEmpty(c.valor_venda)) valor_venda = Aux.ConverterParaDecimal(c.valor_venda);
                        if (!string.IsNullOrEmpty(c.cod_barra_princ)) cod_barra_princ = c.cod_barra_princ;
                        if (!string.IsNullOrEmpty(c.nfci)) nfci = c.nfci;
                        if (!string.IsNullOrEmpty(c.cst_pis)) cst_pis = c.cst_pis;
                        if (!string.IsNullOrEmpty(c.cst_cofins)) cst_cofins = c.cst_cofins;
                        if (!string.IsNullOrEmpty(c.peso)) peso = Aux.ConverterParaDecimal(c.peso);
                        if (!string.IsNullOrEmpty(c.peso_unidade)) peso_unidade = c.peso_unidade;
                        if (!string.IsNullOrEmpty(c.unid_dimensao)) unid_dimensao = c.unid_dimensao;
                        if (!string.IsNullOrEmpty(c.ind_escala)) ind_escala = c.ind_escala;
                        if (!string.IsNullOrEmpty(c.cnpj_fab)) cnpj_fab = c.cnpj_fab;
                        if (!string.IsNullOrEmpty(c.forn_padrao)) forn_padrao = Aux.StringToInt(c.forn_padrao);
                        if (!string.IsNullOrEmpty(c.inf_adprod)) inf_adprod = c.inf_adprod;
                        if (!string.IsNullOrEmpty(c.cfop_entrada)) cfop_entrada = Aux.StringToInt(c.cfop_entrada);
                        if (!string.IsNullOrEmpty(c.cfop_saida)) cfop_saida = Aux.StringToInt(c.cfop_saida);
                        if (!string.IsNullOrEmpty(c.modbc)) modbc = Aux.StringToInt(c.modbc);
                        if (!string.IsNullOrEmpty(c.modbcst)) modbcst = Aux.StringToInt(c.modbcst);
                        if (!string.IsNullOrEmpty(c.pcredsn)) pcredsn = Aux.ConverterParaDecimal(c.pcredsn);
                        if (!string.IsNullOrEmpty(c.predbc)) predbc = Aux.ConverterParaDecimal(c.predbc);
                        if (!string.IsNullOrEmpty(c.pmvast)) pmvast = Aux.ConverterParaDecimal(c.pmvast);
                        if (!string.IsNullOrEmpty(c.picmsst)) picmsst = Aux.ConverterParaDecimal(c.picmsst);
                        if (!string.IsNullOrEmpty(c.predbcst)) predbcst = Aux.ConverterParaDecimal(c.predbcst);
                        if (!string.IsNullOrEmpty(c.icms_pfcpst)) icms_pfcpst = Aux.ConverterParaDecimal(c.icms_pfcpst);
                        if (!string.IsNullOrEmpty(c.id_tipo_servico)) id_tipo_servico = Aux.StringToInt(c.id_tipo_servico);

                        // Cod_Clifor stays "" when the row has no cod_cliente value.
                        try
                        {
                            if (!string.IsNullOrEmpty(c.cod_cliente))
                            {
                                Cod_Clifor = c.cod_cliente;
                            }
                        }
                        catch
                        {
                            Cod_Clifor = "";
                        }

                        // The constructor arguments are positional, so their order must match
                        // classProduto's constructor exactly. Moving or adding a field means
                        // changing both together. Fields not pre-checked above (id_prod, num_ra,
                        // val_conv, the stock quantities, the promotion dates and others) go
                        // straight into the Aux converters, so whatever those converters do with
                        // null or empty strings decides the result. c.situacao, c.status_ra,
                        // c.valor_ipi, c.aux_cor, c.aux_tamanho and c.cst_desc are passed through
                        // as raw strings.
                        ListProduto.Add(new classProduto(
                            Index++, Aux.StringToInt(c.id_prod), id_grupo,
                            tipo_produto, codigo, Cod_Clifor,
                            descricao, desc_reduzida,
                            c.situacao,
                            id_marca, localizador, unid_compra,
                            unid_uso, Aux.StringToInt(c.num_ra),
                            c.status_ra, Aux.StringToInt(c.id_conv),
                            Aux.ConverterParaDecimal(c.val_conv), Aux.ConverterParaDecimal(c.qtd_compras),
                            Aux.ConvertToBoolean(c.gerar_etiqueta), Aux.ConvertToBoolean(c.controlar_estoque),
                            Aux.ConvertToBoolean(c.soma_estoque), peso, c.peso_unidade == null ? "" : c.peso_unidade,
                            Aux.ConverterParaDecimal(c.altura), Aux.ConverterParaDecimal(c.largura),
                            Aux.ConverterParaDecimal(c.comprimento), c.unid_dimensao == null ? "" : c.unid_dimensao,
                            c.valor_ipi, Aux.ConverterParaDecimal(c.valor_cofins),
                            Aux.ConverterParaDecimal(c.valor_iss), Aux.ConverterParaDecimal(c.valor_iof),
                            Aux.ConverterParaDecimal(c.valor_issqn), forn_padrao,
                            Aux.ConvertToBoolean(c.cod_pai), Aux.ConvertToBoolean(c.contem_estrutura),
                            prod_origem, cod_ncm == null ? "" : cod_ncm,
                            cod_cest == null ? "" : cod_cest, ind_escala,
                            cnpj_fab, extipi == null ? "" : extipi,
                            cst_ipi, enq_ipi, cst_icms,
                            aliq_icms, aliq_icms_redu, valor_venda,
                            Aux.ConverterParaDecimal(c.margem_venda), inf_adprod,
                            cod_barra_princ, nfci, cst_pis, cst_cofins,
                            Aux.ConverterParaDecimal(c.qtd_estq_mp),
                            Aux.ConverterParaDecimal(c.qtd_estq_pe),
                            Aux.ConverterParaDecimal(c.qtd_estq_pa), Aux.StringToInt(c.ax_padrao),
                            Aux.ConverterParaDecimal(c.custo_sem_imp),
                            Aux.ConverterParaDecimal(c.custo_com_imp), "F",
                            Aux.ConvertToBoolean(c.permite_venda_pdv), cfop_entrada, cfop_saida,
                            modbc, pcredsn, predbc, modbcst, pmvast, picmsst, predbcst, icms_pfcpst, Aux.ConverterParaDecimal(c.aliq_pis),
                            Aux.ConverterParaDecimal(c.aliq_cofins), id_tipo_servico, Aux.ConverterParaDecimal(c.estoq_min),
                            Aux.ConvertToBoolean(c.em_promocao), Aux.ConverterParaData(c.data_ini_promo),
                            Aux.ConverterParaData(c.data_fim_promo), Aux.ConverterParaDecimal(c.prc_desc_promo), Aux.ConverterParaDecimal(c.vlr_desc_promo),
                            c.aux_cor, c.aux_tamanho, c.cst_desc, Aux.ConverterParaDecimal(c.prc_desc_avista),
                            Aux.ConvertToBoolean(c.preferencial), Aux.ConvertToBoolean(c.desc_por_atacado)
                            ));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part-way through the loop leaves the rows already added in
                // ListProduto, and that partial list is returned.
                Console.WriteLine(ex.ToString());
            }

            return ListProduto;
        }

        /// <summary>
        /// Gets the stored photo data for one product from AuxGeral/Imagens.php and returns the
        /// reply text with tabs and newlines removed. Returns "" when the request or read throws.
        /// </summary>
        public async Task<string> SelectFotoProduto(string Id_Produto)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "sFotoProd" },
                            { "Id_Produto", Id_Produto },
                            { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}

                        };

                    // Unlike the form posts elsewhere, the image endpoint gets the dictionary
                    // serialized as a JSON object, e.g.
                    // {"Operacao":"sFotoProd","Id_Produto":"7","myCNPJ":"..."}.
                    var stringPayload = Newtonsoft.Json.JsonConvert.SerializeObject(values);
                    var content = new StringContent(stringPayload, Encoding.UTF8, "appslication/json");

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Imagens.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    // The reply is returned without any check for "Sucesso!" or an error text, so
                    // an error message from the server reaches the caller as if it were photo
                    // data.
                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                    return responseString;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return "";
        }

        /// <summary>
        /// Asks the service to delete a product's photo and returns true only when the reply
        /// contains "Sucesso!". Any other reply is e-mailed as an error and gives false, as does an
        /// exception.
        /// </summary>
        public async Task<bool> DeleteFotoProduto(string Id_Produto)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "dFotoProduto" },
                        { "Id_Produto", Id_Produto },
                        { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}
                    };

                    var content = new FormUrlEncodedContent(values);

                    // Unlike the other photo calls, this one posts form fields to
                    // Servicos/ServicosCliente.php rather than to the image script.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Servicos/ServicosCliente.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        email.EnviaErro("classWebNCM - DeleteFotoProduto() \r\n\r\n\r\n", responseString.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Posts a product serialized as JSON in the StringJson form field, with the caller
        /// choosing the operation code, so one method serves both insert and update. Returns true
        /// only on "Sucesso!".
        /// </summary>
        public async Task<bool> InsertUpdateProduto(string Operacao, string StringJson)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", Operacao },
                        { "StringJson", StringJson },
                        { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    // Matching is done on substrings of the reply, so any reply text that includes
                    // "Sucesso!" counts as success.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else

                        if (responseString.Contains("duplicate key value violates unique constraint \"produto_cad_codigo_key\""))
                    {
                        // Only a unique-key violation on the product code gets a message to the
                        // user. Every other failure returns false without a message.
                        MessageBox.Show("Já existe um produto com este código!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Uploads a product image, with imgsrc as the image content and Formato as its format,
        /// posted as a JSON body to the same image script as SelectFotoProduto. Returns true only
        /// on "Sucesso!". No message or e-mail is produced on failure.
        /// </summary>
        public async Task<bool> InsertFotoProd(string imgsrc, string Id_produto, string Formato)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "iFotoProd" },
                            { "imgsrc", imgsrc },
                            { "Id_Produto", Id_produto },
                            { "Formato", Formato},
                            { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}
                        };

                    var stringPayload = Newtonsoft.Json.JsonConvert.SerializeObject(values);
                    var content = new StringContent(stringPayload, Encoding.UTF8, "appslication/json");

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Imagens.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Updates the serial value stored for a product group. On a reply without "Sucesso!" it
        /// logs to the console, e-mails the reply and shows a generic save-error message, then
        /// returns false.
        /// </summary>
        public async Task<bool> UpdadeSerialGrupo(string id_grupo, string Serial)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "uSerialGrupo" },
                        { "id_grupo", id_grupo },
                        { "Serial", Serial },
                        { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        Console.WriteLine(responseString.ToString());
                        email.EnviaErro("classWebNCM - UpdadeSerialGrupo() \r\n\r\n\r\n", responseString.ToString());
                        MessageBox.Show("Houve um erro ao salvar este produto", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Reads the highest product id from the service, whose reply is plain integer text.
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
                            { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}
                        };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Whitespace is stripped and a blank reply is read as 0. For example,
                    // "\t42\r\n" becomes "42" and then 42. Non-numeric text makes Convert.ToInt32
                    // throw FormatException, which the catch turns into 0.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                    if (string.IsNullOrEmpty(StringJson)) StringJson = "0";
                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // Because blank replies and failures both give 0, a caller cannot tell "no products"
            // from "request failed".
            return 0;
        }

        /// <summary>
        /// Same reading of a plain integer reply as SelectMaxID, but with the "sMaxCodProd"
        /// operation. A blank reply, a non-numeric reply or any exception gives 0.
        /// </summary>
        public async Task<int> ProximoValorCodigoProd()
        {
            try
            {

                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "sMaxCodProd" },
                            { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}
                        };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                    if (string.IsNullOrEmpty(StringJson)) StringJson = "0";
                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Deletes a product and returns true only on "Sucesso!". Every failure path shows a
        /// message and returns false.
        /// </summary>
        public async Task<bool> DeletarProduto(string Id_Produto)
        {

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "dProduto" },
                            { "Id_Produto", Id_Produto },
                            { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}
                        };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        // A reply naming the estoque_movimentos_fk constraint means the product
                        // has stock movements referencing it, and the user is told it can no
                        // longer be deleted. Any other failure gets a generic message.
                        if (responseString.Contains("estoque_movimentos_fk"))
                        {
                            MessageBox.Show("Este Produto já movimentou estoque e não pode mais ser excluido!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                        }
                        else
                        {
                            MessageBox.Show("Houve um erro ao deletar este produto", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Inserts a product built from an incoming NFe, passed as JSON in the StringJson field.
        /// Returns true only on "Sucesso!". Otherwise it shows the server reply to the user and
        /// returns false.
        /// </summary>
        public async Task<bool> InsertProdutoNFeEntrada(string StringJson)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "iProdutoNFeEntrada" },
                            { "StringJson", StringJson },
                            { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}
                        };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        // A reply naming cad_produto_pkey is a primary-key collision on the
                        // product id.
                        if (responseString.Contains("cad_produto_pkey"))
                        {
                            // PostgreSQL setval moves produto_cad_id_prod_seq to the current
                            // max(id_prod), so the next id the sequence hands out is above every
                            // existing row. This runs against the local connection string, not
                            // through the web service. The failed insert is not retried here, so
                            // the caller must submit it again.
                            await sql.ExcSql(SharedVariables.apps.StrConn, "select setval('produto_cad_id_prod_seq', (select max(id_prod) from produto_cad));");
                        }

                        MessageBox.Show("Erro ao salvar este produto" + responseString, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Looks up a product id by its code. It returns the trimmed reply text as a string, with
        /// "0" for a blank reply or an exception. The text is not checked to be numeric.
        /// </summary>
        public async Task<string> SelectIdProdByCodigo(string codigo)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "sIdProdByCodigo" },
                            { "codigo", codigo },
                            { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}
                        };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();
                    if (string.IsNullOrEmpty(StringJson)) StringJson = "0";
                    return StringJson;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return "0";
        }

        /// <summary>
        /// Fetches folder-sequence settings and builds one classSequencialPasta per row, from
        /// num_sequencial and autonum_qtd converted to int and mascara passed as is.
        /// </summary>
        public async Task<List<classSequencialPasta>> SelectSequencialPasta()
        {
            List<classSequencialPasta> ListSequencialPasta = new List<classSequencialPasta>();
            RootSequencialPasta root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "sAuxSeqPasta" },
                            { "myCNPJ", (Aux.SemFormatacao(SharedVariables.apps.myCNPJ))}
                        };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Uses the same "rows" wrapping as ListaProduto, with an extra Trim so leading
                    // or trailing spaces around the array do not matter. A non-array reply fails
                    // in deserialization or the loop and gives an empty list.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootSequencialPasta>(StringJson);

                    foreach (var c in root.rows)
                    {
                        ListSequencialPasta.Add(new classSequencialPasta(
                        Aux.StringToInt(c.num_sequencial), Aux.StringToInt(c.autonum_qtd), c.mascara));
                    }
                }
            }
            catch (Exception ex)
            {
                // As in ListaProduto, rows already added before an exception stay in the returned
                // list.
                Console.WriteLine(ex.ToString());
            }
            return ListSequencialPasta;
        }
    }
}
