/*
 * Loads a fiscal receipt header by the id held in shared app state, adds a QR code image and
 * formatted document fields to each header record, and gathers products, payments, logo and TEF
 * receipt text. These become data sources and parameters of an embedded RDLC local report. The
 * report is rendered as EMF pages into in-memory streams through a callback, and a PrintDocument
 * replays those streams page by page. Exportar must run before Imprimir, because Pd_PrintPage
 * reads _streams at the _streamAtual index that Imprimir resets to zero. ImageModel derives logo
 * padding strings from the decoded image's aspect ratio.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Drawing.Text;
using ZXing.QrCode;
using System.Drawing.Drawing2D;
using ViewModel;
using Selects;
using Npgsql;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EvreVik.ViewModel;
using EvreVik.Selects;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design;
using System.Drawing.Printing;
using Microsoft.Reporting.WinForms;

namespace EvreVik.Relatorios
{
    public partial class rlMainCupomFiscal : Window
    {
        /// <summary>
        /// Data-access helpers: each Lista/Busca call fills a list property on the helper
        /// (ListNFeCab, ListUnidades, ListRetsTef, ListProduto), and later code reads that
        /// property.
        /// </summary>
        Selects.SelectsPDV pdv = new SelectsPDV();
        global::ViewModel.classFoto auxLogo = new global::ViewModel.classFoto();

        global::Selects.SelectTef sDadosTef = new global::Selects.SelectTef();

        Selects.SelectNfeCab s_NfeCab = new SelectNfeCab();
        Selects.selectUnidades s_unidU = new selectUnidades();
        Selects.SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        Selects.SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();

        public LocalReport DanfeNFe;
        App app = App.Current as App;
        /// <summary>
        /// Filter value for the header, product and payment queries, read once in the constructor,
        /// so later changes to shared id_nfe do not affect this window.
        /// </summary>
        private string ID = "";
        private string tpamb = "2";
        private string deviceInfo = "";
        /// <summary>
        /// One MemoryStream per rendered page, in render order; this window owns them and disposes
        /// them at the next export.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();
        /// <summary>
        /// Index of the next page stream Pd_PrintPage will draw.
        /// </summary>
        private int _streamAtual;
        public rlMainCupomFiscal()
        {
            InitializeComponent();

            ID = SharedVariables.apps.id_nfe.ToString();

            deviceInfo = "<DeviceInfo>" +
                     "<OutputFormat>EMF</OutputFormat>" +
                     "<PageWidth>8.5in</PageWidth>" +
                     "<PageHeight>11.69in</PageHeight>" +
                     "<MarginTop>0.0in</MarginTop>" +
                     "<MarginLeft>0.0in</MarginLeft>" +
                     "<MarginRight>0.0in</MarginRight>" +
                     "<MarginBottom>0.0in</MarginBottom>" +
                     "</DeviceInfo>";
        }
        /// <summary>
        /// The renderer asks CreateStreamCallback for a stream for each output it writes, so
        /// afterwards _streams holds the rendered EMF pages in order.
        /// </summary>
        private void Exportar(LocalReport relatorio)
        {
            // Streams from an earlier render are dropped first so page index zero belongs to this
            // render.
            LimparStreams();

            relatorio.Render(
                "image",
                CriarDeviceInfo(relatorio),
                CreateStreamCallback,
                out Warning[] warnings);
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
        /// Hands the renderer a fresh MemoryStream and keeps it for printing; the name, extension,
        /// encoding and mime arguments are not used.
        /// </summary>
        public Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek)
        {
            Stream stream = new MemoryStream();
            _streams.Add(stream);
            return stream;
        }

        /// <summary>
        /// PaperSize and Margins are in hundredths of an inch, so dividing by 100 gives inches,
        /// e.g. a width of 850 becomes "8.5in"; InvariantCulture keeps a decimal point instead of a
        /// comma under a culture such as pt-BR.
        /// </summary>
        private string CriarDeviceInfo(LocalReport relatorio)
        {
            ReportPageSettings defaultPageSettings = relatorio.GetDefaultPageSettings();
            string deviceInfo =
                string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    @"<DeviceInfo>
                    <OutputFormat>EMF</OutputFormat>
                    <PageWidth>{0}in</PageWidth>
                    <PageHeight>{1}in</PageHeight>
                    <MarginTop>{2}in</MarginTop>
                    <MarginLeft>{3}in</MarginLeft>
                    <MarginRight>{4}in</MarginRight>
                    <MarginBottom>{5}in</MarginBottom>
                </DeviceInfo>",
                    (decimal)defaultPageSettings.PaperSize.Width / 100,
                    (decimal)defaultPageSettings.PaperSize.Height / 100,
                    (decimal)defaultPageSettings.Margins.Top / 100,
                    (decimal)defaultPageSettings.Margins.Left / 100,
                    (decimal)defaultPageSettings.Margins.Right / 100,
                    (decimal)defaultPageSettings.Margins.Bottom / 100
                );
            return deviceInfo;
        }

        private void Imprimir(LocalReport relatorio)
        {
            // Writes every installed printer name to the console; the job itself goes to the fixed
            // printer name set below.
            foreach (string activePrinter in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                Console.WriteLine(activePrinter);
            }
            try
            {
                using (PrintDocument pd = new PrintDocument())
                {
                    pd.PrinterSettings.PrinterName = "Microsoft Print to PDF";

                    PageSettings pageSettings = new PageSettings();
                    ReportPageSettings defaultPageSettings = relatorio.GetDefaultPageSettings();
                    // Copies the report's own paper size and margins so the printed page matches
                    // the size the EMF pages were rendered at.
                    pageSettings.PaperSize = defaultPageSettings.PaperSize;
                    pageSettings.Margins = defaultPageSettings.Margins;
                    pd.DefaultPageSettings = pageSettings;
                    // Associa método do evento PrintPage
                    //Serve para definir o que será impresso
                    pd.PrintPage += new PrintPageEventHandler(Pd_PrintPage);

                    //Envia para impressora
                    _streamAtual = 0;
                    pd.Print();
                }
            }
            catch (Exception ex)
            {
                // Any printing failure is shown to the user in a message box rather than
                // propagated.
                System.Windows.MessageBox.Show("Não foi possível imprimir o cupom: " + ex.Message);
            }
        }

        /// <summary>
        /// Called once per printed page: rewinds the current stream, since rendering left its
        /// position at the end, then draws it as a Metafile over the full page bounds. With 3
        /// streams it runs for indexes 0, 1 and 2, and after the third, 3 &lt; 3 is false, which
        /// ends the job.
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            Stream stream = _streams[_streamAtual];
            stream.Seek(0, SeekOrigin.Begin);
            using (var metaFile = new Metafile(stream))
            {
                e.Graphics.DrawImage(metaFile, e.PageBounds);
            }

            _streamAtual++;
            e.HasMorePages = (_streamAtual < _streams.Count);
        }

        /// <summary>
        /// DanfeNFe is reassigned for each header record, so the last one is printed; with no
        /// records and no earlier report it stays null and nothing is printed.
        /// </summary>
        private async void CupomFiscal_Load(object sender, EventArgs e)
        {
            string RazaoSocial = "";
            int id_destinatario = 0;
            await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", ID);

            string fmt = "000.##";

            string[] URL = { };

            foreach (EvreVik.ViewModel.classNFeCabecalho x in s_NfeCab.ListNFeCab)
            {
                id_destinatario = x.id_destinatario;

                // The QR payload is fetched per record and encoded as a 200x200 QR bitmap with no
                // margin.
                string qrValue = await s_NfeCab.QRCode(SharedVariables.apps.StrConn, 14);

                ZXing.BarcodeWriter barcodeWriter = new ZXing.BarcodeWriter
                {
                    Format = ZXing.BarcodeFormat.QR_CODE,
                    Options = new ZXing.Common.EncodingOptions
                    {
                        Height = 200,
                        Width = 200,
                        Margin = 0
                    }
                };

                using (var bitmap = barcodeWriter.Write(qrValue))
                {
                    using (var stream = new MemoryStream())
                    {
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                        // Stored as PNG bytes on the header record so the report can bind it as an
                        // image field.
                        x.imgbarra = stream.ToArray();
                    }
                }

                // The part before the first '?' is passed later with '?' appended, e.g. "abc?p=1"
                // gives URL[0] "abc" and the parameter "abc?".
                URL = qrValue.Split('?');

                string RECIBO_TEF = "";
                await sDadosTef.BuscaRetornosTef(SharedVariables.apps.StrConn, x.id, 0, "VENDA");
                // Concatenates, in list order, every TEF return value whose descricao is
                // PWINFO_RCPTCHOLDER for this sale.
                foreach (var item in sDadosTef.ListRetsTef.Where(p => p.descricao.Equals("PWINFO_RCPTCHOLDER")))
                {
                    RECIBO_TEF += item.valor;
                }

                // A failure anywhere in this block is swallowed; fields already reformatted keep
                // their new values and the remaining ones stay raw.
                try
                {
                    RazaoSocial = x.emi_xnome;
                    string NovaChave = "";

                    // Splits the 44-character key into 11 groups of 4 separated by spaces; a key
                    // of 2 to 43 characters makes Substring throw, which lands in the outer catch.
                    if (x.chave_nfe.Length > 1)
                    {
                        for (int i = 0; i < 44; i += 4)
                        {
                            NovaChave = NovaChave + x.chave_nfe.Substring(i, 4) + " ";
                        }
                        x.chave_nfe = NovaChave.TrimEnd();
                    }

                    // Parsing to a number and formatting with zero placeholders restores leading
                    // zeros, e.g. 12345678000195 becomes 12.345.678/0001-95.
                    x.emi_cnpj = Convert.ToUInt64(x.emi_cnpj).ToString(@"00\.000\.000\/0000-00");

                    try
                    {
                        // Blank becomes "NÃO IDENTIFICADO"; more than 11 characters uses the CNPJ
                        // mask, otherwise the CPF mask, e.g. 12345678901 becomes 123.456.789-01. A
                        // non-numeric value throws and the inner catch keeps it unchanged.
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
                    foreach (EvreVik.ViewModel.classUnidade y in s_unidU.ListUnidades)
                    {
                        // Replaces the species abbreviation with the description of the first unit
                        // whose sigla matches exactly.
                        if (x.transp_especie.Equals(y.sigla)) { x.transp_especie = y.descricao; break; }
                    }

                    // More than 10 digits gives the mobile mask, e.g. 11999998888 becomes (11)
                    // 99999-8888; otherwise 1133334444 becomes (11) 3333-4444.
                    if (x.emi_fone.Length > 10)
                        x.emi_fone = Int64.Parse(x.emi_fone).ToString(@"(00) 00000-0000");
                    else
                        x.emi_fone = Int64.Parse(x.emi_fone).ToString(@"(00) 0000-0000");
                }
                catch (Exception ex)
                {

                }

                ObservableCollection<global::ViewModel.classConfigGeral_Logo> NFLogo;
                NFLogo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);

                ObservableCollection<EvreVik.ViewModel.classNFeProduto> NFProduto;

                NFProduto = await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, ID, "ID_NFE", 0, "", "");
                ObservableCollection<EvreVik.ViewModel.Pagamentos> NFPagamentos;

                NFPagamentos = await pdv.ListaPagamentosCupom(SharedVariables.apps.StrConn, (uint)Convert.ToInt32(ID));

                // These names are the dataset names the report binds to.
                ReportDataSource dsNFCab = new ReportDataSource("nfeCab", s_NfeCab.ListNFeCab);
                ReportDataSource dsNFLogo = new ReportDataSource("dsLogo", NFLogo);
                ReportDataSource dsNFProduto = new ReportDataSource("nfeProd", NFProduto);
                ReportDataSource dsNFPagamentos = new ReportDataSource("nfePagamentos", NFPagamentos);

                ImageModel img = new ImageModel();

                // If several logo rows are returned, the last one's logo is used.
                foreach (global::ViewModel.classConfigGeral_Logo item in NFLogo)
                {
                    img.Blob = item.logo;
                }

                DanfeNFe = new LocalReport();
                DanfeNFe.DataSources.Add(dsNFCab);
                DanfeNFe.DataSources.Add(dsNFLogo);
                DanfeNFe.DataSources.Add(dsNFProduto);
                DanfeNFe.DataSources.Add(dsNFPagamentos);

                DanfeNFe.ReportEmbeddedResource = "EvreVik.Relatorios.rlCupomFiscal.rdlc";

                DanfeNFe.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));

                // Total and item count come from the product helper's ListProduto list.
                decimal Total = s_NFeProduto.ListProduto.Sum(y => y.valor_total);

                DanfeNFe.SetParameters(new ReportParameter("qtd_itens", s_NFeProduto.ListProduto.Count().ToString()));
                // Currency with two decimals in the current culture.
                DanfeNFe.SetParameters(new ReportParameter("totalVenda", string.Format("{0:C2}", Total)));
                // Builds a numeric format string such as "N2" from the configured decimal places.
                DanfeNFe.SetParameters(new ReportParameter("CasaDecimal", "N" + SharedVariables.apps.CasasDecimal.ToString()));

                DanfeNFe.SetParameters(new ReportParameter("URL", URL[0] + "?"));
                DanfeNFe.SetParameters(new ReportParameter("ComprovanteTEF", RECIBO_TEF));
            }

            if (DanfeNFe == null) return;
            Exportar(DanfeNFe);
            Imprimir(DanfeNFe);
        }

        /// <summary>
        /// Uses ImageConverter to turn a System.Drawing image into its encoded byte array.
        /// </summary>
        public static byte[] ImageToByte(System.Drawing.Image img)
        {
            ImageConverter converter = new ImageConverter();

            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }
    }
    /// <summary>
    /// Holds a logo's bytes; both padding properties decode Blob again on each read and return
    /// "0pt" when decoding yields null.
    /// </summary>
    public class ImageModel
    {
        public int ImgId { get; set; }

        public byte[] Blob { get; set; }

        private global::ViewModel.classFoto auxFoto = new global::ViewModel.classFoto();
        public string PaddingLeft
        {
            get
            {
                System.Windows.Media.Imaging.BitmapImage img = auxFoto.DecodificarFoto(Blob);
                if (img == null) return "0pt";

                // Width 300 and height 150 give a ratio of 2, (190 - 133.2) / 2.5 = 22.72,
                // truncated to "22pt"; ratios above about 2.85 give a negative value.
                return $"{(int)((190f - 66.6f * ((float)img.Width / (float)img.Height)) / 2.5f)}pt";
            }
        }

        public string PaddingTop
        {
            get
            {
                System.Windows.Media.Imaging.BitmapImage img = auxFoto.DecodificarFoto(Blob);

                // Uses height over width instead, e.g. a square image gives (254 - 66.6) / 2 =
                // 93.7, so "93pt".
                if (img == null) return "0pt";
                else return $"{(int)((254f - 66.6f * ((float)img.Height / (float)img.Width)) / 2f)}pt";
            }
        }
    }


}
