/*
 * Downloads NF-e documents addressed to the company's CNPJ from the national distribution SOAP
 * service and records them in the nfe_xml_baixar table. BuscaNotasFiscais walks the service one
 * NSU at a time, starting from the value stored in nfe_cont_nsu and saving the returned ultNSU
 * after each answer. It sends summary documents (resNFe) to Manifesto and full nfeProc documents
 * to SalvaXMLStringXML. Manifesto writes and sends a recipient event and then calls BuscaXML,
 * which fetches the document by key and stores its XML in the existing row. Certificado, Caminho
 * and resp are instance state shared by these methods.
 */
using EvreVik.NFeDistribuicaoDFeAN;
using EvreVik.Selects;
using EvreVik.Functions;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using ViewModel;

namespace EvreVik.NFe
{
    /// <summary>
    /// One instance keeps Caminho and Certificado between calls, so the folder and certificate
    /// chosen by the download loop are also what Manifesto and BuscaXML use later.
    /// </summary>
    public class DownloadNFe
    {
        App
          app = System.Windows.Application.Current as App;

        SelectNFeNSU
          sNSU = new SelectNFeNSU();

        ClassUpdate
          Update = new ClassUpdate();

        X509Certificate2 
            Certificado;

        Email.EnviaEmailSSL
            email = new Email.EnviaEmailSSL();

        SelectsTelaXml
            sSelects = new SelectsTelaXml();

        classAuxiliarTelas
            Aux = new classAuxiliarTelas();

        /// <summary>
        /// The serializers are static so each is built only once; the framework does not cache
        /// XmlSerializer instances built with an XmlRootAttribute, so building one per call would
        /// generate a new assembly every time.
        /// </summary>
        private static readonly XmlSerializer
            SerializadorRetDist = new XmlSerializer(typeof(retDistDFeInt), new XmlRootAttribute { ElementName = "retDistDFeInt", IsNullable = true, Namespace = "http://www.portalfiscal.inf.br/nfe" });

        private static readonly XmlSerializer
            SerializadorResNFe = new XmlSerializer(typeof(resNFe), new XmlRootAttribute { ElementName = "resNFe", IsNullable = true, Namespace = "http://www.portalfiscal.inf.br/nfe" });

        private static readonly XmlSerializer
            SerializadorNfeProc = new XmlSerializer(typeof(nfeProc), new XmlRootAttribute { ElementName = "nfeProc", IsNullable = true, Namespace = "http://www.portalfiscal.inf.br/nfe" });

