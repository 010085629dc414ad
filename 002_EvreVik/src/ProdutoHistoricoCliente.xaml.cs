/*
 * Shows the products sold to one customer between two dates in a grid, shows the picture of the
 * selected product, and exports the list to an Excel workbook. The date pickers, the search box,
 * the search button and the customer picker all end in BuscaProdutos, which reads DataINI,
 * DataFIM, the search text and the customer id kept in txtCliente.Tag. Selecting a row stores its
 * product id and loads its photo. The context menu copies the current cell's text. Opening the
 * product form passes the id through SharedVariables.apps.id_produto, and the export reads
 * sProd.ListProdutoVendidos rather than the grid.
 */
using ClosedXML.Excel;
using EvreVik.Custom_Control;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ViewModel;

namespace EvreVik {
    /// <summary>
    /// Interação lógica para ProdutoHistoricoCliente.xaml
    /// </summary>
    public partial class ProdutoHistoricoCliente : Window {
        /// <summary>
        /// Loads product photos by id and writes the logo bytes to disk for the export.
        /// </summary>
        private global::ViewModel.classFoto auxFoto = new global::ViewModel.classFoto();
        private SelectFone s_Fone = new SelectFone();
        private App app = Application.Current as App;
        private SelectsClifor s_clifor = new SelectsClifor();
        private SelectCongGeraisLogo sGerais = new SelectCongGeraisLogo();

        private SelectProdutosVendidos sProd = new SelectProdutosVendidos();
        /// <summary>
        /// Product id of the selected row; CarregaFoto reads it, so it must be set before that
        /// call.
        /// </summary>
        private int Id_Produto = 0;

        /// <summary>
        /// Date bounds passed to the query as text; BuscaProdutos runs no query while either one is
        /// empty.
        /// </summary>
        private string DataINI = ""; private string DataFIM = "";
        /// <summary>
        /// Stays false until the constructor has set both dates, so a search fired before that
        /// point sends no query; nothing here sets it back to false.
        /// </summary>
        private bool PodeBuscar = false;

        public ProdutoHistoricoCliente() {
            InitializeComponent();
            txtCliente.Text = "";

            // The default range is the last 30 days, ending today.
            cbxDtInicial.SelectedDate = DateTime.Now.Date.AddDays(-30);
            cbxDatafinal.SelectedDate = DateTime.Now.Date;
            // Takes the first ten characters of the date's text and turns slashes into dots; this
            // gives the date alone only when the culture writes a ten-character date first, such
            // as a two-digit day and month with a four-digit year.
            DataINI = cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            DataFIM = cbxDatafinal.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            PodeBuscar = true;
            BuscaProdutos();
        }

