/*
 * Prints a Pix payment QR code in one of two ways chosen by paper width. For "58" the work goes to
 * ClassQRCodePix58mm, which prints through ESC/POS commands. Otherwise ImprimeQRCodePix draws the
 * QR code with ZXing, passes it to an embedded RDLC report, renders that report to EMF pages in
 * memory and prints them. Exportar fills _streams through CreateStreamCallback, and Imprimir then
 * walks those streams with _streamAtual, so Exportar must complete first.
 */
using ESC_POS_USB_NET.Enums;
using ESC_POS_USB_NET.Printer;
using EvreVik.Selects;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web.UI;
using System.Windows;
using ZXing;


namespace EvreVik.PDV_Telas.ClassesAux
{
    public class ClassImprimeQRCodePix
    {
        private App app = Application.Current as App;
        private global::ViewModel.classFoto auxLogo = new global::ViewModel.classFoto();
        private SelectPDV_Config_Imp80 sConfigImp80 = new SelectPDV_Config_Imp80();

        public LocalReport rlQRCODE_PIX;
        private int _streamAtual;
        /// <summary>
        /// One MemoryStream per rendered page, in render order; they stay open until the next
        /// Exportar disposes them.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();


        public async Task Exportar(LocalReport relatorio, int id_impressora)
        {
            // Old pages are disposed and removed first, so a second print does not repeat the
            // previous report's pages.
            LimparStreams();

            Warning[] warnings;

            relatorio.Render("image", await CriarDeviceInfo(relatorio, id_impressora), CreateStreamCallback, out warnings);
        }

        private void LimparStreams()
        {
            foreach (var stream in _streams)
            {
                stream.Dispose();
            }

            _streams.Clear();
        }

        public Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek)
        {
            var stream = new MemoryStream();

            _streams.Add(stream);

            return stream;
        }

        private async Task<string> CriarDeviceInfo(LocalReport relatorio, int id_impressora)
        {
            var pageSettings = relatorio.GetDefaultPageSettings();

            int tamanho = pageSettings.PaperSize.Height;

            //Buscando configurações salvas de impressão 80mm
            await sConfigImp80.BuscaConfigImp80(SharedVariables.apps.StrConn, id_impressora);
            string PageValor = "";
            // Page size is fixed at 8 by 12 cm with EMF output; only the margins come from the
            // database, and with several rows the last one wins. With no rows PageValor stays
            // empty.
            foreach (ClassConfigImpressao80mm c in sConfigImp80.ListConfigImp80)
                PageValor = "<DeviceInfo><OutputFormat>EMF</OutputFormat><PageWidth>8cm</PageWidth><PageHeight>12cm</PageHeight><MarginTop>"
                    + c.margin_top.ToString()
                    + "cm</MarginTop><MarginLeft>"
                    + c.margin_left.ToString()
                    + "cm</MarginLeft><MarginRight>"
                    + c.margin_right.ToString()
                    + "cm</MarginRight><MarginBottom>"
                    + c.margin_bottom.ToString()
                    + "cm </MarginBottom></DeviceInfo>";
            //Até aqui

            string URL =
                string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    PageValor.Replace(",", "."),
                    ""
                );

            return URL;
        }

        /// <summary>
        /// ImprimeCupom58mm is async void and cannot be awaited, so the 58 mm branch returns before
        /// printing ends.
        /// </summary>
        public async void ImprimeQRCodePix(string URL, decimal Valor, string NomeImpressora, string TipoPapel, int id_impressora)
        {
            //58mm
            if (TipoPapel.Equals("58"))
            {
                ClassQRCodePix58mm Bobina58 = new ClassQRCodePix58mm();

                Bobina58.ImprimeCupom58mm(URL, Valor, id_impressora, NomeImpressora);
            }
            //80mm
            else
            {
                var writer = new BarcodeWriter();

                //definindo o formato
                writer.Format = BarcodeFormat.QR_CODE;

                //definindo as opções
                writer.Options = new ZXing.Common.EncodingOptions
                {
                    Height = 250,
                    Width = 300,
                    Margin = 0
                };
                //Cria imagem
                byte[] imgQRCODE;

                using (Bitmap bitmap = writer.Write(URL))
                using (MemoryStream ms = new MemoryStream())
                {
                    bitmap.Save(ms, ImageFormat.Png);
                    imgQRCODE = ms.ToArray();
                }

                rlQRCODE_PIX = new LocalReport();

                rlQRCODE_PIX.ReportEmbeddedResource = "EvreVik.Relatorios.rlQRCodePix_80mm.rdlc";

                rlQRCODE_PIX.SetParameters(new ReportParameter("UrlQRCode", auxLogo.ConvertArrayToBase64(imgQRCODE)));
                rlQRCODE_PIX.SetParameters(new ReportParameter("txtValorDoPagamento", "Valor do Pix " + string.Format("{0:C2}", Valor)));

                // Awaited so the pages are in _streams before Imprimir reads them.
                await Exportar(rlQRCODE_PIX, id_impressora);

                Imprimir(rlQRCODE_PIX, NomeImpressora);
            }
        }

        public void Imprimir(LocalReport relatorio, string NomeImpressora)
        {
            try
            {
                using (var pd = new PrintDocument())
                {
                    pd.PrinterSettings.PrinterName = NomeImpressora;

                    // Paper size and margins come from the report's own defaults, not from the
                    // device info margins.
                    PageSettings padrao = new PageSettings();
                    var tamanho = relatorio.GetDefaultPageSettings();
                    padrao.PaperSize = tamanho.PaperSize;
                    padrao.Margins = tamanho.Margins;

                    pd.DefaultPageSettings = padrao;

                    pd.PrintPage += Pd_PrintPage;

                    // Reset so each print starts at the first stored page.
                    _streamAtual = 0;

                    pd.Print();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Each call draws the next stream, and HasMorePages keeps PrintDocument calling back
            // until every stored page is printed; with no pages this index throws and Imprimir's
            // catch ends the print.
            var stream = _streams[_streamAtual];

            // Writing left the position at the end of the stream, so it is rewound before Metafile
            // reads it.
            stream.Seek(0, SeekOrigin.Begin);

            using (var metaFile = new Metafile(stream))
            {
                // Stretched to the full page bounds, ignoring printer margins.
                e.Graphics.DrawImage(metaFile, e.PageBounds);
            }

            _streamAtual++;

            e.HasMorePages = _streamAtual < _streams.Count;
        }

    }
}
