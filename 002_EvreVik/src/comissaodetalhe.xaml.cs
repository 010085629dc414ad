/*
 * Shows one client's commission detail rows for a date range in a grid, and exports them to an
 * Excel workbook saved on the Desktop. The constructor keeps the dates as given and passes
 * dot-separated copies to Inicializa, which fills the grid through sDetalhe. Exportar does not
 * query the detail rows again: it reads ListComissaoDetalhe from that same sDetalhe instance. It
 * then fetches company, phone and logo data and builds the sheet: a header block, a column header
 * on row 10, one row per item from row 11, and a total below. The file is saved under a name built
 * from the representative and the period.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using System.Globalization;



namespace EvreVik
{
    /// <summary>
    /// Interaction logic for comissaodetalhe.xaml
    /// </summary>
    public partial class ComissaoDetalhe : System.Windows.Window
    {
        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Writes the logo bytes to disk so that Exportar can then look for the file and place the
        /// picture.
        /// </summary>
        global::ViewModel.classFoto AuxFoto = new global::ViewModel.classFoto();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        Selects.SelectComissaoDetalhe sDetalhe = new Selects.SelectComissaoDetalhe();
        Selects.SelectCongGeraisLogo sGerais = new Selects.SelectCongGeraisLogo();
        /// <summary>
        /// Taken from the thread culture when the window is created; its TextInfo does the title
        /// casing of the header text in Exportar.
        /// </summary>
        CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
        /// <summary>
        /// Dates as passed to the constructor, with slashes kept. Exportar parses DataInicio to
        /// derive the period, and uses both fields as the period when there are no detail rows.
        /// </summary>
        string DataInicio = "";
        string DataFim = "";

        public ComissaoDetalhe(int id_clifor, string data_ini, string data_fim)
        {
            InitializeComponent();
            DataInicio = data_ini;
            DataFim = data_fim;
            // Inicializa is async void and is not awaited, so the constructor returns before the
            // grid is filled.
            Inicializa(id_clifor, data_ini.Replace("/", "."), data_fim.Replace("/", "."));
        }


        public async void Inicializa(int id_clifor, string data_ini, string data_fim)
        {

            // The query gets the dot-separated dates, not the slash form held in DataInicio and
            // DataFim.
            GridComissaoDetalhe.ItemsSource = await sDetalhe.BuscaComissaoDetalhe(SharedVariables.apps.StrConn, id_clifor, data_ini, data_fim);

        }

        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            Exportar();
        }

        private async void Exportar()
        {
            string myEmpresa = "";
            string Repres = "";
            string PerInicio = DataInicio;
            string PerFim = DataFim;
            TextInfo textInfo = cultureInfo.TextInfo;
            Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
            Selects.SelectFone s_Fone = new Selects.SelectFone();

            // These lookups run one after another, and each result only fills header cells further
            // down.
            ObservableCollection<ViewModel.classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            ObservableCollection<global::ViewModel.classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            ObservableCollection<global::ViewModel.classConfigGeral_Logo> Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);

            // The path has no extension yet; ".jpg" is appended inside the try block before
            // checking that the file exists.
            string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ZALLENIX\Logo";

            foreach (var c in Logo)
            {
                AuxFoto.SalvaByteArrayFoto(myLogo, c.logo);
            }

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var workbook = new ClosedXML.Excel.XLWorkbook();
            workbook.AddWorksheet("Comissão");
            var ws = workbook.Worksheet("Comissão");


            try
            {
                // If no logo file is found, the picture step is skipped. A1:C5 is still merged as
                // the logo area.
                myLogo += ".jpg";
                if (File.Exists(myLogo))
                {
                    string imagePath = myLogo;    // Path of image including name of image.   
                    // The picture is placed at A1 and forced to a fixed 193 by 100 size, whatever
                    // the size of the source image.
                    var image = ws.AddPicture(imagePath).MoveTo(ws.Cell("A1")).Scale(1);
                    image.Width = 193;
                    image.Height = 100;
                }

                ws.Range("A1:C5").Merge();
                ws.Cell("A1").Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                ws.Cell("A1").Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;

                // Every company row writes the same cells D1 to D4, so with several rows only the
                // last one remains. Text is lower-cased before ToTitleCase because
                // TextInfo.ToTitleCase leaves words that are entirely upper case unchanged.
                foreach (ViewModel.classListClifor c in MeusDados)
                {
                    myEmpresa = c.razaosocial.ToLower();
                    ws.Cell("D1").Value = textInfo.ToTitleCase(myEmpresa);
                    ws.Range("D1:K1").Row(1).Merge();

                    ws.Cell("D2").Value = textInfo.ToTitleCase("Rua: " + (c.logradouro + ", " + c.numero).ToLower());
                    ws.Range("D2:K2").Row(1).Merge();

                    ws.Cell("D3").Value = textInfo.ToTitleCase(("Bairro: " + c.bairro + " CEP: " + c.cep).ToLower());
                    ws.Range("D3:K3").Row(1).Merge();

                    // uf is appended after the title-cased part, so it keeps its original case.
                    ws.Cell("D4").Value = textInfo.ToTitleCase((c.cidade + " - ").ToLower()) + c.uf + " - Brasil";
                    ws.Range("D4:K4").Row(1).Merge();

                }

                // As with the company rows, each phone overwrites D5, and only the last one is
                // kept.
                foreach (global::ViewModel.classFone c in Fone)
                {
                    ws.Cell("D5").Value = "Fone: " + textInfo.ToTitleCase(("(" + c.ddd + ") " + c.numerofone).ToLower());
                    ws.Range("D5:K5").Row(1).Merge();
                }

                // Only the first detail row is read, because the loop ends with break. It supplies
                // the representative name and the closing day. With an empty list nothing here
                // runs: Repres stays empty and PerInicio and PerFim keep the constructor dates.
                foreach (var c in sDetalhe.ListComissaoDetalhe)
                {
                    DateTime Ini = Aux.ConverterParaData(DataInicio);
                    DateTime Fim = Aux.ConverterParaData(DataFim);

                    int Ano = Ini.Year;
                    // The period is the month before the start date. A start in month 5 gives
                    // month 4 of the same year. A start in month 1 gives 0, which is turned into
                    // month 12 of the previous year.
                    int Mes = Ini.Month - 1;



                    if (Mes == 0)
                    {
                        Mes = 12;
                        Ano -= 1;
                    }
                    PerInicio = "01/" + Mes.ToString("00") + "/" + Ano.ToString();

                    // The period is kept in PerInicio and PerFim, so the fields keep the
                    // constructor's values, and these new values go into the file name below.
                    PerFim = c.repre_dia_fechamento.ToString("00") + "/" + Mes.ToString("00") + "/" + Ano.ToString();

                    // PerFim pairs the representative's closing day with that same month, so
                    // closing day 20 and month 4 give "20/04/" followed by the year.
                    ws.Cell("A7").Value = "Comissão do Periodo: " + PerInicio + " a " + PerFim;
                    ws.Range("A7:K7").Row(1).Merge();

                    Repres = c.nome_rep;
                    ws.Cell("A8").Value = "Representante: " + Repres;
                    ws.Range("A8:F8").Row(1).Merge();
                    break;
                }

                // Slashes and apostrophes are dropped, "&" becomes "E" and the period uses dots,
                // so the text can serve as the file name. For example, a name "A/B & C" gives "AB
                // E C". With no detail rows the name starts with " - ".
                Repres = Repres.Replace("/", "").Replace("'", "").Replace("&", "E") + " - " + PerInicio.Replace("/", ".") + " a " + PerFim.Replace("/", ".");

                #region "Formata Cabeçalho"

                ws.Cell("D1").Style.Font.Bold = true;
                ws.Cell("D2").Style.Font.Bold = true;
                ws.Cell("D3").Style.Font.Bold = true;
                ws.Cell("D4").Style.Font.Bold = true;
                ws.Cell("D5").Style.Font.Bold = true;
                ws.Cell("A7").Style.Font.Bold = true;
                ws.Cell("A8").Style.Font.Bold = true;

                #endregion

                #region "Monta Cabeçalho"
                // Columns A to E are merged for the client name, matching the merge done on every
                // item row.
                ws.Range("A10:E10").Row(1).Merge();
                ws.Cell("A10").Value = "Cliente";
                ws.Cell("F10").Value = "Nº Título";
                ws.Cell("G10").Value = "Nº NFe";
                ws.Cell("H10").Value = "DT Emissão NF";
                ws.Cell("I10").Value = "Total da NFe";
                ws.Cell("J10").Value = "R$ do Título";
                ws.Cell("K10").Value = "% Comissão";
                ws.Cell("L10").Value = "R$ Comissão";
                ws.Cell("M10").Value = "Vct. Título";
                ws.Cell("N10").Value = "Vct. Comissão";
                ws.Cell("O10").Value = "Pago";

                ws.Range("A10:O10").Style.Border.TopBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("A10:O10").Style.Border.TopBorderColor = ClosedXML.Excel.XLColor.Black;


                ws.Range("A10:O10").Style.Font.Bold = true;
                ws.Range("A10:O10").Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.FromArgb(183, 222, 232);
                #endregion

                // row always points at the next sheet row to write; items start right under the
                // header on row 10.
                int row = 11;

                #region "Monta Itens"
                foreach (var c in sDetalhe.ListComissaoDetalhe)
                {
                    int Cor = 0;
                    // Even rows are shaded light blue and odd rows stay white, so row 11 is white
                    // and row 12 is blue.
                    if (row % 2 == 0) Cor = 1;

                    ws.Range("A" + row.ToString() + ":E" + row.ToString()).Row(1).Merge();
                    ws.Cell("A" + row.ToString()).Value = c.dest_razao_social;
                    ws.Cell("F" + row.ToString()).Value = "'" + c.ndup_titulo;
                    ws.Cell("G" + row.ToString()).Value = c.num_nfe;
                    ws.Cell("H" + row.ToString()).Value = "'" + c.data_emissao.ToShortDateString();
                    // Column widths are set again on every pass; the value is the same each time.
                    ws.Column("H").Width = 15;
                    // Money values are formatted as text with the current culture's currency
                    // symbol and two decimals, so these cells hold strings rather than numbers.
                    ws.Cell("I" + row.ToString()).Value = string.Format("{0:C2}", c.tot_vnf);
                    ws.Column("I").Width = 12;
                    ws.Cell("J" + row.ToString()).Value = string.Format("{0:C2}", c.vlr_titulo);
                    ws.Column("J").Width = 12;
                    ws.Cell("K" + row.ToString()).Value = c.prc_comissao;
                    ws.Column("K").Width = 12;
                    ws.Cell("L" + row.ToString()).Value = string.Format("{0:C2}", c.vdup);
                    ws.Column("L").Width = 12;
                    ws.Cell("M" + row.ToString()).Value = "'" + c.vct_titulo.ToShortDateString();
                    ws.Column("M").Width = 12;
                    ws.Cell("N" + row.ToString()).Value = "'" + c.vct_comissao.ToShortDateString();
                    ws.Column("N").Width = 14;
                    ws.Cell("O" + row.ToString()).Value = (c.pago == true ? "SIM" : "NÃO");
                    ws.Column("O").Width = 10;

                    ws.Range("A" + row.ToString() + ":O" + row.ToString()).Style.Border.TopBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    ws.Range("A" + row.ToString() + ":O" + row.ToString()).Style.Border.TopBorderColor = ClosedXML.Excel.XLColor.Black;
                    ws.Range("A" + row.ToString() + ":O" + row.ToString()).Style.Border.BottomBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                    ws.Range("A" + row.ToString() + ":O" + row.ToString()).Style.Border.BottomBorderColor = ClosedXML.Excel.XLColor.Black;

                    ws.Range("A" + row.ToString() + ":O" + row.ToString()).Style.Fill.BackgroundColor = (Cor == 1 ? ClosedXML.Excel.XLColor.FromArgb(220, 230, 241) : ClosedXML.Excel.XLColor.FromArgb(255, 255, 255));

                    row++;
                }

                #endregion

                // Leaves one blank row between the last item and the total.
                row++;

                #region "Rodapé"
                ws.Cell("K" + row.ToString()).Value = "Total:";

                // The total is summed from the numeric vdup values, not read back from the text
                // cells; an empty list gives 0.
                ws.Cell("L" + row.ToString()).Value = string.Format("{0:C2}", sDetalhe.ListComissaoDetalhe.Sum(x => x.vdup));
                ws.Cell("L" + row.ToString()).Style.Font.Bold = true;
                ws.Range("K" + row.ToString() + ":L" + row.ToString()).Style.Fill.BackgroundColor = ClosedXML.Excel.XLColor.FromArgb(183, 222, 232);
                #endregion

                // Steps back to the last item row. With 3 items, rows 11 to 13 are written, row
                // ends at 14, becomes 15 for the total, and 13 here. With no items it ends at 10,
                // so the borders below cover only the header row.
                row -= 2;

                // Vertical lines run from the header to the last item row. A gets a left line and
                // F gets both left and right lines, which frames the merged client block; G to O
                // get right lines.
                ws.Range("A10:A" + row.ToString()).Style.Border.LeftBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("A10:A" + row.ToString()).Style.Border.LeftBorderColor = ClosedXML.Excel.XLColor.Black;
                ws.Range("F10:F" + row.ToString()).Style.Border.LeftBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("F10:F" + row.ToString()).Style.Border.LeftBorderColor = ClosedXML.Excel.XLColor.Black;


                ws.Range("F10:F" + row.ToString()).Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("F10:F" + row.ToString()).Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;
                ws.Range("G10:G" + row.ToString()).Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("G10:G" + row.ToString()).Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;
                ws.Range("H10:H" + row.ToString()).Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("H10:H" + row.ToString()).Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;

                ws.Range("I10:I" + row.ToString()).Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("I10:I" + row.ToString()).Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;

                ws.Range("J10:J" + row.ToString()).Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("J10:J" + row.ToString()).Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;
                ws.Range("K10:K" + row.ToString()).Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("K10:K" + row.ToString()).Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;
                ws.Range("L10:L" + row.ToString()).Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("L10:L" + row.ToString()).Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;
                ws.Range("M10:M" + row.ToString()).Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("M10:M" + row.ToString()).Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;
                ws.Range("N10:N" + row.ToString()).Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("N10:N" + row.ToString()).Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;
                ws.Range("O10:O" + row.ToString()).Style.Border.RightBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("O10:O" + row.ToString()).Style.Border.RightBorderColor = ClosedXML.Excel.XLColor.Black;

                ws.Range("A" + row.ToString() + ":I" + row.ToString()).Style.Border.BottomBorder = ClosedXML.Excel.XLBorderStyleValues.Thin;
                ws.Range("A" + row.ToString() + ":I" + row.ToString()).Style.Border.BottomBorderColor = ClosedXML.Excel.XLColor.Black;

                // Centers the commission percentage column for the item rows only, leaving the
                // header cell as it is.
                ws.Range("K11:K" + row.ToString()).Style.Alignment.SetHorizontal(ClosedXML.Excel.XLAlignmentHorizontalValues.Center);

            }
            catch (Exception de)
            {
                // Any failure while filling the sheet is shown, and the save below does not run.
                var ex = de.ToString();
                System.Windows.MessageBox.Show("Erro ao gerar o arquivo: " + de.Message, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // Saved to the Desktop folder, under the name prepared in Repres plus the .xlsx
                // extension.
                workbook.SaveAs(folder + @"\" + Repres + ".xlsx");
            }
            catch (Exception d)
            {
                var ex = d.ToString();
                // This matches the Portuguese text of the file-in-use error, so the hint appears
                // only when that message language is active. Other save errors show their message.
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    System.Windows.MessageBox.Show("O Arquivo está aberto feche para poder atualizar!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    System.Windows.MessageBox.Show("Erro ao salvar o arquivo: " + d.Message, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Returning here means the success message shows only after a save that did not
                // throw.
                return;

            }


            // Reached only when both the sheet build and the save finished without an exception.
            System.Windows.MessageBox.Show("O Arquivo foi salvo no Desktop", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);


        }

        private void CriaGradeTabela(string Celula)
        {
        }
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window without exporting.
            Close();
        }

        private void GridComissaoDetalhe_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Wheel events on the grid are handed to a shared helper, together with the grid
            // itself.
            global::ViewModel.mouse.PreviewMouseWheel(GridComissaoDetalhe, e);
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
        }

        private void GridComissaoDetalhe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