        private void CarregaFoto() {

            // The new thread only posts the work to the dispatcher and then ends, so SelectFoto is
            // awaited and the image is set on the UI thread.
            new Thread(() => {
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () => {
                    LoaderImage2.Visibility = Visibility.Visible;

                    myFoto.Source = await auxFoto.SelectFoto(Id_Produto, SharedVariables.apps.StrConn);

                    // When no photo is found, the packaged placeholder image is shown instead.
                    if (myFoto.Source == null) {
                        myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                    }
                    LoaderImage2.Visibility = Visibility.Hidden;
                }));
            }).Start();
        }

        #region Buscar

        #region ProdutosBarras

        /// <summary>
        /// This is async void, so callers cannot await it. The loader is hidden at the end whether
        /// or not a query ran, and the grid keeps its old rows when the query is skipped.
        /// </summary>
        public async void BuscaProdutos() {
            if (!DataINI.Equals("") && !DataFIM.Equals("")) {
                GridLoader.Visibility = Visibility.Visible;
                if (PodeBuscar)
                    GridProduto.ItemsSource = await sProd.BuscaProdutosVendidosCliente(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(), txtCliente.Tag.ToString());
            }
            GridLoader.Visibility = Visibility.Hidden;
        }
        #endregion

        private void edtBusca_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Enter) {
                BuscaProdutos();
            }
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e) {
            BuscaProdutos();
        }

        private void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
            // A cleared picker leaves the previous DataINI in place and starts no search.
            if (!cbxDtInicial.SelectedDate.HasValue) return;
            DataINI = cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            BuscaProdutos();
        }

        private void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
            // A cleared picker leaves the previous DataFIM in place and starts no search.
            if (!cbxDatafinal.SelectedDate.HasValue) return;
            DataFIM = cbxDatafinal.SelectedDate.Value.AddDays(1).ToString().Substring(0, 10).Replace('/', '.');
            BuscaProdutos();
        }

        #region Imprimir
        /// <summary>
        /// Builds the workbook from the last loaded product list: the logo and company header in
        /// rows 1 to 5, the column titles in row 7, one row per product from row 8, then the sales
        /// total after a blank row. Nothing happens without an initial date.
        /// </summary>
        private async void btnExportar_Click(object sender, RoutedEventArgs e) {
            if (!cbxDtInicial.SelectedDate.HasValue) return;
            var culture = Thread.CurrentThread.CurrentCulture;

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            XLWorkbook workbook = new XLWorkbook();

            // The sheet is named after the initial date with slashes turned into dashes, because
            // Excel sheet names may not contain a slash; the same text is used to fetch the sheet
            // back.
            workbook.AddWorksheet(cbxDtInicial.SelectedDate.Value.ToShortDateString().Replace("/", "-"));

            var ws = workbook.Worksheet(cbxDtInicial.SelectedDate.Value.ToShortDateString().Replace("/", "-"));
            string myEmpresa = "";
            var textInfo = culture.TextInfo;
            // The company, phone and logo records are fetched before the try block, so a failure
            // in these calls does not reach the handler below.
            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            ObservableCollection<classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            ObservableCollection<classConfigGeral_Logo> Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);


            // Base path without an extension; each logo record is written under it, and the .jpg
            // form of the path is checked further down.
            string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\Logo";

            foreach (classConfigGeral_Logo item in Logo) {
                auxFoto.SalvaByteArrayFoto(myLogo, item.logo);
            }
            // The totals come from the same list the rows below are built from, so an empty list
            // gives zero.
            decimal TotVenda = sProd.ListProdutoVendidos.Sum(x => x.vtotal);
            decimal TotQdt = sProd.ListProdutoVendidos.Sum(x => x.qtd_vendida);
            try {
                myLogo += ".jpg";
                if (File.Exists(myLogo)) {
                    var imagePath = myLogo;
                    // The picture is anchored at A1 and resized to 193 by 100, inside the A1:A5
                    // block that is merged next.
                    var image = ws.AddPicture(imagePath).MoveTo(ws.Cell("A1")).Scale(1, false);
                    image.Width = 193;
                    image.Height = 100;
                }
                ws.Range("A1:A5").Merge();
                ws.Cell("A1").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                ws.Cell("A1").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

                // Each company record rewrites B1 to B4, so with several records only the last one
                // remains; the phone loop does the same with B5.
                foreach (classListClifor c in MeusDados) {
                    myEmpresa = c.razaosocial.ToLower();
                    ws.Cell("B1").Value = textInfo.ToTitleCase((myEmpresa));
                    ws.Range("B1:G1").Row(1).Merge();
                    ws.Cell("B2").Value = textInfo.ToTitleCase("Rua: " + (c.logradouro + ", " + c.numero).ToLower());
                    ws.Range("B2:G2").Row(1).Merge();
                    ws.Cell("B3").Value = (textInfo.ToTitleCase(("Bairro: " + c.bairro + " CEP: " + c.cep).ToLower()));
                    ws.Range("B3:G3").Row(1).Merge();
                    // The state code is appended after ToTitleCase, so it keeps its letters as
                    // stored.
                    ws.Cell("B4").Value = textInfo.ToTitleCase((c.cidade + " - ").ToLower()) + c.uf + " - Brasil";
                    ws.Range("B4:G4").Row(1).Merge();
                }
                foreach (classFone f in Fone) {
                    ws.Cell("B5").Value = ("Fone: " + textInfo.ToTitleCase(("(" + f.ddd + ") " + f.numerofone).ToLower()));
                    ws.Range("B5:G5").Row(1).Merge();
                }

                ws.Range("A1:D1").Style.Font.Bold = true;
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
                ws.Range("A7:H7").Style.Fill.BackgroundColor = XLColor.FromArgb(0xB7DEE8);

                ws.Column("A").Width = 28;
                ws.Column("B").Width = 46;
                ws.Column("C").Width = 13;
                ws.Column("D").Width = 8;
                ws.Column("E").Width = 15;
                ws.Column("F").Width = 13;
                ws.Column("G").Width = 16.8;
                ws.Column("H").Width = 15;

                // Data starts on row 8, below the titles in row 7.
                int row = 8;
                foreach (ClassProdutosVendidos i in sProd.ListProdutoVendidos) {
                    int Cor = 1;
                    // Odd rows get the light blue fill and even rows get white, so row 8 is white,
                    // row 9 is blue and row 10 is white.
                    if ((row % 2) == 0) Cor = 0;

                    ws.Cell("A" + row).Value = i.codigo;
                    ws.Cell("A" + row).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;

                    ws.Cell("B" + row).Value = i.descricao;
                    // Values are written as strings formatted with the current culture, N2 for
                    // quantities and C2 for money, so the cells hold text rather than numbers.
                    ws.Cell("C" + row).Value = string.Format("{0:N2}", i.qtd_vendida);
                    ws.Cell("D" + row).Value = i.unid_uso;
                    ws.Cell("E" + row).Value = string.Format("{0:C2}", i.valor_venda);
                    ws.Cell("F" + row).Value = string.Format("{0:C2}", i.vtotal);
                    ws.Cell("G" + row).Value = string.Format("{0:N2}", i.qtd_estq);
                    ws.Cell("H" + row).Value = string.Format("{0:N2}", i.qtd_compras);

                    ws.Range($"A{row}:H{row}").Style.Fill.BackgroundColor = Cor == 1 ? XLColor.FromArgb(0xDCE6F1) : XLColor.FromArgb(0xFFFFFF);

                    ws.Range($"A{row}:H{row}").Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    ws.Range("A10:A" + row).Style.Border.BottomBorderColor = XLColor.Black;
                    ws.Range($"A{row}:I{row}").Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                    ws.Range($"A{row}:I{row}").Style.Border.LeftBorderColor = XLColor.Black;

                    row++;
                }

                // Leaves one blank row before the total; with three products the data fills rows 8
                // to 10, row 11 stays empty and the total goes on row 12.
                row++;
                ws.Cell("A" + row).Value = ("Valor Total Vendido:");
                ws.Cell("B" + row).Value = string.Format("{0:C2}", TotVenda);
                ws.Cell("B" + row).Style.Font.Bold = true;
                row++;

                var dialog = new SaveFileDialog {
                    InitialDirectory = folder,
                    FileName = "Produtos Vendidos.xlsx",
                    Filter = "Excel file (*.xlsx)|*.xlsx"
                };
                // A cancelled dialog returns without saving and without the closing message.
                if (dialog.ShowDialog() == true) {
                    workbook.SaveAs(dialog.FileName);
                } else return;
            } catch (Exception ex) {
                // This matches the Portuguese text of the system message only. Any other
                // exception shows its own text. Both return before the closing message, as a
                // cancelled dialog does.
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo")) {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                MessageBox.Show(ex.Message, "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            MessageBox.Show("O Arquivo foi.", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion

        #endregion

        #region MyRegion
        /// <summary>
        /// Hides the whole menu when no row is selected; otherwise it titles the copy item after
        /// the current column's header. If there is no current column, the lookup throws and only
        /// the copy item is hidden.
        /// </summary>
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            ClassProdutosVendidos it = GridProduto.SelectedItem as ClassProdutosVendidos;
            if (it == null) gridMenu.Visibility = Visibility.Hidden;
            else {
                gridMenu.Visibility = Visibility.Visible;
                try {
                    mnCopiar.Visibility = Visibility.Visible;

                    string myProp = GridProduto.CurrentCell.Column.Header.ToString();

                    var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                    var textInfo = culture.TextInfo;

                    mnCopiar.Header = "Copiar " + textInfo.ToTitleCase(myProp) + "...";
                } catch (Exception) {
                    mnCopiar.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Hands the wheel event, together with the grid, to mouse.PreviewMouseWheel.
        /// </summary>
        private void GridProduto_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
            mouse.PreviewMouseWheel(GridProduto, e);
        }

        /// <summary>
        /// A cleared selection is ignored, so the last photo stays on screen.
        /// </summary>
        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ClassProdutosVendidos it = GridProduto.SelectedItem as ClassProdutosVendidos;
            if (it == null) return;
            Id_Produto = it.id_prod;
            CarregaFoto();
        }

        private void mnCopiar_Click(object sender, RoutedEventArgs e) {
            ClassProdutosVendidos it = GridProduto.SelectedItem as ClassProdutosVendidos;
            if (it == null) return;
            try {
                // Copies the displayed text of the current column's cell; if the cell content is
                // not a TextBlock or there is no current column, the exception is swallowed and
                // the clipboard is left as it was.
                string copyTxt = (GridProduto.CurrentCell.Column.GetCellContent(it) as TextBlock).Text;
                Clipboard.SetDataObject(copyTxt);
            } catch (Exception) {
            }
        }

        #endregion

        #region Cadastra produto
        /// <summary>
        /// The product form gets the id through the shared SharedVariables.apps.id_produto, not
        /// through a parameter.
        /// </summary>
        private void CadProduto_Click(object sender, RoutedEventArgs e) {
            ClassProdutosVendidos it = GridProduto.SelectedItem as ClassProdutosVendidos;
            if (it == null) return;
            SharedVariables.apps.id_produto = it.id_prod;
            AbreCadastro();
        }
        #endregion

        #region Busca Cliente
        //Busca Cliente
        private void btnBuscaCliente_Click(object sender, RoutedEventArgs e) {
            // The picker is given this window's owner as its owner, not this window.
            BuscaClifor busca = new BuscaClifor {
                Owner = this.Owner
            };
            busca.ParametroInicial("C", "NFe", true);
            var result = busca.ShowDialog();

            if (result == true) {
                if (app.Clifor != null) {
                    // Each returned record sets the customer and starts a search, so with several
                    // records one search runs per record and the last one stays in the box.
                    foreach (classListClifor item in app.Clifor) {
                        txtCliente.Tag = item.id_clifor;
                        txtCliente.Text = item.razaosocial;
                        BuscaProdutos();
                    }
                }
            }
        }
        #endregion

        #region Abre Cadastro
        /// <summary>
        /// Opens the product form modally; after a confirmed close it reloads the photo for the id
        /// held in the shared variable at that moment.
        /// </summary>
        private void AbreCadastro() {
            cad_produto produto = new cad_produto {
                Owner = this.Owner
            };
            var result = produto.ShowDialog();

            if (result == true) {
                // Copied before the reset below, because the posted action runs only after this
                // handler returns and would otherwise read 0.
                int mySelected = SharedVariables.apps.id_produto;

                new Thread(() => {
                    Thread.CurrentThread.IsBackground = true;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () => {
                        LoaderImage2.Visibility = Visibility.Visible;

                        myFoto.Source = await auxFoto.SelectFoto(mySelected, SharedVariables.apps.StrConn);

                        if (myFoto.Source == null) {
                            myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        }

                        LoaderImage2.Visibility = Visibility.Hidden;

                    }));
                }).Start();

                // Reset in both branches so the shared id does not carry over to the next opening
                // of the form.
                SharedVariables.apps.id_produto = 0;
            } else {
                SharedVariables.apps.id_produto = 0;
            }
        }
        #endregion

    }
}
