/*
 * Lists, inserts, updates and deletes bank movements, and reads the highest movement id and the
 * years available for the cash-flow view. Each operation is a form POST to BancosMovimentos.php
 * under SharedVariables.apps.UrlWebService, carrying an Operacao code and the myCNPJ value
 * stripped of formatting. The read methods wrap the JSON reply as {"rows": ...} and deserialize it
 * into the nested RootobjectAnoFluxo or Rootobject types, whose string fields are then converted
 * through the Aux helpers. Read failures are only logged to the console, and callers get an empty
 * or partial result, or 0. Write methods have no try/catch: they return true only for a "Sucesso!"
 * reply and otherwise show the server's text in an error box.
 */
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.classWebServiceRestFull
{
    /// <summary>
    /// Each call builds its own HttpClient and form, so methods can be called in any order. The
    /// only shared inputs are the Aux helper and SharedVariables.apps.
    /// </summary>
    public class classWebBancosMovimentos
    {
        #region "GENERAL VAR"
        //Apps
        App app = Application.Current as App;

        //Email
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();

        //---------------------------------------
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        #endregion

        /// <summary>
        /// Sends the date range and the column/text filter exactly as the caller formats them; this
        /// method does not validate or convert them. It returns one classBancoMovimento per row
        /// received.
        /// </summary>
        public async Task<ObservableCollection<classBancoMovimento>> ListaMovimentos(string Prefixo,
                                                                                     string DataINI,
                                                                                     string DataFIM,
                                                                                     string Coluna,
                                                                                     string Texto)
        {
            ObservableCollection<classBancoMovimento> ListMovimentos =
                      new ObservableCollection<classBancoMovimento>();

            Rootobject root;

            // An empty reply makes the wrapped text invalid JSON, and a null rows array makes the
            // foreach throw. Both cases are caught and logged, and the method returns the
            // collection built so far.
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sMovimentos" },
                       { "Prefixo", Prefixo },
                       { "DataINI", DataINI },
                       { "DataFIM", DataFIM },
                       { "Coluna", Coluna },
                       { "Texto", Texto },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/BancosMovimentos.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Turns the server's bare array into an object whose "rows" key matches
                    // Rootobject.rows. Only tabs and the exact platform newline sequence are
                    // removed.
                    StringJson = "{\"rows\":"
                                 + StringJson.ToString().Replace("\t", "")
                                                        .Replace(Environment.NewLine, "")
                                 + "}";

                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (Row c in root.rows)
                    {
                        // Every row is built with the literal "U" as its second argument. valor
                        // and data_movimento are parsed from text by Aux.ConverterParaDecimal and
                        // Aux.ConverterParaData, and id by Aux.StringToInt.
                        ListMovimentos.Add(new classBancoMovimento(
                                               Aux.StringToInt(c.id),
                                               "U",
                                               c.num_titulo,
                                               c.tipo_movimento,
                                               Aux.ConverterParaDecimal(c.valor),
                                               c.desc_movimento,
                                               c.codigo_banco,
                                               c.banco,
                                               Aux.ConverterParaData(c.data_movimento)));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListMovimentos;
        }



        /// <summary>
        /// The caller-supplied TipoCrud is sent as Operacao, so this single method performs either
        /// the insert or the update depending on that code. All values travel as strings already
        /// formatted by the caller.
        /// </summary>
        public async Task<Boolean> InsertUpdateMovimentos(string TipoCrud,
                                                          string id,
                                                          string data,
                                                          string cod_banco,
                                                          string desc,
                                                          string valor,
                                                          string tipo)
        {
            //Estabelecendo conexão com o WebService.
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                       { "Operacao", TipoCrud },
                       { "id", id },
                       { "data", data },
                       { "cod_banco", cod_banco },
                       { "desc", desc },
                       { "valor", valor },
                       { "tipo", tipo },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };


                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/BancosMovimentos.php", content);

                var responseString = await response.Content.ReadAsStringAsync();

                // Success is decided only by the substring "Sucesso!". Any other reply, including
                // a server error page, is shown in full in an error box and the method returns
                // false.
                if (responseString.ToString().Contains("Sucesso!"))
                {
                    return true;
                }
                else
                    MessageBox.Show(responseString.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }



        /// <summary>
        /// Deletes the movement with the given id using the caller's TipoCrud as the operation
        /// code. Its reply handling matches InsertUpdateMovimentos, and it has no try/catch, so
        /// network failures propagate.
        /// </summary>
        public async Task<Boolean> DeleteMovimento(string TipoCrud, string id)
        {
            //Estabelecendo conexão com o WebService.
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                       { "Operacao", TipoCrud },
                       { "id", id },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };


                var content = new FormUrlEncodedContent(values);

                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/BancosMovimentos.php", content);

                var responseString = await response.Content.ReadAsStringAsync();

                // Verificar se o registro foi apagado com sucesso
                if (responseString.ToString().Contains("Sucesso!"))
                {
                    return true;
                }
                else
                    MessageBox.Show(responseString.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }



        /// <summary>
        /// Returns the largest movement id as reported by the sMaxId operation, or 0 whenever no
        /// usable number comes back.
        /// </summary>
        public async Task<Int32> SelectMaxID()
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

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/BancosMovimentos.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.ToString().Replace("\t", "").Replace(Environment.NewLine, "");

                    // An empty reply, after stripping tabs and newlines, counts as 0 rather than
                    // causing a parse error.
                    if (String.IsNullOrEmpty(StringJson))
                        StringJson = "0";

                    // Text that is not an integer raises FormatException, and a value beyond Int32
                    // raises OverflowException. Both are caught below, and the method returns 0.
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
        /// Collects the distinct years offered by the sAnoFluxoDeCaixa operation, in the order the
        /// server sends them. On any failure the list stays empty or partial.
        /// </summary>
        public async Task<List<String>> SelectAnoFluxoDeCaixa()
        {
            List<String> listAnos = new List<string>();

            RootobjectAnoFluxo root;

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sAnoFluxoDeCaixa" },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/BancosMovimentos.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":"
                                 + StringJson.ToString().Replace("\t", "")
                                                        .Replace(Environment.NewLine, "")
                                 + "}";

                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootobjectAnoFluxo>(StringJson);

                    foreach (RowAnoFluxo c in root.rows)
                    {
                        // Each year string is passed through Aux.StringToInt and back to text, so
                        // the list holds the helper's integer form rather than the raw JSON text.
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



    #region "RETORNOS JSON"

        //
        // SELECT ANO FLUXO
        //
        public class RootobjectAnoFluxo
        {
            /// <summary>
            /// Populated from the {"rows": ...} wrapper built in SelectAnoFluxoDeCaixa. It is null
            /// if the server sends JSON null.
            /// </summary>
            public RowAnoFluxo[] rows { get; set; }
        }

        public class RowAnoFluxo
        {
            /// <summary>
            /// Kept as a string because the server's JSON value is converted later by
            /// Aux.StringToInt.
            /// </summary>
            public string ano { get; set; }
        }




        //
        // SELECT SEARCH MOVIMENTOS
        //
        public class Rootobject
        {
            /// <summary>
            /// Filled from the "rows" key added by ListaMovimentos around the server's array.
            /// </summary>
            public Row[] rows { get; set; }
        }

        public class Row
        {
            /// <summary>
            /// All fields stay strings to match the JSON text. Numeric and date parsing happens in
            /// ListaMovimentos through the Aux helpers, so a format change on the server only
            /// affects those conversions.
            /// </summary>
            public string id { get; set; }
            public string num_titulo { get; set; }
            public string tipo_movimento { get; set; }
            public string valor { get; set; }
            public string desc_movimento { get; set; }
            public string codigo_banco { get; set; }
            public string banco { get; set; }
            public string data_movimento { get; set; }
        }
    #endregion
    }
}
