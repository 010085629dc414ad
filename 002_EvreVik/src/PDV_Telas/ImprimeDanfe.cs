/*
 * Builds a fiscal sales receipt as a local report, renders it page by page into in-memory EMF
 * images and sends those pages to a named printer. When the paper type is "58" the work is handed
 * to ClassImprimeCupom58mm instead. Otherwise CupomFiscal loads the header, products, payments,
 * logo and settings, reformats several header fields and sets the report parameters. It then calls
 * Exportar, which fills _streams, and Imprimir, which reads them back through Pd_PrintPage using
 * _streamAtual. Both fields belong to the instance, so export and print must run in that order and
 * must not overlap with another receipt on the same object.
 */
using SharedVariables;
using ViewModel;
using Selects;
using EvreVik.Selects;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using System.IO;
using System.Drawing.Printing;
using EvreVik.Relatorios;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using EvreVik.ViewModel;
using EvreVik.PDV_Telas;
using EvreVik.PDV_Telas.ClassesAux;
using System.Threading.Tasks;

namespace EvreVik.PDV_Telas
{
    public class TotalVencimentos
    {
        public int id_mes { get; set; }
        public int Ano { get; set; }
        public string Mes { get; set; }
        public decimal Valor { get; set; }
        /// <summary>
        /// The constructor copies its four arguments into the properties of the same names, one to
        /// one.
        /// </summary>
        public TotalVencimentos(int id_mes, int Ano, string Mes, decimal Valor)
        {
            this.id_mes = id_mes;
            this.Ano = Ano;
            this.Mes = Mes;
            this.Valor = Valor;
        }
    }
    public class classeImprimeDanfe
    {
        private Selects.SelectsPDV pdv = new Selects.SelectsPDV();
        /// <summary>
        /// A new report is built for each header row in CupomFiscal, so the one exported and
        /// printed is the last built.
        /// </summary>
        public LocalReport DanfeNFe;
        private classFoto auxLogo = new classFoto();
        private SelectTef sDadosTef = new SelectTef();
        private SelectNfeCab s_NfeCab = new SelectNfeCab();
        private selectUnidades s_unidU = new selectUnidades();
        private SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        private SelectSomaTribIBPT Trib = new SelectSomaTribIBPT();
        private SelectConfigGerais sConfig = new SelectConfigGerais();
        private SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        private SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        private ClassImprimeCupom58mm Bobina58 = new ClassImprimeCupom58mm();
        private SelectPDV_Config_Imp80 sConfigImp80 = new SelectPDV_Config_Imp80();
        private EvreVik.Selects.SelectCongGeraisLogo s_Gerais = new EvreVik.Selects.SelectCongGeraisLogo();
        private App app = System.Windows.Application.Current as App;
        private string deviceInfo = string.Empty;
        /// <summary>
        /// Holds one MemoryStream per rendered page, in render order. CreateStreamCallback fills it
        /// during Render, and Pd_PrintPage reads it. The streams are disposed at the start of the
        /// next Exportar.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();
        /// <summary>
        /// Index of the next page to print. Imprimir resets it, and Pd_PrintPage advances it.
        /// </summary>
        private int _streamAtual;

        public async Task Exportar(LocalReport relatorio, int id_impressora)
        {
            // Pages from the previous receipt must go first, or they would be printed again ahead
            // of the new ones.
            LimparStreams();
            Warning[] warnings;
            // The renderer asks CreateStreamCallback for a stream for each page it produces. The
            // warnings it returns are not read.
            relatorio.Render("image", await CriarDeviceInfo(relatorio, id_impressora), CreateStreamCallback, out warnings);
        }

        private void LimparStreams()
        {
            foreach (Stream stream in _streams)
            {
                stream.Dispose();
            }
            _streams.Clear();
        }

        /// <summary>
        /// The stream is left at the position where the renderer stops writing. Pd_PrintPage
        /// rewinds it before reading.
        /// </summary>
        public Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek)
        {
            var stream = new MemoryStream();
            _streams.Add(stream);
            return stream;
        }

