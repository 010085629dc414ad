/*
 * Asks a PHP endpoint of the configured web service about document numbering: whether a given
 * number exists, a new identifier, and current or lowest valid sequence numbers per series. Every
 * method builds its own HttpClient and posts a form-encoded body whose "Operacao" key names the
 * server operation and whose "myCNPJ" key carries apps.myCNPJ with formatting removed by
 * Aux.SemFormatacao. Responses lose their tabs and line breaks; integer methods parse the text
 * directly, while list methods wrap it as a "rows" property and deserialize it with
 * Newtonsoft.Json into classNumNFe objects. No method rethrows: failures are written to the
 * console and surface as 0 or as an empty or partly filled list, so callers cannot tell an error
 * from an empty answer.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using System.Collections.Generic;
using System.Windows;
using EvreVik.Email;
using ViewModel;
using SharedVariables;
using EvreVik.ViewModel;
using Selects;
using System.IO.Compression;
using System.Net.Http.Headers;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebNumNFe
    {
        App app = Application.Current as App;
        EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Helper used to strip formatting from the CNPJ sent with each request and to turn the
        /// string fields of each returned row into integers.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Posts operation vNFExiste with the id_clifor, number and series and returns the integer
        /// the server writes back. The body is parsed whatever the HTTP status, so a non-numeric
        /// body such as an error page makes Convert.ToInt32 throw, and the catch turns that into 0.
        /// </summary>
        public async Task<int> VerifSeNFExiste(string id_clifor, string num_nfe, string num_serie_nf)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    // FormUrlEncodedContent sends these pairs as
                    // application/x-www-form-urlencoded; Operacao is the only key that separates
                    // this request from the other requests this class posts to the same NumNFe.php
                    // path.
                    var values = new Dictionary<string, string>
                    {
                        {"Operacao", "vNFExiste"},
                        {"id_clifor", id_clifor},
                        {"num_nfe", num_nfe},
                        {"num_serie_nf", num_serie_nf},
                        {"myCNPJ", Aux.SemFormatacao(apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    // The path is appended by plain concatenation, so apps.UrlWebService must
                    // already end with a path separator.
                    var response = await client.PostAsync(apps.UrlWebService + "AuxNFe/NumNFe.php", content);

                    string StringJson = (await response.Content.ReadAsStringAsync());

                    // Removes tabs and Environment.NewLine sequences around the number;
                    // Convert.ToInt32 also tolerates leading and trailing spaces, but not white
                    // space between digits.
                    StringJson =
                        StringJson.Replace("\t", "")
                            .Replace(Environment.NewLine, "");

                    // An empty body counts as zero instead of throwing: "" becomes "0" and the
                    // method returns 0.
                    if (String.IsNullOrEmpty(StringJson))
                        StringJson = "0";

                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                // Network errors and parse errors are only logged; control then falls through to
                // the final return of 0.
                Console.WriteLine(ex.ToString());

            }
            return 0;
        }

        /// <summary>
        /// Posts operation MaxIDAvulso with only myCNPJ; cleanup, the empty-body rule and the 0
        /// fallback work exactly as in VerifSeNFExiste, so 0 means an empty body or a failure.
        /// </summary>
        public async Task<int> CriaIdNFTitulo()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var values = new Dictionary<string, string>
                    {
                        {"Operacao", "MaxIDAvulso"},
                        {"myCNPJ", Aux.SemFormatacao(apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(apps.UrlWebService + "AuxNFe/NumNFe.php", content);

                    string StringJson = (await response.Content.ReadAsStringAsync());

                    StringJson =
                        StringJson.Replace("\t", "")
                            .Replace(Environment.NewLine, "");

                    if (String.IsNullOrEmpty(StringJson))
                        StringJson = "0";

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
        /// Posts operation sNumSeqNFe for the given Modelo and turns each row of the reply into one
        /// classNumNFe, so the list has as many entries as the server's array.
        /// </summary>
        public async Task<List<classNumNFe>> SelectNumSeqNFe(string Modelo)
        {
            List<classNumNFe> ListNumeros = new List<classNumNFe>();
            RootSeq_prod root;

            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sNumSeqNFe"},
                        { "Modelo", Modelo},
                        { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(apps.UrlWebService + "AuxNFe/NumNFe.php", content);

                    string StringJson = (await response.Content.ReadAsStringAsync());

                    // The server is expected to send a bare JSON array; wrapping it gives the
                    // object shape RootSeq_prod deserializes, e.g. [{"serie":"1"}] becomes
                    // {"rows":[{"serie":"1"}]}. An empty body yields {"rows":}, which is invalid
                    // JSON and ends in the catch with an empty list.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                     root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootSeq_prod>(StringJson);

                    // If the body was the literal null, rows is null and this loop throws, which
                    // the catch also turns into an empty list; a null element inside the array
                    // throws mid-loop and keeps the rows already added.
                    foreach (RowSeq_prod c in root.rows)
                    {
                        // Arguments follow the order nfe_num_seq, serie, nfce_num_seq, serie_nfce,
                        // nfse_num_seq, nfse_serie; the numeric strings go through
                        // Aux.StringToInt, the three sequences are then cast to uint, and
                        // nfse_serie is passed on as a string.
                        ListNumeros.Add(new classNumNFe((uint)Aux.StringToInt(c.nfe_num_seq), 
                            Aux.StringToInt(c.serie), 
                            (uint)Aux.StringToInt(c.nfce_num_seq), 
                            Aux.StringToInt(c.serie_nfce), 
                            (uint)Aux.StringToInt(c.nfse_num_seq),
                            c.nfse_serie));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

            }
            // Returned on success and on failure alike, so callers always receive a list object
            // and must read an empty one as either no data or an error.
            return ListNumeros;
        }

        /// <summary>
        /// Same flow as SelectNumSeqNFe, but with operation sNumSeqNFeHomo and the
        /// RootSeq_homo/RowSeq_homo shapes whose field names carry a _homo suffix; the resulting
        /// objects have the same layout as the other set, so nothing in them records which set they
        /// came from.
        /// </summary>
        public async Task<List<classNumNFe>> SelectNumSeqNFeHomo(string Modelo)
        {
            List<classNumNFe> ListNumeros = new List<classNumNFe>();
            RootSeq_homo root;

            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sNumSeqNFeHomo"},
                        { "Modelo", Modelo},
                        { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(apps.UrlWebService + "AuxNFe/NumNFe.php", content);

                    string StringJson = (await response.Content.ReadAsStringAsync());

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootSeq_homo>(StringJson);

                    foreach (RowSeq_homo c in root.rows)
                    {
                        // Puts the _homo fields in the same constructor positions that the
                        // RowSeq_prod mapping uses.
                        ListNumeros.Add(new classNumNFe((uint)Aux.StringToInt(c.nfe_num_seq_homo),
                            Aux.StringToInt(c.serie_homo),
                            (uint)Aux.StringToInt(c.nfce_num_seq_homo),
                            Aux.StringToInt(c.serie_nfce_homo),
                            (uint)Aux.StringToInt(c.nfse_num_seq_homo),
                            c.nfse_serie_homo));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

            }
            return ListNumeros;
        }

        /// <summary>
        /// Posts operation sMenorNumValida without a Modelo and maps the rows exactly as
        /// SelectNumSeqNFe does.
        /// </summary>
        public async Task<List<classNumNFe>> MenorNumeracaoValida()
        {
            List<classNumNFe> ListNumeros = new List<classNumNFe>();
            RootSeq_prod root;

            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var values = new Dictionary<string, string>
                    {
                        {"Operacao", "sMenorNumValida"},
                        {"myCNPJ", Aux.SemFormatacao(apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(apps.UrlWebService + "AuxNFe/NumNFe.php", content);

                    string StringJson = (await response.Content.ReadAsStringAsync());

                    // Trimming happens before the wrap here, giving the same JSON text that the
                    // one-line form in the other list methods produces.
                    StringJson =
                        StringJson.Replace("\t", "")
                            .Replace(Environment.NewLine, "")
                            .Trim();

                    StringJson = "{\"rows\":" + StringJson + "}"; 


                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootSeq_prod>(StringJson);

                    foreach (RowSeq_prod c in root.rows)
                    {
                        ListNumeros.Add(new classNumNFe((uint)Aux.StringToInt(c.nfe_num_seq),
                            Aux.StringToInt(c.serie),
                            (uint)Aux.StringToInt(c.nfce_num_seq),
                            Aux.StringToInt(c.serie_nfce),
                            (uint)Aux.StringToInt(c.nfse_num_seq),
                            c.nfse_serie));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

            }
            return ListNumeros;
        }

        /// <summary>
        /// Differs from MenorNumeracaoValida only in the operation name sNFeNumAtual; wrapping,
        /// deserialization and mapping are identical.
        /// </summary>
        public async Task<List<classNumNFe>> NFeNumAtual()
        {
            List<classNumNFe> ListNumeros = new List<classNumNFe>();
            RootSeq_prod root;

            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sNFeNumAtual"},
                        { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(apps.UrlWebService + "AuxNFe/NumNFe.php", content);

                    string StringJson = (await response.Content.ReadAsStringAsync());

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootSeq_prod>(StringJson);

                    foreach (RowSeq_prod c in root.rows)
                    {
                        ListNumeros.Add(new classNumNFe((uint)Aux.StringToInt(c.nfe_num_seq),
                            Aux.StringToInt(c.serie),
                            (uint)Aux.StringToInt(c.nfce_num_seq),
                            Aux.StringToInt(c.serie_nfce),
                            (uint)Aux.StringToInt(c.nfse_num_seq),
                            c.nfse_serie));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

            }
            return ListNumeros;
        }

        /// <summary>
        /// Posts operation sNFeNumAtualNFSe, reads the reply through the RootSeq_prod shape, and
        /// keeps only nfse_num_seq and nfse_serie from each row.
        /// </summary>
        public async Task<List<classNumNFe>> MenorNumeracaoValidaNFSe()
        {
            List<classNumNFe> ListNumeros = new List<classNumNFe>();
            RootSeq_prod root;

            try
            {
                using (HttpClient client = new HttpClient())
                {

                    var values = new Dictionary<string, string>
                    {
                        {"Operacao", "sNFeNumAtualNFSe"},
                        {"myCNPJ", Aux.SemFormatacao(apps.myCNPJ)}
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(apps.UrlWebService + "AuxNFe/NumNFe.php", content);

                    string StringJson = (await response.Content.ReadAsStringAsync());

                    StringJson =
                        StringJson.Replace("\t", "")
                            .Replace(Environment.NewLine, "")
                            .Trim();

                    StringJson = "{\"rows\":" + StringJson + "}";


                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootSeq_prod>(StringJson);

                    foreach (RowSeq_prod c in root.rows)
                    {
                        // The four leading arguments are fixed at 0, so only the last two values
                        // of each item come from the server, and code reading the other sequence
                        // or series values from these objects gets zeros.
                        ListNumeros.Add(new classNumNFe(0,
                            0,
                            0,
                            0,
                            (uint)Aux.StringToInt(c.nfse_num_seq),
                            c.nfse_serie));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

            }
            return ListNumeros;
        }


    }
}
