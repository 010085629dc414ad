/*
 * Sends an NF-e invoice XML to a tax-authority web service and then fetches its authorization
 * result. It picks among generated SOAP clients by environment code tpamb and issuer state emi_uf.
 * TransmiteXML loads the invoice header by id and the client certificate, calls a status service,
 * loads the invoice XML from disk, submits it and keeps the returned receipt number in a field.
 * RetornoDaSefaz must run afterwards on the same instance, because it reuses that receipt number
 * and the certificate, state and environment stored by the first call. On success it updates the
 * database row and hands the protocol to the XML writer; failures come back as false plus Erros
 * entries or message boxes.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using EvreVik.Selects;
using System.Collections.ObjectModel;
using ViewModel;
using System.IO;
using EvreVik.NFe;

namespace EvreVik.NFe
{
    public class EnvioXML
    {
        App app = Application.Current as App;
        SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Header loader shared by both public methods: each ListaNFeCab call refills ListNFeCab,
        /// which the methods then loop over, and GravarXMLSaida records the saved XML after
        /// authorization.
        /// </summary>
        SelectNfeCab s_NfeCab = new SelectNfeCab();
        /// <summary>
        /// Runs the raw SQL update that marks the invoice row once RetornoDaSefaz sees an accepted
        /// protocol.
        /// </summary>
        global::ViewModel.ClassUpdate update = new global::ViewModel.ClassUpdate();
        /// <summary>
        /// Receives the saved invoice path and the namespaced protocol fragment once cStat is 100.
        /// </summary>
        CriaXML c_XML = new CriaXML();
        /// <summary>
        /// Rejection list for the caller: ListaErros appends to it, and a successful authorization
        /// swaps in a new empty collection instead of clearing this one, so code holding the
        /// earlier instance keeps its old entries.
        /// </summary>
        public ObservableCollection<classListaErroNFe> Erros = new ObservableCollection<classListaErroNFe>();
        /// <summary>
        /// Issuer state, environment code, access key and recipient name are copied from the header
        /// in TransmiteXML; RetornoDaSefaz picks its web service from these fields rather than from
        /// the header it reloads.
        /// </summary>
        string emi_uf = "";
        int Id_nfe;
        /// <summary>
        /// Certificate file path and password are kept from TransmiteXML so RetornoDaSefaz can
        /// reload the same certificate for its own calls.
        /// </summary>
        string CaminhoCetificado = "";
        string SenhaCertificado = "";
        string StrCnn = "";
        string Chave = "";
        int tpamb = 0;
        /// <summary>
        /// Receipt number returned by the submission; it stays empty until TransmiteXML succeeds,
        /// and RetornoDaSefaz sends it as nRec, so the two calls must happen in that order on one
        /// instance.
        /// </summary>
        string nDoRecibo = "";
        string PathMeusDocumentos = "";
        string dest_razao_social = "";

        public bool Sair = false;


        /// <summary>
        /// Returns true only when the submission answer carries a receipt. Early exits return false
        /// after a message box (certificate or XML file not loaded), silently (status call failed)
        /// or after adding the answer's xMotivo to Erros. Exceptions from the submission calls or
        /// from deserializing the answer are not caught here and reach the caller.
        /// </summary>
        public async Task<bool> TransmiteXML(string StrConn, int _Id_nfe, string _CaminhoCetificado, string _SenhaCertificado, string _PathMeusDocumentos)
        {

            // Process-wide protocol setting, applied before any web service is contacted.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            CaminhoCetificado = _CaminhoCetificado;
            SenhaCertificado = _SenhaCertificado;
            PathMeusDocumentos = _PathMeusDocumentos;
            StrCnn = StrConn;
            Id_nfe = _Id_nfe;

            // Loads the header row by id. If several rows come back the last one's values win; if
            // none do, the fields keep what they held before (empty strings and 0 on a fresh
            // instance), which leaves every dispatch branch below unmatched.
            await s_NfeCab.ListaNFeCab(StrCnn, "ID", Id_nfe.ToString());
            foreach (classNFeCabecalho xItem in s_NfeCab.ListNFeCab)
            {
                emi_uf = xItem.emi_uf;
                tpamb = xItem.tpamb;
                Chave = xItem.chave_nfe;
                dest_razao_social = xItem.dest_razao_social;
            }

            X509Certificate2 Certificado;
            try
            {
                // The file is opened with the stored password; any failure, wrong password or
                // missing file alike, shows one message and ends with false.
                Certificado = new X509Certificate2(CaminhoCetificado, SenhaCertificado);
            }
            catch (Exception e)
            {
                MessageBox.Show("Seu Certificado digital não foi encontrado. Não é possível continuar sem um certificado." , "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }



            // The status request is built from a fixed XML text that does not use the header's
            // tpamb or emi_uf. Its answers go only into local strings. What the check contributes
            // is that any exception from either call ends the method with false, with no message
            // and no Erros entry.
            using (HomoNfeStatusServico4RS.NfeStatusServico4SoapClient NfeStatus = new HomoNfeStatusServico4RS.NfeStatusServico4SoapClient())
            {

                try
                {

                    NfeStatus.ClientCredentials.ClientCertificate.Certificate = Certificado;

                    string wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                       "<consStatServ xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\">" +
                       "<tpAmb>2</tpAmb>" +
                       "<cUF>43</cUF>" +
                       "<xServ>STATUS</xServ>" +
                       "</consStatServ>";

                    XmlDocument xmlDados = new XmlDocument();
                    xmlDados.LoadXml(wsdados);

                    string xxx = NfeStatus.nfeStatusServicoNF(xmlDados).OuterXml;

                    // A second client of the same generated type is pointed at an explicit
                    // endpoint address before the identical request is sent again with the same
                    // certificate.
                    HomoNfeStatusServico4RS.NfeStatusServico4SoapClient nfceStatusServico = new HomoNfeStatusServico4RS.NfeStatusServico4SoapClient();
                    System.ServiceModel.EndpointAddress endereco = new System.ServiceModel.EndpointAddress("https://nfe-homologacao.sefazrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx");
                    nfceStatusServico.Endpoint.Address = endereco;

                    nfceStatusServico.ClientCredentials.ClientCertificate.Certificate = Certificado;

                    string x = nfceStatusServico.nfeStatusServicoNF(xmlDados).OuterXml;

                }
                catch (Exception e)
                {
                    return false;
                }

            }
            // -----------------
            XmlDocument docRequest = new XmlDocument();

            try
            {
                // The path is PathMeusDocumentos, then a folder named after the recipient with
                // each & turned into E and each / into -, then the trimmed key plus .xml. No
                // separator is added after PathMeusDocumentos, so it must already end with one.
                // For example, recipient A&B/C and key K give PathMeusDocumentos + AEB-C\K.xml.
                docRequest.Load(PathMeusDocumentos + dest_razao_social.Replace("&","E").Replace("/","-") + @"\" + Chave.Trim() + ".xml");
            }
            catch (Exception e)
            {
                MessageBox.Show("O xml desta Nota Fiscal não foi encontrado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }


            // -----------------
            string RetEnvio = "";
            // Chooses the authorization client from tpamb (2 uses the Homo* clients, 1 the Prod*
            // ones) and from emi_uf; the states in the long list share one client type. A
            // combination with no branch leaves RetEnvio empty, so only the bare Recibo wrapper
            // reaches the deserializer below. Examples are tpamb 2 with PE, or any tpamb other
            // than 1 and 2.
            if (tpamb == 2)
            {
                if (emi_uf.Equals("RS"))
                {
                    using (HomoNfeAutorizacaoRS.NFeAutorizacao4SoapClient NfeEnvio = new HomoNfeAutorizacaoRS.NFeAutorizacao4SoapClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        // As in every branch except the SVRS one just below, the answer is the
                        // method's return value, and only its inner markup is kept.
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }
                }
                else if (emi_uf.Equals("AC") || emi_uf.Equals("AL") || emi_uf.Equals("AP") || emi_uf.Equals("CE") || emi_uf.Equals("DF") || emi_uf.Equals("ES") || emi_uf.Equals("PB") || emi_uf.Equals("PI") || emi_uf.Equals("RJ") || emi_uf.Equals("RN") || emi_uf.Equals("RO") || emi_uf.Equals("RR") || emi_uf.Equals("SC") || emi_uf.Equals("SE") || emi_uf.Equals("TO"))
                {
                    using (HomoNFeAutorizacaoSVRS.NFeAutorizacao4SoapClient NfeEnvio = new HomoNFeAutorizacaoSVRS.NFeAutorizacao4SoapClient())
                    {
                        XmlNode nfeResultMsg = null;
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        // This client returns the answer through an out parameter, so here the
                        // text is taken from nfeResultMsg instead of the method's return value.
                        HomoNFeAutorizacaoSVRS.nfeMonitoria _RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest, out nfeResultMsg);
                        RetEnvio = nfeResultMsg.InnerXml;
                    }
                }
                else if (emi_uf.Equals("SP"))
                {
                    using (HomoNfeAutorizacaoSP.NFeAutorizacao4Soap12Client NfeEnvio = new HomoNfeAutorizacaoSP.NFeAutorizacao4Soap12Client())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }
                }
            }
            else if (tpamb == 1)
            {
                if (emi_uf.Equals("RS"))
                {
                    using (ProdNFeAutorizacaoRS.NFeAutorizacao4SoapClient NfeEnvio = new ProdNFeAutorizacaoRS.NFeAutorizacao4SoapClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }
                }
                else if (emi_uf.Equals("AC") || emi_uf.Equals("AL") || emi_uf.Equals("AP") || emi_uf.Equals("CE") || emi_uf.Equals("DF") || emi_uf.Equals("ES") || emi_uf.Equals("PB") || emi_uf.Equals("PI") || emi_uf.Equals("RJ") || emi_uf.Equals("RN") || emi_uf.Equals("RO") || emi_uf.Equals("RR") || emi_uf.Equals("SC") || emi_uf.Equals("SE") || emi_uf.Equals("TO"))
                {
                    using (ProdNfeAutorizacaoSVRS.NFeAutorizacao4SoapClient NfeEnvio = new ProdNfeAutorizacaoSVRS.NFeAutorizacao4SoapClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }
                }
                else if (emi_uf.Equals("PE"))
                {
                    using (ProdNFeAutorizacaoPE.NFeAutorizacao4Soap12Client NfeEnvio = new ProdNFeAutorizacaoPE.NFeAutorizacao4Soap12Client())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }

                }
                else if (emi_uf.Equals("PR"))
                {
                    using (ProdNFeAutorizacaoPR.NFeAutorizacao4Soap12Client NfeEnvio = new ProdNFeAutorizacaoPR.NFeAutorizacao4Soap12Client())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }

                }
                else if (emi_uf.Equals("MT"))
                {
                    using (ProdNfeAutorizacaoMT.NfeAutorizacao4SoapClient NfeEnvio = new ProdNfeAutorizacaoMT.NfeAutorizacao4SoapClient())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }

                }
                else if (emi_uf.Equals("SP"))
                {
                    using (ProdNfeautorizacaoSP.NFeAutorizacao4Soap12Client NfeEnvio = new ProdNfeautorizacaoSP.NFeAutorizacao4Soap12Client())
                    {
                        NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                        RetEnvio = NfeEnvio.nfeAutorizacaoLote(docRequest).InnerXml;
                    }
                }
            }
            // InnerXml drops the returned node's own element and keeps only its children, so they
            // are wrapped in a Recibo element in the NF-e namespace to match the root set on the
            // serializer below. For example, children <cStat/><xMotivo/> become <Recibo
            // xmlns=...><cStat/><xMotivo/></Recibo>.
            RetEnvio = "<Recibo xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + RetEnvio + "</Recibo>";

            // Converte XML para Classe C#
            XmlRootAttribute rootAttribute = new XmlRootAttribute();
            // The root override lets ViewModel.Recibo be read from an element named Recibo in this
            // namespace, whatever root its own attributes declare.
            rootAttribute.ElementName = "Recibo";
            rootAttribute.IsNullable = true;
            rootAttribute.Namespace = "http://www.portalfiscal.inf.br/nfe";

            MemoryStream stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(RetEnvio);
            writer.Flush();
            // Rewinding is required: after Flush the position sits at the end, and the serializer
            // would find nothing to read.
            stream.Position = 0;
            var xmlSerializer = new XmlSerializer(typeof(ViewModel.Recibo), rootAttribute);
            ViewModel.Recibo response = (ViewModel.Recibo)xmlSerializer.Deserialize(stream);
            // Fim Converte XML para Classe C#

            try
            {
                // Only an exception here counts as a rejection, and its xMotivo then goes to
                // Erros; one such case is infRec being absent from the answer. An answer with
                // infRec present but no nRec passes and leaves nDoRecibo null.
                nDoRecibo = response.infRec.nRec;
            }
            catch (Exception e)
            {
                ListaErros(response.xMotivo);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Appends one rejection entry with a fixed icon path and the title Rejeição; the detail
        /// text is passed as given.
        /// </summary>
        public void ListaErros(string DetalheErro)
        {

            Erros.Add(new classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Rejeição", DetalheErro, "", 0));
        }


        /// <summary>
        /// Queries the result of the batch sent by TransmiteXML and records a successful
        /// authorization. The loop body returns on its first pass in every path, so only the first
        /// header row is used, and an empty header list ends with false. If no client branch
        /// matches tpamb and emi_uf, _xResult stays null and reading it below throws to the caller.
        /// </summary>
        public async Task<bool> RetornoDaSefaz(int CasasDecimal, int id_user, bool TemPagamento)
        {
            await s_NfeCab.ListaNFeCab(StrCnn, "ID", Id_nfe.ToString());
            foreach (classNFeCabecalho xItem in s_NfeCab.ListNFeCab)
            {
                // Reloads the certificate from the path and password stored by TransmiteXML;
                // unlike there, a failure here is not caught.
                X509Certificate2 Certificado = new X509Certificate2(CaminhoCetificado, SenhaCertificado);
                XmlNode _xResult = null;
                // Same dispatch as in TransmiteXML. Every branch sends a consReciNFe request with
                // nRec set to the stored receipt number. Its tpAmb text comes from the freshly
                // loaded header, while the service chosen follows the tpamb field.
                if (tpamb == 2)
                {
                    if (emi_uf.Equals("RS"))
                    {
                        using (HomoNfeRetAutorizacaoRS.NFeRetAutorizacao4SoapClient NfeEnvio = new HomoNfeRetAutorizacaoRS.NFeRetAutorizacao4SoapClient())
                        {
                            // Built by string concatenation; the same request text is repeated in
                            // each branch below, only the client type changes.
                            String wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            _xResult = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    else if (emi_uf.Equals("AC") || emi_uf.Equals("AL") || emi_uf.Equals("AP") || emi_uf.Equals("CE") || emi_uf.Equals("DF") || emi_uf.Equals("ES") || emi_uf.Equals("PB") || emi_uf.Equals("PI") || emi_uf.Equals("RJ") || emi_uf.Equals("RN") || emi_uf.Equals("RO") || emi_uf.Equals("RR") || emi_uf.Equals("SC") || emi_uf.Equals("SE") || emi_uf.Equals("TO"))
                    {
                        using (HomoNFeRetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient NfeEnvio = new HomoNFeRetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient())
                        {
                            String wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            _xResult = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    else if (emi_uf.Equals("SP"))
                    {
                        using (HomoNfeRetAutorizacaoSP.NFeRetAutorizacao4Soap12Client NfeEnvio = new HomoNfeRetAutorizacaoSP.NFeRetAutorizacao4Soap12Client())
                        {
                            String wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            _xResult = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                }

                // A separate if rather than else-if; since tpamb holds a single value, at most one
                // of the two groups runs.
                if (tpamb == 1)
                {
                    if (emi_uf.Equals("RS"))
                    {
                        using (ProdNfeRetAutorizacaoRS.NFeRetAutorizacao4SoapClient NfeEnvio = new ProdNfeRetAutorizacaoRS.NFeRetAutorizacao4SoapClient())
                        {
                            String wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            _xResult = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    else if (emi_uf.Equals("AC") || emi_uf.Equals("AL") || emi_uf.Equals("AP") || emi_uf.Equals("CE") || emi_uf.Equals("DF") || emi_uf.Equals("ES") || emi_uf.Equals("PB") || emi_uf.Equals("PI") || emi_uf.Equals("RJ") || emi_uf.Equals("RN") || emi_uf.Equals("RO") || emi_uf.Equals("RR") || emi_uf.Equals("SC") || emi_uf.Equals("SE") || emi_uf.Equals("TO"))
                    {
                        using (ProdNfeRetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient NfeEnvio = new ProdNfeRetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient())
                        {
                            String wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            _xResult = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                    else if (emi_uf.Equals("PE"))
                    {
                        using (ProdNFeRetAutorizacaoPE.NFeRetAutorizacao4Soap12Client NfeEnvio = new ProdNFeRetAutorizacaoPE.NFeRetAutorizacao4Soap12Client())
                        {
                            String wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            _xResult = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }

                    }
                    else if (emi_uf.Equals("PR"))
                    {
                        using (ProdNFeRetAutorizacaoPR.NFeRetAutorizacao4Soap12Client NfeEnvio = new ProdNFeRetAutorizacaoPR.NFeRetAutorizacao4Soap12Client())
                        {
                            String wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            _xResult = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }

                    }
                    else if (emi_uf.Equals("MT"))
                    {
                        using (ProdNfeRetAutorizacaoMT.NfeRetAutorizacao4SoapClient NfeEnvio = new ProdNfeRetAutorizacaoMT.NfeRetAutorizacao4SoapClient())
                        {
                            String wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            _xResult = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }

                    }
                    else if (emi_uf.Equals("SP"))
                    {
                        using (ProdNfeRetAutorizacaoSP.NFeRetAutorizacao4Soap12Client NfeEnvio = new ProdNfeRetAutorizacaoSP.NFeRetAutorizacao4Soap12Client())
                        {
                            String wsdados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><tpAmb>" + xItem.tpamb.ToString() + "</tpAmb><nRec>" + nDoRecibo + "</nRec></consReciNFe>";
                            NfeEnvio.ClientCredentials.ClientCertificate.Certificate = Certificado;
                            XmlDocument docRequest = new XmlDocument();
                            docRequest.LoadXml(wsdados);
                            _xResult = NfeEnvio.nfeRetAutorizacaoLote(docRequest);
                        }
                    }
                }
                
                int id = _xResult.OuterXml.IndexOf("<protNFe");
                // No protocol yet (e.g. 105, batch still in processing): the answer's own status is
                // reported as the error.
                if (id < 0)
                {
                    ListaErros(_xResult["cStat"]?.InnerText + " - " + _xResult["xMotivo"]?.InnerText);
                    return false;
                }
                // Takes everything from the first "<protNFe" up to the last 17 characters of the
                // response. For example, with an OuterXml of 500 characters and "<protNFe" at
                // index 120, the length is 500 - 17 - 120 = 363, so the fragment ends at index
                // 483.
                int ate = (_xResult.OuterXml.ToString().Length - 17) - id;
                // The cut fragment loses the namespace declared on its ancestors. The xmlns is
                // therefore written into every protNFe opening tag followed directly by versao=,
                // which puts its elements in the namespace the serializer expects.
                string protNFe = _xResult.OuterXml.Substring(id, ate).Replace("<protNFe versao=", "<protNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=");

                // Converte XML para Classe C#            
                XmlRootAttribute rootAttribute = new XmlRootAttribute();
                // As for the receipt, the root override binds ViewModel.protNFe to a protNFe
                // element in the NF-e namespace.
                rootAttribute.ElementName = "protNFe";
                rootAttribute.IsNullable = true;
                rootAttribute.Namespace = "http://www.portalfiscal.inf.br/nfe";

                MemoryStream stream1 = new MemoryStream();
                var writer = new StreamWriter(stream1);
                writer.Write(protNFe);
                writer.Flush();
                // Rewound so the serializer reads the fragment from its start.
                stream1.Position = 0;
                var xmlSerializer = new XmlSerializer(typeof(ViewModel.protNFe), rootAttribute);

                // Only infProt.cStat 100 takes the success path; any other status is reported in
                // Erros and ends with false.
                ViewModel.protNFe response = (ViewModel.protNFe)xmlSerializer.Deserialize(stream1);
                // Fim Converte XML para Classe C#

                if (response.infProt.cStat == 100)
                {
                    // Marks the row with the protocol number and receipt time, status T,
                    // num_reserv false and tem_pagamento. Single quotes are doubled inside the SQL
                    // literals, each / in the receipt time's text becomes a dot, and
                    // TemPagamento.ToString() yields True or False, written unquoted as a boolean.
                    // This update uses the connection string from SharedVariables.apps, not the
                    // StrConn given to TransmiteXML. Whatever ExcSql returns, the XML steps below
                    // still run and the method returns true.
                    if (await update.ExcSql(SharedVariables.apps.StrConn, "Update nfe_cabecalho set nprot='" + (response.infProt.nProt ?? "").Replace("'", "''") + "'" +
                        ", dhrecbto='" + response.infProt.dhRecbto.ToString().Replace("/", ".").Replace("'", "''") + "'" +
                        ", status = 'T'" +
                        ", num_reserv = false" + 
                        ", tem_pagamento=" + TemPagamento.ToString() +
                        "  where id ='" + Id_nfe.ToString() + "'"))
                    {

                        EvreVik.sql_Insert.InsertEstoque inEstoque = new EvreVik.sql_Insert.InsertEstoque();
                        string Tipo = "E";

                        if (xItem.tipo_nf.Equals("1"))
                        {
                            Tipo = "S";
                        }

                        await s_NFeProduto.ListaNFeProduto(StrCnn, Id_nfe.ToString(), "ID_NFE", 0, "", "");

                    }

                    // The saved invoice file is located as in TransmiteXML, now with the header's
                    // recipient name, and is passed with the namespaced protocol fragment to
                    // c_XML.ProtNFe.
                    c_XML.ProtNFe(PathMeusDocumentos + xItem.dest_razao_social.Replace("&", "E").Replace("/", "-") + @"\" + Chave.Trim() + ".xml", protNFe);
                    // Passes to GravarXMLSaida a path built with a backslash after
                    // PathMeusDocumentos and the header's chave_nfe, together with the header id
                    // and emission date.
                    await s_NfeCab.GravarXMLSaida(StrCnn, PathMeusDocumentos + @"\" + xItem.dest_razao_social.Replace("&", "E").Replace("/", "-") + @"\" + xItem.chave_nfe + ".xml", xItem.id, xItem.data_emissao);

                    // Rejections from earlier attempts are dropped once the invoice is accepted.
                    Erros = new ObservableCollection<classListaErroNFe>();
                }
                else
                {
                    // For example, a cStat of 204 with reason R is listed as 204 - R.
                    string DetalheErro = response.infProt.cStat.ToString() + " - " + response.infProt.xMotivo;
                    ListaErros(DetalheErro);
                    return false;
                }

                return true;
            }
            // Reached only when the header query returned no rows.
            return false;
        }
    }


    /// <summary>
    /// Extension methods that convert between objects and LINQ to XML elements through
    /// XmlSerializer. They use no root overrides like those in EnvioXML, so each type's own XML
    /// mapping decides element names and namespaces.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// The element's text is re-encoded and read by a serializer for T; a root name or
        /// namespace that differs from T's mapping makes Deserialize throw
        /// InvalidOperationException.
        /// </summary>
        public static T Deserialize<T>(this System.Xml.Linq.XElement xElement)
        {
            // UTF-8, the encoding the serializer assumes for a document without a declaration, so
            // accented text (xMotivo, names) survives the round trip.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xElement.ToString())))
            {
                var serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Extends every object, with T given explicitly: o is written by a serializer for T, so it
        /// must be a T. The text is then decoded as UTF-8, matching StreamWriter's default
        /// encoding, and parsed into a new XElement.
        /// </summary>
        public static System.Xml.Linq.XElement Serialize<T>(this object o)
        {
            using (var stream = new MemoryStream())
            {
                using (System.IO.TextWriter writer = new StreamWriter(stream))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(writer, o);
                    return System.Xml.Linq.XElement.Parse(Encoding.UTF8.GetString(stream.ToArray()));
                }
            }
        }
    }
}
