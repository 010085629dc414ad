/*
 * Reads tax settings from Impostos/CentralImposto.php by posting an "Operacao" value and the
 * unformatted CNPJ, then wraps the returned JSON array as {"rows": ...} and maps each row into a
 * view-model object. Each method builds a fresh collection per call and returns it even after an
 * error, since exceptions are only written to the console, so the result may be empty or cut
 * short. ListaConfigCreditoImposto expands each server row into five tax-code entries.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.classWebServiceRestFull
{
    /// <summary>
    /// Holds no results between calls; each method returns its own new collection.
    /// </summary>
    public class classWebCentralImposto
    {
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        EnviaEmailSSL email = new EnviaEmailSSL();

        #region Get
        /// <summary>
        /// Sends the tax regime code as text alongside the CNPJ and maps each returned row to an
        /// id, a type, a decimal percentage and a location field.
        /// </summary>
        public async Task<ObservableCollection<classCentralImposto>> ListaCentralImposto(int CRT)
        {
            ObservableCollection<classCentralImposto> ListCentralImposto = new ObservableCollection<classCentralImposto>();
            RootCentralImposto root;
            try
            {
                 using (var client = new HttpClient())
                 {
                         var values = new Dictionary<string, string> {
                                         { "Operacao", "sCentralImposto"},
                                         { "CRT", CRT.ToString() },
                                         { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                                     };
                        var content = new FormUrlEncodedContent(values);
                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Impostos/CentralImposto.php", content);
                        string StringJson = await response.Content.ReadAsStringAsync();
                        // Trim also strips leading and trailing whitespace left after removing
                        // tabs and CRLF pairs, such as a lone trailing newline.
                        StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, string.Empty).Trim() + "}";
                        root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootCentralImposto>(StringJson);
                        foreach (RowCentralImposto c in root.rows)
                        {
                            string onde = "";
                            // A null or empty onde becomes "", so classCentralImposto never
                            // receives null for it.
                            if (!String.IsNullOrEmpty(c.onde)) { onde = c.onde; }
                            // The percentage is read from the row's pecentual field and converted
                            // to decimal; a failed conversion stops the loop and the catch returns
                            // the rows added so far.
                            ListCentralImposto.Add(new classCentralImposto(Aux.StringToInt(c.id), c.tipo, Aux.ConverterParaDecimal(c.pecentual),onde));
                        }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return ListCentralImposto;
        }

        /// <summary>
        /// Fetches the ICMS rule table ("sRegraICMS") for the CNPJ and returns one classRegraICMS
        /// per row.
        /// </summary>
        public async Task<ObservableCollection<classRegraICMS>> ListaRegraTrib()
        {
            ObservableCollection<classRegraICMS> ListRegraTrib = new ObservableCollection<classRegraICMS>();
            RootRegraICMS root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string> {
                                        { "Operacao", "sRegraICMS"},
                                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Impostos/CentralImposto.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, string.Empty).Trim() + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootRegraICMS>(StringJson);
                    foreach (RowRegraICMS c in root.rows)
                    {
                        // The _00 to _90 columns are passed by position, so this order is exactly
                        // what the classRegraICMS constructor receives.
                        ListRegraTrib.Add(new classRegraICMS(Aux.StringToInt(c.id), c.campo, c.descricao, c._00, c._10, c._20, c._30, c._40, c._41, c._50, c._51, c._60, c._70, c._90));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return ListRegraTrib;
        }

        /// <summary>
        /// Fetches which tax credits are switched on and returns them as code/status pairs instead
        /// of one object per row.
        /// </summary>
        public async Task<ObservableCollection<confgImposto>> ListaConfigCreditoImposto()
        {
            ObservableCollection<confgImposto> ListConfigCreditoImposto = new ObservableCollection<confgImposto>();
            RootConfgImp root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string> {
                                        { "Operacao", "sConfigCreditoImposto"},
                                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                                    };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService+"Impostos/CentralImposto.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, string.Empty).Trim() + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootConfgImp>(StringJson);
                    foreach (RowConfgImp c in root.rows)
                    {
                        // Each server row yields five entries in the order ICMS, ICMS_ST, IPI,
                        // PIS, COFINS. A flag that converts to true becomes "A" and anything else
                        // "I", so a row with icms true and ipi false gives ("ICMS","A") and
                        // ("IPI","I"), and two rows give ten entries.
                        ListConfigCreditoImposto.Add(new confgImposto("icms".ToUpper(), Aux.ConvertToBoolean(c.icms) == true ? "A" : "I"));
                        ListConfigCreditoImposto.Add(new confgImposto("icms_st".ToUpper(), Aux.ConvertToBoolean(c.icms_st) == true ? "A" : "I"));
                        ListConfigCreditoImposto.Add(new confgImposto("ipi".ToUpper(), Aux.ConvertToBoolean(c.ipi) == true ? "A" : "I"));
                        ListConfigCreditoImposto.Add(new confgImposto("pis".ToUpper(), Aux.ConvertToBoolean(c.pis) == true ? "A" : "I"));
                        ListConfigCreditoImposto.Add(new confgImposto("cofins".ToUpper(), Aux.ConvertToBoolean(c.cofins) == true ? "A" : "I"));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return ListConfigCreditoImposto;
        }
        #endregion
    }
}
