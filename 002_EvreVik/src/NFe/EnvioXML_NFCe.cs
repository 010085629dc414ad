/*
 * Sends an NFC-e XML that is already saved on disk to the authorization web service chosen by the
 * issuer's state and environment, then records the outcome. TransmiteXML loads the header row, the
 * certificate and the XML, posts the batch and reads the reply. In the asynchronous configuration
 * it keeps the receipt number in nDoRecibo, and RetornoDaSefaz must then be called on the same
 * instance to query the result with that receipt. In the synchronous configuration the reply
 * already carries the protocol, and RetornoSefazSincrono handles it at once. On authorization both
 * paths update nfe_cabecalho, post one stock movement per product, clear reservations and append
 * the protocol to the stored XML; rejections become rows in Erros.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik.NFe
{
    /// <summary>
    /// Holds per-note state in fields, so one instance handles one note: TransmiteXML fills the
    /// fields and RetornoDaSefaz reads them.
    /// </summary>
    public class EnvioXML_NFCe
    {
        /// <summary>
        /// Appends the authorization protocol to the stored XML file once a note is accepted.
        /// </summary>
        private CriaXML c_XML = new CriaXML();
        private EvreVik.App app = System.Windows.Application.Current as EvreVik.App;
        /// <summary>
        /// Runs SQL statements; the result of ExcSql decides whether stock is posted after
        /// authorization.
        /// </summary>
        private ClassUpdate Update = new ClassUpdate();
        private EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Loads header rows into ListNFeCab and stores the final XML through GravarXMLSaida; it is
        /// requeried at several points, so its list reflects the last query made.
        /// </summary>
        private SelectNfeCab s_NfeCab = new SelectNfeCab();
        /// <summary>
        /// Loads the product lines of a note into ListProduto, which drive the stock movements.
        /// </summary>
        private SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        /// <summary>
        /// Rejections are appended here as display rows; as an ObservableCollection, any list bound
        /// to it updates as rows are added, and nothing here clears it between calls.
        /// </summary>
        public ObservableCollection<classListaErroNFe> Erros = new ObservableCollection<classListaErroNFe>();

        /// <summary>
        /// Issuer state code from the header row; it selects which web service client is used in
        /// both the send and the query.
        /// </summary>
        string emi_uf = "";
        string CaminhoCetificado = "";
        string SenhaCertificado = "";
        string StrCnn = "";
        string Chave = "";
        /// <summary>
        /// Environment code from the header row: 2 routes to the homologation clients and 1 to the
        /// production ones; any other value selects no client.
        /// </summary>
        int tpamb = 0;
        /// <summary>
        /// Set by TransmiteXML and read by RetornoDaSefaz: in the asynchronous mode it holds the
        /// receipt number nRec, and in the synchronous mode the protocol number nProt.
        /// </summary>
        string nDoRecibo = "";
        int Id_nfe;
        /// <summary>
        /// Base folder for stored XML; the load path appends the recipient name directly to it, so
        /// it is expected to end with a separator.
        /// </summary>
        string PathMeusDocumentos = "";
        public bool Sair = false;
        string dest_razao_social = "";

        /// <summary>
        /// Copies its arguments into the fields that RetornoDaSefaz later relies on, so it has to
        /// run first on the instance. Returns false when the certificate or XML cannot be loaded,
        /// when the reply has no receipt, or when the reply fails the authorization check or cannot
        /// be parsed; otherwise returns true.
        /// </summary>
        public async Task<bool> TransmiteXML(string StrConn, int _Id_nfe, string _CaminhoCetificado, string _SenhaCertificado, string _PathMeusDocumentos)
        {
            // Sets TLS 1.2 for the whole process before any SOAP client opens a connection, so it
            // also applies to every other HTTPS call made afterwards.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            CaminhoCetificado = _CaminhoCetificado;
            SenhaCertificado = _SenhaCertificado;
            PathMeusDocumentos = _PathMeusDocumentos;
            StrCnn = StrConn;
            Id_nfe = _Id_nfe;
            // Loads the header row for this id; the loop keeps the values of the last row
            // returned, and if none comes back the fields keep whatever they held before.
            await s_NfeCab.ListaNFeCab(StrCnn, "ID", Id_nfe.ToString());
            foreach (classNFeCabecalho xItem in s_NfeCab.ListNFeCab)
            {
                emi_uf = xItem.emi_uf;
                tpamb = xItem.tpamb;
                Chave = xItem.chave_nfe;
                dest_razao_social = xItem.dest_razao_social;
            }

            X509Certificate2 Certificado;
            /* Aqui eu verifico se o certificado existe */
            try
            {
                // Opens the certificate file with its password; a missing file and a wrong
                // password both land in the catch, which shows a message and returns false.
                Certificado = new X509Certificate2(CaminhoCetificado, SenhaCertificado);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Seu Certificado digital não foi encontrado. Não é possível continuar sem um certificado.", "Falcon ERP - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

           
            /* Aqui eu verifico os xml existe o chave*/
            XmlDocument docRequest = new XmlDocument();

            try
            {
                // The path is the documents folder, then the recipient name with "/" turned into
                // "-", a backslash, and the trimmed key plus ".xml". For recipient "A/B" and key
                // "123" it is PathMeusDocumentos + "A-B\123.xml". A missing file and a malformed
                // file both return false.
                docRequest.Load(PathMeusDocumentos + dest_razao_social.Replace("/", "-") + "\\" + Chave.Trim() + ".xml");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("O xml desta Nota Fiscal não foi encontrado!", "Falcon ERP - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }



            // Stays empty when no branch below matches the environment and state, so the parsing
            // further down then runs on an empty reply.
            String RetEnvio = "";


            #region NFC-e Homologa
            // Homologation services. Each branch builds the generated client, attaches the
            // certificate for client authentication and posts the loaded document. The using block
            // disposes the client, and only the InnerXml of the reply node is kept.
            if (tpamb == 2)
            {
                if (emi_uf.Equals("AM"))
                {
                    using (var NfeEnvio = new EvreVik.HomoNFCeAutorizacaoAM.NfeAutorizacao4SoapClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }
                }
                else if (emi_uf.Equals("RS"))
                {
                        using (var NfeEnvio = new EvreVik.NFCeHomoNFeAutorizacaoRS.NFeAutorizacao4SoapClient())
                        {
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                        }
                    
                }
                else if (
                    emi_uf.Equals("AC") ||
                    emi_uf.Equals("AL") ||
                    emi_uf.Equals("AP") ||
                    emi_uf.Equals("DF") ||
                    emi_uf.Equals("ES") ||
                    emi_uf.Equals("PB") ||
                    emi_uf.Equals("PE") ||
                    emi_uf.Equals("PI") ||
                    emi_uf.Equals("RJ") ||
                    emi_uf.Equals("RN") ||
                    emi_uf.Equals("RO") ||
                    emi_uf.Equals("RR") ||
                    emi_uf.Equals("SC") ||
                    emi_uf.Equals("SE") ||
                    emi_uf.Equals("TO"))
                {
                        // The same fifteen states share one service in each environment; a state
                        // absent from every test leaves RetEnvio empty.
                        using (var NfeEnvio = new EvreVik.HomoNFCeAutorizacaoSVRS.NFeAutorizacao4SoapClient())
                        {
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                        }
                }
                else if (
                    emi_uf.Equals("SP"))
                {
                        using (var NfeEnvio = new EvreVik.HomoNfeAutorizacaoSP.NFeAutorizacao4Soap12Client())
                        {
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                        }
                }
            }
            #endregion
            #region NFC-e Producao
            // Production services; these follow the same pattern as homologation, except for MS.
            if (tpamb == 1)
            {
                if (emi_uf.Equals("RS"))
                {
                        using (var NfeEnvio = new EvreVik.ProdNFCeAutorizacaoRS.NFeAutorizacao4SoapClient())
                        {
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                        }
                }
                else if (
                    emi_uf.Equals("AC") ||
                    emi_uf.Equals("AL") ||
                    emi_uf.Equals("AP") ||
                    emi_uf.Equals("DF") ||
                    emi_uf.Equals("ES") ||
                    emi_uf.Equals("PB") ||
                    emi_uf.Equals("PE") ||
                    emi_uf.Equals("PI") ||
                    emi_uf.Equals("RJ") ||
                    emi_uf.Equals("RN") ||
                    emi_uf.Equals("RO") ||
                    emi_uf.Equals("RR") ||
                    emi_uf.Equals("SC") ||
                    emi_uf.Equals("SE") ||
                    emi_uf.Equals("TO"))
                {
                        using (var NfeEnvio = new EvreVik.ProdNFCeAutorizacaoSVRS.NFeAutorizacao4SoapClient())
                        {
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                        }
                    
                }
                else if (emi_uf.Equals("AM"))
                {
                    using (var NfeEnvio = new EvreVik.ProdNFCeAutorizacaoAM.NfeAutorizacao4SoapClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }
                }
                else if (emi_uf.Equals("GO"))
                {
                    using (var NfeEnvio = new EvreVik.ProdNFCeAutorizacaoGO.NFeAutorizacao4ServiceClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }
                }
                else if (emi_uf.Equals("PR"))
                {
                    using (var NfeEnvio = new EvreVik.ProdNFCeAutorizacaoPR.NFeAutorizacao4Soap12Client())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }
                }
                else if (emi_uf.Equals("MT"))
                {
                }
                else if (emi_uf.Equals("MS"))
                {


                    // MS uses the zipped variant: Compacta gzips the document's text and encodes
                    // it as Base64. The reply comes back as a list of nodes, and only the last
                    // node's InnerXml is kept.
                    using (var NfeEnvio = new EvreVik.ProdNFCeAutorizacaoMS.NFeAutorizacaoSoapClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        EvreVik.ProdNFCeAutorizacaoMS.nfeResultMsg1 RetEnvioxxx = NfeEnvio.nfeAutorizacaoLoteZIP(Compacta(docRequest.InnerXml));
                        foreach (XmlNode item in RetEnvioxxx.Any)
                        {
                            RetEnvio = item.InnerXml;
                        }
                    }
                }
                else if (
                    emi_uf.Equals("SP"))
                {
                    using (var NfeEnvio = new EvreVik.ProdNfeautorizacaoSP.NFeAutorizacao4Soap12Client())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }
                
                }
            }
            #endregion

            // Reads the reply mode from the system configuration. With several rows the last one
            // wins, and with none the value stays 0, the asynchronous path.
            int nfce_xml_indsinc = 0;
            foreach (var item in SharedList.appl.ListConfigSistema)
            {
                nfce_xml_indsinc = item.nfce_xml_indsinc;
            }

            System.IO.MemoryStream stream = null;
            XmlRootAttribute rootAttribute = null;
            if (nfce_xml_indsinc == 0)
            {
                // The reply's children are wrapped in a Recibo root in the portal namespace, so
                // that XmlSerializer, given a matching root attribute, can map them onto
                // ViewModel.Recibo.
                RetEnvio = "<Recibo xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + RetEnvio + "</Recibo>";
                rootAttribute = new XmlRootAttribute();
                rootAttribute.ElementName = "Recibo";
                rootAttribute.IsNullable = true;
                rootAttribute.Namespace = "http://www.portalfiscal.inf.br/nfe";
                // The writer is not disposed, so the stream stays open. Flushing and then
                // rewinding to position 0 are both needed, or Deserialize would find no bytes to
                // read.
                stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(RetEnvio);
                writer.Flush();
                stream.Position = 0;

            }
            else if (nfce_xml_indsinc == 1)
            {
                // A plain text check: any reply that does not contain the literal cStat 100
                // element is treated as a failure before any parsing.
                if (!RetEnvio.Contains("<cStat>100</cStat>"))
                {
                    try
                    {
                        // This local hides the field of the same name inside the block. Error
                        // files go to an ERROS_NF folder under the shared documents path and the
                        // company CNPJ, with "/" turned into "-".
                        string PathMeusDocumentos = SharedVariables.apps.PathMeusDocumentos + @"\Falcon_ERP\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\ERROS_NF";
                        if (!Directory.Exists(PathMeusDocumentos))
                        {
                            DirectoryInfo di = Directory.CreateDirectory(PathMeusDocumentos);
                        }

                        // "/" and ":" in the current date and time are replaced because Windows
                        // file names cannot contain them; two failures in the same second produce
                        // the same name.
                        string path = PathMeusDocumentos + "\\Erro-" + DateTime.Now.ToString().Replace("/", "-").Replace(":", ".") + ".txt";

                        // An existing file with that name is not overwritten, yet the same path is
                        // still attached to the mail below.
                        if (!System.IO.File.Exists(path))
                        {
                            // Create a file to write to.
                            using (System.IO.StreamWriter sw = System.IO.File.CreateText(path))
                            {
                                sw.WriteLine(RetEnvio);
                            }
                        }
                        // The raw reply is mailed with the file attached. Any exception from the
                        // folder, file or mail steps is swallowed, so the rejection is still
                        // listed below.
                        email.paramentrosMail("Falcon ERP - Info XML", "suporte@fornecedor.example", "", "ERRO ENVIO NFE", RetEnvio);
                        email.AddAnexoPath(path);
                        email.EnviarEmail();
                    }
                    catch (Exception ex)
                    {

                    }

                    // Turns the reply into a "cStat - xMotivo" row in Erros; the send is then
                    // reported as failed.
                    VerificaErro(RetEnvio);
                    return false;
                }
            }
            

            #region RetEnvio
            // Asynchronous mode: the reply should carry infRec with a receipt number for the later
            // query.
            if (nfce_xml_indsinc == 0)
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ViewModel.Recibo), rootAttribute);
                ViewModel.Recibo response = (ViewModel.Recibo)xmlSerializer.Deserialize(stream);
                try
                {
                    // When infRec is present, its receipt goes to nDoRecibo. When it is missing,
                    // or reading it throws, the service's xMotivo is listed and false is returned.
                    if (response.infRec != null)
                        nDoRecibo = response.infRec.nRec;
                    else
                    {
                        ListaErros(response.xMotivo);
                        return false;
                    }
                        
                }
                catch (Exception ex)
                {
                    ListaErros(response.xMotivo);
                    return false;
                }

            }
            else
            {
                // Every mode other than 0 reaches this branch. Here a reply that passed the cStat
                // 100 text check is parsed and handled at once.
                ViewModel.Recibo response = null;
                try
                {
                    // The reply's children need one root to deserialize as ViewModel.Recibo, as in mode
                    // 0.
                    RetEnvio = "<Recibo xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + RetEnvio + "</Recibo>";
                    // Unlike mode 0, no root attribute is passed, so the type's own XML mapping
                    // has to match the Recibo root added above.
                    var serializer = new XmlSerializer(typeof(ViewModel.Recibo));
                    using (TextReader reader = new StringReader(RetEnvio))
                    {
                        response = (ViewModel.Recibo)serializer.Deserialize(reader);
                    }




                    // Cuts the raw protNFe element out of the wrapped reply, from its start tag up
                    // to the closing Recibo tag. With "<protNFe" at index 40 and "</Recibo>" at
                    // 300, the substring is 260 characters long. If "<protNFe" is absent,
                    // Substring throws and the catch lists the motive.
                    int id = RetEnvio.IndexOf("<protNFe");
                    int fim = RetEnvio.IndexOf("</Recibo>");
                    int ate = fim - id;
                    string protNFe = RetEnvio.Substring(id, ate);

                    // Records the authorization and its stock effects first; the protocol number
                    // is then kept in nDoRecibo.
                    await RetornoSefazSincrono(response.protNFe, protNFe);
                    nDoRecibo = response.protNFe.infProt.nProt.ToString();
                }
                catch (Exception ex)
                {
                    ListaErros(response.xMotivo);
                    return false;
                }
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Wraps the failure reply in a ReciboErro root and reads it. The infProt of a protNFe
        /// element takes priority; without one, the batch-level cStat and xMotivo are used. Either
        /// way, exactly one "cStat - xMotivo" row is added to Erros.
        /// </summary>
        private void VerificaErro(string RetEnvio)
        {
            RetEnvio = "<ReciboErro xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + RetEnvio + "</ReciboErro>";
            ViewModel.ReciboErro response;
            // Create an XmlSerializer for the ReciboErro type.
            XmlSerializer serializer = new XmlSerializer(typeof(ViewModel.ReciboErro));
            using (TextReader reader = new StringReader(RetEnvio))
            {
                response = (ViewModel.ReciboErro)serializer.Deserialize(reader);
            }

            string DetalheErro = "";
            if (response.protNFe != null)
            {
                DetalheErro = response.protNFe.infProt.cStat.ToString() + " - " + response.protNFe.infProt.xMotivo;
            }
            else
                DetalheErro = response.cStat.ToString() + " - " + response.xMotivo;
            ListaErros(DetalheErro);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; "O'Neil"
        /// becomes "O''Neil". A null argument becomes an empty string through Convert.ToString.
        /// </summary>
        private static string TextoSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Acts on a protocol already parsed from the send reply. With cStat 100 it updates the
        /// header row, and only if that update succeeds does it post stock movements, clear
        /// reservations and write the protocol into the stored XML. Any other status becomes a row
        /// in Erros and returns false. With cStat 100 it returns true even when the update fails.
        /// </summary>
        private async Task<bool> RetornoSefazSincrono(ViewModel.protNFe response, string protNFe)
        {
            /* Aqui eu edito no banco para ficar status 'T' e pdv_tipo 'V' que é para o caixa ler e entender que é uma venda */
            if (response.infProt.cStat == 100)
            {
                // The receipt date has "/" replaced by "." before it is written. The text values
                // pass through TextoSql, while the id is an int and is concatenated as is.
                string UPDATE = "Update nfe_cabecalho set nprot='" + TextoSql(response.infProt.nProt.ToString()) + "', dhrecbto='" + TextoSql(response.infProt.dhRecbto.ToString().Replace("/", ".")) + "', status = 'T', pdv_tipo='V' where id ='" + Id_nfe.ToString() + "'";

                if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
                {
                    /* Aqui eu busco da classe nfe cabecalho o nprot, dhrecbto o retorno da nota no sefaz */
                    await s_NfeCab.ListaNFeCab(StrCnn, "ID", Id_nfe.ToString());
                    foreach (classNFeCabecalho xItem in s_NfeCab.ListNFeCab)
                    {
                        InsertEstoque inEstoque = new InsertEstoque();
                        string Tipo = "E";

                        // tipo_nf "1" posts outgoing ("S") movements with a fixed 4 as the fifth
                        // argument; any other value posts incoming ("E") movements with each
                        // product's ax_padrao in that position.
                        if (xItem.tipo_nf.Equals("1"))
                        {
                            Tipo = "S";
                        }
                        // Loads every product line of this note; one stock movement is inserted
                        // per line, using its product id and quantity.
                        await s_NFeProduto.ListaNFeProduto(StrCnn, Id_nfe.ToString(), "ID_NFE", 0, "", "");
                        foreach (classNFeProduto p in s_NFeProduto.ListProduto)
                        {
                            string Descricao = "ID NFe " + p.id_nfe.ToString() + " MOV. DE ESTOQUE NFCe FINALIZADA";

                            if (Tipo.Equals("S"))
                            {
                                await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", p.id_prod, p.qtd, 4, Descricao, SharedVariables.apps.id_user, "NFE", p.id_nfe);
                            }
                            else if (Tipo.Equals("E"))
                            {
                                await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", p.id_prod, p.qtd, p.ax_padrao, Descricao, SharedVariables.apps.id_user, "NFE", p.id_nfe);
                            }
                        }
                        // Reserved quantities for this note are zeroed once the stock movements
                        // have been posted.
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + Id_nfe.ToString() + "'");
                        // Appends the protocol text to the XML at the same path it was loaded
                        // from. The next call stores that file through a path built with a
                        // backslash between the documents folder and the recipient name.
                        c_XML.ProtNFe(PathMeusDocumentos + xItem.dest_razao_social.Replace("/", "-") + "\\" + Chave.Trim() + ".xml", protNFe);
                        await s_NfeCab.GravarXMLSaida(StrCnn, PathMeusDocumentos + "\\" + xItem.dest_razao_social.Replace("/", "-") + "\\" + xItem.chave_nfe + ".xml", xItem.id, xItem.data_emissao);
                    }
                }
            }
            else
            {
                string DetalheErro = response.infProt.cStat.ToString() + " - " + response.infProt.xMotivo;
                ListaErros(DetalheErro);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gzips the UTF-8 bytes of text, prefixes the result with the uncompressed byte count as 4
        /// bytes in the machine's byte order, and returns the whole as Base64. For "abc", 3 bytes
        /// are compressed, and on a little-endian machine the prefix is 03 00 00 00.
        /// </summary>
        public static string Compacta(string text)
        {

            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var memoryStream = new MemoryStream();
            // leaveOpen is true, so memoryStream survives when the gzip stream is disposed.
            // Disposing it is what flushes the remaining compressed data, so the read below has to
            // come after this block.
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(buffer, 0, buffer.Length);
            }

            // Rewinds so that all compressed bytes are copied into gZipBuffer.
            memoryStream.Position = 0;

            var compressedData = new MemoryStream();
            byte[] gZipBuffer = new byte[memoryStream.Length];
            memoryStream.Read(gZipBuffer, 0, gZipBuffer.Length);

            // The four extra bytes at the front hold the length; the compressed data is copied in
            // starting at offset 4.
            var bufferWrite = new byte[gZipBuffer.Length + 4];
            System.Buffer.BlockCopy(gZipBuffer, 0, bufferWrite, 4, gZipBuffer.Length);
            System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, bufferWrite, 0, 4);
            return Convert.ToBase64String(bufferWrite);
        }

        /// <summary>
        /// Every rejection is shown with the same icon and the "Rejeição" label; only the detail
        /// text differs.
        /// </summary>
        public void ListaErros(string DetalheErro)
        {
            Erros.Add(new classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Rejeição", DetalheErro, "", 0));
        }

        /// <summary>
        /// The asynchronous follow-up to TransmiteXML: it reuses the certificate path, state,
        /// environment, connection string, id and nDoRecibo set there, so it depends on that call
        /// having run on this instance. It returns at the end of the first header row, so only that
        /// row is processed.
        /// </summary>
        public async Task<bool> RetornoDaSefaz(int CasasDecimal, int id_user)
        {
            /* Aqui eu busco a nota na tabela de nfe cab. Eu passo o parametro id que é o id_nfe que foi selecionado na tabela */
            await s_NfeCab.ListaNFeCab(StrCnn, "ID", Id_nfe.ToString());


            foreach (classNFeCabecalho xItem in s_NfeCab.ListNFeCab)
            {
                // Loaded outside any try, so an unreadable certificate throws out of this method
                // instead of returning false.
                X509Certificate2 Certificado = new X509Certificate2(CaminhoCetificado, SenhaCertificado);
                /* Essa criação xml Doc  eu chamo o próprio objeto para ele retornar gerar um XML e enviar para consulta */
                XmlNode RetWS = null;

                #region NFC-e Homologa
                if (tpamb == 2)
                {

                    if (emi_uf.Equals("AM")) // AM
                    {
                        using (EvreVik.HomoNFCeRetAutorizacaoAM.NfeRetAutorizacao4SoapClient NfeEnvio = new EvreVik.HomoNFCeRetAutorizacaoAM.NfeRetAutorizacao4SoapClient())
                        {
                            // The query body is a consReciNFe holding the header's tpamb and the
                            // receipt kept in nDoRecibo; every branch below builds the same text.
                            string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            RetWS = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    else if (emi_uf.Equals("RS")) // RS
                    {
                            using (EvreVik.NFCeHomoNfeRetAutorizacaoRS.NFeRetAutorizacao4SoapClient NfeEnvio = new EvreVik.NFCeHomoNfeRetAutorizacaoRS.NFeRetAutorizacao4SoapClient())
                            {
                                string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                                NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                                XmlDocument docRequest = new XmlDocument();
                                docRequest.LoadXml(wsdados);
                                RetWS = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                            }
                        
                    }
                    else if /* SVC-RS */
                    (
                        emi_uf.Equals("AC") ||
                        emi_uf.Equals("AL") ||
                        emi_uf.Equals("AP") ||
                        emi_uf.Equals("DF") ||
                        emi_uf.Equals("ES") ||
                        emi_uf.Equals("PB") ||
                        emi_uf.Equals("PE") ||
                        emi_uf.Equals("PI") ||
                        emi_uf.Equals("RJ") ||
                        emi_uf.Equals("RN") ||
                        emi_uf.Equals("RO") ||
                        emi_uf.Equals("RR") ||
                        emi_uf.Equals("SC") ||
                        emi_uf.Equals("SE") ||
                        emi_uf.Equals("TO"))
                    {
                        // The same fifteen states as in the send share one query service.
                        using (EvreVik.HomoNFCeRetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient NfeEnvio = new EvreVik.HomoNFCeRetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient())
                        {
                            string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            RetWS = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    else if (emi_uf.Equals("SP")) // SP
                    {
                        using (EvreVik.HomoNfeRetAutorizacaoSP.NFeRetAutorizacao4Soap12Client NfeEnvio = new EvreVik.HomoNfeRetAutorizacaoSP.NFeRetAutorizacao4Soap12Client())
                        {
                            string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            RetWS = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                }
                #endregion

                #region NFC-e Producao
                // Production queries, one branch per state, following the same pattern as
                // homologation.
                if (tpamb == 1)
                {
                    if (emi_uf.Equals("RS")) // RS
                    {
                        using (EvreVik.ProdNFCeRetAutorizacaoRS.NFeRetAutorizacao4SoapClient NfeEnvio = new EvreVik.ProdNFCeRetAutorizacaoRS.NFeRetAutorizacao4SoapClient())
                        {
                            string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            RetWS = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    else if /* SVC-RS */
                    (
                        emi_uf.Equals("AC") ||
                        emi_uf.Equals("AL") ||
                        emi_uf.Equals("AP") ||
                        emi_uf.Equals("DF") ||
                        emi_uf.Equals("ES") ||
                        emi_uf.Equals("PB") ||
                        emi_uf.Equals("PE") ||
                        emi_uf.Equals("PI") ||
                        emi_uf.Equals("RJ") ||
                        emi_uf.Equals("RN") ||
                        emi_uf.Equals("RO") ||
                        emi_uf.Equals("RR") ||
                        emi_uf.Equals("SC") ||
                        emi_uf.Equals("SE") ||
                        emi_uf.Equals("TO"))
                    {
                        using (EvreVik.ProdNFCeRetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient NfeEnvio = new EvreVik.ProdNFCeRetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient())
                        {
                            string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            RetWS = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    if (emi_uf.Equals("AM")) // AM
                    {
                        using (EvreVik.ProdNFCeRetAutorizacaoAM.NfeRetAutorizacao4SoapClient NfeEnvio = new EvreVik.ProdNFCeRetAutorizacaoAM.NfeRetAutorizacao4SoapClient())
                        {
                            string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            RetWS = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    else if (emi_uf.Equals("GO")) // GO
                    {
                        using (EvreVik.ProdNFCeRetAutorizacaoGO.NFeRetAutorizacao4ServiceClient NfeEnvio = new EvreVik.ProdNFCeRetAutorizacaoGO.NFeRetAutorizacao4ServiceClient())
                        {
                            string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            RetWS = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    else if (emi_uf.Equals("PR")) // PR
                    {
                        using (EvreVik.ProdNFCeRetAutorizacaoPR.NFeRetAutorizacao4Soap12Client NfeEnvio = new EvreVik.ProdNFCeRetAutorizacaoPR.NFeRetAutorizacao4Soap12Client())
                        {
                            string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            RetWS = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    else if (emi_uf.Equals("MT")) // MT
                    {
                        using (EvreVik.ProdNFCeRetAutorizacaoMS.NFeRetAutorizacaoSoapClient NfeEnvio = new EvreVik.ProdNFCeRetAutorizacaoMS.NFeRetAutorizacaoSoapClient())
                        {
                            string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                        }
                    }
                    else if (emi_uf.Equals("SP")) // SP
                    {
                        using (EvreVik.ProdNfeRetAutorizacaoSP.NFeRetAutorizacao4Soap12Client NfeEnvio = new EvreVik.ProdNfeRetAutorizacaoSP.NFeRetAutorizacao4Soap12Client())
                        {
                            string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            RetWS = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                }
                #endregion

                /* RetWS é onde eu vejo se o xml é valido e o XML correto para gravar no banco exemplo: <cStat>100</cStat> */
                if (RetWS == null)
                    return false;
                // A reply without protNFe ends with false, as a missing reply does above. The
                // protNFe text runs from its start tag to 17 characters before the end of
                // OuterXml: with length 500 and the tag at 100, ate is 383 and characters 100 to
                // 482 are kept.
                int id = RetWS.OuterXml.IndexOf("<protNFe");
                if (id < 0)
                    return false;
                int ate = RetWS.OuterXml.ToString().Length - 17 - id;
                // The namespace declaration is inserted into the start tag because the root
                // attribute below expects protNFe in the portal namespace; without it,
                // XmlSerializer rejects the root element.
                string protNFe = RetWS.OuterXml.Substring(id, ate).Replace("<protNFe versao=", "<protNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=");
                XmlRootAttribute rootAttribute = new XmlRootAttribute();
                rootAttribute.ElementName = "protNFe";
                rootAttribute.IsNullable = true;
                rootAttribute.Namespace = "http://www.portalfiscal.inf.br/nfe";
                // The same stream pattern as in TransmiteXML: flush and rewind before
                // deserializing.
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(protNFe);
                writer.Flush();
                stream.Position = 0;
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ViewModel.protNFe), rootAttribute);
                ViewModel.protNFe response = (ViewModel.protNFe)xmlSerializer.Deserialize(stream);

                /* Atualiza status para T - com Tag para ler no caixa que venda efetuada */
                if (response.infProt.cStat == 100)
                {
                    // The same header update as on the synchronous path, with nProt passed
                    // straight to TextoSql.
                    string UPDATE = "Update nfe_cabecalho set nprot='" + TextoSql(response.infProt.nProt) + "', dhrecbto='" + TextoSql(response.infProt.dhRecbto.ToString().Replace("/", ".")) + "', status = 'T', pdv_tipo='V' where id ='" + Id_nfe.ToString() + "'";
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
                    {
                        // Stock posting, clearing of reservations and the XML update repeat
                        // RetornoSefazSincrono step for step.
                        InsertEstoque inEstoque = new InsertEstoque();
                        string Tipo = "E";
                        if (xItem.tipo_nf.Equals("1"))
                        {
                            Tipo = "S";
                        }
                        await s_NFeProduto.ListaNFeProduto(StrCnn, Id_nfe.ToString(), "ID_NFE", 0, "", "");
                        foreach (classNFeProduto p in s_NFeProduto.ListProduto)
                        {
                            /* Aqui eu insiro no estoque_movimento que é a saida do estoque através do relatorio vendas */
                            string Descricao = "ID NFe " + p.id_nfe.ToString() + " MOV. DE ESTOQUE NFCe FINALIZADA";

                            if (Tipo.Equals("S"))
                            {
                                await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", p.id_prod, p.qtd, 4, Descricao, SharedVariables.apps.id_user, "NFE", p.id_nfe);
                            }
                            else if (Tipo.Equals("E"))
                            {
                                await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", p.id_prod, p.qtd, p.ax_padrao, Descricao, SharedVariables.apps.id_user, "NFE", p.id_nfe);
                            }
                        }
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + Id_nfe.ToString() + "'");
                        // Writes the protocol into the XML file that TransmiteXML loaded, using
                        // the key kept from that call.
                        c_XML.ProtNFe(PathMeusDocumentos + xItem.dest_razao_social.Replace("/", "-") + "\\" + Chave.Trim() + ".xml", protNFe);

                        await s_NfeCab.GravarXMLSaida(StrCnn, PathMeusDocumentos + "\\" + xItem.dest_razao_social.Replace("/", "-") + "\\" + xItem.chave_nfe + ".xml", xItem.id, xItem.data_emissao);
                    }
                }
                else
                {
                    // Any status other than 100 becomes one "cStat - xMotivo" row and returns
                    // false.
                    string DetalheErro = response.infProt.cStat.ToString() + " - " + response.infProt.xMotivo;
                    ListaErros(DetalheErro);
                    return false;
                }
                // Returning here means only the first header row is ever processed.
                return true;
            }

            // Reached only when the header query returned no rows.
            return false;
        }
    }
}
