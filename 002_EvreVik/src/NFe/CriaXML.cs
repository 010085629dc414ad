/*
 * Builds, signs and rewrites the XML documents of Brazilian electronic invoices (NF-e and NFC-e)
 * and of their events. Salva_ArquivoXml_4_0 reads one invoice header and its items, payments,
 * volumes and related rows through the Select* helper objects. It streams an enviNFe batch to disk
 * with an XmlTextWriter, reloads it to add the NFC-e QR code, and signs infNFe with a certificate
 * file. ProtNFe and procEventoNFe later rewrite such saved files, wrapping them with the protocol
 * or return XML passed in. The evento_ methods write and sign event requests, and CalculoOnze
 * appends a modulus-11 check digit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;
using EvreVik.ViewModel;
using System.Xml; //For XML Saving
using System.IO;
using System.Data;
using Selects;
using EvreVik.Selects;
using System.Security.Cryptography.X509Certificates;
using EvreVik.Email;
using System.Security.Cryptography.Xml;

namespace EvreVik.NFe
{
    public class CriaXML
    {
        /// <summary>
        /// Runs the SQL update that stores the NFC-e QR code URL in nfe_cabecalho once the XML has
        /// been generated and reloaded.
        /// </summary>
        ClassUpdate Up = new ClassUpdate();
        private App app = System.Windows.Application.Current as App;

        /// <summary>
        /// Source of the TEF configuration rows; any row with status true makes NFC-e card payments
        /// report integrated TEF (tpIntegra 1) instead of 2.
        /// </summary>
        SelectTef sDadosTef = new SelectTef();
        /// <summary>
        /// Supplies the referenced access keys (ListChaveRef) that are written as NFref groups for
        /// fin_nfe 2, 4 and 1.3.
        /// </summary>
        SelectAuxNFe sAuxNFe = new SelectAuxNFe();
        /// <summary>
        /// Used only by CalculoOnze, to send the key and the exception text when the check-digit
        /// calculation fails.
        /// </summary>
        EnviaEmailSSL email = new EnviaEmailSSL();

        /// <summary>
        /// Header reader: after ListaNFeCab is awaited, the rows are read from its ListNFeCab
        /// property, which the generator and the cancellation and correction-letter builders
        /// iterate.
        /// </summary>
        SelectNfeCab s_NfeCab = new SelectNfeCab();
        /// <summary>
        /// Each Select* helper is used the same way: an awaited query call whose return value is
        /// ignored, followed by a read of a list property on the same instance (ListNFeVolumes,
        /// ListAuxEstado, ListProduto, ListEndEntrega, ListParticipante, ListCadTitulo,
        /// List_detPag).
        /// </summary>
        SelectNFeVolume sVolume = new SelectNFeVolume();
        SelectAuxEstado sEstado = new SelectAuxEstado();
        /// <summary>
        /// Formatting helpers: SemFormatacao and RemoveCaracterEspecial clean text fields,
        /// TruncarDStr receives each decimal with a place count (2 for money, 3 for weights, 4 for
        /// quantities and rates), IsValidEAN gates barcodes and StringToInt drives the PIS/COFINS
        /// CST ranges.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        SelectEndEntrega s_EndEntrega = new SelectEndEntrega();
        SelectParticipanteNFe sParticipante = new SelectParticipanteNFe();
        /// <summary>
        /// Layout version written to the versao attributes of enviNFe and infNFe; ProtNFe matches
        /// the batch prologue with its own literal 4.00, so both have to change together.
        /// </summary>
        string NFeVersao = "4.00";

        /// <summary>
        /// Writer shared by Salva_ArquivoXml_4_0 so its catch block can close a half-written file;
        /// the event methods declare their own local writer with the same name instead.
        /// </summary>
        XmlTextWriter tw = null;

        /// <summary>
        /// Walks the KeyInfo clauses of a loaded SignedXml and returns true as soon as one embedded
        /// X509 certificate verifies the signature. Passing true as the second argument of
        /// CheckSignature checks only the signature value, not the certificate chain or its
        /// validity. Clauses that are not KeyInfoX509Data, or that carry no certificates, are
        /// skipped, and false comes back when nothing verifies or KeyInfo is empty.
        /// </summary>
        private static bool ValidateWithCertificate(SignedXml signer)
        {
            IEnumerator enumerator = signer.KeyInfo.GetEnumerator();

            while (enumerator.MoveNext())
            {
                KeyInfoX509Data kix509data = enumerator.Current as KeyInfoX509Data;
                if (kix509data != null && kix509data.Certificates.Count > 0)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 defaultCert in kix509data.Certificates)
                        if (signer.CheckSignature(defaultCert, true))
                            return true;

                }
            }
            return false;
        }

        /// <summary>
        /// Validates the file named after the key in a fixed desktop folder against a fixed enviNFe
        /// v4.00 schema path through ValidacaoXML, prints the outcome to the console and then
        /// blocks on Console.ReadLine until a line is entered.
        /// </summary>
        public void ValidarXML(string Chave)
        {
            ValidacaoXML validar = new ValidacaoXML();

            Console.WriteLine("Validando o  arquivo CatalogoProdutos.xml pelo esquema Produtos.xsd.");

            bool validado = validar.ValidarXml("C:\\Users\\operador\\Desktop\\" + Chave + ".xml", "D:\\Novos Projetos\\NFE\\PL_009_V4\\enviNFe_v4.00.xsd");

            if (validado == false)
                Console.WriteLine("A validação falhou.");
            else
                Console.WriteLine("A validação foi realizada com sucesso.");

            Console.ReadLine();
        }

        /// <summary>
        /// Appends a modulus-11 check digit to a string of decimal digits. Weights 2 to 9 repeat
        /// from the rightmost digit leftwards, the weighted sum is reduced mod 11, and the digit is
        /// 11 minus the remainder, with 10 and 11 becoming 0. Example: "12" gives 2*2 + 1*3 = 7, 7
        /// % 11 = 7, 11 - 7 = 4, so the result is "124".
        /// </summary>
        public string CalculoOnze(string Chave)
        {            
            // Starts at 11; every step that can throw comes before def is reassigned, so after a
            // failure the returned string is the input followed by "11" rather than by a single
            // digit.
            int def = 11;
            try
            {
                // 43 weights, one per character, so inputs of up to 43 digits are covered; a
                // longer input indexes past the array and ends in the catch.
                int[] multi = { 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4 };

                int soma = 0;
                int cont = 0;
                // Scans from the last character to the first so that cont picks weights starting
                // from the right; any non-digit character makes Convert.ToInt32 throw and ends in
                // the catch.
                for (int i = Chave.Length - 1; i >= 0; i--)
                {
                    string Resul = Chave[i].ToString();
                    soma += (Convert.ToInt32(Chave[i].ToString()) * multi[cont]);
                    cont++;
                }

                int calc = soma % 11;
                def = 11 - calc;

                // Remainders 0 and 1 give 11 and 10, which are not single digits, so both map to
                // 0; e.g. a sum of 22 has remainder 0 and yields digit 0.
                if (def >= 10) def = 0;
            }
            catch (Exception ex)
            {
                // Shows the full exception to the user and emails it together with the key; the
                // method still returns normally, with def left at 11.
                MessageBox.Show(ex.ToString());
                email.EnviaErro("Erro no calculo 11 Chave = " + Chave, ex.ToString());

            }


            return (Chave + def);
        }

        /// <summary>
        /// Generates, signs and returns a status for the NF-e/NFC-e identified by id_NFE. For each
        /// header row the file Caminho + chave_nfe + ".xml" is written element by element in layout
        /// order, closed, reloaded as an XmlDocument, given its QR code when it is an NFC-e, and
        /// signed with the certificate file. The result is 0 on success, 1 when the certificate
        /// cannot be opened, the signer's code otherwise, or 7 when a step throws. With no header
        /// rows nothing is written and 0 is returned.
        /// </summary>
        public async Task<int> Salva_ArquivoXml_4_0(int id_NFE, string StrCnn, string CaminhoCetificado, string SenhaCertificado, string Caminho, int Modelo)
        {
            // Fixed to "envi", so the document root is the enviNFe batch wrapper with idLote and
            // indSinc that ProtNFe later strips.
            string envi = "envi";
            int Resultado = 0;
            // Copied from the header before the items are written; the CST 60 branch reads it to
            // decide whether the effective-ICMS fields are emitted.
            int ind_final = 0;

            var retorno = await s_NfeCab.ListaNFeCab(StrCnn, "ID", id_NFE.ToString());

            // The try below ends with a return, so the first header row that reaches the signing
            // step ends the method; only a row whose generation throws lets the loop move on to
            // another row.
            foreach (var dc in s_NfeCab.ListNFeCab)
            {
                // State rows for the emitter's UF; they are used only near the end, to pick the
                // NFC-e consultation URLs for urlChave and the QR code.
                var retorno_est = await sEstado.ListaAuxEstado(SharedVariables.apps.StrConn, dc.emi_uf);

                try
                {
                    if (System.IO.Directory.Exists(Caminho) == false)
                    {
                        DirectoryInfo di = Directory.CreateDirectory(Caminho);
                    }

                    // Caminho changes from folder to full file path; the key is appended directly,
                    // so the folder must end with a separator, and this same path is later
                    // reloaded and handed to the signer.
                    Caminho = Caminho + dc.chave_nfe + ".xml";

                    // The parameterless UTF8Encoding emits no byte-order mark, so the file starts
                    // directly with the XML declaration written by WriteStartDocument.
                    UTF8Encoding utf8WithoutBom = new System.Text.UTF8Encoding();
                    tw = new XmlTextWriter(Caminho, utf8WithoutBom);

                    tw.WriteStartDocument();

                    // Loads the recipient's participant rows; ListParticipante is read after the
                    // delivery address to write one autXML group per row.
                    var retorno_dest = await sParticipante.BuscaParticipante(SharedVariables.apps.StrConn, dc.id_destinatario);

                    if (envi.Equals("envi"))
                    {
                        // The enviNFe wrapper carries the default namespace, then the version,
                        // then a fixed idLote of 1; ProtNFe removes exactly this prologue as
                        // literal text, so attribute order and values must stay in step with it.
                        tw.WriteStartElement("enviNFe");
                        tw.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe");
                        tw.WriteAttributeString("versao", NFeVersao);

                        tw.WriteStartElement("idLote");
                        tw.WriteString("1");
                        tw.WriteEndElement();

                        // One indSinc element is written per row of ListConfigSistema: the NFC-e
                        // setting for the NFC-e model, the NF-e setting for model 55, and 0 for
                        // any other model.
                        foreach (var cfg in SharedList.appl.ListConfigSistema)
                        {
                            tw.WriteStartElement("indSinc");

                            if (Modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe) tw.WriteString(cfg.nfce_xml_indsinc.ToString());
                            else if (Modelo == 55) tw.WriteString(cfg.nfe_xml_indsinc.ToString());
                            else tw.WriteString("0");

                            tw.WriteEndElement();
                        }

                    }
                    else
                    {
                        tw.WriteStartElement("procNFe");
                        tw.WriteAttributeString("versao", NFeVersao);
                        tw.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe");
                    }

                    // NFe repeats the default namespace, and infNFe gets Id "NFe" + access key
                    // plus the layout version; infNFe is the element name later passed to the
                    // signer.
                    tw.WriteStartElement("NFe");
                    tw.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe");
                    tw.WriteStartElement("infNFe");
                    tw.WriteStartAttribute("Id");
                    tw.WriteString("NFe" + dc.chave_nfe);

                    tw.WriteEndAttribute();
                    tw.WriteStartAttribute("versao");
                    tw.WriteString(NFeVersao);
                    tw.WriteEndAttribute();
                    // The ide group stays open until the FIM da Ide end-element; everything up to
                    // there is identification data taken from the header row dc.
                    tw.WriteStartElement("ide");
                    tw.WriteStartElement("cUF");
                    tw.WriteString(dc.cuf.ToString());
                    tw.WriteEndElement();

                    tw.WriteStartElement("cNF");
                    tw.WriteString(dc.cnf.ToString());
                    tw.WriteEndElement();

                    tw.WriteStartElement("natOp");
                    tw.WriteString(dc.nat_operacao);
                    tw.WriteEndElement();

                    // mod is written from the Modelo argument, while serie, nNF and dhSaiEnt below
                    // branch on dc.modelo, so the caller must pass the same model that is stored
                    // in the header.
                    tw.WriteStartElement("mod");
                    tw.WriteString(Modelo.ToString());
                    tw.WriteEndElement();

                    // Model 55 uses the NF-e series and number columns; any other stored model
                    // takes the NFC-e series and number columns.
                    if (dc.modelo == 55)
                    {
                        tw.WriteStartElement("serie");
                        tw.WriteString(dc.serie.ToString());
                        tw.WriteEndElement();

                        tw.WriteStartElement("nNF");
                        tw.WriteString(dc.num_nfe.ToString());
                        tw.WriteEndElement();
                    }
                    else
                    {
                        tw.WriteStartElement("serie");
                        tw.WriteString(dc.serie_nfce.ToString());
                        tw.WriteEndElement();

                        tw.WriteStartElement("nNF");
                        tw.WriteString(dc.num_nfce.ToString());
                        tw.WriteEndElement();
                    }

                    tw.WriteStartElement("dhEmi");
                    // The zzz specifier appends the local UTC offset with a colon, such as -03:00,
                    // after the seconds.
                    tw.WriteString(dc.data_emissao.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                    tw.WriteEndElement();

                    // dhSaiEnt is written only when the stored model is 55; NFC-e output carries
                    // the emission date alone.
                    if (dc.modelo == 55)
                    {
                        tw.WriteStartElement("dhSaiEnt");
                        tw.WriteString(dc.data_saida.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                        tw.WriteEndElement();
                    }

                    tw.WriteStartElement("tpNF");
                    tw.WriteString(dc.tipo_nf);
                    tw.WriteEndElement();

                    /* 1=Operacao Interna; 2=Operacao interestadual; 3=Operacao com exterior */
                    tw.WriteStartElement("idDest");
                    tw.WriteString(dc.id_dest.ToString());
                    tw.WriteEndElement();

                    tw.WriteStartElement("cMunFG");
                    tw.WriteString(dc.emi_ibge.ToString());
                    tw.WriteEndElement();

                    tw.WriteStartElement("tpImp");
                    tw.WriteString(dc.tpimp.ToString());
                    tw.WriteEndElement();

                    /* tipo de emissão da nota fiscal eletrônica 
                     1=Normal; 2=Contingência FS; 3=Contingência SCAN; 4=Contingência DPEC; 5=Contingência FS_DA; 6=Contingência SVC_AN; 7=Contingência SVC_RS */
                    tw.WriteStartElement("tpEmis");
                    // The emission type is fixed at 1, so none of the contingency modes listed
                    // above are produced by this generator.
                    tw.WriteString("1");
                    tw.WriteEndElement();

                    tw.WriteStartElement("cDV");
                    tw.WriteString(dc.c_dv.ToString());
                    tw.WriteEndElement();

                    /* 1=Produção; 2=Homologação */
                    tw.WriteStartElement("tpAmb");
                    tw.WriteString(dc.tpamb.ToString());
                    tw.WriteEndElement();

                    /* Finalidade da nota fiscal eletrônica 
                     1=Normal; 2=Complementar; 3=Ajuste; 4=Devolução */
                    tw.WriteStartElement("finNFe");
                    // Only the first character of fin_nfe is written, so a stored "1.3" (tested
                    // below for referenced keys) is sent as finNFe 1.
                    tw.WriteString(dc.fin_nfe.Substring(0, 1));
                    tw.WriteEndElement();

                    /* indFinal = 0 normal
                     * indFinal = 1 consumidor final*/
                    ind_final = dc.ind_final;
                    tw.WriteStartElement("indFinal");
                    tw.WriteString(ind_final.ToString());
                    tw.WriteEndElement();

                    tw.WriteStartElement("indPres");
                    tw.WriteString(dc.ind_pres.ToString());
                    tw.WriteEndElement();

                    // indIntermed is considered only in homologation or from a fixed cutoff date
                    // onward, compared with today's date without time; then it is written as 0
                    // when ind_pres is 1, 2, 3, 4 or 9 and left out for any other presence code.
                    DateTime dataHora = DateTime.Now.Date;
                    DateTime datacNF = Aux.ConverterParaData("01/09/2021");

                    if (dc.tpamb == 2 || dataHora >= datacNF)
                    {
                        if (dc.ind_pres == 1 || dc.ind_pres == 2 || dc.ind_pres == 3 || dc.ind_pres == 4 || dc.ind_pres == 9)
                        {
                            tw.WriteStartElement("indIntermed");
                            tw.WriteString("0");
                            tw.WriteEndElement();
                        }
                    }

                    // procEmi is fixed at 0, and verProc is the application version stored in the
                    // header.
                    tw.WriteStartElement("procEmi");
                    tw.WriteString("0");
                    tw.WriteEndElement();

                    tw.WriteStartElement("verProc");
                    tw.WriteString(dc.ver_proc);
                    tw.WriteEndElement();

                    // Referenced keys are loaded only for fin_nfe 2, 4 or 1.3; each key becomes
                    // its own NFref group holding a single refNFe.
                    if (dc.fin_nfe.Equals("2") || dc.fin_nfe.Equals("4") || dc.fin_nfe.Equals("1.3"))
                    {
                        var retorno_chaves_ref = await sAuxNFe.BuscaChavesReferenciadas(SharedVariables.apps.StrConn, dc.id);

                        foreach (var chaves in sAuxNFe.ListChaveRef)
                        {
                            tw.WriteStartElement("NFref");
                            /*Cada grupo de NF referenciada */
                            tw.WriteStartElement("refNFe");
                            tw.WriteString(chaves.chave_nfe);
                            tw.WriteEndElement();
                            /*end de cada grupo*/
                            tw.WriteEndElement();
                        }
                    }

                    tw.WriteEndElement(); /* FIM da Ide */

                    /* Emitente */
                    tw.WriteStartElement("emit");
                    // Emitter data: CNPJ and registration numbers go through SemFormatacao, names
                    // and address text through RemoveCaracterEspecial, while city, UF and the
                    // numeric codes are written as stored.
                    tw.WriteStartElement("CNPJ");
                    tw.WriteString(Aux.SemFormatacao(dc.emi_cnpj));
                    tw.WriteEndElement();

                    tw.WriteStartElement("xNome");
                    tw.WriteString(Aux.RemoveCaracterEspecial(dc.emi_xnome));
                    tw.WriteEndElement();

                    tw.WriteStartElement("xFant");
                    tw.WriteString(Aux.RemoveCaracterEspecial(dc.emi_xfantasia));
                    tw.WriteEndElement();

                    tw.WriteStartElement("enderEmit");
                    tw.WriteStartElement("xLgr");
                    tw.WriteString(Aux.RemoveCaracterEspecial(dc.emi_logradouro));
                    tw.WriteEndElement();

                    tw.WriteStartElement("nro");
                    tw.WriteString(dc.emi_num.ToString());
                    tw.WriteEndElement();

                    tw.WriteStartElement("xBairro");
                    tw.WriteString(Aux.RemoveCaracterEspecial(dc.emi_bairro));
                    tw.WriteEndElement();

                    tw.WriteStartElement("cMun");
                    tw.WriteString(dc.emi_ibge.ToString());
                    tw.WriteEndElement();

                    tw.WriteStartElement("xMun");
                    tw.WriteString(dc.emi_cidade);
                    tw.WriteEndElement();

                    tw.WriteStartElement("UF");
                    tw.WriteString(dc.emi_uf);
                    tw.WriteEndElement();

                    tw.WriteStartElement("CEP");
                    // CEP and phone are cleaned inline: dots and dashes are removed from the CEP,
                    // and spaces, parentheses, dots and dashes from the phone, e.g. "(11)
                    // 3333-4444" becomes "1133334444".
                    tw.WriteString(dc.emi_cep.Replace(".", "").Replace("-", ""));
                    tw.WriteEndElement();

                    tw.WriteStartElement("cPais");
                    // Country code and name are fixed literals for the emitter, while the
                    // recipient's come from dest_cpais and dest_xpais in the header.
                    tw.WriteString("1058");
                    tw.WriteEndElement();

                    tw.WriteStartElement("xPais");
                    tw.WriteString("BRASIL");
                    tw.WriteEndElement();

                    tw.WriteStartElement("fone");
                    tw.WriteString(dc.emi_fone.Trim().Replace(" ", "").Replace("(", "").Replace(")", "").Replace(".", "").Replace("-", ""));
                    tw.WriteEndElement();

                    tw.WriteEndElement();

                    // IE and IEST are emitted only when non-empty; IM is optional, and CNAE is
                    // written only alongside a non-empty IM.
                    if (!dc.emi_ie.Equals(""))
                    {
                        tw.WriteStartElement("IE");
                        tw.WriteString(Aux.SemFormatacao(dc.emi_ie));
                        tw.WriteEndElement();
                    }
                    if (!dc.emi_iest.Equals(""))
                    {
                        tw.WriteStartElement("IEST");
                        tw.WriteString(Aux.SemFormatacao(dc.emi_iest));
                        tw.WriteEndElement();
                    }
                    if (!dc.emi_im.Equals(""))
                    {
                        tw.WriteStartElement("IM");
                        tw.WriteString(Aux.SemFormatacao(dc.emi_im));
                        tw.WriteEndElement();

                        if (!dc.emi_cnae.Equals(""))
                        {
                            tw.WriteStartElement("CNAE");
                            tw.WriteString(dc.emi_cnae.ToString());
                            tw.WriteEndElement();
                        }
                    }

                    // CRT comes from emi_crt, the same value that later chooses the ICMS branch,
                    // the IPI output and the return-tax block for each item.
                    tw.WriteStartElement("CRT");
                    tw.WriteString(dc.emi_crt.ToString());
                    tw.WriteEndElement();

                    tw.WriteEndElement(); /* Fim do Campo emit */

                    /* Destinatario */
                    if ((dc.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe && !dc.dest_cnpj_cpf.Equals("")) || dc.modelo == 55)
                    {

                        // The dest group is always written for model 55; for NFC-e it appears only
                        // when a CPF/CNPJ is stored, so consumer sales without a document omit it.
                        tw.WriteStartElement("dest");
                        // Length decides the tag: a formatted CNPJ such as 12.345.678/0001-90 has
                        // 18 characters and a formatted CPF such as 123.456.789-09 has 14, so only
                        // values longer than 14 become CNPJ. An empty or all-zero CPF writes no
                        // document number.
                        if (dc.dest_cnpj_cpf.Length > 14)
                        {
                            tw.WriteStartElement("CNPJ");
                            tw.WriteString(Aux.SemFormatacao(dc.dest_cnpj_cpf));
                            tw.WriteEndElement();
                        }
                        else if (!dc.dest_cnpj_cpf.Equals("") && !dc.dest_cnpj_cpf.Equals("000.000.000-00"))
                        {
                            tw.WriteStartElement("CPF");
                            tw.WriteString(Aux.SemFormatacao(dc.dest_cnpj_cpf));
                            tw.WriteEndElement();
                        }

                        // The name and address block is written always for model 55 and for NFC-e
                        // only when a street is stored.
                        if ((dc.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe && !dc.dest_logradouro.Equals("")) || dc.modelo == 55)
                        {
                            // Outside production (tpamb other than 1) the recipient name is
                            // replaced by the fixed homologation text instead of the company name.
                            string Desc = "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";

                            if (dc.tpamb == 1)
                            {
                                Desc = dc.dest_razao_social;
                            }

                            tw.WriteStartElement("xNome");
                            tw.WriteString(Aux.RemoveCaracterEspecial(Desc));
                            tw.WriteEndElement();

                            tw.WriteStartElement("enderDest");
                            tw.WriteStartElement("xLgr");
                            tw.WriteString(Aux.RemoveCaracterEspecial(dc.dest_logradouro));
                            tw.WriteEndElement();

                            tw.WriteStartElement("nro");
                            tw.WriteString(dc.dest_numero);
                            tw.WriteEndElement();

                            tw.WriteStartElement("xBairro");
                            tw.WriteString(Aux.RemoveCaracterEspecial(dc.dest_bairro));
                            tw.WriteEndElement();

                            tw.WriteStartElement("cMun");
                            tw.WriteString(dc.dest_ibge.ToString());
                            tw.WriteEndElement();

                            tw.WriteStartElement("xMun");
                            tw.WriteString(dc.dest_cidade);
                            tw.WriteEndElement();

                            tw.WriteStartElement("UF");
                            tw.WriteString(dc.dest_uf);
                            tw.WriteEndElement();
                            // CEP is the only recipient address field that is skipped when null or
                            // empty; it is cleaned the same way as the emitter's.
                            if (!string.IsNullOrEmpty(dc.dest_cep))
                            {
                                tw.WriteStartElement("CEP");
                                tw.WriteString(dc.dest_cep.Replace(".", "").Replace("-", ""));
                                tw.WriteEndElement();
                            }

                            tw.WriteStartElement("cPais");
                            tw.WriteString(dc.dest_cpais.ToString());
                            tw.WriteEndElement();

                            tw.WriteStartElement("xPais");
                            tw.WriteString(dc.dest_xpais);
                            tw.WriteEndElement();

                            tw.WriteStartElement("fone");
                            tw.WriteString(dc.dest_fone.Trim().Replace(" ", "").Replace("(", "").Replace(")", "").Replace(".", "").Replace("-", "").Replace(" ", ""));
                            tw.WriteEndElement();

                            tw.WriteEndElement();
                        }

                        // indIEDest is always written. A recipient whose IE text is exactly ISENTO
                        // then gets no IE; otherwise a non-empty IE is written when indIEDest is
                        // 1, 2 or 9, stripped of dots, dashes and slashes, and only the 2/9 branch
                        // also trims spaces.
                        tw.WriteStartElement("indIEDest");
                        tw.WriteString(dc.ind_ie_dest.ToString());
                        tw.WriteEndElement();

                        /* 1- Contribuinte ICMS
                         * 2- Contribuinte isento de inscrição
                         * 9- Não Contribuinte que pode ou não possuir IE*/
                        if (!dc.dest_ie.Equals("ISENTO"))
                        {
                            if (dc.ind_ie_dest == 1)
                            {
                                if (!dc.dest_ie.Equals(""))
                                {
                                    tw.WriteStartElement("IE");
                                    tw.WriteString(dc.dest_ie.Replace(".", "").Replace("-", "").Replace("/", ""));
                                    tw.WriteEndElement();
                                }
                            }
                            else
                            {
                                if (!dc.dest_ie.Equals("") && (dc.ind_ie_dest == 2 || dc.ind_ie_dest == 9))
                                {
                                    tw.WriteStartElement("IE");
                                    tw.WriteString(dc.dest_ie.Replace(".", "").Replace("-", "").Replace("/", "").Trim());
                                    tw.WriteEndElement();
                                }
                            }
                        }

                        // Only the first address of a semicolon-separated list is sent, so a field
                        // holding two addresses separated by ';' yields just the first one,
                        // trimmed.
                        if (dc.dest_email.Length > 0)
                        {
                            tw.WriteStartElement("email");
                            if (dc.dest_email.Contains(";"))
                            {
                                String[] Vetor = dc.dest_email.Split(';');

                                tw.WriteString(Vetor[0].Trim());
                            }
                            else
                            {
                                tw.WriteString(dc.dest_email.Trim());
                            }

                            tw.WriteEndElement();
                        }

                        tw.WriteEndElement();

                    }

                    /* Local de Entrega */
                    var retorno_EndEntrega = s_EndEntrega.ListaEndEntrega(StrCnn, id_NFE.ToString(), "E");

                    // Delivery location rows of type E for this invoice; each becomes an entrega
                    // group with CNPJ or CPF chosen by the same longer-than-14 rule used for the
                    // recipient, digits stripped of dots, dashes and slashes.
                    if (retorno_EndEntrega != null)
                    {
                        foreach (var ent in s_EndEntrega.ListEndEntrega)
                        {
                            tw.WriteStartElement("entrega");


                            if (ent.cnpj_cpf.Length > 14)
                            {
                                tw.WriteStartElement("CNPJ");
                                tw.WriteString(ent.cnpj_cpf.Replace(".", "").Replace("-", "").Replace("/", ""));
                                tw.WriteEndElement();
                            }
                            else
                            {
                                tw.WriteStartElement("CPF");
                                tw.WriteString(ent.cnpj_cpf.Replace(".", "").Replace("-", "").Replace("/", ""));
                                tw.WriteEndElement();
                            }

                            tw.WriteStartElement("xLgr");
                            tw.WriteString(Aux.RemoveCaracterEspecial(ent.logradouro));
                            tw.WriteEndElement();

                            tw.WriteStartElement("nro");
                            tw.WriteString(ent.numero);
                            tw.WriteEndElement();

                            tw.WriteStartElement("xBairro");
                            tw.WriteString(Aux.RemoveCaracterEspecial(ent.bairro));
                            tw.WriteEndElement();

                            tw.WriteStartElement("cMun");
                            tw.WriteString(ent.c_municipio);
                            tw.WriteEndElement();

                            tw.WriteStartElement("xMun");
                            tw.WriteString(ent.x_municipio);
                            tw.WriteEndElement();

                            tw.WriteStartElement("UF");
                            tw.WriteString(ent.uf);
                            tw.WriteEndElement();

                            tw.WriteEndElement();
                        }
                    }

                    // Each participant row becomes an autXML group; the number is always written
                    // under a CNPJ tag, whatever its length.
                    if (sParticipante.ListParticipante != null)
                    {
                        if (sParticipante.ListParticipante.Count > 0)
                        {
                            foreach (var participante in sParticipante.ListParticipante)
                            {
                                tw.WriteStartElement("autXML");
                                tw.WriteStartElement("CNPJ");
                                tw.WriteString(Aux.SemFormatacao(participante.cnpj_cpf));
                                tw.WriteEndElement();
                                tw.WriteEndElement();
                            }
                        }
                    }

                    /* Faz a contagem para escrever o total do imposto ao final do laço */
                    int cont = 1;

                    // Items are numbered from 1 by cont, which becomes the nItem attribute and is
                    // advanced after each det; the NFC-e homologation description replaces only
                    // item 1.
                    var retorno_Prod = await s_NFeProduto.ListaNFeProduto(StrCnn, id_NFE.ToString(), "ID_NFE", 0, "", "");

                    //Valores sem os servicos para o totalizador ICMSTot
                    Boolean boolTotalGeral = false;
                    // These totals apply only when boolTotalGeral is set, that is when a model
                    // other than 55 holds service items (id_tipo_servico > 0). Those items are
                    // left out of det, and their values are taken out of vProd, vDesc, vNF and the
                    // payment value.
                    decimal totalGeralVProd = 0;
                    decimal totalGeraVNF = 0;
                    decimal totalGeraVDesc = 0;

                    // For model 55 every service item is turned into a normal item by zeroing
                    // id_tipo_servico; retorno_ValorAdicional below is a deferred query over the
                    // same list, so these items then appear in det.
                    var lstvProd = s_NFeProduto.ListProduto.Where<classNFeProduto>(x => x.id_tipo_servico > 0);

                    foreach (var Prod in lstvProd)
                    {
                        if (Modelo == 55) Prod.id_tipo_servico = 0;
                        else boolTotalGeral = true;
                    }

                    if (boolTotalGeral)
                    {
                        // Sums over the service items only; for model 55 boolTotalGeral stays
                        // false and none of these sums are computed.
                        totalGeralVProd = s_NFeProduto.ListProduto.Where(x => x.id_tipo_servico > 0).Sum(x => x.valor_total);
                        totalGeraVDesc = s_NFeProduto.ListProduto.Where(x => x.id_tipo_servico > 0).Sum(x => (x.vdesc));
                        // vNF without services is the header total minus the services' value plus
                        // their discount, e.g. tot_vnf 100 with services worth 30 and a 5 discount
                        // gives 100 - 30 + 5 = 75.
                        totalGeraVNF = (dc.tot_vnf - totalGeralVProd) + totalGeraVDesc;
                    }

                    // Enumerated lazily by the foreach below, so it sees the id_tipo_servico
                    // changes made above.
                    var retorno_ValorAdicional = s_NFeProduto.ListProduto.Where<classNFeProduto>(x => x.id_tipo_servico == 0);


                    foreach (var Prod in retorno_ValorAdicional)
                    {
                        // Each non-service item becomes one det, whose prod and imposto groups
                        // follow the layout order and must not be reordered.
                        tw.WriteStartElement("det");
                        tw.WriteStartAttribute("nItem");
                        tw.WriteString(cont.ToString());
                        tw.WriteEndAttribute();

                        tw.WriteStartElement("prod");

                        tw.WriteStartElement("cProd");
                        tw.WriteString((Prod.codigo_prod));
                        tw.WriteEndElement();

                        // cEAN is SEM GTIN when the barcode is blank or fails IsValidEAN; cEANTrib
                        // below follows the same rule with ean_trib.
                        tw.WriteStartElement("cEAN");
                        if (string.IsNullOrEmpty(Prod.cod_barra.Trim()))
                        {
                            tw.WriteString("SEM GTIN");
                        }
                        else
                        {
                            if (Aux.IsValidEAN(Prod.cod_barra)) tw.WriteString(Prod.cod_barra); else tw.WriteString("SEM GTIN");
                        }
                        tw.WriteEndElement();

                        tw.WriteStartElement("xProd");
                        // The first item of an NFC-e in homologation (tpamb 2) carries the fixed
                        // homologation text as its description; other items and production
                        // invoices use the cleaned product description.
                        if (dc.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe && cont == 1 && dc.tpamb == 2)
                        {
                            tw.WriteString("NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL");
                        }
                        else
                        {
                            tw.WriteString(Aux.RemoveCaracterEspecial(Prod.descricao));
                        }

                        tw.WriteEndElement();

                        tw.WriteStartElement("NCM");
                        tw.WriteString(Prod.ncm);
                        tw.WriteEndElement();

                        // indEscala is written only inside a non-empty CEST, but CNPJFab depends
                        // on ind_escala alone: a value of N always adds the manufacturer CNPJ.
                        if (!Prod.cest.Equals(""))
                        {
                            tw.WriteStartElement("CEST");
                            tw.WriteString(Prod.cest.ToString());
                            tw.WriteEndElement();

                            if (!string.IsNullOrEmpty(Prod.ind_escala))
                            {
                                tw.WriteStartElement("indEscala");
                                tw.WriteString(Prod.ind_escala.ToString());
                                tw.WriteEndElement();
                            }
                        }

                        if (Prod.ind_escala.Equals("N"))
                        {
                            tw.WriteStartElement("CNPJFab");
                            tw.WriteString(Aux.SemFormatacao(Prod.cnpj_fab));
                            tw.WriteEndElement();
                        }

                        tw.WriteStartElement("CFOP");
                        tw.WriteString(Prod.cfop_nfe.ToString());
                        tw.WriteEndElement();

                        tw.WriteStartElement("uCom");
                        tw.WriteString(Prod.unid);
                        tw.WriteEndElement();

                        // Quantities and unit prices are sent with 4 places, item totals with 2.
                        tw.WriteStartElement("qCom");
                        tw.WriteString(Aux.TruncarDStr(Prod.qtd, 4));
                        tw.WriteEndElement();

                        tw.WriteStartElement("vUnCom");
                        tw.WriteString(Aux.TruncarDStr(Prod.val_unit, 4));
                        tw.WriteEndElement();

                        /* Valor do Produto */
                        tw.WriteStartElement("vProd");
                        tw.WriteString(Aux.TruncarDStr(Prod.valor_total, 2));
                        tw.WriteEndElement();

                        tw.WriteStartElement("cEANTrib");
                        if (string.IsNullOrEmpty(Prod.ean_trib.Trim()))
                        {
                            tw.WriteString("SEM GTIN");
                        }
                        else
                        {
                            if (Aux.IsValidEAN(Prod.ean_trib)) tw.WriteString(Prod.ean_trib); else tw.WriteString("SEM GTIN");
                        }
                        tw.WriteEndElement();

                        tw.WriteStartElement("uTrib");
                        tw.WriteString(Prod.unid_trib);
                        tw.WriteEndElement();

                        tw.WriteStartElement("qTrib");
                        tw.WriteString(Aux.TruncarDStr(Prod.qtd_trib, 4));
                        tw.WriteEndElement();

                        tw.WriteStartElement("vUnTrib");
                        // vUnTrib reuses val_unit, the commercial unit price, so the taxable unit
                        // price equals it even when unid_trib or qtd_trib differ from the
                        // commercial unit and quantity.
                        tw.WriteString(Aux.TruncarDStr(Prod.val_unit, 4));
                        tw.WriteEndElement();

                        // Freight, insurance, discount and other charges are each written only
                        // when greater than zero, so a zero value leaves its element out.
                        if (!Prod.vfrete.Equals("") && Prod.vfrete > 0)
                        {
                            tw.WriteStartElement("vFrete");
                            tw.WriteString(Aux.TruncarDStr(Prod.vfrete, 2));
                            tw.WriteEndElement();
                        }
                        if (!Prod.vseg.Equals("") && Prod.vseg > 0)
                        {
                            tw.WriteStartElement("vSeg");
                            tw.WriteString(Aux.TruncarDStr(Prod.vseg, 2));
                            tw.WriteEndElement();
                        }
                        if (!Prod.vdesc.Equals("") && Prod.vdesc > 0)
                        {
                            tw.WriteStartElement("vDesc");
                            tw.WriteString(Aux.TruncarDStr(Prod.vdesc, 2));
                            tw.WriteEndElement();
                        }
                        if (!Prod.voutro.Equals("") && Prod.voutro > 0)
                        {
                            tw.WriteStartElement("vOutro");
                            tw.WriteString(Aux.TruncarDStr(Prod.voutro, 2));
                            tw.WriteEndElement();
                        }

                        tw.WriteStartElement("indTot");
                        tw.WriteString(Prod.indtot.ToString());
                        tw.WriteEndElement();

                        // xPed, nItemPed and nFCI are optional and written only when present:
                        // non-empty text, or an item number above zero.
                        if (!Prod.xped.Equals(""))
                        {
                            tw.WriteStartElement("xPed");
                            tw.WriteString(Prod.xped);
                            tw.WriteEndElement();
                        }

                        /* Item do pedido de compra */
                        if (Prod.nitem_ped > 0)
                        {
                            tw.WriteStartElement("nItemPed");
                            tw.WriteString(Prod.nitem_ped.ToString());
                            tw.WriteEndElement();
                        }

                        if (!Prod.nfci.Equals(""))
                        {

                            tw.WriteStartElement("nFCI");
                            tw.WriteString(Prod.nfci);
                            tw.WriteEndElement();
                        }

                        tw.WriteEndElement(); /* Fim prod  */

                        // The imposto group holds vTotTrib, ICMS, optional IPI, PIS, COFINS and,
                        // for interstate consumer sales, ICMSUFDest, in that order.
                        tw.WriteStartElement("imposto");

                        /* Valores aproximados de tributos federais, estaduais e municipais */
                        tw.WriteStartElement("vTotTrib");
                        tw.WriteString(Aux.TruncarDStr(Prod.valor_total_trib, 2));
                        tw.WriteEndElement();
                        /* Fim */

                        tw.WriteStartElement("ICMS");

                        // For the normal regime the CST picks the ICMSxx subgroup name; a CST
                        // outside this switch opens no subgroup.
                        if (dc.emi_crt == (int)Enumeradores.ClassEnum.CRT.Regime_Normal)
                        {
                            switch (Prod.icms_cst)
                            {
                                case "00":
                                    tw.WriteStartElement("ICMS00");
                                    break;
                                case "10":
                                    tw.WriteStartElement("ICMS10");
                                    break;
                                case "20":
                                    tw.WriteStartElement("ICMS20");
                                    break;
                                case "30":
                                    tw.WriteStartElement("ICMS30");
                                    break;
                                case "40":
                                    tw.WriteStartElement("ICMS40");
                                    break;
                                case "41":
                                    tw.WriteStartElement("ICMS41");
                                    break;
                                case "50":
                                    tw.WriteStartElement("ICMS50");
                                    break;
                                case "51":
                                    tw.WriteStartElement("ICMS51");
                                    break;
                                case "60":
                                    tw.WriteStartElement("ICMS60");
                                    break;
                                case "70":
                                    tw.WriteStartElement("ICMS70");
                                    break;
                                case "90":
                                    tw.WriteStartElement("ICMS90");
                                    break;
                            }

                            /* Origem 0-Nacional, exceto a informada nos codigos 3,4,5,8; 1-Estrangeira - importacao direta; 2-Estrangeira - adquirida no mercado interno; 3-
                                Nacional, mercadoria ou bem com conteudo de importacao superior a 40% e inferior a 70% 
                            4-Nacional, cuja producao tenha sido feita em conformidade com os processos produtivos basicos de que tratam as legislacoes citada nos Ajustes; 
                            5-Nacional, mercadoria ou bem com conteudo de importacao inferior ou igual a 40%; 6-Estrangeira - Importacao direta, sem similar nacional,
                                    constante lista CAMEX; 7-Estrangeira - Adquirida no mercado interno, sem similar nacional, constante lista CAMEX;
                                    8-Nacional, mercadoria ou bem com conteudo de importacao superior a 70% */
                            tw.WriteStartElement("orig");
                            tw.WriteString(Prod.orig.ToString());
                            tw.WriteEndElement();

                            tw.WriteStartElement("CST");
                            tw.WriteString(Prod.icms_cst);
                            tw.WriteEndElement();

                            // modBC is written for every CST except 60, then the fields that
                            // belong to each CST follow.
                            if (!Prod.icms_cst.Equals("60"))
                            {
                                tw.WriteStartElement("modBC");
                                tw.WriteString(Prod.modbc.ToString());
                                tw.WriteEndElement();
                            }

                            // CST 00 carries base, rate and value; rates use 4 places and amounts
                            // 2.
                            if (Prod.icms_cst.Equals("00"))
                            {
                                /* Aliquota Base de Calculo */
                                tw.WriteStartElement("vBC");
                                tw.WriteString(Aux.TruncarDStr(Prod.vbc, 2));
                                tw.WriteEndElement();

                                /* Aliquota do icms */
                                tw.WriteStartElement("pICMS");
                                tw.WriteString(Aux.TruncarDStr(Prod.picms, 4));
                                tw.WriteEndElement();

                                /* Valor do icms */
                                tw.WriteStartElement("vICMS");
                                tw.WriteString(Aux.TruncarDStr(Prod.vicms, 2));
                                tw.WriteEndElement();
                            }

                            // CST 10 adds the tax-substitution fields modBCST, vBCST, pICMSST and
                            // vICMSST after the same own-ICMS fields as CST 00.
                            if (Prod.icms_cst.Equals("10"))
                            {
                                /* Aliquota Base de Calculo */
                                tw.WriteStartElement("vBC");
                                tw.WriteString(Aux.TruncarDStr(Prod.vbc, 2));
                                tw.WriteEndElement();

                                /* Aliquota do icms */
                                tw.WriteStartElement("pICMS");
                                tw.WriteString(Aux.TruncarDStr(Prod.picms, 4));
                                tw.WriteEndElement();

                                /* Valor do icms */
                                tw.WriteStartElement("vICMS");
                                tw.WriteString(Aux.TruncarDStr(Prod.vicms, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("modBCST");
                                tw.WriteString(Prod.modbcst.ToString());
                                tw.WriteEndElement();

                                tw.WriteStartElement("vBCST");
                                tw.WriteString(Aux.TruncarDStr(Prod.vbcst, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("pICMSST");
                                tw.WriteString(Aux.TruncarDStr(Prod.picmsst, 4));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vICMSST");
                                tw.WriteString(Aux.TruncarDStr(Prod.vicmsst, 2));
                                tw.WriteEndElement();

                            }

                            // CST 20 starts with the base reduction percentage, then base, rate
                            // and value.
                            if (Prod.icms_cst.Equals("20"))
                            {

                                /* Informe quando a reducao de base de calculo estiver descrita em lei */
                                tw.WriteStartElement("pRedBC");
                                tw.WriteString(Aux.TruncarDStr(Prod.predbc, 4));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vBC");
                                tw.WriteString(Aux.TruncarDStr(Prod.vbc, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("pICMS");
                                tw.WriteString(Aux.TruncarDStr(Prod.picms, 4));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vICMS");
                                tw.WriteString(Aux.TruncarDStr(Prod.vicms, 2));
                                tw.WriteEndElement();
                            }

                            // CST 60 reports ST already withheld: base, rate and value, plus the
                            // FCP ST trio only when icms_pfcpstret is non-zero.
                            if (Prod.icms_cst.Equals("60"))
                            {

                                tw.WriteStartElement("vBCSTRet");
                                tw.WriteString(Aux.TruncarDStr(Prod.icms_vbcstret, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("pST");
                                tw.WriteString(Aux.TruncarDStr(Prod.icms_pst, 4));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vICMSSTRet");
                                tw.WriteString(Aux.TruncarDStr(Prod.icms_vicmsstret, 2));
                                tw.WriteEndElement();

                                if (Prod.icms_pfcpstret != 0)
                                {

                                    tw.WriteStartElement("vBCFCPSTRet");
                                    tw.WriteString(Aux.TruncarDStr(Prod.icms_vbcfcpstret, 2));
                                    tw.WriteEndElement();

                                    tw.WriteStartElement("pFCPSTRet");
                                    tw.WriteString(Aux.TruncarDStr(Prod.icms_pfcpstret, 4));
                                    tw.WriteEndElement();

                                    tw.WriteStartElement("vFCPSTRet");
                                    tw.WriteString(Aux.TruncarDStr(Prod.icms_vfcpst, 2));
                                    tw.WriteEndElement();
                                }

                                // The effective-ICMS fields are added only when the header's
                                // ind_final is non-zero.
                                if (ind_final != 0)
                                {
                                    /* Destinar apenas para venda consumidor final */
                                    tw.WriteStartElement("pRedBCEfet");
                                    tw.WriteString(Aux.TruncarDStr(Prod.icms_predbcefet, 4));
                                    tw.WriteEndElement();

                                    tw.WriteStartElement("vBCEfet");
                                    tw.WriteString(Aux.TruncarDStr(Prod.icms_vbcefet, 2));
                                    tw.WriteEndElement();

                                    tw.WriteStartElement("pICMSEfet");
                                    tw.WriteString(Aux.TruncarDStr(Prod.icms_picmsefet, 4));
                                    tw.WriteEndElement();

                                    tw.WriteStartElement("vICMSEfet");
                                    tw.WriteString(Aux.TruncarDStr(Prod.icms_vicmsefet, 2));
                                    tw.WriteEndElement();
                                }
                            }

                            // CST 70 combines reduced own ICMS with tax substitution, including
                            // pRedBCST.
                            if (Prod.icms_cst.Equals("70"))
                            {
                                tw.WriteStartElement("pRedBC");
                                tw.WriteString(Aux.TruncarDStr(Prod.predbc, 4));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vBC");
                                tw.WriteString(Aux.TruncarDStr(Prod.vbc, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("pICMS");
                                tw.WriteString(Aux.TruncarDStr(Prod.picms, 4));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vICMS");
                                tw.WriteString(Aux.TruncarDStr(Prod.vicms, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("modBCST");
                                tw.WriteString(Prod.modbcst.ToString());
                                tw.WriteEndElement();

                                tw.WriteStartElement("pRedBCST");
                                tw.WriteString(Aux.TruncarDStr(Prod.predbcst, 4));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vBCST");
                                tw.WriteString(Aux.TruncarDStr(Prod.vbcst, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("pICMSST");
                                tw.WriteString(Aux.TruncarDStr(Prod.picmsst, 4));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vICMSST");
                                tw.WriteString(Aux.TruncarDStr(Prod.vicmsst, 2));
                                tw.WriteEndElement();
                            }

                            // Closes the ICMSxx subgroup opened by the normal-regime switch.
                            tw.WriteEndElement();
                        } /* Regime Tributário Normal */

                        /*Para Regime Simples Nacional */
                        if (dc.emi_crt.Equals(3) == false)
                        {
                            // This branch runs for any emi_crt other than 3. Two-digit CSTs and
                            // three-digit CSOSNs share one switch: 103, 300 and 400 reuse
                            // ICMSSN102 and 203 reuses ICMSSN202, while the stored code itself is
                            // still written below.
                            switch (Prod.icms_cst)
                            {
                                case "00":
                                    tw.WriteStartElement("ICMS00");
                                    break;
                                case "01":
                                    tw.WriteStartElement("ICMS01");
                                    break;
                                case "10":
                                    tw.WriteStartElement("ICMS10");
                                    break;
                                case "41":
                                    tw.WriteStartElement("ICMS41");
                                    break;
                                case "60":
                                    tw.WriteStartElement("ICMS60");
                                    break;
                                case "90":
                                    tw.WriteStartElement("ICMS90");
                                    break;
                                case "101":
                                    tw.WriteStartElement("ICMSSN101");
                                    break;
                                case "102":
                                    tw.WriteStartElement("ICMSSN102");
                                    break;
                                case "103":
                                    tw.WriteStartElement("ICMSSN102"); /* mesmo codigo da acima */
                                    break;
                                case "201":
                                    tw.WriteStartElement("ICMSSN201");
                                    break;
                                case "202":
                                    tw.WriteStartElement("ICMSSN202");
                                    break;
                                case "203":
                                    tw.WriteStartElement("ICMSSN202"); /* mesmo codigo da acima */
                                    break;
                                case "300":
                                    tw.WriteStartElement("ICMSSN102"); /* mesmo codigo da ICMSSN102 */
                                    break;
                                case "400":
                                    tw.WriteStartElement("ICMSSN102"); /* mesmo codigo da ICMSSN102 */
                                    break;
                                case "500":
                                    tw.WriteStartElement("ICMSSN500");
                                    break;
                                case "900":
                                    tw.WriteStartElement("ICMSSN900");
                                    break;

                            }

                            tw.WriteStartElement("orig");
                            tw.WriteString(Prod.orig.ToString());
                            tw.WriteEndElement();

                            // The element name follows the code: the two-digit codes listed go
                            // under CST, every other code under CSOSN.
                            if (Prod.icms_cst.Equals("00") || Prod.icms_cst.Equals("01") || Prod.icms_cst.Equals("10") || Prod.icms_cst.Equals("41") || Prod.icms_cst.Equals("60") || Prod.icms_cst.Equals("90"))
                            {
                                tw.WriteStartElement("CST");
                            }
                            else
                            {
                                tw.WriteStartElement("CSOSN");
                            }

                            tw.WriteString(Prod.icms_cst);
                            tw.WriteEndElement();

                            // CSOSN 101 carries only the credit pair pCredSN and vCredICMSSN.
                            if (Prod.icms_cst.Equals("101"))
                            {
                                tw.WriteStartElement("pCredSN");
                                tw.WriteString(Aux.TruncarDStr(Prod.pcredsn, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vCredICMSSN");
                                tw.WriteString(Aux.TruncarDStr(Prod.vcredicmssn, 2));
                                tw.WriteEndElement();
                            }

                            // CSOSN 201 and CST 10 share the ST fields plus the credit pair;
                            // pMVAST and pRedBCST are left out when zero.
                            if (Prod.icms_cst.Equals("201") || Prod.icms_cst.Equals("10"))
                            {

                                tw.WriteStartElement("modBCST");
                                tw.WriteString(Prod.modbcst.ToString());
                                tw.WriteEndElement();

                                if (Prod.pmvast > 0)
                                {
                                    tw.WriteStartElement("pMVAST");
                                    tw.WriteString(Aux.TruncarDStr(Prod.pmvast, 4));
                                    tw.WriteEndElement();
                                }

                                if (Prod.predbcst > 0)
                                {
                                    tw.WriteStartElement("pRedBCST");
                                    tw.WriteString(Aux.TruncarDStr(Prod.predbcst, 4));
                                    tw.WriteEndElement();
                                }

                                tw.WriteStartElement("vBCST");
                                tw.WriteString(Aux.TruncarDStr(Prod.vbcst, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("pICMSST");
                                tw.WriteString(Aux.TruncarDStr(Prod.picmsst, 4));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vICMSST");
                                tw.WriteString(Aux.TruncarDStr(Prod.vicmsst, 2));
                                tw.WriteEndElement();

                                /* Aliquota de aproveitamento do credito de calculo */
                                tw.WriteStartElement("pCredSN");
                                tw.WriteString(Aux.TruncarDStr(Prod.pcredsn, 2));
                                tw.WriteEndElement();

                                /* Credito de aproveitamento de ICMS */
                                tw.WriteStartElement("vCredICMSSN");
                                tw.WriteString(Aux.TruncarDStr(Prod.vcredicmssn, 2));
                                tw.WriteEndElement();
                            }

                            // CSOSN 202 and 203 write the ST fields without the credit pair; here
                            // pMVAST uses 2 places where the 201 branch uses 4.
                            if ((Prod.icms_cst.Equals("202")) || (Prod.icms_cst.Equals("203")))
                            {
                                tw.WriteStartElement("modBCST");
                                tw.WriteString(Prod.modbcst.ToString());
                                tw.WriteEndElement();

                                if (Prod.pmvast > 0)
                                {
                                    tw.WriteStartElement("pMVAST");
                                    tw.WriteString(Aux.TruncarDStr(Prod.pmvast, 2));
                                    tw.WriteEndElement();
                                }

                                if (Prod.predbcst > 0)
                                {
                                    tw.WriteStartElement("pRedBCST");
                                    tw.WriteString(Aux.TruncarDStr(Prod.predbcst, 4));
                                    tw.WriteEndElement();
                                }

                                tw.WriteStartElement("vBCST");
                                tw.WriteString(Aux.TruncarDStr(Prod.vbcst, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("pICMSST");
                                tw.WriteString(Aux.TruncarDStr(Prod.picmsst, 4));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vICMSST");
                                tw.WriteString(Aux.TruncarDStr(Prod.vicmsst, 2));
                                tw.WriteEndElement();
                            } /* Regime Simples Nacional */

                            // CSOSN 500 and CST 60 report ST already withheld with base, rate and
                            // value.
                            if (Prod.icms_cst.Equals("500") || Prod.icms_cst.Equals("60"))
                            {

                                tw.WriteStartElement("vBCSTRet");
                                tw.WriteString(Aux.TruncarDStr(Prod.icms_vbcstret, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("pST");
                                tw.WriteString(Aux.TruncarDStr(Prod.icms_pst, 2));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vICMSSTRet");
                                tw.WriteString(Aux.TruncarDStr(Prod.icms_vicmsstret, 2));
                                tw.WriteEndElement();
                            }

                            // CSOSN 900 and CST 90 always write modBC, vBC, pICMS and vICMS, with
                            // zero when the stored value is not positive; pRedBC is optional. The
                            // ST and credit fields appear only when modbcst is above zero, again
                            // with zeros for missing values.
                            if (Prod.icms_cst.Equals("900") || Prod.icms_cst.Equals("90"))
                            {
                                tw.WriteStartElement("modBC");
                                tw.WriteString(Prod.modbc.ToString());
                                tw.WriteEndElement();

                                if (Prod.vbc > 0)
                                {
                                    tw.WriteStartElement("vBC");
                                    tw.WriteString(Aux.TruncarDStr(Prod.vbc, 2));
                                    tw.WriteEndElement();
                                }
                                else
                                {
                                    tw.WriteStartElement("vBC");
                                    tw.WriteString(Aux.TruncarDStr(0, 2));
                                    tw.WriteEndElement();
                                }

                                if (Prod.predbc > 0)
                                {
                                    tw.WriteStartElement("pRedBC");
                                    tw.WriteString(Aux.TruncarDStr(Prod.predbc, 4));
                                    tw.WriteEndElement();
                                }

                                if (Prod.picms > 0)
                                {
                                    tw.WriteStartElement("pICMS");
                                    tw.WriteString(Aux.TruncarDStr(Prod.picms, 4));
                                    tw.WriteEndElement();
                                }
                                else
                                {
                                    tw.WriteStartElement("pICMS");
                                    tw.WriteString(Aux.TruncarDStr(0, 2));
                                    tw.WriteEndElement();
                                }

                                if (Prod.vicms > 0)
                                {
                                    tw.WriteStartElement("vICMS");
                                    tw.WriteString(Aux.TruncarDStr(Prod.vicms, 2));
                                    tw.WriteEndElement();
                                }
                                else
                                {
                                    tw.WriteStartElement("vICMS");
                                    tw.WriteString(Aux.TruncarDStr(0, 2));
                                    tw.WriteEndElement();
                                }

                                if (Prod.modbcst > 0)
                                {
                                    tw.WriteStartElement("modBCST");
                                    tw.WriteString(Prod.modbcst.ToString());
                                    tw.WriteEndElement();

                                    if (Prod.pmvast > 0)
                                    {
                                        tw.WriteStartElement("pMVAST");
                                        tw.WriteString(Aux.TruncarDStr(Prod.pmvast, 2));
                                        tw.WriteEndElement();
                                    }


                                    if (Prod.vbcst > 0)
                                    {
                                        tw.WriteStartElement("vBCST");
                                        tw.WriteString(Aux.TruncarDStr(Prod.vbcst, 2));
                                        tw.WriteEndElement();
                                    }
                                    else
                                    {
                                        tw.WriteStartElement("vBCST");
                                        tw.WriteString(Aux.TruncarDStr(0, 2));
                                        tw.WriteEndElement();
                                    }


                                    if (Prod.picmsst > 0)
                                    {
                                        tw.WriteStartElement("pICMSST");
                                        tw.WriteString(Aux.TruncarDStr(Prod.picmsst, 4));
                                        tw.WriteEndElement();
                                    }
                                    else
                                    {
                                        tw.WriteStartElement("pICMSST");
                                        tw.WriteString(Aux.TruncarDStr(0, 2));
                                        tw.WriteEndElement();
                                    }

                                    if (Prod.vicmsst > 0)
                                    {
                                        tw.WriteStartElement("vICMSST");
                                        tw.WriteString(Aux.TruncarDStr(Prod.vicmsst, 2));
                                        tw.WriteEndElement();
                                    }
                                    else
                                    {
                                        tw.WriteStartElement("vICMSST");
                                        tw.WriteString(Aux.TruncarDStr(0, 2));
                                        tw.WriteEndElement();
                                    }

                                    if (Prod.pcredsn > 0)
                                    {
                                        tw.WriteStartElement("pCredSN");
                                        tw.WriteString(Aux.TruncarDStr(Prod.pcredsn, 2));
                                        tw.WriteEndElement();
                                    }
                                    else
                                    {
                                        tw.WriteStartElement("pCredSN");
                                        tw.WriteString(Aux.TruncarDStr(0, 2));
                                        tw.WriteEndElement();
                                    }

                                    if (Prod.vcredicmssn > 0)
                                    {
                                        tw.WriteStartElement("vCredICMSSN");
                                        tw.WriteString(Aux.TruncarDStr(Prod.vcredicmssn, 2));
                                        tw.WriteEndElement();
                                    }
                                    else
                                    {
                                        tw.WriteStartElement("vCredICMSSN");
                                        tw.WriteString(Aux.TruncarDStr(0, 2));
                                        tw.WriteEndElement();
                                    }
                                }

                            }

                            // Closes the subgroup opened by the Simples switch.
                            tw.WriteEndElement();
                        }

                        tw.WriteEndElement(); /* Fim ICMS */

                        /* Deve ser informado apenas para produtos sujeitos ao IPI, o não tributado deve informar */
                        if (dc.emi_crt == (int)Enumeradores.ClassEnum.CRT.Regime_Normal)
                        {
                            // IPI is emitted only for normal-regime emitters on a model other than
                            // NFC-e. CST 51 or 53 produces IPINT with just the CST, 50 or 99
                            // produces IPITrib with base, rate and value, and any other CST leaves
                            // IPI holding cEnq alone.
                            if (Modelo != (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
                            {
                                tw.WriteStartElement("IPI");

                                /* Código de enquadramento do IPI
                                 * 999 - Outros codigos exceto a 301, 302, 303, 304, 305, 309, 999 e Tabela Obs
                                 * 301 - Perfumarias ou Cosmeticos
                                 * 302 - Materias primas
                                 * 303 - Embalagens
                                 * 304 - Acondicionamento
                                 * 305 - Fogos de Artificio
                                 * 309 - Amenidades */
                                tw.WriteStartElement("cEnq");
                                tw.WriteString(Prod.cenq);
                                tw.WriteEndElement();

                                if (Prod.ipi_cst.Equals("51") || Prod.ipi_cst.Equals("53"))
                                {

                                    tw.WriteStartElement("IPINT");
                                    tw.WriteStartElement("CST");
                                    tw.WriteString(Prod.ipi_cst);
                                    tw.WriteEndElement();
                                    tw.WriteEndElement();
                                }
                                else if (Prod.ipi_cst.Equals("50") || Prod.ipi_cst.Equals("99"))
                                {
                                    tw.WriteStartElement("IPITrib");

                                    tw.WriteStartElement("CST");
                                    tw.WriteString(Prod.ipi_cst);
                                    tw.WriteEndElement();

                                    tw.WriteStartElement("vBC");
                                    tw.WriteString(Aux.TruncarDStr(Prod.ipi_bc, 2));
                                    tw.WriteEndElement();

                                    tw.WriteStartElement("pIPI");

                                    // pIPI is formatted with two decimals and passed through
                                    // ReplaceVirgula; a result of exactly "0" is widened to
                                    // "0.00".
                                    string valor = Aux.ReplaceVirgula(String.Format("{0:0.00}", Prod.ipi_pipi));

                                    if (valor.Equals("0"))
                                    {
                                        valor = "0.00";
                                    }

                                    tw.WriteString(valor);
                                    tw.WriteEndElement();

                                    tw.WriteStartElement("vIPI");

                                    tw.WriteString(Aux.TruncarDStr(Prod.ipi_vipi, 2));

                                    tw.WriteEndElement();

                                    tw.WriteEndElement();
                                }
                                tw.WriteEndElement();
                            }
                        }

                        /* PIS por produto */
                        tw.WriteStartElement("PIS");

                        // CST 01 and 02 open PISAliq, and numeric CST 49 or above opens PISOutr.
                        // The values and the closing tag below are written only for 01, 02 and 49
                        // or above.
                        if (Prod.pis_cst.Equals("01") || Prod.pis_cst.Equals("02"))
                        {
                            tw.WriteStartElement("PISAliq");
                        }
                        else if (Aux.StringToInt(Prod.pis_cst) >= 49)
                        {
                            tw.WriteStartElement("PISOutr");
                        }

                        // The value block is shared by PISAliq and PISOutr, and its final
                        // end-element closes whichever of the two was opened above.
                        if (Prod.pis_cst.Equals("01") || Prod.pis_cst.Equals("02") || Aux.StringToInt(Prod.pis_cst) >= 49)
                        {
                            tw.WriteStartElement("CST");
                            tw.WriteString(Prod.pis_cst);
                            tw.WriteEndElement();

                            tw.WriteStartElement("vBC");
                            tw.WriteString(Aux.TruncarDStr(Prod.pis_vbc, 2));
                            tw.WriteEndElement();

                            tw.WriteStartElement("pPIS");

                            tw.WriteString(Aux.TruncarDStr(Prod.pis_ppis, 2));
                            tw.WriteEndElement();

                            tw.WriteStartElement("vPIS");
                            tw.WriteString(Aux.TruncarDStr(Prod.pis_vpis, 2));
                            tw.WriteEndElement();

                            tw.WriteEndElement();
                        }


                        // CST 03 yields an empty PISQtde. Codes 04 to 09 yield PISNT with
                        // just the CST.
                        if (Prod.pis_cst.Equals("03"))
                        {
                            tw.WriteStartElement("PISQtde");
                            tw.WriteEndElement();
                        }
                        else if (Aux.StringToInt(Prod.pis_cst) >= 4 && Aux.StringToInt(Prod.pis_cst) <= 9)
                        {
                            tw.WriteStartElement("PISNT");
                            tw.WriteStartElement("CST");
                            tw.WriteString(Prod.pis_cst);
                            tw.WriteEndElement();
                            tw.WriteEndElement();
                        }
                        tw.WriteEndElement();

                        // COFINS mirrors the PIS rules with COFINS tag names: 01 and 02 open
                        // COFINSAliq, 49 or above COFINSOutr, both sharing the value block, 03
                        // gives an empty COFINSQtde and 04 to 09 give COFINSNT.
                        tw.WriteStartElement("COFINS");

                        if (Prod.cofins_cst.Equals("01") || Prod.cofins_cst.Equals("02"))
                        {
                            tw.WriteStartElement("COFINSAliq");
                        }
                        else if (Aux.StringToInt(Prod.cofins_cst) >= 49)
                        {
                            tw.WriteStartElement("COFINSOutr");
                        }

                        if (Prod.cofins_cst.Equals("01") || Prod.cofins_cst.Equals("02") || Aux.StringToInt(Prod.cofins_cst) >= 49)
                        {
                            tw.WriteStartElement("CST");
                            tw.WriteString(Prod.cofins_cst);
                            tw.WriteEndElement();

                            tw.WriteStartElement("vBC");
                            tw.WriteString(Aux.TruncarDStr(Prod.cofins_vbc, 2));
                            tw.WriteEndElement();

                            tw.WriteStartElement("pCOFINS");
                            tw.WriteString(Aux.TruncarDStr(Prod.cofins_pcofins, 2));
                            tw.WriteEndElement();

                            tw.WriteStartElement("vCOFINS");
                            tw.WriteString(Aux.TruncarDStr(Prod.cofins_vcofins, 2));
                            tw.WriteEndElement();

                            tw.WriteEndElement();
                        }

                        if (Prod.cofins_cst.Equals("03"))
                        {
                            tw.WriteStartElement("COFINSQtde");
                            tw.WriteEndElement();
                        }

                        else if (Aux.StringToInt(Prod.cofins_cst) >= 4 && Aux.StringToInt(Prod.cofins_cst) <= 9)
                        {
                            tw.WriteStartElement("COFINSNT");
                            tw.WriteStartElement("CST");
                            tw.WriteString(Prod.cofins_cst);
                            tw.WriteEndElement();
                            tw.WriteEndElement();
                        }
                        tw.WriteEndElement();

                        // ICMSUFDest is added when id_dest is 2, ind_final is 1 and ind_ie_dest is
                        // 9; the same three conditions add its totals to ICMSTot.
                        if (dc.id_dest == 2 && dc.ind_final == 1 && dc.ind_ie_dest == 9)
                        {
                            tw.WriteStartElement("ICMSUFDest");
                            /* BC do ICMS na UF de destino - Antecipado para venda interestadual para consumidor final */
                            tw.WriteStartElement("vBCUFDest");
                            tw.WriteString(Aux.TruncarDStr(Prod.vbc_uf_dest, 2));
                            tw.WriteEndElement();

                            /* Valor da BC FCP na UF de destino */
                            tw.WriteStartElement("vBCFCPUFDest");
                            tw.WriteString(Aux.TruncarDStr(Prod.vbc_fcpuf_dest, 2));
                            tw.WriteEndElement();

                            /* Percentual do ICMS relativo ao Fundo de Combate à Pobreza */
                            tw.WriteStartElement("pFCPUFDest");
                            tw.WriteString(Aux.TruncarDStr(Prod.pfcp_uf_dest, 2));
                            tw.WriteEndElement();

                            /* Alíquota interna da UF do Destinatário */
                            tw.WriteStartElement("pICMSUFDest");
                            tw.WriteString(Aux.TruncarDStr(Prod.picms_uf_dest, 2));
                            tw.WriteEndElement();

                            /* Alíquota interestadual das UF envolvidas */
                            tw.WriteStartElement("pICMSInter");
                            tw.WriteString(Aux.TruncarDStr(Prod.picms_inter, 2));
                            tw.WriteEndElement();

                            /* Percentual provisório de partilha do ICMS Interestadual */
                            tw.WriteStartElement("pICMSInterPart");
                            tw.WriteString(Aux.TruncarDStr(Prod.picms_inter_part, 2));
                            tw.WriteEndElement();

                            /* Valor do ICMS relativo ao Fundo de combate a pobreza (FCP) da UF de Destino */
                            tw.WriteStartElement("vFCPUFDest");
                            tw.WriteString(Aux.TruncarDStr(Prod.vfcp_uf_dest, 2));
                            tw.WriteEndElement();

                            /* Valor do ICMS interestadual para a UF destino */
                            tw.WriteStartElement("vICMSUFDest");
                            tw.WriteString(Aux.TruncarDStr(Prod.vicms_uf_dest, 2));
                            tw.WriteEndElement();

                            /* Valor do ICMS interestadual para a UF remetente */
                            tw.WriteStartElement("vICMSUFRemet");
                            tw.WriteString(Aux.TruncarDStr(Prod.vicms_uf_remet, 2));
                            tw.WriteEndElement();
                            tw.WriteEndElement();
                        }

                        // Closes imposto; impostoDevol and infAdProd follow as siblings inside
                        // det.
                        tw.WriteEndElement();

                        /* INICIO DEVOLUCAO */
                        if ((dc.emi_crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional || dc.emi_crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional_EX) && dc.fin_nfe.Equals("4") && Prod.ipi_pdevol > 0 && Prod.ipi_vipidevol > 0)
                        {
                            // impostoDevol is written only for Simples Nacional emitters (either
                            // Simples CRT) on a return invoice (fin_nfe 4) when both the return
                            // percentage and the returned IPI are positive.
                            tw.WriteStartElement("impostoDevol");
                            tw.WriteStartElement("pDevol");
                            tw.WriteString(Aux.TruncarDStr(Prod.ipi_pdevol, 2));
                            tw.WriteEndElement();
                            tw.WriteStartElement("IPI");
                            tw.WriteStartElement("vIPIDevol");

                            tw.WriteString(Aux.TruncarDStr(Prod.ipi_vipidevol, 2));

                            tw.WriteEndElement();
                            tw.WriteEndElement();
                            tw.WriteEndElement();

                        }

                        /* INFORMAÇÕES ADICIONAIS */
                        if (!Prod.inf_adprod.Equals(""))
                        {
                            // Additional item text is written as stored, without
                            // RemoveCaracterEspecial.
                            tw.WriteStartElement("infAdProd");
                            tw.WriteString(Prod.inf_adprod);
                            tw.WriteEndElement();
                        }
                        /* FIM INFORMAÇÕES ADICIONAIS */

                        cont++;

                        // Closes det after cont has been advanced for the next item.
                        tw.WriteEndElement();
                    }
                    /*Fim do For Produtos */



                    /* Informar Totais */
                    tw.WriteStartElement("total");
                    // Totals come from the header's tot_ columns rather than being summed from the
                    // items written above, except that vProd, vDesc and vNF leave out the service
                    // items when boolTotalGeral is set.
                    tw.WriteStartElement("ICMSTot");

                    tw.WriteStartElement("vBC");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vbc, 2));
                    tw.WriteEndElement();


                    tw.WriteStartElement("vICMS");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vicms, 2));
                    tw.WriteEndElement();

                    tw.WriteStartElement("vICMSDeson");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vicms_deson, 2));
                    tw.WriteEndElement();

                    if (dc.id_dest == 2 && dc.ind_final == 1 && dc.ind_ie_dest == 9)
                    {
                        tw.WriteStartElement("vFCPUFDest");
                        tw.WriteString(Aux.TruncarDStr(dc.tot_vfcp_ufdest, 2));
                        tw.WriteEndElement();

                        tw.WriteStartElement("vICMSUFDest");
                        tw.WriteString(Aux.TruncarDStr(dc.tot_vicms_ufdest, 2));
                        tw.WriteEndElement();

                        tw.WriteStartElement("vICMSUFRemet");
                        tw.WriteString(Aux.TruncarDStr(dc.tot_vicms_ufremet, 2));
                        tw.WriteEndElement();
                    }

                    /* Valor Total do FCP - Fundo de Combate a Pobreza */
                    tw.WriteStartElement("vFCP");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vfcp, 2));
                    tw.WriteEndElement();

                    /* Aliquota da Subistituicao tributaria */
                    tw.WriteStartElement("vBCST");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vbcst, 2));
                    tw.WriteEndElement();

                    tw.WriteStartElement("vST");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vst, 2));
                    tw.WriteEndElement();

                    /* Valor total do FCP retido por ST - Fundo de Combate a Pobreza */
                    tw.WriteStartElement("vFCPST");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vfcpst, 2));
                    tw.WriteEndElement();

                    tw.WriteStartElement("vFCPSTRet");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vfcpstret, 2));
                    tw.WriteEndElement();

                    /* TOTAL DOS PRODUTOS*/
                    tw.WriteStartElement("vProd");
                    // E.g. tot_vprod 130 with 30 in services gives vProd 100; without services the
                    // header value is written unchanged.
                    tw.WriteString(Aux.TruncarDStr((!boolTotalGeral) ? dc.tot_vprod : dc.tot_vprod - totalGeralVProd, 2));
                    tw.WriteEndElement();

                    /* TOTAL DO FRETE */
                    tw.WriteStartElement("vFrete");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vfrete, 2));
                    tw.WriteEndElement();

                    /* TOTAL DO SEGURO */
                    tw.WriteStartElement("vSeg");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vseg, 2));
                    tw.WriteEndElement();

                    /* TOTAL DOS DESCONTOS */
                    tw.WriteStartElement("vDesc");
                    tw.WriteString(Aux.TruncarDStr((!boolTotalGeral) ? dc.tot_vdesc : dc.tot_vdesc - totalGeraVDesc, 2));
                    tw.WriteEndElement();

                    /* TOTAL DO IMPOSTO DE IMPORTACAO */
                    tw.WriteStartElement("vII");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vii, 2));
                    tw.WriteEndElement();

                    tw.WriteStartElement("vIPI");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vipi, 2));
                    tw.WriteEndElement();

                    tw.WriteStartElement("vIPIDevol");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vipidevol, 2));
                    tw.WriteEndElement();

                    tw.WriteStartElement("vPIS");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vpis, 2));
                    tw.WriteEndElement();

                    tw.WriteStartElement("vCOFINS");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vcofins, 2));
                    tw.WriteEndElement();

                    /* Outras despesas acessorias */
                    tw.WriteStartElement("vOutro");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_voutros, 2));
                    tw.WriteEndElement();

                    /* Valor total da nota */
                    tw.WriteStartElement("vNF");
                    tw.WriteString(Aux.TruncarDStr((!boolTotalGeral) ? dc.tot_vnf : totalGeraVNF, 2));
                    tw.WriteEndElement();

                    tw.WriteStartElement("vTotTrib");
                    tw.WriteString(Aux.TruncarDStr(dc.tot_vtot_trib, 2));
                    tw.WriteEndElement();

                    tw.WriteEndElement();

                    tw.WriteEndElement(); /* Fim dos Totais */

                    /* Transporte da nota fiscal*/
                    tw.WriteStartElement("transp");
                    // modFrete 9 writes only this element; any other value adds transporta, an
                    // optional vehicle and the volumes.
                    tw.WriteStartElement("modFrete");
                    tw.WriteString(dc.transp_modfrete.ToString());
                    tw.WriteEndElement();

                    bool pessoa_Fis_Jur = false;

                    if (dc.transp_modfrete != 9)
                    {
                        tw.WriteStartElement("transporta");

                        // A carrier number longer than 14 characters is a CNPJ and enables the IE;
                        // a shorter non-empty one is written as CPF with no IE, and an empty one
                        // writes neither.
                        if (dc.transp_cnpj.Length > 14)
                        {
                            tw.WriteStartElement("CNPJ");
                            tw.WriteString(Aux.SemFormatacao(dc.transp_cnpj));
                            tw.WriteEndElement();
                            pessoa_Fis_Jur = true;
                        }
                        else
                        {

                            if (!dc.transp_cnpj.Equals(""))
                            {
                                tw.WriteStartElement("CPF");
                                tw.WriteString(Aux.SemFormatacao(dc.transp_cnpj));
                                tw.WriteEndElement();
                            }
                            pessoa_Fis_Jur = false;
                        }

                        tw.WriteStartElement("xNome");
                        tw.WriteString(dc.transp_xname);
                        tw.WriteEndElement();

                        if (pessoa_Fis_Jur == true)
                        {
                            if (!string.IsNullOrEmpty(dc.transp_ie))
                            {
                                tw.WriteStartElement("IE");
                                tw.WriteString(dc.transp_ie.Replace(".", "").Replace("-", "").Replace("/", ""));
                                tw.WriteEndElement();
                            }
                        }

                        tw.WriteStartElement("xEnder");
                        tw.WriteString(dc.transp_ender);
                        tw.WriteEndElement();

                        tw.WriteStartElement("xMun");
                        tw.WriteString(dc.transp_xmun);
                        tw.WriteEndElement();

                        tw.WriteStartElement("UF");
                        tw.WriteString(dc.transp_uf);
                        tw.WriteEndElement();

                        tw.WriteEndElement();

                        // veicTransp needs both plate and plate UF after trimming; RNTC is
                        // optional inside it.
                        if (!dc.transp_placa.Trim().Equals("") && !dc.transp_placa_uf.Trim().Equals(""))
                        {
                            tw.WriteStartElement("veicTransp");
                            tw.WriteStartElement("placa");
                            tw.WriteString(dc.transp_placa.Trim());
                            tw.WriteEndElement();

                            tw.WriteStartElement("UF");
                            tw.WriteString(dc.transp_placa_uf);
                            tw.WriteEndElement();

                            if (!dc.transp_rntc.Equals(""))
                            {
                                tw.WriteStartElement("RNTC");
                                tw.WriteString(dc.transp_rntc);
                                tw.WriteEndElement();
                            }

                            tw.WriteEndElement();
                        }

                        // Each volume row becomes a vol group; marca and nVol are optional, and
                        // weights are sent with 3 places.
                        var retorno_Volume = await sVolume.BuscaVolumes(StrCnn, dc.id);

                        if (sVolume.ListNFeVolumes != null)
                        {
                            foreach (var Vol in sVolume.ListNFeVolumes)
                            {

                                tw.WriteStartElement("vol");

                                tw.WriteStartElement("qVol");
                                tw.WriteString(Vol.qvol.ToString());
                                tw.WriteEndElement();

                                tw.WriteStartElement("esp");
                                tw.WriteString(Vol.especie);
                                tw.WriteEndElement();

                                if (!string.IsNullOrEmpty(Vol.marca))
                                {
                                    tw.WriteStartElement("marca");
                                    tw.WriteString(Vol.marca);
                                    tw.WriteEndElement();
                                }

                                if (!string.IsNullOrEmpty(Vol.num_vol))
                                {
                                    tw.WriteStartElement("nVol");
                                    tw.WriteString(Vol.num_vol);
                                    tw.WriteEndElement();
                                }

                                tw.WriteStartElement("pesoL");
                                tw.WriteString(Aux.TruncarDStr(Vol.peso_liq, 3));
                                tw.WriteEndElement();

                                tw.WriteStartElement("pesoB");
                                tw.WriteString(Aux.TruncarDStr(Vol.peso_bruto, 3));
                                tw.WriteEndElement();

                                tw.WriteEndElement();
                            }
                        }
                    }

                    tw.WriteEndElement();


                    /* Detpag - Detalhamento dos Pagamentos */
                    var retorno_Dup = await s_Duplicata.Lista_DetPag(StrCnn, id_NFE);

                    // Defaults to 90 and takes the metodo of the last detPag row, so with several
                    // rows only the final one decides whether cobr is written and which vPag the
                    // complementary branch uses.
                    string vMetodo_detPag = "90";
                    foreach (var t in s_Duplicata.List_detPag)
                    {
                        vMetodo_detPag = t.metodo;
                    }


                    /* Informacao de Cobranca de Fatura e Duplicatas */
                    if (Modelo == 55)
                    {
                        // The cobr group is written only for model 55 and only when that last
                        // payment method is not 90.
                        if (!vMetodo_detPag.Equals("90") && (!dc.fin_nfe.Equals("2") || !dc.fin_nfe.Equals("4")))
                        {
                            tw.WriteStartElement("cobr");
                            var retorno_cobr = await s_Duplicata.ListaCadTitulo(StrCnn, id_NFE, 0, 0, 0, dc.serie, dc.id_destinatario, "REC");
                            decimal valor_vOrig = 0;
                            decimal valor_vLiq = 0;

                            // Only titles whose payment method is 14, 15 or 99 count; vOrig adds
                            // the header discount back, e.g. two titles of 50 with cobr_vdesc 10
                            // give vOrig 110, vDesc 10 and vLiq 100.
                            foreach (var Cad in s_Duplicata.ListCadTitulo)
                            {
                                if (Cad.metodpag_nfe.Equals("15") || Cad.metodpag_nfe.Equals("14") || Cad.metodpag_nfe.Equals("99"))
                                {
                                    valor_vOrig = valor_vOrig + Cad.vdup;
                                    valor_vLiq = valor_vLiq + Cad.vdup;
                                }
                            }

                            tw.WriteStartElement("fat");
                            tw.WriteStartElement("nFat");
                            tw.WriteString((dc.modelo == 55) ? dc.num_nfe.ToString() : dc.num_nfce.ToString());
                            tw.WriteEndElement();

                            tw.WriteStartElement("vOrig");
                            tw.WriteString(Aux.TruncarDStr(valor_vOrig + dc.cobr_vdesc, 2));
                            tw.WriteEndElement();

                            tw.WriteStartElement("vDesc");
                            tw.WriteString(Aux.TruncarDStr(dc.cobr_vdesc, 2));
                            tw.WriteEndElement();

                            tw.WriteStartElement("vLiq");
                            tw.WriteString(Aux.TruncarDStr(valor_vLiq, 2));
                            tw.WriteEndElement();

                            tw.WriteEndElement();

                            // Installments use the same method filter and are numbered 001, 002
                            // and so on by the D3 format.
                            int parc = 0;
                            foreach (var Cad in s_Duplicata.ListCadTitulo)
                            {
                                if (Cad.metodpag_nfe.Equals("14") || Cad.metodpag_nfe.Equals("15") || Cad.metodpag_nfe.Equals("99"))
                                {
                                    parc++;
                                    tw.WriteStartElement("dup");
                                    tw.WriteStartElement("nDup");
                                    tw.WriteString(parc.ToString("D3"));
                                    tw.WriteEndElement();

                                    // The yyyy-MM-dd format already yields exactly 10 characters,
                                    // so the Substring keeps the whole date text.
                                    string dvenc = Cad.dvenc.ToString("yyyy-MM-dd").Substring(0, 10);
                                    tw.WriteStartElement("dVenc");
                                    tw.WriteString(dvenc);
                                    tw.WriteEndElement();

                                    tw.WriteStartElement("vDup");
                                    tw.WriteString(Aux.TruncarDStr(Cad.vdup, 2));
                                    tw.WriteEndElement();

                                    tw.WriteEndElement();
                                }
                            }
                            tw.WriteEndElement();
                        }
                    }

                    // The regular pag group needs at least one detPag row and is skipped for
                    // fin_nfe 2 and 4, which get their own fixed pag groups further down.
                    if (s_Duplicata.List_detPag != null && s_Duplicata.List_detPag.Count > 0 && !dc.fin_nfe.Equals("2") && !dc.fin_nfe.Equals("4"))
                    {
                        tw.WriteStartElement("pag");

                        if (!boolTotalGeral)
                        {
                            // Without service items each detPag row becomes its own detPag
                            // element: indPag is left out when stored as -1, method 15 is sent as
                            // tPag 14, and 99 adds the xPag description.
                            foreach (var det_Pag in s_Duplicata.List_detPag)
                            {
                                tw.WriteStartElement("detPag");

                                if (det_Pag.indpag != -1)
                                {
                                    tw.WriteStartElement("indPag");
                                    tw.WriteString(det_Pag.indpag.ToString());
                                    tw.WriteEndElement();
                                }

                                tw.WriteStartElement("tPag");
                                tw.WriteString(det_Pag.metodo.Equals("15") ? "14" : det_Pag.metodo);
                                tw.WriteEndElement();

                                if (det_Pag.metodo.Equals("99"))
                                {
                                    tw.WriteStartElement("xPag");
                                    tw.WriteString(det_Pag.xpag);
                                    tw.WriteEndElement();
                                }

                                tw.WriteStartElement("vPag");

                                // Model 55 sends 0 for method 90 and the row's vdup otherwise. For
                                // NFC-e, method 05 sends vdup and every other method sends
                                // pdv_vlr_recebido, the received amount that the vTroco check
                                // below also sums.
                                if (Modelo == 55) tw.WriteString(det_Pag.metodo.Equals("90") ? "0" : Aux.TruncarDStr(det_Pag.vdup, 2));
                                else if (boolTotalGeral)
                                {
                                    tw.WriteString(Aux.TruncarDStr(totalGeraVNF, 2));
                                }
                                else
                                {
                                    if (det_Pag.metodo.Equals("05"))
                                    {
                                        tw.WriteString(Aux.TruncarDStr(det_Pag.vdup, 2));
                                    }
                                    else
                                    {
                                        tw.WriteString(Aux.TruncarDStr(det_Pag.pdv_vlr_recebido, 2));
                                    }
                                }
                                tw.WriteEndElement();

                                // For NFC-e card methods 03 and 04 a card group is added;
                                // tpIntegra is 1 when any TEF row has status true and 2 otherwise,
                                // and only the integrated case adds CNPJ, tBand and cAut.
                                if (Modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe && (det_Pag.metodo.Equals("03") || det_Pag.metodo.Equals("04")))
                                {
                                    tw.WriteStartElement("card");

                                    bool tefAtivo = false;

                                    var retorno_Tef = await sDadosTef.BuscaDadosTef(SharedVariables.apps.StrConn);

                                    foreach (var tef in sDadosTef.ListDadosTef.Where(x => x.status))
                                    {
                                        tefAtivo = true;
                                    }

                                    tw.WriteStartElement("tpIntegra");
                                    tw.WriteString(!tefAtivo ? "2" : "1");
                                    tw.WriteEndElement();

                                    if (tefAtivo)
                                    {
                                        tw.WriteStartElement("CNPJ");
                                        tw.WriteString("xxxxxxxxxxxxxxx");
                                        tw.WriteEndElement();

                                        tw.WriteStartElement("tBand");
                                        tw.WriteString("xxxxxxxxxxxxxxx");
                                        tw.WriteEndElement();

                                        tw.WriteStartElement("cAut");
                                        tw.WriteString("xxxxxxxxxxxxxxx");
                                        tw.WriteEndElement();
                                    }

                                    tw.WriteEndElement();
                                }

                                tw.WriteEndElement();
                            }
                        }
                        else
                        {
                            // With service items the whole payment is collapsed into one detPag
                            // whose vPag is the service-free total totalGeraVNF.
                            string Indpag_Metodo = "01";
                            tw.WriteStartElement("detPag");

                            int Count_DetPag = s_Duplicata.List_detPag.Count();

                            // With several rows the methods are folded into flags: 01 and unknown
                            // codes count as cash, 03 and 05 as deferred, 04 as card. indPag is 0
                            // if cash or card is present, else 1; tPag prefers 01, then 03, then
                            // 04. Example: rows 03 and 04 give indPag 0 and tPag 03.
                            if (Count_DetPag > 1)
                            {
                                Boolean dinheiro = false;
                                Boolean Cartao = false;
                                Boolean Prazo = false;

                                foreach (var emp in s_Duplicata.List_detPag)
                                {
                                    string metodo = emp.metodo;
                                    switch (metodo)
                                    {
                                        case "01":
                                            dinheiro = true;
                                            break;
                                        case "03":
                                            Prazo = true;
                                            break;
                                        case "04":
                                            Cartao = true;
                                            break;
                                        case "05":
                                            Prazo = true;
                                            break;
                                        default:
                                            dinheiro = true;
                                            break;
                                    }
                                }

                                int GrupoPag = 0;

                                if (dinheiro || Cartao) GrupoPag = 0;
                                else if (Prazo) GrupoPag = 1;

                                if (dinheiro) Indpag_Metodo = "01";
                                else if (Prazo) Indpag_Metodo = "03";
                                else if (Cartao) Indpag_Metodo = "04";

                                tw.WriteStartElement("indPag");
                                tw.WriteString(GrupoPag.ToString());
                                tw.WriteEndElement();

                                tw.WriteStartElement("tPag");
                                tw.WriteString(Indpag_Metodo);
                                tw.WriteEndElement();
                            }
                            else
                            {
                                // With one row its own indPag and method are written, but
                                // Indpag_Metodo stays 01, so the NFC-e card group below is not
                                // added in this case.
                                foreach (var det_Pag in s_Duplicata.List_detPag)
                                {

                                    if (det_Pag.indpag != -1)
                                    {
                                        tw.WriteStartElement("indPag");
                                        tw.WriteString(det_Pag.indpag.ToString());
                                        tw.WriteEndElement();
                                    }

                                    tw.WriteStartElement("tPag");
                                    tw.WriteString(det_Pag.metodo);
                                    tw.WriteEndElement();
                                }
                            }

                            // vPag for the collapsed payment is the service-free total, e.g. 75 in
                            // the services example above.
                            tw.WriteStartElement("vPag");
                            tw.WriteString(Aux.TruncarDStr(totalGeraVNF, 2));
                            tw.WriteEndElement();

                            // Here the card group is added only when the preferred method from the
                            // multi-row case came out as 03 or 04, and tpIntegra is always 2.
                            if (Modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
                            {
                                if (Indpag_Metodo.Equals("03") || Indpag_Metodo.Equals("04"))
                                {
                                    tw.WriteStartElement("card");
                                    tw.WriteStartElement("tpIntegra");
                                    tw.WriteString("2");
                                    tw.WriteEndElement();
                                    tw.WriteEndElement();
                                }
                            }

                            tw.WriteEndElement();

                        }


                        // vTroco is added only for NFC-e without service items, when the received
                        // amounts sum to more than cobr_vliq; the value itself comes from
                        // dc.vtroco, not from that difference.
                        if (Modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
                        {
                            if (s_Duplicata.List_detPag.Sum(vlr => vlr.pdv_vlr_recebido) > dc.cobr_vliq)
                            {
                                if (!boolTotalGeral)
                                {
                                    tw.WriteStartElement("vTroco");
                                    tw.WriteString(Aux.TruncarDStr(dc.vtroco, 2));
                                    tw.WriteEndElement();
                                }
                            }
                        }

                        tw.WriteEndElement();
                    }

                    // A complementary invoice (fin_nfe 2) gets a single detPag with tPag 90; vPag
                    // is 0 when the last payment method was 90 and the header total otherwise.
                    if (dc.fin_nfe.Equals("2"))
                    {
                        tw.WriteStartElement("pag");
                        tw.WriteStartElement("detPag");
                        tw.WriteStartElement("tPag");
                        tw.WriteString("90");
                        tw.WriteEndElement();

                        tw.WriteStartElement("vPag");
                        if (vMetodo_detPag.Equals("90"))
                        {
                            tw.WriteString(Aux.TruncarDStr(0, 2));
                        }
                        else
                        {
                            tw.WriteString(Aux.TruncarDStr(dc.tot_vnf, 2));
                        }

                        tw.WriteEndElement();

                        tw.WriteEndElement();
                        tw.WriteEndElement();
                    }

                    /* Informar totais de pagamento */
                    if (dc.fin_nfe.Equals("4"))
                    {
                        // A return invoice always sends one detPag with tPag 90 and a zero value.
                        tw.WriteStartElement("pag");
                        tw.WriteStartElement("detPag");

                        /* Descrição meio de pagamento */
                        tw.WriteStartElement("tPag");
                        tw.WriteString("90");
                        tw.WriteEndElement();

                        /* Valor do pagamento */
                        tw.WriteStartElement("vPag");
                        tw.WriteString(Aux.TruncarDStr(0, 2));
                        tw.WriteEndElement();

                        tw.WriteEndElement();
                        tw.WriteEndElement();
                    }
                    /* Fim total pagamento */

                    /* Dados Adicionais */
                    if (!string.IsNullOrEmpty(dc.infadfisco) || !string.IsNullOrEmpty(dc.infcpl))
                    {
                        // infAdic appears only when at least one of its two texts is non-empty,
                        // and each child is written only when its own text is.
                        tw.WriteStartElement("infAdic");

                        if (!string.IsNullOrEmpty(dc.infadfisco))
                        {
                            tw.WriteStartElement("infAdFisco");
                            tw.WriteString(dc.infadfisco);
                            tw.WriteEndElement();
                        }

                        if (!string.IsNullOrEmpty(dc.infcpl))
                        {
                            tw.WriteStartElement("infCpl");
                            tw.WriteString(dc.infcpl);
                            tw.WriteEndElement();
                        }

                        tw.WriteEndElement();
                    }

                    /* Responsavel tecnico PRODUÇÃO */
                    tw.WriteStartElement("infRespTec");
                    // The technical-responsible group is written with the same fixed values for
                    // every invoice, as the last child of infNFe.
                    tw.WriteStartElement("CNPJ");
                    tw.WriteString("11111111000111");
                    tw.WriteEndElement();

                    tw.WriteStartElement("xContato");
                    tw.WriteString("EMPRESA DESENVOLVEDORA DE SOFTWARE - FALCON ERP");
                    tw.WriteEndElement();

                    tw.WriteStartElement("email");
                    tw.WriteString("suporte@software-house.example");
                    tw.WriteEndElement();

                    tw.WriteStartElement("fone");
                    tw.WriteString("05400000000");
                    tw.WriteEndElement();

                    tw.WriteEndElement();
                    /* Fim responsavel tecnico PRODUÇÃO */

                    tw.WriteEndElement(); /* Fim do infNFe */

                    /* INICIO TAG QRCODE HASH NFCE */
                    if (dc.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
                    {
                        // urlChave takes the consultation URL of the last state row, production or
                        // homologation by tpamb; the empty qrCode is located and filled after the
                        // file has been reloaded.
                        tw.WriteStartElement("infNFeSupl");
                        tw.WriteStartElement("qrCode");
                        tw.WriteString(""); /* Deixar em branco para gerar após certificado */
                        tw.WriteEndElement();

                        string consNFCe = "";

                        foreach (var aEst in sEstado.ListAuxEstado)
                        {
                            if (dc.tpamb == 1)
                            {
                                consNFCe = aEst.consulta_nfc;
                            }
                            else
                            {

                                consNFCe = aEst.consulta_nfce_homo;
                            }
                        }

                        tw.WriteStartElement("urlChave");
                        tw.WriteString(consNFCe);
                        tw.WriteEndElement();

                        tw.WriteEndElement();
                    }

                    // Closes enviNFe and then the file; the document must be complete on disk
                    // before XmlDocument.Load reads it back.
                    tw.WriteEndElement();
                    tw.Close();

                    // The file is reloaded because the QR code edit and the signer both work from
                    // an XmlDocument rather than from the writer's stream.
                    System.Xml.XmlDocument Xd_final = new System.Xml.XmlDocument();
                    Xd_final.PreserveWhitespace = false;
                    Xd_final.Load(Caminho);

                    if (dc.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
                    {
                        Criptografia cripto = new Criptografia();
                        string s_versao = "2";
                        // The hash input is key|2|tpamb|id_csc immediately followed by csc_token
                        // with no separator, while the public parameter carries
                        // key|2|tpamb|id_csc|hash, so the token itself never appears in the URL.
                        string consqrcode = cripto.HashSHA1(dc.chave_nfe + "|" + s_versao + "|" + dc.tpamb + "|" + dc.id_csc + dc.csc_token);
                        string urlqrcode = dc.chave_nfe + "|" + s_versao + "|" + dc.tpamb + "|" + dc.id_csc + "|" + consqrcode; /* Id Csc vem da configuracao da nota */
                        string qrcodeHash = "";

                        // The endpoint comes from the last state row, production or homologation
                        // by tpamb; when MeuEstado is RJ a fixed endpoint replaces it. An empty
                        // homologation endpoint only triggers a warning, and the URL is still
                        // built with it.
                        foreach (var aEst in sEstado.ListAuxEstado)
                        {
                            if (dc.tpamb == 1)
                            {
                                string ende = aEst.consulta_nfc;

                                if (SharedVariables.apps.MeuEstado.Equals("RJ"))
                                {
                                    ende = "http://www4.fazenda.rj.gov.br/consultaNFCe/QRCode";
                                }

                                qrcodeHash = ende + "?p=" + urlqrcode;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(aEst.consulta_nfce_homo))
                                {
                                    MessageBox.Show("O endereço de consulta da NFCe não foi preenchido na tabela aux_estado campo consulta_nfce_homo", "Falcon ERP - Info", MessageBoxButton.OK, MessageBoxImage.Hand);
                                }

                                string ende = aEst.consulta_nfce_homo;

                                if (SharedVariables.apps.MeuEstado.Equals("RJ"))
                                {
                                    ende = "http://www4.fazenda.rj.gov.br/consultaNFCe/QRCode";
                                }

                                qrcodeHash = ende + "?p=" + urlqrcode;
                            }

                        }

                        bool bIdEncontrado = false;

                        // Searches enviNFe, then its NFe child, then infNFeSupl for the qrCode
                        // element and appends the URL as a CDATA section; bIdEncontrado stops
                        // every loop level after the first match.
                        foreach (System.Xml.XmlNode nd in Xd_final.GetElementsByTagName("enviNFe"))
                        {
                            if (bIdEncontrado) break;

                            foreach (System.Xml.XmlNode nd2 in nd.ChildNodes)
                            {
                                if (bIdEncontrado) break;

                                foreach (System.Xml.XmlNode nd3 in nd.ChildNodes)
                                {
                                    if (bIdEncontrado) break;

                                    if (nd3.Name == "NFe")
                                    {
                                        foreach (System.Xml.XmlNode nd4 in nd3.ChildNodes)
                                        {
                                            if (bIdEncontrado) break;

                                            if (nd4.Name == "infNFeSupl")
                                            {
                                                foreach (System.Xml.XmlNode nd5 in nd4.ChildNodes)
                                                {
                                                    if (nd5.Name == "qrCode")
                                                    {
                                                        nd5.AppendChild(Xd_final.CreateCDataSection(qrcodeHash));
                                                        bIdEncontrado = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                            }
                        }

                        // Stores the same QR URL in nfe_cabecalho; single quotes in the URL are
                        // doubled so the SQL literal stays intact.
                        await Up.ExcSql(StrCnn, "update nfe_cabecalho set qrcode ='" + qrcodeHash.Replace("'", "''") + "' where id='" + id_NFE + "'");
                    }
                    /* FIM TAG QRCODE */

                    X509Certificate2 xxCert;

                    // A missing file or wrong password returns 1 before signing, after the QR code
                    // has already been saved to the database but while the file on disk is still
                    // unsigned.
                    try
                    {
                        xxCert = new X509Certificate2(CaminhoCetificado, SenhaCertificado);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Seu Certificado digital não foi encontrado. Não é possível continuar sem um certificado digital.", "Falcon ERP - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return 1;
                    }

                    AssinaturaDigital assina = new AssinaturaDigital();

                    // Signs infNFe using the reloaded document text, the certificate, the access
                    // key and the file path; the integer result, 0 meaning no error, is shown
                    // through the messages below and then returned.
                    Resultado = assina.Assinar(Xd_final.InnerXml, "infNFe", xxCert, dc.chave_nfe, Caminho);

                    switch (Resultado)
                    {
                        case 0: //Sem erros
                            {
                                break;
                            }

                        case 1:
                            {
                                MessageBox.Show("Problema ao acessar o certificado digital - %exceção%");
                                break;
                            }

                        case 2:
                            {
                                MessageBox.Show("Problemas no certificado digital");
                                break;
                            }

                        case 3:
                            {
                                MessageBox.Show("XML mal formado + exceção");
                                break;
                            }
                        case 4:
                            {
                                MessageBox.Show("A tag de assinatura %RefUri% inexiste");
                                break;
                            }
                        case 5:
                            {
                                MessageBox.Show("A tag de assinatura %RefUri% não é unica");
                                break;
                            }
                        case 6:
                            {
                                MessageBox.Show("Erro Ao assinar o documento - ID deve ser string %RefUri(Atributo)%");
                                break;
                            }
                        case 7:
                            {
                                MessageBox.Show("Erro: Ao assinar o documento - %exceção%");
                                break;
                            }
                    }

                    // Returns from inside the loop, so later header rows are not processed once
                    // one reaches this point.
                    return Resultado;
                }
                catch (Exception ex)
                {
                    // Closes the shared writer so the partial file is released, reports the
                    // message and records 7; the loop then continues with the next header row, if
                    // any.
                    if (tw != null) tw.Close();
                    MessageBox.Show("Houve algum problema: " + ex.Message);
                    Resultado = 7;
                }
            }

            return Resultado;
        }

        /// <summary>
        /// Turns a saved, signed enviNFe file into an nfeProc file by stripping the batch prologue
        /// and the closing enviNFe tag and appending the protocol XML passed in. The prologue is
        /// matched as literal text, so it must equal what Salva_ArquivoXml_4_0 wrote: declaration,
        /// namespace then version 4.00, idLote 1 and the same indSinc value. If it does not match,
        /// the opening tag stays while its closing tag is removed, and LoadXml throws.
        /// </summary>
        public void ProtNFe(string Caminho, string Potocolo)
        {
            int indsinc = 0;
            /* Abre o arquivo salvo e assinado para adicionar o protocolo de envio */

            System.Xml.XmlDocument Xd = new System.Xml.XmlDocument();
            Xd.PreserveWhitespace = false;
            Xd.Load(Caminho);

            /* Detectando se e NFC-e ou NF-e */
            if (Xd.InnerXml.Contains("<mod>65</mod>"))
            {
                // The model is detected by a text search on the serialized XML; indsinc is read
                // from the last configuration row, using the NFC-e or NF-e setting accordingly,
                // and any other model leaves it 0.
                foreach (var proc in SharedList.appl.ListConfigSistema)
                {
                    indsinc = proc.nfce_xml_indsinc;
                }
            }
            else if (Xd.InnerXml.Contains("<mod>55</mod>"))
            {
                foreach (var proc in SharedList.appl.ListConfigSistema)
                {
                    indsinc = proc.nfe_xml_indsinc;

                }

            }

            string xml = @"<?xml version=""1.0"" encoding=""utf-8""?><nfeProc versao=""4.00"" xmlns=""http://www.portalfiscal.inf.br/nfe"">";
            // Removes the prologue up to and including indSinc, drops the closing enviNFe tag,
            // then appends the protocol, leaving NFe followed by the protocol inside nfeProc.
            xml = (xml + @"" + Xd.InnerXml.Replace(@"<?xml version=""1.0"" encoding=""utf-8""?><enviNFe xmlns=""http://www.portalfiscal.inf.br/nfe"" versao=""4.00""><idLote>1</idLote><indSinc>" + indsinc.ToString() +  "</indSinc>", "")).Replace(@"</enviNFe>", "") + Potocolo;
            xml = (xml + "</nfeProc>");

            System.Xml.XmlDocument Xml_Final = new System.Xml.XmlDocument();
            // LoadXml parses the assembled text, so a malformed result throws here before the file
            // is touched; the reparsed InnerXml is what gets written.
            Xml_Final.LoadXml(xml);

            // File.CreateText overwrites the signed file with the nfeProc text in UTF-8.
            StreamWriter sw = System.IO.File.CreateText(Caminho);
            sw.Write(Xml_Final.InnerXml);
            sw.Close();

        }

        /// <summary>
        /// Rebuilds a saved event request as procEventoNFe: the inner content of the first evento
        /// element is rewrapped in a fresh evento with the namespace and version 1.00, followed by
        /// xmlRetorno, and the result overwrites the same file. The file must contain at least one
        /// evento element, and because the text is written without being reparsed, xmlRetorno has
        /// to be well-formed XML on its own.
        /// </summary>
        public void procEventoNFe(string Caminho, string xmlRetorno)
        {

            System.Xml.XmlDocument Xd = new System.Xml.XmlDocument();
            Xd.PreserveWhitespace = false;
            Xd.Load(Caminho);

            XmlNodeList nodes;
            string xml = "";

            nodes = Xd.GetElementsByTagName("evento");
            // InnerXml keeps evento's children but not its own attributes, so the namespace and
            // version are written again literally on the next line.
            xml = nodes[0].InnerXml;

            xml = @"<evento xmlns=""http://www.portalfiscal.inf.br/nfe"" versao=""1.00"">" + xml + @"</evento>";

            xml = @"<procEventoNFe xmlns=""http://www.portalfiscal.inf.br/nfe"" versao=""1.00"">" + xml + xmlRetorno + @"</procEventoNFe>";

            StreamWriter sw = System.IO.File.CreateText(Caminho);
            sw.Write(xml);
            sw.Close();
        }

        /// <summary>
        /// Searches the current user's personal (My) store for the first certificate whose Subject
        /// string equals the argument exactly, and returns null when none matches. OpenExistingOnly
        /// makes Open throw instead of creating a missing store, and the finally block closes the
        /// store on every path.
        /// </summary>
        public X509Certificate2 obterCertificadoRepositorio(string sCertificadoSubject)
        {
            X509Certificate2 oCertificadoEncontrado = null;

            X509Store certRepository = new X509Store("My", StoreLocation.CurrentUser);
            try
            {
                certRepository.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection certsAssinaturaDigital = certRepository.Certificates;

                foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 tmpCertificado in certsAssinaturaDigital)
                {
                    if (tmpCertificado.Subject == sCertificadoSubject)
                    {
                        oCertificadoEncontrado = tmpCertificado;
                        break;
                    }
                }
            }
            finally
            {
                certRepository.Close();

            }

            return oCertificadoEncontrado;
        }

        /// <summary>
        /// Writes and signs a cancellation event request for the invoice id_NFE. Each header row
        /// produces a file named ID110111 + key + 01.xml, with sequence 1, the authorization
        /// protocol nProt and the trimmed justification; the last file written is the one reloaded
        /// and signed. Returns the signer's code, 0 on success. With no header rows Arq stays empty
        /// and Load throws, and the certificate constructor is not inside a try here, so its
        /// exception reaches the caller.
        /// </summary>
        public async Task<int> evento_cancelamento(int id_NFE, int cod_uf, string StrCnn, string Caminho, string CaminhoCetificado, string SenhaCertificado, string xJust)
        {
            string Arq = "";

            if (System.IO.Directory.Exists(Caminho) == false)
            {
                DirectoryInfo di = Directory.CreateDirectory(Caminho);
            }

            var retorno = await s_NfeCab.ListaNFeCab(StrCnn, "ID", id_NFE.ToString());

            foreach (var cab in s_NfeCab.ListNFeCab)
            {
                // A backslash is inserted between Caminho and the file name here, unlike in the
                // correction-letter method.
                Arq = Caminho + "\\ID110111" + cab.chave_nfe + "01.xml";
                UTF8Encoding utf8WithoutBom = new System.Text.UTF8Encoding();
                XmlTextWriter tw = new XmlTextWriter(Arq, utf8WithoutBom);

                tw.WriteStartDocument();
                tw.WriteStartElement("envEvento");
                tw.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe");
                tw.WriteAttributeString("versao", "1.00");

                tw.WriteStartElement("idLote");
                // idLote comes from the header's id_lote, unlike the manifest method's fixed lot
                // number.
                tw.WriteString("" + cab.id_lote);
                tw.WriteEndElement();
                /* Fim do idLote */

                tw.WriteStartElement("evento");
                tw.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe");
                tw.WriteAttributeString("versao", "1.00");

                tw.WriteStartElement("infEvento");
                // "ID" + 110111 concatenates the integer as text, so key K gives Id ID110111K01,
                // the same text as the file name.
                tw.WriteAttributeString("Id", "ID" + 110111 + cab.chave_nfe + "01");

                tw.WriteStartElement("cOrgao");
                tw.WriteString(cod_uf.ToString());
                tw.WriteEndElement();

                tw.WriteStartElement("tpAmb");
                tw.WriteString("" + cab.tpamb);
                tw.WriteEndElement();

                // The emitter CNPJ is written as stored, without SemFormatacao, unlike the invoice
                // generator.
                tw.WriteStartElement("CNPJ");
                tw.WriteString(cab.emi_cnpj);
                tw.WriteEndElement();

                tw.WriteStartElement("chNFe");
                tw.WriteString(cab.chave_nfe);
                tw.WriteEndElement();

                tw.WriteStartElement("dhEvento");
                // dhEvento is the current local time with UTC offset, not a time taken from the
                // header.
                tw.WriteString(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                tw.WriteEndElement();

                tw.WriteStartElement("tpEvento");
                tw.WriteString("110111");
                tw.WriteEndElement();

                tw.WriteStartElement("nSeqEvento");
                tw.WriteString("1");
                tw.WriteEndElement();

                tw.WriteStartElement("verEvento");
                tw.WriteString("1.00");
                tw.WriteEndElement();

                tw.WriteStartElement("detEvento");
                tw.WriteAttributeString("versao", "1.00");

                tw.WriteStartElement("descEvento");
                tw.WriteString("Cancelamento");
                tw.WriteEndElement();

                tw.WriteStartElement("nProt");
                tw.WriteString(cab.nprot);
                tw.WriteEndElement();

                tw.WriteStartElement("xJust");
                tw.WriteString(xJust.Trim());
                tw.WriteEndElement();

                tw.WriteEndElement();
                tw.WriteEndElement();

                tw.WriteEndElement();
                tw.WriteEndElement();

                tw.Close();
            }


            // Reloads the last file written so the signer gets the complete document text; the
            // signer receives infEvento as element name, an empty key and the file path.
            System.Xml.XmlDocument doc_Request = new System.Xml.XmlDocument();
            doc_Request.PreserveWhitespace = false;
            doc_Request.Load(Arq);

            X509Certificate2 xxCert = new X509Certificate2(CaminhoCetificado, SenhaCertificado);

            AssinaturaDigital assina = new AssinaturaDigital();


            int Resultado = assina.Assinar(doc_Request.InnerXml, "infEvento", xxCert, "", Arq);

            // Every non-zero code is shown as a message box and also returned unchanged, using the
            // same codes as Salva_ArquivoXml_4_0.
            switch (Resultado)
            {
                case 1:
                    {
                        MessageBox.Show("Problema ao acessar o certificado digital - %exceção%");
                        break;
                    }

                case 2:
                    {
                        MessageBox.Show("Problemas no certificado digital");
                        break;
                    }

                case 3:
                    {
                        MessageBox.Show("XML mal formado + exceção");
                        break;
                    }
                case 4:
                    {
                        MessageBox.Show("A tag de assinatura %RefUri% inexiste");
                        break;
                    }
                case 5:
                    {
                        MessageBox.Show("A tag de assinatura %RefUri% não é unica");
                        break;
                    }
                case 6:
                    {
                        MessageBox.Show("Erro Ao assinar o documento - ID deve ser string %RefUri(Atributo)%");
                        break;
                    }
                case 7:
                    {
                        MessageBox.Show("Erro: Ao assinar o documento - %exceção%");
                        break;
                    }
                case 0:
                    break;
            }

            return Resultado;
        }

        /// <summary>
        /// Same flow as the cancellation event, for a correction letter: tpEvento 110110, the
        /// sequence number from carta_nseqevento, the trimmed text as xCorrecao and the fixed
        /// xCondUso text. The sequence appears padded to two digits in the Id and the file name (3
        /// becomes 03) but unpadded in nSeqEvento.
        /// </summary>
        public async Task<int> evento_cartaCorrecao(int id_NFE, int cod_uf, string StrCnn, string Caminho, string CaminhoCetificado, string SenhaCertificado, string xJust)
        {
            string Arq = "";

            if (System.IO.Directory.Exists(Caminho) == false)
            {
                DirectoryInfo di = Directory.CreateDirectory(Caminho);
            }

            var retorno = await s_NfeCab.ListaNFeCab(StrCnn, "ID", id_NFE.ToString());

            foreach (var cab in s_NfeCab.ListNFeCab)
            {
                // No separator is added here, so Caminho must already end with one for the file to
                // land inside the folder.
                Arq = Caminho + "ID110110" + cab.chave_nfe + cab.carta_nseqevento.ToString("00") + ".xml";
                UTF8Encoding utf8WithoutBom = new System.Text.UTF8Encoding();
                XmlTextWriter tw = new XmlTextWriter(Arq, utf8WithoutBom);

                tw.WriteStartDocument();
                tw.WriteStartElement("envEvento");
                tw.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe");
                tw.WriteAttributeString("versao", "1.00");

                tw.WriteStartElement("idLote");
                tw.WriteString("" + cab.id_lote);
                tw.WriteEndElement();
                /* Fim do idLote */

                tw.WriteStartElement("evento");
                tw.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe");
                tw.WriteAttributeString("versao", "1.00");

                tw.WriteStartElement("infEvento");
                // PadLeft(2, '0') and the "00" format give the same text for 0 to 99, so Id and
                // file name agree; a value of 100 or more is written with three digits in both.
                tw.WriteAttributeString("Id", "ID" + 110110 + cab.chave_nfe + cab.carta_nseqevento.ToString().PadLeft(2, '0'));

                tw.WriteStartElement("cOrgao");
                tw.WriteString(cod_uf.ToString());
                tw.WriteEndElement();

                tw.WriteStartElement("tpAmb");
                tw.WriteString("" + cab.tpamb);
                tw.WriteEndElement();

                tw.WriteStartElement("CNPJ");
                tw.WriteString(cab.emi_cnpj);
                tw.WriteEndElement();

                tw.WriteStartElement("chNFe");
                tw.WriteString(cab.chave_nfe);
                tw.WriteEndElement();

                tw.WriteStartElement("dhEvento");
                tw.WriteString(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
                tw.WriteEndElement();

                tw.WriteStartElement("tpEvento");
                tw.WriteString("110110");
                tw.WriteEndElement();

                tw.WriteStartElement("nSeqEvento");
                // nSeqEvento is written without padding, e.g. 3 rather than 03.
                tw.WriteString("" + cab.carta_nseqevento);
                tw.WriteEndElement();

                tw.WriteStartElement("verEvento");
                tw.WriteString("1.00");
                tw.WriteEndElement();

                tw.WriteStartElement("detEvento");
                tw.WriteAttributeString("versao", "1.00");

                tw.WriteStartElement("descEvento");
                // descEvento keeps the accented text, while the manifest descriptions below are
                // written without accents.
                tw.WriteString("Carta de Correção");
                tw.WriteEndElement();

                tw.WriteStartElement("xCorrecao");
                tw.WriteString(xJust.Trim());
                tw.WriteEndElement();

                //CARTA DE CORRECAO

                tw.WriteStartElement("xCondUso");
                tw.WriteString("A Carta de Correção é disciplinada pelo § 1º-A do art. 7º do Convênio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularização de erro ocorrido na emissão de documento fiscal, desde que o erro não esteja relacionado com: I - as variáveis que determinam o valor do imposto tais como: base de cálculo, alíquota, diferença de preço, quantidade, valor da operação ou da prestação; II - a correção de dados cadastrais que implique mudança do remetente ou do destinatário; III - a data de emissão ou de saída.");
                tw.WriteEndElement();

                tw.WriteEndElement();
                tw.WriteEndElement();

                tw.WriteEndElement();
                tw.WriteEndElement();

                tw.Close();
            }
            // Reloads and signs the last file written, as in the cancellation method; with no
            // header rows no file is written and Load receives an empty path.
            System.Xml.XmlDocument doc_Request = new System.Xml.XmlDocument();
            doc_Request.PreserveWhitespace = false;
            doc_Request.Load(Arq);

            X509Certificate2 xxCert = new X509Certificate2(CaminhoCetificado, SenhaCertificado);

            AssinaturaDigital assina = new AssinaturaDigital();


            int Resultado = assina.Assinar(doc_Request.InnerXml, "infEvento", xxCert, "", Arq);

            switch (Resultado)
            {
                case 1:
                    {
                        MessageBox.Show("Problema ao acessar o certificado digital - %exceção%");
                        break;
                    }

                case 2:
                    {
                        MessageBox.Show("Problemas no certificado digital");
                        break;
                    }

                case 3:
                    {
                        MessageBox.Show("XML mal formado + exceção");
                        break;
                    }
                case 4:
                    {
                        MessageBox.Show("A tag de assinatura %RefUri% inexiste");
                        break;
                    }
                case 5:
                    {
                        MessageBox.Show("A tag de assinatura %RefUri% não é unica");
                        break;
                    }
                case 6:
                    {
                        MessageBox.Show("Erro Ao assinar o documento - ID deve ser string %RefUri(Atributo)%");
                        break;
                    }
                case 7:
                    {
                        MessageBox.Show("Erro: Ao assinar o documento - %exceção%");
                        break;
                    }
                case 0:
                    break;
            }

            return Resultado;
        }

        /// <summary>
        /// Writes and signs a recipient manifest event for any access key without reading an
        /// invoice header: environment, UF, key and event type come from the arguments and the CNPJ
        /// from SharedVariables.apps.myCNPJ. xJust is written only for event 210240. Returns the
        /// signer's code, 0 on success.
        /// </summary>
        public async Task<int> evento_ManifestoDest(int tpamb, int cod_uf, string chave_nfe, string tpEvento, string Caminho, string CaminhoCetificado, string SenhaCertificado, string xJust)
        {
            string Arq = "";

            if (System.IO.Directory.Exists(Caminho) == false)
            {
                DirectoryInfo di = Directory.CreateDirectory(Caminho);
            }

            // The file name is ID + key + 1.xml whatever the event type, with a backslash inserted
            // after Caminho.
            Arq = Caminho + "\\ID" + chave_nfe + "1" + ".xml";
            UTF8Encoding utf8WithoutBom = new System.Text.UTF8Encoding();
            XmlTextWriter tw = new XmlTextWriter(Arq, utf8WithoutBom);

            tw.WriteStartDocument();
            tw.WriteStartElement("envEvento");
            tw.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe");
            tw.WriteAttributeString("versao", "1.00");

            int id_lote = 1;
            tw.WriteStartElement("idLote");
            // The lot number is fixed at 1 and padded to 14 digits by the custom format, giving
            // 00000000000001.
            tw.WriteString(id_lote.ToString("00000000000000"));
            tw.WriteEndElement();
            /* Fim do idLote */

            tw.WriteStartElement("evento");
            tw.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe");
            tw.WriteAttributeString("versao", "1.00");

            tw.WriteStartElement("infEvento");
            // Id is ID + event code + key + 01, e.g. event 210210 with key K gives ID210210K01;
            // the sequence number is always 1.
            tw.WriteAttributeString("Id", "ID" + tpEvento + chave_nfe + "01");


            /* UF */
            tw.WriteStartElement("cOrgao");
            tw.WriteString(cod_uf.ToString());
            tw.WriteEndElement();

            tw.WriteStartElement("tpAmb");
            tw.WriteString("" + tpamb);
            tw.WriteEndElement();

            tw.WriteStartElement("CNPJ");
            // CNPJ is the application's own CNPJ with formatting removed by SemFormatacao.
            tw.WriteString(Aux.SemFormatacao(SharedVariables.apps.myCNPJ));
            tw.WriteEndElement();

            tw.WriteStartElement("chNFe");
            tw.WriteString(chave_nfe);
            tw.WriteEndElement();

            tw.WriteStartElement("dhEvento");
            tw.WriteString(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
            tw.WriteEndElement();

            /*
             *      110110 - Carta de Correção EvCCe
             *      110111 - Cancelamento
             *      210200 - Confirmação da Operação
             *      210210 - Ciência da Operação
             *      210220 - Desconhecimento da Operação
             *      210240 - Operação não Realizada
             */
            tw.WriteStartElement("tpEvento");
            tw.WriteString(tpEvento);
            tw.WriteEndElement();

            tw.WriteStartElement("nSeqEvento");
            tw.WriteString("1");
            tw.WriteEndElement();

            tw.WriteStartElement("verEvento");
            tw.WriteString("1.00");
            tw.WriteEndElement();

            tw.WriteStartElement("detEvento");
            tw.WriteAttributeString("versao", "1.00");

            tw.WriteStartElement("descEvento");
            // Only the four manifest codes get a description; any other tpEvento leaves descEvento
            // empty.
            if (tpEvento.Equals("210200")) tw.WriteString("Confirmacao da Operacao");
            if (tpEvento.Equals("210210")) tw.WriteString("Ciencia da Operacao");
            if (tpEvento.Equals("210220")) tw.WriteString("Desconhecimento da Operacao");
            if (tpEvento.Equals("210240")) tw.WriteString("Operacao nao Realizada");
            tw.WriteEndElement();

            if (tpEvento.Equals("210240"))
            {
                tw.WriteStartElement("xJust");
                tw.WriteString(xJust.Trim());
                tw.WriteEndElement();
            }

            tw.WriteEndElement();
            tw.WriteEndElement();

            tw.WriteEndElement();
            tw.WriteEndElement();

            tw.Close();


            System.Xml.XmlDocument doc_Request = new System.Xml.XmlDocument();
            doc_Request.PreserveWhitespace = false;
            doc_Request.Load(Arq);

            // As in the other event methods, a certificate that cannot be opened throws from here
            // to the caller.
            X509Certificate2 xxCert = new X509Certificate2(CaminhoCetificado, SenhaCertificado);

            AssinaturaDigital assina = new AssinaturaDigital();


            // Signs the infEvento element of the reloaded file; the signer's result code is shown
            // when non-zero and returned.
            int Resultado = assina.Assinar(doc_Request.InnerXml, "infEvento", xxCert, "", Arq);

            switch (Resultado)
            {
                case 1:
                    {
                        MessageBox.Show("Problema ao acessar o certificado digital - %exceção%");
                        break;
                    }

                case 2:
                    {
                        MessageBox.Show("Problemas no certificado digital");
                        break;
                    }

                case 3:
                    {
                        MessageBox.Show("XML mal formado + exceção");
                        break;
                    }
                case 4:
                    {
                        MessageBox.Show("A tag de assinatura %RefUri% inexiste");
                        break;
                    }
                case 5:
                    {
                        MessageBox.Show("A tag de assinatura %RefUri% não é unica");
                        break;
                    }
                case 6:
                    {
                        MessageBox.Show("Erro Ao assinar o documento - ID deve ser string %RefUri(Atributo)%");
                        break;
                    }
                case 7:
                    {
                        MessageBox.Show("Erro: Ao assinar o documento - %exceção%");
                        break;
                    }
                case 0:
                    break;
            }

            return Resultado;
        }
    }
}