        /// <summary>
        /// Because the method is async void, callers cannot await it, and it gives no result; its
        /// only outputs are database writes, files and error emails.
        /// </summary>
        public async void BuscaNotasFiscais(string CaminhoCetificado, string SenhaCertificado)
        {
            // Returns silently if there is no certificate path or password, or if the stored
            // certificate validity is zero or negative days.
            if (string.IsNullOrEmpty(CaminhoCetificado)) return;
            if (string.IsNullOrEmpty(SenhaCertificado)) return;
            if (apps.dias_validade_certificado <= 0) return;
            if (string.IsNullOrEmpty(Caminho))
                DefineCaminho();
            if (!System.IO.Directory.Exists(Caminho))
            {
                System.IO.Directory.CreateDirectory(Caminho);
            }
            // Deletes the files directly inside the MANIFESTO folder, where Manifesto writes its
            // event XMLs, before each run; a failed delete is ignored.
            try
            {
                foreach (var arquivo in System.IO.Directory.GetFiles(Caminho))
                {
                    System.IO.File.Delete(arquivo);
                }
            }
            catch (Exception ex) { }

            // With no row in nfe_cont_nsu, the defaults make the loop query NSU 0 and 1 until a
            // server answer replaces MaxNSU.
            int
              ultimoNSU = 0,
              MaxNSU = 1;

            string
                xy = "",
                xml = "";
            await sNSU.BuscaNSU(apps.StrConn);

            // If there are several rows, the last one sets the start. MaxNSU = ultimo + 2 lets at
            // least three NSUs be tried, e.g. 500 gives 500..502.
            foreach (ClassUltimoNSU c in sNSU.ListNSU)
            {
                ultimoNSU = c.ultimo_nsu;
                MaxNSU = ultimoNSU + 2;
                TimeSpan
                  dif = DateTime.Now.Subtract(c.data);
                // Exits if any stored timestamp is less than an hour old, e.g. stored 10:20 and
                // now 10:55 gives 35 minutes, so Hours is 0 and nothing is queried.
                if (dif.Hours == 0 && dif.Days == 0)
                    return;
            }
            int
              CountVeses = 0,
              nsu = ultimoNSU;
            // nsu is incremented at the end of each pass, so after nsu is set to the server's
            // ultNSU, the next query asks for ultNSU + 1.
            while (nsu <= MaxNSU)
            {
                try
                {
                    // The counter rises before the request, so passes that throw or hit the 653
                    // continue still count toward the cap of 20 requests.
                    CountVeses++;
                    if (CountVeses > 20)
                    {
                        break;
                    }

                    // The certificate is reloaded from the file on every pass and kept in the
                    // field, because BuscaXML reads Certificado rather than loading its own.
                    Certificado = new X509Certificate2(CaminhoCetificado, SenhaCertificado);
                    using (NFeDistribuicaoDFeSoapClient NfeEvento = new NFeDistribuicaoDFeSoapClient())
                    {

                        // consNSU asks for exactly one NSU, padded to 15 digits, e.g. 42 becomes
                        // 000000000000042.
                        var wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                            "<distDFeInt xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.01\">" +
                            "<tpAmb>1</tpAmb>" +
                            "<cUFAutor>" + apps.UF_IBGE.ToString() + "</cUFAutor>" +
                            "<CNPJ>" + Aux.SemFormatacao(apps.myCNPJ) + "</CNPJ>" +
                            "<consNSU>" +
                            "<NSU>" + nsu.ToString("000000000000000") + "</NSU>" +
                            "</consNSU>" +
                            "</distDFeInt>";

                        NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        XmlDocument docRequest = new XmlDocument();
                        docRequest.LoadXml(wsdados);
                        // The reply is turned into a string so the status checks below can work by
                        // substring before any deserialization.
                        xy = NfeEvento.nfeDistDFeInteresse(System.Xml.Linq.XElement.Parse(docRequest.InnerXml.ToString())).ToString();

                        if (xy.Contains("CNPJ-Base consultado difere do CNPJ-Base"))
                        {
                            break;
                        }

                        // On this status the stored NSU is moved back 100 (e.g. 350 becomes 250,
                        // and 80 becomes 0) and the run stops, so the next run starts from that
                        // earlier point.
                        if (xy.Contains("<cStat>589</cStat>"))
                        {
                            if (nsu > 100)
                                nsu = nsu - 100;
                            else
                                nsu = 0;
                            await Update.ExcSql(apps.StrConn, "update nfe_cont_nsu set ultimo_nsu ='" + nsu.ToString() + "';");
                            break;
                        }

                        // Only the timestamp is updated here, so runs within the next hour stop at
                        // the check above, and ultimo_nsu keeps its value.
                        if (xy.Contains("<cStat>656</cStat>") || xy.Contains("<cStat>137</cStat>"))
                        {
                            await Update.ExcSql(apps.StrConn, "update nfe_cont_nsu set data = now();");
                            break;
                        }

                        // The continue skips the nsu++ at the bottom, so nsu still advances by
                        // exactly one.
                        if (xy.Contains("<cStat>653</cStat>"))
                        {
                            nsu++;
                            continue;
                        }

                        var reader = new System.IO.StringReader(xy);

                        var s = SerializadorRetDist;
                        var response = (retDistDFeInt)s.Deserialize(reader);
                        // The server's ultNSU and maxNSU replace the local counters, and both are
                        // saved with the current time before any document is processed.
                        nsu = Convert.ToInt32(response.ultNSU);
                        MaxNSU = Convert.ToInt32(response.maxNSU);

                        await Update.ExcSql(apps.StrConn, "update nfe_cont_nsu set ultimo_nsu ='" + nsu.ToString() + "', data = now();");

                        // Each docZip holds base64 gzip data. If Decompress returns null, building
                        // the MemoryStream throws, and the outer catch ends this pass, skipping
                        // the rest of the batch.
                        if (response.loteDistDFeInt != null)
                        {
                            foreach (retDistDFeIntDocZip c in response.loteDistDFeInt)
                            {
                                byte[] bytesComprimidos = Convert.FromBase64String(c.Value);
                                byte[] gZipXml = Decompress(bytesComprimidos);
                                using (var sr = new System.IO.StreamReader(new System.IO.MemoryStream(gZipXml), Encoding.UTF8))
                                {
                                    xml = sr.ReadToEnd();
                                    // Documents are classified by substring, and resNFe is tested
                                    // first; anything matching neither name is ignored.
                                    if (xml.Contains("resNFe"))
                                    {
                                        reader = new System.IO.StringReader(xml);

                                        s = SerializadorResNFe;
                                        // resp is the instance field, so it still holds the last
                                        // summary read after the loop ends.
                                        resp = (resNFe)s.Deserialize(reader);

                                        // Keys that already have an entry header (IdCabNFEntrada
                                        // returns nonzero) are skipped. WHERE NOT EXISTS keeps a
                                        // repeated key to a single row.
                                        if (await sSelects.IdCabNFEntrada(apps.StrConn, resp.chNFe) == 0)
                                        {
                                            string
                                              SQL = "INSERT INTO nfe_xml_baixar (cnpj, razao_social, chave, digval, nprotoc, csit_nfe) SELECT @cnpj, @razao_social, @chave, @digval, @nprotoc, @csit_nfe WHERE NOT EXISTS (SELECT 1 FROM nfe_xml_baixar WHERE chave = @chave);";
                                            await ExcSqlParametros(SQL,
                                                Param("cnpj", resp.CNPJ),
                                                Param("razao_social", resp.xNome),
                                                Param("chave", resp.chNFe),
                                                Param("digval", resp.digVal),
                                                Param("nprotoc", resp.nProt),
                                                Param("csit_nfe", resp.cSitNFe.ToString()));
                                            // PodeBaixarXML stays true here, so a successful
                                            // manifest goes on to BuscaXML and fills the row's xml
                                            // column.
                                            await Manifesto(resp.chNFe, "210210");
                                        }
                                    }
                                    else if (xml.Contains("nfeProc"))
                                    {
                                        await SalvaXMLStringXML(xml);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Ends early on the 20th pass when the answer has no batch; the cap
                            // check at the top would end the loop on the next pass anyway.
                            if (CountVeses == 20)
                            {
                                break;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A reply saying no endpoint was listening ends the loop without an email. Any
                    // other error is emailed, and the loop moves on to the next NSU.
                    if (ex.ToString().Contains("Não havia um ponto de extremidade em escuta em https"))
                    {
                        break;
                    }
                    email.EnviaErro("DownloadNFe BuscaNotasFiscais()", ex.ToString());
                }

                nsu++;
            }
        }

        resNFe
            resp = null;
        string
            Caminho = "";
        /// <summary>
        /// Callers run this only while Caminho is empty, so the year and month folder are fixed at
        /// the first call for the life of the instance.
        /// </summary>
        private void DefineCaminho()
        {
            Caminho = "";
            // For March this gives "3 - Março" (the pt-BR month name in title case), which is
            // later upper-cased to "3 - MARÇO".
            string mes = DateTime.Now.Date.Month.ToString() + " - " +
                     System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DateTime.Now.Date.ToString("MMMM", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")));

            // The slashes in the CNPJ and company name become hyphens, and "&" becomes "E", so the
            // values stay single path segments.
            Caminho =
                 Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                 @"\ZALLENIX\" +
                 apps.myCNPJ.Replace("/", "-") +
                 @"\XML_SAIDA\" +
                 DateTime.Now.Date.Year.ToString() + @"\" +
                 mes.ToUpper() +
                 @"\" + apps.myRazaoSocial.Replace("&", "E").Replace("/", "-");

            Caminho = @Caminho + "\\MANIFESTO\\";
            if (!System.IO.Directory.Exists(Caminho))
            {
                System.IO.Directory.CreateDirectory(Caminho);
            }
        }

        /// <summary>
        /// Captures the Id attribute value up to its first quote and removes "NFe", e.g.
        /// Id="NFe3519…" gives "3519…". It throws if no infNFe Id is present.
        /// </summary>
        public static string ExtrairChave(string xml)
        {
            string
                padrao = "<infNFe Id=\"(.+?)\"";

            System.Text.RegularExpressions.Match
                match = System.Text.RegularExpressions.Regex.Match(xml, padrao);
            if (match.Success)
            {
                return match.Groups[1].Value.Replace("NFe", "");
            }
            else
            {
                // Valor não encontrado
                throw new Exception("Não foi possível extrair o valor do atributo Id.");
            }
        }

        /// <summary>
        /// Returns true after a successful send, or after the 573 rejection once BuscaXML has run.
        /// It returns false for the 596 rejection, when the own-registration list is null or empty,
        /// or when no entry gets a result.
        /// </summary>
        public async Task<bool> Manifesto(string chave, string TipoManifesto, bool PodeBaixarXML = true, string xJust = "")
        {
            CriaXML
              c_XML = new CriaXML();

            Selects.SelectsClifor
              s_MeuCad = new Selects.SelectsClifor();

            // Loads the registrations of type "M"; the loop uses each entry's razaosocial as the
            // event's company name.
            await s_MeuCad.ListaClifor(apps.StrConn, "M", "SEM_BUSCA", "");

            if (s_MeuCad.ListClifor == null)
                return false;

            foreach (EvreVik.ViewModel.classListClifor c in s_MeuCad.ListClifor)
            {
                if (string.IsNullOrEmpty(Caminho))
                    DefineCaminho();

                if (!System.IO.Directory.Exists(Caminho))
                {
                    System.IO.Directory.CreateDirectory(Caminho);
                }

                // The event XML is written into Caminho, which is why the folder is created just
                // before this call.
                await c_XML.evento_ManifestoDest(1,
                91,
                chave,
                TipoManifesto,
                Caminho,
                apps.CaminhoCertificado,
                apps.SenhaCertificado, xJust);

                EnvioDeEvento
                    env = new EnvioDeEvento();

                dadosEventos
                  ListDadosEventos = new dadosEventos(0, 55, chave, "AN", DateTime.Now.Date, c.razaosocial, "", 0);

                // The method returns as soon as one entry's send succeeds, so later entries are
                // tried only after a failure.
                if (await env.EnvioDeEventoNFeNFCe(1, "Manifesto",
                                                 ListDadosEventos,
                                                 apps.CaminhoCertificado,
                                                 apps.SenhaCertificado))
                {
                    if (PodeBaixarXML)
                    {
                        await BuscaXML(chave);
                        return true;
                    }
                    else
                    {
                        MessageBox.Show("Manifesto feito com sucesso!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return true;
                    }
                }
                else if (env.ListaErros != null)
                {
                    foreach (EvreVik.ViewModel.classListaErroNFe err in env.ListaErros)
                    {
                        // These two rejection codes are handled without a message box. Any other
                        // error is shown, and checking continues with the next error and then the
                        // next entry.
                        if (err.desc_erro.Contains("573 - Rejeicao:"))
                        {
                            await BuscaXML(chave);
                            return true;
                        }
                        else if (err.desc_erro.Contains("596 - Rejeicao:"))
                        {
                            return false;
                        }

                        MessageBox.Show(err.desc_erro, "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            return false;
        }



        /// <summary>
        /// Queries the service by key (consChNFe). It relies on Certificado having already been
        /// loaded by BuscaNotasFiscais on this instance.
        /// </summary>
        private async Task<bool> BuscaXML(string chave)
        {
            string
              xml = "";
            try
            {
                using (NFeDistribuicaoDFeSoapClient NfeEvento = new NFeDistribuicaoDFeSoapClient())
                {
                    var wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                         "<distDFeInt xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.01\">" +
                         "<tpAmb>1</tpAmb>" +
                         "<cUFAutor>" + apps.UF_IBGE.ToString() + "</cUFAutor>" +
                         "<CNPJ>" + Aux.SemFormatacao(apps.myCNPJ) + "</CNPJ>" +
                         "<consChNFe>" +
                         "<chNFe>" + chave + "</chNFe>" +
                         "</consChNFe>" +
                         "</distDFeInt>";

                    NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;
                    XmlDocument docRequest = new XmlDocument();
                    docRequest.LoadXml(wsdados);
                    xml = NfeEvento.nfeDistDFeInteresse(System.Xml.Linq.XElement.Parse(docRequest.InnerXml.ToString())).ToString();

                    // On this status the pending row for the key is deleted and false is returned;
                    // every other path returns true, including after errors.
                    if (xml.Contains("<cStat>653</cStat>"))
                    {
                        await ExcSqlParametros("delete from nfe_xml_baixar where chave=@chave;", Param("chave", chave));
                        return false;
                    }

                    if (xml.Contains("retDistDFeInt"))
                    {
                        var reader = new System.IO.StringReader(xml);

                        var s = SerializadorRetDist;
                        var resp = (retDistDFeInt)s.Deserialize(reader);
                        if (resp.loteDistDFeInt != null)
                        {
                            foreach (retDistDFeIntDocZip c in resp.loteDistDFeInt)
                            {
                                byte[] bytesComprimidos = Convert.FromBase64String(c.Value);
                                byte[] gZipXml = Decompress(bytesComprimidos);

                                // Each document opens its own synchronous connection. The
                                // decompressed bytes overwrite xml only in a row that already
                                // exists for the key; with no such row, nothing changes.
                                using (var Conex1 = new Npgsql.NpgsqlConnection(apps.StrConn))
                                {
                                    Conex1.Open();
                                    var INSERT = @"update nfe_xml_baixar set xml = @xml where chave = @chave;";

                                    using (var pgCom = new Npgsql.NpgsqlCommand(INSERT, Conex1))
                                    {
                                        pgCom.Parameters.AddWithValue("chave", chave);
                                        pgCom.Parameters.AddWithValue("xml", gZipXml);

                                        try
                                        {
                                            pgCom.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            email.EnviaErro("DownloadNFe BuscaXML()", ex.ToString());
                                            MessageBox.Show("DownloadNFe BuscaXML()\r\n\r\n" + ex.ToString(), "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                email.EnviaErro("DownloadNFe BuscaXML()", ex.ToString());
                MessageBox.Show("DownloadNFe BuscaXML()\r\n\r\n" + xml + "\r\n\r\n" + ex.ToString(), "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return true;
        }

        /// <summary>
        /// Handles a full nfeProc from the NSU loop. It creates the row and stores the XML in one
        /// step, with no manifest or second download.
        /// </summary>
        private async Task<bool> SalvaXMLStringXML(string XML)
        {
            try
            {
                var s = SerializadorNfeProc;
                var reader = new System.IO.StringReader(XML);
                var resp = (nfeProc)s.Deserialize(reader);

                // The key comes from infNFe.Id after Adj cleans it and "NFe" is removed, the same
                // form ExtrairChave produces.
                string
                    xChave = Adj(resp.NFe.infNFe.Id).Replace("NFe", "");

                if (await sSelects.IdCabNFEntrada(apps.StrConn, xChave) == 0)
                {
                    string
                      SQL = "INSERT INTO nfe_xml_baixar (cnpj, razao_social, chave, digval, nprotoc, csit_nfe) " +
                      "SELECT @cnpj, @razao_social, @chave, @digval, @nprotoc, @csit_nfe " +
                      "WHERE NOT EXISTS (SELECT 1 FROM nfe_xml_baixar WHERE chave = @chave);";

                    // csit_nfe is written as "1" here, because a full nfeProc has no cSitNFe value
                    // as a resNFe does.
                    await ExcSqlParametros(SQL,
                        Param("cnpj", Adj(resp.NFe.infNFe.emit.CNPJ)),
                        Param("razao_social", Adj(resp.NFe.infNFe.emit.xNome)),
                        Param("chave", xChave),
                        Param("digval", Adj(resp.protNFe.infProt.digVal)),
                        Param("nprotoc", Adj(resp.protNFe.infProt.nProt.ToString())),
                        Param("csit_nfe", 1.ToString()));

                    // The raw UTF-8 bytes of the received XML are stored, matching the format
                    // BuscaXML writes after decompression.
                    byte[] gZipXml = Encoding.UTF8.GetBytes(XML);

                    using (var Conex1 = new Npgsql.NpgsqlConnection(apps.StrConn))
                    {
                        Conex1.Open();
                        var INSERT = @"update nfe_xml_baixar set xml = @xml where chave = @chave;";

                        using (var pgCom = new Npgsql.NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("chave", xChave);
                            pgCom.Parameters.AddWithValue("xml", gZipXml);

                            try
                            {
                                pgCom.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                email.EnviaErro("DownloadNFe SalvaXMLStringXML()", ex.ToString());
                                MessageBox.Show("DownloadNFe SalvaXMLStringXML()\r\n\r\n" + ex.ToString(), "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                email.EnviaErro("DownloadNFe SalvaXMLStringXML()", ex.ToString());
                MessageBox.Show("DownloadNFe SalvaXMLStringXML()\r\n\r\n" + XML + "\r\n\r\n" + ex.ToString(), "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return true;
        }

        /// <summary>
        /// Opens a new connection for each statement and closes it on return; no transaction spans
        /// the calls.
        /// </summary>
        private async Task ExcSqlParametros(string SQL, params Npgsql.NpgsqlParameter[] Parametros)
        {
            using (var Conex1 = new Npgsql.NpgsqlConnection(apps.StrConn))
            {
                await Conex1.OpenAsync();
                using (var pgCom = new Npgsql.NpgsqlCommand(SQL, Conex1))
                {
                    pgCom.Parameters.AddRange(Parametros);
                    await pgCom.ExecuteNonQueryAsync();
                }
            }
        }

        private Npgsql.NpgsqlParameter Param(string Nome, string Valor)
        {
            // The Unknown type sends the value as untyped text, so PostgreSQL infers the column
            // type. A null value is sent as an empty string.
            return new Npgsql.NpgsqlParameter(Nome, NpgsqlTypes.NpgsqlDbType.Unknown) { Value = Valor ?? "" };
        }

        private string Adj(string Valor)
        {
            // Removes line breaks and each pair of spaces, so "A  B" becomes "AB" while "A   B"
            // keeps one space. Null or empty input is returned unchanged.
            if (!string.IsNullOrEmpty(Valor))
                return Valor.Replace(Environment.NewLine, "").Replace("\n", "").Replace("  ", "").Trim();
            else
                return Valor;
        }

        /// <summary>
        /// Returns the full decompressed content, or null after emailing and showing the error.
        /// </summary>
        private byte[] Decompress(byte[] gzip)
        {
            try
            {
                // Cria um novo stream do tipo GZipStream passando o array de bytes e a flag de modo para realizar a descompressão do arquivo
                using (var stream = new GZipStream(new System.IO.MemoryStream(gzip), CompressionMode.Decompress))
                {
                    // Criando um buffer temporário de 4kb
                    const int size = 4096;
                    byte[]
                        buffer = new byte[size];

                    // Criando um stream de memoria
                    using (var memory = new System.IO.MemoryStream())
                    {
                        int count = 0;
                        do
                        {
                            // Reads in 4 KB chunks until Read returns 0, because one Read on a
                            // GZipStream can return fewer bytes than are left.
                            count = stream.Read(buffer, 0, size);
                            if (count > 0)
                            {
                                memory.Write(buffer, 0, count);
                            }
                        }
                        while (count > 0);

                        // Retorna array de bytes
                        return memory.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                email.EnviaErro("DownloadNFe Decompress()", ex.ToString());
                MessageBox.Show("DownloadNFe Decompress()\r\n\r\n" + ex.ToString(), "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return null;
        }

    }
}
