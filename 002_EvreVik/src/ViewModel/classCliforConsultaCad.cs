/*
 * Queries a state's NF-e cadastro web service for a CNPJ or CPF and turns the reply into Empresa
 * records. buscaCadastro strips punctuation from the document, builds a ConsCad request, picks a
 * SOAP client by UF and authenticates with the given certificate file. Replies that come back as
 * an XmlNode are wrapped in a retConsCad root so every branch yields the same XElement, which is
 * written to a stream and deserialized into retConsCad. The result fills myEmpresa, which is
 * cleared and reused on every call, and any exception makes the method return null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using ViewModel;

namespace EvreVik.ViewModel {
    public class classCliforConsultaCad {
        classAuxiliarTelas aux = new classAuxiliarTelas();
        /// <summary>
        /// Instance field reused across calls: buscaCadastro clears it and returns this same list,
        /// so a list returned earlier changes when the method runs again on the same object.
        /// </summary>
        List<Empresa> myEmpresa = new List<Empresa>();

        public List<Empresa> buscaCadastro(string CaminhoCetificado, string SenhaCertificado, string CNPJ, string UF) {
            CultureInfo cultura = new CultureInfo("pt-BR");
            // Sets TLS 1.2 on ServicePointManager, a process-wide setting that also affects other
            // connections made through it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            myEmpresa.Clear();
            string inf_cnpj_cpf = "";

            // Dots, dashes and slashes are removed, so 12.345.678/0001-90 becomes 14 digits and
            // goes out in a CNPJ tag, while 123.456.789-09 becomes 11 digits and goes out as CPF;
            // anything of 11 digits or fewer is treated as a CPF.
            CNPJ = CNPJ.Replace(".", "").Replace("-", "").Replace("/", "");
            if (CNPJ.Length > 11)
                inf_cnpj_cpf = "<CNPJ>" + CNPJ + "</CNPJ>";
            else
                inf_cnpj_cpf = "<CPF>" + CNPJ + "</CPF>";

            // The request declares version 2.00 and the NF-e namespace; UF is inserted as given
            // and also chooses the endpoint below.
            string envio = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><ConsCad xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><infCons><xServ>CONS-CAD</xServ><UF>" + UF + "</UF>" + inf_cnpj_cpf + "</infCons></ConsCad>";

            try {
                // Loads the certificate from the file with its password; a wrong path or password
                // throws and ends in the null return.
                X509Certificate2 certificado = new X509Certificate2(CaminhoCetificado, SenhaCertificado);
                XmlNode retorno = null;
                System.Xml.Linq.XElement element = null;

                // These five states share one client and, like RS, exchange XElement directly, so
                // the reply needs no rewrapping.
                if (UF.Equals("AC") || UF.Equals("ES") || UF.Equals("SC") || UF.Equals("PB") || UF.Equals("RN")) {
                    using (EvreVik.ConsultaCadastroSVRS.CadConsultaCadastro4SoapClient cliente = new EvreVik.ConsultaCadastroSVRS.CadConsultaCadastro4SoapClient()) {
                        cliente.ClientCredentials.ClientCertificate.Certificate = certificado;
                        XmlDocument documento = new XmlDocument();
                        documento.LoadXml(envio);
                        element = cliente.consultaCadastro(System.Xml.Linq.XElement.Parse(documento.InnerXml.ToString()));
                    }
                }
                else if (UF.Equals("BA")) {
                    using (EvreVik.ConsultaCadastroBA.CadConsultaCadastro4SoapClient cliente = new EvreVik.ConsultaCadastroBA.CadConsultaCadastro4SoapClient()) {
                        cliente.ClientCredentials.ClientCertificate.Certificate = certificado;
                        XmlDocument documento = new XmlDocument();
                        documento.LoadXml(envio);
                        retorno = cliente.consultaCadastro(documento.DocumentElement);
                        // The service returns an XmlNode whose InnerXml lacks the retConsCad root,
                        // so the root is rebuilt around it. The tpAmb element with value 1 is
                        // dropped, and the repeated namespace on infCons is removed because the
                        // wrapper already puts its children in that namespace.
                        element = System.Xml.Linq.XElement.Parse("<retConsCad versao=\"2.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + retorno.InnerXml.ToString().Replace("<tpAmb xmlns=\"http://www.portalfiscal.inf.br/nfe\">1</tpAmb>", "").Replace("<infCons xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<infCons>") + "</retConsCad>");
                    }
                }
                else if (UF.Equals("GO")) {
                    
                }
                else if (UF.Equals("PR")) {
                    // PR, SP, MS and CE follow the same XmlNode pattern as BA but keep tpAmb,
                    // removing only the namespace declaration on infCons.
                    using (EvreVik.ConsultaCadastroPR.CadConsultaCadastro4Soap12Client cliente = new EvreVik.ConsultaCadastroPR.CadConsultaCadastro4Soap12Client()) {
                        cliente.ClientCredentials.ClientCertificate.Certificate = certificado;
                        XmlDocument documento = new XmlDocument();
                        documento.LoadXml(envio);
                        retorno = cliente.consultaCadastro(documento.DocumentElement);
                        element = System.Xml.Linq.XElement.Parse("<retConsCad versao=\"2.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + retorno.InnerXml.ToString().Replace("<infCons xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<infCons>") + "</retConsCad>");
                    }
                }
                else if (UF.Equals("SP")) {
                    using (EvreVik.ConsultaCadastroSP.CadConsultaCadastro4Soap12Client cliente = new EvreVik.ConsultaCadastroSP.CadConsultaCadastro4Soap12Client()) {
                        cliente.ClientCredentials.ClientCertificate.Certificate = certificado;
                        XmlDocument documento = new XmlDocument();
                        documento.LoadXml(envio);
                        retorno = cliente.consultaCadastro(documento.DocumentElement);
                        element = System.Xml.Linq.XElement.Parse("<retConsCad versao=\"2.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + retorno.InnerXml.ToString().Replace("<infCons xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<infCons>") + "</retConsCad>");
                    }
                }
                else if (UF.Equals("MS")) {
                    using (EvreVik.ConsultaCadastroMS.CadConsultaCadastroSoapClient cliente = new EvreVik.ConsultaCadastroMS.CadConsultaCadastroSoapClient()) {
                        cliente.ClientCredentials.ClientCertificate.Certificate = certificado;
                        XmlDocument documento = new XmlDocument();
                        documento.LoadXml(envio);
                        retorno = cliente.consultaCadastro(documento.DocumentElement);
                        element = System.Xml.Linq.XElement.Parse("<retConsCad versao=\"2.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + retorno.InnerXml.ToString().Replace("<infCons xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<infCons>") + "</retConsCad>");
                    }
                }
                else if (UF.Equals("RS")) {
                    using (EvreVik.ConsultaCadastroRS.CadConsultaCadastro4Soap12Client cliente = new EvreVik.ConsultaCadastroRS.CadConsultaCadastro4Soap12Client()) {
                        cliente.ClientCredentials.ClientCertificate.Certificate = certificado;
                        XmlDocument documento = new XmlDocument();
                        documento.LoadXml(envio);
                        
                        element = cliente.consultaCadastro(System.Xml.Linq.XElement.Parse(documento.InnerXml.ToString()));
                    }
                }
                else if (UF.Equals("CE")) {
                    using (EvreVik.ConsultaCadastroCE.CadConsultaCadastroSoap12Client cliente = new EvreVik.ConsultaCadastroCE.CadConsultaCadastroSoap12Client()) {
                        cliente.ClientCredentials.ClientCertificate.Certificate = certificado;
                        XmlDocument documento = new XmlDocument();
                        documento.LoadXml(envio);
                        retorno = cliente.consultaCadastro(documento.DocumentElement);
                        element = System.Xml.Linq.XElement.Parse("<retConsCad versao=\"2.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + retorno.InnerXml.ToString().Replace("<infCons xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<infCons>") + "</retConsCad>");
                    }
                }

                // The root attribute tells XmlSerializer to expect retConsCad in the NF-e
                // namespace, matching the wrapper built in the XmlNode branches.
                XmlRootAttribute root = new XmlRootAttribute();
                root.ElementName = "retConsCad";
                root.IsNullable = true;
                root.Namespace = "http://www.portalfiscal.inf.br/nfe";

                // The XElement is written as text and flushed so the bytes reach the MemoryStream,
                // and the position is reset to 0 so Deserialize reads from the start.
                var stream = new MemoryStream();
                var writer = new StreamWriter(stream);
                writer.Write(element);
                writer.Flush();
                stream.Position = 0;

                // Both serializers read the same retConsCad class. The first is used for replies
                // that carry infCad, the second for status-only replies, where infCad stays null.
                XmlSerializer serializer = new XmlSerializer(typeof(EvreVik.NFe.classEsquemaConsultaCad.retConsCad), root);
                XmlSerializer serializer2 = new XmlSerializer(typeof(EvreVik.NFe.classEsquemaConsultaCad.retConsCad), root);

                EvreVik.NFe.classEsquemaConsultaCad.retConsCad nfeProc = null;
                EvreVik.NFe.classEsquemaConsultaCad.retConsCad nfeProc2 = null;

                // The choice is made on the text: any occurrence of infCad sends the reply to
                // nfeProc, otherwise it goes to nfeProc2, so only one of them is assigned.
                if (element.ToString().Contains("infCad")) {
                    nfeProc = (EvreVik.NFe.classEsquemaConsultaCad.retConsCad)serializer.Deserialize(stream);
                }
                else {
                    nfeProc2 = (EvreVik.NFe.classEsquemaConsultaCad.retConsCad)serializer2.Deserialize(stream);
                }

                if (nfeProc != null) {
                    string dUltSit = "";
                    string dIniAtiv = "";
                    try {
                        // Dashes become slashes before parsing, so 20-03-2015 matches dd/MM/yyyy;
                        // the result is stored through DateTime.ToString in the current culture.
                        dUltSit = DateTime.ParseExact(nfeProc.infCons.infCad.dUltSit.Replace("-", "/"), "dd/MM/yyyy", cultura).ToString();
                        dIniAtiv = DateTime.ParseExact(nfeProc.infCons.infCad.dIniAtiv.Replace("-", "/"), "dd/MM/yyyy", cultura).ToString();
                    }
                    catch (Exception) {
                        // ISO-style dates such as 2015-03-20 fail the first format and are retried
                        // as yyyy/MM/dd; if neither format fits, a value not yet assigned stays
                        // empty.
                        try {
                            dUltSit = DateTime.ParseExact(nfeProc.infCons.infCad.dUltSit.Replace("-", "/"), "yyyy/MM/dd", cultura).ToString();
                            dIniAtiv = DateTime.ParseExact(nfeProc.infCons.infCad.dIniAtiv.Replace("-", "/"), "yyyy/MM/dd", cultura).ToString();
                        }
                        catch (Exception) {
                        }
                    }

                    // Builds one Empresa from infCad. An 11-character CNPJ value is formatted as a
                    // CPF and marked F; otherwise it is formatted as a CNPJ and marked J. cSit 0
                    // maps to Não Habilitado and any other value to Habilitado. Address fields
                    // come back empty when ender is missing, and positions with no source get
                    // empty strings.
                    myEmpresa.Add(new Empresa(nfeProc.infCons.cStat.ToString(),
                        nfeProc.infCons.xMotivo,
                        nfeProc.infCons.infCad.CNPJ.ToString().Length == 11 ? aux.FormatCPF(nfeProc.infCons.infCad.CNPJ.ToString()) : aux.FormatCNPJ(nfeProc.infCons.infCad.CNPJ.ToString()),
                        nfeProc.infCons.infCad.xNome,
                        nfeProc.infCons.infCad.xNome,
                        nfeProc.infCons.infCad.CNPJ.ToString().Length == 11 ? "F" : "J",
                        "",
                        "",
                        "",
                        nfeProc.infCons.infCad.cSit == 0 ? "Não Habilitado" : "Habilitado",
                        dUltSit,
                        "",
                        nfeProc.infCons.infCad.ender == null ? "" : nfeProc.infCons.infCad.ender.xLgr,
                        nfeProc.infCons.infCad.ender == null ? "" : nfeProc.infCons.infCad.ender.nro,
                        nfeProc.infCons.infCad.ender == null ? "" : nfeProc.infCons.infCad.ender.xBairro,
                        nfeProc.infCons.infCad.ender == null ? "" : nfeProc.infCons.infCad.ender.cMun.ToString(),
                        nfeProc.infCons.infCad.UF,
                        nfeProc.infCons.infCad.ender == null ? "" : aux.FormataCep(nfeProc.infCons.infCad.ender.CEP.ToString()),
                        nfeProc.infCons.infCad.ender == null ? "" : nfeProc.infCons.infCad.ender.xCpl,
                        nfeProc.infCons.infCad.ender == null ? "" : nfeProc.infCons.infCad.CNAE.ToString(),
                        nfeProc.infCons.infCad.IE.ToString(),
                        "",
                        "",
                        dIniAtiv,
                        "",
                       "",
                        "")
                        );
                }
                // Status-only replies yield an Empresa carrying just cStat, xMotivo and UF, with
                // every other position empty, so cStat and xMotivo are all the caller learns about
                // the outcome.
                if (nfeProc2 != null) {
                    myEmpresa.Add(new Empresa(nfeProc2.infCons.cStat.ToString(),
                    nfeProc2.infCons.xMotivo,
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    nfeProc2.infCons.UF,
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "",
                    "")
                    );
                }
                // The list holds at most one Empresa; the catch below turns every failure, from
                // certificate loading to deserialization, into null rather than an empty list.
                return myEmpresa;
            }
            catch (Exception) {
                return null;
            }
        }
    }
}
