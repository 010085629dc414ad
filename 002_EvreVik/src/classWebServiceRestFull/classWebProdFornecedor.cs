/*
 * Manages product-to-supplier links through Produto/ProdFornecedor.php. It can list the links,
 * save one, read the highest id and set the default-supplier flag. Requests follow the same
 * form-encoded "Operacao" plus CNPJ pattern as the other service classes. Every method here
 * catches exceptions, logs them to the console and returns a partial list, false or 0.
 * InsertOrUpdate alone also emails the reply and shows a dialog, and it does so only when the
 * server answers without "Sucesso!".
 */
using EvreVik.Email;
using Newtonsoft.Json;
using SharedVariables;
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
    public class classWebProdFornecedor
    {
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// Compared with the client rows, this adds forne_padrao, prazo_entrega and tipo_prazo, all
        /// kept as strings.
        /// </summary>
        public class Row
        {
            public string id { get; set; }
            public string id_prod { get; set; }
            public string cod_fornecedor { get; set; }
            public string id_clifor { get; set; }
            public string razaosocial { get; set; }
            public string fone { get; set; }
            public string utima_compra { get; set; }
            public string utima_qtd_comp { get; set; }
            public string unid { get; set; }
            public string vlr_prod { get; set; }
            public string vlr_padrao_compra { get; set; }
            public string qtd_min_compra { get; set; }
            public string forne_padrao { get; set; }
            public string prazo_entrega { get; set; }
            public string tipo_prazo { get; set; }
            
        }

        App app = System.Windows.Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
       
        /// <summary>
        /// Sends sProdFonec with Busca and TipoBusca unchanged and builds one classProdForncedor
        /// per row.
        /// </summary>
        public async Task<ObservableCollection<classProdForncedor>> ListaProdForn(string Busca, string TipoBusca)
        {
            ObservableCollection<classProdForncedor> ListProdForn = new ObservableCollection<classProdForncedor>();
            Rootobject root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>  {
                       { "Operacao", "sProdFonec" },
                       { "Busca", Busca },
                       { "TipoBusca", TipoBusca },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/ProdFornecedor.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);


                    foreach (var c in root.rows)
                    {
                        string fone = "";
                        string utima_compra = "";
                        string unid = "";
                        string forne_padrao = "";
                        // A missing tipo_prazo becomes "N".
                        string tipo_prazo = "N";
                        // A missing utima_qtd_comp stays 0, because ConverterParaDecimal is called
                        // only when the text is present.
                        decimal utima_qtd_comp = 0;

                        if (!string.IsNullOrEmpty(c.fone)) fone = c.fone;
                        if (!string.IsNullOrEmpty(c.utima_compra)) utima_compra = c.utima_compra;
                        if (!string.IsNullOrEmpty(c.unid)) unid = c.unid;
                        if (!string.IsNullOrEmpty(c.utima_qtd_comp)) utima_qtd_comp = Aux.ConverterParaDecimal(c.utima_qtd_comp);
                        if (!string.IsNullOrEmpty(c.tipo_prazo)) tipo_prazo = c.tipo_prazo;

                        // Normalized to "T" or "F". For example "t" or "T" gives "T", while "F",
                        // "1" or "" gives "F". A null value makes ToUpper throw, which ends the
                        // loop through the outer catch with the rows read before it.
                        forne_padrao = "F";
                        if (c.forne_padrao.ToUpper().Equals("T"))
                            forne_padrao = "T";


                        // Argument order must match the classProdForncedor constructor.
                        // prazo_entrega is converted with StringToInt and is passed just before
                        // tipo_prazo.
                        ListProdForn.Add(new classProdForncedor(Aux.StringToInt(c.id), 
                                                                Aux.StringToInt(c.id_prod), 
                                                                c.cod_fornecedor, 
                                                                Aux.StringToInt(c.id_clifor), 
                                                                c.razaosocial, 
                                                                fone, 
                                                                Aux.FormatDataToString(utima_compra), 
                                                                utima_qtd_comp, 
                                                                unid, 
                                                                Aux.ConverterParaDecimal(c.vlr_prod), 
                                                                Aux.ConverterParaDecimal(c.vlr_padrao_compra), 
                                                                Aux.ConverterParaDecimal(c.qtd_min_compra),
                                                                forne_padrao,
                                                                Aux.StringToInt(c.prazo_entrega),
                                                                tipo_prazo));

                    }
                }                
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return ListProdForn;
        }
        /// <summary>
        /// Posts the caller's operation name and JSON payload. It returns true only when the reply
        /// contains "Sucesso!". Both a failed reply and an exception fall through to the final
        /// return false.
        /// </summary>
        public async Task<bool> InsertOrUpdate(string Operacao, string StringJson)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>  {
                       { "Operacao", Operacao },
                       { "StringJson", StringJson },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/ProdFornecedor.php", content);

                    string responseString = await response.Content.ReadAsStringAsync();
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        // Runs only when the server answered without "Sucesso!". A thrown
                        // exception skips the email and dialog and is logged only to the console.
                        email.EnviaErro("Cadastro de Produto WEB - InsertOrUpdate() \r\n\r\n\r\n", responseString.ToString());
                        MessageBox.Show("Houve um erro ao salvar um fornecedor para este produto.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);                       
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return false;
           
        }

        /// <summary>
        /// An empty reply gives 0, and so does any failure, so a 0 does not show whether the call
        /// succeeded.
        /// </summary>
        public async Task<int> SelectMaxID()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>  {
                       { "Operacao", "sMaxId" },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/ProdFornecedor.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Only tabs and CR-LF are removed, so the rest must be a plain integer for
                    // Convert to succeed.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    if (string.IsNullOrEmpty(StringJson)) StringJson = "0";
                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {

                System.Console.WriteLine(ex.ToString());
            }
            return 0;
        }
        /// <summary>
        /// Sends uFonecPadrao with id_clifor, id_prod and Valor unchanged. It returns true only
        /// when the reply contains "Sucesso!".
        /// </summary>
        public async Task<bool> ApenasUmDefalt(string id_clifor, string id_prod ,string Valor)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>  {
                       { "Operacao", "uFonecPadrao" },
                       { "id_clifor", id_clifor },
                       { "id_prod", id_prod },
                       { "Valor", Valor },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/ProdFornecedor.php", content);

                    string responseString = await response.Content.ReadAsStringAsync();
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            // Reached when the reply lacks "Sucesso!" or when an exception was caught. No message
            // is shown in either case.
            return false;
        }
    }
}
