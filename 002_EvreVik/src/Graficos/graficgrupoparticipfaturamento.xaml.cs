/*
 * Shows a window that charts each product group's share of billed revenue for a chosen month and
 * year, as a column chart or a pie chart, and exports the same data to an Excel file on the
 * desktop. The constructor loads the year list, and after that the month, year and chart-type
 * combos and the buttons all lead to GraficoDeBarra or GraficoDePizza. Both chart methods and the
 * export call BuscaFaturamentoGrupo and then read sGrupo.ListFaturamentoGrupo, so each one must
 * await that fetch before reading the list. The month always comes from the combo index plus one,
 * so index 0 means January.
 */
using ClosedXML.Excel;
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvreVik.ViewModel;
using EvreVik.Selects;
using ViewModel;

namespace EvreVik.Graficos
{
    /// <summary>
    /// Interação lógica para graficgrupoparticipfaturamento.xaml
    /// </summary>
    public partial class graficGrupoParticipFaturamento : Window
    {
        /// <summary>
        /// GraficoDeBarra declares a local variable with this same name, and the column chart is
        /// fed from that local rather than from this property.
        /// </summary>
        public SeriesCollection _SeriesCollection { get; set; }

        public string[] Labels { get; set; }
        public Func<double, string> Formatter { get; set; }
        App app = System.Windows.Application.Current as App;


        /// <summary>
        /// sGrupo is shared by both charts and the export, and its ListFaturamentoGrupo is reloaded
        /// by every BuscaFaturamentoGrupo call.
        /// </summary>
        SelectAuxNFe sAnos = new SelectAuxNFe();
        SelectGrupoProduto sGrupo = new SelectGrupoProduto();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        public graficGrupoParticipFaturamento()
        {
            InitializeComponent();
            // BuscaAnos is async void, so the constructor returns before the years have loaded.
            BuscaAnos();
        }

        private async void BuscaAnos()
        {
            var Hoje = DateTime.Now;
            string Ano = Hoje.Year.ToString();

            // The returned value is shown first and then replaced below by listProdAnos, depending
            // on whether that list came back filled.
            cbxAnos.ItemsSource = await sAnos.SelectAnoProdNF(SharedVariables.apps.StrConn);
            if (sAnos.listProdAnos != null && sAnos.listProdAnos.Count > 0)
                cbxAnos.ItemsSource = sAnos.listProdAnos;
            else
            {
                // When no years are found, only the current year is offered, so the combo is never
                // empty and the selection on the next lines can match.
                sAnos.listProdAnos = new List<string>() { Ano };
                cbxAnos.ItemsSource = sAnos.listProdAnos;
            }
            if (cbxAnos.ItemsSource != null)
            {
                // The selection matches by string equality, so if the current year is not in the
                // list nothing is selected, Text stays "" and no chart is drawn.
                cbxAnos.SelectedItem = Ano;
                if (!cbxAnos.Text.Equals(""))
                {
                    // The month index is the current month minus one, so March selects index 2.
                    cbxMes.SelectedIndex = DateTime.Now.Date.Month - 1;
                    var Mes = DateTime.Now.Date.Month;
                    // On this first load only the pie branch draws, using the current month and
                    // year.
                    if (cbxTipo.SelectedIndex == 0)
                    {
                        //BARRA
                    }
                    else
                        //PIZZA
                        GraficoDePizza(Mes, DateTime.Now.Date.Year, edtQtd.Value.Value);
                }
            }

        }

