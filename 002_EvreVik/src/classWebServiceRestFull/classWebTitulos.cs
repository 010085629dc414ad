/*
 * Reads and changes titles through one web service endpoint, Titulos/Titulos.php, where the
 * "Operacao" form field picks the server operation and every request also carries the CNPJ
 * stripped of formatting. The list methods turn the body into a JSON array wrapped as
 * {"rows":[...]}, deserialize it and map each string field into view-model objects, defaulting
 * empty fields. On any failure they write to the console and return what was built so far. The
 * write methods do not catch exceptions, so network errors reach the caller. They judge success by
 * text in the reply, and some of them show the reply and email it as an error.
 */
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebTitulos
    {
        private App app = Application.Current as App;
        /// <summary>
        /// Used by BaixaTitulo, InsertUpdateTitulo and DeletarDuplicata to send the server reply as
        /// an error message when it is not recognised as success.
        /// </summary>
        private EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Supplies the string-to-int, date, decimal and boolean conversions used while mapping
        /// rows, and removes formatting from the CNPJ sent with each request.
        /// </summary>
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Loads the title records for one document. The caller passes the ids as filters, and each
        /// row is mapped into a classCadastroTitulo. Empty fields fall back to defaults, so a row
        /// can lack most optional columns without breaking the mapping.
        /// </summary>
        public async Task<ObservableCollection<classCadastroTitulo>> ListaCadTitulo(string id_nfe, int id_nfs, int id_nfentrada, int id_avulso, string num_serie, string id_clifor, string TipoTitulo)
        {
            ObservableCollection<classCadastroTitulo> ListCadTitulo = new ObservableCollection<classCadastroTitulo>();

            RootobjectCadTitulo root;
            try
            {
                using (var client = new HttpClient())
                {
                    // The integer ids travel as their decimal text, so an id of 0 is sent as "0"
                    // rather than left out.
                    var values = new Dictionary<string, string>
                     {
                       { "Operacao", "sCadTitulos" },
                       { "id_nfe", id_nfe },
                       { "id_nfs", id_nfs.ToString()},
                       { "id_nfentrada", id_nfentrada.ToString() },
                       { "id_avulso", id_avulso.ToString() },
                       { "num_serie", num_serie},
                       { "id_clifor", id_clifor},
                       { "TipoTitulo", TipoTitulo },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    // Cria a Classe e Converte para Tirar os //
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    // The body is expected to be a bare JSON array; after tabs and newlines are
                    // removed it is wrapped as {"rows":[...]} to fill root.rows. An empty body
                    // gives invalid JSON and a "null" body gives null rows, and both end in the
                    // catch with an empty list.
                    root = JsonConvert.DeserializeObject<RootobjectCadTitulo>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // These defaults stand when the matching field is null or empty: zero for
                        // numbers, an empty string for text, DateTime.MinValue for the due date,
                        // and -5 for the series number.
                        uint num_nfe = 0;
                        int id_conta_contabil = 0;
                        int num_serie_nf = -5;
                        int Id_Clifor = 0;
                        int id_nf = 0;
                        int id_carteira = 0;
                        int metodpag = 0;
                        int id_prazo = 0;
                        int indpag = 0;
                        string obs = "";
                        string cod_banco = "";
                        string metodpag_nfe = "";
                        DateTime dvenc = DateTime.MinValue;
                        if (!string.IsNullOrEmpty(c.id_clifor))
                            Id_Clifor = Aux.StringToInt(c.id_clifor);
                        if (!string.IsNullOrEmpty(c.id_conta_contabil))
                            id_conta_contabil = Aux.StringToInt(c.id_conta_contabil);
                        if (!string.IsNullOrEmpty(c.id_nf))
                            id_nf = Aux.StringToInt(c.id_nf);
                        if (!string.IsNullOrEmpty(c.num_nfe))
                            num_nfe = (uint)Aux.StringToInt(c.num_nfe);
                        if (!string.IsNullOrEmpty(c.num_serie_nf))
                            num_serie_nf = Aux.StringToInt(c.num_serie_nf);
                        if (!string.IsNullOrEmpty(c.dvenc))
                            dvenc = Aux.ConverterParaData(c.dvenc);
                        if (!string.IsNullOrEmpty(c.obs))
                            obs = c.obs;
                        if (!string.IsNullOrEmpty(c.cod_banco))
                            cod_banco = c.cod_banco;
                        if (!string.IsNullOrEmpty(c.id_carteira))
                            id_carteira = Aux.StringToInt(c.id_carteira);
                        if (!string.IsNullOrEmpty(c.metodpag))
                            metodpag = Aux.StringToInt(c.metodpag);
                        if (!string.IsNullOrEmpty(c.id_prazo))
                            id_prazo = Aux.StringToInt(c.id_prazo);
                        if (!string.IsNullOrEmpty(c.metodpag_nfe))
                            metodpag_nfe = c.metodpag_nfe;
                        if (!string.IsNullOrEmpty(c.indpag))
                            indpag = Aux.StringToInt(c.indpag);
                        // These three are the method's own parameters, reused as per-row values. A
                        // row with a non-empty field overwrites them, and a row with an empty
                        // field keeps the value from the previous row or, for the first row, from
                        // the caller. For example, if row 1 has id_nfs "7" and row 2 has none,
                        // both rows get 7.
                        if (!string.IsNullOrEmpty(c.id_nfs))
                            id_nfs = Aux.StringToInt(c.id_nfs);
                        if (!string.IsNullOrEmpty(c.id_nfentrada))
                            id_nfentrada = Aux.StringToInt(c.id_nfentrada);
                        if (!string.IsNullOrEmpty(c.id_avulso))
                            id_avulso = Aux.StringToInt(c.id_avulso);

                        // Unlike the guarded fields above, id, data_lancamento, vdup, cancelado,
                        // pago and desconto are converted directly, so their handling of missing
                        // values depends entirely on the Aux helpers. ndup, tipo_titulo and xpag
                        // pass through as raw strings.
                        ListCadTitulo.Add(
                            new classCadastroTitulo(
                                Aux.StringToInt(c.id),
                                Id_Clifor,
                                id_nf,
                                num_nfe,
                                num_serie_nf,
                                c.ndup,
                                Aux.ConverterParaData(c.data_lancamento),
                                dvenc,
                                Aux.ConverterParaDecimal(c.vdup),
                                c.tipo_titulo,
                                id_conta_contabil,
                                obs,
                                Aux.ConvertToBoolean(c.cancelado),
                                metodpag,
                                cod_banco,
                                id_carteira,
                                id_prazo,
                                metodpag_nfe,
                                indpag,
                                Aux.ConvertToBoolean(c.pago),
                                id_nfs,
                                id_nfentrada,
                                id_avulso,
                                Aux.ConverterParaDecimal(c.desconto),
                                c.xpag
                            )
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the request, parsing or mapping only reaches the console; the
                // rows added before it are still returned.
                Console.WriteLine(ex.ToString());
            }

            return ListCadTitulo;
        }
        /// <summary>
        /// Loads receivable titles matching the date range, company name and column/text search,
        /// and builds display rows that include a status icon path and an overdue flag.
        /// </summary>
        public async Task<ObservableCollection<classTitulosReceber>> ListaTituloReceber(string DataINI, string DataFIM, string RazaoSocial, string TipoBusca, string TipoTitulo, string Coluna, string Texto)
        {
            ObservableCollection<classTitulosReceber> ListTituloReceber = new ObservableCollection<classTitulosReceber>();

            RootTitulosReceber root;
            try
            {
                using (var client = new HttpClient())
                {
                    // The filter strings are posted exactly as given, so their formats must be the
                    // ones the server expects.
                    var values = new Dictionary<string, string>
                     {
                       { "Operacao", "sTituloReceber" },
                       { "DataINI", DataINI},
                       { "DataFIM", DataFIM},
                       { "RazaoSocial", RazaoSocial},
                       { "TipoBusca", TipoBusca},
                       { "TipoTitulo", TipoTitulo},
                       { "Coluna", Coluna},
                       { "Texto", Texto},
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    // Cria a Classe e Converte para Tirar os //
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<RootTitulosReceber>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // Defaults apply when a field is null or empty; indpag starts at -1
                        // instead of 0, so a missing value stays distinct from a sent 0.
                        int metodpag = 0;
                        int id_conta_contabil = 0;
                        int num_serie_nf = 0;
                        int id_nfentrada = 0;
                        int id_nfs = 0;
                        int id_avulso = 0;
                        int num_nfe = 0;
                        int id_nf = 0;
                        int id_carteira = 0;
                        int indpag = -1;
                        string DataBaixa = "";
                        string imgPago = "";
                        string obs = "";
                        string cod_banco = "";
                        bool EmAtrazo = false;

                        // DataBaixa stays an empty string when the row has no settlement date;
                        // otherwise it is reformatted for display.
                        if (!string.IsNullOrEmpty(c.data_baixa))
                            DataBaixa = Aux.FormatDataToString(c.data_baixa);
                        // The icon is chosen in order: paid and not cancelled gets the checked
                        // image, then any cancelled row gets the X image, then protested gets the
                        // third image, and all others get the hourglass. A row that is both paid
                        // and cancelled therefore shows the X, and a cancelled row that is also
                        // protested shows the X too.
                        if (Aux.ConvertToBoolean(c.pago) && !Aux.ConvertToBoolean(c.cancelado))
                        {
                            imgPago = "/Icons;component/Imagens_16x16\\Checks\\azul_checked.png";
                        }
                        else if (Aux.ConvertToBoolean(c.cancelado))
                        {
                            imgPago = "/Icons;component/Imagens_16x16\\delete_X_16x16.png";
                        }
                        else if (Aux.ConvertToBoolean(c.protestado))
                            imgPago = "/Icons;component/Imagens_16x16\\martelo16x16.png";
                        else
                            imgPago = "/Icons;component/Imagens_16x16\\hourglass16x16.png";

                        if (!string.IsNullOrEmpty(c.metodpag))
                            metodpag = Aux.StringToInt(c.metodpag);
                        if (!string.IsNullOrEmpty(c.id_conta_contabil))
                            id_conta_contabil = Aux.StringToInt(c.id_conta_contabil);
                        if (!string.IsNullOrEmpty(c.id_nf))
                            id_nf = Aux.StringToInt(c.id_nf);
                        if (!string.IsNullOrEmpty(c.num_nfe))
                            num_nfe = Aux.StringToInt(c.num_nfe);
                        if (!string.IsNullOrEmpty(c.num_serie_nf))
                            num_serie_nf = Aux.StringToInt(c.num_serie_nf);
                        if (!string.IsNullOrEmpty(c.obs))
                            obs = c.obs;
                        if (!string.IsNullOrEmpty(c.cod_banco))
                            cod_banco = c.cod_banco;
                        if (!string.IsNullOrEmpty(c.id_carteira))
                            id_carteira = Aux.StringToInt(c.id_carteira);
                        if (!string.IsNullOrEmpty(c.indpag))
                            indpag = Aux.StringToInt(c.indpag);
                        if (!string.IsNullOrEmpty(c.id_nfentrada))
                            id_nfentrada = Aux.StringToInt(c.id_nfentrada);
                        if (!string.IsNullOrEmpty(c.id_nfs))
                            id_nfs = Aux.StringToInt(c.id_nfs);
                        if (!string.IsNullOrEmpty(c.id_avulso))
                            id_avulso = Aux.StringToInt(c.id_avulso);

                        // Overdue needs a positive dias_atrazo and an unpaid title. For example,
                        // dias_atrazo "3" with pago false gives true, while the same row with pago
                        // true gives false. Zero or negative days give false.
                        if (Aux.StringToInt(c.dias_atrazo) > 0 && !Aux.ConvertToBoolean(c.pago))
                            EmAtrazo = true;
                        else
                            EmAtrazo = false;

                        // Several arguments are passed straight through or fixed: the first string
                        // is always empty and the value after cancelado is always false.
                        // id_clifor, the dates, the amounts and the boolean flags go through the
                        // Aux converters without an empty check.
                        ListTituloReceber.Add(
                            new classTitulosReceber(
                                "",
                                imgPago,
                                Aux.StringToInt(c.id),
                                Aux.StringToInt(c.id_clifor),
                                id_nf,
                                id_nfentrada,
                                id_nfs,
                                id_avulso,
                                num_nfe,
                                num_serie_nf,
                                c.razaosocial,
                                c.ndup,
                                Aux.ConverterParaData(c.data_lancamento),
                                Aux.ConverterParaData(c.dvenc),
                                Aux.ConverterParaDecimal(c.vdup),
                                DataBaixa,
                                Aux.StringToInt(c.dias_atrazo),
                                Aux.ConvertToBoolean(c.pago),
                                c.tipo_titulo,
                                Aux.ConverterParaDecimal(c.juros),
                                Aux.ConverterParaDecimal(c.desconto),
                                Aux.ConverterParaDecimal(c.vpago),
                                Aux.ConvertToBoolean(c.cancelado),
                                false,
                                metodpag,
                                Aux.ConvertToBoolean(c.protestado),
                                id_conta_contabil,
                                obs,
                                cod_banco,
                                id_carteira,
                                indpag,
                                EmAtrazo,
                                Aux.ConvertToBoolean(c.cad_cliente),
                                Aux.ConvertToBoolean(c.cad_fornecedor),
                                Aux.ConvertToBoolean(c.cad_transportador),
                                Aux.ConvertToBoolean(c.cad_representante),
                                Aux.ConvertToBoolean(c.cad_funcionario),
                                c.metodpag_nfe,
                                c.xpag,
                                Aux.ConvertToBoolean(c.gerou_boleto),
                                c.boleto_aceito
                                )
                            );
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while mapping a row keeps the rows already added and returns them.
                Console.WriteLine(ex.ToString());
            }

            return ListTituloReceber;
        }
        /// <summary>
        /// Loads per-month totals for one year and title type; each row's mes and total become an
        /// AgrupamentoReceber.
        /// </summary>
        public async Task<ObservableCollection<AgrupamentoReceber>> ListaAgrupamento(string Ano, string TipoTitulo)
        {
            ObservableCollection<AgrupamentoReceber> ListAgrupamento = new ObservableCollection<AgrupamentoReceber>();

            RootobjectAgrup root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                     {
                       { "Operacao", "sTotais" },
                       { "Ano", Ano},
                       { "TipoTitulo", TipoTitulo},
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    // Cria a Classe e Converte para Tirar os //
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<RootobjectAgrup>(StringJson);

                    // Both fields are converted without an empty check, so missing values get
                    // whatever StringToInt and ConverterParaDecimal return for them.
                    foreach (var c in root.rows)
                    {
                        ListAgrupamento.Add(
                            new AgrupamentoReceber(
                                Aux.StringToInt(c.mes),
                                Aux.ConverterParaDecimal(c.total)
                                )
                            );
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListAgrupamento;
        }
        /// <summary>
        /// Sends a settlement payload, already serialized by the caller, under the operation name
        /// given in Tipo. Success means the reply contains "Sucesso!" anywhere. There is no
        /// try/catch, so network exceptions propagate to the caller.
        /// </summary>
        public async Task<bool> BaixaTitulo(string Tipo, string StringJSon)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                     {
                       { "Operacao", Tipo },
                       { "StringJSon", StringJSon},
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);

                HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

                string responseString = await response.Content.ReadAsStringAsync();
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    // Any other reply is shown to the user and emailed as an error before false is
                    // returned.
                    MessageBox.Show(responseString);
                    email.EnviaErro("Erro Baixa Titulos Web", responseString);
                    return false;
                }
            }
        }
        /// <summary>
        /// Cancels one title by id. It returns true only when the reply contains "Sucesso!", and on
        /// any other reply it returns false silently, with no message box or email. Exceptions
        /// propagate to the caller.
        /// </summary>
        public async Task<bool> CancelarTitulo(string id)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                     {
                       { "Operacao", "cTitulo" },
                       { "id", id},
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);

                HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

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
        /// Marks a title as protested, sending Valor and id as given. It follows the same
        /// "Sucesso!" substring test as CancelarTitulo and does not report failures. Exceptions
        /// propagate to the caller.
        /// </summary>
        public async Task<bool> ProtestaTitulo(string Valor, string id)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                     {
                       { "Operacao", "pTitulo"},
                       { "Valor", Valor},
                       { "id", id},
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);

                HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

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
        /// Posts a serialized title under the operation in Tipo and expects the reply to be a
        /// number. Callers read that number as the result, and 0 signals failure.
        /// </summary>
        public async Task<int> InsertUpdateTitulo(string Tipo, string StringJSon)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                     {
                       { "Operacao", Tipo },
                       { "StringJSon", StringJSon},
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);

                HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

                string responseString = await response.Content.ReadAsStringAsync();
                // Tabs and newlines are removed so that a reply such as "42" followed by a line
                // break passes the numeric check and parses to 42.
                responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");
                if (Aux.IsNumeric(responseString))
                {
                    return Aux.StringToInt(responseString);
                }
                else
                {
                    // A non-numeric reply is shown and emailed, then 0 is returned.
                    MessageBox.Show(responseString);
                    email.EnviaErro("Erro Insert Upadate Titulos Web", responseString);
                    return 0;
                }
            }
        }
        /// <summary>
        /// Asks the server for the highest title id; it returns 0 when the reply is empty,
        /// non-numeric or the request fails.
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
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");

                    // An empty reply becomes "0". Any other non-numeric text makes Convert.ToInt32
                    // throw, and the catch then returns 0.
                    if (string.IsNullOrEmpty(StringJson))
                        StringJson = "0";

                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return 0;
            }
        }
        /// <summary>
        /// Removes the duplicates linked to one NF-e and client/supplier id. Success is a reply
        /// containing "Sucesso!"; otherwise the reply is shown and emailed, and false is returned.
        /// Exceptions propagate to the caller.
        /// </summary>
        public async Task<bool> DeletarDuplicata(string Id_NFe, string id_clifor)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                     {
                       { "Operacao", "dDuplicata" },
                       { "Id_NFe", Id_NFe},
                       { "id_clifor", id_clifor},
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);

                HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

                string responseString = await response.Content.ReadAsStringAsync();
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    MessageBox.Show(responseString);
                    email.EnviaErro("Erro DeletarDuplicata Titulos Web", responseString);
                    return false;
                }
            }
        }
        /// <summary>
        /// Loads the payment detail lines of one NF-e into classDetPag items, defaulting indpag to
        /// -1 when it is empty.
        /// </summary>
        public async Task<ObservableCollection<classDetPag>> Lista_DetPag(string id_nfe)
        {
            ObservableCollection<classDetPag> List_detPag = new ObservableCollection<classDetPag>();

            RootDetPag root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                     {
                       { "Operacao", "sDetPag" },
                       { "id_nfe", id_nfe },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();

                    // Cria a Classe e Converte para Tirar os //
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    // Unlike the other list methods, the cleaned body is also trimmed before
                    // wrapping, so leading or trailing spaces around the array are dropped.
                    root = JsonConvert.DeserializeObject<RootDetPag>(StringJson);

                    foreach (var c in root.rows)
                    {
                        int indpag = -1;
                        if (!string.IsNullOrEmpty(c.indpag))
                            indpag = Aux.StringToInt(c.indpag);

                        // metodpag_nfe and xpag pass through as raw strings, while vdup and
                        // pdv_vlr_recebido go through the decimal converter.
                        List_detPag.Add(
                            new classDetPag(
                                c.metodpag_nfe,
                                Aux.ConverterParaDecimal(c.vdup),
                                Aux.ConverterParaDecimal(c.pdv_vlr_recebido),
                                indpag,
                                c.xpag
                            )
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return List_detPag;
        }
        /// <summary>
        /// Checks with the server whether a record already exists for this client/supplier id and
        /// due date. True means the reply contains "true" anywhere. Exceptions propagate to the
        /// caller.
        /// </summary>
        public async Task<bool> VerificaSeJaFoiCadastrado(string id_clifor, string DataVencimento)
        {
            using (var client = new HttpClient())
            {
                // Each slash in the due date becomes a dot, so a date typed as dd/MM/yyyy is sent
                // as dd.MM.yyyy; other formats are sent with only that substitution.
                var values = new Dictionary<string, string>
                     {
                       { "Operacao", "sBoletoSSL_OK" },
                       { "id_clifor", id_clifor },
                       { "DataVencimento", DataVencimento.Replace("/", ".") },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);

                HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Titulos/Titulos.php", content);

                string responseString = await response.Content.ReadAsStringAsync();
                // This is a plain substring test, so any reply that includes the text "true", even
                // inside a longer message, counts as true.
                if (responseString.Contains("true"))
                    return true;
                else
                    return false;
            }
        }
    }
}
