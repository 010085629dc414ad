/*
 * Reads and changes a product's barcodes through one service script, Produto/Barras.php, with the
 * action chosen by the Operacao field. BuscaListaCodBarra parses a JSON array into classProdBarra
 * objects. BuscaCodBarraInsert, InsertUpdateBarras and DeletaBarra only look for the text
 * "Sucesso!" in the reply, and BuscaProdCodBarra returns the raw reply text. The three read
 * methods catch every exception, print it and return an empty or partial result, while
 * InsertUpdateBarras and DeletaBarra let errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebCodBarra
    {
        private App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        #region Busca Codigo de Barras
        /// <summary>
        /// Lists the barcodes of one product; Id_Prod is sent exactly as the caller passes it.
        /// </summary>
        public async Task<ObservableCollection<classProdBarra>> BuscaListaCodBarra(string Id_Prod)
        {
            ObservableCollection<classProdBarra> ListCodBarras = new ObservableCollection<classProdBarra>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sBarras" },
                       { "Id_Prod", Id_Prod },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "Produto/Barras.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // The reply array is wrapped as {"rows": ...} so it deserializes into
                    // Rootobject. An empty reply fails to parse and yields an empty list.
                    StringJson = @"{""rows"":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<Rootobject>(StringJson);
                    foreach (Row c in root.rows)
                    {
                        // id and id_prod go through Aux.StringToInt, and padrao goes through
                        // Aux.ConvertToBoolean.
                        ListCodBarras.Add(new classProdBarra(Aux.StringToInt(c.id), Aux.StringToInt(c.id_prod), c.barra, Aux.ConvertToBoolean(c.padrao)));
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }
            return ListCodBarras;
        }

        /// <summary>
        /// Returns true when the reply to sPesquisaBarrasExiste contains "Sucesso!". Any other
        /// reply, or an exception, gives false, so a failed call cannot be told apart from a
        /// negative answer.
        /// </summary>
        public async Task<bool> BuscaCodBarraInsert(string Barra)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sPesquisaBarrasExiste" },
                       { "Barra", Barra },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "Produto/Barras.php", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    // Contains is a case-sensitive substring test: "Sucesso!" anywhere in the text
                    // counts, while "sucesso!" does not.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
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
        /// Returns the service's reply for the given barcode as plain text with tabs and newlines
        /// removed; the caller has to interpret it.
        /// </summary>
        public async Task<string> BuscaProdCodBarra(string Barra)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sPesquisaBarrasIdProd" },
                       { "Barra", Barra },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "Produto/Barras.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    // An empty reply is returned as "", the same value the catch path produces.
                    if (string.IsNullOrEmpty(StringJson))
                        StringJson = "";

                    return StringJson;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// Valor is sent as Operacao, so the caller picks the operation. padrao is posted as text
        /// without conversion. There is no try block, so request exceptions propagate.
        /// </summary>
        public async Task<bool> InsertUpdateBarras(string Valor, string Id_Prod, string Barra, string padrao)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                       { "Operacao", Valor },
                       { "Id_Prod", Id_Prod },
                       { "Barra", Barra },
                       { "padrao", padrao },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "Produto/Barras.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                // Success is judged only by the "Sucesso!" marker in the body, not by the HTTP
                // status code.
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
        /// Deletes one barcode row by its Id. Without a try block, an exception from PostAsync
        /// propagates to the caller.
        /// </summary>
        public async Task<bool> DeletaBarra(string Id)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                       { "Operacao", "dBarras" },
                       { "Id", Id },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "Produto/Barras.php", content);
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

        /// <summary>
        /// Matches the {"rows": ...} wrapper built in BuscaListaCodBarra.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        public class Row
        {
            public string id { get; set; }
            public string id_prod { get; set; }
            public string barra { get; set; }
            public string padrao { get; set; }
        }
        #endregion

    }
}
