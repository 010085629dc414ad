/*
 * Shows a pie chart of account totals for a chosen month, year and type (pay or receive), and
 * exports the same accounts with their detail rows to an .xlsx sheet. On open, Inicializa fills
 * the year combo, selects the current year and month and draws the chart. Every combo close and
 * the OK button go through Buscar, which rebuilds the month number and the type prefix and calls
 * showColumnChart. showColumnChart refills gf.ListContaContabil. btnExportar_Click then reuses
 * that list for its account headings and grand total, so the export follows the last chart load.
 * At every call site the type code is the first three letters of cbxTipo's text, uppercased.
 */
using ClosedXML.Excel;
using EvreVik.Selects;
using EvreVik.ViewModel;
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace EvreVik.Graficos
{
    /// <summary>
    /// Interaction logic for graficContasContabeis.xaml
    /// </summary>
    public partial class graficContasContabeis : Window
    {
        App app = Application.Current as App;
        global::ViewModel.classFoto AuxFoto = new global::ViewModel.classFoto();
        Selects.SelectFone s_Fone = new Selects.SelectFone();
        Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
        /// <summary>
        /// Shared query object whose ListContaContabil holds the totals from the last chart load;
        /// both the chart and the export read it.
        /// </summary>
        Selects.SelectFinanceiro gf = new Selects.SelectFinanceiro();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        Selects.SelectCongGeraisLogo sGerais = new Selects.SelectCongGeraisLogo();
        /// <summary>
        /// Captured when the window is built; the export uses its TextInfo for title casing.
        /// </summary>
        CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;

        public graficContasContabeis()
        {
            InitializeComponent();
            // Inicializa is async void, so the constructor returns before the year list arrives
            // and the chart is drawn later.
            Inicializa();
        }

        async void Inicializa()
        {
            DateTime dataAtual = DateTime.Now;
            string Ano = dataAtual.Year.ToString();
            // Until this assignment completes, Buscar sees a null ItemsSource and does nothing, so
            // early combo events are ignored.
            cbxAnos.ItemsSource = await gf.SelectAnoVencDuplicatas(SharedVariables.apps.StrConn);
            if (cbxAnos.ItemsSource != null)
            {
                // The year is selected as a string; if the list holds no equal item, Text stays
                // empty and no chart is drawn.
                cbxAnos.SelectedItem = Ano;
                if (!cbxAnos.Text.Equals(""))
                {
                    // Mês de agora
                    cbxMes.SelectedIndex = (dataAtual.Date.Month - 1);
                    dataAtual = DateTime.Now;
                    dataAtual = dataAtual.Date;
                    string Mes = dataAtual.Month.ToString();
                    txtTitulo.Text = cbxTipo.Text.Trim();
                    txtTipoPg.Text = "Pagar";
                    dataAtual = DateTime.Now;
                    dataAtual = dataAtual.Date;
                    // Uses the current year directly rather than cbxAnos.Text; Substring throws if
                    // cbxTipo's text has fewer than three characters.
                    showColumnChart(Mes, dataAtual.Year.ToString(), cbxTipo.Text.Substring(0, 3).ToUpper());
                }
            }
        }

        /// <summary>
        /// Returns at once on an empty year, shows the waiting grid while the query runs, then
        /// rebuilds the slices. Being async void, its exceptions after the await do not reach the
        /// caller's try/catch.
        /// </summary>
        async void showColumnChart(string Mes, string Ano, string Tipo)
        {
            if (Ano.Equals("")) return;
            gridAguarda.Visibility = Visibility.Visible;
            await gf.ContasContabil(SharedVariables.apps.StrConn, Mes, Ano, Tipo);
            gridAguarda.Visibility = Visibility.Collapsed;
            // The label sums every account returned, including those beyond the slice limit.
            txtValor.Text = string.Format("{0:C2}", gf.ListContaContabil.Sum(x => x.valor));
            SeriesCollection ChartSeries = new SeriesCollection();

            // Participation is each slice's share of the drawn slices only; 250 out of 1000 shows
            // as the currency value followed by "(25%)" in the current culture's format.
            Func<ChartPoint, string> labelPoint = chartPoint =>
                string.Format("{0:C2} ({1:P})", chartPoint.Y, chartPoint.Participation);

            int i = 0;
            foreach (ClassContasContabil item in gf.ListContaContabil)
            {
                i++;
                // i starts counting at 1, so with edtQtd.Value = 5 the first five accounts become
                // slices and the loop breaks on the sixth; list order decides which accounts
                // appear.
                if (i <= edtQtd.Value)
                {
                    ChartSeries.Add(
                        new PieSeries
                        {
                            ToolTip = item.descricao,
                            DataLabels = true,
                            Title = item.descricao_valor,
                            Values = new ChartValues<decimal> { item.valor },
                            LabelPoint = labelPoint
                        });
                }
                else { break; }
            }
            // The old slices are cleared only after the new set is built, then copied in one by
            // one.
            myPieChart.Series.Clear();
            foreach (PieSeries ps in ChartSeries)
            {
                myPieChart.Series.Add(ps);
            }
        }

        private void cbxTipo_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                // Index 0 means payables; any other index, including -1, is treated as
                // receivables.
                if (cbxTipo.SelectedIndex == 0)
                {
                    txtTipoPg.Text = "Pagar";
                    txtTitulo.Text = "Pagamentos";
                }
                else
                {
                    txtTipoPg.Text = "Receber";
                    txtTitulo.Text = "Recebimentos";
                }
                // Any exception thrown synchronously here, such as from the Substring in Buscar,
                // is discarded by the empty catch.
                Buscar();

            }
            catch (Exception)
            {
            }

        }

        private void cbxMes_DropDownClosed(object sender, EventArgs e)
        {
            Buscar();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Buscar();
        }

        private void cbxAnos_DropDownClosed(object sender, EventArgs e)
        {
            Buscar();
        }

        /// <summary>
        /// Shared path for all filter changes: defaults the month to the current one when none is
        /// chosen, then redraws only if the year list is loaded and a year is shown.
        /// </summary>
        void Buscar()
        {
            if (cbxMes.SelectedIndex == -1) cbxMes.SelectedIndex = DateTime.Now.Month - 1;
            // Converts the zero-based index back to a month number, e.g. index 11 gives "12".
            string Mes = (cbxMes.SelectedIndex + 1).ToString();
            if (cbxAnos.ItemsSource != null)
            {
                if (!cbxAnos.Text.Equals(""))
                    showColumnChart(Mes, cbxAnos.Text, cbxTipo.Text.Substring(0, 3).ToUpper());
            }
        }



        private async void btnAtulizar_Click(object sender, RoutedEventArgs e)
        {
            // The year text is read before ItemsSource is replaced, so it can be put back after
            // the reload.
            string AnoCorrente = cbxAnos.Text;
            if (cbxMes.SelectedIndex == -1) cbxMes.SelectedIndex = DateTime.Now.Month - 1;
            string Mes = (cbxMes.SelectedIndex + 1).ToString();

            cbxAnos.ItemsSource = await gf.SelectAnoVencDuplicatas(SharedVariables.apps.StrConn);
            // This check runs on the text left after the reload, so an emptied box skips both the
            // restore and the redraw.
            if (!cbxAnos.Text.Equals(""))
            {
                cbxAnos.Text = AnoCorrente;
                showColumnChart(Mes, cbxAnos.Text, cbxTipo.Text.Substring(0, 3).ToUpper());
            }
        }

        private void cbxTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Resets PushOut on every slice first, so that only the clicked slice stands out by 8.
        /// </summary>
        private void Chart_OnDataClick(object sender, ChartPoint chartpoint)
        {
            var chart = (LiveCharts.Wpf.PieChart)chartpoint.ChartView;

            //clear selected slice.
            foreach (PieSeries series in chart.Series)
                series.PushOut = 0;

            var selectedSeries = (PieSeries)chartpoint.SeriesView;
            selectedSeries.PushOut = 8;
        }

        /// <summary>
        /// Builds the worksheet in memory. It places the logo, company header, title, then one
        /// block per account from gf.ListContaContabil, and writes the file only if the user
        /// confirms the save dialog.
        /// </summary>
        private async void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            XLWorkbook workbook = new XLWorkbook();
            workbook.AddWorksheet(cbxTipo.Text); //Cria a Pasta
            IXLWorksheet ws = workbook.Worksheet(cbxTipo.Text);
            int row = 2;
            int Cor = 0;
            string Mes = (cbxMes.SelectedIndex + 1).ToString();
            string myEmpresa = "";
            TextInfo textInfo = cultureInfo.TextInfo;

            Selects.SelectContasContabilDetalhe sDetalhe = new Selects.SelectContasContabilDetalhe();
            // Detail rows are loaded with the current month, year and type, and are matched to
            // accounts below by description.
            await sDetalhe
                .BuscaContasContabilDetalhe(SharedVariables.apps.StrConn,
                Mes, cbxAnos.Text,
                cbxTipo.Text.Substring(0, 3).ToUpper());
            // Company data for the header cells; with several items, each one overwrites B1–B4, so
            // the last one remains.
            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            ObservableCollection<global::ViewModel.classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            ObservableCollection<global::ViewModel.classConfigGeral_Logo> Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);
            //----------------------------------------------------------------------------
            string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\Logo";
            // Each logo record is written under the base path; the file checked afterwards is that
            // base path plus ".jpg".
            foreach (global::ViewModel.classConfigGeral_Logo item in Logo)
            {
                AuxFoto.SalvaByteArrayFoto(myLogo, item.logo);
            }
            myLogo = myLogo + ".jpg";
            //---------- insere logo empresa
            if (File.Exists(myLogo)) // se existe o arquivo atualiza
            {
                string imagePath = myLogo;
                // The picture is anchored at A1 and fixed at 193×100; A1:A5 is merged below to
                // give it room.
                var image = ws.AddPicture(imagePath)
                    .MoveTo(ws.Cell("A1"))
                    .Scale(1, false);
                image.Width = 193;
                image.Height = 100;
            }
            ws.Range("A1:A5").Merge();
            ws.Cell("A1").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            ws.Cell("A1").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            //------------- Insere Dados da Empresa
            foreach (classListClifor item in MeusDados)
            {
                myEmpresa = item.razaosocial.ToLower();
                // Lowercasing before ToTitleCase makes all-caps names change too, e.g. "EMPRESA
                // EXEMPLO" becomes "Empresa Exemplo".
                ws.Cell("B1").Value = textInfo.ToTitleCase(myEmpresa);
                ws.Range("B1:C1").Row(1).Merge();
                ws.Cell("B2").Value = textInfo.ToTitleCase("Rua: " + (item.logradouro + ", " + item.numero).ToLower());
                ws.Range("B2:C2").Row(1).Merge();
                ws.Cell("B3").Value = textInfo.ToTitleCase(
                    ("Bairro: " + item.bairro + " CEP: " + item.cep).ToLower());
                ws.Range("B3:C3").Row(1).Merge();
                // The state code is appended outside the title casing, so "SP" keeps its capitals.
                ws.Cell("B4").Value = textInfo.ToTitleCase(
                    (item.cidade + " - ").ToLower()) + item.uf + " - Brasil";
                ws.Range("B4:C4").Row(1).Merge();
            }
            //Fone
            foreach (global::ViewModel.classFone item in Fone)
            {
                // Each phone overwrites B5, so only the last one listed is shown.
                ws.Cell("B5").Value = "Fone: " + textInfo.ToTitleCase(
                    ("(" + item.ddd + ") " + item.numerofone).ToLower());
                ws.Range("B5:C5").Row(1).Merge();
            }
            //------------
            //Cabeçalho
            ws.Range("A7:C7").Row(1).Merge();
            ws.Cell("A7").Style.Font.Bold = true;
            ws.Cell("A7").Value = "Relatório Contas de Contábil (" + cbxTipo.Text + " Mês de " + cbxMes.Text + " - " + cbxAnos.Text + ")";
            ws.Cell("A7").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            //---------------
            // Segunda Linha Onde e Cliente ou Fornecedor
            row = 9;
            // The grand total comes from the chart totals, not from the detail rows.
            decimal Total = gf.ListContaContabil.Sum(x => x.valor);
            ws.Column("A").Width = 39.5;
            ws.Column("B").Width = 14;
            ws.Column("C").Width = 53;
            ws.Column("A").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            ws.Column("B").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            ws.Column("C").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

            try
            {
                // Each account block is a heading row, a column-header row, its detail rows, a
                // subtotal row and one blank row. For example, an account with three details
                // starting at row 9 uses rows 9–14, and the next block starts at row 16.
                foreach (ClassContasContabil item in gf.ListContaContabil)
                {
                    //------ Cabeçalho conta
                    ws.Range("A" + row.ToString() + ":B" + row.ToString()).Row(1).Merge();
                    ws.Cell("A" + row.ToString()).Value = item.descricao;
                    ws.Cell("A" + row.ToString()).Style.Font.Bold = true;
                    ws.Cell("A" + row.ToString()).Style.Fill.BackgroundColor = XLColor.FromArgb(0xD9D9D9);
                    ws.Cell("A" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

                    ws.Range("A" + row.ToString() + ":B" + row.ToString()).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                    ws.Range("A" + row.ToString() + ":B" + row.ToString()).Style.Border.TopBorderColor = XLColor.Black;

                    ws.Range("A" + row.ToString() + ":B" + row.ToString()).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    ws.Range("A" + row.ToString() + ":B" + row.ToString()).Style.Border.BottomBorderColor = XLColor.Black;

                    ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                    ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Border.LeftBorderColor = XLColor.Black;
                    //------- Linha tipo de cliente ou Fornecedor
                    row = row + 1;
                    // A "REC" prefix labels the first column Cliente; any other prefix labels it
                    // Fornecedor.
                    ws.Cell("A" + row.ToString()).Value = (cbxTipo.Text.Substring(0, 3).ToUpper().Equals("REC") ? "Cliente" : "Fornecedor"); ;
                    ws.Cell("B" + row.ToString()).Value = "R$ Valor";
                    ws.Cell("C" + row.ToString()).Value = "Observações";
                    ws.Cell("A" + row.ToString()).Style.Font.Bold = true;
                    ws.Cell("B" + row.ToString()).Style.Font.Bold = true;
                    ws.Cell("C" + row.ToString()).Style.Font.Bold = true;

                    ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                    ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Border.TopBorderColor = XLColor.Black;

                    ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Border.BottomBorderColor = XLColor.Black;

                    ws.Range("A" + row.ToString() + ":D" + row.ToString()).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                    ws.Range("A" + row.ToString() + ":D" + row.ToString()).Style.Border.LeftBorderColor = XLColor.Black;
                    ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Fill.BackgroundColor = XLColor.FromArgb(0xF2F2F2);
                    //---------------

                    //Fazendo a Lista de Contas Contabilizadas
                    //Montando o corpo dos dados
                    row = row + 1;
                    // Matching uses exact string equality on the description, so a detail whose
                    // desc_conta differs in case or spacing is left out.
                    foreach (ViewModel.ClassContasContabilDetalhe sdet in
                        sDetalhe.ListContaContabilDetalhe.Where(x => x.desc_conta.Equals(item.descricao)))
                    {
                        ws.Cell("A" + row.ToString()).Value = sdet.razaosocial;
                        ws.Cell("B" + row.ToString()).Value = string.Format("{0:C2}", sdet.vdup);
                        ws.Cell("C" + row.ToString()).Value = sdet.obs;
                        ws.Cell("C" + row.ToString()).Style.Alignment.WrapText = true;
                        // Even rows get the light-blue fill and odd rows white, e.g. row 11 is
                        // white and row 12 blue.
                        Cor = row % 2 != 0 ? 0 : 1;

                        ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Border.TopBorder = XLBorderStyleValues.Thin;
                        ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Border.TopBorderColor = XLColor.Black;

                        ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                        ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Border.BottomBorderColor = XLColor.Black;

                        ws.Range("A" + row.ToString() + ":D" + row.ToString()).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                        ws.Range("A" + row.ToString() + ":D" + row.ToString()).Style.Border.LeftBorderColor = XLColor.Black;
                        ws.Range("A" + row.ToString() + ":C" + row.ToString()).Style.Fill.BackgroundColor =
                            Cor == 1 ? XLColor.FromArgb(0xDCE6F1) : XLColor.FromArgb(0xFFFFFF);
                        row = row + 1;
                    }
                    // The subtotal is summed from the matched detail rows, not taken from
                    // item.valor, so it can differ from the value shown on the chart.
                    decimal ValorTotal = sDetalhe.ListContaContabilDetalhe.
                            Where(x => x.desc_conta.Equals(item.descricao)).Sum(x => x.vdup);
                    ws.Cell("A" + row.ToString()).Value = "Total: ";
                    ws.Cell("A" + row.ToString()).Style.Font.Bold = true;
                    ws.Cell("A" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                    ws.Cell("B" + row.ToString()).Style.Font.Bold = true;
                    ws.Cell("B" + row.ToString()).Value = string.Format("{0:C2}", ValorTotal);
                    // Skips one row, leaving a blank line between account blocks.
                    row = row + 2;
                }

                ws.Cell("A" + row.ToString()).Value = "Total Geral: ";
                ws.Cell("A" + row.ToString()).Style.Font.Bold = true;
                ws.Cell("A" + row.ToString()).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
                ws.Cell("B" + row.ToString()).Value = string.Format("{0:C2}", Total);
                ws.Cell("B" + row.ToString()).Style.Font.Bold = true;

                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                try
                {
                    // The dialog opens on the Desktop with the type text as the suggested file
                    // name.
                    var saveFileDialog = new SaveFileDialog
                    {
                        InitialDirectory = folder,
                        FileName = cbxTipo.Text + ".xlsx",
                        Filter = "Excel file (*.xlsx)|*.xlsx"
                    };

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        workbook.SaveAs(saveFileDialog.FileName);
                        MessageBox.Show("O Arquivo foi salvo!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    // Only a save failure whose text contains this Portuguese file-in-use phrase
                    // produces a message; other save errors pass silently.
                    if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                    {
                        MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Shows a fixed explanation that the charted values are projected payables and
        /// receivables.
        /// </summary>
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Este gráfico mostras os valores projetados do Conta a Pagar e Contas Receber. " +
                "Valores projetados são valores que se espera receber ou pagar em um determinado período porem não " +
                "é possível determinar se serão recebidos ou pagos neste período por isso é chamado de valores projetados",
                   "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
