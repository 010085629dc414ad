/*
 * Fetches financial chart data for the current company from the FinanceiroGraficos.php endpoint of
 * the configured web service and turns it into collections and totals for the screens. Each method
 * builds a form-encoded POST with an Operacao selector and the company number from
 * SharedVariables.apps.myCNPJ passed through SemFormatacao. It reads the reply as text and does
 * one of two things with it. List methods wrap the reply as {"rows": ...} and bind it to a Root*
 * type, while SaldoTotalPeriodo and ValorFaturado parse it as one decimal. Row fields arrive as
 * strings and are converted through the shared Aux helper. No exception reaches the caller: each
 * method writes it to the console and returns what it has, which is an empty or partly filled
 * collection, or 0.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows;
using static ViewModel.classAuxiliarTelas;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebFinanceiro
    {
        App app = Application.Current as App;
        EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Helper shared by every method. SemFormatacao is applied to the company number sent with
        /// each request, and ConverterParaDecimal and StringToInt convert the string fields of the
        /// JSON rows.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// These public result fields are each replaced by a new collection when their method
        /// starts, so they hold the rows of the latest call. A collection a caller received earlier
        /// is left as it was.
        /// </summary>
        public ObservableCollection<fluxoCaixa> ListFluxoDeCaixa;
        public ObservableCollection<fluxoCaixa> ListFluxoSaidas;
        public ObservableCollection<fluxoCaixa> ListFluxoEntradas;
        public ObservableCollection<TotalCompras> ListTotalCompras;
        public ObservableCollection<TotalVendas> ListTotalVendas;

        /// <summary>
        /// Loads one cash-flow point per returned row for the given month and year. The month and
        /// year are sent exactly as the caller passes them. Each point pairs the row's realizado
        /// amount with its mes converted to int.
        /// </summary>
        public async Task<ObservableCollection<fluxoCaixa>> FluxoDeCaixa(string mes, string ano)
        {
            // The collection is assigned before the try, so even a failed request returns an
            // empty, non-null collection.
            ListFluxoDeCaixa = new ObservableCollection<fluxoCaixa>();
            RootFluxoCaixa root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sGFluxoDeCaixa" },
                       { "mes", mes },
                       { "ano", ano },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);
                    // The body is read whatever the HTTP status is. If the text isn't valid JSON
                    // for the rows array, deserialization throws and the catch returns the empty
                    // collection.
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/FinanceiroGraficos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The endpoint's reply is treated as a bare JSON array. Wrapping it as
                    // {"rows": ...} lets it bind to the rows property of the root type. Tabs and
                    // Environment.NewLine sequences are stripped first, so a reply like
                    // [\t{...}\r\n] becomes {"rows":[{...}]}.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootFluxoCaixa>(StringJson);
                    // If the body is the literal null, rows is null and this loop throws, so the
                    // catch returns the still-empty collection. If an exception occurs partway
                    // through the rows, the rows already added stay in the result.
                    foreach (var c in root.rows)
                    {
                        ListFluxoDeCaixa.Add(new fluxoCaixa(Aux.ConverterParaDecimal(c.realizado), Aux.StringToInt(c.mes)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, so a caller can't tell an error from a
                // period with no data.
                Console.WriteLine(ex.ToString());
            }
            return ListFluxoDeCaixa;
        }

        /// <summary>
        /// Uses the same request and wrapping as FluxoDeCaixa, but filters by Tipo and year instead
        /// of month. Each row's valor is read, and the points are keyed by the mes the server
        /// returns.
        /// </summary>
        public async Task<ObservableCollection<fluxoCaixa>> FluxoTotalSaidas(string Tipo, string ano)
        {
            ListFluxoSaidas = new ObservableCollection<fluxoCaixa>();
            RootSaida root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sGTotalSaidas" },
                       { "Tipo", Tipo },
                       { "ano", ano },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/FinanceiroGraficos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootSaida>(StringJson);
                    foreach (var c in root.rows)
                    {
                        ListFluxoSaidas.Add(new fluxoCaixa(Aux.ConverterParaDecimal(c.valor), Aux.StringToInt(c.mes)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListFluxoSaidas;
        }

        /// <summary>
        /// Counterpart of FluxoTotalSaidas that uses operation sGTotalEntradas and RootEntrada rows
        /// and fills ListFluxoEntradas.
        /// </summary>
        public async Task<ObservableCollection<fluxoCaixa>> FluxoTotalEntradas(string Tipo, string ano)
        {
            ListFluxoEntradas = new ObservableCollection<fluxoCaixa>();
            RootEntrada root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sGTotalEntradas" },
                       { "Tipo", Tipo },
                       { "ano", ano },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/FinanceiroGraficos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootEntrada>(StringJson);
                    foreach (var c in root.rows)
                    {
                        ListFluxoEntradas.Add(new fluxoCaixa(Aux.ConverterParaDecimal(c.valor), Aux.StringToInt(c.mes)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListFluxoEntradas;
        }

        /// <summary>
        /// Returns a single balance for the month and year. The reply isn't wrapped as rows; it is
        /// parsed as a plain number once tabs and newlines are removed.
        /// </summary>
        public async Task<decimal> SaldoTotalPeriodo(string mes, string ano)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sSaldoTotalPeriodo" },
                       { "mes", mes },
                       { "ano", ano },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/FinanceiroGraficos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");

                    return Aux.ConverterParaDecimal(StringJson);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // 0 is returned after any exception, which looks the same as a real zero balance.
            return 0;
        }

        /// <summary>
        /// Builds one TotalCompras entry per row from its vdup amount and its mes converted to int.
        /// </summary>
        public async Task<ObservableCollection<TotalCompras>> TotalCompras(string mes, string ano)
        {
            ListTotalCompras = new ObservableCollection<TotalCompras>();
            RootTotalCompras root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sTotalCompras" },
                       { "mes", mes },
                       { "ano", ano },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/FinanceiroGraficos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootTotalCompras>(StringJson);
                    foreach (var c in root.rows)
                    {
                        ListTotalCompras.Add(new TotalCompras(Aux.ConverterParaDecimal(c.vdup), Aux.StringToInt(c.mes)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListTotalCompras;
        }

        /// <summary>
        /// Fills ListTotalVendas from RootTotalVendas rows, using the vdup and mes fields the same
        /// way as TotalCompras.
        /// </summary>
        public async Task<ObservableCollection<TotalVendas>> TotalVendas(string mes, string ano)
        {
            ListTotalVendas = new ObservableCollection<TotalVendas>();
            RootTotalVendas root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sTotalCompras" },
                       { "mes", mes },
                       { "ano", ano },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/FinanceiroGraficos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootTotalVendas>(StringJson);
                    foreach (var c in root.rows)
                    {
                        ListTotalVendas.Add(new TotalVendas(Aux.ConverterParaDecimal(c.vdup), Aux.StringToInt(c.mes)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListTotalVendas;

        }

        /// <summary>
        /// Lists the years the server reports for the company and sends no period filter. Each ano
        /// goes through StringToInt and back to text, so the list holds the int's ToString form.
        /// The result is a plain List that is kept in no field.
        /// </summary>
        public async Task<List<string>> SelectAnoVencDuplicatas()
        {
            List<string> listAnos = new List<string>();
            RootAnoVencDup root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sAnoVencDuplicata" },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/FinanceiroGraficos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootAnoVencDup>(StringJson);
                    foreach (var c in root.rows)
                    {
                        listAnos.Add(Aux.StringToInt(c.ano).ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return listAnos;
        }

        /// <summary>
        /// Returns per-account amounts for a month, year and Tipo. The form keys here are Mes and
        /// Ano with capitals, unlike the lowercase mes and ano of the other calls.
        /// </summary>
        public async Task<ObservableCollection<ClassContasContabil>> ContasContabil(string Mes, string Ano, string Tipo)
        {
            ObservableCollection<ClassContasContabil> ListContaContabil = new ObservableCollection<ClassContasContabil>();
            RootgContasContabil root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "sgContasContabil" },
                       { "Mes", Mes },
                       { "Ano", Ano },
                       { "Tipo", Tipo },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/FinanceiroGraficos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootgContasContabil>(StringJson);
                    foreach (var c in root.rows)
                    {
                        // Each entry gets the amount, the description and a display label,
                        // followed by the row's own mes and ano. The label is the description plus
                        // the amount as pt-BR currency with two decimals. For example, descricao
                        // "Aluguel" with a converted amount of 1234.5 gives the label "Aluguel R$
                        // 1.234,50".
                        ListContaContabil.Add(new ClassContasContabil(
                            Aux.ConverterParaDecimal(c.valor), 
                            c.descricao,
                            c.descricao + " " + string.Format(new CultureInfo("pt-BR"), "{0:C2}", Aux.ConverterParaDecimal(c.valor)), 
                            Aux.StringToInt(c.mes), Aux.StringToInt(c.ano)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListContaContabil;
        }

        /// <summary>
        /// Loads expense-versus-revenue rows between DataIni and DataFinal. The dates are sent as
        /// the caller's strings and Qtd as its integer text, so their format is left to the caller
        /// and the server.
        /// </summary>
        public async Task<ObservableCollection<classGraficDespReceita>> gDespVsReceita(string DataIni, string DataFinal, int Qtd)
        {
            ObservableCollection<classGraficDespReceita> ListGraficDespReceita = new ObservableCollection<classGraficDespReceita>();
            RootgDespVsReceita root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "gDespVsReceita" },
                       { "DataIni", DataIni },
                       { "DataFinal", DataFinal },
                       { "Qtd", Qtd.ToString() },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/FinanceiroGraficos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";



                    root = JsonConvert.DeserializeObject<RootgDespVsReceita>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // Each row becomes a classGraficDespReceita built from tot_pagar, the
                        // account id id_conta_contabil as int, percent and desc_conta.
                        ListGraficDespReceita.Add(new classGraficDespReceita(
                            Aux.ConverterParaDecimal(c.tot_pagar),
                            Aux.StringToInt(c.id_conta_contabil),
                            Aux.ConverterParaDecimal(c.percent),
                            c.desc_conta));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListGraficDespReceita;
        }

        /// <summary>
        /// Returns the billed value for a date range, parsed as one number like SaldoTotalPeriodo,
        /// and returns 0 on any failure.
        /// </summary>
        public async Task<decimal> ValorFaturado(string DataIni, string DataFinal)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                   {
                       { "Operacao", "gValorFaturado" },
                       { "DataIni", DataIni },
                       { "DataFinal", DataFinal },
                       { "myCNPJ",Aux.SemFormatacao(SharedVariables.apps.myCNPJ)}
                   };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Titulos/FinanceiroGraficos.php", content);

                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Unlike SaldoTotalPeriodo, this also trims the text, which removes spaces or
                    // a lone line feed at either end that the Environment.NewLine replace leaves
                    // behind.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim();

                    return Aux.ConverterParaDecimal(StringJson);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

            }
            return 0;
            
        }
    }
}
