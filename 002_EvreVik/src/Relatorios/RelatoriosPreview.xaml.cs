/*
 * Shows a prepared FastReport report as page images and lets the user page through it, zoom, save
 * it as PDF or print it. The constructor fixes a per-company temp folder and at once renders every
 * page into it as PNG files, loading each one into the pages list that the list view binds to.
 * CurrentPage is the zero-based index shared by the navigation buttons and the page-number box,
 * and edtNumPage and edtTotaoPage show it as "n de total". Printing reads the PNG files back from
 * the temp folder, so it depends on Open_Click having filled it. Closing the window empties that
 * folder on another thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using FastReport.Export.PdfSimple;

using System.IO;
using System.Linq;

using System.Threading;

using System.Drawing.Printing;

using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Controls.Primitives;
using Dropbox.Api;
using static Npgsql.PostgresTypes.PostgresCompositeType;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Interação lógica para RelatoriosPreview.xaml
    /// </summary>
    /// 
    public partial class RelatoriosPreview : System.Windows.Window
    {
        /// <summary>
        /// Turns each exported page file into a BitmapImage for the list.
        /// </summary>
        global::ViewModel.classFoto AuxFoto = new global::ViewModel.classFoto();
        App app = Application.Current as App;
        /// <summary>
        /// Supplies the IsNumeric and StringToInt checks used when the user types a page number.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Rendered pages in export order; an item's index is its page number minus one, and
        /// CurrentPage indexes into this list.
        /// </summary>
        List<BitmapImage> pages = new System.Collections.Generic.List<BitmapImage>();

        FastReport.Report report = new FastReport.Report();

        /// <summary>
        /// Starts as the Documents folder; the constructor extends it to the company temp folder
        /// that Open_Click, btnImprimir_Click and Window_Closing all work in.
        /// </summary>
        string pathMyDocumentos = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        /// <summary>
        /// Used as the file name of the PDF written to the Desktop.
        /// </summary>
        string NomeRelatorio = "";

        public int CurrentPage = 0;

        public RelatoriosPreview(FastReport.Report report, string NomeRelatorio)
        {
            InitializeComponent();

            // The caller's report replaces the empty one from the field initializer and is used
            // for preview, PDF and printing alike.
            this.report = report;

            this.NomeRelatorio = NomeRelatorio;

            // Each company gets its own temp folder, Documents\ZALLENIX\<CNPJ>\Temp. "/" is
            // replaced because it cannot appear in a folder name, e.g. "12/34" becomes "12-34".
            pathMyDocumentos = pathMyDocumentos + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\Temp";
            // The folder must exist before Open_Click lists it and writes into it.
            if (!Directory.Exists(pathMyDocumentos))
                Directory.CreateDirectory(pathMyDocumentos);

            // Rendering happens inside the constructor, so the window is filled before it is shown
            // and a slow report delays its opening.
            Open_Click();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The list is emptied and dropped so this window no longer holds its bitmaps once it
            // closes.
            if (pages != null)
                pages.Clear();

            pages = null;

            // File deletion runs on its own thread so closing is not held up by it; any error,
            // such as a file still in use, is ignored and that file stays.
            new Thread(() =>
            {
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(pathMyDocumentos);
                    foreach (FileInfo file in directory.GetFiles())
                    {
                        file.Delete();
                    }
                }
                catch (Exception es1)
                {
                }
            }).Start();
        }

        private void Open_Click()
        {
            try
            {
                // Clears PNGs left from an earlier preview, so the folder and the later print loop
                // hold only this report's pages; a file that cannot be deleted is skipped
                // silently.
                DirectoryInfo directory = new DirectoryInfo(pathMyDocumentos);
                foreach (FileInfo file in directory.GetFiles())
                {
                    file.Delete();
                }
            }
            catch (Exception es)
            {
            }

            // Any failure while preparing, exporting or loading is swallowed, leaving pages as
            // filled so far and the page counters unchanged.
            try
            {
                // Prepare builds the report's pages; the export below works on that prepared
                // result.
                report.Prepare();

                FastReport.Export.Image.ImageExport img = new FastReport.Export.Image.ImageExport();
                // One PNG per page rather than a single image.
                img.HasMultipleFiles = true;
                img.ImageFormat = FastReport.Export.Image.ImageExportFormat.Png;
                // 150 dpi sets the pixel size of each page, e.g. an A4 width of about 8.27 in
                // becomes roughly 1240 px.
                img.Resolution = 150;
                var filename = pathMyDocumentos + "\\temp.png";
                img.Export(report, filename);


                // GeneratedFiles holds the paths of the PNGs just written, one per page.
                foreach (var i in img.GeneratedFiles)
                {
                    pages.Add(AuxFoto.ByteArrayToBitmapImage(i));
                }

                
                // Assigned after the list is filled: a plain List raises no change notifications,
                // so items added later would not appear.
                mylistImage.ItemsSource = pages;
                edtNumPage.Text = "1";
                edtTotaoPage.Text = " de " + (pages.Count).ToString();
            }
            catch (Exception es)
            {
            }
        }
        private void First_Click(object sender, RoutedEventArgs e)
        {
            // Guards a report with no pages, where pages[0] would throw.
            if (pages.Count > 0)
            {
                CurrentPage = 0;

                mylistImage.ScrollIntoView(pages[CurrentPage]);
                mylistImage.SelectedItem = pages[CurrentPage];

                edtNumPage.Text = (CurrentPage + 1).ToString();
                edtTotaoPage.Text = " de " + (pages.Count).ToString();
            }
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            // On the first page nothing changes; e.g. CurrentPage 1 moves to 0 and the box shows
            // 1.
            if (CurrentPage > 0)
            {
                CurrentPage--;

                mylistImage.ScrollIntoView(pages[CurrentPage]);
                mylistImage.SelectedItem = pages[CurrentPage];

                edtNumPage.Text = (CurrentPage == 0 ? 1 : CurrentPage + 1).ToString();
                edtTotaoPage.Text = " de " + (pages.Count).ToString();
            }
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last index: with 3 pages, CurrentPage 2 equals Count - 1, so the button
            // does nothing.
            if (pages.Count > 0)
                if (CurrentPage != pages.Count - 1)
                {
                    CurrentPage++;

                    mylistImage.ScrollIntoView(pages[CurrentPage]);
                    mylistImage.SelectedItem = pages[CurrentPage];

                    edtNumPage.Text = (CurrentPage + 1).ToString();
                    edtTotaoPage.Text = " de " + (pages.Count).ToString();
                }
            }

            private void Last_Click(object sender, RoutedEventArgs e)
            {
                if (pages.Count > 0)
                {
                    // The last index is Count - 1, shown to the user as Count.
                    CurrentPage = pages.Count() - 1;

                    mylistImage.ScrollIntoView(pages[CurrentPage]);

                    mylistImage.SelectedItem = pages[CurrentPage];

                    edtNumPage.Text = (pages.Count).ToString();
                    edtTotaoPage.Text = " de " + (pages.Count).ToString();
                }
            }

        private void edtNumPage_LostFocus(object sender, RoutedEventArgs e)
        {
            // Applying the typed number on focus loss as well as on Enter means that leaving the
            // box also jumps to that page.
            SetPagina();
        }

        private void edtNumPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                SetPagina();
            }
        }

        private void SetPagina()
        {
            // Turns the typed one-based number into an index clamped to the page range and
            // corrects the box text: with 5 pages, 7 gives index 4 and text 5, and 0 gives -1,
            // then 0 and text 1. The page goes to the im image control and becomes CurrentPage;
            // non-numeric text changes nothing.
            if (Aux.IsNumeric(edtNumPage.Text))
            {
                int valor = Aux.StringToInt(edtNumPage.Text.Trim()) - 1;
                if (valor >= pages.Count)
                {
                    valor = pages.Count - 1;
                    edtNumPage.Text = (valor + 1).ToString();
                }
                if (valor < 0)
                {
                    valor = 0;
                    edtNumPage.Text = "1";
                }
                im.Source = pages[valor];
                CurrentPage = valor;
            }
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saves straight to the user's Desktop as NomeRelatorio plus .pdf, with no file
                // dialog.
                string Filename = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + NomeRelatorio + ".pdf";
                report.Export(new PDFSimpleExport(), Filename);
                MessageBox.Show("O arquivo foi salvo no Desktop!", "CS - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Only these two cases, matched by the Portuguese text of the exception, get a
                // message; any other error is swallowed.
                if (ex.ToString().Contains("Caminho não pode ser nulo") || ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O arquivo está aberto feche e tente novamente!", "CS - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Ctrl+wheel zooms instead of scrolling; marking the event handled stops it from
            // tunnelling on to the scroll handler.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;

                // Each wheel event moves the zoom by 0.01 whatever the size of Delta; e.g. 1.00
                // becomes 0.99, shown as 99%.
                if (e.Delta < 0)
                    _zoom.Value -= 0.01;
                else
                    _zoom.Value += 0.01;

                edtZoom.Text = Math.Round(_zoom.Value * 100.0).ToString() + "%";
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // Delta is positive when the wheel turns away from the user, so subtracting it scrolls
            // up; a standard notch of 120 moves the offset by 120. Marking the event handled keeps
            // inner controls from scrolling again.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }
        private void mylistImage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, which would show 0, so the box falls
            // back to 1.
            edtNumPage.Text = (mylistImage.SelectedIndex + 1).ToString();
            if (mylistImage.SelectedIndex == -1)
                edtNumPage.Text = "1";
        }

        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            // Same 0.01 step as Ctrl+wheel; the text shows the value as a rounded percentage.
            _zoom.Value -= 0.01;
            edtZoom.Text = Math.Round(_zoom.Value * 100.0).ToString() + "%";
        }

        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            _zoom.Value += 0.01;
            edtZoom.Text = Math.Round(_zoom.Value * 100.0).ToString() + "%";
        }

        /// <summary>
        /// Each page PNG goes out as its own print job, in page order: ordering by name length,
        /// then name, puts temp.png (the first page) first, then temp.2.png, ..., temp.10.png.
        /// </summary>
        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PrintDialog prntDlg = new PrintDialog();
                // ShowDialog returns true only when the user confirms; cancelling or closing the
                // dialog prints nothing.
                if (prntDlg.ShowDialog() == true)
                {
                    PrintDocument printDoc = new PrintDocument();
                    // The WPF dialog only picks the printer; the System.Drawing PrintDocument
                    // prints on that queue with A4 paper requested.
                    printDoc.PrinterSettings.PrinterName = prntDlg.PrintQueue.FullName;
                    printDoc.PrinterSettings.DefaultPageSettings.PaperSize.RawKind = (int)PaperKind.A4;
                    printDoc.PrintPage += new PrintPageEventHandler(PrintPage);

                    var directory = new System.IO.DirectoryInfo(pathMyDocumentos);
                    // Prints every file in the temp folder, which after Open_Click holds only this
                    // report's PNGs.
                    foreach (var file in directory.GetFiles().OrderBy(x => x.Name.Length).ThenBy(x => x.Name))
                    {
                        // filename must be set before Print, which raises PrintPage during the
                        // call and reads this field there.
                        filename = file.FullName;
                        printDoc.Print();
                    }
                }
            }
            catch (Exception es)
            {
            }
        }

        void PrintPage(object o, PrintPageEventArgs e)
        {
            try
            {
                // Drawn at the top-left corner, sized from the image's own resolution.
                // HasMorePages is never set, so each job prints one page.
                // Disposed after drawing, so the PNG is not left locked for the later deletions.
                using (System.Drawing.Image imgs = System.Drawing.Image.FromFile(filename))
                {
                    System.Drawing.Point p = new System.Drawing.Point(0, 0);
                    e.Graphics.DrawImage(imgs, p);
                }
            }
            catch (Exception es)
            {
            }
        }

        /// <summary>
        /// Path of the page PNG for the print job in progress, written by btnImprimir_Click and
        /// read by PrintPage.
        /// </summary>
        private string filename = "";
}
}
