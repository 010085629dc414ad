/*
 * Shows, in a WPF window, a pie chart of how much each client contributed to billing in a chosen
 * month and year, and exports the same figures to an Excel sheet on the desktop. On opening,
 * Inicializa loads the available years, preselects the current year and month and draws the chart.
 * Afterwards, the month or year dropdowns closing and both buttons route through Buscar into
 * showColumnChart. That method awaits gf.ClienteParticipacao and then reads the list it fills into
 * gf.ListClienteParticipacao, so the call must finish before the list is used. The export runs its
 * own query on a separate SelectFinanceiro instance.
 */
using ClosedXML.Excel;
using EvreVik.Selects;
using EvreVik.ViewModel;
using LiveCharts;
using LiveCharts.Definitions.Series;
using LiveCharts.Wpf;
using Selects;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ViewModel;

namespace EvreVik.Graficos
{
    /// <summary>
    /// Interaction logic for graficCliParticipacao.xaml
    /// </summary>
    public partial class graficCliParticipacao : Window
    {
        /// <summary>
        /// gf is shared by every chart refresh; its ListClienteParticipacao holds the result of the
        /// most recent query and feeds both the total and the slices.
        /// </summary>
        App app = Application.Current as App;
        SelectFinanceiro gf = new SelectFinanceiro();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        public graficCliParticipacao()
        {
            InitializeComponent();
            Inicializa();
        }

        private async void Inicializa()
        {
           
            DateTime DtMenos = DateTime.Now;
            string Ano = DtMenos.Year.ToString();

            // The years come from the database. If the query yields null, the window stays empty
            // and no chart is drawn.
            cbxAnos.ItemsSource = await gf.SelectAnoVencDuplicatas(SharedVariables.apps.StrConn);
            if (cbxAnos.ItemsSource != null)
            {
                // Selecting by string only works if the list holds the current year as a string.
                // If no item matches, Text stays empty and the check below skips the first chart.
                cbxAnos.SelectedItem = Ano.ToString();
                if (!cbxAnos.Text.Equals(""))
                {
                    // SelectedIndex is zero-based, so month 7 maps to index 6. Buscar and the
                    // export reverse this with +1.
                    cbxMes.SelectedIndex = DateTime.Now.Date.Month - 1;
                    string Mes = DateTime.Now.Date.Month.ToString();
                    txtTipoPg.Text = "Faturamento";
                    showColumnChart(Mes, DateTime.Now.Date.Year.ToString());
                }
            }

           
        }

