/*
 * Draws a pie chart of expense accounts for a chosen month and year, set against the month's
 * invoiced or receivable total, and can export the same figures to a spreadsheet on the desktop.
 * On open, the year list is loaded, the current year and month are selected, and a first chart is
 * drawn. The dropdowns and OK button then reload through BuscaDados, while the refresh button also
 * reloads the year list first. Each chart load leaves its rows in gf.ListGraficDespReceita and its
 * total in totFaturado, and the export reads both back. The Tipo field is set from cbxTipo, passed
 * to both queries, and picks the export's labels and file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Globalization;
using LiveCharts;
using LiveCharts.Wpf;
using ClosedXML.Excel;

namespace EvreVik.Graficos
{
    /// <summary>
    /// Interaction logic for desp_X_receita.xaml
    /// </summary>
    public partial class desp_X_receita : Window
    {
        private App app = Application.Current as App;
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        private Selects.SelectFinanceiro gf = new Selects.SelectFinanceiro();
        
        /// <summary>
        /// Total from the last ValorFaturado query, shown in txtFaturado and written by the export;
        /// it stays 0 until a chart has loaded.
        /// </summary>
        decimal totFaturado = 0;
        /// <summary>
        /// The default matches the "A Receber:" label set in the constructor, so the first chart is
        /// consistent before VerificaTipo ever runs.
        /// </summary>
        string Tipo = "VENCIMENTO";
        public desp_X_receita()
        {
            InitializeComponent();
            // BuscaAnos is async void, so the constructor returns before the years arrive and the
            // first chart is drawn once the query completes.
            BuscaAnos();
            txtTipo.Text = "A Receber:";
        }
        private async void BuscaAnos()
        {
            DateTime Dt = DateTime.Now;
            string Ano = Dt.Year.ToString();
            // Either branch below replaces this source with gf.listAnos, so the combo always shows
            // that list.
            cbxAnos.ItemsSource = await gf.SelectAnoVencDuplicatas(SharedVariables.apps.StrConn);
            if (gf.listAnos != null && gf.listAnos.Count > 0)
                cbxAnos.ItemsSource = gf.listAnos;
            else
            {
                // With no years from the database, only the current year is offered, so the combo
                // still has a value to select.
                gf.listAnos = new List<string>() { Ano };
                cbxAnos.ItemsSource = gf.listAnos;
            }

            if (cbxAnos.ItemsSource != null)
            {
                // If the current year is not in the list, nothing gets selected and Text stays
                // empty, so no first chart is drawn.
                cbxAnos.SelectedItem = Ano;
                if (!cbxAnos.Text.Equals(""))
                {
                    // The month combo is zero-based; in March, Month is 3 and the index is 2.
                    cbxMes.SelectedIndex = DateTime.Now.Date.Month - 1;
                    int Mes = DateTime.Now.Date.Month;
                    showColumnChart(Mes, DateTime.Now.Date.Year, edtQtd.Value.Value);
                }
            }
        }
        private async void btnAtulizar_Click(object sender, RoutedEventArgs e)
        {
            if (!edtQtd.Value.HasValue) return;
            // The year is saved before the list is reassigned below and is written back into Text
            // afterward; it also serves as the fallback list when no years come back.
            string AnoCorrente = cbxAnos.Text;

            #region Verifica Mês atual
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;
            #endregion
            VerificaTipo();

            cbxAnos.ItemsSource = await gf.SelectAnoVencDuplicatas(SharedVariables.apps.StrConn);
            if (gf.listAnos != null && gf.listAnos.Count > 0)
                cbxAnos.ItemsSource = gf.listAnos;
            else
            {
                gf.listAnos = new List<string>() { AnoCorrente };
                cbxAnos.ItemsSource = gf.listAnos;
            }
            if (!cbxAnos.Text.Equals(""))
            {
                cbxAnos.Text = AnoCorrente;
                int Mes = cbxMes.SelectedIndex + 1;
                // A year text that is not an integer makes Convert.ToInt32 throw.
                showColumnChart(Mes, Convert.ToInt32(cbxAnos.Text), edtQtd.Value.Value);
            }
        }

        private async void showColumnChart(int Mes, int Ano, int Qtd)
        {
            if (Ano.Equals(""))
                return;
            gridAguarda.Visibility = Visibility.Visible;
            // This call fills gf.ListGraficDespReceita, which the totals, slices and export below
            // read; its return value is not used.
            await gf.gDespVsReceita(SharedVariables.apps.StrConn, Mes, Ano, Qtd, Tipo);

            totFaturado = await gf.ValorFaturado(SharedVariables.apps.StrConn, Mes, Ano,Tipo);
            gridAguarda.Visibility = Visibility.Collapsed;

            // The paid total sums every row, not only the Qtd rows drawn, so it can exceed the
            // visible slices: for example, 5 rows with Qtd 3.
            txtPago.Text = String.Format("{0:C2}", gf.ListGraficDespReceita.Sum(x => x.tot_pagar));
            txtFaturado.Text = String.Format("{0:C2}", totFaturado);
            SeriesCollection ChartSeries = new SeriesCollection();

            Func<ChartPoint, string> labelPoint = chartPoint =>
                     String.Format("{0:C2}", chartPoint.Y);
            // i counts rows and the loop stops once it passes Qtd, so the first Qtd rows in list
            // order become slices; a Qtd of 0 or less gives an empty chart.
            int i = 0;
            foreach (ViewModel.classGraficDespReceita c in gf.ListGraficDespReceita)
            {
                i++;
                if (i > Qtd)
                    break;
                // The title always formats the amount in pt-BR currency, while labelPoint uses the
                // current culture, so the two can differ on a machine with another culture.
                ChartSeries.Add(new PieSeries()
                {
                    ToolTip = null,
                    DataLabels = true,
                    Title = c.desc_conta + " " + string.Format(new CultureInfo("pt-BR"), "{0:C}", c.tot_pagar) + " - " + Aux.TruncarDStr(c.percent, 2) + "%",
                    Values = new ChartValues<decimal> { c.tot_pagar },
                    LabelPoint = labelPoint
                });
            }
            // Clearing first keeps slices from the previous load off the chart.
            myPieChart.Series.Clear();
            foreach (PieSeries ps in ChartSeries)
            {                
                myPieChart.Series.Add(ps);
            }
            #region Monta Relatorio
            txtTitulo.Text = "% da Despesa em relação ao " + cbxTipo.Text +" de: " + txtFaturado.Text;
            #endregion
        }

        /// <summary>
        /// All three dropdowns and the OK button reload through BuscaDados, so the reload rules
        /// live in one place.
        /// </summary>
        private void cbxTipo_DropDownClosed(object sender, EventArgs e)
        {
            BuscaDados();
        }

        private void cbxMes_DropDownClosed(object sender, EventArgs e)
        {
            BuscaDados();
        }

        private void cbxAnos_DropDownClosed(object sender, EventArgs e)
        {
            BuscaDados();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            BuscaDados();
        }
        /// <summary>
        /// Unlike the refresh button, this reloads only the chart and not the year list; it does
        /// nothing while the quantity box is empty.
        /// </summary>
        void BuscaDados()
        {
            if (!edtQtd.Value.HasValue) return;
            #region Verifica Cbx vazio
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;
            VerificaTipo();
            #endregion
            int Mes = cbxMes.SelectedIndex + 1;

            if (cbxAnos.ItemsSource != null)
            {
                if (!cbxAnos.Text.Equals(""))
                    showColumnChart(Mes, Convert.ToInt32(cbxAnos.Text), edtQtd.Value.Value);
            }
        }
        /// <summary>
        /// Any index other than 0 or 1, including -1, leaves Tipo and the label as they were.
        /// </summary>
        private void VerificaTipo()
        {
            if (cbxTipo.SelectedIndex == 0)
            {
                Tipo = "VENCIMENTO";
                txtTipo.Text = "A Receber:";
            }
            else if (cbxTipo.SelectedIndex == 1)
            {
                Tipo = "FATURAMENTO";
                txtTipo.Text = "Faturado:";
            }
        }
        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            // Headers follow the combo as it is now, but the data comes from the last load; if
            // cbxTipo was changed without reloading, the two can disagree.
            VerificaTipo();
            string Dt = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var workbook = new XLWorkbook();
            workbook.AddWorksheet("Percentual");
            var ws = workbook.Worksheet("Percentual");
            // Row cursor: row 1 holds the headers, so data starts at row 2.
            int x = 2;
            // Sums all rows, matching txtPago rather than only the slices shown.
            decimal TotVendas = gf.ListGraficDespReceita.Sum(m => m.tot_pagar);
            ws.Column("A").Width = 30;
            ws.Column("B").Width = 14;
            ws.Column("C").Width = 14;
            ws.Cell("A1").Value = "Descrição Conta Contábil";
            ws.Cell("B1").Value = "R$ Valor";
            if (Tipo.Equals("FATURAMENTO"))
                ws.Cell("C1").Value = "% Percentual do Faturamento";
            else if (Tipo.Equals("VENCIMENTO"))
                ws.Cell("C1").Value = "% Percentual do Recebimento";
            ws.Cell("A1").Style.Font.Bold = true;
            ws.Cell("B1").Style.Font.Bold = true;
            ws.Cell("C1").Style.Font.Bold = true;
            foreach (ViewModel.classGraficDespReceita p in gf.ListGraficDespReceita)
            {
                ws.Cell("A" + x.ToString()).Value = p.desc_conta;
                ws.Cell("B" + x.ToString()).Value = p.tot_pagar;
                // The truncated percent is written as text with "%", so it is right-aligned by
                // hand.
                ws.Cell("C" + x.ToString()).Value = Aux.Truncar(p.percent, 2).ToString() + "%";
                ws.Cell("C" + x.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                x++;
            }
            // Leaves one blank row before the totals; for example, data in rows 2 to 4 puts the
            // totals in rows 6 and 7.
            x++;
            ws.Cell("A" + x.ToString()).Value = "Total de Pagamento:";
            // Totals are written as formatted currency strings, unlike the numeric values in
            // column B above.
            ws.Cell("B" + x.ToString()).Value = String.Format("{0:C2}", TotVendas);
            ws.Cell("B" + x.ToString()).Style.Font.Bold = true;
            ws.Cell("B" + x.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            x++;
            if (Tipo.Equals("FATURAMENTO"))
                ws.Cell("A" + x.ToString()).Value = "Total do Faturado:";
            else if (Tipo.Equals("VENCIMENTO"))
                ws.Cell("A" + x.ToString()).Value = "Total do Recebimento:";
            ws.Cell("B" + x.ToString()).Value = String.Format("{0:C2}", totFaturado);
            ws.Cell("B" + x.ToString()).Style.Font.Bold = true;
            ws.Cell("B" + x.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
            try
            {
                if (Tipo.Equals("FATURAMENTO"))
                    workbook.SaveAs(Dt + "\\Percentual Despesas vs Faturamento.xlsx");
                else if (Tipo.Equals("VENCIMENTO"))
                    workbook.SaveAs(Dt + "\\Percentual Despesas vs Recebimento.xlsx");
            }
            catch (Exception z)
            {
                // A locked file is detected by matching the Portuguese text of the exception, so
                // this depends on the system's message language; any other failure gets the
                // generic error.
                if (z.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                MessageBox.Show("Não foi possível salvar o arquivo: " + z.Message, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Reached only when the save raised no exception.
            MessageBox.Show("O Arquivo foi salvo no Desktop", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Chart_OnDataClick(object sender, ChartPoint chartPoint)
        {
            // Every slice is reset before the clicked one is pushed out by 8, so only one slice is
            // pulled out at a time.
            var chart = (PieChart)chartPoint.ChartView;

            //clear selected slice.
            foreach (PieSeries series in chart.Series)
                series.PushOut = 0;

            var selectedSeries = (PieSeries)chartPoint.SeriesView;
            selectedSeries.PushOut = 8;
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            // Explains the two cbxTipo modes: invoiced in the month versus receivable amounts
            // projected for the month.
            MessageBox.Show("Este gráfico mostras os valores projetados de Faturamento e Recebimento. Faturamento é tudo o que se faturou (Vendeu) durante o mês. " +
                            "Já o recebimento projetado são valores que se tem para receber durante o mês porem não é possível determinar se serão recebidos neste " +
                            "período por isso é chamado de valores projetados", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
