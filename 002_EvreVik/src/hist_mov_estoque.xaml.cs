/*
 * Shows a stock movement history grid, filtered by a date range and the search box text, plus a
 * photo of the product on the selected row. The date strings DataINI and DataFIM are state shared
 * by the constructor, the date picker handlers and BuscaHistorico, which every search trigger
 * calls with product id 0. Selecting a row loads its photo. The context menu copies the current
 * cell's text, and another action opens the product form for the selected row, passing the id
 * through SharedVariables.apps.id_produto.
 */
using EvreVik.Selects;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para hist_mov_estoque.xaml
    /// </summary>
    public partial class hist_mov_estoque : Window
    {
        classFoto auxFoto = new classFoto();
        App app = Application.Current as App;
        SelectEstoque s_estoque = new SelectEstoque();
        /// <summary>
        /// Product id of the last selected row, read by CarregaFoto when it loads the photo.
        /// </summary>
        int Id_Produto = 0;
        private string DataINI = "";
        private string DataFIM = "";
        /// <summary>
        /// Stays false until the constructor has filled both date strings, so BuscaHistorico calls
        /// made before that only toggle the loader and run no query.
        /// </summary>
        private bool PodeBuscar = false;
        public hist_mov_estoque()
        {
            InitializeComponent();
            // The default range starts 30 days back and ends one day after today.
            cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-30);
            cbxDatafinal.SelectedDate = DateTime.Now.AddDays(1);
            // Takes the first ten characters of the date's text and swaps slashes for dots, so a
            // value printed as dd/MM/yyyy hh:mm:ss becomes dd.MM.yyyy.
            DataINI = cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            DataFIM = cbxDatafinal.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            PodeBuscar = true;
            BuscaHistorico(0);
        }

        private void CarregaFoto()
        {
            // The thread only posts the work back to the UI dispatcher, so the photo query and the
            // image update both run on the UI thread, where the controls may be touched.
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                {

                    LoaderImage2.Visibility = Visibility.Visible;

                    myFoto.Source = await auxFoto.SelectFoto(Id_Produto, SharedVariables.apps.StrConn);

                    // When no photo is found, the bundled placeholder image is shown instead.
                    if (myFoto.Source == null)
                    {
                        myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", System.UriKind.RelativeOrAbsolute));
                    }

                    LoaderImage2.Visibility = Visibility.Collapsed;
                }));
            }).Start();
        }

        public async void BuscaHistorico(int id_prod)
        {
            // An emptied date picker leaves its string empty, and then both bounds fall back to
            // the last 365 days up to today.
            if (DataINI.Equals("") || DataFIM.Equals(""))
            {
                DataINI = DateTime.Now.AddDays(-365).ToShortDateString().Replace("/", ".");
                DataFIM = DateTime.Now.ToShortDateString().Replace("/", ".");
            }

            GridLoader.Visibility = Visibility.Visible;

            if(PodeBuscar)
                GridHistorico.ItemsSource = await s_estoque.ListaHistoricoMovi(SharedVariables.apps.StrConn, id_prod, DataINI, DataFIM, edtBusca.Text.Trim());

            GridLoader.Visibility = Visibility.Collapsed;
        }

        private void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the picker gives an empty string, which makes BuscaHistorico use its
            // one-year fallback range.
            DataINI = cbxDtInicial.SelectedDate.HasValue ? cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.') : "";
            BuscaHistorico(0);
        }

        private void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // One day is added to the chosen end date, so the stored upper bound is the day after
            // the picked one.
            DataFIM = cbxDatafinal.SelectedDate.HasValue ? cbxDatafinal.SelectedDate.Value.AddDays(1).ToString().Substring(0, 10).Replace('/', '.') : "";
            BuscaHistorico(0);
        }

        private void GridHistorico_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridHistorico, e);
        }

        private void GridHistorico_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // make sure that we're on a row
            var ItemSelecionado = GridHistorico.SelectedItem as class_hist_mov_estoque;

            if (ItemSelecionado == null)
            {
                gridMenu.Visibility = Visibility.Collapsed;
            }
            else
            {
                gridMenu.Visibility = Visibility.Visible;
                try
                {
                    mnCopiar.Visibility = Visibility.Visible;
                    // When no cell is current, Column is null and this line throws; the catch then
                    // hides the copy item while the menu still opens.
                    string nomeColun = GridHistorico.CurrentCell.Column.Header.ToString();

                    var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                    var textInfo = cultureInfo.TextInfo;
                    // The header is title-cased in the current culture, so a header "valor total"
                    // gives the label "Copiar Valor Total...".
                    mnCopiar.Header = "Copiar " + textInfo.ToTitleCase(nomeColun) + "...";

                }
                catch (Exception ex)
                {
                    mnCopiar.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaHistorico(0);
        }

        private void GridHistorico_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ItemSelecionado = GridHistorico.SelectedItem as global::ViewModel.class_hist_mov_estoque;
            if (ItemSelecionado != null)
            {
                Id_Produto = ItemSelecionado.id_prod;
                CarregaFoto();
            }
        }

        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            var ItemSelecionado = GridHistorico.SelectedItem as global::ViewModel.class_hist_mov_estoque;

            if (ItemSelecionado == null || GridHistorico.CurrentCell.Column == null) return;

            // The column displayed first is never copied, and only cells whose content is a
            // TextBlock yield text.
            int Coluna = GridHistorico.CurrentCell.Column.DisplayIndex;
            if (Coluna == 0)
            {
                return;
            }
            else
            {
                var celula = GridHistorico.CurrentCell.Column.GetCellContent(ItemSelecionado) as TextBlock;
                if (celula == null) return;
                var dataCopy = celula.Text;

                try
                {
                    // A failure to reach the clipboard is swallowed, so the click ends quietly.
                    Clipboard.SetDataObject(dataCopy);
                }
                catch (Exception ex)
                {
                    
                }
                
            }
        }

        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            var ItemSelecionado = GridHistorico.SelectedItem as global::ViewModel.class_hist_mov_estoque;

            if (ItemSelecionado == null) return;

            // The product form receives the id through SharedVariables.apps.id_produto, which
            // AbreCadastro resets to 0 in both branches.
            SharedVariables.apps.id_produto = ItemSelecionado.id_prod;
            AbreCadastro();
        }

        private void AbreCadastro()
        {
            cad_produto wProdutos = new cad_produto();
            wProdutos.Owner = this.Owner;
            if (wProdutos.ShowDialog() == true)
            {
                // The id is copied to a local because the posted lambda runs after id_produto has
                // been reset to 0 below.
                int auxFotos = SharedVariables.apps.id_produto;

                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;

                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {

                        LoaderImage2.Visibility = Visibility.Visible;

                        myFoto.Source = await auxFoto.SelectFoto(auxFotos, SharedVariables.apps.StrConn);

                        if (myFoto.Source == null)
                        {
                            myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", System.UriKind.RelativeOrAbsolute));
                        }

                        LoaderImage2.Visibility = Visibility.Collapsed;
                    }));
                }).Start();
                SharedVariables.apps.id_produto = 0;
            }
            else
            {
                SharedVariables.apps.id_produto = 0;
            }
        }


        /// <summary>
        /// Pressing Enter in the search box runs the search with the typed text as its filter.
        /// </summary>
        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BuscaHistorico(0);
            }
        }
    }
}
