/*
 * A WPF window that lists sold products for a date range and search text, shows the photo of the
 * selected product, and exports the listed rows to an Excel workbook. The constructor sets both
 * date pickers to today, turns them into the DataINI/DataFIM strings, enables searching and runs
 * BuscaProdutos. Changing a date, pressing Enter in the search box or clicking the search button
 * all run BuscaProdutos again. Selecting a row stores its product id and loads that product's
 * photo. The row context menu copies the current cell or opens the product form, passing the id
 * through SharedVariables.apps.id_produto.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using ViewModel;

using System;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Data.SqlClient;
using ClosedXML.Excel;
using System.Globalization;
using Microsoft.Win32;

namespace EvreVik
{
    public partial class ProdutosVendidos : Window
    {
        classFoto auxFoto = new classFoto();
        SelectFone s_Fone = new SelectFone();
        SelectsClifor s_clifor = new SelectsClifor();
        SelectCongGeraisLogo sGerais = new SelectCongGeraisLogo();
        /// <summary>
        /// sProd serves both the grid query and the export, which reads its ListProdutoVendidos and
        /// totals its vtotal values.
        /// </summary>
        SelectProdutosVendidos sProd = new SelectProdutosVendidos();

        /// <summary>
        /// Product id of the last selected row. CarregaFoto reads it when the queued work runs, not
        /// when it is queued.
        /// </summary>
        int Id_Produto = 0;
        /// <summary>
        /// Date bounds as dot-separated strings. An empty one, from a cleared picker, makes
        /// BuscaProdutos skip the query.
        /// </summary>
        string DataINI = "";
        string DataFIM = "";
        /// <summary>
        /// Stays false until both date strings are built, so any BuscaProdutos call made while the
        /// constructor sets the pickers does not query.
        /// </summary>
        bool PodeBuscar = false;
        public ProdutosVendidos()
        {
            InitializeComponent();
            cbxDtInicial.SelectedDate = DateTime.Now.Date;
            cbxDatafinal.SelectedDate = DateTime.Now.Date;
            // Keeps the first ten characters of the date text and swaps slashes for dots, so a
            // value printed as dd/MM/yyyy hh:mm:ss becomes dd.MM.yyyy.
            DataINI = cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            DataFIM = cbxDatafinal.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            PodeBuscar = true;
            BuscaProdutos();
            
        }

        private void CarregaFoto()
        {
            // The thread only posts the work back to the UI dispatcher, so the photo query and the
            // control updates run on the UI thread.
            Thread oThread = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                {
                    LoaderImage2.Visibility = Visibility.Visible;
                    myFoto.Source = await auxFoto.SelectFoto(Id_Produto, SharedVariables.apps.StrConn);
                    // When the query yields no image, a packaged placeholder picture is shown
                    // instead.
                    if (myFoto.Source == null) { myFoto.Source = new BitmapImage(new System.Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute)); }
                    // The loader is hidden after the await, so it stays visible for the whole
                    // load.
                    LoaderImage2.Visibility = Visibility.Hidden;
                }
                ));
            });
            oThread.Start();
        }

        public async void BuscaProdutos()
        {
            // The query runs only when both date strings are set and PodeBuscar is true. The
            // loader is hidden at the end even when nothing was queried.
            if (!DataINI.Equals("") && !DataFIM.Equals(""))
            {
                GridLoader.Visibility = Visibility.Visible;
                // Passes the trimmed search text and replaces the grid's rows with the result.
                if (PodeBuscar)GridProduto.ItemsSource = await sProd.BuscaProdutosVendidosCliente(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(),"-1");
            }
            GridLoader.Visibility = Visibility.Hidden;
        }

        private void GridProduto_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridProduto, e);
        }

        private void GridProduto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ClassProdutosVendidos gridProd = GridProduto.SelectedItem as ClassProdutosVendidos;
            // Selection can change to nothing, for example after the rows are replaced, and then
            // no photo is loaded.
            if (gridProd == null) return;
            Id_Produto = gridProd.id_prod;
            CarregaFoto();
        }

        private void edtBusca_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                BuscaProdutos();
            }
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaProdutos();
        }

        private void cbxDtInicial_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A cleared picker gives an empty string, which makes BuscaProdutos skip the query but
            // still hide the loader.
            DataINI = cbxDtInicial.SelectedDate.HasValue ? cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.') : "";
            BuscaProdutos();
        }

        private void cbxDatafinal_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DataFIM = cbxDatafinal.SelectedDate.HasValue ? cbxDatafinal.SelectedDate.Value.ToString().Substring(0, 10).Replace('/', '.') : "";
            BuscaProdutos();

        }

        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            ClassProdutosVendidos gridProd = GridProduto.SelectedItem as ClassProdutosVendidos;
            if (gridProd == null) return;
            try
            {
                // Takes the text of the current cell in the selected row. If there is no current
                // cell or its content is not a TextBlock, the exception is swallowed and nothing
                // is copied.
                string conteudoCelula = (GridProduto.CurrentCell.Column.GetCellContent(gridProd) as TextBlock).Text;
                Clipboard.SetDataObject(conteudoCelula);
            }
            catch (Exception)
            {
            }
        }

        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            ClassProdutosVendidos gridProd = GridProduto.SelectedItem as ClassProdutosVendidos;
            if (gridProd == null) return;
            // The id goes through the shared variable because AbreCadastro uses it after the form
            // closes and then resets it to 0.
            SharedVariables.apps.id_produto = gridProd.id_prod;
            AbreCadastro();
        }

        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            ClassProdutosVendidos gridProd = GridProduto.SelectedItem as ClassProdutosVendidos;
            // With no selected row the whole menu is hidden. Otherwise the copy item is labelled
            // with the current column's header.
            if (gridProd == null)
            {
                gridMenu.Visibility = Visibility.Hidden;
            }
            else
            {
                gridMenu.Visibility = Visibility.Visible;
                try
                {
                    mnCopiar.Visibility = Visibility.Visible;
                    string cel = GridProduto.CurrentCell.Column.Header.ToString();
                    var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                    var textInfo = culture.TextInfo;
                    // ToTitleCase gives the header a capital first letter, for example "Copiar
                    // Descrição...".
                    mnCopiar.Header = "Copiar " + textInfo.ToTitleCase(cel) + "...";
                }
                catch (Exception)
                {
                    // No current cell makes the header lookup throw, and then only the copy item
                    // is hidden.
                    mnCopiar.Visibility = Visibility.Hidden;
                }
            }
        }

        private async void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            if (!cbxDtInicial.SelectedDate.HasValue) return;

            var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            XLWorkbook workbook = new XLWorkbook();
            // The sheet is named after the start date's short form with slashes turned into
            // dashes, because Excel does not allow '/' in sheet names.
            workbook.AddWorksheet(cbxDtInicial.SelectedDate.Value.ToShortDateString().Replace("/", "-"));
            var ws = workbook.Worksheet(cbxDtInicial.SelectedDate.Value.ToShortDateString().Replace("/", "-"));
            string myEmpresa = "";
            var textInfo = cultureInfo.TextInfo;

            // Company data, phones and the logo settings are fetched before the sheet is filled.
            var MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID","-1");
            var Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            var Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);
            string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Orbita_ERP\\Logo";

            // Each logo's bytes are written through SalvaByteArrayFoto to the same base path under
            // the user's documents folder.
            foreach (var l in Logo)
            {
                auxFoto.SalvaByteArrayFoto(myLogo, l.logo);
            }

            // Computed from the rows held in sProd. An empty list gives 0.
            Decimal TotVenda = sProd.ListProdutoVendidos.Sum(x => x.vtotal);
            try
            {
                myLogo = myLogo + ".jpg";
                // The check looks for the base path with ".jpg" appended. If no such file exists,
                // the sheet has no picture, but A1:A5 is still merged.
                if (File.Exists(myLogo))
                {
                    var imagePath = myLogo;
                    // Places the image at A1 and then fixes it at 193 by 100 pixels, which fits
                    // the merged A1:A5 block.
                    var image = ws.AddPicture(imagePath).MoveTo(ws.Cell("A1")).Scale(1.0, relativeToOriginal: false);
                    image.Width = 193;
                    image.Height = 100;
                }
                ws.Range("A1:A5").Merge();
                ws.Cell("A1").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                ws.Cell("A1").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                // Each record rewrites B1 to B4, so when there are several, the last record's
                // values remain.
                foreach (classListClifor m in MeusDados)
                {
                    // Text is lowercased before ToTitleCase because that method leaves all-capital
                    // words unchanged.
                    myEmpresa = m.razaosocial.ToLower();
                    ws.Cell("B1").Value = textInfo.ToTitleCase(myEmpresa);
                    ws.Range("B1:G1").Row(1).Merge();

                    ws.Cell("B2").Value = textInfo.ToTitleCase(("Rua: " + m.logradouro + ", " + m.numero).ToLower());
                    ws.Range("B2:G2").Row(1).Merge();

                    ws.Cell("B3").Value = textInfo.ToTitleCase(("Bairro: " + m.bairro + " CEP: " + m.cep).ToLower());
                    ws.Range("B3:G3").Row(1).Merge();
                    // The state code is appended outside the title-casing, so it keeps its
                    // original case.
                    ws.Cell("B4").Value = textInfo.ToTitleCase((m.cidade + " - ").ToLower()) + m.uf + " - Brasil";
                    ws.Range("B4:G4").Row(1).Merge();
                }

                //Pegar Fones
                foreach (var f in Fone)
                {
                    // As with the company rows, each phone overwrites B5, so the last one remains.
                    ws.Cell("B5").Value = "Fone: " + textInfo.ToTitleCase(("(" + f.ddd + ") " + f.numerofone).ToLower());
                    ws.Range("B5:G5").Row(1).Merge();

                }
                ws.Range("A1:D1").Style.Font.Bold = true;

                //Cabeçalho dos Produtos

                ws.Cell("A7").Value = "Código";
                ws.Cell("B7").Value = "Descrição";
                ws.Cell("C7").Value = "Qtd. Vendida";
                ws.Cell("D7").Value = "Unidade";
                ws.Cell("E7").Value = "Preço da Venda";
                ws.Cell("F7").Value = "Total Vendido";
                ws.Cell("G7").Value = "Qtd. Em Estoque";
                ws.Cell("H7").Value = "Qtd. Em Compras";

                ws.Range("A7:H7").Style.Border.TopBorder = XLBorderStyleValues.Thin;
                ws.Range("A7:H7").Style.Border.TopBorderColor = XLColor.Black;
                ws.Range("A7:H7").Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                ws.Range("A7:H7").Style.Border.BottomBorderColor = XLColor.Black;
                ws.Range("A7:I7").Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                ws.Range("A7:IE7").Style.Border.LeftBorderColor = XLColor.Black;
                ws.Range("A7:H7").Style.Font.Bold = true;
                ws.Range("A7:H7").Style.Fill.BackgroundColor = XLColor.FromArgb(183, 222, 232);

                ws.Column("A").Width = 28.00;
                ws.Column("B").Width = 46.00;
                ws.Column("C").Width = 13.00;
                ws.Column("D").Width = 8.00;
                ws.Column("E").Width = 15.00;
                ws.Column("F").Width = 13.00;
                ws.Column("G").Width = 16.80;
                ws.Column("H").Width = 15.00;



                // Products start on the row below the header in row 7.
                int row = 8;
                foreach (var itens in sProd.ListProdutoVendidos)
                {

                    int Cor = 1;
                    // Even rows are white and odd rows light blue: row 8 is white, row 9 blue, row
                    // 10 white.
                    if (row % 2 == 0) Cor = 0;
                    ws.Cell("A" + row).Value = itens.codigo;
                    ws.Cell("A" + row).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                    ws.Cell("B" + row).Value = itens.descricao;
                    // Quantities and money are written as text formatted with the current culture,
                    // N2 and C2, not as numeric cells.
                    ws.Cell("C" + row).Value = string.Format("{0:N2}", itens.qtd_vendida);
                    ws.Cell("D" + row).Value = itens.unid_uso;
                    ws.Cell("E" + row).Value = string.Format("{0:C2}", itens.valor_venda);
                    ws.Cell("F" + row).Value = string.Format("{0:C2}", itens.vtotal);
                    ws.Cell("G" + row).Value = string.Format("{0:N2}", itens.qtd_estq);
                    ws.Cell("H" + row).Value = string.Format("{0:N2}", itens.qtd_compras);

                    ws.Range("A" + row + ":" + "H" + row).Style.Fill.BackgroundColor = Cor == 1 ? XLColor.FromArgb(220, 230, 241) : XLColor.FromArgb(255, 255, 255);

                    ws.Range("A" + row + ":" + "H" + row).Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    ws.Range("A10:A" + row).Style.Border.BottomBorderColor = XLColor.Black;

                    ws.Range("A" + row + ":" + "I" + row).Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                    ws.Range("A" + row + ":" + "I" + row).Style.Border.LeftBorderColor = XLColor.Black;

                    row += 1;

                }
                // Leaves one empty row before the total. With three products in rows 8 to 10, row
                // reaches 11 after the loop and the total goes in row 12.
                row += 1;
                ws.Cell("A" + row).Value = "Valor Total Vendido:";
                ws.Cell("B" + row).Value = string.Format("{0:C2}", TotVenda);
                ws.Cell("B" + row).Style.Font.Bold = true;
                row += 1;

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = "Produtos Vendidos.xlsx";
                saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";

                // SaveAs is inside the try, so an error while writing, such as a file already
                // open, reaches the catch. Cancelling the dialog returns without any message.
                if (saveFileDialog.ShowDialog() == true)
                {
                    workbook.SaveAs(saveFileDialog.FileName);
                }
                else return;


            }


            catch (Exception Ex)
            {
                // An exception whose text contains this Portuguese file-in-use wording gets its
                // own message; any other shows its text. Both return before the closing message.
                if (Ex.ToString().Contains("porque ele está sendo usado por outro processo")) { MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "Orbita Info", MessageBoxButton.OK, MessageBoxImage.Information); return; }
                MessageBox.Show(Ex.Message, "Orbita Info", MessageBoxButton.OK, MessageBoxImage.Error); return;
            }
            // Shown only after a successful save, because the cancel path and both catch branches
            // return first.
            MessageBox.Show("O Arquivo foi.", "Orbita Info", MessageBoxButton.OK, MessageBoxImage.Information);






        }

        private void AbreCadastro()
        {
            // The form gets this window's owner, not this window, as its owner.
            cad_produto f = new cad_produto
            {
                Owner = this.Owner
            };
            if (f.ShowDialog() == true)
            {
                // The id is copied to a local before the queued work runs, because the shared
                // variable is reset to 0 right after the thread starts.
                int aux = SharedVariables.apps.id_produto;
                Thread oThread = new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;

                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {
                        LoaderImage2.Visibility = Visibility.Visible;
                        myFoto.Source = await auxFoto.SelectFoto(aux, SharedVariables.apps.StrConn);
                        if (myFoto.Source == null) { myFoto.Source = new BitmapImage(new System.Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute)); }
                        LoaderImage2.Visibility = Visibility.Hidden;
                    }
                    ));
                });
                oThread.Start();
                // The shared id is reset in both branches so the next opening of the form does not
                // reuse it.
                SharedVariables.apps.id_produto = 0;
            }
            else
            {
               
                SharedVariables.apps.id_produto = 0;
            }
        }
    }
}
