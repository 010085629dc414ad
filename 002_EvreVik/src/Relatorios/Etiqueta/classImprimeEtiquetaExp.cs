/*
 * Prints a 10.5 × 6 cm shipping label for one ProdutoEtiquetaExped. ImprimirEtiq builds a QR code,
 * loads the logo, own-company and phone data, and fills the embedded RDLC report with parameters
 * and data sources. It then calls Exportar and Imprimir, in that order. Exportar renders the
 * report to EMF pages, and CreateStreamCallback keeps each page in a MemoryStream inside _streams.
 * Imprimir lets the user pick a printer and drives a PrintDocument whose Pd_PrintPage handler
 * draws the stored pages one by one, using _streamAtual as the shared cursor, which is reset
 * before each print.
 */
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using ViewModel;

namespace EvreVik.Relatorios.Etiqueta
{
    public class classImprimeEtiquetaExp
    {
        /// <summary>
        /// Replaced with a new LocalReport on every ImprimirEtiq call; being public, it exposes the
        /// report last built.
        /// </summary>
        public Microsoft.Reporting.WinForms.LocalReport EtiqExpedi;
        /// <summary>
        /// Page images from the last render, in render order; LimparStreams disposes and clears
        /// them before each render.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();
        /// <summary>
        /// Index of the next page Pd_PrintPage will draw; Imprimir resets it to 0 before printing.
        /// </summary>
        private int _streamAtual = 0;

        App app = Application.Current as App;
        readonly Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();
        readonly Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
        readonly Selects.SelectFone s_Fone = new Selects.SelectFone();
        readonly classFoto sFoto = new classFoto();

