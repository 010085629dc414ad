/*
 * Sums paid amounts by payment method over a date range, draws them as a pie chart and exports the
 * same figures to an Excel sheet under a company header. Busca reads both date pickers, awaits
 * SelectsPDV.BuscaSomaMetodosPag and then calls showColumnChart. Both the chart and the export
 * read sPDV.ListSomaFechamento, so an export reflects the last search. The date-change handlers
 * and Busca share the DataINI and DataFIM fields, but Busca rewrites both from the pickers before
 * each query.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ClosedXML.Excel;
using EvreVik.Selects;
using EvreVik.ViewModel;
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using ViewModel;

namespace EvreVik.Graficos
{
    /// <summary>
    /// Interação lógica para graficmetodospagamento.xam
    /// </summary>
    public partial class GraficMetodosPagamento : Window
    {
        /// <summary>
        /// Holds ListSomaFechamento, the per-method totals that showColumnChart and
        /// btnExportar_Click both read after a search.
        /// </summary>
        private readonly SelectsPDV sPDV = new SelectsPDV();
        private readonly classFoto AuxFoto = new classFoto();
        private readonly SelectFone s_Fone = new SelectFone();
        private readonly SelectsClifor sClifor = new SelectsClifor();
        private readonly SelectCongGeraisLogo sGerais = new SelectCongGeraisLogo();
        /// <summary>
        /// Captured once at construction; its TextInfo title-cases the header text in the export.
        /// </summary>
        private readonly CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// Range bounds in the dotted text form handed to BuscaSomaMetodosPag.
        /// </summary>
        private string DataINI = "";
        private string DataFIM = "";

        public GraficMetodosPagamento()
        {
            InitializeComponent();

            // Both pickers start on today, so the null check in Busca passes and the first search
            // covers the current day.
            cbxDtInicial.SelectedDate = DateTime.Now.Date;
            cbxDatafinal.SelectedDate = DateTime.Now.Date;
             // Busca is async void and is not awaited, so the window opens before the query ends
             // and the chart fills in later.
             Busca();
        }

 

        private async void Busca()
        {
            // The date text is cut to its first 10 characters and '/' becomes '.', so "dd/MM/yyyy
            // hh:mm:ss" gives "dd.MM.yyyy". A picker with no date would give an empty string, so
            // the search waits until both dates are set.
            if (cbxDtInicial.SelectedDate == null || cbxDatafinal.SelectedDate == null) return;
            DataINI = cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            DataFIM = cbxDatafinal.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            // Awaited so showColumnChart reads the list only after the query has filled it.
            await sPDV.BuscaSomaMetodosPag(SharedVariables.apps.StrConn,
                DataINI,
                DataFIM);
            showColumnChart();
        }


        private void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxDtInicial.SelectedDate == null) return;
            // Same conversion as in Busca: a "dd/MM/yyyy ..." string becomes "dd.MM.yyyy".
            DataINI = cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
        }

        private void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The stored end date is one day past the picked day. A cleared picker leaves the
            // stored date as it was.
            if (cbxDatafinal.SelectedDate == null) return;
            // Picking day D stores D + 1, formatted the same way as the start date.
            DataFIM = (cbxDatafinal.SelectedDate.Value.AddDays(1)).ToString().Substring(0, 10).Replace('/', '.');
        }

        #region EVENTOS

        //Button OK
        private void btnOk_Click(object sender, RoutedEventArgs e) => Busca();

        //atualizar
        private void btnAtulizar_Click(object sender, RoutedEventArgs e) => Busca();



        //Chart1
        private async void showColumnChart()
        {
            gridAguarda.Visibility = Visibility.Visible;
            gridAguarda.Visibility = Visibility.Hidden;

            // The list is summed here and again in the export, and both are shown with two
            // decimals in the current culture's currency. An empty list shows zero.
            txtValor.Text = string.Format("{0:C2}",
                sPDV.ListSomaFechamento.Sum(x => x.vpago));

            var ChartSeries = new SeriesCollection();

            // Participation is the slice's share of the whole pie. A slice of 30 in a total of 100
            // has 0.3, which the P format shows as 30 %.
            Func<ChartPoint, string> labelPoint = chartPoint =>
                string.Format("{0:C2} ({1:P})", chartPoint.Y, chartPoint.Participation);


            // One PieSeries per row, each holding a single value, so each slice is one payment
            // method, titled by metodpag_nfe.
            foreach (var c in sPDV.ListSomaFechamento)
                ChartSeries.Add(new PieSeries
                {
                    ToolTip = c.metodpag_nfe,
                    DataLabels = true,
                    Title = c.metodpag_nfe,
                    Values = new ChartValues<decimal> {c.vpago},
                    LabelPoint = labelPoint
                });


            // Clearing first keeps repeated searches from stacking old slices next to the new
            // ones.
            myPieChart.Series.Clear();
            foreach (var ps in ChartSeries)
            {
                myPieChart.Series.Add(ps);
            }
        }


        //exportar
        private async void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            // The workbook is built in memory. Nothing reaches disk until the save dialog is
            // confirmed.
            var workbook = new XLWorkbook();

            var row = 2;
            var Cor = 0;
            // The sheet is named after the current month's abbreviation in the invariant culture,
            // not after the searched range.
            var Mes = DateTime.Now.Date.ToString("MMM", CultureInfo.InvariantCulture);
            var myEmpresa = "";
            var textInfo = cultureInfo.TextInfo;
            workbook.AddWorksheet(Mes);
            var ws = workbook.Worksheet(Mes);

            var MeusDados = await sClifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");

            var Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);

            var Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);

            //logo
            var myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ZALLENIX\Logo";
            // Each logo row is saved to the same base path, so the last row wins. ".jpg" is
            // appended before the existence check, so the picture is added only when a file with
            // that name exists.
            foreach (var c in Logo) AuxFoto.SalvaByteArrayFoto(myLogo, c.logo);
            myLogo = myLogo + ".jpg";
            if (File.Exists(myLogo))
            {
                var imagePath = myLogo;
                var image = ws.AddPicture(imagePath)
                    .MoveTo(ws.Cell("A1"))
                    .Scale(1);
                // The fixed 193 by 100 size fits the logo into the merged A1:A5 block.
                image.Width = 193;
                image.Height = 100;
            }


            // The merged A1:A5 block holds the logo beside the five header lines in B1 to B5.
            ws.Range("A1:A5").Merge();
            ws.Cell("A1").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.Cell("A1").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;


            //empresa
            foreach (var c in MeusDados)
            {
                // Text is lowercased first because ToTitleCase leaves all-capital words unchanged.
                // Every company row overwrites B1 to B4, so the last row is the one shown.
                myEmpresa = c.razaosocial.ToLower();
                ws.Cell("B1").Value = textInfo.ToTitleCase(myEmpresa);
                ws.Range("B1:C1").Row(1).Merge();

                ws.Cell("B2").Value = textInfo.ToTitleCase("Rua: " + (c.logradouro + ", " + c.numero).ToLower());
                ws.Range("B2:C2").Row(1).Merge();

                ws.Cell("B3").Value = textInfo.ToTitleCase(("Bairro: " + c.bairro + " CEP: " + c.cep).ToLower());
                ws.Range("B3:C3").Row(1).Merge();

                // The uf value is appended outside the title-casing, so the state code keeps its
                // stored case.
                ws.Cell("B4").Value = textInfo.ToTitleCase((c.cidade + " - ").ToLower()) + c.uf + " - Brasil";
                ws.Range("B4:C4").Row(1).Merge();
            }

            //fone
            foreach (var c in Fone)
            {
                // As with the company rows, each phone overwrites B5, so only the last phone
                // appears.
                ws.Cell("B5").Value = "Fone: " + textInfo.ToTitleCase(("(" + c.ddd + ") " + c.numerofone).ToLower());
                ws.Range("B5:C5").Row(1).Merge();
            }

            //titulo
            ws.Range("A7:C7").Row(1).Merge();
            ws.Cell("A7").Style.Font.Bold = true;
            // The title uses the picked dates as they are, not the one-day-later value held in
            // DataFIM. Each date is concatenated with its default string form, which includes the
            // time.
            ws.Cell("A7").Value = @"Relatório Métodos de Recebimento de " + DateTime.Parse(cbxDtInicial.SelectedDate.Value.Date.ToString()) +
                                  " à " + DateTime.Parse(cbxDatafinal.SelectedDate.Value.Date.ToString());
            ws.Cell("A7").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;

            // Row is pre-incremented before each write, so the header lands on row 10, the data
            // starts on row 11 and the total follows the last data row.
            row = 9;
            var Total =
                sPDV.ListSomaFechamento.Sum(x => x.vpago);

            //colunas
            ws.Column("A").Width = 39.5;
            ws.Column("B").Width = 14;
            ws.Column("C").Width = 53;

            ws.Column("A").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            ws.Column("B").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            ws.Column("C").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

            try
            {
                // The header row gets bold text, top and bottom borders on A:B and a light grey
                // fill.
                ws.Cell("A" + ++row).Value = "Método de Recebimento";
                ws.Cell("B" + row).Value = "R$ Valor";
                ws.Cell("A" + row).Style.Font.Bold = true;
                ws.Cell("B" + row).Style.Font.Bold = true;

                ws.Range("A" + row + ":B" + row).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                ws.Range("A" + row + ":B" + row).Style.Border.TopBorderColor = XLColor.Black;
                ws.Range("A" + row + ":B" + row).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                ws.Range("A" + row + ":B" + row).Style.Border.BottomBorderColor = XLColor.Black;
                // The left-border range reaches column C, so the line on C's left edge closes the
                // table on the right.
                ws.Range("A" + row + ":C" + row).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                ws.Range("A" + row + ":C" + row).Style.Border.LeftBorderColor = XLColor.Black;
                ws.Range("A" + row + ":B" + row).Style.Fill.BackgroundColor = XLColor.FromArgb(242, 242, 242);

                foreach (var c in sPDV.ListSomaFechamento)
                {
                    ws.Cell("A" + ++row).Value = c.metodpag_nfe;
                    // The amount is written as formatted currency text, so Excel holds it as a
                    // string rather than a number.
                    ws.Cell("B" + row).Value = string.Format("{0:C2}", c.vpago);
                    Cor = row % 2 != 0 ? 0 : 1;
                    ws.Range("A" + row + ":B" + row).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                    ws.Range("A" + row + ":B" + row).Style.Border.TopBorderColor = XLColor.Black;
                    ws.Range("A" + row + ":B" + row).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    ws.Range("A" + row + ":B" + row).Style.Border.BottomBorderColor = XLColor.Black;
                    ws.Range("A" + row + ":C" + row).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                    ws.Range("A" + row + ":C" + row).Style.Border.LeftBorderColor = XLColor.Black;
                }

                // Total sits directly below the last method row, right-aligned in A with its sum
                // in B.
                ws.Cell("A" + ++row).Value = "Total: ";
                ws.Cell("A" + row).Style.Font.Bold = true;
                ws.Cell("A" + row).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;


                ws.Cell("B" + row).Style.Font.Bold = true;
                ws.Cell("B" + row).Value = string.Format("{0:C2}", Total);


                row = row + 2;

                var folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                try
                {
                    var saveFileDialog = new SaveFileDialog();
                    saveFileDialog.InitialDirectory = folder;
                    saveFileDialog.FileName = "Metodos Recebimento.xlsx";
                    saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                    // ShowDialog returns a nullable bool, and only true saves. Cancelling discards
                    // the built workbook.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        workbook.SaveAs(saveFileDialog.FileName);
                        MessageBox.Show("O Arquivo foi salvo!", "SSL Info"
                            , MessageBoxButton.OK
                            , MessageBoxImage.Information);
                    }
                }
                catch (Exception Ex)
                {
                    // The match is on the Portuguese wording of the file-in-use error, so it
                    // applies only when system messages are in Portuguese. Any other failure shows
                    // its own message.
                    if (Ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                        MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info"
                            , MessageBoxButton.OK
                            , MessageBoxImage.Information);
                    else
                        MessageBox.Show(Ex.Message, "SSL Info"
                            , MessageBoxButton.OK
                            , MessageBoxImage.Error);
                }
            }
            catch (Exception error)
            {
                var msg = error.Message;
            }
        }


        #endregion

        //ajuda
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
        }

        //serie_Chart1
        private void Chart_OnDataClick(object sender, ChartPoint chartPoint)
        {
            // Every slice is reset before the clicked one is pushed out, so at most one slice
            // stands out at a time. The cast holds because showColumnChart adds only PieSeries.
            foreach (PieSeries ipe in
                ((PieChart)chartPoint.ChartView).Series)
            {
                ipe.PushOut = 0;
            }

            var chart = (PieSeries)chartPoint.SeriesView;
            // An offset of 8 pulls the clicked slice away from the centre of the pie.
            chart.PushOut = 8;
        }
    }
}
