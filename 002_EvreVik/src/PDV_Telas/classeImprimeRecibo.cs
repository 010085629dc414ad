/*
 * Prints the sale receipt for one sale id, choosing the path by paper type. "58" goes to
 * ClassImprimeCupom58mm, and "A4" builds and prints a DANFE through ClassCriaDanfeNFe. Any other
 * value builds the embedded report rlCupomRecibo. It loads the sale header and generates a QR code
 * image from the stored QR text, collects the TEF receipt lines, masks documents and phone, maps
 * the transport unit, and loads configuration, logo, products and payments into report data
 * sources and parameters. As in the booklet printer, Exportar renders EMF pages into _streams and
 * Imprimir must run after it to draw them. ImageModelRecibo turns the logo's aspect ratio into a
 * padding value for the report.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EvreVik.NFe;
using EvreVik.PDV_Telas;
using EvreVik.PDV_Telas.ClassesAux;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using Selects;
using ViewModel;
using ZXing;
using ZXing.Common;

namespace EvreVik.PDV_Telas
{
    public class classeImprimeRecibo
    {
        App app = System.Windows.Application.Current as App;
        SelectsPDV pdv = new SelectsPDV();
        classFoto auxLogo = new classFoto();
        SelectTef sDadosTef = new SelectTef();
        private SelectNfeCab s_NfeCab = new SelectNfeCab();
        private selectUnidades s_unidU = new selectUnidades();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        private SelectConfigGerais sConfig = new SelectConfigGerais();
        private SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        private SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        ClassImprimeCupom58mm Bobina58 = new ClassImprimeCupom58mm();
        private SelectPDV_Config_Imp80 sConfigImp80 = new SelectPDV_Config_Imp80();
        private EvreVik.Selects.SelectCongGeraisLogo s_Gerais = new EvreVik.Selects.SelectCongGeraisLogo();

        public LocalReport NFeRecibo;
        private string deviceInfo = "";
        /// <summary>
        /// Rendered pages in order; written by CreateStreamCallback, read by Pd_PrintPage through
        /// _streamAtual.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();
        private int _streamAtual = 0;

        /// <summary>
        /// Clears the old pages, then renders with the printer's margins; the engine requests one
        /// stream per page.
        /// </summary>
        public async Task Exportar(LocalReport relatorio, int id_impressora)
        {
            LimparStreams();
            Warning[] warnings;
            relatorio.Render("image", await CriarDeviceInfo(relatorio, id_impressora),
                CreateStreamCallback, out warnings);
        }

        private void LimparStreams()
        {
            foreach (var stream in _streams)
            {
                stream.Dispose();
            }

            _streams.Clear();
        }

        public Stream CreateStreamCallback(
          string name,
          string extension,
          Encoding encoding,
          string mimeType,
          bool willSeek)
        {
            var stream = new MemoryStream();
            _streams.Add(stream);
            return stream;
        }

        /// <summary>
        /// Margins are read per printer id and the last configuration row wins. Commas become dots
        /// so decimal margins stay valid in the XML.
        /// </summary>
        private async Task<string> CriarDeviceInfo(LocalReport relatorio, int id_impressora)
        {
            ReportPageSettings pageSettings =
                relatorio.GetDefaultPageSettings();
            var tamanho = pageSettings.PaperSize.Height;
            await sConfigImp80.BuscaConfigImp80(SharedVariables.apps.StrConn, id_impressora);
            string PageValor = "";
            foreach (var cns in sConfigImp80.ListConfigImp80)
                PageValor =
                    "<DeviceInfo>" +
                        "<OutputFormat>EMF</OutputFormat>" +
                        "<PageWidth>8cm</PageWidth>" +
                        "<PageHeight>0cm</PageHeight>" +
                        "<MarginTop>" + cns.margin_top + "cm</MarginTop>" +
                        "<MarginLeft>" + cns.margin_left + "cm</MarginLeft>" +
                        "<MarginRight>" + cns.margin_right + "cm</MarginRight>" +
                        "<MarginBottom>" + cns.margin_bottom + "cm " + "</MarginBottom>" +
                    "</DeviceInfo>";

            return string.Format(CultureInfo.InvariantCulture,
                PageValor.Replace(",", "."));
        }

        /// <summary>
        /// Prints the pages of the last Exportar call to the named printer. Failures are caught and
        /// produce no error.
        /// </summary>
        public void Imprimir(LocalReport relatorio, string NomeImpressora)
        {
            try
            {
                using (PrintDocument pd = new PrintDocument())
                {
                    pd.PrinterSettings.PrinterName = NomeImpressora;

                    PageSettings ps = new PageSettings();
                    ReportPageSettings pageSettings =
                        relatorio.GetDefaultPageSettings();
                    ps.PaperSize = pageSettings.PaperSize;
                    ps.Margins = pageSettings.Margins;

                    pd.DefaultPageSettings = ps;
                    pd.PrintPage += Pd_PrintPage;

                    _streamAtual = 0;
                    pd.Print();

                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Called for each page. It rewinds the stream, draws the EMF over the whole page and keeps
        /// requesting pages until every stream has been used.
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            Stream pageToPrint = _streams[_streamAtual];
            pageToPrint.Seek(0, SeekOrigin.Begin);

            using (System.Drawing.Image image = new Metafile(pageToPrint))
            {
                e.Graphics.DrawImage(image, e.PageBounds);
            }

            _streamAtual++;
            e.HasMorePages = _streamAtual < _streams.Count;
        }

        /// <summary>
        /// The Recibo flag only reaches the A4 DANFE path. Like the booklet method, this is async
        /// void.
        /// </summary>
        public async void CupomFiscal(string ID_NFCe, string NomeImpressora, string TipoPapel, int id_impressora, bool Recibo)
        {
            if (TipoPapel.Equals("58"))
            {
                Bobina58.ImprimeCupom58mm("R", ID_NFCe, id_impressora, NomeImpressora);
                return;
            }
            else if (TipoPapel.Equals("A4"))
            {
                var Danfe = new ClassCriaDanfeNFe();
                NFeRecibo = await Danfe.CriaDanfeNFe(Aux.StringToInt(ID_NFCe),Recibo);
                Danfe.Exportar(NFeRecibo);
                Danfe.Imprimir(NFeRecibo, NomeImpressora);
                return;
            }
            string RazaoSocial = "";
            string txtValorPagar = "";
            int id_destinatario = 0;
            var NfeCab = await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", ID_NFCe);
            string fmt = "000.##";
            foreach (var x in NfeCab)
            {
                var Razao = x.emi_xnome + " - " + x.emi_logradouro + " - " + x.emi_cidade;
                id_destinatario = x.id_destinatario;
                var vNF = x.tot_vnf;
                var TotalDesconto = x.tot_vdesc;

                var qrValue = "";
                // The QR text is read for this sale id. When TipoVersao is "L", it is replaced by
                // the emitter's name, street and city, so the QR encodes that text.
                qrValue = await s_NfeCab.QRCode(SharedVariables.apps.StrConn, Convert.ToInt32(ID_NFCe));
                if (SharedVariables.apps.TipoVersao.Equals("L")) qrValue = x.emi_xnome + " - " + x.emi_logradouro + " - " + x.emi_cidade;

                // The QR image is 210 by 160 pixels with no quiet margin; its PNG bytes go into
                // imgbarra for the report.
                var barcodeWriter = new BarcodeWriter
                {
                    Format = BarcodeFormat.QR_CODE,
                    Options = new EncodingOptions
                    {
                        Height = 160,
                        Width = 210,
                        Margin = 0
                    }
                };
                using (var bitmap = barcodeWriter.Write(qrValue))
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    x.imgbarra = stream.ToArray();
                }
                // The address part before '?' is passed as the URL parameter, e.g. "abc?p=1"
                // yields "abc?". Text without '?' is passed whole with '?' appended.
                var URL = qrValue.Split('?');
                string RECIBO_TEF = "";
                // Loads the TEF return records of this sale for "VENDA" and concatenates the
                // values whose descricao is PWINFO_RCPTCHOLDER; the result becomes the
                // ComprovanteTEF parameter.
                await sDadosTef.BuscaRetornosTef(SharedVariables.apps.StrConn, x.id, 0, "VENDA");
                foreach (ClassRetTef cDadosDup in sDadosTef.ListRetsTef.Where(p => p.descricao.Equals("PWINFO_RCPTCHOLDER")))
                {
                    RECIBO_TEF += cDadosDup.valor;
                }


                try
                {
                    RazaoSocial = x.emi_xnome;

                    #region CONVERT NFE
                    String NovaChave = "";
                    // Splits the 44-character key into 11 groups of 4 separated by spaces. A key
                    // shorter than 44 but longer than 1 makes Substring throw, and the outer catch
                    // then skips the rest of the formatting below.
                    if (x.chave_nfe.Length > 1)
                    {  // A sua chave da NFe é aqui
                        for (int i = 0; i < 44; i += 4) // Faz o processo 11 vezes
                        {
                            NovaChave += x.chave_nfe.Substring(i, 4) + " "; // Quebra em 4 em 4
                        }
                        x.chave_nfe = NovaChave.TrimEnd();
                    }
                    #endregion
                    x.emi_cnpj = Convert.ToUInt64(x.emi_cnpj).ToString(@"00\.000\.000\/0000-00");
                    try
                    {
                        // Unlike the booklet, there is no id -10 check here; only a blank document
                        // becomes "NÃO IDENTIFICADO", and non-numeric values stay as they are.
                        if (x.dest_cnpj_cpf.Trim().Equals("") && !x.dest_cnpj_cpf.Equals("000.000.000-00"))
                        {
                            x.dest_cnpj_cpf = "NÃO IDENTIFICADO";
                        }
                        else
                        {
                            if (x.dest_cnpj_cpf.Length > 11)
                            {
                                x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"00\.000\.000\/0000-00");
                            }
                            else
                            {
                                x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"000\.000\.000\-00");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (x.dest_cnpj_cpf.Length > 11)
                        {
                            x.dest_cnpj_cpf = x.dest_cnpj_cpf;
                        }
                        else
                        {
                            x.dest_cnpj_cpf = x.dest_cnpj_cpf;
                        }
                    }

                    // Replaces the transport unit code with its description at the first matching
                    // code; with no match the code is kept.
                    await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
                    foreach (classUnidade xzz in s_unidU.ListUnidades)
                    {
                        if (x.transp_especie.Equals(xzz.sigla))
                        {
                            x.transp_especie = xzz.descricao;
                            break;
                        }
                    }
                    // Uses the same phone masks: more than 10 digits gets the five-digit mobile
                    // form.
                    if (x.emi_fone.Length > 10)
                        x.emi_fone = long.Parse(x.emi_fone).ToString("(00) 00000-0000");
                    else
                        x.emi_fone = long.Parse(x.emi_fone).ToString("(00) 0000-0000");

                }
                catch (Exception ex)
                {

                }
                var ListConfig = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
                var NFLogo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
                var NFProduto = await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn,
                    ID_NFCe, "ID_NFE", 0, "", "");
                var NFPagamentos = await pdv.ListaPagamentosCupom(SharedVariables.apps.StrConn, (uint)Convert.ToInt32(ID_NFCe));
                var dsNFCab = new ReportDataSource("nfeCab", NfeCab);
                var dsNFLogo = new ReportDataSource("dsLogo", NFLogo);
                var dsNFProduto = new ReportDataSource("nfeProd", NFProduto);
                var dsNFPagamentos = new ReportDataSource("nfePagamentos", NFPagamentos);
                // Builds the paid/to-pay label from payment codes, where "05" counts as to pay and
                // "98" is ignored. For payments 01 then 05 the label goes "VALOR PAGO" then "VALOR
                // PAGO/A PAGAR". For payments 05 then 01 it goes "VALOR A PAGAR" then "VALOR
                // PAGO/A PAGAR". Once the combined label is reached the loop stops. Only "98"
                // payments leave it empty.
                foreach (var cDadosDup in NFPagamentos)
                {
                    if (txtValorPagar.Equals("VALOR PAGO/A PAGAR"))
                    {
                        break;
                    }
                    else if (cDadosDup.metodpag_nfe.Equals("05") && txtValorPagar.Contains("VALOR PAGO"))
                        txtValorPagar += "/A PAGAR";
                    else if (!cDadosDup.metodpag_nfe.Equals("05") && !cDadosDup.metodpag_nfe.Equals("98") && txtValorPagar.Contains("A PAGAR"))
                        txtValorPagar = "VALOR PAGO/" + txtValorPagar.Replace("VALOR ", "");
                    else if (!cDadosDup.metodpag_nfe.Equals("05") && !cDadosDup.metodpag_nfe.Equals("98"))
                        txtValorPagar = "VALOR PAGO";
                    else if (cDadosDup.metodpag_nfe.Equals("05"))
                        txtValorPagar = "VALOR A PAGAR";
                }

                // The last logo row supplies the image used to compute PaddingLeft.
                ImageModelRecibo img = new ImageModelRecibo();
                foreach (var cDadosImg in NFLogo)
                {
                    img.Blob = cDadosImg.logo;
                }
                string custom_msg_cupom = "";
                foreach (var cDadosConfLogin in ListConfig)
                {
                    custom_msg_cupom = cDadosConfLogin.custom_msg_cupom;
                }

                NFeRecibo = new LocalReport();
                NFeRecibo.DataSources.Add(dsNFCab);
                NFeRecibo.DataSources.Add(dsNFLogo);
                NFeRecibo.DataSources.Add(dsNFProduto);
                // A product's barcode, when present, replaces its code, and descriptions are cut
                // to their first 44 characters.
                foreach (var prodx in s_NFeProduto.ListProduto)
                {
                    prodx.codigo_prod = string.IsNullOrEmpty(prodx.cod_barra) ? prodx.codigo_prod : prodx.cod_barra;
                    if (prodx.descricao.Length > 44) prodx.descricao = prodx.descricao.Substring(0, 44);
                }
                NFeRecibo.DataSources.Add(dsNFPagamentos);
                NFeRecibo.ReportEmbeddedResource = "EvreVik.Relatorios.rlCupomRecibo.rdlc";
                NFeRecibo.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));
                // The total is the sum of the product line totals, shown in currency format next
                // to the item count.
                decimal Total = s_NFeProduto.ListProduto.Sum(y => y.valor_total);
                NFeRecibo.SetParameters(new ReportParameter("qtd_itens", s_NFeProduto.ListProduto.Count().ToString()));
                NFeRecibo.SetParameters(new ReportParameter("totalVenda", string.Format("{0:C2}", Total)));
                // Builds a numeric format string for the report, e.g. 2 decimal places gives "N2".
                NFeRecibo.SetParameters(new ReportParameter("CasaDecimal", "N" + SharedVariables.apps.CasasDecimal.ToString()));
                NFeRecibo.SetParameters(new ReportParameter("URL", URL[0] + "?"));
                NFeRecibo.SetParameters(new ReportParameter("custom_msg_cupom", custom_msg_cupom));
                NFeRecibo.SetParameters(new ReportParameter("txtValorPagar", txtValorPagar));
                // The header values vNF and discount are formatted as currency in the current
                // culture.
                NFeRecibo.SetParameters(new ReportParameter("vNF", string.Format("{0:C2}", vNF)));
                NFeRecibo.SetParameters(new ReportParameter("TotalDesconto", string.Format("{0:C2}", TotalDesconto)));
                NFeRecibo.SetParameters(new ReportParameter("ComprovanteTEF", RECIBO_TEF));
            }
            // Rendering must complete before printing, since Imprimir reads the pages left in
            // _streams.
            await Exportar(NFeRecibo, id_impressora);
            Imprimir(NFeRecibo, NomeImpressora);
        }
    }

    /// <summary>
    /// Holds the logo bytes. Each padding property decodes the image again on every read and
    /// returns "0pt" when decoding yields null.
    /// </summary>
    public class ImageModelRecibo
    {
        public int ImgId { get; set; }
        public byte[] Blob { get; set; }

        classFoto auxFoto = new classFoto();

        public string PaddingLeft
        {
            get
            {
                var logo = auxFoto.DecodificarFoto(Blob);
                if (logo == null) return "0pt";
                // For a 200x100 logo the ratio is 2: 190 - 133.2 = 56.8, divided by 2.5 gives
                // 22.72, truncated to "22pt". A ratio of 3 gives -9.8 / 2.5 = -3.92, which
                // truncates to "-3pt".
                return (int)((190f - 66.6f * ((float)logo.Width / (float)logo.Height)) / 2.5f) + "pt";
            }
        }

        public string PaddingTop
        {
            get
            {
                var logo = auxFoto.DecodificarFoto(Blob);
                if (logo == null) return "0pt";
                // Uses height over width instead: a 100x200 logo gives 254 - 133.2 = 120.8, halved
                // to 60.4, giving "60pt".
                return (int)((254f - 66.6f * ((float)logo.Height / (float)logo.Width)) / 2f) + "pt";
            }
        }

    }
}
