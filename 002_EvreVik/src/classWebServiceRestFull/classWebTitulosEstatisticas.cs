/*
 * Fetches three summaries of titles from the web service for a date range, company name and title
 * type: overdue, coming due and settled. Each method posts a form with its own Operacao value and
 * the unformatted myCNPJ to the same TitulosEstatisticas.php endpoint. It wraps the returned JSON
 * array as {"rows": ...} so that it deserializes into Rootobject, then builds a display string
 * from the first row. The text after the pipe is the raw val_pagar, so callers can split off the
 * unformatted amount. Any failure is written to the console and yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ViewModel;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Globalization;
using EvreVik.Email;

namespace EvreVik.classWebServiceRestFull
{
#pragma warning disable IDE1006 // Estilos de Nomenclatura

    public class classWebTitulosEstatisticas
    {
        private App app = Application.Current as App;
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Returns two display lines for overdue titles: the count with the pt-BR currency total,
        /// then the maximum days overdue, followed by |val_pagar. For registros "3", a val_pagar
        /// that converts to 150.5 and max_atrazo "12", it yields "Em atraso: ( 3 Títulos ) Total
        /// de: R$ 150,50", a CRLF, then "Máx. dias em atraso: 12 dia(s)|" plus the raw val_pagar
        /// text.
        /// </summary>
        public async Task<String> EstatisticaAtrazo(string DataINI, string DataFIM, String RazaoSocial, String TipoTitulo)
        {
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sEstatisticaAtrazo" },
                        { "DataINI",  DataINI},
                        { "DataFIM",  DataFIM },
                        { "RazaoSocial",  RazaoSocial},
                        { "TipoTitulo",  TipoTitulo},
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Titulos/TitulosEstatisticas.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // The endpoint answers with a bare JSON array. Tabs and Windows line breaks
                    // are stripped, and the array is wrapped under a rows key so it lands in
                    // Rootobject.rows.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    // Only the first row is used, because the return inside the loop exits on the
                    // first element. An empty array skips the loop and falls through to the empty
                    // string. A reply of null leaves rows null, so the foreach throws and the
                    // catch turns that into the same empty result.
                    foreach (var item in root.rows)
                    {
                        return "Em atraso: ( " + Aux.StringToInt(item.registros).ToString() + " Títulos ) Total de: " + String.Format(new CultureInfo("pt-BR"), "{0:c}", Aux.ConverterParaDecimal(item.val_pagar)) + "\r\n" +
                            "Máx. dias em atraso: " + item.max_atrazo + " dia(s)|" + item.val_pagar;
                    }
                }
            }
            catch (Exception e)
            {
                // Network failures and malformed JSON are only logged to the console, so the
                // caller gets an empty string rather than an exception.
                Console.WriteLine(e.ToString());
            }
            return "";
        }

        /// <summary>
        /// Builds the same request as EstatisticaAtrazo but with Operacao sEstatisticaParaVencer.
        /// The single-line result is the count and formatted total followed by |val_pagar, with no
        /// overdue-days part.
        /// </summary>
        public async Task<String>EstatisticaParaVencer(String DataINI, string DataFIM, String RazaoSocial, String TipoTitulo)
        {
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sEstatisticaParaVencer" },
                        { "DataINI",  DataINI},
                        { "DataFIM",  DataFIM },
                        { "RazaoSocial",  RazaoSocial},
                        { "TipoTitulo",  TipoTitulo},
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Titulos/TitulosEstatisticas.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var item in root.rows)
                    {
                        return "Total à vencer: ( " + Aux.StringToInt(item.registros).ToString() + " Títulos ) Total de: " + String.Format(new CultureInfo("pt-BR"), "{0:c}", Aux.ConverterParaDecimal(item.val_pagar)) + "|" + item.val_pagar;
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return "";
        }


        /// <summary>
        /// Builds the same request with Operacao sEstatisticaQuitados and reports the settled count
        /// and total in the same display|raw format.
        /// </summary>
        public async Task<String> EstatisticaQuitados(String DataINI, string DataFIM, String RazaoSocial, String TipoTitulo)
        {
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sEstatisticaQuitados" },
                        { "DataINI",  DataINI},
                        { "DataFIM",  DataFIM },
                        { "RazaoSocial",  RazaoSocial},
                        { "TipoTitulo",  TipoTitulo},
                        { "myCNPJ", Aux.SemFormatacao( SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("" + SharedVariables.apps.UrlWebService + "Titulos/TitulosEstatisticas.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var item in root.rows)
                    {
                        return "Total Liquidado: ( " + Aux.StringToInt(item.registros).ToString() + " Títulos ) Total de: " + String.Format(new CultureInfo("pt-BR"), "{0:c}", Aux.ConverterParaDecimal(item.val_pagar)) + "|" + item.val_pagar;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return "";
        }


        /// <summary>
        /// Shape produced by the rows wrapper built around each response.
        /// </summary>
        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// Every field arrives as a string and is converted through Aux only where it is used. Only
        /// EstatisticaAtrazo reads max_atrazo.
        /// </summary>
        public class Row
        {
            public string registros { get; set; }
            public string val_pagar { get; set; }
            public string max_atrazo { get; set; }
        }


    }
}
