/*
 * Talks to the remote Licencas.php endpoint under SharedVariables.apps.UrlWebService by posting
 * form-encoded fields, where "Operacao" picks the action, and reads back plain text or a JSON
 * array. The read methods wrap the returned array as {"rows": ...} so Newtonsoft can deserialize
 * it into a root class whose rows property holds string-typed rows, then turn each row into a
 * typed view model through the classAuxiliarTelas converters. The write methods send either a
 * named operation or a Base64-encoded SQL statement, and look for markers such as "OK",
 * "Concluido" or "Erro!" in the reply text. SharedVariables.apps supplies the CNPJ and base URL
 * and receives the secret key, and SelectInfo falls back to the local version list loaded by
 * Controles when its request throws.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.classWebServiceRestFull
{
    /// <summary>
    /// Results of the read methods are kept in the public collections below as well as returned, so
    /// callers can bind to either.
    /// </summary>
    public class classWebBuscaLicenca
    {
        #region Principal
        App app = Application.Current as App;
        /// <summary>
        /// Used only by the offline fallback in SelectInfo, which fills its ListVersao from the
        /// local connection string.
        /// </summary>
        Controles sGerais = new Controles();
        /// <summary>
        /// Supplies SemFormatacao for stripping the CNPJ and the string-to-int/decimal/date/bool
        /// conversions used for every server row.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Replaced with a new instance on every SelectInfo call, so a caller holding the previous
        /// reference keeps the old rows rather than seeing the new ones.
        /// </summary>
        public ObservableCollection<ListLicenca> RetLicenca = new ObservableCollection<ListLicenca>();
        /// <summary>
        /// Replaced with a new instance on every SelectBoleto call, for the same reason as
        /// RetLicenca.
        /// </summary>
        public ObservableCollection<myBoletos> ListBoletos = new ObservableCollection<myBoletos>();

        /// <summary>
        /// Its rows property must keep the name "rows", because that is the key SelectBoleto wraps
        /// around the server's array before deserializing.
        /// </summary>
        public class rootBoletos
        {
            public rowBoletos[] rows { get; set; }
        }

        /// <summary>
        /// Every field is a string because the server replies with text values, and the numeric,
        /// date and day-count conversions happen in SelectBoleto.
        /// </summary>
        public class rowBoletos
        {
            public string id { get; set; }
            public string cnpj { get; set; }
            public string num_boleto { get; set; }
            public string vencimento { get; set; }
            public string dias { get; set; }
            public string valor { get; set; }
            public string pago { get; set; }
            public string cadastrado { get; set; }
        }

        /// <summary>
        /// Typed bill row for display; valor is already a decimal, vencimento is a short date
        /// string in the current culture and dias_atraso comes from the server's "dias" field.
        /// </summary>
        public class myBoletos
        {
            public string id_boleto { get; set; }
            public string cnpj { get; set; }
            public string num_boleto { get; set; }
            public decimal valor { get; set; }
            public string vencimento { get; set; }
            public string pago { get; set; }
            public string cadastrado { get; set; }
            public int dias_atraso { get; set; }

            public myBoletos(string id_boleto, string cnpj, string num_boleto, decimal valor, string vencimento, string pago, string cadastrado, int dias_atraso)
            {
                this.id_boleto = id_boleto;
                this.cnpj = cnpj;
                this.num_boleto = num_boleto;
                this.valor = valor;
                this.vencimento = vencimento;
                this.pago = pago;
                this.cadastrado = cadastrado;
                this.dias_atraso = dias_atraso;
            }
        }

        /// <summary>
        /// Posts "sBoletos" with the unformatted CNPJ and maps each returned row into ListBoletos.
        /// Any exception is written to the console and the method returns whatever rows were added
        /// before it, which may be none.
        /// </summary>
        public async Task<ObservableCollection<myBoletos>> SelectBoleto()
        {
            // Reset first so repeated calls do not pile rows onto the previous result.
            ListBoletos = new ObservableCollection<myBoletos>();
            rootBoletos root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string> {
                                        { "Operacao", "sBoletos"},
                                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"ControleSSL/Licencas.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // A reply of [{"id":"7",...}] becomes {"rows":[{"id":"7",...}]}. A reply of
                    // null becomes {"rows":null}, so root.rows is null and the foreach throws,
                    // leaving an empty list via the catch; a reply that is not JSON makes the
                    // deserializer throw instead.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, String.Empty) + "}"; 
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<rootBoletos>(StringJson);
                    foreach (rowBoletos c in root.rows)
                    {
                        // A failed conversion on any row throws out of the loop, so later rows are
                        // not added.
                        ListBoletos.Add(new myBoletos(c.id, c.cnpj, c.num_boleto, Aux.ConverterParaDecimal(c.valor), Aux.ConverterParaData(c.vencimento).ToShortDateString(), c.pago, c.cadastrado, Aux.StringToInt(c.dias)));
                    }
                }
            }
            catch (Exception e )
            {
                Console.WriteLine(e.ToString());
            }
            return ListBoletos;
        }

        /// <summary>
        /// Returns one of three shapes: the server's licence rows, a single placeholder when the
        /// CNPJ is unknown, or the local version rows when anything in the request or parsing
        /// throws.
        /// </summary>
        public async Task<ObservableCollection<ListLicenca>> SelectInfo()
        {
            // A fresh collection per call, so the fallback in the catch appends only to rows added
            // during this call.
            RetLicenca = new ObservableCollection<ListLicenca>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string> {
                                        { "Operacao", "sClifor"},
                                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"ControleSSL/Licencas.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, String.Empty) + "}";

                    // The "not registered" marker is checked on the text before deserializing
                    // because that reply is not a JSON array. When it is found, a single entry
                    // with id 0, one licence, version "0", the marker as chave_secreta,
                    // tipo_versao "F" and comprado false is returned.
                    if (!StringJson.Contains("CNPJ-NAO CADASTRADO"))
                    {
                        root = Newtonsoft.Json.JsonConvert.DeserializeObject<Rootobject>(StringJson);
                        foreach (RetornoLicenca c in root.rows)
                        {
                            RetLicenca.Add(new ListLicenca(
                              Aux.StringToInt(c.id),
                              c.num_licencas,
                              c.versao,
                              c.chave_secreta,
                              Aux.ConvertToBoolean(c.atualizar),
                              c.tipo_versao,
                              Aux.ConverterParaData(c.datacadastro),
                              Aux.ConvertToBoolean(c.comprado),
                              Aux.ConverterParaDecimal(c.valor_mensal))); }
                        // Returning inside the using still disposes the HttpClient.
                        return RetLicenca;
                    }
                    else { RetLicenca.Add(new ListLicenca(0, "1", "0", "CNPJ-NAO CADASTRADO", false, "F", DateTime.Now, false, 0)); return RetLicenca; }

                }
            }
            catch (Exception)//Efetua a Leitura pelo banco sem internet _______________________________________________________#
            {
                // Reached for any exception, including malformed JSON or a failed conversion, not
                // only when the network is unavailable.
                await sGerais.ListaVersao(SharedVariables.apps.StrConn);
                foreach (global::ViewModel.ClassVersao c in sGerais.ListVersao)
                {
                    // The local machine count goes into num_licencas as text and also sets
                    // comprado: qtd_maq of -1 gives false, while 0 or 5 give true. chave_secreta
                    // is "SEM INTERNET" so callers can tell these rows apart.
                    RetLicenca.Add(new ListLicenca(0, c.qtd_maq.ToString(), c.versao_app, "SEM INTERNET", false, "", DateTime.Now, c.qtd_maq < 0 ? false : true, 0));
                }
                return RetLicenca;
            }
        }

        /// <summary>
        /// Typed licence record; num_licencas stays a string so the offline fallback and the
        /// placeholder can store counts such as "1" or "-1" directly.
        /// </summary>
        public class ListLicenca
        {
            public int id { get; set; }
            public string num_licencas { get; set; }
            public string versao { get; set; }
            public string chave_secreta { get; set; }
            public bool atualizar { get; set; }
            public string tipo_versao { get; set; }
            public DateTime datacadastro { get; set; }
            public bool comprado { get; set; }
            public decimal valor_mensal { get; set; }

            public ListLicenca(int id, string num_licencas, string versao, string chave_secreta, bool atualizar, string tipo_versao, DateTime datacadastro, bool comprado, decimal valor_mensal)
            {
                this.id = id;
                this.num_licencas = num_licencas;
                this.versao = versao;
                this.chave_secreta = chave_secreta;
                this.atualizar = atualizar;
                this.tipo_versao = tipo_versao;
                this.datacadastro = datacadastro;
                this.comprado = comprado;
                this.valor_mensal = valor_mensal;
            }
        }
        #endregion

        #region Classes internas
        /// <summary>
        /// Deserialization target for the wrapped "sClifor" reply in SelectInfo.
        /// </summary>
        public class Rootobject
        {
            public RetornoLicenca[] rows { get; set; }
        }

        /// <summary>
        /// Every field arrives as text; SelectInfo converts id, atualizar, datacadastro, comprado
        /// and valor_mensal.
        /// </summary>
        public class RetornoLicenca
        {
            public string id { get; set; }
            public string num_licencas { get; set; }
            public string versao { get; set; }
            public string chave_secreta { get; set; }
            public string atualizar { get; set; }
            public string tipo_versao { get; set; }
            public string datacadastro { get; set; }
            public string comprado { get; set; }
            public string valor_mensal { get; set; }
        }

        public class rootZALLENIX
        {
            public IEnumerable<Clifor> Items { get; set; }
        }

        /// <summary>
        /// Serialized by CadClifor, so these property names become the JSON keys sent to the server
        /// and renaming one changes the payload.
        /// </summary>
        public class Clifor
        {
            public string cnpj_cpf { get; set; }
            public string tipojuridico { get; set; }
            public string razaosocial { get; set; }
            public string nomefantasia { get; set; }
            public string logradouro { get; set; }
            public string numero { get; set; }
            public string complemento { get; set; }
            public string bairro { get; set; }
            public string cep { get; set; }
            public string uf { get; set; }
            public string codcidade { get; set; }
            public string cidade { get; set; }
            public string versao { get; set; }
            public Clifor(string cnpj_cpf, string tipojuridico, string razaosocial, string nomefantasia, string logradouro, string numero, string complemento, string bairro, string cep, string uf, string codcidade, string cidade, string versao)
            {
                this.cnpj_cpf = cnpj_cpf;
                this.tipojuridico = tipojuridico;
                this.razaosocial = razaosocial;
                this.nomefantasia = nomefantasia;
                this.logradouro = logradouro;
                this.numero = numero;
                this.complemento = complemento;
                this.bairro = bairro;
                this.cep = cep;
                this.uf = uf;
                this.codcidade = codcidade;
                this.cidade = cidade;
                this.versao = versao;
            }
        }
        #endregion

        #region Atualiza Licenca
        /// <summary>
        /// Builds an UPDATE that sets num_licencas to '-1' for the given id and posts it as Base64
        /// under the "SQL" operation. Any exception yields false.
        /// </summary>
        public async Task<bool> BloqueiaLicencasNoWs(int id_cliSSL)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes("update clifor set num_licencas= '-1' where id='" + id_cliSSL.ToString()+"';");
                // The server receives the statement as Base64 of its UTF-8 bytes, which uses only
                // letters, digits, '+', '/' and '='.
                var SQL = Convert.ToBase64String(bytes);
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string> {
                                        { "Operacao", "SQL"},
                                        { "SQL", SQL }
                                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"ControleSSL/Licencas.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, string.Empty);
                    if (!StringJson.Contains("OK")) { return true; }
                }
            }
            catch (Exception) { return false; }
            return false;
        }

        /// <summary>
        /// Asks the server whether a database exists for the CNPJ. On a reply containing
        /// "Concluido" it stores the text between the first and second '-' as chaveSecretaRecebida,
        /// so "Concluido-ab12" stores "ab12".
        /// </summary>
        public async Task<bool> VerificaSeBaseWebExiste(String CNPJ)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string> {
                                    { "Operacao", "VerificaSeBancoExiste"},
                                    { "myCNPJ", Aux.SemFormatacao(CNPJ) }
                        };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"ControleSSL/Licencas.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, string.Empty);
                    if (StringJson.Contains("Concluido"))
                    {
                        // If the reply contains "Concluido" but no '-', Split gives one element
                        // and [1] throws; the catch logs it and the method returns false.
                        SharedVariables.apps.chaveSecretaRecebida = StringJson.Split('-')[1];
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception Erro) { Debug.WriteLine(Erro.Message.ToString()); }
            return false;
        }

        /// <summary>
        /// Loads the local client list through SelectsClifor, copies each entry into a Clifor
        /// stamped with Versao, and hands the JSON array to TransmiteAsync. ListaClifor runs
        /// outside any try, so its exceptions reach the caller.
        /// </summary>
        public async Task<bool> CadClifor(String StrConn, String Versao)
        {
            Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
            List<Clifor> myData = new System.Collections.Generic.List<Clifor>();
            await s_clifor.ListaClifor(StrConn, "M", "SEM_BUSCA", "");
            foreach (var c in s_clifor.ListClifor)
            {
                // codcidade is turned into text because every Clifor field is a string.
                myData.Add(new Clifor(c.cnpj_cpf, c.tipojuridico, c.razaosocial, c.nomefantasia, c.logradouro, c.numero, c.complemento, c.bairro, c.cep, c.uf, c.codcidade.ToString(), c.cidade, Versao));
            }
            var itemsSerialized = Newtonsoft.Json.JsonConvert.SerializeObject(myData);
            return await TransmiteAsync(itemsSerialized);
        }

        /// <summary>
        /// Posts the serialized clients under "INSERT" with the unformatted CNPJ. It returns true
        /// whenever a reply body is read, whatever it says, and false only when an exception is
        /// caught.
        /// </summary>
        private async Task<bool> TransmiteAsync(string rootSerialized)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string> {
                                    { "Operacao", "INSERT"},
                                    { "StringJson", rootSerialized },
                                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                        };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"ControleSSL/Licencas.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    #region[Verificacao de retorno]
                    // On a reply such as "OK-k9" the second '-' piece, "k9", is saved with single
                    // quotes doubled into the ConfigGerais row where preferencial='S' and kept in
                    // memory.
                    if (StringJson.Contains("OK"))
                    {
                        //Registra o codigo retornado
                        global::ViewModel.ConfigRegionais cr = new global::ViewModel.ConfigRegionais();
                        String[] Chave = StringJson.Split('-');
                        cr.Exec_SQLite("update ConfigGerais set chaveSecreta ='" + Chave[1].Replace("'", "''") + "' where preferencial='S';");
                        SharedVariables.apps.chaveSecretaRecebida = Chave[1];
                    }
                    #endregion
                    // Runs even without "OK", so chaveSecreta then takes whatever
                    // chaveSecretaRecebida already held, for example a key set earlier by
                    // VerificaSeBaseWebExiste.
                    SharedVariables.apps.chaveSecreta = SharedVariables.apps.chaveSecretaRecebida;
                    return true;
                }
            }
            catch (Exception Erro) { Debug.WriteLine(Erro.Message.ToString()); }
            return false;
        }

        /// <summary>
        /// Sends the record id, the new version string and the unformatted CNPJ to the server's
        /// version-update operation. A caught exception yields false.
        /// </summary>
        public async Task<bool> wsAtualizaVersao(int id, string versao)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string> {
                                        { "Operacao", "AtualizaVersaoFalcon"},
                                        {"id",id.ToString() },
                                        { "versao", versao },
                                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"ControleSSL/Licencas.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, string.Empty);
                    if (!StringJson.Contains("OK")) { return true; }
                }
            }
            catch (Exception) { return false; }
            return false;
        }

        /// <summary>
        /// Updates the licence count either on the server or in the local database, depending on
        /// SharedVariables.apps.VersaoWeb. It returns void, so callers cannot await it, and every
        /// error is caught inside.
        /// </summary>
        public async void SetQtdLicenca(string Qtd, string tipo_versao)
        {
            #region Pela Internet ou Banco
            if (SharedVariables.apps.VersaoWeb)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        var values = new Dictionary<string, string> {
                                    { "Operacao", "UpdateQtdLicenca"},
                                    { "Qtd", Qtd },
                                    { "tipo_versao", tipo_versao },
                                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                                };
                        var content = new FormUrlEncodedContent(values);
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ControleSSL/Licencas.php", content);
                        string StringJson = await response.Content.ReadAsStringAsync();
                        // The reply is only written to debug output and is not checked.
                        Debug.WriteLine(StringJson);
                    }
                }
                catch (Exception Erro) { Debug.WriteLine(Erro.Message.ToString()); }
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    try
                    {
                        Conex1.Open();
                        // tipo_versao is reused as an optional SQL fragment, so null or empty
                        // leaves that column unchanged.
                        if (!String.IsNullOrEmpty(tipo_versao)) { tipo_versao = ", tipo_versao = '" + tipo_versao.Replace("'", "''") + "'"; }
                        // With Qtd "5" and tipo_versao "F" this gives: update aux_zallenix set
                        // qtd_maq ='5', tipo_versao = 'F' WHERE id = '1'. A null Qtd is written as
                        // ''.
                        var SQL = "update aux_zallenix set qtd_maq ='" + (Qtd ?? "").Replace("'", "''") + "'" + tipo_versao + " WHERE id = '1'";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conex1))
                        {
                            // A failed update is ignored without any log or result.
                            try { pgCom.ExecuteNonQuery(); }
                            catch (Exception) { }
                        }
                    }
                    catch (Exception) { }
                }
            }
            #endregion
        }

        /// <summary>
        /// Posts the bill id under "BoletoCadastrado". The reply only goes to debug output and
        /// errors are logged, so callers receive no outcome.
        /// </summary>
        public async void DefinirBoletoComoCadastrado(string id_boleto)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string> {
                                        { "Operacao", "BoletoCadastrado"},
                                        { "id_boleto", id_boleto },
                                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"ControleSSL/Licencas.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    Debug.WriteLine(StringJson);
                }
            }
            catch (Exception Erro) { Debug.WriteLine(Erro.Message.ToString()); }
        }
        #endregion

        #region Parceiros

        #region Classes internas
        /// <summary>
        /// Deserialization target for the wrapped url_atualizador rows in BuscaURLDownload.
        /// </summary>
        public class RootURL
        {
            public RowURL[] rows { get; set; }
        }

        public class RowURL
        {
            public string id { get; set; }
            public string nome_programa { get; set; }
            public string url { get; set; }
        }
        #endregion

        /// <summary>
        /// Sends any SQL text through the same Base64 "SQL" operation that BloqueiaLicencasNoWs
        /// uses. A caught exception yields false.
        /// </summary>
        public async Task<bool> wsEnviaSQL(String SQL)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(SQL);
                var SQLBase64 = Convert.ToBase64String(bytes);
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string> {
                                        { "Operacao", "SQL"},
                                        { "SQL", SQLBase64 }
                                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"ControleSSL/Licencas.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, string.Empty);
                    if (!StringJson.Contains("OK")) { return true; }
                }
            }
            catch (Exception) { return false; }
            return false;
        }

        /// <summary>
        /// Sends a fixed SELECT on url_atualizador as Base64 under "SQLSelect", with myCNPJ posted
        /// as an empty value, and returns the url of the first row. It returns "" when the reply
        /// contains "Erro!", when there are no rows, or when an exception is caught.
        /// </summary>
        public async Task<String> BuscaURLDownload()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes("select * from url_atualizador where nome_programa ='FALCON_ERP';");
                    var SQL = Convert.ToBase64String(bytes);
                    var values = new Dictionary<string, string>
                    {
                            { "Operacao", "SQLSelect" },
                            { "SQL", SQL },
                            { "myCNPJ","" }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"ControleSSL/Licencas.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The error check runs before wrapping because an error reply is not a JSON
                    // array.
                    if (!StringJson.Contains("Erro!"))
                    {
                        StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, string.Empty) + "}";
                        RootURL root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootURL>(StringJson);
                        // Returns on the first iteration, so only the first row's url is ever
                        // used.
                        foreach (RowURL c in root.rows)
                        {
                            return c.url;
                        }
                    }
                    return "";
                }
            }
            catch (Exception Erro) { Debug.WriteLine(Erro.Message.ToString()); }
            return "";
        }
        #endregion
    }
}