        private async void showColumnChart(string Mes, string Ano)
        {
            // An empty year means nothing is selected, so no query is made.
            if (Ano.Equals("")) return;
            try
            {
               // A cleared numeric box gives null, and the query needs a value, so it falls back
               // to 0.
               if  (!edtQtd.Value.HasValue)  edtQtd.Value = 0;

                // The wait overlay covers the query. The catch block hides it again so a failure
                // does not leave it showing.
                gridAguarda.Visibility = Visibility.Visible;
                await gf.ClienteParticipacao(SharedVariables.apps.StrConn, Mes, Ano, edtQtd.Value.Value);
                gridAguarda.Visibility = Visibility.Hidden;

                // The total is formatted with C2, which uses the current culture's currency
                // symbol.
                txtValor.Text = string.Format("{0:C2}", gf.ListClienteParticipacao.Sum(x => x.vVenda));

                var ChartSeries = new SeriesCollection();




                // LiveCharts computes Participation as the slice's share of the sum of all slices.
                // For example, values 250 and 750 give 0.25 and 0.75, shown as 25% and 75% by the
                // P format.
                Func<ChartPoint, string> labelPoint = chartPoint =>
                                                      string.Format("{0:C2} ({1:P})", chartPoint.Y, chartPoint.Participation);
                foreach (classClienteParticipacao cli in gf.ListClienteParticipacao)
                {
                    
                    // Each client becomes its own single-value series, so each is a separate slice
                    // with its own legend title. The title percentage comes from vPorcent as
                    // returned by the query, not from the chart's computed share.
                    ChartSeries.Add(new PieSeries
                    {
                        ToolTip = cli.razaosocial,
                        DataLabels = true,
                        Title = cli.razaosocial + " - " + string.Format("{0:C2}", cli.vVenda) + " - " + Aux.TruncarDStr(cli.vPorcent,2) + "%",
                        Values = new ChartValues<decimal> { cli.vVenda},
                        LabelPoint = labelPoint,
                     });
                }

                // The old slices are removed first, so a new query replaces the chart instead of
                // adding to it.
                myPieChart.Series.Clear();

                foreach (PieSeries ps in ChartSeries)
                {
                    myPieChart.Series.Add(ps);
                }
            }
            catch (Exception ex)
            {
                gridAguarda.Visibility = Visibility.Hidden;
                MessageBox.Show(ex.Message, "Aviso", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        private void cbxMes_DropDownClosed(object sender, EventArgs e)
        {
            Buscar();
        }

        private void cbxAnos_DropDownClosed(object sender, EventArgs e)
        {
            Buscar();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Buscar();
        }
        private void btnAtulizar_Click(object sender, RoutedEventArgs e)
        {
            Buscar();
        }
        /// <summary>
        /// If no month is selected, Buscar defaults to the current month before building the month
        /// number. It then redraws only when the year box has text.
        /// </summary>
        private void Buscar()
        {
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Date.Month - 1;
            string Mes = ((cbxMes.SelectedIndex) + 1).ToString();

            if (cbxAnos.ItemsSource != null)
            {
                if (!cbxAnos.Text.Equals(""))
                    showColumnChart(Mes, cbxAnos.Text);
            }
        }

        /// <summary>
        /// Resetting PushOut on every slice before setting 8 on the clicked one means only one
        /// slice is ever pulled out.
        /// </summary>
        private void Chart_OnDataClick(object sender, ChartPoint chartPoint)
        {
            var chart = (PieChart)chartPoint.ChartView;

            //clear selected slice.
            foreach (PieSeries series in chart.Series)
                series.PushOut = 0;

            var selectedSeries = (PieSeries)chartPoint.SeriesView;
            selectedSeries.PushOut = 8;
        }

        private async void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            // A separate instance keeps the export query from replacing the list behind the chart
            // on screen.
            SelectFinanceiro ngf = new SelectFinanceiro();
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            XLWorkbook workbook = new XLWorkbook();
            workbook.AddWorksheet("Participação no faturamento");
            var ws = workbook.Worksheet("Participação no faturamento");

            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Date.Month - 1;
            string Mes = ((cbxMes.SelectedIndex) + 1).ToString();

            // The export passes 0 instead of edtQtd's value, so its rows can differ from what the
            // chart shows.
            await ngf.ClienteParticipacao(SharedVariables.apps.StrConn, Mes, cbxAnos.Text, 0);
            // Row 3 holds the headers. The increment before the loop makes the data start at row
            // 4.
            int row = 3;
            decimal Total = ngf.ListClienteParticipacao.Sum(x => x.vVenda);
            string Titulo = "Participação No Faturamento (" + cbxMes.Text + ")";

            ws.Cell("A1").Value = Titulo;
            ws.Cell("A1").Style.Font.Bold = true;
            ws.Range("A1:E1").Row(1).Merge();
            ws.Cell("A1").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);


            ws.Column("A").Width = 45;
            ws.Column("B").Width = 15;
            ws.Column("C").Width = 15;

            // cabecalho
            ws.Cell("A3").Value = "Cliente";
            ws.Cell("B3").Value = "R$ Valor Compra";
            ws.Cell("C3").Value = "% Percentual";
            ws.Cell("A3").Style.Font.Bold = true;
            ws.Cell("B3").Style.Font.Bold = true;
            ws.Cell("C3").Style.Font.Bold = true;
            ws.Cell("A3").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
            ws.Cell("B3").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
            ws.Cell("C3").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);

            row++;
            foreach (var item in ngf.ListClienteParticipacao)
            {
                ws.Cell("A" + row.ToString()).Value = item.razaosocial;
                ws.Cell("B" + row.ToString()).Value = item.vVenda;
                ws.Cell("B" + row.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";
                // The percentage is written as text with a "%" appended, so Excel treats it as a
                // string, not a number.
                ws.Cell("C" + row.ToString()).Value =Aux.Truncar(item.vPorcent, 2).ToString() +"%";


                ws.Cell("C" + row.ToString()).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);



                row++;
            }

            // Total
            row++;
            ws.Cell("A" + row.ToString()).Value = "Total:";
            ws.Cell("B" + row.ToString()).Value = Total;
            ws.Cell("B" + row.ToString()).Style.Font.Bold = true;
            ws.Cell("B" + row.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";


            try
            {
                // The file name is fixed, so each export overwrites the previous file on the
                // desktop.
                workbook.SaveAs(folder + "\\" + "Participação no faturamento" + ".xlsx");
            }
            catch (Exception ex)
            {
                // Matches the Portuguese Windows message for a file held by another process, so it
                // only works on a Portuguese system.
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                MessageBox.Show(ex.Message, "Aviso", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            // This message is reached only when SaveAs succeeded, because both catch branches
            // return first.
            MessageBox.Show("O Arquivo foi salvo no Desktop", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);

        }
    }
}
