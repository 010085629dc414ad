/*
 * Wraps calls to a PHP web service that manages product records. The calls list products, read,
 * insert and delete product photos, insert, update and delete products, read the highest id and a
 * product code value, look up an id by code, and read folder sequence settings. Each method opens
 * its own HttpClient and posts an "Operacao" name, the company CNPJ with formatting stripped by
 * Aux.SemFormatacao, and its own parameters, then reads the reply body as text. Most calls send
 * form-urlencoded fields, while the photo select and insert calls send a JSON body. Write calls
 * count a reply containing "Sucesso!" as success. Exceptions are caught, printed to the console
 * and mapped to a default return, so a failed call and an empty result give the same value.
 */
using EvreVik.Email;
using Microsoft.Win32;
using Newtonsoft.Json;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using ViewModel;


namespace EvreVik.classWebServiceRestFull
{
    public class classWebProduto
    {
        /// <summary>
        /// Sends the server's reply text as an error report when DeleteFotoProduto or
        /// UpdadeSerialGrupo does not get "Sucesso!" back.
        /// </summary>
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Shared helper for the conversions done here: it strips CNPJ formatting and parses the
        /// server's string fields into int, decimal, bool and date values.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Used only by InsertProdutoNFeEntrada, to run one SQL statement straight against the
        /// database named by SharedVariables.apps.StrConn, bypassing the web service.
        /// </summary>
        ClassUpdate sql = new ClassUpdate();

        /// <summary>
        /// Posts the search text, search type and id_cliflor with operation "sProdutos" to
        /// Produto/Produto.php and builds one classProduto per returned row. The collection is
        /// created before the try block and returned whatever happens. If an exception is thrown
        /// partway through the rows, the products already added stay in the result and the rest are
        /// dropped.
        /// </summary>
        public async Task<ObservableCollection<classProduto>> ListaProduto(string Busca, string TipoBusca, int id_cliflor)
        {
            // Running position given to each classProduto as its first argument. It is
            // post-incremented per row, so the first product gets 0, the second 1, and so on, in
            // the order the server sent them.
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
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }

                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The server replies with a bare JSON array, so it is wrapped as an object
                    // with a "rows" property to match RootobjectProduto. Tabs and the platform
                    // newline are removed first. For example, [{"id_prod":"5"}] becomes
                    // {"rows":[{"id_prod":"5"}]}. An empty reply becomes {"rows":}, which fails to
                    // parse, so the catch below returns an empty list.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<RootobjectProduto>(StringJson);

