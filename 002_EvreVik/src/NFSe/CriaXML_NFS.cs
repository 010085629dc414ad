/*
 * Builds XML request files for one service invoice from database records and signs each file right
 * after writing it. Each public request method reads the invoice header rows for one id through
 * s_NfSCab. It then derives a folder under the user's documents from the emitter, the current year
 * and month, and the client name. Next it writes one XML document with XmlTextWriter, closes the
 * file, and hands the path plus the tag to sign to AssinaNota. CriaXMLNFSe is the only method that
 * also loads work-site data and receivable titles through awaited calls, and the only one that
 * returns a result to its caller. AssinaNota opens the certificate, passes the document to the
 * signing routine and turns that routine's numeric result into message boxes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik.NFSe
{
    /// <summary>
    /// Builds and signs the XML files for one service invoice: the batch itself (envioLote) plus
    /// the status, batch, XML, PDF and cancellation requests. Every file goes under
    /// Documents\ZALLENIX\&lt;emitter&gt;\XML_SERVICO\&lt;year&gt;\&lt;month&gt;\&lt;client&gt;. PDF
    /// and cancellation requests go into their own subfolders.
    /// </summary>
    public class CriaXML_NFS
    {
        /// <summary>
        /// Written as the versao attribute of infNFSe, the element whose name CriaXMLNFSe passes to
        /// AssinaNota. It is a different number from the one on the envioLote root.
        /// </summary>
        private string NFSeVersao = "1.1";
        /// <summary>
        /// Written as the versao attribute of the envioLote root. The other request roots write
        /// their own literal "1.0" and do not read this field.
        /// </summary>
        private string envioLote = "1.0";
        /// <summary>
        /// Header lookup shared by every request method. Each method iterates whatever ListaNFSeCab
        /// returns for the "ID" filter, so each returned row produces its own file.
        /// </summary>
        private SelectNFSCab s_NfSCab = new SelectNFSCab();
        private classAuxiliarTelas aux = new classAuxiliarTelas();
        /// <summary>
        /// Source of the item rows that become det elements in CriaXMLNFSe.
        /// </summary>
        private SelectNFS_Servicos s_prod = new SelectNFS_Servicos();
        /// <summary>
        /// Its ListCadTitulo list is filled by the awaited ListaCadTitulo call, and the code reads
        /// it right after that call. The list therefore lives on this instance between calls.
        /// </summary>
        private Selects.SelectFinanceiro s_Duplicata = new Selects.SelectFinanceiro();
        /// <summary>
        /// Like s_Duplicata, this object keeps its result in ListDadosObra after the awaited
        /// BuscaDadosObra. CriaXMLNFSe reads that list straight after the await.
        /// </summary>
        private global::Selects.SelectNFsDadosObra sDadosObra = new global::Selects.SelectNFsDadosObra();

        /// <summary>
        /// Writes the envioLote file for invoice id_NFS and signs its infNFSe element. Returns
        /// false as soon as any header fails with an exception. Returns true when every header was
        /// written, and also when the lookup returns no header at all. A certificate or signing
        /// problem inside AssinaNota only shows a message box, so it does not change the result.
        /// </summary>
        public async Task<bool> CriaXMLNFSe(string StrCnn, int id_NFS, string CaminhoCetificado, string SenhaCertificado)
        {
            // Running item number for det elements. It is reset for each header before the item
            // loop.
            int nItem;

            // Each header row returned for this id gets its own file. The try sits inside the
            // loop, so a failure returns false without reaching later rows.
            foreach (var c in s_NfSCab.ListaNFSeCab(StrCnn, "ID", id_NFS.ToString()))
            {
                // The month folder comes from the clock at call time, not from the emission date.
                // For a call made in March this gives "3 - Março", which the path below uppercases
                // to "3 - MARÇO". The year comes from DateTime.Now too, so a call in a later month
                // files the same invoice in a different folder.
                var Mes =  DateTime.Now.Date.Month + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DateTime.Now.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")));
                // The "/" in the formatted CNPJ is replaced because it would split the path into
                // extra folders. In the client name "&" becomes "E" and "/" becomes "-". For
                // example, "A & B/SP" becomes "A E B-SP".
                string Caminho = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\" + aux.FormatCNPJ(c.emi_cnpj).Replace("/", "-") + "\\XML_SERVICO\\" + DateTime.Now.Year + "\\" + Mes.ToUpper() + "\\" + c.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\";

                // Drops every run of three dots from the whole path. A client "ACME LTDA..." ends
                // up in folder "ACME LTDA". Four dots leave one dot, because only the first three
                // of the run match.
                Caminho = Caminho.Replace("...", "");

                try
                {

                    // CreateDirectory builds every missing level of the path in one call. The
                    // check only skips the call when the folder already exists.
                    if (!Directory.Exists(Caminho))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(Caminho);
                    }

                    // The envioLote file is named by refnf alone. The other requests add a prefix
                    // such as sCritica or sLote before refnf, so they share this folder without
                    // overwriting it.
                    Caminho = Caminho + @c.refnf + ".xml";

                    // The parameterless UTF8Encoding writes no byte-order mark. The XML
                    // declaration written next still names utf-8.
                    UTF8Encoding UTF8 = new UTF8Encoding();
                    // Opening the writer creates or overwrites the file at Caminho. Default
                    // formatting adds no indentation, so the whole document lands on one line.
                    XmlTextWriter tw = new XmlTextWriter(Caminho, UTF8);

                    tw.WriteStartDocument();

                    tw.WriteStartElement("envioLote");
                    tw.WriteAttributeString("versao", envioLote);
                    {
                        tw.WriteStartElement("CNPJ");
                        // Here the CNPJ goes out as stored. The prest block further down passes
                        // the same value through aux.SemFormatacao first.
                        tw.WriteString(c.emi_cnpj.ToString());
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("dhTrans");
                        // Despite the name, only the date part of the current clock is written, as
                        // yyyy-MM-dd.
                        tw.WriteString(DateTime.Now.ToString("yyyy-MM-dd"));
                        tw.WriteEndElement();
                    }

                    // Nota Fiscal
                    tw.WriteStartElement("NFS-e");

                    // Informações da Nota 
                    tw.WriteStartElement("infNFSe");
                    tw.WriteAttributeString("versao", NFSeVersao);
                    {
                        // Id is a child element that groups the identifying fields, not an
                        // attribute. It is closed right after empreitadaGlobal.
                        tw.WriteStartElement("Id");
                        {
                            tw.WriteStartElement("cNFS-e");
                            tw.WriteString(c.cnfs_e.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("mod");
                            tw.WriteString(c.mod.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("serie");
                            tw.WriteString(c.serie.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("nNFS-e");
                            tw.WriteString(c.nnfs_e.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("dEmi");
                            // demi is formatted with a custom pattern, so it always comes out as
                            // year-month-day whatever the current culture.
                            tw.WriteString(c.demi.ToString("yyyy-MM-dd"));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("hEmi");
                            // Keeps only the first five characters of hemi's text. A value printed
                            // as 14:30:00 gives 14:30. Text shorter than five characters throws,
                            // and the catch turns that into a false result.
                            tw.WriteString(c.hemi.ToString().Substring(0, 5));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("tpNF");
                            tw.WriteString(c.tpnf.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("refNF");
                            tw.WriteString(c.refnf.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("tpImp");
                            tw.WriteString(c.tpimp.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("tpEmis");
                            tw.WriteString(c.tpemis.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("cancelada");
                            tw.WriteString(c.cancelada.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("canhoto");
                            tw.WriteString(c.canhoto.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("ambienteEmi");
                            tw.WriteString(c.ambienteemi.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("formaEmi");
                            tw.WriteString(c.formaemi.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("empreitadaGlobal");
                            tw.WriteString(c.empreitadaglobal.ToString());
                            tw.WriteEndElement();
                        }
                    }
                    // Closes Id. Everything from prest down is a sibling of Id inside infNFSe.
                    tw.WriteEndElement();

                    // Dados do Prestador de Servições
                    {
                        // Prestador block, filled entirely from the emi_ columns of the header
                        // row.
                        tw.WriteStartElement("prest");

                        {
                            tw.WriteStartElement("CNPJ");
                            tw.WriteString(aux.SemFormatacao(c.emi_cnpj));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("xNome");
                            tw.WriteString(c.emi_xnome.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("xFant");
                            tw.WriteString(c.emi_xfant.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("IM");
                            tw.WriteString(c.emi_im.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("xEmail");
                            tw.WriteString(c.emi_xemail.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("xSite");
                            tw.WriteString(c.emi_xsite.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            // The prestador address element is named "end". The tomador one below
                            // is named "ender".
                            tw.WriteStartElement("end");

                            {
                                tw.WriteStartElement("xLgr");
                                tw.WriteString(c.emi_xlgr.ToString());
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("nro");
                                tw.WriteString(c.emi_nro.ToString());
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("xCpl");
                                tw.WriteString(c.emi_xcpl.ToString());
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("xBairro");
                                tw.WriteString(c.emi_xbairro.ToString());
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("cMun");
                                tw.WriteString(c.emi_cmun.ToString());
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("xMun");
                                tw.WriteString(c.emi_xmun.ToString());
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("UF");
                                tw.WriteString(c.emi_uf.ToString());
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("CEP");
                                tw.WriteString(aux.SemFormatacao(c.emi_cep));
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("cPais");
                                tw.WriteString(c.emi_cpais.ToString());
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("xPais");
                                tw.WriteString(c.emi_xpais.ToString());
                                tw.WriteEndElement();
                            }
                        }
                        tw.WriteEndElement();

                        {
                            tw.WriteStartElement("fone");
                            // Spaces are removed anywhere in the phone, not just at the ends.
                            // "(11) 9999 0000" becomes "(11)99990000". A null phone throws and
                            // makes the method return false.
                            tw.WriteString(c.emi_fone.Trim().Replace(" ", ""));
                            tw.WriteEndElement();
                        }
                        // The second phone is optional. When the column is null or empty, no fone2
                        // element is written at all.
                        if (!string.IsNullOrEmpty(c.emi_fone2))
                        {
                            tw.WriteStartElement("fone2");
                            tw.WriteString(c.emi_fone2.Trim().Replace(" ", ""));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("IE");
                            tw.WriteString(c.emi_ie.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("regimeTrib");
                            tw.WriteString(c.emi_regimetrib.ToString());
                            tw.WriteEndElement();
                        }

                        tw.WriteEndElement();
                    }

                    // Dados do Tomador de Serviços
                    tw.WriteStartElement("TomS");

                    // Se for maior que 14 é CNPJ
                    if (c.dest_cnpj.Length > 14)
                    {
                        tw.WriteStartElement("CNPJ");
                        tw.WriteString(aux.SemFormatacao(c.dest_cnpj));
                        tw.WriteEndElement();
                    }
                    else
                    {
                        tw.WriteStartElement("CPF");
                        tw.WriteString(aux.SemFormatacao(c.dest_cnpj));
                        tw.WriteEndElement();
                    }

                    {
                        tw.WriteStartElement("xNome");
                        tw.WriteString(c.dest_xnome.ToString());
                        tw.WriteEndElement();
                    }

                    {
                        // Client address block. It is closed before xEmail, IE and the phones,
                        // which are written directly under TomS.
                        tw.WriteStartElement("ender");

                        {
                            tw.WriteStartElement("xLgr");
                            tw.WriteString(c.dest_xlgr.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("nro");
                            tw.WriteString(c.dest_nro.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("xCpl");
                            tw.WriteString(c.dest_xcpl.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("xBairro");
                            tw.WriteString(c.dest_xbairro.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("cMun");
                            tw.WriteString(c.dest_cmun.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("xMun");
                            tw.WriteString(c.dest_xmun.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("UF");
                            tw.WriteString(c.dest_uf.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("CEP");
                            tw.WriteString(aux.SemFormatacao(c.dest_cep));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("cPais");
                            tw.WriteString(c.dest_cpais.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("xPais");
                            tw.WriteString(c.dest_xpais.ToString());
                            tw.WriteEndElement();
                        }
                        tw.WriteEndElement();
                    }

                    {
                        tw.WriteStartElement("xEmail");
                        tw.WriteString(c.dest_xemail.ToString());
                        tw.WriteEndElement();
                    }

                    {
                        tw.WriteStartElement("IE");
                        tw.WriteString(c.dest_ie.ToString());
                        tw.WriteEndElement();
                    }

                    {
                        tw.WriteStartElement("fone");
                        // Same trimming and space removal as the prestador phone. Here too a null
                        // value throws and ends the method with false.
                        tw.WriteString(c.dest_fone.Trim().Replace(" ", ""));
                        tw.WriteEndElement();
                    }
                    {
                        // Optional like the prestador's fone2. Nothing is written when the value
                        // is null or empty.
                        if (!string.IsNullOrEmpty(c.dest_fone2))
                        {
                            tw.WriteStartElement("fone2");
                            tw.WriteString(c.dest_fone2.Trim().Replace(" ", ""));
                            tw.WriteEndElement();
                        }
                    }

                    // Closes TomS. Work-site, carrier, items, totals and invoices follow as
                    // siblings inside infNFSe.
                    tw.WriteEndElement();

                   

                    //Dados da Obra
                    await sDadosObra.BuscaDadosObra(SharedVariables.apps.StrConn, id_NFS);
                    // Rows whose xlog_obra is empty are skipped. Each remaining row produces one
                    // dadosDaObra element, so zero rows leave the section out. A null xlog_obra
                    // would throw on Equals and make the method return false.
                    var ObraInfo = sDadosObra.ListDadosObra.Where(x => !x.xlog_obra.Equals(""));
                    foreach (var d in ObraInfo)
                    {
                        // One dadosDaObra element per surviving row. Its children are written in a
                        // fixed order, and most of them are skipped when the column is empty.
                        tw.WriteStartElement("dadosDaObra");

                        {
                            tw.WriteStartElement("xLogObra");
                            tw.WriteString(d.xlog_obra);
                            tw.WriteEndElement();
                        }
                        // The optional work-site fields between here and xUfObra are written only
                        // when the column holds text. An empty or null column leaves its element
                        // out, so the element count varies per row.
                        if (!string.IsNullOrEmpty(d.xcompl_obra))
                        {
                            tw.WriteStartElement("xComplObra");
                            tw.WriteString(d.xcompl_obra);
                            tw.WriteEndElement();
                        }
                        if (!string.IsNullOrEmpty(d.vnumero_obra))
                        {
                            tw.WriteStartElement("vNumeroObra");
                            tw.WriteString(d.vnumero_obra);
                            tw.WriteEndElement();
                        }
                        if (!string.IsNullOrEmpty(d.xbairro_obra))
                        {
                            tw.WriteStartElement("xBairroObra");
                            tw.WriteString(d.xbairro_obra);
                            tw.WriteEndElement();
                        }
                        if (!string.IsNullOrEmpty(d.xcep_obra))
                        {
                            tw.WriteStartElement("xCepObra");
                            // Only the CEP passes through aux.SemFormatacao. The other work-site
                            // strings are written as stored.
                            tw.WriteString(aux.SemFormatacao(d.xcep_obra));
                            tw.WriteEndElement();
                        }
                        // The city code is numeric, so zero marks it as absent and the element is
                        // left out.
                        if (d.ccidade_obra != 0)
                        {
                            tw.WriteStartElement("cCidadeObra");
                            tw.WriteString(d.ccidade_obra.ToString());
                            tw.WriteEndElement();
                        }
                        if (!string.IsNullOrEmpty(d.xcidade_obra))
                        {
                            tw.WriteStartElement("xCidadeObra");
                            tw.WriteString(d.xcidade_obra);
                            tw.WriteEndElement();
                        }
                        if (!string.IsNullOrEmpty(d.xuf_obra))
                        {
                            tw.WriteStartElement("xUfObra");
                            tw.WriteString(d.xuf_obra);
                            tw.WriteEndElement();
                        }
                        {
                            // Country code and country name are written for every work-site row,
                            // even when the optional fields above were skipped.
                            tw.WriteStartElement("cPaisObra");
                            tw.WriteString(d.cpais_obra.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("xPaisObra");
                            tw.WriteString(d.xpais_obra.ToString());
                            tw.WriteEndElement();
                        }

                        tw.WriteEndElement();
                    }


                    //Dados da Transportadora
                    if (c.trans_vtipofrete == 0 || c.trans_vtipofrete == 1)
                    {
                        tw.WriteStartElement("transportadora");

                        {
                            tw.WriteStartElement("xNomeTrans");
                            tw.WriteString(c.trans_xnome.ToString());
                            tw.WriteEndElement();
                        }

                        {
                            tw.WriteStartElement("xCpfCnpjTrans");
                            // CNPJ, state registration and plate pass through aux.SemFormatacao.
                            // The carrier address, city, state and country strings after them are
                            // written as stored.
                            tw.WriteString(aux.SemFormatacao(c.trans_cnpj));
                            tw.WriteEndElement();
                        }

                        {
                            tw.WriteStartElement("xInscEstTrans");
                            tw.WriteString(aux.SemFormatacao(c.trans_xinsc_est));
                            tw.WriteEndElement();
                        }

                        {
                            tw.WriteStartElement("xPlacaTrans");
                            tw.WriteString(aux.SemFormatacao(c.trans_xplaca));
                            tw.WriteEndElement();
                        }

                        {
                            tw.WriteStartElement("xEndTrans");
                            tw.WriteString(c.trans_xend);
                            tw.WriteEndElement();
                        }

                        {
                            tw.WriteStartElement("cMunTrans");
                            tw.WriteString(c.trans_cmun.ToString());
                            tw.WriteEndElement();
                        }

                        {
                            tw.WriteStartElement("xMunTrans");
                            tw.WriteString(c.trans_xmun);
                            tw.WriteEndElement();
                        }

                        {
                            tw.WriteStartElement("xUfTrans");
                            tw.WriteString(c.trans_uf);
                            tw.WriteEndElement();
                        }

                        {
                            tw.WriteStartElement("cPaisTrans");
                            // trans_cpais is passed to WriteString directly, so here the country
                            // code is a string column, unlike the numeric codes elsewhere.
                            tw.WriteString(c.trans_cpais);
                            tw.WriteEndElement();
                        }

                        {
                            tw.WriteStartElement("xPaisTrans");
                            tw.WriteString(c.trans_xpais);
                            tw.WriteEndElement();
                        }

                        // Inside this block the freight type is 0 or 1. vTipoFreteTrans is
                        // therefore written here with that same value.
                        if (c.trans_vtipofrete == 0 || c.trans_vtipofrete == 1)
                        {
                            tw.WriteStartElement("vTipoFreteTrans");
                            tw.WriteString(c.trans_vtipofrete.ToString());
                            tw.WriteEndElement();
                        }

                        tw.WriteEndElement();
                    }

                    // Reset for each header so item numbers start at 1 in every file. The
                    // increment comes before the write, so the first det carries nItem 1.
                    nItem = 0;

                    // Dados do Produto/Serviço
                    foreach (var p in s_prod.ListaNFSeServ(StrCnn, c.id, 0))
                    {
                        nItem = nItem + 1;
                        tw.WriteStartElement("det");
                        {
                            tw.WriteStartElement("nItem");
                            tw.WriteString(nItem.ToString());
                            tw.WriteEndElement();
                        }

                      

                        tw.WriteStartElement("serv");
                        
                        {
                            tw.WriteStartElement("cServ");
                            tw.WriteString(p.cserv.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("cLCServ");
                            // The "0000" format pads the code with leading zeros to four digits.
                            // 107 becomes "0107", and 1401 stays "1401".
                            tw.WriteString(p.clcserv.ToString("0000"));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("xServ");
                            tw.WriteString(p.xserv.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("localTributacao");
                            tw.WriteString(p.localtributacao.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("localVerifResServ");
                            tw.WriteString(p.localverifresserv.ToString());
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("uTrib");
                            tw.WriteString(p.utrib);
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("qTrib");
                            // The quantity keeps however many decimals ToString gives; only the
                            // comma is swapped. Under a comma-decimal culture 2.5 comes out as
                            // "2,5" and is written "2.5", while 3 is written "3".
                            tw.WriteString((p.qtrib.ToString()).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vUnit");
                            // Money values use "0.00": two decimals, no thousands separator, then
                            // any comma becomes a point. Under pt-BR 1234.5 formats as "1234,50"
                            // and is written "1234.50". Every monetary field below follows the
                            // same rule.
                            tw.WriteString(string.Format("{0:0.00}", p.vunit).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vServ");
                            tw.WriteString(string.Format("{0:0.00}", p.vserv).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vDesc");
                            tw.WriteString(string.Format("{0:0.00}", p.vdesc).Replace(",", "."));
                            tw.WriteEndElement();
                        }

                        {
                            // From vBCISS to vRetPISPASEP the item carries base, rate and amount
                            // triples for ISS, INSS, IR, COFINS, CSLL and PIS/PASEP, plus vRed.
                            // All of them are written even when zero.
                            tw.WriteStartElement("vBCISS");
                            tw.WriteString(string.Format("{0:0.00}", p.vbciss).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("pISS");
                            tw.WriteString(string.Format("{0:0.00}", p.piss).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vISS");
                            tw.WriteString(string.Format("{0:0.00}", p.viss).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vBCINSS");
                            tw.WriteString(string.Format("{0:0.00}", p.vbcinss).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("pRetINSS");
                            tw.WriteString(string.Format("{0:0.00}", p.pretinss).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vRetINSS");
                            tw.WriteString(string.Format("{0:0.00}", p.vretinss).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vRed");
                            tw.WriteString(string.Format("{0:0.00}", p.vred).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vBCRetIR");
                            tw.WriteString(string.Format("{0:0.00}", p.vbcret_ir).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("pRetIR");
                            tw.WriteString(string.Format("{0:0.00}", p.pret_ir).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vRetIR");
                            tw.WriteString(string.Format("{0:0.00}", p.vret_ir).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vBCCOFINS");
                            tw.WriteString(string.Format("{0:0.00}", p.vbccofins).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("pRetCOFINS");
                            tw.WriteString(string.Format("{0:0.00}", p.pretcofins).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vRetCOFINS");
                            tw.WriteString(string.Format("{0:0.00}", p.vretcofins).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vBCCSLL");
                            tw.WriteString(string.Format("{0:0.00}", p.vbccsll).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("pRetCSLL");
                            tw.WriteString(string.Format("{0:0.00}", p.pretcsll).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vRetCSLL");
                            tw.WriteString(string.Format("{0:0.00}", p.vretcsll).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vBCPISPASEP");
                            tw.WriteString(string.Format("{0:0.00}", p.vbcpispasep).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("pRetPISPASEP");
                            tw.WriteString(string.Format("{0:0.00}", p.pretpispasep).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        {
                            tw.WriteStartElement("vRetPISPASEP");
                            tw.WriteString(string.Format("{0:0.00}", p.vretpispasep).Replace(",", "."));
                            tw.WriteEndElement();
                        }

                        // Closes serv. ISSST, when written, becomes a sibling of serv inside the
                        // same det.
                        tw.WriteEndElement();



                        // The ISSST block is written only when presp_issqn is exactly 1. Any other
                        // value leaves det with just nItem and serv.
                        if (p.presp_issqn == 1)
                        {
                            tw.WriteStartElement("ISSST");
                            {
                                tw.WriteStartElement("vRedBCST");
                                tw.WriteString(string.Format("{0:0.00}", p.vredbcst).Replace(",", "."));
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("vBCST");
                                tw.WriteString(string.Format("{0:0.00}", p.vbcst).Replace(",", "."));
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("pISSST");
                                tw.WriteString(string.Format("{0:0.00}", p.pissst).Replace(",", "."));
                                tw.WriteEndElement();
                            }
                            {
                                tw.WriteStartElement("vISSST");
                                tw.WriteString(string.Format("{0:0.00}", p.vissst).Replace(",", "."));
                                tw.WriteEndElement();
                            }
                            tw.WriteEndElement();
                        }

                        // Closes det, ending this item before the next row of the loop.
                        tw.WriteEndElement();
                    }


                    // The totals come from header columns, not from adding up the det items here.
                    // If items and header disagree, the file carries both values as they are.
                    tw.WriteStartElement("total");
                    {
                        tw.WriteStartElement("vServ");
                        tw.WriteString(string.Format("{0:0.00}", c.vserv).Replace(",", "."));
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("vRedBCCivil");
                        tw.WriteString(string.Format("{0:0.00}", c.vredbccivil).Replace(",", "."));
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("vDesc");
                        tw.WriteString(string.Format("{0:0.00}", c.vdesc).Replace(",", "."));
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("vtNF");
                        tw.WriteString(string.Format("{0:0.00}", c.vtnf).Replace(",", "."));
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("vtLiq");
                        tw.WriteString(string.Format("{0:0.00}", c.vtliq).Replace(",", "."));
                        tw.WriteEndElement();
                    }
                    // Ret is nested inside total. It is closed before vtLiqFaturas, which is
                    // written directly under total again.
                    tw.WriteStartElement("Ret");
                    {
                        tw.WriteStartElement("vRetIR");
                        tw.WriteString(string.Format("{0:0.00}", c.vret_ir).Replace(",", "."));
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("vRetPISPASEP");
                        tw.WriteString(string.Format("{0:0.00}", c.vret_pispasep).Replace(",", "."));
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("vRetCOFINS");
                        tw.WriteString(string.Format("{0:0.00}", c.vret_cofins).Replace(",", "."));
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("vRetCSLL");
                        tw.WriteString(string.Format("{0:0.00}", c.vret_csll).Replace(",", "."));
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("vRetINSS");
                        tw.WriteString(string.Format("{0:0.00}", c.vret_inss).Replace(",", "."));
                        tw.WriteEndElement();
                    }
                    tw.WriteEndElement();                
                    {
                        tw.WriteStartElement("vtLiqFaturas");
                        tw.WriteString(string.Format("{0:0.00}", c.vtliqfaturas).Replace(",", "."));
                        tw.WriteEndElement();
                    }

                    // ISS holds exactly one base/amount pair. A positive vbcstiss selects vBCSTISS
                    // and vSTISS; zero or a negative value selects vBCISS and vISS. For example,
                    // vbcstiss 0 with vbciss 500 writes vBCISS 500.00 and the matching vISS.
                    tw.WriteStartElement("ISS");
                    {
                        if (c.vbcstiss > 0)
                        {
                            tw.WriteStartElement("vBCSTISS");
                            tw.WriteString(string.Format("{0:0.00}", c.vbcstiss).Replace(",", "."));
                            tw.WriteEndElement();

                            tw.WriteStartElement("vSTISS");
                            tw.WriteString(string.Format("{0:0.00}", c.vstiss).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                        else
                        {
                            tw.WriteStartElement("vBCISS");
                            tw.WriteString(string.Format("{0:0.00}", c.vbciss).Replace(",", "."));
                            tw.WriteEndElement();


                            tw.WriteStartElement("vISS");
                            tw.WriteString(string.Format("{0:0.00}", c.viss).Replace(",", "."));
                            tw.WriteEndElement();
                        }
                    }
                    tw.WriteEndElement();

                    // Closes total. Invoices and the infAdic elements follow as siblings inside
                    // infNFSe.
                    tw.WriteEndElement();

                    // Loads the receivable titles for this header and client into
                    // s_Duplicata.ListCadTitulo. The list must be loaded before the count test
                    // below reads it.
                    await s_Duplicata.ListaCadTitulo(StrCnn, 0, c.id, 0, 0, 0, c.dest_id, "REC");
                    if (s_Duplicata.ListCadTitulo.Count > 0)
                    {
                        // Set when at least one title has payment method "14" or "15". Titles with
                        // other codes do not set it.
                        var GerarTitulo = false;
                        foreach (ViewModel.classCadastroTitulo x in s_Duplicata.ListCadTitulo)
                        {
                            if (x.metodpag_nfe.Equals("14") || x.metodpag_nfe.Equals("15"))
                            {
                                GerarTitulo = true;
                            }
                        }

                        // When the flag is set, every loaded title is written, not only the ones
                        // that matched. For example, three titles where only the second has "15"
                        // produce three fat elements numbered 1, 2 and 3.
                        if (GerarTitulo)
                        {
                            tw.WriteStartElement("faturas");

                            // Invoice numbering starts at 1 and rises by one per title, in list
                            // order. It is independent of the item numbering above.
                            var Totalizador = 1;
                            foreach (ViewModel.classCadastroTitulo x in s_Duplicata.ListCadTitulo)
                            {
                                tw.WriteStartElement("fat");

                                tw.WriteStartElement("nItem");
                                tw.WriteString(Totalizador.ToString());
                                tw.WriteEndElement();

                                tw.WriteStartElement("nFat");
                                tw.WriteString(x.ndup.ToString());
                                tw.WriteEndElement();

                                tw.WriteStartElement("dVenc");
                                tw.WriteString(x.dvenc.ToString("yyyy-MM-dd"));
                                tw.WriteEndElement();

                                tw.WriteStartElement("vFat");
                                // Same money rule as the items: two decimals, with a comma turned
                                // into a point.
                                tw.WriteString(string.Format("{0:0.00}", x.vdup).Replace(",", "."));
                                tw.WriteEndElement();

                                tw.WriteEndElement();
                                Totalizador = Totalizador + 1;
                            }

                            tw.WriteEndElement();
                        }
                    }

                    tw.WriteStartElement("infAdicLT");
                    {
                        // The infAdic elements are written as direct children of infNFSe, after
                        // the optional faturas block and in the order LT, ES, the split infAdic
                        // lines, then AT.
                        tw.WriteString(c.infadiclt.ToString());
                    }
                    tw.WriteEndElement();

                    tw.WriteStartElement("infAdicES");
                    {
                        tw.WriteString(c.infadices);
                    }
                    tw.WriteEndElement();

                    // The free text is split on carriage returns, and each piece becomes its own
                    // infAdic element with any line feed removed. "linha1\r\nlinha2" yields
                    // "linha1" and "linha2". An empty string still yields one empty infAdic, and a
                    // null value throws, which makes the method return false.
                    string[] myArrayInfo = c.infadic.Split('\r');
                    if (myArrayInfo != null)
                    {
                        foreach (var info in myArrayInfo)
                        {
                            tw.WriteStartElement("infAdic");
                            tw.WriteString(info.Replace("\n", "").Replace("\r", ""));
                            tw.WriteEndElement();
                        }
                    }

                    tw.WriteStartElement("infAdicAT");
                    {
                        tw.WriteString(c.infadicat.ToString());
                    }
                    tw.WriteEndElement();

                    // Closes infNFSe, the element AssinaNota signs.
                    tw.WriteEndElement();

                    // Closes NFS-e. The envioLote root is still open at this point.
                    tw.WriteEndElement();

                    // Close ends any element still open, which is the envioLote root, and releases
                    // the file. The file has to be closed before AssinaNota reloads it from the
                    // same path.
                    tw.Close();

                    // Signs the infNFSe element of the file just written. Certificate and signing
                    // problems only raise message boxes and do not change the true result. An
                    // exception while loading the file lands in the catch below and returns false.
                    AssinaNota(Caminho, CaminhoCetificado, SenhaCertificado, "infNFSe");
                }
                catch (Exception erro)
                {
                    // The first header that throws stops the loop and reports false. Files already
                    // written for earlier headers stay on disk.
                    return false;
                }

            }
            // Reached when every header succeeded, and also when the lookup returned no header at
            // all.
            return true;
        }

        #region TAGS de Controle    

        /// <summary>
        /// Writes sCritica&lt;refnf&gt;.xml with a pedidoStatusLote root holding the emitter CNPJ
        /// and the batch number clote, then signs the root. It shares the folder rules of
        /// CriaXMLNFSe, but it returns nothing. Any exception ends that header's attempt without a
        /// message.
        /// </summary>
        public void SolicitaCritica(string StrCnn, int id_NFS, string CaminhoCetificado, string SenhaCertificado)
        {
            string Caminho;
            string CamPasta;

            foreach (var c in s_NfSCab.ListaNFSeCab(StrCnn, "ID", id_NFS.ToString()))
            {
                // Same month folder as the invoice file, taken from the clock at call time. A
                // status request made in a later month lands in that month's folder, not next to
                // the envioLote file.
                var Mes =  DateTime.Now.Date.Month + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DateTime.Now.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")));
                CamPasta = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\" + aux.FormatCNPJ(c.emi_cnpj).Replace("/", "-") + "\\XML_SERVICO\\" + DateTime.Now.Year + "\\" + Mes.ToUpper() + "\\" + c.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\";

                CamPasta = CamPasta.Replace("...", "");
                try
                {

                    if (!Directory.Exists(CamPasta))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(CamPasta);
                    }

                    // The "sCritica" prefix keeps this request from overwriting the envioLote
                    // file, which is named by refnf alone.
                    Caminho = CamPasta + "sCritica" + c.refnf + ".xml";

                    UTF8Encoding UTF8 = new UTF8Encoding();
                    XmlTextWriter tw = new XmlTextWriter(Caminho, UTF8);

                    tw.WriteStartDocument();

                    tw.WriteStartElement("pedidoStatusLote");
                    tw.WriteAttributeString("versao", "1.0");
                    {
                        tw.WriteStartElement("CNPJ");
                        tw.WriteString(c.emi_cnpj.ToString());
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("cLote");
                        // clote is read from the header row, so this request works only after the
                        // header holds a batch number.
                        tw.WriteString(c.clote.ToString());
                        tw.WriteEndElement();
                    }

                    tw.WriteEndElement();

                    tw.Close();
                    // Signs using the root name as the tag, so the whole request is covered.
                    AssinaNota(Caminho, CaminhoCetificado, SenhaCertificado, "pedidoStatusLote");
                }
                catch (Exception erro)
                {
                }
            }
        }

        /// <summary>
        /// Writes sLote&lt;refnf&gt;.xml asking for the batch that holds this invoice, then signs
        /// it. Errors are caught per header and produce neither a message nor a result.
        /// </summary>
        public void SolicitaLoteNFSe(string StrCnn, int id_NFS, string CaminhoCetificado, string SenhaCertificado)
        {
            string Caminho;
            string CamPasta;

            foreach (var c in s_NfSCab.ListaNFSeCab(StrCnn, "ID", id_NFS.ToString()))
            {
                var Mes =  DateTime.Now.Date.Month + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DateTime.Now.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")));
                CamPasta = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\" + aux.FormatCNPJ(c.emi_cnpj).Replace("/", "-") + "\\XML_SERVICO\\" + DateTime.Now.Year + "\\" + Mes.ToUpper() + "\\" + c.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\";

                CamPasta = CamPasta.Replace("...", "");
                try
                {

                    if (!Directory.Exists(CamPasta))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(CamPasta);
                    }

                    Caminho = CamPasta + "sLote" + c.refnf + ".xml";

                    UTF8Encoding UTF8 = new UTF8Encoding();
                    XmlTextWriter tw = new XmlTextWriter(Caminho, UTF8);

                    tw.WriteStartDocument();

                    tw.WriteStartElement("pedidoLoteNFSe");
                    tw.WriteAttributeString("versao", "1.0");
                    {
                        tw.WriteStartElement("CNPJ");
                        tw.WriteString(c.emi_cnpj.ToString());
                        tw.WriteEndElement();
                    }

                    {
                        // notaInicial and notaFinal both take this invoice's own number, so the
                        // requested range covers just one note.
                        tw.WriteStartElement("notaInicial");
                        tw.WriteString(c.nnfs_e.ToString());
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("notaFinal");
                        tw.WriteString(c.nnfs_e.ToString());
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("serieNotaFiscal");
                        // serie is passed to WriteString directly, so here it is used as a string.
                        // Elsewhere the code writes it through ToString.
                        tw.WriteString(c.serie);
                        tw.WriteEndElement();
                    }

                    tw.WriteEndElement();

                    tw.Close();
                    AssinaNota(Caminho, CaminhoCetificado, SenhaCertificado, "pedidoLoteNFSe");
                }
                catch (Exception erro)
                {
                  
                }
            }
        }

        /// <summary>
        /// Writes sXML&lt;refnf&gt;.xml with a pedidoNFSe root asking for the XML of this invoice
        /// by its access key, then signs the root. Exceptions are swallowed per header.
        /// </summary>
        public void SolicitaXML_NFSe(string StrCnn, int id_NFS, string CaminhoCetificado, string SenhaCertificado)
        {
            string Caminho;
            string CamPasta;

            foreach (var c in s_NfSCab.ListaNFSeCab(StrCnn, "ID", id_NFS.ToString()))
            {
                var Mes =  DateTime.Now.Date.Month + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DateTime.Now.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")));
                CamPasta = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\" + aux.FormatCNPJ(c.emi_cnpj).Replace("/", "-") + "\\XML_SERVICO\\" + DateTime.Now.Year + "\\" + Mes.ToUpper() + "\\" + c.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\";

                CamPasta = CamPasta.Replace("...", "");
                try
                {

                    if (!Directory.Exists(CamPasta))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(CamPasta);
                    }

                    Caminho = CamPasta + "sXML" + c.refnf + ".xml";

                    UTF8Encoding UTF8 = new UTF8Encoding();
                    XmlTextWriter tw = new XmlTextWriter(Caminho, UTF8);

                    tw.WriteStartDocument();

                    tw.WriteStartElement("pedidoNFSe");
                    tw.WriteAttributeString("versao", "1.0");
                    {
                        tw.WriteStartElement("CNPJ");
                        tw.WriteString(c.emi_cnpj.ToString());
                        tw.WriteEndElement();
                    }

                    {
                        tw.WriteStartElement("chvAcessoNFS-e");
                        // refnf serves as the access key, the same value that names every file of
                        // this invoice.
                        tw.WriteString(c.refnf);
                        tw.WriteEndElement();
                    }

                    tw.WriteEndElement();


                    tw.Close();
                    AssinaNota(Caminho, CaminhoCetificado, SenhaCertificado, "pedidoNFSe");
                }
                catch (Exception erro)
                {
              
                }
            }
        }

        /// <summary>
        /// Writes the PDF request under a PDF subfolder of the client folder, then signs its
        /// pedidoNFSePDF root. The file name carries the pdf prefix, but the content is XML.
        /// </summary>
        public void SolicitaPDF(string StrCnn, int id_NFS, string CaminhoCetificado, string SenhaCertificado)
        {
            string Caminho;
            string CamPasta;

            foreach (var c in s_NfSCab.ListaNFSeCab(StrCnn, "ID", id_NFS.ToString()))
            {
                var Mes =  DateTime.Now.Date.Month + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DateTime.Now.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")));
                // Same path rule as the other requests plus a trailing PDF folder. The "..."
                // removal and CreateDirectory below therefore apply to that deeper path.
                CamPasta = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\" + aux.FormatCNPJ(c.emi_cnpj).Replace("/", "-") + "\\XML_SERVICO\\" + DateTime.Now.Year + "\\" + Mes.ToUpper() + "\\" + c.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\PDF\\";

                CamPasta = CamPasta.Replace("...", "");
                try
                {

                    if (!Directory.Exists(CamPasta))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(CamPasta);
                    }

                    Caminho = CamPasta + "pdf" + c.refnf + ".xml";

                    UTF8Encoding UTF8 = new UTF8Encoding();
                    XmlTextWriter tw = new XmlTextWriter(Caminho, UTF8);

                    tw.WriteStartDocument();

                    tw.WriteStartElement("pedidoNFSePDF");
                    tw.WriteAttributeString("versao", "1.0");
                    {
                        tw.WriteStartElement("CNPJ");
                        tw.WriteString(c.emi_cnpj.ToString());
                        tw.WriteEndElement();
                    }
                    {
                        // Number range and emission-date range both start and end on this one
                        // invoice, so the request selects a single note.
                        tw.WriteStartElement("notaInicial");
                        tw.WriteString(c.nnfs_e.ToString());
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("notaFinal");
                        tw.WriteString(c.nnfs_e.ToString());
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("emissaoInicial");
                        // Unlike the folder, this date comes from the invoice's emission date
                        // demi, not from the clock.
                        tw.WriteString(c.demi.ToString("yyyy-MM-dd"));
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("emissaoFinal");
                        tw.WriteString(c.demi.ToString("yyyy-MM-dd"));
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("serieNotaFiscal");
                        tw.WriteString(c.serie);
                        tw.WriteEndElement();
                    }

                    tw.WriteEndElement();


                    tw.Close();
                    AssinaNota(Caminho, CaminhoCetificado, SenhaCertificado, "pedidoNFSePDF");
                }
                catch (Exception erro)
                {
                   
                }
            }
        }

        #endregion

        #region Cancelamento
        /// <summary>
        /// Writes cancel&lt;refnf&gt;.xml into a CANCELADAS subfolder of the client folder, with
        /// the emitter CNPJ, the access key refnf and a fixed motivo, then signs the pedCancelaNFSe
        /// root. The header row supplies no reason, and exceptions are swallowed per header.
        /// </summary>
        public void SolicitaCancelamento(string StrCnn, int id_NFS, string CaminhoCetificado, string SenhaCertificado)
        {
            string Caminho;
            string CamPasta;

            foreach (var c in s_NfSCab.ListaNFSeCab(StrCnn, "ID", id_NFS.ToString()))
            {
                var Mes =  DateTime.Now.Date.Month + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DateTime.Now.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")));
                CamPasta = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\" + aux.FormatCNPJ(c.emi_cnpj).Replace("/", "-") + "\\XML_SERVICO\\" + DateTime.Now.Year + "\\" + Mes.ToUpper() + "\\" + c.dest_xnome.Replace("&", "E").Replace("/", "-") + "\\CANCELADAS\\";

                CamPasta = CamPasta.Replace("...", "");
                try
                {

                    if (!Directory.Exists(CamPasta))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(CamPasta);
                    }

                    Caminho = CamPasta + "cancel" + c.refnf + ".xml";

                    UTF8Encoding UTF8 = new UTF8Encoding();
                    XmlTextWriter tw = new XmlTextWriter(Caminho, UTF8);

                    tw.WriteStartDocument();

                    tw.WriteStartElement("pedCancelaNFSe");
                    tw.WriteAttributeString("versao", "1.0");
                    {
                        tw.WriteStartElement("CNPJ");
                        tw.WriteString(c.emi_cnpj.ToString());
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("chvAcessoNFS-e");
                        tw.WriteString(c.refnf.ToString());
                        tw.WriteEndElement();
                    }
                    {
                        tw.WriteStartElement("motivo");
                        // The reason code is a literal, so every cancellation written here carries
                        // the same motivo whatever the header row holds.
                        tw.WriteString("2");
                        tw.WriteEndElement();
                    }

                    tw.WriteEndElement();

                    tw.Close();
                    AssinaNota(Caminho, CaminhoCetificado, SenhaCertificado, "pedCancelaNFSe");
                }
                catch (Exception erro)
                {
                  
                }
            }
        }

        #endregion

        /// <summary>
        /// Reloads the file at Caminho, opens the certificate from CaminhoCetificado with
        /// SenhaCertificado, and passes the XML text, the tag, the certificate and the same path to
        /// the signing routine. Every request method calls it only after closing its writer. A
        /// certificate that cannot be opened shows a message and returns before any signing.
        /// </summary>
        public void AssinaNota(string Caminho, string CaminhoCetificado, string SenhaCertificado, string Tag)
        {
            var doc = new XmlDocument();
            // With PreserveWhitespace off, insignificant whitespace is dropped on load. The files
            // written above have no indentation, so the loaded text matches what was written.
            doc.PreserveWhitespace = false;
            // A missing or malformed file throws here, before the certificate's own try.
            // CriaXMLNFSe catches that and returns false; the other methods swallow it.
            doc.Load(Caminho);

            System.Security.Cryptography.X509Certificates.X509Certificate2 x509;
            try
            {
                // The certificate is read from a file path with a password. Any failure, whether a
                // wrong password, a missing file or an unreadable format, lands in the catch.
                x509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(CaminhoCetificado, SenhaCertificado);
            }
            catch (Exception erro)
            {
                // The method returns right after the message. The unsigned file stays on disk at
                // Caminho, and the caller is not told.
                MessageBox.Show("Seu Certificado digital não foi encontrado. Não é possível continuar sem um certificado digital.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var Assinatura = new NFe.AssinaturaDigital();
            // Gets the document as text instead of the XmlDocument, along with the path. The
            // routine reports its outcome only through the returned code that the switch reads.
            int retorno = Assinatura.Assinar(doc.InnerXml, Tag, x509,"",Caminho);


            // Code 0 shows nothing. Codes 1 to 7 each raise one fixed message, and any other code
            // falls through the switch with no message.
            switch (retorno)
            {
                case 0:
                  
                    break;
                case 1:
                    MessageBox.Show("Problema ao acessar o certificado digital - %exceção%");
                    break;
                case 2:
                    MessageBox.Show("Problemas no certificado digital");
                    break;
                case 3:
                    MessageBox.Show("XML mal formado + exceção");
                    break;
                case 4:
                    MessageBox.Show("A tag de assinatura %RefUri% inexiste");
                    break;
                case 5:
                    MessageBox.Show("A tag de assinatura %RefUri% não é unica");
                    break;
                case 6:
                    MessageBox.Show("Erro Ao assinar o documento - ID deve ser string %RefUri(Atributo)%");
                    break;
                case 7:
                    MessageBox.Show("Erro: Ao assinar o documento - %exceção%");
                    break;
            }
        }

    }
}