        /// <summary>
        /// Shared by the month combo, the year combo and the OK button; unlike the other handlers
        /// it reads the year from SelectedItem rather than from Text.
        /// </summary>
        private void BuscaDados()
        {
            // Returning on an empty quantity box keeps the edtQtd.Value.Value reads below from
            // throwing.
            if (!edtQtd.Value.HasValue) return;
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;

            int Mes = cbxMes.SelectedIndex + 1;

            if (cbxAnos.ItemsSource != null)
            {
                if (!cbxAnos.Text.Equals(""))
                {
                    if (cbxTipo.SelectedIndex == 0)
                    {
                        //BARRA
                        GraficoDeBarra(Mes, Aux.StringToInt(cbxAnos.SelectedItem.ToString()), edtQtd.Value.Value);
                    }
                    else
                        //PIZZA
                        GraficoDePizza(Mes, Aux.StringToInt(cbxAnos.SelectedItem.ToString()), edtQtd.Value.Value);
                }
            }
        }
        /// <summary>
        /// Shows the pie chart, fetches the groups for the period, writes the grand total and adds
        /// one slice per group, up to Qtd slices.
        /// </summary>
        private async void GraficoDePizza(int Mes, int Ano, int Qtd)
        {
            if (Ano.Equals("")) return;

            myPieChart.Visibility = Visibility.Visible;
            myBarraChart.Visibility = Visibility.Hidden;

            try
            {
                gridProgres.Visibility = Visibility.Visible;
                await sGrupo.BuscaFaturamentoGrupo(SharedVariables.apps.StrConn, Ano, Mes, Qtd);

                // The total is summed over the whole fetched list, not just the slices shown, so
                // the pie's own percentages can differ from the group percentages in the titles.
                decimal Total = sGrupo.ListFaturamentoGrupo.Sum(x => x.valor);

                txtValor.Text = string.Format("{0:C2}", Total);

                gridProgres.Visibility = Visibility.Hidden;

                //Create a Seriescollection to store series under it
                SeriesCollection ChartSeries = new SeriesCollection();

                //To get the percent at pointer
                Func<ChartPoint, string> labelPoint = chartPoint =>
                    string.Format("{0:N2} ({1:P})", chartPoint.Y, chartPoint.Participation);

                // i counts the groups, and the loop stops after Qtd of them; with Qtd 5 and 8
                // groups, the first 5 become slices.
                var i = 0;

                if (sGrupo.ListFaturamentoGrupo != null)
                {
                    foreach (var c in sGrupo.ListFaturamentoGrupo)
                    {
                        i++;
                        if (i <= Qtd)
                        {
                            // The title combines the group name, its currency value and vPorcent
                            // truncated to two decimals, so the legend shows the stored
                            // percentage.
                            ChartSeries.Add(new PieSeries()
                            {
                                ToolTip = c.desc_grupo,
                                DataLabels = true,
                                Title = c.desc_grupo + " - " + string.Format("{0:C2}", c.valor) + " - " + Aux.TruncarDStr(c.vPorcent, 2) + "%",
                                Values = new ChartValues<decimal> { c.valor },
                                LabelPoint = labelPoint

                            });
                        }
                        else
                            break;
                    }
                }

                // Clearing first keeps slices from a previous period from piling up under the new
                // ones.
                myPieChart.Series.Clear();

                foreach (PieSeries ps in ChartSeries)
                {
                    myPieChart.Series.Add(ps);
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Unlike the pie, this method does not limit the groups by Qtd itself; every group in the
        /// fetched list becomes a column, and Qtd only goes to the fetch.
        /// </summary>
        private async void GraficoDeBarra(int Mes, int Ano, int Qtd)
        {
            if (Ano.Equals("")) return;

            myPieChart.Visibility = Visibility.Hidden;
            myBarraChart.Visibility = Visibility.Visible;

            gridProgres.Visibility = Visibility.Visible;
            string month = System.Globalization.DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(1);

            await sGrupo.BuscaFaturamentoGrupo(SharedVariables.apps.StrConn, Ano, Mes, Qtd);
            gridProgres.Visibility = Visibility.Hidden;

            List<string> grupoSerieAxis = new List<string>();

            if (sGrupo.ListFaturamentoGrupo != null)
            {

                ChartValues<decimal> Valores = new ChartValues<decimal>();

                // The tooltip label below uses this total to show each column's share as Y /
                // Total, so a group worth 250 in a total of 1000 shows 25%.
                decimal Total = sGrupo.ListFaturamentoGrupo.Sum(x => x.valor);

                txtValor.Text = string.Format("{0:C2}", Total);

                //To get the percent at pointer

                Func<ChartPoint, string> labelPoint = chartPoint =>
                    string.Format("{0:C2} ({1:P})", chartPoint.Y, (decimal)chartPoint.Y / Total);


                // Values and axis labels are added in the same order, so column n is labelled with
                // the nth group name.
                foreach (var c in sGrupo.ListFaturamentoGrupo)
                {
                    Valores.Add(c.valor);

                    //This forms colunm at X in chart using grupo_x value
                    grupoSerieAxis.Add(c.desc_grupo);

                }

                SeriesCollection _SeriesCollection = new SeriesCollection();

                _SeriesCollection.Add(new ColumnSeries
                {
                    Title = "Grupos",
                    ToolTip = grupoSerieAxis.ToArray(),
                    DataLabels = true,
                    MaxColumnWidth = 18,
                    LabelPoint = labelPoint,
                    Values = Valores
                });

                // A separator step of 1 gives every group its own label, and the 20-degree
                // rotation keeps long names from overlapping.
                Axis ax = new Axis
                {
                    Title = "Grupos de Produtos",
                    Labels = grupoSerieAxis.ToArray(),
                    LabelsRotation = 20,
                    Position = AxisPosition.LeftBottom,
                    //Color The AxisText
                    Foreground = System.Windows.Media.Brushes.Gray,

                    //* AxisX from the chart
                    //You need to set this separator to the graph to get the line
                    Separator = new LiveCharts.Wpf.Separator
                    {
                        Step = 1,
                        IsEnabled = true,
                    },

                    ShowLabels = true,
                };

                // The whole series collection is replaced, and the X axes are cleared before the
                // new one is added, so only one axis is ever present.
                myBarraChart.Series = _SeriesCollection;

                myBarraChart.AxisX.Clear();
                myBarraChart.AxisX.Add(ax);

                // The window is set as its own binding source.
                this.DataContext = this;

                gridProgres.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Takes the year from cbxAnos.Text and redraws with the newly selected chart type.
        /// </summary>
        private void cbxTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbxMes == null) return; //This condition test if page is loaded.
            if (!edtQtd.Value.HasValue) return;

            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;

            int Mes = cbxMes.SelectedIndex + 1;

            // edtQtd.Value is nullable; a cleared box returns above.
            if (cbxTipo.SelectedIndex == 0)
            {
                //BARRA
                GraficoDeBarra(Mes, Aux.StringToInt(cbxAnos.Text), edtQtd.Value.Value);
            }
            else
                //PIZZA
                GraficoDePizza(Mes, Aux.StringToInt(cbxAnos.Text), edtQtd.Value.Value);
        }

        private void cbxMes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BuscaDados();
        }

        private void cbxAnos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BuscaDados();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            BuscaDados();
        }

        /// <summary>
        /// Does the same redraw as the chart-type handler, using the current month, year text and
        /// quantity.
        /// </summary>
        private void btnAtulizar_Click(object sender, RoutedEventArgs e)
        {
            if (!edtQtd.Value.HasValue) return;
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;

            int Mes = cbxMes.SelectedIndex + 1;

            if (cbxTipo.SelectedIndex == 0)
            {
                //BARRA
                GraficoDeBarra(Mes, Aux.StringToInt(cbxAnos.Text), edtQtd.Value.Value);
            }
            else
                //PIZZA
                GraficoDePizza(Mes, Aux.StringToInt(cbxAnos.Text), edtQtd.Value.Value);

        }

        /// <summary>
        /// Reloads the data on its own instead of reusing what the chart shows, then writes a title
        /// row, a header on row 3, one row per group and a total row.
        /// </summary>
        private async void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            if (!edtQtd.Value.HasValue) return;
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            var workbook = new XLWorkbook();

            //**ABA
            workbook.AddWorksheet("Participação no faturamento");
            var ws = workbook.Worksheet("Participação no faturamento");
            //**
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;

            int Mes = cbxMes.SelectedIndex + 1;

            await sGrupo.BuscaFaturamentoGrupo(SharedVariables.apps.StrConn, Aux.StringToInt(cbxAnos.Text), Mes, edtQtd.Value.Value);

            // The pre-increment at the first data cell makes the groups start on row 4; with 3
            // groups they fill rows 4 to 6, and the total goes on row 8.
            int row = 3;

            //**Total de faturamento

            decimal Total = 0;

            // Total ends up as the totalFat of the last item, or stays 0 when the list is empty;
            // it is not a sum of the rows.
            foreach (var c in sGrupo.ListFaturamentoGrupo)
                Total = c.totalFat;
            //**
            string Titulo = " Grupo Produto Participação No Faturamento (" + cbxMes.Text + ")";

            ws.Cell("A" + 1).Value = Titulo;
            ws.Cell("A" + 1).Style.Font.Bold = true;
            // The title is merged across A1:E1 and centred over that span.
            ws.Range("A1:E1").Row(1).Merge();
            ws.Cell("A1").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);

