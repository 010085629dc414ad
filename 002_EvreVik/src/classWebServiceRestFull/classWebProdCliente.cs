/*
 * Manages product-to-client links through Produto/ProdCliente.php. It can list the links, save
 * one, read the highest id and delete one. Every request is form-encoded and carries an "Operacao"
 * selector plus the unformatted company CNPJ. ListaProdCliente wraps the returned array as
 * {"rows": ...}, deserializes it into Row, and converts the strings with Aux. InsertOrUpdate and
 * DeletarProdCliente count a reply as successful only when it contains "Sucesso!". They have no
 * try/catch, so network exceptions reach the caller, whereas ListaProdCliente and SelectMaxID log
 * them and return a partial list or 0.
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
    public class classWebProdCliente
    {
        /// <summary>
        /// The shape of the wrapped reply, with the server's array placed under "rows".
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// Every column is a string. Dates and amounts are parsed in ListaProdCliente.
        /// </summary>
        public class Row
        {
            public string id { get; set; }
            public string id_prod { get; set; }
            public string cod_cliente { get; set; }
            public string id_clifor { get; set; }
            public string razaosocial { get; set; }
            public string fone { get; set; }
            public string utima_compra { get; set; }
            public string utima_qtd_comp { get; set; }
            public string unid { get; set; }
            public string vlr_prod { get; set; }
            public string vlr_venda_cliente { get; set; }
            public string qtd_min_venda { get; set; }
            public string data_alt_preco { get; set; }
        }

        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Used only when InsertOrUpdate gets a reply without "Sucesso!", to send out the raw
        /// server text.
        /// </summary>
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Busca and TipoBusca are forwarded unchanged, and their meaning is decided by the server.
        /// </summary>
        public async Task<ObservableCollection<classProdCliente>> ListaProdCliente(string Busca, string TipoBusca)
        {
            ObservableCollection<classProdCliente> ListProdCliente = new ObservableCollection<classProdCliente>();
            Rootobject root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>  {
                       { "Operacao", "sProdCliente" },
                       { "Busca", Busca },
                       { "TipoBusca", TipoBusca },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/ProdCliente.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Wraps the bare array so it deserializes into Rootobject.rows.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);


                    foreach (var c in root.rows)
                    {
                        // Only fone, utima_compra and unid get an empty-string fallback for a
                        // missing value. Other text fields such as razaosocial are passed on as
                        // they arrive, null included.
                        string fone = "";
                        string utima_compra = "";
                        string unid = "";

                        if (!string.IsNullOrEmpty(c.fone)) fone = c.fone;
                        if (!string.IsNullOrEmpty(c.utima_compra)) utima_compra = c.utima_compra;
                        if (!string.IsNullOrEmpty(c.unid)) unid = c.unid;

                        // Argument order must match the classProdCliente constructor. The amounts
                        // and quantities go through ConverterParaDecimal, utima_compra through
                        // FormatDataToString, and data_alt_preco through ConverterParaData.
                        ListProdCliente.Add(new classProdCliente(Aux.StringToInt(c.id),
                                                                 Aux.StringToInt(c.id_prod),
                                                                 c.cod_cliente,
                                                                 Aux.StringToInt(c.id_clifor),
                                                                 c.razaosocial,
                                                                 fone,
                                                                 Aux.FormatDataToString(utima_compra),
                                                                 Aux.ConverterParaDecimal(c.utima_qtd_comp),
                                                                 unid,
                                                                 Aux.ConverterParaDecimal(c.vlr_prod),
                                                                 Aux.ConverterParaDecimal(c.vlr_venda_cliente),
                                                                 Aux.ConverterParaDecimal(c.qtd_min_venda),
                                                                 Aux.ConverterParaData(c.data_alt_preco)));

                    }
                }                
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return ListProdCliente;
        }

        /// <summary>
        /// The caller chooses the operation name and supplies the record already serialized as
        /// JSON, which is sent as a form field. Success depends only on whether "Sucesso!" appears
        /// anywhere in the body, whatever the HTTP status.
        /// </summary>
        public async Task<bool> InsertOrUpdate(string Operacao, string StringJson)
        {

            using (HttpClient client = new HttpClient())
            {
                var values = new Dictionary<string, string>  {
                       { "Operacao", Operacao },
                       { "StringJson", StringJson },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/ProdCliente.php", content);

                string responseString = await response.Content.ReadAsStringAsync();
                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
                else
                {
                    // On failure the full reply is emailed, the user sees a generic message and
                    // the method returns false.
                    email.EnviaErro("Cadastro de Produto WEB - InsertOrUpdate() \r\n\r\n\r\n", responseString.ToString());
                    MessageBox.Show("Houve um erro ao salvar um cliente para este produto.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the server's highest id. An empty body gives 0, and so does any failure, which
        /// is logged only to the console. A 0 therefore does not show whether the call worked.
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
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/ProdCliente.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // After removing tabs and CR-LF the body must be a plain integer. Otherwise
                    // Convert throws and the method returns 0.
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
        /// Deletes the link with the given id. It returns false when the reply lacks "Sucesso!",
        /// without a message or email, and a network exception propagates to the caller.
        /// </summary>
        public async Task<bool> DeletarProdCliente(string id)
        {
            using (HttpClient client = new HttpClient())
            {
                var values = new Dictionary<string, string>  {
                       { "Operacao", "dProdCliente" },
                       { "id", id },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Produto/ProdCliente.php", content);

                string responseString = await response.Content.ReadAsStringAsync();
                if (responseString.Contains("Sucesso!"))
                    return true;
                return false;
            }
        }
    }
}
