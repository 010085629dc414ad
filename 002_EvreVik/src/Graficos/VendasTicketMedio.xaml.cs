/*
 * Shows one year's sales per month (total sold, number of attendances and average ticket) in a
 * line chart and a column chart, and exports the same figures to an Excel workbook. The
 * constructor calls BuscaAnos, which fills the year combo box and draws the current year through
 * NovoGrafico. The combo box, the OK button and the refresh button also lead to NovoGrafico.
 * sTicketMedio.ListTicketMedio is shared state: each query replaces it, and both the charts and
 * the export read whichever rows the last query left there. The export adds a company header from
 * client, phone and logo queries, then one row per month, then totals, and saves through a file
 * dialog.
 */
using ClosedXML.Excel;
using EvreVik.Selects;
using EvreVik.ViewModel;
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ViewModel;

namespace EvreVik.Graficos
{
    /// <summary>
    /// Lógica interna para VendasTicketMedio.xaml
    /// </summary>
    public partial class VendasTicketMedio : Window
    {
        /// <summary>
        /// Holds the rows of the last BuscaTicketMedio call in ListTicketMedio; BuscaAnos,
        /// NovoGrafico and the export all go through this one instance.
        /// </summary>
        SelectTicketMedio sTicketMedio = new SelectTicketMedio();
        List<List<KeyValuePair<string, decimal>>> dataSource_List;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Month labels of the last drawn year, shared by both X axes built in NovoGrafico.
        /// </summary>
        public string[] Labels { get; set; }
        SelectCongGeraisLogo sGerais = new SelectCongGeraisLogo();
        App app = Application.Current as App;
        classFoto AuxFoto = new classFoto();

