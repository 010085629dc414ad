/*
 * Sends a fiscal event XML that was saved to disk earlier (a cancellation, a correction letter or
 * a manifest) to the state web service chosen by environment, issuer state and document model,
 * then records the outcome. EnvioDeEventoNFeNFCe builds the note's folder from its emission date
 * and recipient name. It loads the event file from the subfolder for the event type and posts it
 * with the caller's certificate. It then deserializes the retEvento part of the reply; a status
 * other than 135 becomes a single entry in ListaErros and a false result. On acceptance, a
 * cancellation marks the note and its titles cancelled and stores the event XML, while a
 * correction letter stores protocol data on its letter row; dadosEventos carries the note fields
 * the method reads.
 */
using System;
using System.Windows;
using System.Xml;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.IO;

using EvreVik.Email;
using EvreVik.ViewModel;
using EvreVik.Selects;

using ViewModel;
using EvreVik.NFe;

namespace EvreVik.NFe
{
    /// <summary>
    /// Holds the helpers the send method uses and the error list the caller reads after a false
    /// result. The same instance can be reused, because each rejection replaces ListaErros with a
    /// new collection.
    /// </summary>
    public class EnvioDeEvento
    {
        #region Variaveis

        /// <summary>
        /// Used after acceptance to build the processed event file from the saved event path and
        /// the returned retEvento XML.
        /// </summary>
        private CriaXML c_XML = new CriaXML();
        /// <summary>
        /// Runs the raw update statements against SharedVariables.apps.StrConn after an accepted
        /// cancellation or letter.
        /// </summary>
        private ClassUpdate sql = new ClassUpdate();
        private App app = Application.Current as App;
        /// <summary>
        /// Used only in the catch block, to send the reply XML and the exception text.
        /// </summary>
        EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Stores the cancellation or letter XML file against the note or letter record once the
        /// awaited updates have finished.
        /// </summary>
        SelectNfeCab s_NfeCab = new SelectNfeCab();
        /// <summary>
        /// Supplies the correction letter id whose row receives the protocol data.
        /// </summary>
        SelectAuxNFe s_AuxNFe = new SelectAuxNFe();
        SelectNFeProduto s_NfeProduto = new SelectNFeProduto();

        /// <summary>
        /// Filled only on a false result after a reply was parsed. Read it after the call, because
        /// each failure assigns a new collection holding one entry.
        /// </summary>
        public ObservableCollection<EvreVik.ViewModel.classListaErroNFe> ListaErros =
           new ObservableCollection<EvreVik.ViewModel.classListaErroNFe>();

        #endregion

        #region Eventos Disponíveis

        //Tipo do Evento a ser enviado para a Sefaz:
        //110110 - Carta de Correção Eletrônica;
        //110111 - Cancelamento Eletrônico;
        //110112 - Encerramento de Fiscalização;  ? ainda não existe no aplicativo
        //110160 - Insucesso na Entrega da NF-e.  ? ainda não existe no aplicativo

        //210200 - Confirmação da Operação;
        //210210 - Ciência da Operação;
        //210220 - Desconhecimento da Operação;
        //210240 - Operação não Realizada.
        //---------------------------------//

        //110140 – EPEC (Só em PE)
        //110180 - CT-e cancelado
        //111000 - CT-e bem sucedido
        //111500 - CT-e inutilizado
        //610500 - NFA-e cancelado
        //610550 - NFA-e inutilizado
        //---------------------------------//

        #endregion