        /// <summary>
        /// Builds the device-info XML for EMF output 8cm wide, with margins taken from the
        /// printer's stored configuration. If several configuration rows exist, the last one wins;
        /// if there are none, the result is an empty string.
        /// </summary>
        private async Task<string> CriarDeviceInfo(LocalReport relatorio, int id_impressora)
        {
            var pageSettings = relatorio.GetDefaultPageSettings();
            int tamanho = pageSettings.PaperSize.Height;
            await sConfigImp80.BuscaConfigImp80(SharedVariables.apps.StrConn, id_impressora);
            string PageValor = "";

            foreach (var x in sConfigImp80.ListConfigImp80)
                PageValor = "<DeviceInfo><OutputFormat>EMF</OutputFormat>" +
                            "<PageWidth>8cm</PageWidth>" +
                            "<PageHeight>0cm</PageHeight>" +
                            "<MarginTop>" + x.margin_top + "cm</MarginTop>" +
                            "<MarginLeft>" + x.margin_left + "cm</MarginLeft>" +
                            "<MarginRight>" + x.margin_right + "cm</MarginRight>" +
                            "<MarginBottom>" + x.margin_bottom + "cm </MarginBottom></DeviceInfo>";
            // Replacing commas makes margins written with a comma decimal separator readable: a
            // margin of 0,5 becomes "0.5cm". The XML has no braces, so the format call returns the
            // text unchanged.
            return string.Format(CultureInfo.InvariantCulture, PageValor.Replace(",", "."));
        }
        /// <summary>
        /// Prints the pages already rendered into _streams, copying paper size and margins from the
        /// report's defaults. Any exception raised here is caught and discarded, so the caller gets
        /// no result either way.
        /// </summary>
        public void Imprimir(LocalReport relatorio, string NomeImpressora)
        {
            try
            {
                using (var pd = new PrintDocument())
                {
                    pd.PrinterSettings.PrinterName = NomeImpressora;
                    
                    PageSettings pageSettings = new PageSettings();
                    var auxRelatorio = relatorio.GetDefaultPageSettings();
                    
                    pageSettings.PaperSize = auxRelatorio.PaperSize;
                    pageSettings.Margins = auxRelatorio.Margins;

                    pd.DefaultPageSettings = pageSettings;

                    // The handler is attached to a new PrintDocument each call, and that document
                    // is disposed afterwards, so handlers do not pile up across receipts.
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
        /// Draws one EMF page stretched to the page bounds, then moves to the next page. With three
        /// streams it runs at indices 0, 1 and 2. After the third call 3 &lt; 3 is false and the
        /// job ends.
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            var stream = _streams[_streamAtual];
            stream.Seek(0, SeekOrigin.Begin);
            using (var metaFile = new Metafile(stream))
            {
                e.Graphics.DrawImage(metaFile, e.PageBounds);
            }
            _streamAtual++;
            e.HasMorePages = _streamAtual < _streams.Count;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions. Only the
        /// paper value "58" takes the 58mm path; any other value uses the report below.
        /// </summary>
        public async void CupomFiscal(string ID_NFCe, string NomeImpressora, string TipoPapel, int id_impressora)
        {
            if (TipoPapel.Equals("58"))
            {
                Bobina58.ImprimeCupom58mm("C", ID_NFCe, id_impressora, NomeImpressora);
            }
            else
            {
                string RazaoSocial = "";
                int id_destinatario = 0;
                string fmt = "000.##";
                string Tributos = "";
                string[] URL;

                // The loaded header list is itself the "nfeCab" data source, so the edits made to
                // x below appear on the receipt.
                await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", ID_NFCe);

                foreach (var x in s_NfeCab.ListNFeCab)
                {
                    id_destinatario = x.id_destinatario;
                    decimal vNF = x.tot_vnf;
                    decimal TotalDesconto = x.tot_vdesc;

                    string qrValue = await s_NfeCab.QRCode(SharedVariables.apps.StrConn, Convert.ToInt32(ID_NFCe));
                    // When no QR text is stored and the version flag is "L", a text built from the
                    // issuer's name, street and city is encoded instead.
                    if (string.IsNullOrEmpty(qrValue) && apps.TipoVersao.Equals("L"))
                        qrValue = x.emi_xnome + " - " + x.emi_logradouro + " - " + x.emi_cidade;

                    var writer = new BarcodeWriter
                    {
                        Format = BarcodeFormat.QR_CODE,
                        Options = new EncodingOptions
                        {
                            Height = 160,
                            Width = 210,
                            Margin = 0
                        }
                    };

                    using (var bitmap = writer.Write(qrValue))
                    using (var stream = new MemoryStream())
                    {
                        bitmap.Save(stream, ImageFormat.Png);
                        // The PNG bytes are stored on the header row so the report can read the QR
                        // image from the header data source.
                        x.imgbarra = stream.ToArray();
                    }
                    // Only the part before the first '?' is kept, later shown with "?" appended:
                    // "a?b" gives "a?".
                    URL = qrValue.Split('?');

                    string RECIBO_TEF = "";
                    await sDadosTef.BuscaRetornosTef(SharedVariables.apps.StrConn, x.id, 0, "VENDA");
                    // Every value with this description is joined, in list order, into a single
                    // receipt text.
                    foreach (var z in sDadosTef.ListRetsTef.Where(p => p.descricao.Equals("PWINFO_RCPTCHOLDER")))
                    {
                        RECIBO_TEF += z.valor;
                    }
                    // If any step in this block throws, the remaining formatting steps are skipped
                    // and the fields keep the values they had at that point.
                    try
                    {
                        RazaoSocial = x.emi_xnome;

                        //Formatação da Chave para aparecer no Cupom
                        string NovaChave = "";
                        // Splits the 44-character key into 11 groups of 4 separated by spaces. A
                        // key shorter than 44 makes Substring throw, which the surrounding catch
                        // absorbs.
                        if (x.chave_nfe.Length > 1)
                        {
                            for (int i = 0; i < 44; i += 4)
                            {
                                NovaChave += x.chave_nfe.Substring(i, 4) + " ";
                            }
                            x.chave_nfe = NovaChave.TrimEnd();
                        }

                        //Calculo Tributos
                        await Trib.BuscaValorTributos(SharedVariables.apps.StrConn, x.id);
                        // If several rows come back, the last row's text wins. The C2 format uses
                        // the current culture's currency symbol.
                        foreach (var k in Trib.ListValorTributos)
                        {
                            Tributos = "Trib. Aprox. " + string.Format("{0:C2}", k.ValorTributoNacional)
                                + " Federal, " + string.Format("{0:C2}", k.ValorTributoEstadual) + " Estadual\r\n"
                                + "Fonte: IBPT";
                        }

                        //Formatação do campo CNPJ
                        x.emi_cnpj = Convert.ToUInt64(x.emi_cnpj).ToString(@"00\.000\.000\/0000-00");

                        //Formatação do campo CPF/CNPJ do cliente ou DESTINATÁRIO NÃO IDENTIFICADO

                        try
                        {
                            // An empty document prints as "NÃO IDENTIFICADO" with no name. More
                            // than 11 characters takes the company mask; otherwise the personal
                            // mask applies, so 12345678909 becomes 123.456.789-09. If parsing
                            // fails, the value stays as read.
                            if (x.dest_cnpj_cpf.Trim().Equals(""))
                            {
                                x.dest_cnpj_cpf = "NÃO IDENTIFICADO";
                                x.dest_razao_social = "";
                            }
                            else
                                if (x.dest_cnpj_cpf.Length > 11)
                            {
                                x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"00\.000\.000\/0000-00");
                            }
                            else
                                x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"000\.000\.000\-00");

                        }
                        catch (Exception ex)
                        {
                            if (x.dest_cnpj_cpf.Length > 11)
                            {
                                x.dest_cnpj_cpf = x.dest_cnpj_cpf;
                            }
                            else
                                x.dest_cnpj_cpf = x.dest_cnpj_cpf;
                        }

                        await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
                        // The first unit whose abbreviation matches replaces the transport species
                        // with its description. With no match, the abbreviation stays.
                        foreach (var z in s_unidU.ListUnidades)
                        {
                            if (x.transp_especie.Equals(z.sigla))
                            {
                                x.transp_especie = z.descricao;
                                break;
                            }
                        }

                        // More than 10 digits takes the mobile mask; otherwise the landline mask
                        // applies, so 1133334444 becomes (11) 3333-4444.
                        if (x.emi_fone.Length > 10)
                            x.emi_fone = long.Parse(x.emi_fone).ToString(@"(00) 00000-0000");
                        else
                            x.emi_fone = long.Parse(x.emi_fone).ToString(@"(00) 0000-0000");

                    }
                    catch (Exception ex) { }

                    var NFLogo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);

                    var NFProduto = await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, ID_NFCe, "ID_NFE", 0, "", "");
                    // The barcode, when present, replaces the product code on the receipt, and
                    // descriptions are cut to 44 characters.
                    foreach (var y in s_NFeProduto.ListProduto)
                    {
                        y.codigo_prod = string.IsNullOrEmpty(y.cod_barra) ? y.codigo_prod : y.cod_barra;
                        if (y.descricao.Length > 44) y.descricao = y.descricao.Substring(0, 44);
                    }

                    var NFPagamentos = await pdv.ListaPagamentosCupom(SharedVariables.apps.StrConn, (uint)Convert.ToInt32(ID_NFCe));
                    var ListConfig = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);

                    var dsNFCab = new ReportDataSource("nfeCab", s_NfeCab.ListNFeCab);
                    var dsNFLogo = new ReportDataSource("dsLogo", NFLogo);
                    var dsNFProduto = new ReportDataSource("nfeProd", NFProduto);
                    var dsNFPagamentos = new ReportDataSource("nfePagamentos", NFPagamentos);

                    string txtValorPagar = "";
                    // Code "05" counts as "to pay", "98" is ignored, and any other code counts as
                    // "paid". Payments 01 then 05 give "VALOR PAGO", then "VALOR PAGO/A PAGAR",
                    // and the loop stops. Payments 05 then 01 give "VALOR A PAGAR", then "VALOR
                    // PAGO/A PAGAR". A lone 98 leaves the label empty.
                    foreach (Pagamentos pp in NFPagamentos)
                    {
                        if (txtValorPagar.Equals("VALOR PAGO/A PAGAR"))
                        {
                            break;
                        }
                        else if (pp.metodpag_nfe.Equals("05") && txtValorPagar.Contains("VALOR PAGO")) txtValorPagar += "/A PAGAR";
                        else if (!pp.metodpag_nfe.Equals("05") && !pp.metodpag_nfe.Equals("98") && txtValorPagar.Contains("A PAGAR")) txtValorPagar = "VALOR PAGO/" + txtValorPagar.Replace("VALOR ", "");
                        else if (!pp.metodpag_nfe.Equals("05") && !pp.metodpag_nfe.Equals("98")) txtValorPagar = "VALOR PAGO";
                        else if (pp.metodpag_nfe.Equals("05")) txtValorPagar = "VALOR A PAGAR";
                    }

                    var img = new ImageModel();
                    // The last logo row's bytes are used; they decide the PaddingLeft parameter
                    // below.
                    foreach (var y in NFLogo)
                    {
                        img.Blob = y.logo;
                    }

                    string custom_msg_cupom = "";
                    foreach (var y in ListConfig)
                    {
                        custom_msg_cupom = y.custom_msg_cupom;
                    }

                    DanfeNFe = new LocalReport();
                    DanfeNFe.DataSources.Add(dsNFCab);
                    DanfeNFe.DataSources.Add(dsNFLogo);
                    DanfeNFe.DataSources.Add(dsNFProduto);
                    DanfeNFe.DataSources.Add(dsNFPagamentos);

                    DanfeNFe.ReportEmbeddedResource = "EvreVik.Relatorios.rlCupomFiscal.rdlc";
                    DanfeNFe.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));

                    // The total sums every product line's valor_total. CasaDecimal becomes a
                    // numeric format such as "N2" when apps.CasasDecimal is 2.
                    decimal Total = s_NFeProduto.ListProduto.Sum(y => y.valor_total);
                    DanfeNFe.SetParameters(new ReportParameter("qtd_itens", s_NFeProduto.ListProduto.Count().ToString()));
                    DanfeNFe.SetParameters(new ReportParameter("totalVenda", string.Format("{0:C2}", Total)));
                    DanfeNFe.SetParameters(new ReportParameter("CasaDecimal", "N" + apps.CasasDecimal.ToString()));
                    DanfeNFe.SetParameters(new ReportParameter("URL", URL[0] + "?"));
                    DanfeNFe.SetParameters(new ReportParameter("custom_msg_cupom", custom_msg_cupom));

                    DanfeNFe.SetParameters(new ReportParameter("txtValorPagar", txtValorPagar));
                    DanfeNFe.SetParameters(new ReportParameter("vNF", string.Format("{0:C2}", vNF)));
                    DanfeNFe.SetParameters(new ReportParameter("TotalDesconto", string.Format("{0:C2}", TotalDesconto)));
                    DanfeNFe.SetParameters(new ReportParameter("Tributos", Tributos));
                    DanfeNFe.SetParameters(new ReportParameter("ComprovanteTEF", RECIBO_TEF));
                }

                // Export must come first, because Imprimir only prints what Exportar has placed in
                // _streams.
                await Exportar(DanfeNFe, id_impressora);
                Imprimir(DanfeNFe, NomeImpressora);
            }
        }
    }

    /// <summary>
    /// Each padding property decodes Blob again on every read. If decoding gives null, the property
    /// returns "0pt".
    /// </summary>
    public class ImageModel
    {
        private classFoto auxFoto = new classFoto();

        public int ImgId { get; set; }
        public byte[] Blob { get; set; }
        public string PaddingLeft
        {
            get
            {
                BitmapImage img = auxFoto.DecodificarFoto(this.Blob);

                if (img == null)
                    return "0pt";
                else
                {
                    // Centres the logo horizontally from its width-to-height ratio, truncating
                    // toward zero. A 200x100 image gives (190 - 133.2) / 2.5 = 22.72, which
                    // becomes "22pt". Images wider than about 2.85:1 give a negative value, such
                    // as "-3pt" at 3:1.
                    string padding = (int)((190 - (66.6f * ((float)img.Width / (float)img.Height)))/2.5f) + "pt";

                    return padding;
                }
            }
        }
        public string PaddingTop
        {
            get
            {
                BitmapImage img = auxFoto.DecodificarFoto(this.Blob);

                if (img == null)
                    return "0pt";
                else
                {
                    // Uses the height-to-width ratio over 254, halved. A 200x100 image gives (254
                    // - 33.3) / 2 = 110.35, which becomes "110pt".
                    string padding = (int)((254 - (66.6f * ((float)img.Height/(float)img.Width)))/2f) + "pt";

                    return padding;
                }
            }
        }
    }
}
