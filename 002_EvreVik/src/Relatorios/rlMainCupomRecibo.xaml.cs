/*
 * Builds a printed receipt for the sale whose id is in SharedVariables.apps.id_nfe and sends it to
 * a printer without showing it on screen. CupomRecibo_Load loads the header rows and draws a QR
 * image for each. It formats document numbers, gathers card-payment receipt text, and fills a
 * LocalReport from the embedded receipt layout. Exportar then renders every page as an EMF image
 * into the _streams list. Imprimir prints those pages one at a time through Pd_PrintPage, so
 * Exportar must run first. ImageModelRecibo turns the stored logo's proportions into a
 * left-padding parameter for the layout.
 */
using System;
using Dropbox.Api;
using Dropbox.Api.Files;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Reporting.WinForms;
using Npgsql;
using Microsoft.Data.Sqlite;
using EvreVik.ViewModel;
using System.Xml.Serialization;
using System.Net.Http;
using System.IO;
using System.Net.Http.Headers;
using ZXing;
using Boleto2Net;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using EvreVik.Selects;
using System.Drawing.Imaging;
using System.ComponentModel.Design;
using Microsoft.Reporting.WinForms;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using EvreVik.Selects;
using System.IO;
using ViewModel;
using Selects;
using ESC_POS_USB_NET.Printer;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Interaction logic for rlMainCupomRecibo.xaml
    /// </summary>
    public partial class rlMainCupomRecibo : Window
    {
        public LocalReport ReciboNFe;
        private int _streamAtual;
        SelectsPDV pdv = new SelectsPDV();
        classFoto auxLogo = new classFoto();
        SelectTef sDadosTef = new SelectTef();
        SelectNfeCab s_NfeCab = new SelectNfeCab();
        selectUnidades s_unidU = new selectUnidades();
        SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        EvreVik.Selects.SelectCongGeraisLogo s_Gerais = new EvreVik.Selects.SelectCongGeraisLogo();

        private String ID = "";
        private String tpamb = "2";
        private string deviceInfo = "";

        public rlMainCupomRecibo()
        {
            InitializeComponent();
            // Fixed at construction, so the window always reports on the sale id current when it
            // was created; the queries in CupomRecibo_Load use it as a string and as an Int32.
            ID = SharedVariables.apps.id_nfe.ToString();

            // A preset page of 8.5 by 11.69 inches with zero margins; Exportar builds its own
            // settings through CriarDeviceInfo instead.
            deviceInfo = "<DeviceInfo><OutputFormat>EMF</OutputFormat><PageWidth>8.5in</PageWidth><PageHeight>11.69in</PageHeight><MarginTop>0.0in</MarginTop><MarginLeft>0.0in</MarginLeft><MarginRight>0.0in</MarginRight><MarginBottom>0.0in</MarginBottom></DeviceInfo>";
        }

        private void Exportar(LocalReport relatorio)
        {
            // Streams left from an earlier render are disposed first, so _streams holds only the
            // pages of this report.
            LimparStreams();
            Warning[] warnings;
            // The "image" renderer calls CreateStreamCallback once for each stream it writes and
            // fills each one in order, leaving one EMF page per stream in _streams.
            relatorio.Render("image", CriarDeviceInfo(relatorio), CreateStreamCallback, out warnings);
        }

        private void LimparStreams()
        {
            foreach (var stream in _streams)
            {
                stream.Dispose();
            }
            _streams.Clear();
        }

        private List<Stream> _streams = new List<System.IO.Stream>();
        /// <summary>
        /// Every stream the renderer asks for is kept in _streams for Pd_PrintPage, and
        /// LimparStreams disposes them on the next render.
        /// </summary>
        public Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek)
        {
            var stream = new MemoryStream();
            _streams.Add(stream);
            return stream;
        }

        private string CriarDeviceInfo(LocalReport relatorio)
        {
            // Page sizes and margins come back in hundredths of an inch; dividing by 100 gives
            // inches, so a width of 850 becomes 8.5in.
            var pageSettings = ((Report)relatorio).GetDefaultPageSettings();

            // InvariantCulture keeps the decimal point as "." whatever the machine's culture,
            // because the device info XML needs values like 8.5 rather than 8,5.
            return string.Format(CultureInfo.InvariantCulture, @"<DeviceInfo>
                    <OutputFormat>EMF</OutputFormat>
                    <PageWidth>{0}in</PageWidth>
                    <PageHeight>{1}in</PageHeight>
                    <MarginTop>{2}in</MarginTop>
                    <MarginLeft>{3}in</MarginLeft>
                    <MarginRight>{4}in</MarginRight>
                    <MarginBottom>{5}in</MarginBottom>
                </DeviceInfo>", (decimal)pageSettings.PaperSize.Width / 100m, (decimal)pageSettings.PaperSize.Height / 100m, (decimal)pageSettings.Margins.Top / 100m, (decimal)pageSettings.Margins.Left / 100m, (decimal)pageSettings.Margins.Right / 100m, (decimal)pageSettings.Margins.Bottom / 100m);
        }

        private void Imprimir(LocalReport relatorio)
        {
            foreach (string printerName in PrinterSettings.InstalledPrinters)
            {
                Console.WriteLine(printerName);
            }

            try
            {
                using (var printDocument = new PrintDocument())
                {
                    // Output goes to this named printer, not to the user's default one.
                    printDocument.PrinterSettings.PrinterName = "Microsoft Print to PDF";
                    var newPageSettings = new PageSettings();
                    var pageSettings = ((Report)relatorio).GetDefaultPageSettings();
                    newPageSettings.PaperSize = pageSettings.PaperSize;
                    newPageSettings.Margins = pageSettings.Margins;
                    printDocument.DefaultPageSettings = newPageSettings;
                    printDocument.PrintPage += Pd_PrintPage;
                    // Reset before Print so the first PrintPage call draws stream 0 even after an
                    // earlier print.
                    _streamAtual = 0;
                    printDocument.Print();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Não foi possível imprimir o recibo: " + ex.Message);
            }
        }

        /// <summary>
        /// Called once per page by PrintDocument: it rewinds the current stream, draws it as a
        /// Metafile stretched to the whole page, and asks for another page while unprinted streams
        /// remain. With three streams, the calls draw indices 0, 1 and 2, and then HasMorePages is
        /// false.
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            var stream = _streams[_streamAtual];
            stream.Seek(0, SeekOrigin.Begin);

            using (var img = new Metafile(stream))
            {
                e.Graphics.DrawImage(img, e.PageBounds);
            }
            _streamAtual++;
            e.HasMorePages = _streamAtual < _streams.Count;
        }

        /// <summary>
        /// Loads the sale header, products, payments and logo, builds the report, then exports and
        /// prints it. Each header row rebuilds ReciboNFe, so the last row's report is the one
        /// printed.
        /// </summary>
        private async void CupomRecibo_Load(object sender, EventArgs e)
        {
            string RazaoSocial = "";
            int id_destinatario = 0;

            ObservableCollection<classNFeCabecalho> NfeCab = await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", ID);
            var fmt = "000.##";
            foreach (var x in NfeCab)
            {
                id_destinatario = x.id_destinatario;

                // The QR payload is fetched from the database; the resulting PNG bytes are stored
                // on the header row, so the report reads the image from the nfeCab data source.
                string qrValue = await s_NfeCab.QRCode(SharedVariables.apps.StrConn, 14);
                var barcodeWriter = new BarcodeWriter
                {
                    Format = BarcodeFormat.QR_CODE,
                    Options = new ZXing.Common.EncodingOptions
                    {
                        Height = 200,                                 //Altura do QrCode
                        Width = 200,                                 //Largura do QrCode
                        Margin = 0                                    //Espaçamento do QrCode
                    }
                };

                using (var bitmap = barcodeWriter.Write(qrValue))
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                        x.imgbarra = stream.ToArray();
                    }
                }

                string[] URL;
                // Only the part before the first "?" is kept; the URL parameter is that part with
                // "?" added back.
                URL = qrValue.Split(new string[] { "?" }, StringSplitOptions.None);

                string RECIBO_TEF = "";
                await sDadosTef.BuscaRetornosTef(SharedVariables.apps.StrConn, x.id, 0, "VENDA");
                // Only TEF return rows described as PWINFO_RCPTCHOLDER are used, and their values
                // are joined in list order into one receipt text.
                foreach (ClassRetTef pr in from p in sDadosTef.ListRetsTef
                                           where p.descricao.Equals("PWINFO_RCPTCHOLDER")
                                           select p)
                {
                    RECIBO_TEF += pr.valor;
                }

                try
                {
                    RazaoSocial = x.emi_xnome;

                    string NovaChave = "";
                    // Splits the 44-character key into eleven groups of four separated by spaces.
                    // A key of 2 to 43 characters makes Substring throw, and the outer catch then
                    // skips every formatting step below.
                    if (x.chave_nfe.Length > 1)
                    {
                        for (int i = 0; i < 44; i += 4)
                        {
                            NovaChave = NovaChave + x.chave_nfe.Substring(i, 4) + " ";
                        }
                        x.chave_nfe = NovaChave.TrimEnd();
                    }

                    // Masks the 14-digit issuer number, e.g. 12345678000195 becomes
                    // 12.345.678/0001-95.
                    x.emi_cnpj = Convert.ToUInt64(x.emi_cnpj).ToString(@"00\.000\.000\/0000-00");

                    try
                    {
                        // An empty or blank recipient becomes "NÃO IDENTIFICADO". More than 11
                        // characters gets the 14-digit mask; otherwise it gets 000.000.000-00,
                        // e.g. 12345678901 becomes 123.456.789-01.
                        if (x.dest_cnpj_cpf.Trim().Equals(""))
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
                        // If the value cannot be parsed as a number, for example because it is
                        // already masked, it is left as it was.
                        if (x.dest_cnpj_cpf.Length > 11)
                        {
                            x.dest_cnpj_cpf = x.dest_cnpj_cpf;
                        }
                        else
                        {
                            x.dest_cnpj_cpf = x.dest_cnpj_cpf;
                        }
                    }

                    await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
                    // The species code is replaced by the description of the first unit whose
                    // sigla matches; with no match it stays unchanged.
                    foreach (classUnidade y in s_unidU.ListUnidades)
                    {
                        if (x.transp_especie.Equals(y.sigla))
                        {
                            x.transp_especie = y.descricao;
                            break;
                        }
                    }

                    // More than 10 digits gets the mobile mask, e.g. 11987654321 becomes (11)
                    // 98765-4321; otherwise 1132345678 becomes (11) 3234-5678.
                    if (x.emi_fone.Length > 10)
                        x.emi_fone = long.Parse(x.emi_fone).ToString(@"(00) 00000-0000");
                    else
                        x.emi_fone = long.Parse(x.emi_fone).ToString(@"(00) 0000-0000");

                }
                catch (Exception ex)
                {
                    string auxExep = ex.Message;
                }

                ObservableCollection<classConfigGeral_Logo> NFLogo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
                ObservableCollection<classNFeProduto> NFProduto = await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, ID, "ID_NFE", 0, "", "");
                ObservableCollection<Pagamentos> NFPagamentos = await pdv.ListaPagamentos(SharedVariables.apps.StrConn, Convert.ToInt32(ID));

                ReportDataSource dsNFCab = new ReportDataSource("nfeCab", NfeCab);
                ReportDataSource dsNFLogo = new ReportDataSource("dsLogo", NFLogo);
                ReportDataSource dsNFProduto = new ReportDataSource("nfeProd", NFProduto);
                ReportDataSource dsNFPagamentos = new ReportDataSource("nfePagamentos", NFPagamentos);

                ImageModelRecibo img = new ImageModelRecibo();
                // When several configuration rows exist, the last row's logo is the one used for
                // padding.
                foreach (classConfigGeral_Logo a in NFLogo)
                {
                    img.Blob = a.logo;
                }

                ReciboNFe = new LocalReport();
                ReciboNFe.DataSources.Add(dsNFCab);
                ReciboNFe.DataSources.Add(dsNFLogo);
                ReciboNFe.DataSources.Add(dsNFProduto);
                ReciboNFe.DataSources.Add(dsNFPagamentos);

                ReciboNFe.ReportEmbeddedResource = "EvreVik.Relatorios.rlCupomRecibo.rdlc";
                ReciboNFe.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));

                // The total and item count are taken from s_NFeProduto.ListProduto, not from the
                // NFProduto collection returned above.
                decimal Total = s_NFeProduto.ListProduto.Sum(y => y.valor_total);
                ReciboNFe.SetParameters(new ReportParameter("qtd_itens", s_NFeProduto.ListProduto.Count().ToString()));
                ReciboNFe.SetParameters(new ReportParameter("totalVenda", string.Format("{0:C2}", Total)));
                // Gives the layout a .NET numeric format string, e.g. "N2" when CasasDecimal is 2.
                ReciboNFe.SetParameters(new ReportParameter("CasaDecimal", "N" + SharedVariables.apps.CasasDecimal.ToString()));
                ReciboNFe.SetParameters(new ReportParameter("URL", URL[0] + "?"));
                ReciboNFe.SetParameters(new ReportParameter("ComprovanteTEF", RECIBO_TEF));
            }

            // Runs after the loop on the last report built; Exportar must come before Imprimir,
            // because printing reads the pages from _streams.
            Exportar(ReciboNFe);
            Imprimir(ReciboNFe);
        }

        public static byte[] ImageToByte(System.Drawing.Image img)
        {
            System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }
    }

    /// <summary>
    /// Holds the logo bytes and derives point offsets from the image's aspect ratio for positioning
    /// the logo in report layouts.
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
                BitmapImage img = auxFoto.DecodificarFoto(Blob);

                if (img == null)
                    return "0pt";
                else
                {
                    // Depends only on width/height. For a 200×100 logo: 66.6×2=133.2,
                    // 190−133.2=56.8, 56.8/2.5=22.72, truncated to "22pt". If the image can't be
                    // decoded, the result is "0pt".
                    return (((int)((190 - (((float)66.6) * ((float)img.Width / (float)img.Height))) / 2.5f)) - 0).ToString() + "pt";
                }
            }
        }

        public string PaddingTop
        {
            get
            {
                BitmapImage img = auxFoto.DecodificarFoto(Blob);

                if (img == null)
                    return "0pt";
                else
                {
                    // Uses height/width and truncates before an integer halving. For a 200×100
                    // logo: 66.6×0.5=33.3, 254−33.3=220.7, cast to 220, halved to "110pt".
                    return (((int)(254 - ((float)66.6 * ((float)img.Height / (float)img.Width))) / 2) - 0).ToString() + "pt";
                }
            }
        }
    }
}