        /// <summary>
        /// BuscaAnos is async void and is not awaited, so the window opens before the years and the
        /// chart arrive.
        /// </summary>
        public VendasTicketMedio()
        {
            InitializeComponent();
            BuscaAnos();
        }
        /// <summary>
        /// Builds the year list for cbxAnos, then draws the current year if it can be selected.
        /// </summary>
        private async void BuscaAnos()
        {
            List<int> listAnos = new List<int>();
            // The current year is added first, so it is offered even when the query returns no
            // rows for it.
            int Ano = DateTime.Now.Year;
            listAnos.Add(Ano);
            // Queried with 0; only the ano of each returned row is used below. The await resumes
            // on the UI thread, so the combo box can be set afterwards.
            await sTicketMedio.BuscaTicketMedio(SharedVariables.apps.StrConn, 0);
            if (sTicketMedio.ListTicketMedio != null && sTicketMedio.ListTicketMedio.Count > 0)
            {
                foreach (var item in sTicketMedio.ListTicketMedio)
                {
                    // Adds each year once; rows for 2023, 2023 and 2024 add 2023 and 2024 a single
                    // time.
                    if (listAnos.Where(x => x == item.ano).Count() == 0)
                    {
                        listAnos.Add(item.ano);
                    }
                }
            }
            // Newest year first, so with data for 2022 to 2024 and a current year of 2024 the
            // order is 2024, 2023, 2022.
            cbxAnos.ItemsSource = listAnos.OrderByDescending(x => x);

            if (cbxAnos.ItemsSource != null)
            {
                // The current year is always in the list, so this selection finds a match and Text
                // becomes non-empty.
                cbxAnos.SelectedItem = Ano;
                if (!cbxAnos.Text.Equals(""))
                {
                    NovoGrafico(cbxAnos.SelectedItem.ToString());
                }
            }

        }
        /// <summary>
        /// Loads the rows for Ano and rebuilds both charts and the three total text boxes. If there
        /// are no rows, it clears the charts and axes and shows zeros.
        /// </summary>
        private async void NovoGrafico(string Ano)
        {
            if (Ano.Equals("")) return;
            try
            {
                SeriesCollection LinhasSeries = new SeriesCollection();
                SeriesCollection BarrasSeries = new SeriesCollection();
                ChartValues<decimal> llistaTicket = new ChartValues<decimal>();
                ChartValues<decimal> llistaTotalVendas = new ChartValues<decimal>();
                ChartValues<decimal> llistaQtdAtendimento = new ChartValues<decimal>();
                ProgresLoader.Visibility = Visibility.Visible;

                // Replaces ListTicketMedio with this year's rows, which the export later reads.
                await sTicketMedio.BuscaTicketMedio(SharedVariables.apps.StrConn, Convert.ToInt16(Ano));
                if (sTicketMedio.ListTicketMedio == null || sTicketMedio.ListTicketMedio.Count == 0)
                {
                    txtTicketMedio.Text = string.Format("{0:C2}", 0);
                    txtTotalVenda.Text = string.Format("{0:C2}", 0);
                    txtTotalQtd.Text = string.Format("{0:N2}", 0);
                    myLineChart.Series.Clear();
                    myBarrasChart.Series.Clear();
                    myLineChart.AxisX.Clear();
                    myBarrasChart.AxisX.Clear();
                    // Hides the loader here because the return skips the shared hide at the end of
                    // the method.
                    ProgresLoader.Visibility = Visibility.Hidden;
                    return;
                }
                // Every row adds one value to each of the three lists, so index i refers to the
                // same month in every series.
                foreach (var item in sTicketMedio.ListTicketMedio)
                {
                    llistaTicket.Add(item.ticket_medio);
                    llistaTotalVendas.Add(item.tot_vnf);
                    llistaQtdAtendimento.Add(item.qtd);
                }

                // Sums the three series for the whole year: monthly totals of 100 and 300 with 2
                // and 6 attendances give 400 sold, 8 attendances and an average ticket of 50.
                decimal TotVenda = llistaTotalVendas.Sum();
                decimal TotQdt = llistaQtdAtendimento.Sum();
                txtTicketMedio.Text = string.Format("{0:C2}", TotVenda / TotQdt);
                txtTotalVenda.Text = string.Format("{0:C2}", TotVenda);
                txtTotalQtd.Text = string.Format("{0:N2}", TotQdt);

                // Shared by the total and ticket series so their data labels use the current
                // culture's currency format; labelPointQtd uses plain numbers.
                var labelPoint = new System.Func<ChartPoint, string>(chartPoint => string.Format("{0:C2}", chartPoint.Y));
                var labelPointQtd = new System.Func<ChartPoint, string>(chartPoint => string.Format("{0:N2}", chartPoint.Y));

                BarrasSeries.Clear();
                // A single column series holds the monthly totals.
                BarrasSeries.Add(
                        new ColumnSeries
                        {
                            ToolTip = "Total Vendido",
                            DataLabels = true,
                            LabelPoint = labelPoint,
                            Values = llistaTotalVendas,
                            Opacity = 0.1,
                            Fill = Brushes.OrangeRed
                        }
                );
                // Old series are cleared before the new ones are copied in, so repeated calls do
                // not stack series.
                myBarrasChart.Series.Clear();
                foreach (ColumnSeries ps in BarrasSeries)
                {
                    myBarrasChart.Series.Add(ps);
                }

                LinhasSeries.Clear();
                // The line chart carries two series: average ticket and attendance count.
                LinhasSeries.Add(
                       new LineSeries
                        {
                            ToolTip = "Ticket Médio",
                            DataLabels = true,
                            Title = "Ticket Médio",
                            LabelPoint = labelPoint,
                            Values = llistaTicket,
                            Fill = Brushes.Transparent
                        }
                );
                LinhasSeries.Add(
                       new LineSeries
                        {
                            ToolTip = "Qtd. Atendimento",
                            DataLabels = true,
                            Title = "Qtd. Atendimento",
                            LabelPoint = labelPointQtd,
                            Values = llistaQtdAtendimento,
                            Stroke = Brushes.Green,
                            Fill = Brushes.Transparent
                        }
                );
                myLineChart.Series.Clear();
                // Copies the local series into the chart, mirroring the column chart above.
                foreach (LineSeries ps in LinhasSeries)
                {
                    myLineChart.Series.Add(ps);
                }

                int idx = 0;
                // The label array has one entry per row, in row order, so label i sits under value
                // i.
                string[] LegendaMes = new string[sTicketMedio.ListTicketMedio.Count];

                foreach (var item in sTicketMedio.ListTicketMedio)
                {
                    // Uses the current culture's short month name. A mes outside 1 to 13 throws,
                    // and the catch below swallows it.
                    string mes = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(item.mes);
                    LegendaMes[idx++] = mes;
                }
                Labels = LegendaMes;

                // The line chart's axis uses a transparent foreground, so only the column chart
                // shows the month text; Step 1 keeps a label for every month.
                var axis = new LiveCharts.Wpf.Axis
                {
                    Title = "Mes",
                    Labels = Labels,
                    Foreground = Brushes.Transparent,
                    Separator = new LiveCharts.Wpf.Separator
                    {
                        IsEnabled = false,
                        Step = 1d
                    },
                };

                // The column chart's axis shows the same labels with separators enabled.
                var axisBarra = new LiveCharts.Wpf.Axis
                {
                    Title = "Mes",
                    Labels = Labels,
                    Separator = new LiveCharts.Wpf.Separator
                    {
                        IsEnabled = true,
                        Step = 1d
                    },

                }; ;

                // Clearing before adding keeps one X axis per chart across reloads.
                myLineChart.AxisX.Clear();
                myBarrasChart.AxisX.Clear();

                myLineChart.AxisX.Add(axis);
                myBarrasChart.AxisX.Add(axisBarra);

            }
            catch (Exception)
            {
            }
            // Runs after success and after a caught exception alike, so the loader never stays
            // visible.
            ProgresLoader.Visibility = Visibility.Hidden;

        }
        /// <summary>
        /// Fires whenever the list closes, even with the same year, and reloads that year; the Text
        /// check skips a null selection.
        /// </summary>
        private void cbxAnos_DropDownClosed(object sender, EventArgs e)
        {
            if (!cbxAnos.Text.Equals(""))
                NovoGrafico(cbxAnos.SelectedItem.ToString());
        }

