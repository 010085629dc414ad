/*
 * Shows one month's daily sales totals as a column chart in a WPF window, and exports the same
 * figures to an Excel sheet. The constructor loads the list of years, then calls BuscaDados, which
 * is also called whenever the month or year selection changes or a button is pressed. BuscaDados
 * fills sFinac.ListGroupDiario for the chosen month and year, and GraficoDeBarra draws the chart
 * from that list. The Excel export reads the same list, so it holds whatever month was last
 * loaded. Clicking a column uses the day strings stored on the series to load a per-payment-method
 * breakdown and show it in a temporary tooltip.
 */
using ClosedXML.Excel;
using EvreVik.Selects;
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace EvreVik.Graficos
{
    /// <summary>
    /// Interação lógica para graficFaturamentoDiario.xam
    /// </summary>
    public partial class graficFaturamentoDiario : Window
    {
        /// <summary>
        /// Writes the stored logo bytes to disk so the Excel export can insert the logo as a
        /// picture.
        /// </summary>
        global::ViewModel.classFoto AuxFoto = new global::ViewModel.classFoto();
        SelectFone s_Fone = new SelectFone();
        App app = Application.Current as App;
        /// <summary>
        /// Query object whose listProdAnos supplies the years offered in cbxAnos.
        /// </summary>
        SelectAuxNFe sAnos = new SelectAuxNFe();
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        SelectsClifor s_clifor = new SelectsClifor();
        /// <summary>
        /// Holds the state shared across methods: ListGroupDiario for the chart and the export, and
        /// ListFatDiarioDetalhe and ListMetodoPagPdv for the per-day breakdown.
        /// </summary>
        SelectFinanceiro sFinac = new SelectFinanceiro();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        SelectCongGeraisLogo sGerais = new SelectCongGeraisLogo();
        /// <summary>
        /// Culture captured when the window is built; its TextInfo title-cases the company name and
        /// address in the export header.
        /// </summary>
        CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;

        public graficFaturamentoDiario()
        {
            InitializeComponent();
            // Both calls are async void and are not awaited. BuscaDados therefore runs while the
            // year query may still be pending, and it returns early unless cbxAnos already has
            // items and text.
            BuscaInicialAnos();
            BuscaDados();
        }

        private async void BuscaInicialAnos()
        {
            DateTime date = DateTime.Now;
            int Ano = date.Year;
            #region Ano
            // The awaited query is expected to fill sAnos.listProdAnos, which the next check reads
            // to choose the combo's items.
            cbxAnos.ItemsSource = await sAnos.SelectAnoProdNF(SharedVariables.apps.StrConn);
            if (sAnos.listProdAnos != null && sAnos.listProdAnos.Count > 0)
                cbxAnos.ItemsSource = sAnos.listProdAnos;
            else
            {
                // With no years returned, the current year becomes the only choice, so the combo
                // is never left empty.
                sAnos.listProdAnos = new List<string>() { Ano.ToString() };
                cbxAnos.ItemsSource = sAnos.listProdAnos;
            }

            if (cbxAnos.ItemsSource != null)
            {
                // Reads the selected year back as an int through the shared converter.
                Ano = Aux.StringToInt(cbxAnos.SelectedItem.ToString());
                if (!cbxAnos.Text.Equals(""))
                {
                    // SelectedIndex is zero-based and months are one-based. For example, March is
                    // month 3 and index 2.
                    cbxMes.SelectedIndex = (DateTime.Now.Date.Month - 1);
                    int Mes = DateTime.Now.Date.Month;
                }
            }
            #endregion
        }

        #region Grafico Bar
        /// <summary>
        /// Rebuilds the chart from sFinac.ListGroupDiario, which must already be loaded by
        /// SelectFaturamentoDiario. The header total is the sum of the rows. For example, rows of
        /// 100 and 250 show R$ 350,00 in the current culture's currency format.
        /// </summary>
        private async void GraficoDeBarra(int Mes, int Ano)
        {
            if (Ano.Equals(""))
                return;
            myBarraChart.Visibility = Visibility.Visible;
            gridProgres.Visibility = Visibility.Visible;
            string month = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(1);
            gridProgres.Visibility = Visibility.Hidden;

            SeriesCollection _SeriesCollection = new SeriesCollection();
            decimal TotalTaturado = sFinac.ListGroupDiario.Sum(x => x.total);
            txtValor.Text = string.Format("{0:C2}", TotalTaturado);
            Func<ChartPoint, string> labelPoint = chartPoint => string.Format("{0:C2}", chartPoint.Y);

            Labels = new string[0];
            List<string> listaDia = new List<string>();
            Func<double, string> formatFunc = x => string.Format("{0:C2}", x);
            // The Y axis is replaced on every redraw rather than appended, so repeated month
            // changes do not stack extra axes.
            if (myBarraChart.AxisY != null)
            {
                myBarraChart.AxisY.Clear();
                myBarraChart.AxisY.Add(new Axis
                {
                    Title = "Valores Vendidos",
                    LabelFormatter = formatFunc,
                });
            }

            if (sFinac.ListGroupDiario != null)
            {
                // Each row adds one value and one day label in the same order, so column i and
                // label i describe the same day.
                ChartValues<decimal> Valores = new ChartValues<decimal>();
                foreach (var c in sFinac.ListGroupDiario)
                {
                    Valores.Add(c.total);
                    listaDia.Add(c.dia.ToString());
                }
                _SeriesCollection = new SeriesCollection
                {
                    new ColumnSeries
                    {
                        // The day array stored in ToolTip is read back by myBarraChart_DataClick,
                        // which indexes it with the clicked point's Key to find the day. It must
                        // stay in the same order as Values.
                        Title = "Vendas",
                        ToolTip = listaDia.ToArray(),
                        DataLabels = true,
                        MaxColumnWidth = 18,
                        LabelPoint = labelPoint,
                        Values = Valores
                    }
                };
            }

            // The labels on the X axis are the day numbers. Step 1 forces every day to show a
            // label even when the axis is crowded.
            var axis = new Axis
            {
                Title = "Dias de Faturamento",
                Labels = listaDia.ToArray(),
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
            myBarraChart.Series = _SeriesCollection;
            myBarraChart.AxisX.Clear();
            myBarraChart.AxisX.Add(axis);
            // Points the window's bindings at itself so that properties such as Labels resolve
            // against this instance.
            DataContext = this;
            gridProgres.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds a stacked version of the chart from sFinac.ListFatDiarioDetalhe: one series per
        /// payment method and one column per distinct day.
        /// </summary>
        private async void GraficoDeBarraStacked(int Mes, int Ano)
        {
            if (Ano.Equals(""))
                return;
            myBarraChart.Visibility = Visibility.Visible;
            gridProgres.Visibility = Visibility.Visible;
            string month = DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(1);
            gridProgres.Visibility = Visibility.Hidden;

            SeriesCollection _SeriesCollection = new SeriesCollection();
            decimal TotalTaturado = sFinac.ListFatDiarioDetalhe.Sum(x => x.total);
            txtValor.Text = string.Format("{0:C2}", TotalTaturado);
            Func<ChartPoint, string> labelPoint = chartPoint => string.Format("{0:C2}", chartPoint.Y);

            Labels = new string[0];
            List<string> listaDia = new List<string>();
            Func<double, string> formatFunc = x => string.Format("{0:C2}", x);
            if (myBarraChart.AxisY != null)
            {
                myBarraChart.AxisY.Clear();
                myBarraChart.AxisY.Add(new Axis
                {
                    Title = "Valores Vendidos",
                    LabelFormatter = formatFunc,
                });
            }

            if (sFinac.ListFatDiarioDetalhe != null)
            {
                // Loads the payment methods into ListMetodoPagPdv; each entry becomes one stacked
                // layer.
                await sFinac.SelectMetodoPagPdv(SharedVariables.apps.StrConn, true);
                foreach (var c in sFinac.ListFatDiarioDetalhe)
                {
                    listaDia.Add(c.dia.ToString());
                }
                _SeriesCollection = new SeriesCollection();
                foreach (var m in sFinac.ListMetodoPagPdv)
                {
                    ChartValues<decimal> Valores = new ChartValues<decimal>();
                    // Every series needs one value per distinct day so the layers line up. A day
                    // without a row for this method gets 0. For example, with days 1 and 2 and a
                    // method sold only on day 2, the values are [0, total].
                    foreach (var d in listaDia.Distinct())
                    {
                        bool Achou = false;
                        foreach (var l in sFinac.ListFatDiarioDetalhe.Where(x => x.dia.ToString().Equals(d) && x.id_metodo == m.id_metodo))
                        {
                            Achou = true;
                            Valores.Add(l.total);
                        }
                        if (!Achou)
                        {
                            Valores.Add(0);
                        }
                    }
                    StackedColumnSeries c = new StackedColumnSeries
                    {
                        Values = Valores,
                        Title = m.descricao,
                        StackMode = StackMode.Values,
                        DataLabels = true
                    };
                    _SeriesCollection.Add(c);
                }

            }

            // Distinct is applied here as in the series loop, so the labels match the number of
            // values in each stacked series.
            var axis = new Axis
            {
                Title = "Dias de Faturamento",
                Labels = listaDia.Distinct().ToArray(),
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
            myBarraChart.Series = _SeriesCollection;
            myBarraChart.AxisX.Clear();
            myBarraChart.AxisX.Add(axis);
            DataContext = this;
            gridProgres.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Funções
        /// <summary>
        /// Axis labels exposed for binding; the chart methods reset it to an empty array.
        /// </summary>
        public string[] Labels { get; set; }
        /// <summary>
        /// Loads the selected month and year and redraws the chart. It returns without loading
        /// until both combos are ready.
        /// </summary>
        private async void BuscaDados()
        {
            if (cbxMes == null)
                return;
            // With no month chosen, the current month is selected first. Mes is then one-based,
            // for example index 0 gives January, month 1.
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;
            int Mes = cbxMes.SelectedIndex + 1;
            if (cbxAnos.ItemsSource != null)
            {
                if (!cbxAnos.Text.Equals(""))
                {
                    int Ano = Aux.StringToInt(cbxAnos.SelectedItem.ToString());
                    // The chart is drawn only after the query completes, because GraficoDeBarra
                    // reads the list this call fills.
                    await sFinac.SelectFaturamentoDiario(SharedVariables.apps.StrConn, Mes.ToString(), Ano.ToString());
                    GraficoDeBarra(Mes, Ano);
                }
            }
        }
        #endregion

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

        private void btnAtulizar_Click(object sender, RoutedEventArgs e)
        {
            BuscaDados();
        }

        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            CriaRelatorioMaisVendidoExcel();
        }

        /// <summary>
        /// Builds an .xlsx file from the last loaded ListGroupDiario. Row 1 holds the title, rows 2
        /// to 6 hold the logo and company header, row 9 holds the table header, and the daily rows
        /// follow. The user then picks where to save it.
        /// </summary>
        private async void CriaRelatorioMaisVendidoExcel()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var workbook = new XLWorkbook();
            workbook.AddWorksheet("Participação no faturamento");
            var ws = workbook.Worksheet("Participação no faturamento");
            if (cbxMes.SelectedIndex == -1)
                cbxMes.SelectedIndex = DateTime.Now.Month - 1;
            int Mes = cbxMes.SelectedIndex + 1;
            ws.Column("A").Width = 20;
            ws.Column("B").Width = 15;
            int row = 1;
            decimal Total = sFinac.ListGroupDiario.Sum(x => x.total);
            string Titulo = " Faturamento Diário (" + cbxMes.Text.ToString() + ")";
            ws.Cell("A1").Value = Titulo;
            ws.Cell("A1").Style.Font.Bold = true;
            // The title is merged across A to E so the month name is not cut off by column A's
            // width.
            ws.Range("A1:E1").Row(1).Merge();
            ws.Cell("A1").Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
            #region CabEcalho
            string myEmpresa = "";
            var textInfo = cultureInfo.TextInfo;
            // Loads the company's own record, its phone and its logo settings for the header
            // block.
            var MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            var Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            var Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);
            string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\Logo";
            // Each logo record is written to the same base path, so the last one saved is the file
            // used below.
            foreach (var c in Logo)
            {
                AuxFoto.SalvaByteArrayFoto(myLogo, c.logo);
            }
            // The file is looked up with a .jpg extension, so a picture is inserted only if a file
            // by that name exists. Otherwise the header is built without a logo.
            myLogo += ".jpg";
            if (File.Exists(myLogo))
            {
                string imagePath = myLogo;
                // The picture is anchored at A2 and sized 193 by 100 pixels to fit the merged
                // A2:A6 block beside the address lines.
                var image = ws.AddPicture(imagePath).MoveTo(ws.Cell("A2")).Scale(1, false);
                image.Width = 193;
                image.Height = 100;
            }
            ws.Range("A2:A6").Merge();
            ws.Cell("A2").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
            ws.Cell("A2").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            foreach (var c in MeusDados)
            {
                myEmpresa = c.razaosocial.ToLower();
                ws.Cell("B2").Value = textInfo.ToTitleCase(myEmpresa);
                ws.Range("B2:C2").Row(1).Merge();
                ws.Cell("B3").Value = textInfo.ToTitleCase(("Rua: " + c.logradouro + ", " + c.numero).ToLower());
                ws.Range("B3:C3").Row(1).Merge();
                ws.Cell("B4").Value = textInfo.ToTitleCase(("Bairro: " + c.bairro + " CEP: " + c.cep).ToLower());
                ws.Range("B4:C4").Row(1).Merge();
                ws.Cell("B4").Value = textInfo.ToTitleCase((c.cidade + " - ").ToLower()) + c.uf + " - Brasil";
                ws.Range("B4:C4").Row(1).Merge();
            }
            foreach (var c in Fone)
            {
                ws.Cell("B5").Value = "Fone: " + textInfo.ToTitleCase(("(" + c.ddd + ") " + c.numerofone).ToLower());
                ws.Range("B5:C5").Row(1).Merge();
            }
            #endregion
            #region Pedidos apro e canc
            // The table starts at row 9, leaving rows 7 and 8 blank below the header block.
            row = 9;
            ws.Cell("A" + row.ToString()).Value = "Dia";
            ws.Cell("B" + row.ToString()).Value = "Valor (R$)";
            ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Font.Bold = true;
            ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);

            ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Border.TopBorder = XLBorderStyleValues.Medium;
            ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Border.TopBorderColor = XLColor.Black;
            ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
            ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Border.BottomBorderColor = XLColor.Black;

            // The left border runs through column C, which closes the right edge of the two-column
            // table.
            ws.Range("A" + row.ToString() + ":" + "C" + row.ToString()).Style.Border.LeftBorder = XLBorderStyleValues.Medium;
            ws.Range("A" + row.ToString() + ":" + "C" + row.ToString()).Style.Border.LeftBorderColor = XLColor.Black;

            ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Fill.BackgroundColor = XLColor.FromArgb(0x4F6228);
            row += 1;

            foreach (var item in sFinac.ListGroupDiario)
            {
                ws.Cell("A" + row.ToString()).Value = "'" + item.dia;
                ws.Cell("A" + row.ToString()).Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                ws.Cell("B" + row.ToString()).Value = item.total;
                ws.Cell("B" + row.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";

                ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Border.TopBorder = XLBorderStyleValues.Medium;
                ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Border.TopBorderColor = XLColor.Black;
                ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Border.BottomBorder = XLBorderStyleValues.Medium;
                ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Border.BottomBorderColor = XLColor.Black;

                ws.Range("A" + row.ToString() + ":" + "C" + row.ToString()).Style.Border.LeftBorder = XLBorderStyleValues.Medium;
                ws.Range("A" + row.ToString() + ":" + "C" + row.ToString()).Style.Border.LeftBorderColor = XLColor.Black;

                // Rows are shaded by parity. The first data row is 10, which is even, so it gets
                // the light green fill. Row 11 is white, and so on.
                int Cor = row % 2 == 0 ? 1 : 0;
                ws.Range("A" + row.ToString() + ":" + "B" + row.ToString()).Style.Fill.BackgroundColor = Cor == 1 ? XLColor.FromArgb(0xC4D79B) : XLColor.FromArgb(0xFFFFFF);
                row += 1;
            }

            // One blank row separates the data from the total. For example, with three days the
            // data fills rows 10 to 12 and the total goes on row 14.
            row += 1;
            ws.Cell("A" + row.ToString()).Value = "Total:";
            ws.Cell("B" + row.ToString()).Value = Total;
            ws.Cell("B" + row.ToString()).Style.Font.Bold = true;
            ws.Cell("B" + row.ToString()).Style.NumberFormat.Format = "R$ #,##0.00";
            #endregion
            folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                var saveFileDialog1 = new SaveFileDialog()
                {
                    InitialDirectory = folder,
                    FileName = "Faturamento Diario " + Mes.ToString("00") + "-" + cbxAnos.Text + ".xlsx",
                    Filter = "Excel file (*.xlsx)|*.xlsx"
                };
                // Cancelling the dialog returns early, so the success message appears only after a
                // save.
                if (saveFileDialog1.ShowDialog() == true)
                {
                    workbook.SaveAs(saveFileDialog1.FileName);
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                // Matches the runtime's Portuguese message for a file locked by another process,
                // such as the sheet still being open in Excel, and shows a specific hint for that
                // case.
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                MessageBox.Show(ex.Message, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            MessageBox.Show("O Arquivo foi salvo na pasta especificada!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Esse gráfico mostra apenas os valores das vendas. Valores recebidos com pagamendo de crediário não é mostrado no grafico de Faturamento Diário.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Shows a breakdown by payment method for the clicked column. The point's Key is its index
        /// in the series, so the third column (Key 2) reads the third day string stored in the
        /// series' ToolTip array.
        /// </summary>
        private async void myBarraChart_DataClick(object sender, ChartPoint chartPoint)
        {
            try
            {
                int Index = chartPoint.Key;
                string dia = ((Array)chartPoint.SeriesView.ToolTip).GetValue(Index).ToString();
                int Mes = cbxMes.SelectedIndex + 1;
                int Ano = Aux.StringToInt(cbxAnos.SelectedItem.ToString());
                // Fills sFinac.ListFatDiarioDetalhe with one row per payment method for that day,
                // and the loop below reads it.
                await sFinac.SelectFaturamentoDiarioDetalhe(SharedVariables.apps.StrConn, dia, Mes.ToString(), Ano.ToString());

                System.Windows.Controls.ToolTip tooltip = new System.Windows.Controls.ToolTip();
                Grid myGrid = new Grid();
                ColumnDefinition gridCol1 = new ColumnDefinition();
                ColumnDefinition gridCol2 = new ColumnDefinition();
                ColumnDefinition gridCol3 = new ColumnDefinition();

                // The three columns are sized to the method names, a fixed 5-pixel gap, and the
                // values taking the remaining width.
                gridCol1.Width = new GridLength(1, GridUnitType.Auto);
                myGrid.ColumnDefinitions.Add(gridCol1);
                gridCol2.Width = new GridLength(5);
                myGrid.ColumnDefinitions.Add(gridCol2);
                gridCol3.Width = new GridLength(1, GridUnitType.Star);
                myGrid.ColumnDefinitions.Add(gridCol3);

                TextBlock mte = new TextBlock();
                TextBlock value = new TextBlock();
                mte.TextAlignment = System.Windows.TextAlignment.Right;
                // Names and values are built as parallel line-separated texts, so line n of each
                // column belongs to the same method.
                foreach (var c in sFinac.ListFatDiarioDetalhe)
                {
                    mte.Text += c.metodo + ":\r\n";
                    value.Text += string.Format("{0:C2}", c.total) + "\r\n";
                }
                Grid.SetColumn(mte, 0);
                Grid.SetColumn(value, 2);

                myGrid.Children.Add(mte);
                myGrid.Children.Add(value);
                tooltip.Content = myGrid;
                myBarraChart.ToolTip = tooltip;
                // Once opened, the tooltip closes itself after 5 seconds and drops its content.
                // The next click builds a new one.
                tooltip.Opened += async (o, args) =>
                {
                    System.Windows.Controls.ToolTip s = o as System.Windows.Controls.ToolTip;
                    await Task.Delay(5000);
                    s.IsOpen = false;
                    tooltip.Content = null;

                };

                tooltip.IsOpen = true;
            }
            catch (Exception ex)
            { }
        }
    }
}