        public async Task<Boolean> EnvioDeEventoNFeNFCe(Int32 tpamb, string Tipo, dadosEventos cab, string CaminhoCertificado, string SenhaCertificado)
        {
            // A null header yields false before the certificate is opened or any folder is
            // computed.
            if (cab == null) return false;

            // Opened outside the try block, so a wrong path or password throws to the caller
            // instead of adding to ListaErros.
            X509Certificate2 Certificado = new X509Certificate2(CaminhoCertificado, SenhaCertificado);
            // Stays null when no branch below matches the environment, state or model, which ends
            // the call with false at the check after the branches.
            XmlNode RetEnvio = null;

            // The month folder name is the month number, a dash, then the month name; an emission
            // in month 3 gives "3 - Março", which is upper-cased later to "3 - MARÇO".
            string end = cab.data_emissao.Month.ToString();
            string env = " - ";
            TextInfo esp = CultureInfo.CurrentCulture.TextInfo;
            // The month name always comes from pt-BR, whatever the machine culture, so folder
            // names don't change with regional settings; only the title-casing uses the current
            // culture.
            string Mes = end + env + esp.ToTitleCase(cab.data_emissao.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")));

            // The root is the user's Documents folder. The event files must already exist under
            // the path built here, since every branch loads them with XmlDocument.Load.
            string PathMeusDocumentos = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string Caminho = PathMeusDocumentos;

            // A "/" in the CNPJ would split it into two folder levels, so it becomes "-".
            Caminho += "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-");

            //verifica se é nfe ou nfce para definir a pasta para salvar o xml
            if (cab.modelo == 55)
            {
                // Model 55 files sit under XML_SAIDA and any other model under XML_NFC-e. Both
                // paths end with the year, the upper-cased month and the recipient name, where "&"
                // becomes "E" and "/" becomes "-", so "A&B/C" gives the folder "AEB-C".
                Caminho += "\\XML_SAIDA\\" + cab.data_emissao.Date.Year.ToString() + "\\" + Mes.ToUpper() +
                "\\" + cab.dest_razao_social.Replace("&", "E").Replace("/", "-");
            }
            else
            {
                Caminho += "\\XML_NFC-e\\" + cab.data_emissao.Date.Year.ToString() + "\\" + Mes.ToUpper() +
                "\\" + cab.dest_razao_social.Replace("&", "E").Replace("/", "-");
            }

            // Homologation serves only RS and the SVRS states listed below. A PR, PE, MT, SP or AN
            // issuer gets no request in this environment, and the call returns false.
            if (tpamb == 2)//HOMOLOGAÇÃO
            {
                #region Autorizadores código UF da chave é RS

                // string.Equals compares case exactly, so "rs" matches no branch and leaves
                // RetEnvio null.
                if (cab.emi_uf.Equals("RS"))
                {
                    #region NFe RS

                    // Model 55 takes the NF-e client and a model equal to the NFC-e enum value
                    // takes the NFC-e client. Any other model sends nothing.
                    if (cab.modelo == 55)
                    {
                        // The using block disposes the client as soon as the synchronous reply is
                        // stored.
                        using (HomoRecepcaoEventoRS.NFeRecepcaoEvento4SoapClient NfeEvento = new HomoRecepcaoEventoRS.NFeRecepcaoEvento4SoapClient())
                        {
                            // The certificate opened above authenticates the request at the web
                            // service.
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            // Each file name joins "ID", the event code from the list above, the
                            // access key and a sequence. A cancellation always uses "01", a letter
                            // pads carta_nseqevento to two digits (sequence 3 gives "ID110110" +
                            // key + "03.xml"), and a manifest uses "ID" + key + "1".
                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");
                            else if (Tipo.Equals("Manifesto"))
                                docRequest.Load(Caminho + "\\MANIFESTO\\" + "ID" + cab.chave_nfe + "1" + ".xml");

                            // The call blocks until the service replies; RetEnvio keeps the whole
                            // reply node for parsing after the branches.
                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }

                    #endregion

                    #region NFCe RS

                    else if (cab.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
                    {

                        // NFC-e branches load only cancellation or letter files; no manifest file
                        // is read for this model.
                        using (HomoNFCeRecepcaoeventoRS.NFeRecepcaoEvento4SoapClient NfeEvento = new HomoNFCeRecepcaoeventoRS.NFeRecepcaoEvento4SoapClient())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }

                    #endregion
                }

                #endregion

                #region Autorizadores código UF da chave é SVRS com as seguintes UF: AC AL AP CE DF ES PB PI RJ RN RO RR SC SE e TO

                else if (cab.emi_uf.Equals("AC") || cab.emi_uf.Equals("AL") || cab.emi_uf.Equals("AP") || cab.emi_uf.Equals("CE") || cab.emi_uf.Equals("DF") || cab.emi_uf.Equals("ES") ||
                    cab.emi_uf.Equals("PB") || cab.emi_uf.Equals("PI") || cab.emi_uf.Equals("RJ") || cab.emi_uf.Equals("RN") || cab.emi_uf.Equals("RO") || cab.emi_uf.Equals("RR") ||
                    cab.emi_uf.Equals("SC") || cab.emi_uf.Equals("SE") || cab.emi_uf.Equals("TO"))
                {
                    #region NFe SVRS

                    if (cab.modelo == 55)
                    {
                        using (ProdRecepcaoeventoSVRS.NFeRecepcaoEvento4SoapClient NfeEvento = new ProdRecepcaoeventoSVRS.NFeRecepcaoEvento4SoapClient())
                        {
                            // The production SVRS client class is reused here with its address
                            // pointed at the SVRS homologation service, so one generated proxy
                            // serves both environments.
                            NfeEvento.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://nfe-homologacao.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx");
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");
                            else if (Tipo.Equals("Manifesto"))
                                docRequest.Load(Caminho + "\\MANIFESTO\\" + "ID" + cab.chave_nfe + "1" + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }

                    #endregion

                    #region NFCe SVRS

                    else if (cab.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
                    {

                        // NFC-e homologation for the SVRS states has its own client, with no
                        // address override.
                        using (HomoNFCeRecepcaoeventoSVRS.NFeRecepcaoEvento4SoapClient NfeEvento = new HomoNFCeRecepcaoeventoSVRS.NFeRecepcaoEvento4SoapClient())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }

                    #endregion
                }

                #endregion
            }
            else if (tpamb == 1)//PRODUÇÃO
            {
                #region Autorizadores código UF da chave é RS

                // Production adds PR, PE, MT, SP and AN branches after RS and the SVRS states.
                if (cab.emi_uf.Equals("RS"))
                {
                    #region NFe RS

                    if (cab.modelo == 55)
                    {
                        using (ProdRecepcaoeventoRS.NFeRecepcaoEvento4SoapClient NfeEvento = new ProdRecepcaoeventoRS.NFeRecepcaoEvento4SoapClient())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");
                            else if (Tipo.Equals("Manifesto"))
                                docRequest.Load(Caminho + "\\MANIFESTO\\" + "ID" + cab.chave_nfe + "1" + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }

                    #endregion

                    #region NFCe RS

                    else if (cab.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
                    {
                        using (ProdNFCeRecepcaoeventoRS.NFeRecepcaoEvento4SoapClient NfeEvento = new ProdNFCeRecepcaoeventoRS.NFeRecepcaoEvento4SoapClient())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }

                    #endregion
                }

                #endregion

                #region Autorizadores código UF da chave é SVRS com as seguintes UF: AC AL AP CE DF ES PB PI RJ RN RO RR SC SE e TO

                else if (cab.emi_uf.Equals("AC") || cab.emi_uf.Equals("AL") || cab.emi_uf.Equals("AP") || cab.emi_uf.Equals("CE") || cab.emi_uf.Equals("DF") || cab.emi_uf.Equals("ES") ||
                    cab.emi_uf.Equals("PB") || cab.emi_uf.Equals("PI") || cab.emi_uf.Equals("RJ") || cab.emi_uf.Equals("RN") || cab.emi_uf.Equals("RO") || cab.emi_uf.Equals("RR") ||
                    cab.emi_uf.Equals("SC") || cab.emi_uf.Equals("SE") || cab.emi_uf.Equals("TO"))
                {
                    #region NFe SVRS

                    if (cab.modelo == 55)
                    {
                        // In production the NF-e SVRS client keeps its configured address, unlike
                        // the homologation branch, which overrides it.
                        using (ProdRecepcaoeventoSVRS.NFeRecepcaoEvento4SoapClient NfeEvento = new ProdRecepcaoeventoSVRS.NFeRecepcaoEvento4SoapClient())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");
                            else if (Tipo.Equals("Manifesto"))
                                docRequest.Load(Caminho + "\\MANIFESTO\\" + "ID" + cab.chave_nfe + "1" + ".xml");
                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }

                    #endregion

                    #region NFCe SVRS

                    else if (cab.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
                    {

                        // Production SVRS NFC-e uses a separate client from the NF-e branch above.
                        using (ProdNFCeRecepcaoeventoSVRS.NFeRecepcaoEvento4SoapClient NfeEvento = new ProdNFCeRecepcaoeventoSVRS.NFeRecepcaoEvento4SoapClient())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }
                    #endregion
                }

                #endregion

                #region Autorizador código UF igual a PR, PE e MT

                else if (cab.emi_uf.Equals("PR"))
                {
                    #region NFe PR

                    if (cab.modelo == 55)
                    {
                        // PR uses a SOAP 1.2 client in both its NF-e and NFC-e branches.
                        using (ProdNFeRecepcaoEventoPR.NFeRecepcaoEvento4Soap12Client NfeEvento = new ProdNFeRecepcaoEventoPR.NFeRecepcaoEvento4Soap12Client())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");
                            else if (Tipo.Equals("Manifesto"))
                                docRequest.Load(Caminho + "\\MANIFESTO\\" + "ID" + cab.chave_nfe + "1" + ".xml");

                            // PR's operation is nfeRecepcaoEventoNF rather than nfeRecepcaoEvento;
                            // it still returns the reply node stored in RetEnvio.
                            RetEnvio = NfeEvento.nfeRecepcaoEventoNF(docRequest);
                        }
                    }

                    #endregion

                    #region NFCe PR

                    else if (cab.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
                    {
                        using (ProdNFCeRecepcaoeventoPR.NFeRecepcaoEvento4Soap12Client NfeEvento = new ProdNFCeRecepcaoeventoPR.NFeRecepcaoEvento4Soap12Client())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEventoNF(docRequest);
                        }
                    }

                    #endregion
                }
                else if (cab.emi_uf.Equals("PE"))
                {
                    #region NFe PE

                    // PE has only a model 55 branch, so a PE NFC-e event leaves RetEnvio null.
                    if (cab.modelo == 55)
                    {
                        using (ProdNFeRecepcaoEventoPE.NFeRecepcaoEvento4Soap12Client NfeEvento = new ProdNFeRecepcaoEventoPE.NFeRecepcaoEvento4Soap12Client())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");
                            else if (Tipo.Equals("Manifesto"))
                                docRequest.Load(Caminho + "\\MANIFESTO\\" + "ID" + cab.chave_nfe + "1" + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }
                    #endregion
                }
                else if (cab.emi_uf.Equals("MT"))
                {
                    #region NFE MT

                    // MT has only a model 55 branch and loads no manifest file, so a manifest
                    // request sends an empty document.
                    if (cab.modelo == 55)
                    {
                        using (ProdRecepcaoEventoMT.RecepcaoEvento4SoapClient NfeEvento = new ProdRecepcaoEventoMT.RecepcaoEvento4SoapClient())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }
                    #endregion
                }

                #endregion

                #region Autorizador código UF igual a SP

                else if (cab.emi_uf.Equals("SP"))
                {
                    #region NFe SP

                    // SP handles only model 55 and reads only cancellation or letter files.
                    if (cab.modelo == 55)
                    {
                        using (ProdRecepcaoeventoSP.NFeRecepcaoEvento4Soap12Client NfeEvento = new ProdRecepcaoeventoSP.NFeRecepcaoEvento4Soap12Client())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEvento(docRequest);
                        }
                    }
                    #endregion
                }

                #endregion

                #region Autorizador código UF Outros Estados

                else if (cab.emi_uf.Equals("AN"))
                {
                    #region NFe AN

                    // An issuer state of "AN" routes model 55 events to its own client. Like PR,
                    // it calls nfeRecepcaoEventoNF and accepts all three event files.
                    if (cab.modelo == 55)
                    {
                        using (ProdNFeRecepcaoEventoAN.NFeRecepcaoEvento4SoapClient NfeEvento = new ProdNFeRecepcaoEventoAN.NFeRecepcaoEvento4SoapClient())
                        {
                            NfeEvento.ClientCredentials.ClientCertificate.Certificate = Certificado;

                            XmlDocument docRequest = new XmlDocument();

                            if (Tipo.Equals("Cancelar"))
                                docRequest.Load(Caminho + "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml");
                            else if (Tipo.Equals("Carta"))
                                docRequest.Load(Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml");
                            else if (Tipo.Equals("Manifesto"))
                                docRequest.Load(Caminho + "\\MANIFESTO\\" + "ID" + cab.chave_nfe + "1" + ".xml");

                            RetEnvio = NfeEvento.nfeRecepcaoEventoNF(docRequest);
                        }
                    }

                    #endregion
                }

                #endregion
            }

            // A null here means no branch matched the environment, state or model; ListaErros is
            // not touched in that case.
            if (RetEnvio == null) return false;

            // Every parse, file or database failure from here on lands in the catch block, which
            // reports it as a schema failure.
            try
            {
                // The cut starts at the first "<retEvento" and stops 15 characters before the end
                // of the reply's outer XML. With the tag at index 100 of a 900-character reply,
                // ate is 900 - 15 - 100 = 785. If the tag is absent, id is -1 and Substring throws
                // into the catch.
                int id = RetEnvio.OuterXml.IndexOf("<retEvento");
                int ate = RetEnvio.OuterXml.ToString().Length - 15 - id;
                // The namespace declaration is inserted into the opening tag so that the element
                // matches the root namespace given to the serializer below. The insertion happens
                // only where the literal text "<retEvento versao=" appears.
                string Evento = RetEnvio.OuterXml.ToString().Substring(id, ate).Replace("<retEvento versao=", "<retEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=");
                // This root attribute overrides the element name and namespace the serializer
                // expects at the top of the text.
                XmlRootAttribute xmlRoot = new XmlRootAttribute();

                xmlRoot.ElementName = "retEvento";
                xmlRoot.IsNullable = true;
                xmlRoot.Namespace = "http://www.portalfiscal.inf.br/nfe";

                // XmlSerializer needs a stream, so the text is written into one. Flush pushes the
                // buffered characters into the stream, and resetting the position lets Deserialize
                // read from the start instead of the end.
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(Evento);
                writer.Flush();
                stream.Position = 0;

                // The result exposes infEvento with cStat, xMotivo, nProt and dhRegEvento, which
                // are read below.
                XmlSerializer serializer = new XmlSerializer(typeof(retEvento), xmlRoot);
                retEvento response = (retEvento)serializer.Deserialize(stream);

                // Any status other than 135 counts as a rejection. The code and reason form one
                // detail line; for example, status 999 with reason "R" gives "999 - R".
                if (response.infEvento.cStat != 135)
                {
                    #region Trata retorno de erros

                    // A fresh collection replaces the old one, so only this reply's rejection is
                    // listed.
                    ListaErros = new ObservableCollection<EvreVik.ViewModel.classListaErroNFe>();

                    string DetalheErro = "";
                    DetalheErro = response.infEvento.cStat.ToString() + " - " + response.infEvento.xMotivo;
                    ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Rejeição", DetalheErro, "", 0));

                    #endregion

                    return false;
                }

                #region Envia Email
                // The raw reply is parsed again as a document to pull out the retEvento element in
                // its received form, separate from the edited text used for deserializing.
                string xmlRetEnvio = RetEnvio.OuterXml.ToString();
                XmlDocument _docRequest = new XmlDocument();
               
                _docRequest.LoadXml(xmlRetEnvio);

                XmlNodeList listNode_DocRequest = _docRequest.GetElementsByTagName("retEvento");

                string xmlRetornado = "";

                // If several retEvento elements exist, the loop keeps the last one; with none,
                // xmlRetornado stays empty.
                foreach (XmlNode nodeRequest in listNode_DocRequest)
                {
                    xmlRetornado = nodeRequest.OuterXml;
                }
                string EmailDestinatario = cab.dest_email;
                #endregion

                #region Cancelamento
                // Cancellation runs in order: build the processed event file, mark the note
                // cancelled, cancel its titles, then store the XML with the registration time.
                if (Tipo.Equals("Cancelar"))
                {
                    string FilePath = Caminho;

                    // This is the same path the request was loaded from, so the processed file is
                    // built from the event that was sent.
                    FilePath += "\\CANCELAMENTO\\" + "ID110111" + cab.chave_nfe + "01" + ".xml";

                    #region Monta XML Proc Evento

                    c_XML.procEventoNFe(FilePath, xmlRetornado);

                    #region AtualizaStatus

                    // Sets status 'C' on the header row with the note's id. The next two
                    // statements flag the note's receivable titles, and its payable titles with no
                    // linked entry note, as cancelled.
                    await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set status ='C' where id = '" + cab.id.ToString() + "'");

                    #endregion

                    #region AtualizaFinanceiro BaixaTestando

                    //cancela o contas a receber
                    await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set cancelado = 'T' where id_nf ='" + cab.id.ToString() + "' and tipo_titulo = 'REC'");

                    //contas a pagar gerada de uma diferença de valor não apaga
                    await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set cancelado = 'T' where id_nf ='" + cab.id.ToString() + "' and tipo_titulo = 'PAG' and id_nfentrada is null");
                    #endregion

                    #endregion
                    // Runs only after the three updates have completed, since each ExcSql is
                    // awaited. It receives the event registration time from the reply.
                    await s_NfeCab.GravarXMLCancelamento(SharedVariables.apps.StrConn, FilePath, cab.id, response.infEvento.dhRegEvento);

                    return true;
                }
                #endregion

                #region Carta
                if (Tipo.Equals("Carta"))
                {
                   // The letter row to update comes from MaxIdCartaCorrecao for this note id,
                   // looked up before the file is built.
                   int id_Carta = await s_AuxNFe.MaxIdCartaCorrecao(SharedVariables.apps.StrConn,cab.id);
                   

                    #region Monta XML Proc Evento

                    // The path matches the one loaded for sending, including the two-digit
                    // sequence.
                    string FilePath = Caminho + "\\CARTA DE CORREÇÃO\\" + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml";

                    c_XML.procEventoNFe(FilePath, xmlRetornado);
                    #endregion

                    // Saves the protocol number, the registration time with any " / " turned into
                    // ".", and the full event id as chave; sequence 2 gives "ID110110" + key +
                    // "02".
                    await sql.ExcSql(SharedVariables.apps.StrConn,
                                            "update nfe_carta_correcao set nprot='" + response.infEvento.nProt +
                                                "', dhreg_evento ='" + response.infEvento.dhRegEvento.ToString().Replace(" / ", ".") +
                                                "', chave ='ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + "'" +
                                                " where id ='" + id_Carta.ToString() + "'");
                    // Stores the letter XML against the same letter id updated above.
                    await s_NfeCab.GravaXMLCartaCorrecao(SharedVariables.apps.StrConn, FilePath, id_Carta);

                    return true;
                }
                #endregion

                #region Manifesto
                // An accepted manifest returns true with no file or database change.
                if (Tipo.Equals("Manifesto"))
                {
                    return true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                #region Trata retorno de erros

                // RetEnvio is non-null here because the null case returned earlier, so its text
                // can be reported.
                ListaErros = new ObservableCollection<EvreVik.ViewModel.classListaErroNFe>();

                string DetalheErro = RetEnvio.InnerText.ToString();
                // Whatever the exception, the user sees this fixed rejection label with the reply
                // text as the detail.
                string Erro = "Rejeição - 215: Falha no schema XML";

                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", Erro, DetalheErro, "", 0));
                #endregion

                // The error mail and the message box both carry the reply's inner XML followed by
                // the exception text.
                email.EnviaErro("NFE - EnvioDeEventoNFe()", RetEnvio.InnerXml.ToString() + "\r\n\r\n" + ex.ToString());
                MessageBox.Show(RetEnvio.InnerXml.ToString() + "\r\n\r\n" + ex.ToString());
              
                return false;
            }

            // Reached when the reply is accepted but Tipo is none of the three handled types.
            return false;
        }

       
    }
    /// <summary>
    /// Carries the note data the send method reads. modelo picks the folder and client, emi_uf the
    /// service, chave_nfe and carta_nseqevento the event file name, data_emissao and
    /// dest_razao_social the folder path, and id the rows updated. The constructor copies each
    /// argument into its property unchanged.
    /// </summary>
    public class dadosEventos
    {
        public int id { get; set; }
        public int modelo { get; set; }
        public string chave_nfe { get; set; }
        public string emi_uf { get; set; }
        public DateTime data_emissao { get; set; }
        public string dest_razao_social { get; set; }
        public string dest_email { get; set; }
        /// <summary>
        /// Formatted with two digits in file names and keys, so 1 becomes "01"; values above 99
        /// print in full.
        /// </summary>
        public int carta_nseqevento { get; set; }

        public dadosEventos (int id, Int32 modelo, string chave_nfe, string emi_uf, DateTime data_emissao, string dest_razao_social, string dest_email, int carta_nseqevento)
        {
            this.id = id;
            this.modelo = modelo;
            this.chave_nfe = chave_nfe;
            this.emi_uf = emi_uf;
            this.data_emissao = data_emissao;
            this.dest_razao_social = dest_razao_social;
            this.dest_email = dest_email;
            this.carta_nseqevento = carta_nseqevento;
        }
    }
}
