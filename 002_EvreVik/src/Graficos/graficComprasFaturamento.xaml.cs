/*
 * Builds a yearly column chart comparing grouped payable and receivable totals, and exports the
 * same figures to an Excel workbook on the desktop. The constructor shows a waiting overlay and
 * loads the available years. Picking a year, pressing OK or refreshing leads to NovoGrafico, which
 * queries payables, receivables and monthly cash-flow rows in that order. The two ChartValues
 * fields and gf.ListFluxoEntradas are shared state: the chart, the side totals and the export all
 * read them, so an export reflects whichever load last filled them. A version counter lets a newer
 * load supersede an older one still awaiting the database.
 */
using ClosedXML.Excel;
using EvreVik.Selects;
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvreVik.Graficos
{
    /// <summary>
    /// Interação lógica para gráficos do dashboard
    /// </summary>
    public partial class graficComprasFaturamento : Window
    {
        public string[] Labels { get; set; }
        // Blog LIVECHARTS
        // https://lvcharts.net/Documentation/wpf/2.0/deep-dive/base-concepts/chart-anatomy
        //------------- CLASES DO SISTEM -------------
        SelectFinanceiro gf = new SelectFinanceiro();
        SqlsMovimentos sql = new SqlsMovimentos();
        SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        private App app = Application.Current as App;
        //------------- CLASES DO LIVE CHARTS-------------
        ChartValues<decimal> llistaPagar = new ChartValues<decimal>();
        ChartValues<decimal> llistaEntradas = new ChartValues<decimal>();
        /// <summary>
        /// Incremented at the start of each NovoGrafico call. A call that finds it changed after an
        /// await stops, so only the latest selection writes to the screen. For example, choosing
        /// two years quickly gives versions 1 and 2, and call 1 returns at its next check.
        /// </summary>
        int versaoGrafico = 0;
        public graficComprasFaturamento()
        {
            InitializeComponent();
            gridAguarda.Visibility = Visibility.Visible;
            BuscaAnos();
        }
        private async void  BuscaAnos()
        {
            string Ano = DateTime.Now.Year.ToString();
            // The query's results are read afterwards from sql.listAnos, not from a return value.
            await sql.SelectAnoFluxoDeCaixa(SharedVariables.apps.StrConn);
            // When no years come back, the current year is offered alone, so the combo box always
            // has at least one item.
            if (sql.listAnos != null && sql.listAnos.Count > 0)
                cbxAnos.ItemsSource = sql.listAnos;
            else
            {
                sql.listAnos = new List<string> { Ano };
                cbxAnos.ItemsSource = sql.listAnos;
            }
            if (cbxAnos.ItemsSource != null)
            {
                // If the current year is not in the list, the selection fails and Text stays
                // empty, so the overlay is hidden and no chart is drawn.
                cbxAnos.SelectedItem = Ano;
                if (!cbxAnos.Text.Equals(""))
                    NovoGrafico(cbxAnos.Text);
                else
                    gridAguarda.Visibility = Visibility.Hidden;
            }
        }
        private async void NovoGrafico(string Ano)
        {
            if (Ano.Equals(""))
                return;
            gridAguarda.Visibility = Visibility.Visible;
            int versao = ++versaoGrafico;
            // New lists replace the old ones instead of being cleared; the export reads these
            // fields, so once a load starts it sees the new, still-filling lists.
            llistaPagar = new ChartValues<decimal>();
            llistaEntradas = new ChartValues<decimal>();
            // LISTA  A PAGAR
            await s_Duplicata.ListaAgrupamento(SharedVariables.apps.StrConn, Ano, "PAG","REC");
            // Stops if another NovoGrafico call started while this query ran, leaving the newer
            // call to draw the chart and hide the overlay.
            if (versao != versaoGrafico)
                return;
            foreach (ViewModel.AgrupamentoReceber c in s_Duplicata.ListAgrupamento)
            {
                llistaPagar.Add(c.total);
            }
            // LISTA A RECEBER
            await s_Duplicata.ListaAgrupamento(SharedVariables.apps.StrConn, Ano, "REC","REC");
            if (versao != versaoGrafico)
                return;
            foreach (ViewModel.AgrupamentoReceber c in s_Duplicata.ListAgrupamento)
            {
                llistaEntradas.Add(c.total);
            }
            // CARREGA TOTAIS AO LADO DO GRAFICO
            await gf.FluxoTotalEntradas(SharedVariables.apps.StrConn, "", Convert.ToInt16(Ano));
            if (versao != versaoGrafico)
                return;
            // The totals come from the chart lists, formatted with the current culture's currency.
            // The balance is entries minus payables, e.g. 1000 in and 400 out shows 600.
            txtFaturamento.Text = $"{llistaEntradas.Sum():C2}";
            txtCompra.Text = $"{llistaPagar.Sum():C2}";
            txtSaldo.Text = $"{(llistaEntradas.Sum() - llistaPagar.Sum()):C2}";
          
            gridAguarda.Visibility = Visibility.Hidden;
            // ESTILO DO GRAFICO
            SeriesCollection myBarrasSeries = new SeriesCollection();
            // Shared by both series so every bar label shows its Y value as currency.
            Func<ChartPoint, string> labelPoint = chartPoint => $"{chartPoint.Y:C2}";
            myBarrasSeries.Add(new ColumnSeries
            {
                DataLabels = true,
                ToolTip = "Entrada",
                Title = "Entrada",
                LabelPoint = labelPoint,
                Values = llistaEntradas
            });
            myBarrasSeries.Add(new ColumnSeries
            {
                DataLabels = true,
                ToolTip = "Saida",
                Title = "Saida",
                LabelPoint = labelPoint,
                Values = llistaPagar
            });
            /* END STYLO GRAFIC*/
            /* Adiciona dados no grafico*/
            myBarraChart.Series.Clear();
            foreach (var collection in myBarrasSeries)
            {
                myBarraChart.Series.Add(collection);
            }
            /* Add Legenda do mes no X do grafico */
            string[] LegendaMes = new string[12];
            foreach (ViewModel.fluxoCaixa c in gf.ListFluxoEntradas)
            {
                string mes = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(c.mes);
                LegendaMes[c.mes - 1] = mes;
            }
            Labels = LegendaMes;
            /* Insere legenda no gráfico */
            Axis axis = new Axis
            {
                Title = "Mes",
                Labels = Labels
            };
            // Replaced rather than appended so each load leaves exactly one X axis.
            myBarraChart.AxisX.Clear();
            myBarraChart.AxisX.Add(axis);
            gridAguarda.Visibility = Visibility.Hidden;
        }
        /* Eventos da Tela*/
        private void cbxAnos_DropDownClosed(object sender, EventArgs e)
        {
            // Runs even when the dropdown closes without a change, which reloads the same year.
            if (!cbxAnos.Text.Equals(""))
                NovoGrafico(cbxAnos.Text);
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (cbxAnos.ItemsSource != null)
            {
                if (!cbxAnos.Text.Equals(""))
                    NovoGrafico(cbxAnos.Text);
            }
        }
        private void btnAtulizar_Click(object sender, RoutedEventArgs e)
        {
            BuscaAnos();

        }
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Este gráfico mostras os valores projetados do Conta a Pagar e Contas Receber. Valores projetados são valores que se espera receber ou pagar em um determinado período porem não é possível determinar se serão recebidos ou pagos neste período por isso é chamado de valores projetados", "SSL - Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);

        }

        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            string caminho = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var workbook = new XLWorkbook();
            // The sheet name is the fixed prefix plus the year; a four-digit year gives 30
            // characters, within Excel's 31-character sheet-name limit.
            workbook.AddWorksheet("Pagamentos x Recebimentos " + cbxAnos.Text);
            var ws = workbook.Worksheet("Pagamentos x Recebimentos " + cbxAnos.Text);
            int LinhaWorkSheet = 2;
            decimal ValorRecebido = llistaEntradas.Sum();
            decimal ValorPago = llistaPagar.Sum();
            decimal ValorSaldo =(llistaEntradas.Sum() - llistaPagar.Sum());
            //LINHAS INICIAIS
            ws.Column("A").Width = 16;
            ws.Column("B").Width = 14;
            ws.Column("C").Width = 14;
            ws.Column("D").Width = 14;
            //CABEÇARIO AS INFORMAÇÕES
            ws.Cell("A1").Value = "Mês";
            ws.Cell("B1").Value = "Valor a Receber";
            ws.Cell("C1").Value = "Valor a Pagar";
            ws.Cell("D1").Value = "Saldo";
            // REFORMATA AS CELULAS
            ws.Cell("A1").Style.Font.Bold = true;
            ws.Cell("B1").Style.Font.Bold = true;
            ws.Cell("C1").Style.Font.Bold = true;
            ws.Cell("D1").Style.Font.Bold = true;
            // Add Meses nas Linhas Tabela
            int startColu = LinhaWorkSheet;
            foreach (ViewModel.fluxoCaixa c in gf.ListFluxoEntradas)
            {
                string mes = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(c.mes);
                ws.Cell("A" + LinhaWorkSheet.ToString()).Value = mes;
                LinhaWorkSheet++;
            }
            // Add Valores a receber tabela
            LinhaWorkSheet = startColu;
            foreach (var x in llistaEntradas)
            {
                ws.Cell("B" + LinhaWorkSheet.ToString()).Value = x;
                LinhaWorkSheet++;
            }
            // Add Valores a Pagar na talela
            LinhaWorkSheet = startColu;
            foreach (var x in llistaPagar)
            {
                ws.Cell("C" + LinhaWorkSheet.ToString()).Value = x;
                LinhaWorkSheet++;
            }
            // Add Formula Saldo a Pagar a Receber
            LinhaWorkSheet = startColu;
            // One balance formula is written per payable value, so column D covers as many rows as
            // column C. Each formula subtracts C from B on its own row.
            foreach (var x in llistaPagar)
            {
                ws.Cell("D" + LinhaWorkSheet.ToString()).FormulaA1 = "=B"+ LinhaWorkSheet.ToString() +"-C"+ LinhaWorkSheet.ToString();
                LinhaWorkSheet++;
            }
            // Leaves one blank row. With 12 data rows (2 to 13) the counter is 14 here, so the
            // totals land on rows 15 to 17.
            LinhaWorkSheet++;
            // Add total a Receber
            ws.Cell("A" + LinhaWorkSheet.ToString()).Value =  "Total de Entrada:";
            ws.Cell("B" + LinhaWorkSheet.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";
            ws.Cell("B" + LinhaWorkSheet.ToString()).Value = ValorRecebido;
            ws.Cell("B" + LinhaWorkSheet.ToString()).Style.Font.Bold = true;
            LinhaWorkSheet++;
            // Add total a Pagar
            ws.Cell("A" + LinhaWorkSheet.ToString()).Value = "Total de Saída:";
            ws.Cell("B" + LinhaWorkSheet.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";
            ws.Cell("B" + LinhaWorkSheet.ToString()).Value = ValorPago;
            ws.Cell("B" + LinhaWorkSheet.ToString()).Style.Font.Bold = true;
            LinhaWorkSheet++;
            // Add Saldo
            ws.Cell("A" + LinhaWorkSheet.ToString()).Value = "Saldo Atual:";
            ws.Cell("B" + LinhaWorkSheet.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";
            ws.Cell("B" + LinhaWorkSheet.ToString()).Value = ValorSaldo;
            ws.Cell("B" + LinhaWorkSheet.ToString()).Style.Font.Bold = true;
            // SaveAs overwrites any earlier export of the same year at the same desktop path.
            try
            {
                workbook.SaveAs(caminho + "\\" + "Pagamentos x Recebimentos "+ cbxAnos.Text.Trim() +".xlsx");
                System.Windows.MessageBox.Show("O Arquivo foi salvo no Desktop", "SSL Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            catch (Exception err)
            {
                // Only this text in the exception shows a message; any other error is caught and
                // produces none.
                if (err.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    System.Windows.MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }

        }
    }
}
