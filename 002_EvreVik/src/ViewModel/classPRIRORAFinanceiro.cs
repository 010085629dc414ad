/*
 * Registers a payable title for a fixed CNPJ and exchanges boleto data with the web service.
 * CadastrarBoleto looks up the clifor record for that CNPJ with type "F", creating it through
 * CadastraPRIRORA when the lookup is empty. Before inserting a title it asks
 * VerificaSeJaFoiCadastrado whether a live title with the same due date already exists.
 * SharedVariables.apps.VersaoWeb chooses the path: a JSON string from CriaJSonTitulos sent to the
 * web service, or a direct nfe_duplicata insert through Npgsql. The id_avulso field carries the id
 * fetched in CadastrarBoleto into CriaJSonTitulos, so it must be set first. BaixaBoletoPDF and
 * EnviaRecibo are standalone HTTP calls.
 */
using EvreVik.Selects;
using EvreVik.classWebServiceRestFull;
using EvreVik.sql_Insert;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.ViewModel
{
    public class classPRIRORAFinanceiro
    {
        private App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        classWebImportNFe wImport = new classWebImportNFe();
        SelectsClifor sclifor = new SelectsClifor();
        SelectNumNFe sNumAvulsoNF = new SelectNumNFe();
        classWebBuscaLicenca wLicencas = new classWebBuscaLicenca();

        /// <summary>
        /// Set in CadastrarBoleto just before each title is written and read by CriaJSonTitulos, so
        /// the JSON carries the same id the local insert binds; it keeps its last value between
        /// calls.
        /// </summary>
        int id_avulso = 0;
        /// <summary>
        /// Inserts one clifor record for the given CNPJ with fixed placeholder name, address and
        /// codes, returning InsertClifor's success flag; the caller repeats the lookup afterwards
        /// to obtain the stored id_clifor and cont_contab.
        /// </summary>
        private async Task<bool> CadastraPRIRORA(string cnpj)
        {
            System.Collections.Generic.List<classListClifor> Clifor = new System.Collections.Generic.List<classListClifor>();
            InsertCadClifor Insert = new InsertCadClifor();
            // Arguments are positional and follow the classListClifor constructor order, so a
            // change to that constructor shifts every value after the changed position.
            Clifor.Add(new classListClifor(0, cnpj, "J", "000/0000000", "EMPRESA MODELO SISTEMAS ME", "", "EMPRESA MODELO", "RUA EXEMPLO", "100", "SALA 1",
                                       "CENTRO", "00000-000", "RS", 4305108, "CAXIAS DO SUL", DateTime.Now, 6201500, "", 0, "", 0, 0, 9, false, true,
                                       false, false, false, "", 0, 0, "A", 0, false,
                                       "", 0, "", "",
                                       "", "", "", "000000", "", "", "", "",
                                       1, "EMPRESA MODELO", 0, false, 122, "", 0, 43, 0, 1, 1, "", 0, 0,
                                       0, 0, "", 0, false, ""));

            return await Insert.InsertClifor(SharedVariables.apps.StrConn, Clifor);
        }
        /// <summary>
        /// Returns true only after a successful local nfe_duplicata insert; a duplicate found for a
        /// matched record, or an insert that throws, leads to false. dvenc arrives as text whose
        /// slashes are turned into dots before use.
        /// </summary>
        public async Task<bool> CadastrarBoleto(string id_boleto, string num_boleto, string dvenc, decimal vdup)
        {
            string CNPJ = "00.000.000/0000-00";

            // ListaClifor fills sclifor.ListClifor instead of returning it, so the list is read
            // from that field right after each call.
            await  sclifor.ListaClifor(SharedVariables.apps.StrConn, "F", "CNPJ-CPF", CNPJ);
            // When the lookup finds nothing, the record is created and looked up again so the loop
            // below gets its id_clifor and cont_contab.
            if (sclifor.ListClifor == null || sclifor.ListClifor.Count == 0)
            {
                if (await CadastraPRIRORA(CNPJ))
                    await sclifor.ListaClifor(SharedVariables.apps.StrConn, "F", "CNPJ-CPF", CNPJ);
            }

            foreach (classListClifor c in sclifor.ListClifor)
            {
                // The duplicate check keys only on clifor and due date, so a second title with
                // another number but the same due date is refused as well.
                if (await VerificaSeJaFoiCadastrado(c.id_clifor.ToString(), dvenc))
                {
                    MessageBox.Show("Esse Boleto já está cadastrado!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                else
                {
                    // A fresh id is taken for every title and stored in the field before
                    // CriaJSonTitulos reads it.
                    id_avulso = await sNumAvulsoNF.CriaIdNFTitulo(SharedVariables.apps.StrConn);
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        // ndup, num_nfe and num_serie_nf go as "0" here; vdup's decimal comma
                        // becomes a dot, so 150,75 is sent as "150.75".
                        string JSon = CriaJSonTitulos(c.id_clifor.ToString(), "0", dvenc, c.cont_contab.ToString(), vdup.ToString().Replace(",", "."), "0", "0");
                        if (await wImport.InsertTitulos(JSon))
                        {
                            // The boleto is marked as registered only when InsertTitulos reports
                            // success.
                            wLicencas.DefinirBoletoComoCadastrado(id_boleto);
                        }
                    }
                    else
                    {
                        // Without the web build the title is written straight to nfe_duplicata on
                        // a new connection for each matched record.
                        using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex1.Open();
                            DateTime datapagar = DateTime.Today;
                            // data_lancamento is spliced in as today's short date with slashes
                            // changed to dots, while every other value goes through a parameter;
                            // dvenc is cast to date by PostgreSQL.
                            string INSERT = "insert into nfe_duplicata (id_clifor, ndup, data_lancamento, dvenc, id_conta_contabil, vdup, num_nfe, num_serie_nf, obs, tipo_titulo, id_avulso) values (@id_clifor, @ndup, '" + DateTime.Now.ToShortDateString().Replace("/", ".") + "', @dvenc::date, @id_conta_contabil, @vdup, @num_nfe, @num_serie_nf, @obs, @tipo_titulo, @id_avulso )";
                            using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                            {
                                pgCom.Parameters.Clear();

                                pgCom.Parameters.AddWithValue("id_clifor", c.id_clifor);
                                pgCom.Parameters.AddWithValue("ndup", num_boleto);
                                pgCom.Parameters.AddWithValue("dvenc", dvenc.Replace("/", "."));
                                pgCom.Parameters.AddWithValue("id_conta_contabil", c.cont_contab);
                                pgCom.Parameters.AddWithValue("vdup", vdup);
                                pgCom.Parameters.AddWithValue("num_nfe", 0);
                                pgCom.Parameters.AddWithValue("num_serie_nf", 0);
                                pgCom.Parameters.AddWithValue("obs", "Titulo referente ao sistema");
                                pgCom.Parameters.AddWithValue("tipo_titulo", "PAG");
                                pgCom.Parameters.AddWithValue("id_avulso", id_avulso);

                                // Marking the boleto and returning true happen only if the insert
                                // did not throw; on an exception its text is shown and the loop
                                // goes on to the next matched record.
                                try
                                {
                                    pgCom.ExecuteNonQuery();

                                    wLicencas.DefinirBoletoComoCadastrado(id_boleto);

                                    return true;
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.MessageBox.Show(ex.ToString());
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a one-element JSON array by string concatenation. JsonConvert.ToString quotes and
        /// escapes each passed value, so every field, including id_clifor and vdup, reaches the
        /// service as a JSON string; id_nf and id_nfentrada carry the quoted text "null" and
        /// id_avulso comes from the field. On an exception the message is shown and an empty string
        /// is returned.
        /// </summary>
        string CriaJSonTitulos(string id_clifor, string ndup, string dvenc, string id_conta_contabil, string vParcela, string num_nfe, string num_serie_nf)
        {
            string NOVO = "";
            try
            {
                NOVO = "[{\"id_nf\":\"null\",\"id_clifor\":" + Newtonsoft.Json.JsonConvert.ToString(id_clifor) + ",\"ndup\":" + Newtonsoft.Json.JsonConvert.ToString(ndup) + ",\"data_lancamento\":\"" + DateTime.Today.Date.ToShortDateString().Replace("/", ".") + "\",\"dvenc\":" + Newtonsoft.Json.JsonConvert.ToString(dvenc.Replace("/", ".")) +
                                           ",\"id_conta_contabil\":" + Newtonsoft.Json.JsonConvert.ToString(id_conta_contabil) + ",\"vdup\":" + Newtonsoft.Json.JsonConvert.ToString(vParcela) + ",\"num_nfe\":" + Newtonsoft.Json.JsonConvert.ToString(num_nfe) + ",\"num_serie_nf\":" + Newtonsoft.Json.JsonConvert.ToString(num_serie_nf) + ",\"obs\":\"Titulo referente ao sistema\",\"id_avulso\":\"" + id_avulso + "\",\"id_nfentrada\":\"null\",\"tipo_titulo\":\"PAG\"}]";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            return NOVO;
        }

        /// <summary>
        /// Returns true when nfe_duplicata holds a row for the clifor and due date with cancelado =
        /// 'F', so cancelled titles do not block a new one. The web build hands the check to
        /// classWebTitulos; local errors are written to the console and reported as false, meaning
        /// not yet registered.
        /// </summary>
        private async Task<bool> VerificaSeJaFoiCadastrado(string id_clifor, string DataVencimento)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebTitulos wDup = new classWebTitulos();
                return await wDup.VerificaSeJaFoiCadastrado(id_clifor, DataVencimento);
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();
                    string Select = "";

                    // id_clifor is concatenated into the SQL text while dvenc is a parameter whose
                    // slashes become dots before the ::date cast.
                    Select = "SELECT * FROM nfe_duplicata d where d.id_clifor= '" + id_clifor + "' and d.dvenc= @dvenc::date and d.cancelado = 'F';";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(Select, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("dvenc", DataVencimento.Replace("/", "."));

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        { // Listando os Dados do DataReader

                            // The method returns on the first row read, so the number of matching
                            // rows does not matter.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }

            return false;
        }

        /// <summary>
        /// Posts a form-encoded sBoletoPDF request with the boleto id and the company CNPJ stripped
        /// of formatting, and expects the response body to be the PDF as base64 text.
        /// </summary>
        public async Task<byte[]> BaixaBoletoPDF(string id_boleto)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var values = new Dictionary<string, string>
                  {
                      { "Operacao", "sBoletoPDF" },
                      { "id_boleto", id_boleto },
                      { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var content = new System.Net.Http.FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ControlePRIRORA/Licencas.php", content);
                var StringJson = await response.Content.ReadAsStringAsync();

                // Tabs and line breaks are removed before decoding; any other non-base64 content
                // makes Convert.FromBase64String throw a FormatException, which is not caught
                // here.
                StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");

                return Convert.FromBase64String(StringJson);
            }
        }

        /// <summary>
        /// Unlike the other calls this one sends a JSON body, with the receipt already
        /// base64-encoded in String64 and its extension in ext_rec. Success is judged only by the
        /// text "Sucesso!" appearing in the response; any other answer gives false.
        /// </summary>
        public async Task<bool> EnviaRecibo(string id_boleto, string String64, string ext_rec)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var values = new Dictionary<string, string>
                {
                    { "Operacao", "uRecibo" },
                    { "id_boleto", id_boleto },
                    { "String64", String64 },
                    { "ext_rec", ext_rec },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };

                var stringPayload = Newtonsoft.Json.JsonConvert.SerializeObject(values);
                var content = new System.Net.Http.StringContent(stringPayload, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ControlePRIRORA/UpdateBoletoRecibo.php", content);
                var responseString = await response.Content.ReadAsStringAsync();

                if (responseString.Contains("Sucesso!"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