        /// <summary>
        /// Being async void, the caller regains control at the first await and cannot await
        /// completion; rendering and the print dialog happen only after the three data queries
        /// finish.
        /// </summary>
        public async void ImprimirEtiq(ProdutoEtiquetaExped Produtos)
        {
            EtiqExpedi = new Microsoft.Reporting.WinForms.LocalReport();
            ZXing.BarcodeWriter bw = new ZXing.BarcodeWriter();
            // 113 × 113 pixels with no margin around the code.
            ZXing.Common.EncodingOptions encOptions = new ZXing.Common.EncodingOptions { Width = 113, Height = 113, Margin = 0 };
            bw.Options = encOptions;
            bw.Format = ZXing.BarcodeFormat.QR_CODE;
            // The encoded text joins order number and product code, e.g. num_oc "123" and codigo
            // "A1" give "OC: 123 Cód: A1".
            System.Drawing.Bitmap imgQRCode = new System.Drawing.Bitmap(bw.Write("OC: " + Produtos.num_oc + " Cód: " + Produtos.codigo));
            // The report receives the QR image as a Base64 text parameter, produced from the
            // bitmap by sFoto's helpers.
            string QRCode = sFoto.ConvertArrayToBase64(sFoto.ImageToByte(imgQRCode));

            #region Busca da logo
            ObservableCollection<classConfigGeral_Logo> Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
            // Data source names must match the dataset names defined in the RDLC for the report to
            // bind them.
            Microsoft.Reporting.WinForms.ReportDataSource dsLogo = new Microsoft.Reporting.WinForms.ReportDataSource("dsLogo", Logo);

            ImageModel img = new ImageModel();
            // There is no break, so when several rows come back the last row's logo is kept; with
            // no rows Blob is never assigned.
            foreach (var item in Logo)
            {
                img.Blob = item.logo;
            }
            #endregion

            #region Dados eu da minha empresa e Fones
            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            ObservableCollection<classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            Microsoft.Reporting.WinForms.ReportDataSource dsMeusDados = new Microsoft.Reporting.WinForms.ReportDataSource("dsClifor", MeusDados);
            Microsoft.Reporting.WinForms.ReportDataSource dsFone = new Microsoft.Reporting.WinForms.ReportDataSource("dsFone", Fone);
            #endregion

            // Set before the parameters so they apply to this report definition.
            EtiqExpedi.ReportEmbeddedResource = "EvreVik.Relatorios.Etiqueta.rlEtiquetaExpedicao_100x60.rdlc";

            EtiqExpedi.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("qrcode", QRCode));
            EtiqExpedi.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("num_nfe", Produtos.num_nfe));
            EtiqExpedi.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("num_oc", Produtos.num_oc));
            EtiqExpedi.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("cliente", Produtos.cliente));
            EtiqExpedi.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("codigo", Produtos.codigo));
            EtiqExpedi.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("descricao", Produtos.descricao));
            // When nao_espec_data is true, a blank date mask is printed instead of data_entrega.
            EtiqExpedi.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("data_exp", Produtos.nao_espec_data ? "  /  /    " : Produtos.data_entrega));
            // e.g. qtd 5 and unid "PC" give "5 - PC".
            EtiqExpedi.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("qtd", Produtos.qtd.ToString() + " - " + Produtos.unid));

            // PaddingLeft is read after Blob is set and must be an integer followed by "pt". 27
            // points are taken off, e.g. "40pt" becomes 13 and is sent as "13pt". A value without
            // a parsable integer makes Convert.ToInt32 throw.
            int Pad = Convert.ToInt32(img.PaddingLeft.Replace("pt", "")) - 27;
            EtiqExpedi.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("PaddingLeft", Pad.ToString() + "pt"));

            EtiqExpedi.DataSources.Add(dsLogo);
            EtiqExpedi.DataSources.Add(dsMeusDados);
            EtiqExpedi.DataSources.Add(dsFone);

            // Rendering must come first, because Imprimir only prints the page streams Exportar
            // leaves in _streams.
            Exportar(EtiqExpedi);
            Imprimir(EtiqExpedi);
        }

        private void Exportar(Microsoft.Reporting.WinForms.LocalReport relatorio)
        {
            LimparStreams();
            Microsoft.Reporting.WinForms.Warning[] warnings;
            // Render calls CreateStreamCallback once per output stream, so afterwards _streams
            // holds the EMF pages; the warnings are not inspected.
            relatorio.Render("image", CriarDeviceInfo(relatorio), CreateStreamCallback, out warnings);
        }

        /// <summary>
        /// Releases the previous render's pages so a new label does not print stale ones.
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
        /// Called by PrintDocument for each page. It draws the current EMF stream stretched over
        /// the whole page and asks for another page while streams remain; with two streams it runs
        /// twice and stops when _streamAtual reaches 2.
        /// </summary>
        private void Pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            Stream stream = _streams[_streamAtual];
            // Rewinds so the Metafile reads the page from its start, not from where writing
            // stopped.
            stream.Seek(0, SeekOrigin.Begin);

            using (var img = new System.Drawing.Imaging.Metafile(stream))
            {
                e.Graphics.DrawImage(img, e.PageBounds);
            }

            _streamAtual++;
            e.HasMorePages = _streamAtual < _streams.Count;
        }

        private void Imprimir(Microsoft.Reporting.WinForms.LocalReport relatorio)
        {
            // Writes each installed printer name to the console; this does not affect what is
            // printed.
            foreach (String strPrinter in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                System.Console.WriteLine(strPrinter);

            try
            {
                // The WPF dialog only picks the printer; its queue name is handed to a WinForms
                // PrintDocument, which does the printing.
                System.Windows.Controls.PrintDialog pd = new System.Windows.Controls.PrintDialog();
                pd.PageRangeSelection = System.Windows.Controls.PageRangeSelection.AllPages;
                pd.UserPageRangeEnabled = true;
                //E manda abrir a janela de impressao //
                bool? print = pd.ShowDialog();


                // ShowDialog gives false or null when the user cancels, and then nothing is
                // printed.
                if (print == true)
                {
                    using (System.Drawing.Printing.PrintDocument printDoc = new System.Drawing.Printing.PrintDocument())
                    {
                        printDoc.PrinterSettings.PrinterName = pd.PrintQueue.FullName;

                        System.Drawing.Printing.PageSettings pageSettings = new System.Drawing.Printing.PageSettings();

                        Microsoft.Reporting.WinForms.ReportPageSettings ps = relatorio.GetDefaultPageSettings();

                        // System.Drawing paper sizes are in hundredths of an inch: 4.10 × 2.36 in,
                        // about 10.4 × 6.0 cm, close to the 10.5 × 6 cm page rendered by
                        // CriarDeviceInfo.
                        pageSettings.PaperSize = new System.Drawing.Printing.PaperSize("Custom", 410, 236);
                        // Margins are left, right, top, bottom, so only a 0.05 in right margin is
                        // set.
                        pageSettings.Margins = new System.Drawing.Printing.Margins(0, 5, 0, 0);
                        pageSettings.Landscape = false;
                        // 410 largura
                        //236 altura
                        printDoc.DefaultPageSettings = pageSettings;
                        printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(Pd_PrintPage);
                        // Reset before Print so the first PrintPage event draws the first stream
                        // even after an earlier print.
                        _streamAtual = 0;
                        printDoc.Print();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Ignores name, extension, encoding and MIME type; each requested stream is a new
        /// MemoryStream kept in _streams, so the pages remain available after Render returns.
        /// </summary>
        public System.IO.Stream CreateStreamCallback(string name, string extension, System.Text.Encoding encoding, string mimeType, bool willSeek)
        {
            Stream stream = new MemoryStream();
            _streams.Add(stream);
            return stream;
        }

        /// <summary>
        /// Builds the renderer's device info: EMF output at 10.5 × 6 cm with all margins zero. The
        /// invariant culture keeps 10.5 written with a dot under any system locale.
        /// </summary>
        private string CriarDeviceInfo(Microsoft.Reporting.WinForms.LocalReport relatorio)
        {
            Microsoft.Reporting.WinForms.ReportPageSettings ps = relatorio.GetDefaultPageSettings();

            string deviceInfo =
                string.Format(System.Globalization.CultureInfo.InvariantCulture,
                @"<DeviceInfo>
                    <OutputFormat>EMF</OutputFormat>
                    <PageWidth>{0}cm</PageWidth>
                    <PageHeight>{1}cm</PageHeight>
                    <MarginTop>{2}cm</MarginTop>
                    <MarginLeft>{3}cm</MarginLeft>
                    <MarginRight>{4}cm</MarginRight>
                    <MarginBottom>{5}cm</MarginBottom>
                </DeviceInfo>", 10.5,6,0,0,0,0);
            return deviceInfo;
        }
    }
}
