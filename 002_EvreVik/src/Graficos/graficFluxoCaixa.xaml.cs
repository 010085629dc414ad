/*
 * A WPF window that charts one year's realized cash flow by month as three LiveCharts line series:
 * money in, money out and the running balance. BuscaAnos fills the year combo box from
 * SqlsMovimentos, falling back to the current year, and then calls NovoGrafico. NovoGrafico awaits
 * the monthly outflow and inflow totals into the shared SelectFinanceiro instance gf, builds the
 * running balance into ListFluxoDeCaixa, redraws the chart and fills the three total boxes. The
 * type combo box chooses the source: index 0 sends "PagRec" and any other index sends "BANCO".
 * Export reads gf's lists and ListFluxoDeCaixa as the last NovoGrafico run left them, so it needs
 * a chart to have been drawn first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using EvreVik.ViewModel;
using EvreVik.Selects;
using ViewModel;
using Npgsql;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBox = System.Windows.MessageBox;
using System.Data;
using System.Windows.Controls.Primitives;
using LiveCharts;
using ClosedXML.Excel;

namespace EvreVik.Graficos
{
    /// <summary>
    /// Interaction logic for graficFluxoCaixa.xaml
    /// </summary>
    public partial class graficFluxoCaixa : Window
    {

        /// <summary>
        /// Running balance per month, one fluxoCaixa per point. It stays null until NovoGrafico
        /// first runs, which is why the export checks for null.
        /// </summary>
        private ObservableCollection<fluxoCaixa> ListFluxoDeCaixa { get; set; }

        /// <summary>
        /// Written only by showColumnChart, in the order inflows, outflows, then balance.
        /// </summary>
        List<List<KeyValuePair<string, decimal>>> dataSource_List;
        /// <summary>
        /// After its two Fluxo calls complete, gf holds ListFluxoEntradas and ListFluxoSaidas,
        /// which the chart and the export both read.
        /// </summary>
        SelectFinanceiro gf = new SelectFinanceiro();
        SqlsMovimentos sql = new SqlsMovimentos();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        private App app = Application.Current as App;

        public graficFluxoCaixa()
        {

            InitializeComponent();
            // The waiting overlay is shown before the async load. It is hidden at the end of
            // NovoGrafico, or by BuscaAnos when there is no year to chart.
            gridAguarda.Visibility = Visibility.Visible;
            // BuscaAnos is async void, so the constructor returns at its first await and the rest
            // runs later on the UI thread.
            BuscaAnos();
        }

        private async void BuscaAnos()
        {
            String Ano = DateTime.Now.Year.ToString();

            // Fills sql.listAnos, which is checked for null or empty just below.
            await sql.SelectAnoFluxoDeCaixa(SharedVariables.apps.StrConn);
            if (sql.listAnos != null && sql.listAnos.Count > 0)
                cbxAnos.ItemsSource = sql.listAnos;
            else
            {
                // Falls back to the current year so the combo box always has at least one item to
                // select.
                sql.listAnos = new List<string>() { Ano };
                cbxAnos.ItemsSource = sql.listAnos;
            }
                
            
            if (cbxAnos.ItemsSource != null)
            { 
                // The item must match the current year string exactly. If Text is still empty
                // afterwards, nothing is charted and only the overlay is hidden.
                cbxAnos.SelectedItem = Ano;
                if(!cbxAnos.Text.Equals(""))
                {
                    NovoGrafico(cbxAnos.Text, cbxTipo.SelectedIndex == 0 ? "PagRec" : "BANCO");
                }
                else
                    gridAguarda.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Builds the same running balance as NovoGrafico and sets the same totals. Instead of
        /// touching the chart, it stores month-name/value pairs in dataSource_List.
        /// </summary>
        private async void showColumnChart(string Ano, string Tipo)
        {
            if (Ano.Equals("")) {
                return;
            }


            // This local variable hides the ListFluxoDeCaixa property, so the balances built here
            // never reach the export.
            ObservableCollection<fluxoCaixa> ListFluxoDeCaixa = new ObservableCollection<fluxoCaixa>();
            this.gridAguarda.Visibility = Visibility.Visible;
            // Convert.ToInt16 throws if the year text is not numeric.
            await gf.FluxoTotalSaidas(SharedVariables.apps.StrConn, Tipo, Convert.ToInt16(Ano));
            await gf.FluxoTotalEntradas(SharedVariables.apps.StrConn, Tipo, Convert.ToInt16(Ano));

            String TesteValor = "";
            decimal UltimoSaldo = 0;
            for (int i = 1; i <= 12; i++)
            {
                foreach (fluxoCaixa E in gf.ListFluxoEntradas.Where(x => x.mes == i))
                {
                    foreach (fluxoCaixa S in gf.ListFluxoSaidas.Where(x => x.mes == i))
                    {
                        decimal TotalEntrada = E.saldo;
                        decimal TotalSaida = S.saldo;
                        if (E.saldo != 0 && S.saldo != 0)
                            UltimoSaldo += TotalEntrada - TotalSaida;
                        else if (E.saldo != 0)
                            UltimoSaldo += TotalEntrada;
                        else if (S.saldo != 0)
                            UltimoSaldo -= TotalSaida;

                        TesteValor = TesteValor + UltimoSaldo.ToString() + Environment.NewLine;
                        ListFluxoDeCaixa.Add(new fluxoCaixa(UltimoSaldo, i));
                    }
                }
            }

            dataSource_List = new List<List<KeyValuePair<String, decimal>>>();
            List<KeyValuePair<String, decimal>> llistafluxo = new List<KeyValuePair<string, decimal>>();
            List<KeyValuePair<String, decimal>> llistaSaidas = new List<KeyValuePair<string, decimal>>();
            List<KeyValuePair<String, decimal>> llistaEntradas = new List<KeyValuePair<string, decimal>>();

            foreach (fluxoCaixa c in gf.ListFluxoEntradas)
            {
                string mes = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(c.mes);
                llistaEntradas.Add(new KeyValuePair<String, decimal>(mes, c.saldo));
            }

            foreach (fluxoCaixa c in gf.ListFluxoSaidas)
            {
                string mes = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(c.mes);
                llistaSaidas.Add(new KeyValuePair<String, decimal>(mes, c.saldo));
            }

            foreach (fluxoCaixa c in ListFluxoDeCaixa)
            {
                string mes = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(c.mes);
                llistafluxo.Add(new KeyValuePair<String, decimal>(mes, c.saldo));
            }
            dataSource_List.Add(llistaEntradas);
            dataSource_List.Add(llistaSaidas);
            dataSource_List.Add(llistafluxo);

            txtEntrada.Text = string.Format("{0:C2}", llistaEntradas.Sum(x => x.Value));
            txtSaida.Text = string.Format("{0:C2}", llistaSaidas.Sum(x => x.Value));
            // Last() needs at least one balance point. NovoGrafico uses LastOrDefault and shows 0
            // instead.
            txtSaldo.Text = string.Format("{0:C2}", llistafluxo.Last().Value);

            this.gridAguarda.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Holds the month labels last handed to the X axis by NovoGrafico.
        /// </summary>
        public string[] Labels { get; set; }

        private async void NovoGrafico(string Ano, string Tipo)
        {
            if (Ano.Equals(""))
            {
                return;
            }

            // A new collection replaces the previous year's balances, which the export reads
            // afterwards.
            ListFluxoDeCaixa= new ObservableCollection<fluxoCaixa>();
            this.gridAguarda.Visibility = Visibility.Visible;
            await gf.FluxoTotalSaidas(SharedVariables.apps.StrConn, Tipo, Convert.ToInt16(Ano));
            await gf.FluxoTotalEntradas(SharedVariables.apps.StrConn, Tipo, Convert.ToInt16(Ano));

            String TesteValor = "";
            decimal UltimoSaldo = 0;
            // For each month 1 to 12, every inflow row is paired with every outflow row of that
            // month. With one row per month in each list this adds one point per month, and a
            // month missing from either list adds none. Each of the three branches amounts to
            // adding the inflow and subtracting the outflow. Example: January in 100, out 30 gives
            // 70; February in 0, out 50 gives 20.
            for (int i = 1; i <= 12; i++)
            {
                foreach (fluxoCaixa E in gf.ListFluxoEntradas.Where(x => x.mes == i))
                {
                    foreach (fluxoCaixa S in gf.ListFluxoSaidas.Where(x => x.mes == i))
                    {
                        decimal TotalEntrada = E.saldo;
                        decimal TotalSaida = S.saldo;
                        if (E.saldo != 0 && S.saldo != 0)
                            UltimoSaldo += TotalEntrada - TotalSaida;
                        else if (E.saldo != 0)
                            UltimoSaldo += TotalEntrada;
                        else if (S.saldo != 0)
                            UltimoSaldo -= TotalSaida;

                        TesteValor = TesteValor + UltimoSaldo.ToString() + Environment.NewLine;
                        ListFluxoDeCaixa.Add(new fluxoCaixa(UltimoSaldo, i));
                    }
                }
            }

            SeriesCollection myLineSeries = new LiveCharts.SeriesCollection();
            ChartValues<decimal> llistaEntradas = new LiveCharts.ChartValues<decimal>();
            ChartValues<decimal> llistaSaidas = new LiveCharts.ChartValues<decimal>();
            ChartValues<decimal> llistafluxo = new LiveCharts.ChartValues<decimal>();

            // Points are appended in the order gf's lists hold them, not placed by mes. The three
            // series only align by month if the lists are ordered alike.
            foreach (fluxoCaixa c in gf.ListFluxoEntradas)
            {
                llistaEntradas.Add(c.saldo);
            }
            foreach (fluxoCaixa c in gf.ListFluxoSaidas)
            {
                llistaSaidas.Add(c.saldo);
            }
            foreach (fluxoCaixa c in ListFluxoDeCaixa)
            {
                llistafluxo.Add(c.saldo);
            }
            txtEntrada.Text = string.Format("{0:C2}", llistaEntradas.Sum());
            txtSaida.Text = string.Format("{0:C2}", llistaSaidas.Sum());
            // LastOrDefault gives 0 when no month produced a balance point. The last point is the
            // year-end running balance.
            txtSaldo.Text = string.Format("{0:C2}", llistafluxo.LastOrDefault());

            // Tooltips and data labels show each Y value as currency with two decimals in the
            // current culture.
            Func<ChartPoint, string> labelPoint = chartPoint => string.Format("{0:C2}", chartPoint.Y);


            myLineSeries.Add( new LiveCharts.Wpf.LineSeries
            {
                ToolTip = "Entrada", 
                DataLabels = true,
                Title = "Entrada",
                LabelPoint = labelPoint,
                Values = llistaEntradas
            }) ;

            myLineSeries.Add(new LiveCharts.Wpf.LineSeries 
            {
                ToolTip = "Saida",
                DataLabels = true,
                Title = "Saida",
                LabelPoint = labelPoint,
                Values = llistaSaidas
            });

            myLineSeries.Add( new LiveCharts.Wpf.LineSeries 
            {
                ToolTip = "Saldo",
                DataLabels = true,
                Title = "Saldo",
                LabelPoint = labelPoint,
                Values = llistafluxo
            });

            // Clearing first makes a redraw replace the series instead of stacking new ones on the
            // old.
            myLineChart.Series.Clear();
            foreach (LiveCharts.Wpf.LineSeries ps in myLineSeries)
            {
                myLineChart.Series.Add(ps);
            }

  
       

            // Twelve slots indexed by mes - 1, so mes must lie between 1 and 12. Months with no
            // inflow row keep a null label.
            string[] LegendaMes= new string[12];
            foreach (fluxoCaixa c in gf.ListFluxoEntradas)
            {
                string mes = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(c.mes);
                LegendaMes[c.mes - 1] = mes;
            }
            Labels = LegendaMes;

            LiveCharts.Wpf.Axis axis= new LiveCharts.Wpf.Axis
            {
                Title = "Mes",
                Labels = Labels
            };
            // The X axis is replaced on each call, so labels follow the year now shown.
            myLineChart.AxisX.Clear();
            myLineChart.AxisX.Add(axis);

            this.gridAguarda.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reloads the year list and resets the selection to the current year before redrawing.
        /// </summary>
        private async void btnAtulizar_Click(object sender, RoutedEventArgs e)
        {
            BuscaAnos();
        }

        /// <summary>
        /// Redraws for the chosen year and type once the year list has been loaded.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (cbxAnos.ItemsSource != null)
            {
                if(!cbxAnos.Text.Equals(""))
                    NovoGrafico(cbxAnos.Text, cbxTipo.SelectedIndex == 0 ? "PagRec" : "BANCO");
            }
        }

        /// <summary>
        /// Redraws with the current year once the type drop-down closes.
        /// </summary>
        private void cbxTipo_DropDownClosed(object sender, EventArgs e)
        {
            if (!cbxAnos.Text.Equals(""))
                NovoGrafico(cbxAnos.Text, cbxTipo.SelectedIndex == 0 ? "PagRec" : "BANCO");
        }

        /// <summary>
        /// Redraws once the year drop-down closes.
        /// </summary>
        private void cbxAnos_DropDownClosed(object sender, EventArgs e)
        {
            if (!cbxAnos.Text.Equals(""))
                NovoGrafico(cbxAnos.Text, cbxTipo.SelectedIndex == 0 ? "PagRec" : "BANCO");
        }

        /// <summary>
        /// The explanation depends on the type index. Only indexes 0 and 1 show a message.
        /// </summary>
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            if(cbxTipo.SelectedIndex==0)
            MessageBox.Show("O Gráfico de fluxo de caixa realizado do Contas a Pagar e Receber, mostra apenas os pagamentos e recebimentos e realizados através do Contas a Pagar e Receber, sem levar em consideração a movimentação bancaria da empresa e por isso os valores nele apresentado podem não refletir com precisão a realidade contábil da empresa.", "Lumora - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            if(cbxTipo.SelectedIndex==1)
            MessageBox.Show("O Gráfico de fluxo de caixa realizado do Movimento Bancário, mostra todos os pagamentos e recebimentos e realizados que são movimentados através de suas contas bancárias. O Fluxo de caixa realizado do Movimento Bancário parte do princípio que toda a movimentação financeira da empresa obrigatóriamente passa por uma conta bancária, sendo assim esse gráfico não leva em consideração os valores pago ou recebido nos cadastros de conta a receber ou a pagar a menos que os mesmos tenham sido movimentados através de uma conta bancária.", "Lumora - Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Exports the year last charted: columns for month, inflow, outflow and balance, followed
        /// by totals.
        /// </summary>
        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            if (cbxAnos.Text.Equals("") || ListFluxoDeCaixa == null)
                return;
            string desktopFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            var workbook = new XLWorkbook();
            // The worksheet is named after the year text.
            workbook.AddWorksheet(cbxAnos.Text);
            var worksheet = workbook.Worksheet(cbxAnos.Text);

            // Row 1 holds the headers and data begins at row 2.
            int r = 2;
            decimal Entrada = gf.ListFluxoEntradas.Sum(x => x.saldo);
            decimal Saida = gf.ListFluxoSaidas.Sum(x => x.saldo);
            // Depends on NovoGrafico having filled ListFluxoDeCaixa. An empty list gives 0.
            decimal Saldo = ListFluxoDeCaixa.Count > 0 ? ListFluxoDeCaixa.Last().saldo : 0;

            worksheet.Column("A").Width = 14;
            worksheet.Column("B").Width = 14;
            worksheet.Column("C").Width = 14;
            worksheet.Column("D").Width = 14;

            worksheet.Cell("A1").Value = "Mês";
            worksheet.Cell("B1").Value = "Valor Recebido";
            worksheet.Cell("C1").Value = "Valor Pago";
            worksheet.Cell("D1").Value = "Saldo";
            worksheet.Cell("A1").Style.Font.Bold = true;
            worksheet.Cell("B1").Style.Font.Bold = true;
            worksheet.Cell("C1").Style.Font.Bold = true;
            worksheet.Cell("D1").Style.Font.Bold = true;
            int linhaInicial = r;
            // Each inflow entry writes one row: the month in A and the value in B. Twelve entries
            // fill rows 2 to 13.
            foreach (fluxoCaixa c in gf.ListFluxoEntradas)
            {
                // Uses the full month name, lower-cased and then title-cased in the current
                // culture.
                string mes = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(c.mes);
                mes = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(mes.ToLower());
                worksheet.Cell("A" + r).Value = mes;
                worksheet.Cell("B" + r).Value = c.saldo;
                r = r + 1;
            }

            // Outflows in C and balances in D restart at row 2 and are written by position. They
            // line up with column A only when the lists match in order and length.
            r = linhaInicial;
            foreach (fluxoCaixa S in gf.ListFluxoSaidas)
            {
                worksheet.Cell("C" + r).Value = S.saldo;
                r = r + 1;
            }
            r = linhaInicial;
            foreach (fluxoCaixa f in ListFluxoDeCaixa)
            {
                worksheet.Cell("D" + r).Value = f.saldo;
                r = r + 1;
            }
            // r now points just past the last balance row, and this step leaves one blank row.
            // With 12 balances the totals land on rows 15 to 17.
            r = r + 1;
            worksheet.Cell("A" + r).Value = "Total Entrada:";
            worksheet.Cell("B" + r).Value = Entrada;
            worksheet.Cell("B" + r).Style.Font.Bold = true;
            r = r + 1;
            worksheet.Cell("A" + r).Value = "Total Saída:";
            worksheet.Cell("B" + r).Value = Saida;
            worksheet.Cell("B" + r).Style.Font.Bold = true;
            r = r + 1;
            worksheet.Cell("A" + r).Value = "Saldo Atual:";
            worksheet.Cell("B" + r).Value = Saldo;
            worksheet.Cell("B" + r).Style.Font.Bold = true;
            try
            {
                // The file goes to the user's Desktop, named after the trimmed year.
                workbook.SaveAs(desktopFolder + "\\Fluxo de Caixa Ano " + cbxAnos.Text.Trim() + ".xlsx");
                MessageBox.Show("O Arquivo foi salvo no Desktop", "Lumora Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Only an exception whose text contains this phrase gets a message; any other save
                // failure ends with no message.
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "Lumora Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
    }
}