                    // A reply of null deserializes with rows set to null. The loop then throws,
                    // and the catch turns that into an empty result.
                    foreach (RowProduto c in root.rows)
                    {
                        // These locals hold the values used when the server field is null or
                        // empty. Strings default to "" and decimals and most ints to 0.
                        // prod_origem, modbc and modbcst start at -1, so an absent value stays
                        // distinct from a real 0.
                        int id_marca = 0;
                        int prod_origem = -1;
                        int forn_padrao = 0;
                        int tipo_produto = 0;
                        int id_grupo = 0;
                        int cfop_entrada = 0;
                        int cfop_saida = 0;

                        int modbc = -1;
                        int modbcst = -1;

                        int id_tipo_servico = 0;

                        string codigo = "";
                        string descricao = "";
                        string desc_reduzida = "";
                        string localizador = "";
                        string unid_compra = "";
                        string cod_ncm = "";
                        string cod_cest = "";
                        string extipi = "";
                        string cst_ipi = "";
                        string enq_ipi = "";
                        string cst_icms = "";

                        string cod_barra_princ = "";
                        string nfci = "";
                        string cst_pis = "";
                        string cst_cofins = "";
                        string unid_dimensao = "";
                        string peso_unidade = "";

                        string ind_escala = "";
                        string cnpj_fab = "";

                        string inf_adprod = "";
                        string Cod_Clifor = "";
                        string unid_uso = "";


                        decimal aliq_icms = 0;
                        decimal aliq_icms_redu = 0;

                        decimal pcredsn = 0;
                        decimal icms_pfcpst = 0;
                        decimal predbcst = 0;
                        decimal picmsst = 0;
                        decimal pmvast = 0;
                        decimal predbc = 0;

                        decimal valor_venda = 0;

                        decimal peso = 0;

                        // Each of these fields is converted only when the server sent a non-empty
                        // string, so the defaults above survive missing data. Fields not guarded
                        // here are converted inline in the constructor call below, whatever their
                        // content.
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
                        

                        // Cod_Clifor takes cod_cliente when the server sent one and otherwise
                        // stays "".
                        try
                        {
                            if (!string.IsNullOrEmpty(c.cod_cliente)) { Cod_Clifor = c.cod_cliente; }
                        }
                        catch { Cod_Clifor = ""; }

                        // The constructor is fully positional, so this argument order must match
                        // classProduto's parameter list exactly. A swapped pair of same-typed
                        // arguments, such as two decimals, would compile and silently store values
                        // in the wrong fields. situacao, status_ra, valor_ipi, aux_cor,
                        // aux_tamanho and cst_desc pass through as raw strings, and the literal
                        // "F" fills one argument for every row.
                        ListProduto.Add(new classProduto(Index++, Aux.StringToInt(c.id_prod), id_grupo, tipo_produto, codigo, Cod_Clifor, descricao,
                         desc_reduzida, c.situacao, id_marca, localizador, unid_compra, unid_uso, Aux.StringToInt(c.num_ra), c.status_ra, Aux.StringToInt(c.id_conv), Aux.ConverterParaDecimal(c.val_conv),
                         Aux.ConverterParaDecimal(c.qtd_compras), Aux.ConvertToBoolean(c.gerar_etiqueta), Aux.ConvertToBoolean(c.controlar_estoque), Aux.ConvertToBoolean(c.soma_estoque),
                         peso, peso_unidade, Aux.ConverterParaDecimal(c.altura), Aux.ConverterParaDecimal(c.largura), Aux.ConverterParaDecimal(c.comprimento),
                         unid_dimensao, c.valor_ipi, Aux.ConverterParaDecimal(c.valor_cofins), Aux.ConverterParaDecimal(c.valor_iss), Aux.ConverterParaDecimal(c.valor_iof),
                         Aux.ConverterParaDecimal(c.valor_issqn), forn_padrao, Aux.ConvertToBoolean(c.cod_pai), Aux.ConvertToBoolean(c.contem_estrutura), prod_origem, cod_ncm, cod_cest,
                         ind_escala, cnpj_fab, extipi, cst_ipi, enq_ipi, cst_icms, aliq_icms, aliq_icms_redu, valor_venda, Aux.ConverterParaDecimal(c.margem_venda), inf_adprod, cod_barra_princ, nfci, cst_pis,
                         cst_cofins, Aux.ConverterParaDecimal(c.qtd_estq_mp), Aux.ConverterParaDecimal(c.qtd_estq_pe), Aux.ConverterParaDecimal(c.qtd_estq_pa), Aux.StringToInt(c.ax_padrao),
                         Aux.ConverterParaDecimal(c.custo_sem_imp), Aux.ConverterParaDecimal(c.custo_com_imp), "F", Aux.ConvertToBoolean(c.permite_venda_pdv), cfop_entrada, cfop_saida,
                         modbc, pcredsn, predbc, modbcst, pmvast, picmsst, predbcst, icms_pfcpst, Aux.ConverterParaDecimal(c.aliq_pis), Aux.ConverterParaDecimal(c.aliq_cofins), id_tipo_servico,
                         Aux.ConverterParaDecimal(c.estoq_min), Aux.ConvertToBoolean(c.em_promocao), Aux.ConverterParaData(c.data_ini_promo), Aux.ConverterParaData(c.data_fim_promo),
                         Aux.ConverterParaDecimal(c.prc_desc_promo), Aux.ConverterParaDecimal(c.vlr_desc_promo), c.aux_cor, c.aux_tamanho, c.cst_desc, Aux.ConverterParaDecimal(c.prc_desc_avista),
                         Aux.ConvertToBoolean(c.preferencial), Aux.ConvertToBoolean(c.desc_por_atacado)

                         ));
                    }

                }
            }
            catch (Exception ex)
            {
                // Covers network errors, malformed JSON and conversion errors alike. Each is only
                // written to the console, and the caller still receives the partly filled list.
                Console.WriteLine(ex.ToString());
            }

            return ListProduto;
        }

        /// <summary>
        /// Posts operation "sFotoProd" with the product id to AuxGeral/Imagens.php. It returns the
        /// reply with tabs and newlines removed and does no parsing, leaving that to the caller. It
        /// returns "" when an exception is caught.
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
                        { "myCNPJ",  Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    // Serializing the dictionary gives a flat JSON object with the three keys.
                    // This differs from the form-encoded posts elsewhere in this class, so the
                    // Imagens.php endpoint must read a JSON request body.
                    string stringPayload = JsonConvert.SerializeObject(values);
                    var content = new StringContent(stringPayload, Encoding.UTF8, ("appslication/json"));
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Imagens.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();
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
        /// Posts operation "dFotoProduto" as form fields to Servicos/ServicosCliente.php. It
        /// returns true only when the reply contains "Sucesso!". Otherwise the reply is e-mailed as
        /// an error report and false is returned, with no message shown to the user.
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
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Servicos/ServicosCliente.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        // The first argument is the label heading the error e-mail, followed by
                        // blank lines. The server's reply text forms the body.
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
        /// The caller supplies both the operation name and the product already serialized as JSON,
        /// so one method serves both insert and update. The outcome depends only on the text of the
        /// reply.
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
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }

                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();

                    // A clash with the unique product-code constraint is detected by matching the
                    // database error text inside the reply, and the user is told the code already
                    // exists. Any other failure returns false without a message.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else if (responseString.Contains("duplicate key value violates unique constraint \"produto_cad_codigo_key\""))
                        MessageBox.Show("Já existe um produto com este código!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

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
        /// Posts operation "iFotoProd" with the image data in imgsrc, the product id and the format
        /// as a JSON body to AuxGeral/Imagens.php. It returns true only when the reply contains
        /// "Sucesso!". A failure just returns false, with no e-mail or message box.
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
                        { "Formato", Formato },
                        { "myCNPJ",  Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    string stringPayload = JsonConvert.SerializeObject(values);
                    var content = new StringContent(stringPayload, Encoding.UTF8, ("appslication/json"));
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Imagens.php", content);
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
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Posts operation "uSerialGrupo" with the group id and Serial. On a reply without
        /// "Sucesso!" it prints the reply to the console, e-mails it and shows a generic save
        /// error, then returns false.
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
                        { "myCNPJ",  Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }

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

                        MessageBox.Show("Houve um erro ao salvar este produto", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
        /// Requests "sMaxId" and expects the reply to be a bare integer. After tabs and newlines
        /// are removed and the text is trimmed, an empty reply becomes "0" and so returns 0. For
        /// example, " 42\r\n" becomes "42" and returns 42. Non-numeric text makes Convert.ToInt32
        /// throw, which the catch turns into 0.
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
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }

                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();

                    if (String.IsNullOrEmpty(StringJson)) StringJson = "0";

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
        /// Uses the same parsing as SelectMaxID but with operation "sMaxCodProd". It returns the
        /// server's number exactly as sent, without adding to it. Empty or unparsable replies give
        /// 0.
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
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }

                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();

                    if (String.IsNullOrEmpty(StringJson)) StringJson = "0";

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
        /// Posts operation "dProduto" with the product id. A failure whose text names the
        /// estoque_movimentos_fk constraint means the product has stock movements, and the user is
        /// told it can no longer be deleted. Any other failure shows a generic delete error. Both
        /// paths return false.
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
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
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
                        if (responseString.Contains("estoque_movimentos_fk"))
                        {
                            MessageBox.Show("Este Produto já movimentou estoque e não pode mais ser excluido!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }

                        MessageBox.Show("Houve um erro ao deletar este produto", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
        /// Posts the product JSON with operation "iProdutoNFeEntrada". On failure it shows an error
        /// that includes the raw reply text, and it returns false.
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
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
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
                        // A reply naming cad_produto_pkey is treated as a primary-key clash. The
                        // PostgreSQL sequence produto_cad_id_prod_seq is then moved to the current
                        // max(id_prod), so a later insert draws an id above the existing ones. The
                        // method still returns false and does not retry the insert itself.
                        if (responseString.Contains("cad_produto_pkey"))
                        {
                            await sql.ExcSql(SharedVariables.apps.StrConn, "select setval('produto_cad_id_prod_seq', (select max(id_prod) from produto_cad));");
                        }

                        MessageBox.Show("Erro ao salvar este produto" + responseString, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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
        /// Posts operation "sIdProdByCodigo" and returns the trimmed reply as a string without
        /// parsing it, so any text the server sends is passed on. An empty reply and a caught
        /// exception both give "0".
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
                        {"codigo", codigo },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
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
        /// Posts operation "sAuxSeqPasta" and uses the same {"rows":...} wrapping as ListaProduto,
        /// with trimming added. Each row becomes a classSequencialPasta. num_sequencial and
        /// autonum_qtd are parsed to int, and mascara is passed unchanged. On any exception the
        /// rows collected so far are returned.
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
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/Produto.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = JsonConvert.DeserializeObject<RootSequencialPasta>(StringJson);

                    foreach (RowSequencialPasta c in root.rows)
                    {
                        ListSequencialPasta.Add(new classSequencialPasta(Aux.StringToInt(c.num_sequencial), Aux.StringToInt(c.autonum_qtd), c.mascara));
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListSequencialPasta;
        }
    }
}
