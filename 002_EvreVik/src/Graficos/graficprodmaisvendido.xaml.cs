/*
 * Shows a month's best-selling products as a chart and exports them to Excel workbooks. The year,
 * month and chart-type combos, the edtQtd count and the OK button all go through BuscaDados, which
 * calls GraficoDeBarra or GraficoDePizza. Both chart methods await prod.BuscaProdMaisVendido and
 * then read prod.ListProdMaisVendido, and the two export methods also fill and read that list. The
 * export panel (GridEscolha) collects a report choice and three ABC percentages into ValorDeA/B/C,
 * which btnOKRelatorio_Click checks before it starts CriaRelatorioMaisVendidoExcel or
 * CriaRelatorioABCExcel. Each export builds a header block from company, phone and logo queries,
 * writes one row per product and then offers a save dialog.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using ViewModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using EvreVik.Email;
using EvreVik.Custom_Control;
using Key = System.Windows.Input.Key;
using EvreVik.Selects;
using System.Windows.Controls;
using EvreVik.ViewModel;
using Npgsql;
using System.Collections.ObjectModel;
using ClosedXML.Excel;

namespace EvreVik.Graficos
{
    public partial class graficProdMaisVendido : Window
    {
        classFoto AuxFoto = new classFoto();
        SelectFone s_Fone = new SelectFone();
        App app = Application.Current as App;
        SelectAuxNFe sAnos = new SelectAuxNFe();
        /// <summary>
        /// prod holds the result list; every chart and export reads ListProdMaisVendido only after
        /// awaiting BuscaProdMaisVendido on it, so each load replaces what the previous one left
        /// there.
        /// </summary>
        SelectProduto prod = new SelectProduto();
        EnviaEmailSSL email = new EnviaEmailSSL();
        SelectsClifor s_clifor = new SelectsClifor();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectCongGeraisLogo sGerais = new SelectCongGeraisLogo();
        /// <summary>
        /// Culture captured when the window is built; its TextInfo title-cases the company and
        /// phone text in both exports.
        /// </summary>
        CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
        /// <summary>
        /// Percentages typed in the ABC boxes with any "%" removed. btnOKRelatorio_Click sets them
        /// and CriaRelatorioABCExcel reads them divided by 100, so an entry of 70 becomes a 0.70
        /// share limit.
        /// </summary>
        decimal ValorDeA = 0;
        decimal ValorDeB = 0;
        decimal ValorDeC = 0;

        /// <summary>
        /// Hides the export panel and starts the year load. BuscaInicialAnos is async void, so the
        /// constructor returns before the years arrive and before the first chart is drawn.
        /// </summary>
        public graficProdMaisVendido()
        {
            this.InitializeComponent();
            GridEscolha.Visibility = Visibility.Hidden;
            BuscaInicialAnos();
        }

        /// <summary>
        /// Fills the year combo from SelectAnoProdNF and falls back to the current year alone when
        /// that gives nothing. It then draws the current month with the chosen chart type and the
        /// edtQtd count.
        /// </summary>
        private async void BuscaInicialAnos()
        {
            DateTime dt = DateTime.Now;
            int Ano = dt.Year;
            // The awaited result is shown first, but the code below replaces it with
            // sAnos.listProdAnos whenever that list has items.
            cbxAnos.ItemsSource = await sAnos.SelectAnoProdNF(SharedVariables.apps.StrConn);
            if (sAnos.listProdAnos != null && sAnos.listProdAnos.Count > 0)
                cbxAnos.ItemsSource = sAnos.listProdAnos;
            else
            {
                // When no years come back, the list becomes just the current year, so the combo
                // still has one entry to pick.
                sAnos.listProdAnos = new List<string>() { Ano.ToString() };
                cbxAnos.ItemsSource = sAnos.listProdAnos;
            }
            if (cbxAnos.ItemsSource != null)
            {
                // Reads SelectedItem, so the combo must already have a selection at this point.
                Ano = Aux.StringToInt(cbxAnos.SelectedItem.ToString());
                if (!cbxAnos.Text.Equals(""))
                {
                    // The month index is zero-based, so month 3 maps to index 2. Changing
                    // SelectedIndex raises cbxMes_SelectionChanged, which runs BuscaDados as well.
                    cbxMes.SelectedIndex = DateTime.Now.Date.Month - 1;
                    int Mes = DateTime.Now.Date.Month;
                    // Index 0 of cbxTipo draws the bar chart; any other index draws the pie chart.
                    if (cbxTipo.SelectedIndex == 0)
                        GraficoDeBarra(Mes, Ano, edtQtd.Value.Value);
                    else
                        GraficoDePizza(Mes, Ano, edtQtd.Value.Value);
                }
            }
        }

        /// <summary>
        /// Draws up to Qtd pie slices for the month and shows the summed revenue in txtValor. Slice
        /// size comes from the product quantity, while each title shows the product's share of
        /// revenue, so a slice's size and its title percentage can differ.
        /// </summary>
        private async void GraficoDePizza(int Mes, int Ano, int Qtd)
        {
            if (Ano.Equals("")) return;
            // Each chart method makes its own chart visible and hides the other one.
            myPieChart.Visibility = Visibility.Visible;
            myBarraChart.Visibility = Visibility.Hidden;
            //Seleciona os dados
            try
            {
                // The progress grid covers the query; the catch hides it again if the query
                // throws.
                gridProgres.Visibility = Visibility.Visible;
                await prod.BuscaProdMaisVendido(SharedVariables.apps.StrConn, Ano, Mes, Qtd);
                gridProgres.Visibility = Visibility.Hidden;

                // declare collection type and format 
                SeriesCollection ChartSeries = new SeriesCollection();
                // Slice label: the value with two decimals, followed by the slice's share of all
                // slice values as a percentage.
                Func<ChartPoint, string> labelPoint = chartPoint =>
                    string.Format("{0:N2} ({1:P})", chartPoint.Y, chartPoint.Participation);
                decimal Total = prod.ListProdMaisVendido.Sum(x => x.vlr_total);
                decimal TotalTaturado = prod.ListProdMaisVendido.Sum(x => x.vlr_total);
                // txtValor shows the revenue of every returned row, not only the Qtd rows that get
                // drawn.
                txtValor.Text = string.Format("{0:C2}", TotalTaturado);
                if (prod.ListProdMaisVendido != null)
                {
                    // i counts from 1, so with Qtd = 5 rows 1 to 5 become slices and the sixth row
                    // ends the loop.
                    int i = 0;
                    foreach (ClassProdMaisVendido x in prod.ListProdMaisVendido)
                    {
                        i++;
                        if (i <= Qtd)
                        {
                            // Title example: a vlr_total of 250 out of a 1000 total gives 250 /
                            // 1000 * 100 = 25, truncated to two decimals by TruncarDStr. A zero
                            // total makes this division throw, and the catch shows it in the error
                            // box.
                            ChartSeries.Add(new PieSeries()
                            {
                                ToolTip = x.codigo_prod,
                                DataLabels = true,
                                Title = x.codigo_prod + " Qtd: " + string.Format(new CultureInfo("pt-BR"), "{0:N2}", x.qtd) + " " + x.unid + " - " + string.Format(new CultureInfo("pt-BR"), "{0:C}", x.vlr_total) + " - " + Aux.TruncarDStr(x.vlr_total / TotalTaturado * 100, 2) + "%",
                                Values = new ChartValues<decimal> { x.qtd },
                                LabelPoint = labelPoint,
                            });
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // Old slices are cleared first, so a reload replaces the chart instead of adding
                // to it.
                myPieChart.Series.Clear();
                foreach (PieSeries p in ChartSeries)
                {
                    myPieChart.Series.Add(p);
                }
            }
            catch (Exception ex)
            {
                gridProgres.Visibility = Visibility.Hidden;
                System.Windows.MessageBox.Show("Não foi possível carregar o gráfico: " + ex.Message, "SSL Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Draws one column series of product quantities, with product codes on the X axis. The
        /// loop adds every row in prod.ListProdMaisVendido, so the number of columns depends on
        /// what the query returns for Qtd.
        /// </summary>
        private async void GraficoDeBarra(int Mes, int Ano, int Qtd)
        {
            if (Ano.Equals("")) return;
            myPieChart.Visibility = Visibility.Hidden;
            myBarraChart.Visibility = Visibility.Visible;
            gridProgres.Visibility = Visibility.Visible;
            string month = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(1);
            //Seleciona os dados
            await prod.BuscaProdMaisVendido(SharedVariables.apps.StrConn, Ano, Mes, Qtd);
            gridProgres.Visibility = Visibility.Hidden;
            var _SeriesCollection = new SeriesCollection();
            decimal Total = prod.ListProdMaisVendido.Sum(x => x.qtd);
            decimal TotalTaturado = prod.ListProdMaisVendido.Sum(x => x.vlr_total);
            // As in the pie chart, txtValor shows the revenue sum, even though the columns plot
            // quantities.
            txtValor.Text = string.Format("{0:C2}", TotalTaturado);

            Func<ChartPoint, string> labelPoint = chartPoint =>
                 string.Format("{0:N2}", chartPoint.Y);
            string[] LegendaMes = new string[Qtd];
            Labels = new string[0];

            // Qtde holds product codes in list order, matching Valores index by index, so each
            // axis label sits under its own column.
            List<string> Qtde = new List<string>();
            if (prod.ListProdMaisVendido != null)
            {
                var Valores = new ChartValues<decimal>();
                foreach (ClassProdMaisVendido x in prod.ListProdMaisVendido)
                {
                    Valores.Add(x.qtd);
                    Qtde.Add(x.codigo_prod);
                }
                // A single series named Produtos carries all the columns, and its tooltip gets the
                // same code array.
                _SeriesCollection = new SeriesCollection
                {
                    new ColumnSeries
                    {
                        Title = "Produtos",
                        ToolTip = Qtde.ToArray(),
                        DataLabels = true,
                        MaxColumnWidth = 18,
                        LabelPoint = labelPoint,
                        Values = Valores,
                    }
                };
            }
            // Codes are tilted 20 degrees and Step = 1 keeps one separator per column, so no label
            // is skipped.
            var axisX = new Axis
            {
                Title = "Produtos",
                Labels = Qtde.ToArray(),
                LabelsRotation = 20,
                Position = AxisPosition.LeftBottom,
                Foreground = Brushes.Gray,
                Separator = new LiveCharts.Wpf.Separator
                {
                    Step = 1,
                    IsEnabled = true,
                },
                ShowLabels = true,
            };

            // Series is replaced and AxisX is cleared before the new axis is added, so reloads do
            // not stack axes.
            myBarraChart.Series = _SeriesCollection;
            myBarraChart.AxisX.Clear();
            myBarraChart.AxisX.Add(axisX);

            // Points XAML bindings, such as one to Labels, at this window.
            this.DataContext = this;
            gridProgres.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Bindable label array; GraficoDeBarra resets it to an empty array on each load.
        /// </summary>
        public string[] Labels
        {
            get;
            set;
        }

        /// <summary>
        /// Shared redraw path for every control change: it reads month, year, count and chart type.
        /// It returns early while cbxMes is still null, which can happen when SelectionChanged
        /// fires during XAML loading before later fields are assigned. It also returns early when
        /// edtQtd has no value.
        /// </summary>
        private void BuscaDados()
        {
            if (cbxMes == null) return;
            if (!edtQtd.Value.HasValue) return;
            // With no month selected it uses the current month. Setting the index here raises
            // cbxMes_SelectionChanged, which re-enters BuscaDados before this call goes on.
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;
            // Index 0 becomes month 1, so index 11 becomes month 12.
            int Mes = cbxMes.SelectedIndex + 1;
            if (cbxAnos.ItemsSource != null)
            {
                // An empty year text skips drawing.
                if (!cbxAnos.Text.Equals(""))
                {
                    int Ano = Aux.StringToInt(cbxAnos.SelectedItem.ToString());
                    if (cbxTipo.SelectedIndex == 0)
                        GraficoDeBarra(Mes, Ano, edtQtd.Value.Value);
                    else
                        GraficoDePizza(Mes, Ano, edtQtd.Value.Value);
                }
            }
        }

        /// <summary>
        /// This handler and the four below only forward to BuscaDados, so each of them redraws with
        /// whatever is currently chosen.
        /// </summary>
        private void cbxTipo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            BuscaDados();
        }

        private void cbxMes_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            BuscaDados();
        }

        private void cbxAnos_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            BuscaDados();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            BuscaDados();
        }

        private void edtQtd_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            BuscaDados();
        }

        /// <summary>
        /// Reloads the year list and redraws through BuscaInicialAnos, which resets the month to
        /// the current one. It needs an edtQtd value first.
        /// </summary>
        private void btnAtulizar_Click(object sender, RoutedEventArgs e)
        {
            if (!edtQtd.Value.HasValue) return;
            BuscaInicialAnos();
        }

        /// <summary>
        /// Opens the export panel with both report choices cleared, so the user has to tick one
        /// again.
        /// </summary>
        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            GridEscolha.Visibility = Visibility.Visible;
            chkProdMais.IsChecked = false;
            chkCurvaABC.IsChecked = false;
        }

        /// <summary>
        /// Highlights a clicked pie slice. Every slice's PushOut is set back to 0 and then the
        /// clicked one is set to 8, so only one slice stands out at a time. The cast expects the
        /// click to come from a PieChart.
        /// </summary>
        private void Chart_OnDataClick(object sender, ChartPoint chartPoint)
        {
            var chart = (LiveCharts.Wpf.PieChart)chartPoint.ChartView;

            //clear selected slice.
            foreach (PieSeries series in chart.Series) series.PushOut = 0;

            var selectedSeries = (PieSeries)chartPoint.SeriesView;
            selectedSeries.PushOut = 8;
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// In box A, Enter moves to box B and selects its text so that typing replaces it. Handled
        /// stops Enter from going any further. Any other key is passed to
        /// EditBox.ApenasNumerosInteiros.
        /// </summary>
        private void edtCurva_A_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                edtCurva_B.Focus();
                edtCurva_B.SelectAll();
                e.Handled = true;
            }
            else
                EditBox.ApenasNumerosInteiros(e);
        }

        /// <summary>
        /// In box B, Enter moves to box C in the same way.
        /// </summary>
        private void edtCurva_B_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                edtCurva_C.Focus();
                edtCurva_C.SelectAll();
                e.Handled = true;
            }
            else
                EditBox.ApenasNumerosInteiros(e);
        }

        /// <summary>
        /// In box C, Enter moves focus to btnOKRelatorio, which ends the chain.
        /// </summary>
        private void edtCurva_C_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                btnOKRelatorio.Focus();
                e.Handled = true;
            }
            else
                EditBox.ApenasNumerosInteiros(e);
        }

        /// <summary>
        /// Validates the export choice and runs the ticked reports, which can be both in one click.
        /// The three percentages are read every time, although only the ABC export uses them.
        /// </summary>
        private void btnOKRelatorio_Click(object sender, RoutedEventArgs e)
        {
            // The "%" is stripped, so a typed "70%" converts the same way as "70".
            ValorDeA = Aux.ConverterParaDecimal(edtCurva_A.Text.Replace("%", ""));
            ValorDeB = Aux.ConverterParaDecimal(edtCurva_B.Text.Replace("%", ""));
            ValorDeC = Aux.ConverterParaDecimal(edtCurva_C.Text.Replace("%", ""));
            // At least one report must be ticked.
            if (chkProdMais.IsChecked == false && chkCurvaABC.IsChecked == false)
            {
                System.Windows.MessageBox.Show("EscolhA o tipo de Relatório que deseja criar...", "SSL Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // For the ABC report the three values must add up to exactly 100. For example, 70 + 20
            // + 10 passes, but 70 + 20 + 5 = 95 and 70 + 30 + 10 = 110 each stop with a message.
            if (chkCurvaABC.IsChecked == true)
                if (ValorDeA + ValorDeB + ValorDeC > 100)
                {
                    System.Windows.MessageBox.Show("A soma das porcentagem do faturamento é maior que 100%!", "SSL Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            if (chkCurvaABC.IsChecked == true)
                if (ValorDeA + ValorDeB + ValorDeC < 100)
                {
                    System.Windows.MessageBox.Show("A soma das porcentagem do faturamento é menor que 100%!", "SSL Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            // Both exports are async void, so when both are ticked the second starts without
            // waiting for the first, and each one opens its own save dialog.
            if (chkProdMais.IsChecked == true)
                CriaRelatorioMaisVendidoExcel();
            if (chkCurvaABC.IsChecked == true)
                CriaRelatorioABCExcel();

        }

        /// <summary>
        /// Closes the export panel and clears both report choices.
        /// </summary>
        private void btnCancelRelatorio_Click(object sender, RoutedEventArgs e)
        {
            GridEscolha.Visibility = Visibility.Hidden;
            chkProdMais.IsChecked = false;
            chkCurvaABC.IsChecked = false;
        }

        /// <summary>
        /// Builds the best-seller workbook: a title in row 1, the logo and company block in rows 2
        /// to 6, column headers in row 9, one row per product from row 10, and a total at the end.
        /// The query uses a count of 10000 instead of edtQtd, so the sheet is not limited by the
        /// chart count.
        /// </summary>
        private async void CriaRelatorioMaisVendidoExcel()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var workbook = new XLWorkbook();
            workbook.AddWorksheet("Participação no faturamento");
            var ws = workbook.Worksheet("Participação no faturamento");
            // Same month default as BuscaDados: with no selection it uses the current month.
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;
            int Mes = cbxMes.SelectedIndex + 1;
            ws.Column("A").Width = 28;
            ws.Column("B").Width = 50;
            ws.Column("C").Width = 14;
            ws.Column("D").Width = 10;
            ws.Column("E").Width = 19;
            ws.Column("F").Width = 14;
            //Seleciona os dados
            await prod.BuscaProdMaisVendido(SharedVariables.apps.StrConn, Aux.StringToInt(cbxAnos.Text), Mes, 10000);
            int row = 1;
            // Revenue of all rows, written below the table.
            decimal Total = prod.ListProdMaisVendido.Sum(x => x.vlr_total);
            //Titulo
            string Titulo = " Produtos Mais Vendido Participação No Faturamento (" + cbxMes.Text.ToString() + ")";
            ws.Cell("A" + 1.ToString()).Value = Titulo;
            ws.Cell("A" + 1.ToString()).Style.Font.Bold = true;
            // The title cell is merged across A1 to E1.
            ws.Range("A1:E1").Row(1).Merge();
            ws.Cell("A" + 1.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            //Cabeçalho
            string myEmpresa = "";
            TextInfo ti = cultureInfo.TextInfo;
            //Busca Cadastro da empresa!
            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");

            //Busca Logo
            ObservableCollection<classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            ObservableCollection<classConfigGeral_Logo> Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);
            // The logo bytes are handed to SalvaByteArrayFoto with this base path. The sheet then
            // looks for the same path with ".jpg" appended, and adds a picture only if that file
            // exists.
            string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ZALLENIX\Logo";
            foreach (var m in Logo)
            {
                AuxFoto.SalvaByteArrayFoto(myLogo, m.logo);
            }

            myLogo = myLogo + ".jpg";
            if (File.Exists(myLogo))
            {
                var imagePath = myLogo;
                // The picture is anchored at A2 and sized 193 by 100, inside the merged A2:A6
                // block.
                var image = ws.AddPicture(imagePath)
                    .MoveTo(ws.Cell("A2"))
                    .Scale(1);
                image.Width = 193;
                image.Height = 100;
            }
            ws.Range("A2:A6").Merge();
            ws.Cell("A2").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.Cell("A2").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            // Every returned company record writes to the same cells, so the last record is the
            // one left in the sheet.
            foreach (var m in MeusDados)
            {
                myEmpresa = m.razaosocial.ToLower();
                ws.Cell("B2").Value = ti.ToTitleCase(myEmpresa);
                ws.Range("B2:C2").Row(1).Merge();

                ws.Cell("B3").Value = ti.ToTitleCase("Rua: " + (m.logradouro + ", " + m.numero).ToLower());
                ws.Range("B3:C3").Row(1).Merge();

                ws.Cell("B4").Value = ti.ToTitleCase(("Bairro: " + m.bairro + " CEP: " + m.cep).ToLower());
                ws.Range("B4:C4").Row(1).Merge();
                ws.Cell("B4").Value = ti.ToTitleCase((m.cidade + " - ").ToLower()) + m.uf + " - Brasil";
                ws.Range("B4:C4").Row(1).Merge();
            }

            // Each phone record overwrites B5, so the last returned number is the one shown.
            foreach (var m in Fone)
            {
                ws.Cell("B5").Value = "Fone: " + ti.ToTitleCase(("(" + m.ddd + ") " + m.numerofone).ToLower());
                ws.Range("B5:C5").Row(1).Merge();
            }

            // Column headers sit on row 9, which leaves rows 7 and 8 empty below the header block.
            row = 9;
            ws.Cell("A" + row.ToString()).Value = "Código";
            ws.Cell("B" + row.ToString()).Value = "Descrição";
            ws.Cell("C" + row.ToString()).Value = "Qdt. Vendida";
            ws.Cell("D" + row.ToString()).Value = "Unid.";
            ws.Cell("E" + row.ToString()).Value = "Total de Venda (R$)";
            ws.Cell("F" + row.ToString()).Value = "% Participação";
            ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Font.Bold = true;
            ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Border.TopBorder = XLBorderStyleValues.Thin;
            ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Border.TopBorderColor = XLColor.Black;
            ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Border.BottomBorderColor = XLColor.Black;
            // Left borders run to column G, so column F also gets a line on its right edge.
            ws.Range("A" + row.ToString() + ":G" + row.ToString()).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
            ws.Range("A" + row.ToString() + ":G" + row.ToString()).Style.Border.LeftBorderColor = XLColor.Black;
            ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Fill.BackgroundColor = XLColor.FromArgb(0x4F6228);
            row++;
            // Rows are written in the order the query returned them.
            foreach (var item in prod.ListProdMaisVendido)
            {
                ws.Cell("A" + row.ToString()).Value = "'" + item.codigo_prod;
                ws.Cell("B" + row.ToString()).Value = item.descricao;
                ws.Cell("C" + row.ToString()).Value = item.qtd;
                ws.Cell("D" + row.ToString()).Value = item.unid;
                ws.Cell("D" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                ws.Cell("E" + row.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";
                // Truncar cuts values instead of rounding them: two places for money and four for
                // the share.
                ws.Cell("E" + row.ToString()).Value = Aux.Truncar(item.vlr_total, 2);
                ws.Cell("E" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;

                // The share is stored as a fraction under a percent format, so 0.2512 is shown as
                // 25.12%.
                ws.Cell("F" + row.ToString()).Style.NumberFormat.Format = "#,##0.00%";
                ws.Cell("F" + row.ToString()).Value = Aux.Truncar(item.prc_faturamento, 4);
                ws.Cell("F" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Border.TopBorderColor = XLColor.Black;
                ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Border.BottomBorderColor = XLColor.Black;
                ws.Range("A" + row.ToString() + ":G" + row.ToString()).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                ws.Range("A" + row.ToString() + ":G" + row.ToString()).Style.Border.LeftBorderColor = XLColor.Black;
                // Even rows get the colored fill and odd rows get 0xFFFFFF. Row 10, the first data
                // row, is even, so it is colored.
                int Cor = (row % 2 == 0) ? 1 : 0;
                ws.Range("A" + row.ToString() + ":F" + row.ToString()).Style.Fill.BackgroundColor = (Cor == 1) ? XLColor.FromArgb(0xC4D79B) : XLColor.FromArgb(0xFFFFFF);
                row++;
            }
            // One blank row comes before the total. With three products, rows 10 to 12 hold data
            // and the total goes on row 14.
            row++;
            ws.Cell("D" + row.ToString()).Value = "Total:";
            ws.Cell("E" + row.ToString()).Value = Total;
            ws.Cell("E" + row.ToString()).Style.Font.Bold = true;
            ws.Cell("E" + row.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";


            folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                // The dialog opens on the Desktop with a file name built from month and year, and
                // month 3 is written as "03".
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = "Produtos Mais Vendido " + Mes.ToString("00") + "-" + cbxAnos.Text + ".xlsx";
                saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                // If the dialog is cancelled, the method returns with no message and the export
                // panel stays open.
                if (saveFileDialog.ShowDialog() == true)
                {
                    workbook.SaveAs(saveFileDialog.FileName);
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                // A file held open elsewhere is detected by matching this Portuguese exception
                // text. If the message is worded any other way, the general error box is shown
                // instead.
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    System.Windows.MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                System.Windows.MessageBox.Show("Não foi possível salvar o arquivo: " + ex.Message, "SSL Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Only a successful save reaches this point and hides the export panel.
            System.Windows.MessageBox.Show("O Arquivo foi salvo na pasta especificada!", "SSL Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
            GridEscolha.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds the ABC-curve workbook with the same header block as the best-seller export. It
        /// sorts products by revenue share, gives each one band A, B or C using ValorDeA/B/C as
        /// limits, and writes each row with its share, a running total and a band color. Here the
        /// company, phone and logo queries run before the sales query, which is the reverse of the
        /// other export.
        /// </summary>
        private async void CriaRelatorioABCExcel()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var workbook = new XLWorkbook();
            workbook.AddWorksheet("Curva ABC Produtos");
            var ws = workbook.Worksheet("Curva ABC Produtos");
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;
            int Mes = cbxMes.SelectedIndex + 1;
            ws.Column("A").Width = 28;
            ws.Column("B").Width = 50;
            ws.Column("C").Width = 16;
            ws.Column("D").Width = 14;
            ws.Column("E").Width = 25;
            ws.Column("F").Width = 18;
            ws.Column("G").Width = 13;
            ws.Column("H").Width = 10;
            //Titulo
            string Titulo = " Curva ABC dos Produtos vendidos em (" + cbxMes.Text.ToString() + ")";
            ws.Range("A1:E1").Row(1).Merge();
            ws.Cell("A" + 1.ToString()).Value = Titulo;
            ws.Cell("A" + 1.ToString()).Style.Font.Bold = true;
            ws.Cell("A" + 1.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            //Cabeçalho
            string myEmpresa = "";
            TextInfo ti = cultureInfo.TextInfo;
            //Busca Cadastro da empresa!
            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");

            //Busca Logo
            ObservableCollection<classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            ObservableCollection<classConfigGeral_Logo> Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);
            string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ZALLENIX\Logo";
            foreach (var m in Logo)
            {
                AuxFoto.SalvaByteArrayFoto(myLogo, m.logo);
            }

            myLogo = myLogo + ".jpg";
            if (File.Exists(myLogo))
            {
                var imagePath = myLogo;
                var image = ws.AddPicture(imagePath)
                    .MoveTo(ws.Cell("A2"))
                    .Scale(1);
                image.Width = 193;
                image.Height = 100;
            }
            // The merged A2:A6 block holds the logo, next to the company lines in columns B and C.
            ws.Range("A2:A6").Merge();
            ws.Cell("A2").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.Cell("A2").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            foreach (var m in MeusDados)
            {
                myEmpresa = m.razaosocial.ToLower();
                ws.Cell("B2").Value = ti.ToTitleCase(myEmpresa);
                ws.Range("B2:C2").Row(1).Merge();

                ws.Cell("B3").Value = ti.ToTitleCase("Rua: " + (m.logradouro + ", " + m.numero).ToLower());
                ws.Range("B3:C3").Row(1).Merge();

                ws.Cell("B4").Value = ti.ToTitleCase(("Bairro: " + m.bairro + " CEP: " + m.cep).ToLower());
                ws.Range("B4:C4").Row(1).Merge();
                ws.Cell("B4").Value = ti.ToTitleCase((m.cidade + " - ").ToLower()) + m.uf + " - Brasil";
                ws.Range("B4:C4").Row(1).Merge();
            }

            foreach (var m in Fone)
            {
                ws.Cell("B5").Value = "Fone: " + ti.ToTitleCase(("(" + m.ddd + ") " + m.numerofone).ToLower());
                ws.Range("B5:C5").Row(1).Merge();
            }

            //Seleciona os dados
            await prod.BuscaProdMaisVendido(SharedVariables.apps.StrConn, Aux.StringToInt(cbxAnos.SelectedItem.ToString()), Mes, 10000);

            // Running sum of the shares placed in each band; the flags close a band once a later
            // band has taken an item.
            decimal SomaCurvaA = 0;
            decimal SomaCurvaB = 0;
            decimal SomaCurvaC = 0;
            bool flgSomaA = false;
            bool flgSomaB = false;
            bool flgSomaC = false;
            decimal Total = prod.ListProdMaisVendido.Sum(x => x.vlr_total);
            decimal Acumulado = 0;
            // Example with A 70, B 20, C 10 and shares 0.40, 0.30, 0.15, 0.05, 0.05, 0.05: 0.40
            // and 0.30 go to A (sum 0.70). 0.15 would make A 0.85, so it goes to B and closes A.
            // The first 0.05 fits B (0.20). The second would make B 0.25, so it goes to C and
            // closes B. The third fits C (0.10).
            foreach (var item in prod.ListProdMaisVendido.OrderByDescending(x => x.prc_faturamento))
            {
                // The limits are fractions, so ValorDeA 70 becomes 0.70 to match prc_faturamento,
                // which is a fraction of revenue.
                if (SomaCurvaA + item.prc_faturamento <= ValorDeA / 100 && flgSomaA == false)
                {
                    SomaCurvaA += item.prc_faturamento;
                    item.classificacao = "A";
                }
                else if (SomaCurvaB + item.prc_faturamento <= ValorDeB / 100 && flgSomaB == false)
                {
                    flgSomaA = true;
                    SomaCurvaB += item.prc_faturamento;
                    item.classificacao = "B";
                }
                else if (SomaCurvaC + item.prc_faturamento <= ValorDeC / 100)
                {
                    // B closes here, when an item first lands in C. A closes only in the B branch,
                    // so an item that goes straight to C leaves A open. An item that fits none of
                    // the three limits gets no band from this loop.
                    flgSomaB = true;
                    SomaCurvaC += item.prc_faturamento;
                    item.classificacao = "C";
                }
            }
            // Same layout as the other export, plus column G for the running share and column H
            // for the band.
            int row = 9;
            ws.Cell("A" + row.ToString()).Value = "Código";
            ws.Cell("B" + row.ToString()).Value = "Descrição";
            ws.Cell("C" + row.ToString()).Value = "Qdt. Vendida";
            ws.Cell("D" + row.ToString()).Value = "Unid.";
            ws.Cell("E" + row.ToString()).Value = "Total de Venda (R$)";
            ws.Cell("F" + row.ToString()).Value = "% Participação Fat.";
            ws.Cell("G" + row.ToString()).Value = "% Acumulada";
            ws.Cell("H" + row.ToString()).Value = "Curva ABC";
            ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Font.Bold = true;
            ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Border.TopBorder = XLBorderStyleValues.Thin;
            ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Border.TopBorderColor = XLColor.Black;
            ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Border.BottomBorderColor = XLColor.Black;
            ws.Range("A" + row.ToString() + ":I" + row.ToString()).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
            ws.Range("A" + row.ToString() + ":I" + row.ToString()).Style.Border.LeftBorderColor = XLColor.Black;
            ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Fill.BackgroundColor = XLColor.FromArgb(0x4F6228);
            row++;
            // Uses the same descending order as the banding loop, so column G builds up in band
            // order. With the example shares it reads 40%, 70%, 85%, 90%, 95% and 100%.
            foreach (var item in prod.ListProdMaisVendido.OrderByDescending(x => x.prc_faturamento))
            {
                Acumulado += item.prc_faturamento;
                ws.Cell("A" + row.ToString()).Value = "'" + item.codigo_prod;
                ws.Cell("B" + row.ToString()).Value = item.descricao;
                ws.Cell("C" + row.ToString()).Value = item.qtd;
                ws.Cell("D" + row.ToString()).Value = item.unid;
                ws.Cell("D" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                ws.Cell("E" + row.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";
                ws.Cell("E" + row.ToString()).Value = Aux.Truncar(item.vlr_total, 2);
                ws.Cell("E" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;

                ws.Cell("F" + row.ToString()).Style.NumberFormat.Format = "#,##0.00%";
                ws.Cell("F" + row.ToString()).Value = Aux.Truncar(item.prc_faturamento, 4);
                ws.Cell("F" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;

                ws.Cell("G" + row.ToString()).Style.NumberFormat.Format = "#,##0.00%";
                ws.Cell("G" + row.ToString()).Value = Aux.Truncar(Acumulado, 4);
                ws.Cell("G" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                ws.Cell("H" + row.ToString()).Style.Font.Bold = true;
                ws.Cell("H" + row.ToString()).Value = item.classificacao;
                ws.Cell("H" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                // The row fill follows the band, with one fill for each of A, B and C.
                if (item.classificacao.Equals("A"))
                    ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Fill.BackgroundColor = XLColor.FromArgb(0xD8E4BC);
                if (item.classificacao.Equals("B"))
                    ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Fill.BackgroundColor = XLColor.FromArgb(0xB8CCE4);
                if (item.classificacao.Equals("C"))
                    ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Fill.BackgroundColor = XLColor.FromArgb(0xFCD5B4);

                ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Border.TopBorderColor = XLColor.Black;
                ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                ws.Range("A" + row.ToString() + ":H" + row.ToString()).Style.Border.BottomBorderColor = XLColor.Black;
                // Left borders run to column I, so column H gets a line on its right edge.
                ws.Range("A" + row.ToString() + ":I" + row.ToString()).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                ws.Range("A" + row.ToString() + ":I" + row.ToString()).Style.Border.LeftBorderColor = XLColor.Black;

                row++;
            }
            // One blank row, then the revenue total under column E.
            row++;
            ws.Cell("D" + row.ToString()).Value = "Total Em Vendas:";
            ws.Cell("E" + row.ToString()).Value = Total;
            ws.Cell("E" + row.ToString()).Style.Font.Bold = true;
            ws.Cell("E" + row.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";

            folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                // Fixed file name, unlike the best-seller export, which adds the month and year.
                saveFileDialog.FileName = "Curva ABC Produtos Mais Vendidos.xlsx";
                saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                if (saveFileDialog.ShowDialog() == true)
                {
                    workbook.SaveAs(saveFileDialog.FileName);
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                // Same handling as the other export: a file still open elsewhere gets its own
                // message, and any other failure gets the error box.
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    System.Windows.MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                System.Windows.MessageBox.Show("Não foi possível salvar o arquivo: " + ex.Message, "SSL Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Only a successful save reaches this point and hides the export panel.
            System.Windows.MessageBox.Show("O Arquivo foi salvo na pasta especificada!", "SSL Info", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
            GridEscolha.Visibility = Visibility.Hidden;
        }

    }
}
