/*
 * Prints an installment booklet for one sale by loading the sale header and the payment rows of
 * one duplicate, then filling the embedded report rlCarnePagamento. The report is rendered as EMF
 * pages into in-memory streams, using the margins configured for the chosen printer. A
 * PrintDocument then draws those streams one per page. Exportar fills _streams through
 * CreateStreamCallback, and Imprimir with Pd_PrintPage reads them back, so Exportar must finish
 * before Imprimir starts. Paper type "58" is handed to ClassImprimeCarne58mm instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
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
    public class ClassImprimeCarnes
    {
        SelectsPDV pdv = new SelectsPDV();
        SelectsPDV sCrediario = new SelectsPDV();
        private SelectNfeCab s_NfeCab = new SelectNfeCab();
        private selectUnidades s_unidU = new selectUnidades();
        private SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        private SelectConfigGerais sConfig = new SelectConfigGerais();
        private SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        private EvreVik.Selects.SelectCongGeraisLogo s_Gerais = new EvreVik.Selects.SelectCongGeraisLogo();
        private ClassImprimeCarne58mm Bobina58 = new ClassImprimeCarne58mm();
        private SelectPDV_Config_Imp80 sConfigImp80 = new SelectPDV_Config_Imp80();

        public LocalReport Cupom;
        private string deviceInfo = "";
        /// <summary>
        /// One MemoryStream per rendered page, in page order; filled during Render and read back by
        /// Pd_PrintPage.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();
        /// <summary>
        /// Index of the next page in _streams to draw; Imprimir resets it to 0 before each print
        /// job.
        /// </summary>
        private int _streamAtual = 0;

        /// <summary>
        /// Render calls CreateStreamCallback once per page, so afterwards _streams holds exactly
        /// the pages of this report. Render warnings are not inspected.
        /// </summary>
        public async Task Exportar(LocalReport relatorio, int id_impressora)
        {
            LimparStreams();
            Warning[] warnings;
            relatorio.Render("image", await CriarDeviceInfo(relatorio, id_impressora),
                CreateStreamCallback, out warnings);
        }

        /// <summary>
        /// Disposes the pages of the previous render so they are not printed again after the new
        /// report.
        /// </summary>
        private void LimparStreams()
        {
            foreach (var stream in _streams)
            {
                stream.Dispose();
            }

            _streams.Clear();
        }

        /// <summary>
        /// Name, extension, encoding, MIME type and seek flag are ignored; every page gets a fresh
        /// MemoryStream that stays open until the next LimparStreams.
        /// </summary>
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
        /// Builds the DeviceInfo XML for EMF output at 8cm wide, with margins taken from the
        /// printer's configuration rows. If several rows come back the last one wins, and with none
        /// the result is an empty string.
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

            // Replacing commas with dots turns a decimal margin written with a comma, such as
            // "0,5", into "0.5cm", which the XML needs.
            return string.Format(CultureInfo.InvariantCulture,
                PageValor.Replace(",", "."));
        }

        /// <summary>
        /// Page size and margins come from the report's defaults. Any exception during printing is
        /// caught and discarded, so the caller gets no error.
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
        /// Runs once per printed page. The stream is rewound because rendering left its position at
        /// the end. With 3 pages, the third call raises the index to 3, and 3 &lt; 3 is false,
        /// which ends the job.
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            Stream pageToPrint = _streams[_streamAtual];
            pageToPrint.Seek(0, SeekOrigin.Begin);

            using (System.Drawing.Image image = new Metafile(pageToPrint))
            {
                // Draws the metafile scaled to the full page bounds, not the margin area.
                e.Graphics.DrawImage(image, e.PageBounds);
            }

            _streamAtual++;
            e.HasMorePages = _streamAtual < _streams.Count;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions.
        /// </summary>
        public async void ImprimeCarneCrediario(string ID_NFCe, int id_Dupli, string NomeImpressora, string TipoPapel, int id_impressora)
        {
            if (TipoPapel.Equals("58"))
            {
                Bobina58.ImprimeCarne58mm(ID_NFCe, id_Dupli, NomeImpressora, id_impressora);
                return;
            }
            // The sale header is looked up by its ID. Each row found replaces Cupom, so the report
            // printed at the end belongs to the last row.
            var NfeCab = await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", ID_NFCe);
            string fmt = "000.##";
            var ListCrediarioReceber = new ObservableCollection<Pagamentos>();
            foreach (var x in NfeCab)
            {
                var Razao = x.emi_xnome + " - " + x.emi_logradouro + " - " + x.emi_cidade;
                var id_destinatario = x.id_destinatario;
                try
                {
                    var RazaoSocial = x.dest_razao_social;
                    // Masks a 14-digit CNPJ, e.g. 12345678000195 becomes 12.345.678/0001-95.
                    x.emi_cnpj = Convert.ToUInt64(x.emi_cnpj).ToString(@"00\.000\.000\/0000-00");
                    try
                    {
                        // Consumer id -10 or a blank document prints "NÃO IDENTIFICADO" instead of
                        // a number.
                        if (x.id_destinatario == -10 || (x.dest_cnpj_cpf.Trim().Equals("") && !x.dest_cnpj_cpf.Equals("000.000.000-00")))
                        {
                            x.dest_cnpj_cpf = "NÃO IDENTIFICADO";
                        }
                        else
                        {
                            // More than 11 characters is masked as a CNPJ, otherwise as a CPF,
                            // e.g. 12345678901 becomes 123.456.789-01.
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

                    // More than 10 digits uses the mobile mask, e.g. 11987654321 becomes (11)
                    // 98765-4321; 1134567890 becomes (11) 3456-7890. A parse failure anywhere in
                    // this block is swallowed, and the fields already formatted keep their new
                    // values.
                    if (x.emi_fone.Length > 10)
                        x.emi_fone = long.Parse(x.emi_fone).ToString("(00) 00000-0000");
                    else
                        x.emi_fone = long.Parse(x.emi_fone).ToString("(00) 0000-0000");

                }
                catch (Exception ex)
                {

                }
                // Installment rows come from id_Dupli, not from the sale id.
                ListCrediarioReceber = await sCrediario.ListaPagamentosID(SharedVariables.apps.StrConn, id_Dupli);
                var ListConfig = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
                // The names "nfeCab" and "dsPagamentos" must match the dataset names inside the
                // rdlc.
                var dsNFCab = new ReportDataSource("nfeCab", NfeCab);
                var dsPagamentos = new ReportDataSource("dsPagamentos", ListCrediarioReceber);
                string custom_msg_cupom = "";
                // Only the last configuration row's message is used.
                foreach (var cDadosConfLogin in ListConfig)
                {
                    custom_msg_cupom = cDadosConfLogin.custom_msg_cupom;
                }

                Cupom = new LocalReport();
                Cupom.DataSources.Add(dsNFCab);
                Cupom.DataSources.Add(dsPagamentos);
                Cupom.ReportEmbeddedResource = "EvreVik.Relatorios.rlCarnePagamento.rdlc";
                Cupom.SetParameters(new ReportParameter("custom_msg_cupom", custom_msg_cupom));
            }
            // Awaiting the render first matters, because Imprimir only prints whatever pages are
            // in _streams.
            await Exportar(Cupom, id_impressora);
            Imprimir(Cupom, NomeImpressora);
        }

        /// <summary>
        /// Converts an Image to a byte array through ImageConverter.
        /// </summary>
        public static byte[] ImageToByte(System.Drawing.Image img)
        {
            var converter = new ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }
    }
}