        /// <summary>
        /// Redraws the selected year once the combo box has been filled.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {


            if (cbxAnos.ItemsSource != null)
            {
                if (!cbxAnos.Text.Equals(""))
                    NovoGrafico(cbxAnos.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the year list, which also reloads the current year and resets the selection to
        /// it.
        /// </summary>
        private void btnAtulizar_Click(object sender, RoutedEventArgs e)
        {
            BuscaAnos();
        }

        /// <summary>
        /// Builds a one-sheet workbook named after the selected year and offers to save it.
        /// </summary>
        private async void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            XLWorkbook workbook = new XLWorkbook();
            // The sheet is named after the selected year.
            workbook.AddWorksheet(cbxAnos.SelectedItem.ToString());
            var ws = workbook.Worksheet(cbxAnos.SelectedItem.ToString());
            string myEmpresa = "";
            TextInfo ti = cultureInfo.TextInfo;

            SelectsClifor s_clifor = new SelectsClifor();
            SelectFone s_Fone = new SelectFone();

            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            ObservableCollection<classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            ObservableCollection<classConfigGeral_Logo> Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);
            // The logo bytes are written under this path in the user's documents folder; each row
            // of Logo writes to the same location.
            string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ZALLENIX\Logo";
            foreach (var item in Logo)
            {
                AuxFoto.SalvaByteArrayFoto(myLogo, item.logo);
            }

            // The totals are recomputed from the loaded rows, and the three text boxes are
            // refreshed with them.
            decimal TotVenda = sTicketMedio.ListTicketMedio.Sum(x => x.tot_vnf);
            decimal TotQdt = sTicketMedio.ListTicketMedio.Sum(x => x.qtd);
            // When TotQdt is 0 the ticket shows 0 instead of dividing.
            txtTicketMedio.Text = String.Format("{0:C2}", (TotQdt == 0 ? 0 : TotVenda / TotQdt));
            txtTotalVenda.Text = String.Format("{0:C2}", TotVenda);
            txtTotalQtd.Text = String.Format("{0:N2}", TotQdt);
            try
            {
                // The picture is inserted only if this .jpg file exists; otherwise the sheet is
                // built without a logo.
                myLogo += ".jpg";
                if (File.Exists(myLogo))
                {
                    var imagePath = myLogo;
                    var image = ws.AddPicture(imagePath)
                                  .MoveTo(ws.Cell("A1"))
                                  .Scale(1); // optional - scale image;
                    image.Width = 193;
                    image.Height = 100;
                }
                // A1:B5 is the logo block, and the header text goes in C1 to C5, each row merged
                // across C to J.
                ws.Range("A1:B5").Merge();
                ws.Cell("A1").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                ws.Cell("A1").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

                // Each company row writes to the same cells, so the last row returned is the one
                // that remains.
                foreach (var item in MeusDados)
                {
                    myEmpresa = item.razaosocial.ToLower();
                    ws.Cell("C1").Value = ti.ToTitleCase(myEmpresa);
                    ws.Range("C1:J1").Row(1).Merge();

                    ws.Cell("C2").Value = ti.ToTitleCase("Rua: " + (item.logradouro + ", " + item.numero).ToLower());
                    ws.Range("C2:J2").Row(1).Merge();
                    
                    ws.Cell("C3").Value = ti.ToTitleCase(("Bairro: " + item.bairro + " CEP: " + item.cep).ToLower());
                    ws.Range("C3:J3").Row(1).Merge();
                    
                    // Only the city is title-cased; uf is kept as returned.
                    ws.Cell("C4").Value = ti.ToTitleCase((item.cidade + " - ").ToLower()) + item.uf + " - Brasil";
                    ws.Range("C4:J4").Row(1).Merge();
                    
                }
                // As with the company rows, the last phone returned overwrites C5.
                foreach (var item in Fone)
                {
                    ws.Cell("C5").Value = "Fone: " + ti.ToTitleCase(("(" + item.ddd + ") " + item.numerofone).ToLower());
                    ws.Range("C5:J5").Row(1).Merge();
                    
                }

                ws.Range("A1:D1").Style.Font.Bold = true;

                // Row 7 holds the column titles, row 6 stays empty as a gap, and data starts at
                // row 8.
                ws.Cell("A7").Value = "Mês";
                ws.Cell("B7").Value = "R$ Total Vendido";
                ws.Cell("C7").Value = "Qtd. Atendimento";
                ws.Cell("D7").Value = "Ticket Médio";

                ws.Range("A7:D7").Style.Border.TopBorder = XLBorderStyleValues.Thin;
                ws.Range("A7:D7").Style.Border.TopBorderColor = XLColor.Black;

                ws.Range("A7:D7").Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                ws.Range("A7:D7").Style.Border.BottomBorderColor = XLColor.Black;

                ws.Range("A7:E7").Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                ws.Range("A7:E7").Style.Border.LeftBorderColor = XLColor.Black;

                ws.Range("A7:D7").Style.Font.Bold = true;
                ws.Range("A7:D7").Style.Fill.BackgroundColor = XLColor.FromArgb(12050152);

                ws.Column("A").Width = 30;
                ws.Column("B").Width = 16;
                ws.Column("C").Width = 16.8;
                ws.Column("D").Width = 12;

                int row = 8;
                
                foreach (var item in sTicketMedio.ListTicketMedio)
                {
                    // Alternates the fill by row parity: even rows (8, 10, ...) get the second
                    // color and odd rows get the first.
                    int Cor = 1;
                    if (row % 2 == 0)
                        Cor = 0;
                    ws.Cell("A" + row.ToString()).Value = DateTimeFormatInfo.CurrentInfo.GetMonthName(item.mes);
                    // The values are stored as preformatted text, not numbers, so Excel does not
                    // sum them.
                    ws.Cell("B" + row.ToString()).Value = String.Format("{0:C2}", item.tot_vnf);
                    ws.Cell("C" + row.ToString()).Value = String.Format("{0:N2}", item.qtd);
                    ws.Cell("D" + row.ToString()).Value = String.Format("{0:C2}", item.ticket_medio);

                    ws.Range(string.Format("A{0}:D{1}", row, row)).Style.Fill.BackgroundColor = Cor == 1 ? XLColor.FromArgb(14477041) : XLColor.FromArgb(16777215);

                    ws.Range(string.Format("A{0}:D{1}", row, row)).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    ws.Range(string.Format("A10:A{0}", row)).Style.Border.BottomBorderColor = XLColor.Black;

                    ws.Range(string.Format("A{0}:E{1}", row, row)).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                    ws.Range(string.Format("A{0}:E{1}", row, row)).Style.Border.LeftBorderColor = XLColor.Black;

                    row++;

                }

                // Leaves one blank row: twelve months fill rows 8 to 19, the loop ends with row at
                // 20, and the totals go in rows 21 to 23.
                row++;
                ws.Cell("A" + row.ToString()).Value = "Valor Total Vendido:";
                ws.Cell("B" + row.ToString()).Value = String.Format("{0:C2}", TotVenda);
                ws.Cell("B" + row.ToString()).Style.Font.Bold = true;

                row++;
                ws.Cell("A" + row.ToString()).Value = "Total De Atendimentos:";
                // The attendance total has no decimals here, while the month rows use two.
                ws.Cell("B" + row.ToString()).Value = String.Format("{0:N0}", TotQdt);
                ws.Cell("B" + row.ToString()).Style.Font.Bold = true;
                ws.Cell("B" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;

                row++;
                ws.Cell("A" + row.ToString()).Value = "Ticket Médio Geral:";
                ws.Cell("B" + row.ToString()).Value = String.Format("{0:C2}", (TotQdt == 0 ? 0 : TotVenda / TotQdt));
                ws.Cell("B" + row.ToString()).Style.Font.Bold = true;

                // Cancelling the dialog returns without any message; a successful save falls
                // through to the confirmation.
                try
                {
                    var saveFileDialog = new SaveFileDialog();
                    saveFileDialog.InitialDirectory = folder;
                    saveFileDialog.FileName = $"Ticket Médio {cbxAnos.SelectedItem.ToString().Trim()}.xlsx";
                    saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        workbook.SaveAs(saveFileDialog.FileName);
                    }
                    else
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // The message is matched against the Portuguese text of the file-in-use error,
                    // so only that case gets the close-the-file notice; other errors show the
                    // exception message.
                    if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                    {
                        MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    MessageBox.Show("Não foi possível salvar o arquivo: " + ex.Message, "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                MessageBox.Show("O Arquivo foi salvo na pasta especificada!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Only the file-in-use text gets a message here; any other exception ends the
                // handler with no message.
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Gives the line chart side margins of a tenth of its width, 20 less on the right: a width
        /// of 800 gives 80 on the left and 60 on the right.
        /// </summary>
        private void myLineChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double margem = myLineChart.ActualWidth / 10;
            myLineChart.Margin = new Thickness(margem, 0, margem - 20, 0);
        }
    }
}