            ws.Column("A").Width = 45;
            ws.Column("B").Width = 15;
            ws.Column("C").Width = 15;

            ws.Cell("A" + 3).Value = "Grupo produto";
            ws.Cell("B" + 3).Value = "R$ Valor Faturado";
            ws.Cell("C" + 3).Value = "% Percentual";

            ws.Cell("A" + 3).Style.Font.Bold = true;
            ws.Cell("B" + 3).Style.Font.Bold = true;
            ws.Cell("C" + 3).Style.Font.Bold = true;

            ws.Cell("A" + 3).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
            ws.Cell("B" + 3).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
            ws.Cell("C" + 3).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);


            foreach (classGrupoPartFat item in sGrupo.ListFaturamentoGrupo)
            {
                ws.Cell("A" + (row += 1)).Value = item.desc_grupo;
                ws.Cell("B" + row).Value = item.valor;
                ws.Cell("B" + row).Style.NumberFormat.Format = "R$ #,##0.00";
                // The percentage is written as text with a % sign appended, so Excel treats it as
                // a label and not as a number.
                ws.Cell("C" + row).Value = Aux.Truncar(item.vPorcent, 2).ToString() + "%";
                ws.Cell("C" + row).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
            }

            ws.Cell("A" + (row += 2)).Value = "Total:";
            ws.Cell("B" + row).Value = Total;
            ws.Cell("B" + row).Style.Font.Bold = true;
            ws.Cell("B" + row).Style.NumberFormat.Format = "R$ #,##0.00";

            try
            {
                // The fixed file name means each export overwrites the previous one on the
                // desktop.
                workbook.SaveAs(folder + "\\Grupos de produtos participação.xlsx");

            }
            catch (Exception ex)
            {
                // The check looks for the Portuguese message text for a file held by another
                // process, which happens when the workbook is already open. Other failures return
                // without showing any message.
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                return;
            }

            MessageBox.Show("O Arquivo foi salvo no Desktop", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Resets PushOut on every slice and then pushes the clicked slice out by 8, so only one
        /// slice stands out at a time.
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
    }
}
