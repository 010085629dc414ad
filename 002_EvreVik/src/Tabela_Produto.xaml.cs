/*
 * Shows a searchable product grid and lets the user act on the selected row: photo, registration,
 * stock moves, purchase requests, labels, merging products, a separation list that can become an
 * NFC-e, and Excel export. The constructor runs Inicializa, which sets up the columns, reads the
 * inactive-product preference from SQLite and starts the first BuscaProduto. Callers can then use
 * the public methods to narrow the search or set the calling context. Most handlers read or change
 * the cached sProduto.ListProduto and the per-product marcado flag, and results go back through
 * app.Produto, SharedVariables.apps.id_produto and DialogResult.
 */
using EvreVik;
using ClosedXML.Excel;
using EvreVik.Enumeradores;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using EvreVik.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using Npgsql;
using ViewModel;
using EvreVik.Selects;
using Selects;
using System.Net.NetworkInformation;
using Microsoft.Data.Sqlite;
using Xceed.Wpf.Toolkit.Primitives;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for Tabela_Produto.xaml
    /// </summary>
    public partial class Tabela_Produto : Window
    {
        /// <summary>
        /// Cell style that centres the text and paints the cell pink when the bound
        /// IsMyValueNegative value is "True". It is built in Inicializa and reused when
        /// DefineTipoTelaChamada rebuilds the sale-price column, so it must exist before that
        /// rebuild runs.
        /// </summary>
        Style TextCenter;
        Style headerCenter;
        /// <summary>
        /// Null until the first item goes into the separation list. OK_QtdTabProduto and
        /// OK_QtdTabSeparacao create it when needed, and EscondeTabelaSeparacao swaps it for an
        /// empty collection instead of nulling it.
        /// </summary>
        ObservableCollection<ListaSeparacao> myListaSeparacao { get; set; }
        ClassUpdate up = new ClassUpdate();
        classFoto auxFoto = new classFoto();
        /// <summary>
        /// The running App instance, whose Produto collection carries the chosen products (one for
        /// a plain pick, several for a merge) back to the caller.
        /// </summary>
        App app = Application.Current as App;
        ClassUpdate Update = new ClassUpdate();
        EvreVik.Selects.SelectEstoque adj = new EvreVik.Selects.SelectEstoque();
        ConfigRegionais cr = new ConfigRegionais();
        SelectProduto sProduto = new SelectProduto();
        InsertEstoque inEstoque = new InsertEstoque();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        classSolicitarCompra sCompra = new classSolicitarCompra();
        SelectUnificarProduto unProd = new SelectUnificarProduto();
        /// <summary>
        /// Fixed pt-BR culture, used only to format prices as currency text in both Excel exports,
        /// whatever the machine culture is.
        /// </summary>
        CultureInfo cultura = new CultureInfo("pt-BR");

        /// <summary>
        /// Client/supplier id passed to ListaProduto in several modes. A value above zero also
        /// makes LoadingGridTabProduto show grid column 4.
        /// </summary>
        int id_clifor = 0;
        string Busca = "";
        /// <summary>
        /// Number of decimals in the currency columns. It starts at 2 and Inicializa overwrites it
        /// from shared settings before the formats are built, so 3 gives the format string "C3".
        /// </summary>
        int CasasDecimais = 2;
        /// <summary>
        /// Selects the last branch of BuscaProduto. "T" lists every product, "M" keeps only
        /// products with no structure and "E" uses the ESTRUTURA mode. Any other value changes
        /// nothing in the grid and only re-marks it.
        /// </summary>
        string BuscarSoMateriaPrima = "T";
        /// <summary>
        /// "S" lets inactive products into results. It is loaded from the ConfigGerais preferred
        /// row, flipped and saved by ItemMostrarProd_MouseLeftButtonUp, and forced to "N" by
        /// BuscaApenProdPDV.
        /// </summary>
        string MostrarProdInativo = "S";
        /// <summary>
        /// Only checked when inactive products are hidden. In that case "P" switches the default
        /// search to the DESC_PDV mode, or to BARRA when barcode search is on.
        /// </summary>
        string BuscaProdPDV = "T";
        /// <summary>
        /// Empty means the window was opened on its own. "CUPOM_FISCAL" and "ESTRUTURA" turn
        /// double-click into an OK click, and "CUPOM_FISCAL" also lets Esc and Ctrl+S close the
        /// window and sends OK to CriarUmaNFCe when the list has items.
        /// </summary>
        string TipoTelaChamada = "";
        /// <summary>
        /// Tells BtnOKSeparar_Click which grid the quantity dialog applies to. Callers set it
        /// before opening the dialog, and it is cleared after every OK, so the next OK does nothing
        /// unless a caller sets it again.
        /// </summary>
        string TabelaChamado = "TabProduto";
        bool ApenasServicos = false;
        /// <summary>
        /// When true, the separation quantity dialog replaces the item's quantity instead of adding
        /// to it. Every OK or cancel path sets it back to false.
        /// </summary>
        bool EditarQtd = false;
        /// <summary>
        /// When true, the "filter by" search and the PDV search use BARRA mode, whatever the filter
        /// label says.
        /// </summary>
        bool BuscaBarra = false;
        /// <summary>
        /// Asks ListaProduto for an unlimited result, but only in the "T"/"S" branch of
        /// BuscaProduto, which then clears it. The flag therefore lasts for exactly one search.
        /// </summary>
        bool SemLimiteNaPesquisa = false;
        public Tabela_Produto()
        {
            InitializeComponent();
            Inicializa();
        }
        private async void Inicializa()
        {
            int index = 0;
            // A side-menu width of 0 means closed. ButtonOpenMenu_Click switches it between 0 and
            // 300, and several handlers close it by setting 0.
            GridMenu.Width = 0;
            edtBusca.Width = 400;
            CasasDecimais = SharedVariables.apps.CasasDecimal;
            GridTabSeparacao.Visibility = Visibility.Hidden;
            SeparadorTabelas.Visibility = Visibility.Hidden;
            GridLancarSucata.Visibility = Visibility.Hidden;
            gridQtdCompra.Visibility = Visibility.Hidden;
            GridQtdSeparacao.Visibility = Visibility.Hidden;
            btnFecharTabelaSep.Visibility = Visibility.Hidden;
            GridQtdEntradaSaidaEstoque.Visibility = Visibility.Hidden;

            // Every code-built currency column shares this cell style and the centred header style
            // below it.
            TextCenter = new Style(typeof(DataGridCell));
            TextCenter.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            DataTrigger dataTrigger1 = new DataTrigger
            {
                Value = "True",
                Binding = new Binding("IsMyValueNegative") //De encontro com a propriedade do grid
            };
            dataTrigger1.Setters.Add(new Setter(Control.BackgroundProperty,
            new SolidColorBrush(Color.FromRgb(255, 183, 183))));
            TextCenter.Triggers.Add(dataTrigger1);

            headerCenter = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            headerCenter.Setters.Add(new Setter(Control.HorizontalAlignmentProperty, HorizontalAlignment.Center));

            // Swaps the XAML cost column for one built in code so the StringFormat can use the
            // configured decimals. The header text must exist in the XAML, because FindIndex
            // returns -1 otherwise and the indexer would throw.
            var textcolumn = new DataGridTextColumn() { Header = "Custo C/ Imposto" };
            var binding = new Binding("custo_com_imp") { StringFormat = "C" + CasasDecimais.ToString() };
            binding.ConverterCulture = System.Globalization.CultureInfo.CurrentCulture;
            textcolumn.Binding = binding;
            textcolumn.HeaderStyle = headerCenter;
            textcolumn.CellStyle = TextCenter;
            index = GridTabProduto.Columns.ToList().FindIndex(c => c.Header.Equals("Custo C/ Imposto"));
            GridTabProduto.Columns[index] = textcolumn;
            GridTabProduto.Columns[index].Width = new DataGridLength(.2, DataGridLengthUnitType.SizeToHeader);

            GridTabProduto.SelectionMode = DataGridSelectionMode.Single;

            // The setting comes from the local SQLite config, not the main database. If several
            // rows are marked preferencial='S', the last one read wins.
            using (var db = new SqliteConnection("Data Source=" + app.SqliteConx))
            {
                db.Open();

                String sql = "select * from ConfigGerais where preferencial='S';";
                using (var command = new SqliteCommand(sql, db))
                {
                    SqliteDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        MostrarProdInativo = reader["mostrar_produto_inativo"].ToString();
                    }
                }
                db.Close();
            }

            // When the business branch is "C", the two stock columns for the other warehouses are
            // hidden.
            if (SharedVariables.apps.RamoAtividade.Equals("C"))
            {
                index = 0;
                index = GridTabProduto.Columns.ToList().FindIndex(c => c.Header.Equals("Qtd. Est. PE"));
                GridTabProduto.Columns[index].Visibility = Visibility.Collapsed;

                index = GridTabProduto.Columns.ToList().FindIndex(c => c.Header.Equals("Qtd. Est. PA"));
                GridTabProduto.Columns[index].Visibility = Visibility.Collapsed;
            }

            // The sale-price column is rebuilt the same way as the cost column so it also follows
            // CasasDecimais, for example showing 12.5 as a currency value with two decimals in the
            // current culture.
            colValorVenda.Visibility = Visibility.Visible;
            textcolumn = new DataGridTextColumn() { Header = "Valor de Venda" };
            binding = new Binding("valor_venda") { StringFormat = "C" + CasasDecimais.ToString() };
            binding.ConverterCulture = System.Globalization.CultureInfo.CurrentCulture;
            textcolumn.Binding = binding;
            textcolumn.HeaderStyle = headerCenter;
            textcolumn.CellStyle = TextCenter;
            index = GridTabProduto.Columns.ToList().FindIndex(x => x.Header.Equals("Valor de Venda"));
            GridTabProduto.Columns[index] = textcolumn;
            GridTabProduto.Columns[index].Width = new DataGridLength(.2, DataGridLengthUnitType.SizeToHeader);

            // Inicializa is async void, so the constructor returns before this first search
            // finishes. A caller that configures the window right after construction may have its
            // own search overlap with this one.
            await BuscaProduto();
        }
        /// <summary>
        /// Stores the raw-material mode ("T", "M" or "E") that BuscaProduto reads, then searches
        /// again with it.
        /// </summary>
        public async void BuscaApenasMateriaPrima(string MatriaPrima)
        {
            BuscarSoMateriaPrima = MatriaPrima;
            await BuscaProduto();
        }
        /// <summary>
        /// Sets up point-of-sale searching: the PDV mode, barcode search on or off, and inactive
        /// products always hidden. The help button is removed after the search call.
        /// </summary>
        public async void BuscaApenProdPDV(string BuscaPDV, bool BuscaBarra)
        {
            BuscaProdPDV = BuscaPDV;
            this.BuscaBarra = BuscaBarra;
            MostrarProdInativo = "N";
            await BuscaProduto();
            btnAjuda.Visibility = Visibility.Collapsed;
        }
        private void mnFiltrarPorBarra_Click(object sender, RoutedEventArgs e)
        {
            gridFiltrar.Visibility = Visibility.Visible;
            chkFiltrarPor.Visibility = Visibility.Visible;
            chkFiltrarPor.Content = "Código de Barra";
            chkFiltrarPor.IsChecked = true;
            BuscaBarra = true;
        }
        private void mnFiltrarPorMarca_Click(object sender, RoutedEventArgs e)
        {
            gridFiltrar.Visibility = Visibility.Visible;
            chkFiltrarPor.Visibility = Visibility.Visible;
            chkFiltrarPor.Content = "Marca";
            chkFiltrarPor.IsChecked = true;
            BuscaBarra = false;
        }
        /// <summary>
        /// Besides switching to "Por Código" filtering, this adds the selected product's code to
        /// the search text. Codes build up separated by "|", so two clicks can give "A10|B20", and
        /// CODIGO mode receives that whole string.
        /// </summary>
        private void mnFiltrarPorCodigo_Click(object sender, RoutedEventArgs e)
        {
            gridFiltrar.Visibility = Visibility.Visible;
            chkFiltrarPor.Visibility = Visibility.Visible;
            chkFiltrarPor.Content = "Por Código";
            chkFiltrarPor.IsChecked = true;
            BuscaBarra = false;
            classProduto produto = (GridTabProduto.SelectedItem) as classProduto;
            // With no selected row the filter is still switched on, but no code is added.
            if (produto == null) return;
            if (string.IsNullOrEmpty(edtBusca.Text.Trim()))
                edtBusca.Text = produto.codigo;
            else
                edtBusca.Text += "|" + produto.codigo;
            return;
        }
        /// <summary>
        /// Turns on services-only mode for every later BuscaProduto. This first load uses the
        /// method's return value directly and does not re-mark the separation list.
        /// </summary>
        public async void ApenasServisos()
        {
            ApenasServicos = true;
            btnAjuda.Visibility = Visibility.Collapsed;
            GridTabProduto.ItemsSource = await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "SERV", id_clifor, false);
        }
        public void DefineTipoTelaChamada(string Tipo)
        {
            TipoTelaChamada = Tipo;
            btnAjuda.Visibility = Visibility.Collapsed;
            // For the coupon screen, the first column, the cost, the stock location and the code
            // width are adjusted so the sale price stays readable.
            if (TipoTelaChamada.Equals("CUPOM_FISCAL"))
            {
                GridTabProduto.Columns[0].Visibility = Visibility.Collapsed;
                int index = GridTabProduto.Columns.ToList().FindIndex(c => c.Header.Equals("Custo C/ Imposto"));
                GridTabProduto.Columns[index].Visibility = Visibility.Collapsed;
                index = GridTabProduto.Columns.ToList().FindIndex(c => c.Header.Equals("Código"));
                GridTabProduto.Columns[index].Width = DataGridLength.SizeToCells;
                index = GridTabProduto.Columns.ToList().FindIndex(c => c.Header.Equals("Local no Estoque"));
                GridTabProduto.Columns[index].Visibility = Visibility.Collapsed;

                // The sale-price column is rebuilt here only when colValorVenda is hidden. It uses
                // the TextCenter and headerCenter styles from Inicializa, so those must already
                // exist.
                if(colValorVenda.Visibility == Visibility.Hidden)
                {
                    var textcolumn = new DataGridTextColumn() { Header = "Valor de Venda" };
                    var binding = new Binding("valor_venda") { StringFormat = "C" + CasasDecimais.ToString() };
                    binding.ConverterCulture = System.Globalization.CultureInfo.CurrentCulture;
                    textcolumn.Binding = binding;
                    textcolumn.HeaderStyle = headerCenter;
                    textcolumn.CellStyle = TextCenter;
                    index = GridTabProduto.Columns.ToList().FindIndex(x => x.Header.Equals("Valor de Venda"));
                    GridTabProduto.Columns[index] = textcolumn;
                    GridTabProduto.Columns[index].Width = new DataGridLength(.2, DataGridLengthUnitType.SizeToHeader);
                }
            }
        }
        /// <summary>
        /// Stores the client/supplier id for later searches and reloads the grid in DESC mode with
        /// it.
        /// </summary>
        public async void PassaParamentros(int _id_clifor)
        {
            id_clifor = _id_clifor;
            GridTabProduto.ItemsSource = await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "DESC", id_clifor, false);
        }
        /// <summary>
        /// Writes the raw photo bytes of the selected product to a .jpg file. By default the file
        /// is named after the product code and saved to the desktop. Cancelling the dialog returns
        /// with no message, and any error is shown as its message text.
        /// </summary>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = prod.codigo + ".jpg";
                saveFileDialog.Filter = "Imagem file (*.jpg)|*.jpg";
                if (saveFileDialog.ShowDialog() == true)
                {
                    File.WriteAllBytes(saveFileDialog.FileName, await auxFoto.SelectByteFoto(prod.id_prod, SharedVariables.apps.StrConn));
                }
                else
                    return;
                MessageBox.Show("O Arquivo foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletes the stored photo only after the user confirms, then shows the built-in
        /// placeholder image in its place.
        /// </summary>
        private async void ApgFoto_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            try
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar está Foto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        await auxFoto.ExcluirtFoto(prod.id_prod, SharedVariables.apps.StrConn);
                        myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private async void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            GridMenu.Width = 0;
            await BuscaProduto();
        }
        /// <summary>
        /// Rebuilds the marcado flags from the separation list, but only while the separation grid
        /// is visible. Every cached product is cleared to "F", then each list item marks the first
        /// product with the same id as "T". Items.Refresh forces the rows to be recoloured.
        /// </summary>
        private void RemarcaTabela()
        {
            if (GridTabSeparacao.IsVisible)
            {
                if (myListaSeparacao != null)
                {
                    foreach (classProduto p in sProduto.ListProduto)
                        p.marcado = "F";

                    foreach (ListaSeparacao item in myListaSeparacao)
                    {
                        foreach (classProduto p in sProduto.ListProduto)
                        {
                            if (p.id_prod == item.id_prod)
                            {
                                p.marcado = "T";
                                break;
                            }
                        }
                    }
                }
                GridTabProduto.Items.Refresh();
            }
        }
        /// <summary>
        /// Sets the filter label text that BuscaProduto matches to the TUDO_ABAIXO_MINIMO mode,
        /// then searches.
        /// </summary>
        private async void mnTodoEstoqBaixo_Click(object sender, RoutedEventArgs e)
        {
            gridFiltrar.Visibility = Visibility.Visible;
            chkFiltrarPor.Visibility = Visibility.Visible;
            chkFiltrarPor.Content = "Tudo abaixo do mínimo";
            chkFiltrarPor.IsChecked = true;
            await BuscaProduto();
        }
        /// <summary>
        /// Picks a ListaProduto mode from the window state. The first match wins, in this order:
        /// "EF" tag, supplier filter, services, "filter by" check box, then BuscarSoMateriaPrima
        /// with MostrarProdInativo. The background thread only posts the work back to the UI
        /// dispatcher. The method therefore returns true before the grid is filled, and the lines
        /// after Start run first.
        /// </summary>
        public async Task<bool> BuscaProduto()
        {
            await Progress(true);
            AuxTelas.AllowUIToUpdate();

            new Thread(async () =>
            {
                Thread.CurrentThread.IsBackground = true;
                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                {
                    AuxTelas.AllowUIToUpdate();
                    // A window whose OK/Cancel tag is "EF" keeps the ItemsSource that its opener
                    // assigned and only hides the spinner.
                    if ("EF".Equals(GridOKCancel.Tag))
                    {
                        await Progress(false);
                        return;
                    }
                    if (gridFiltrosForn.IsVisible || chkProdForne.IsChecked == true)
                    {
                        // Supplier mode ignores id_clifor, always passes -1, and binds the cached
                        // ListProduto instead of the returned value.
                        await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "TODOS_FORNE", -1, false);
                        GridTabProduto.ItemsSource = sProduto.ListProduto;
                        await Progress(false);
                        return;
                    }
                    else
                    if (ApenasServicos || chkServico.IsChecked == true)
                    {
                        GridTabProduto.ItemsSource = await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "SERV", id_clifor, false);
                        RemarcaTabela();
                        await Progress(false);
                        return;
                    }
                    else if (chkFiltrarPor.IsChecked == true)
                    {
                        if (BuscaBarra)
                        {
                            GridTabProduto.ItemsSource = await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "BARRA", id_clifor, false);
                        }
                        else if (chkFiltrarPor.Content.ToString().ToLower().Contains("marca"))
                        {
                            GridTabProduto.ItemsSource = await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "MARCA", 0, false);
                        }
                        else if (chkFiltrarPor.Content.ToString().ToLower().Contains("abaixo do mínimo"))
                        {
                            GridTabProduto.ItemsSource = await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "TUDO_ABAIXO_MINIMO", 0, false);
                        }
                        else if (chkFiltrarPor.Content.ToString().ToLower().Equals("por código"))
                        {
                            GridTabProduto.ItemsSource = await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "CODIGO", 0, false);
                        }
                        RemarcaTabela();
                        await Progress(false);
                        return;
                    }
                    else if (BuscarSoMateriaPrima.Equals("T"))
                    {
                        if (MostrarProdInativo.Equals("S"))
                        {
                            GridTabProduto.ItemsSource = await sProduto.ListaProduto(SharedVariables.apps.StrConn,
                                edtBusca.Text, "DESC", id_clifor, SemLimiteNaPesquisa);
                            // The unlimited flag is cleared straight after use, so "all registered
                            // products" applies to one search only.
                            SemLimiteNaPesquisa = false;
                        }
                        else
                        {
                            if (BuscaProdPDV.Equals("P"))
                            {
                                string TipoBusca = "DESC_PDV";
                                if (BuscaBarra) TipoBusca = "BARRA";
                                GridTabProduto.ItemsSource = await sProduto.ListaProduto(SharedVariables.apps.StrConn,
                                    edtBusca.Text, TipoBusca, id_clifor, false);
                            }
                            else
                            {
                                await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "DESC", id_clifor, false);
                                // Filtering the cache with Where gives a lazy sequence over
                                // ListProduto. The grid re-evaluates it on each refresh, so later
                                // changes to the cache show up without a new query.
                                GridTabProduto.ItemsSource = sProduto.ListProduto.Where(x => x.situacao.Equals("A"));
                            }
                        }
                    }
                    else if (BuscarSoMateriaPrima.Equals("M")) //Buca apenas que não tem estrutura.
                    {
                        if (MostrarProdInativo.Equals("S"))
                        {
                            await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "DESC", id_clifor, false);
                            // Mode "M" lists only products that have no structure, plus a filter
                            // on situation "A" when inactive products are hidden.
                            GridTabProduto.ItemsSource = sProduto.ListProduto.Where(x => x.contem_estrutura == false);
                        }
                        else
                        {
                            await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "DESC", id_clifor, false);
                            GridTabProduto.ItemsSource = sProduto.ListProduto.Where(x => x.contem_estrutura == false && x.situacao.Equals("A"));
                        }
                    }
                    else if (BuscarSoMateriaPrima.Equals("E")) //Busca apenas que Tem estrutura.
                    {
                        if (MostrarProdInativo.Equals("S"))
                        {
                            // Mode "E" lets the ESTRUTURA query do the filtering, and the grid
                            // binds the whole cache when inactive products are allowed.
                            await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "ESTRUTURA", id_clifor, false);
                            GridTabProduto.ItemsSource = sProduto.ListProduto;
                        }
                        else
                        {
                            await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "ESTRUTURA", id_clifor, false);
                            GridTabProduto.ItemsSource = sProduto.ListProduto.Where(x => x.situacao.Equals("A"));
                        }
                        await Progress(false);
                    }
                    // Every branch that reaches the end re-marks the separation list, because a
                    // new query replaces the product objects that held the old marcado flags.
                    RemarcaTabela();
                    await Progress(false); ;
                }));
            }).Start();
            // This runs right after the thread starts, before the search itself runs. It hides the
            // mark column unless the separation list is shown, then puts the cursor back in the
            // search box with its text selected.
            if (!GridTabSeparacao.IsVisible) GridTabProduto.Columns[1].Visibility = Visibility.Collapsed;
            edtBusca.SelectAll();
            edtBusca.Focus();
            return true;
        }
        private void chkFiltrarPor_Unchecked(object sender, RoutedEventArgs e)
        {
            gridFiltrar.Visibility = Visibility.Collapsed;
            chkFiltrarPor.Visibility = Visibility.Collapsed;
            chkFiltrarPor.IsChecked = false;
            BuscaBarra = false;
            edtBusca.Text = "";
            // The label is unchanged at this point, so a "Por Código" filter that is turned off
            // runs a fresh search to drop the "|" list of codes. This call is not awaited.
            if(chkFiltrarPor.Content.Equals("Por Código"))
            {
                BuscaProduto();
            }
        }
        private void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
            gridFiltrar.Visibility = Visibility.Collapsed;
            chkColunaBusca.Visibility = Visibility.Collapsed;
            chkColunaBusca.IsChecked = false;
        }
        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
            }
        }
        /// <summary>
        /// Shows or hides the loading bar with a synchronous Send-priority Invoke from a pool
        /// thread, so the change is applied before the returned task completes. The result is
        /// always true.
        /// </summary>
        private async Task<bool> Progress(bool Visivel)
        {
            await Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                new Action(() =>
                {
                    if (Visivel)
                    {
                        CarregaProgresBar.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CarregaProgresBar.Visibility = Visibility.Hidden;
                    }
                }));
            });
            return true;
        }
        /// <summary>
        /// Colours each row as it is created. A marked ("T") product is green, an inactive ("I")
        /// product is grey, and any other product alternates yellow and cyan by its own index
        /// property, not the row position. For example, index 4 is yellow and index 5 is cyan.
        /// </summary>
        private void LoadingGridTabProduto(object sender, DataGridRowEventArgs e)
        {
            classProduto dr = e.Row.DataContext as classProduto;
            Brush backgroundBrush = e.Row.Background;
            int rowIndex = e.Row.GetIndex();
            if (dr != null)
            {
                if (dr.marcado.Equals("T"))
                {
                    e.Row.Background = new SolidColorBrush(Color.FromRgb(10, 192, 10));
                }
                else
                if (dr.situacao.Equals("I"))
                {
                    e.Row.Background = new SolidColorBrush(Color.FromRgb(192, 192, 192));
                }
                else
                {
                    if (dr.index % 2 == 0)
                    {
                        e.Row.Background = new SolidColorBrush(Color.FromRgb(251, 255, 177));
                    }
                    else
                    {
                        e.Row.Background = new SolidColorBrush(Color.FromRgb(208, 251, 255));
                    }
                }
            }
            // Column 4 is only revealed, never hidden again, once a client/supplier id above zero
            // has been set.
            if (id_clifor > 0)
            {
                GridTabProduto.Columns[4].Visibility = Visibility.Visible;
            }
        }
        private void GridTabProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridTabProduto, e);
        }
        /// <summary>
        /// Loads the selected product's photo on the UI dispatcher, with the loader icon shown
        /// meanwhile. When SelectFoto gives null, the placeholder image is used. The context menu
        /// is made visible even when nothing is selected.
        /// </summary>
        private async void GridTabProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            gridMenu.Visibility = Visibility.Visible;

            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;

            await System.Threading.Tasks.Task.Run(() =>
            {
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    Application.Current.Dispatcher.BeginInvoke(
                      DispatcherPriority.Normal, new Action(async () =>
                      {
                          LoaderImage.Visibility = Visibility.Visible;
                          myFoto.Source = await auxFoto.SelectFoto(prod.id_prod, SharedVariables.apps.StrConn);
                          if (myFoto.Source == null)
                          {
                              myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                          }
                          LoaderImage.Visibility = Visibility.Collapsed;
                      }));
                }).Start();
            });
        }
        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            SharedVariables.apps.id_produto = prod.id_prod;
            AbreCadastro();
        }
        /// <summary>
        /// Standalone, a double-click opens the product registration. In "ESTRUTURA" or
        /// "CUPOM_FISCAL" mode it acts like pressing OK. Any other calling mode ignores the
        /// double-click.
        /// </summary>
        private void GridTabProduto_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;

            if (string.IsNullOrEmpty(TipoTelaChamada))
            {
                SharedVariables.apps.id_produto = prod.id_prod;
                AbreCadastro();
            }
            else if (TipoTelaChamada.Equals("ESTRUTURA") || TipoTelaChamada.Equals("CUPOM_FISCAL"))
            {
                btnOk.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        /// <summary>
        /// Callers set SharedVariables.apps.id_produto, or NovoCadastro, before calling. When the
        /// registration window reports success, the photo is reloaded for that id, the grid is
        /// reloaded in DESC mode with active products only, and the edited product is reselected.
        /// An inactive product is therefore not found and not reselected.
        /// </summary>
        private async void AbreCadastro()
        {
            try
            {
                cad_produto Cad_Produto = new cad_produto();
                Cad_Produto.Owner = Owner;

                bool? result = Cad_Produto.ShowDialog();
                if (result == true)
                {
                    int id_prod = SharedVariables.apps.id_produto;
                    //Atualiza Foto PReview
                    new Thread(() =>
                    {
                        Thread.CurrentThread.IsBackground = true;
                        Application.Current.Dispatcher.BeginInvoke(
                          DispatcherPriority.Normal, new Action(async () =>
                          {
                              LoaderImage.Visibility = Visibility.Visible;
                              myFoto.Source = await auxFoto.SelectFoto(id_prod, SharedVariables.apps.StrConn);
                              if (myFoto.Source == null)
                              {
                                  myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                              }
                              LoaderImage.Visibility = Visibility.Collapsed;
                          }));
                    }).Start();

                    // This reload passes 0 instead of id_clifor, so any client/supplier context is
                    // ignored here.
                    await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, "DESC", 0, false);
                    GridTabProduto.ItemsSource = sProduto.ListProduto.Where(x => x.situacao.Equals("A"));

                    foreach (classProduto dr in GridTabProduto.ItemsSource)
                    {                        
                        if (dr.id_prod == SharedVariables.apps.id_produto)
                        {
                            GridTabProduto.SelectedItem = dr;
                            GridTabProduto.ScrollIntoView(dr);
                            GridTabProduto.Focus();
                            break;
                        }
                    }
                    // The shared id is reset on both outcomes, so the next window that reads it
                    // does not get a stale product.
                    SharedVariables.apps.id_produto = 0;
                }
                else
                {
                    SharedVariables.apps.id_produto = 0;
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.ToString());
            }
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // In coupon mode with a filled separation list, OK builds an NFC-e from the list.
            // Otherwise a selected product is required and is returned to the caller.
            if (TipoTelaChamada.Equals("CUPOM_FISCAL") && GridTabSeparacao.IsVisible && GridTabSeparacao.Items.Count > 0)
            {
                CriarUmaNFCe();
            }
            else
            {
                classProduto drv = GridTabProduto.SelectedItem as classProduto;
                if (drv == null)
                {
                    MessageBox.Show("Você deve selecionar um produto para poder continuar!", "SSL - Obrigatório",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                SelecionaProduto();
            }
        }
        /// <summary>
        /// Returns the selection as a fresh one-item app.Produto plus
        /// SharedVariables.apps.id_produto, then closes with DialogResult true. Exceptions are
        /// swallowed, including the one WPF throws when DialogResult is set on a window that was
        /// not opened with ShowDialog.
        /// </summary>
        private void SelecionaProduto()
        {
            try
            {
                app.Produto = new ObservableCollection<classProduto>();
                classProduto drv = GridTabProduto.SelectedItem as classProduto;

                if (drv == null) return;
                SharedVariables.apps.id_produto = drv.id_prod;
                app.Produto.Add(drv);
                DialogResult = true;
                Close();
            }
            catch (Exception) { }
        }
        private void NovoCadastro_Click(object sender, RoutedEventArgs e)
        {
            SharedVariables.apps.NovoCadastro = true;
            AbreCadastro();
        }
        private async void mnEstruProd_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;

            // Only the "F" edition with the Outros business type opens the structure editor. Every
            // other setup opens the cost-composition window, which needs its product id loaded
            // before it is shown.
            if (SharedVariables.apps.TipoVersao.Equals("F") && SharedVariables.apps.TipoComercio == (int)ClassEnum.tipo_comercio.Outros)
            {
                estrutura_produto windows = new estrutura_produto();
                windows.Owner = Owner;
                windows.AbriEstruturaPorOutraTela(prod.codigo + " - " + prod.descricao, prod.id_prod);
                bool? result = windows.ShowDialog();
                if (result == true)
                {
                }
            }
            else
            {
                ComposicaoCustoProduto windows = new ComposicaoCustoProduto();
                windows.Owner = Owner;
                await windows.AbriEstruturaPorOutraTela(prod.id_prod);
                bool? result = windows.ShowDialog();
                if (result == true)
                {
                }
            }
        }
        private void ButtonOpenMenu_Click(object sender, RoutedEventArgs e)
        {
            if (GridMenu.Width == 300)
            {
                GridMenu.Width = 0;
            }
            else
            {
                if (!GridMenu.IsVisible)
                    GridMenu.Visibility = Visibility.Visible;
                // The image tag mirrors the current inactive-product setting, so the menu can show
                // its state.
                imgMostrarProd.Tag = MostrarProdInativo;
                ListViewMenu.SelectedIndex = -1;
                GridMenu.Width = 300;
            }
        }
        /// <summary>
        /// Starts merge mode by showing the mark column and the OK/Cancel bar. The merge itself
        /// runs in btnOkUnifica_Click when the bar's Tag is "EI".
        /// </summary>
        private void ItemUnificar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GridMenu.Width = 0;
            GridTabProduto.Columns[1].Visibility = Visibility.Visible;
            MessageBox.Show("Marque na tabela os produtos que você deseja unificar.", "SSL Info",
               MessageBoxButton.OK, MessageBoxImage.Asterisk);
            GridOKCancel.Visibility = Visibility.Visible;
            btnAjuda.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Flips a product's mark only when the click started on an Image with a Tag, which is the
        /// mark column's icon. A click anywhere else in a row only closes the side menu. The visual
        /// tree is walked upward until a cell or column header is found.
        /// </summary>
        private void GridTabProduto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GridMenu.Width = 0;
            bool SelecionouCell = false;
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            //Procura em cada linha, você já é um célula ou ainda precisa achar? -Se for dataGridCellx é, senão vai em cada Parent até achar
            try
            {
                Image data = dep as Image;
                if (data != null)
                    if (data.Tag != null)
                        SelecionouCell = true;
            }
            catch (Exception)
            {
                return;
            }
            while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            //Verifica se não chegou em nada
            if (dep == null) return;

            if (dep is DataGridColumnHeader)
            {
                DataGridColumnHeader columnHeader = dep as DataGridColumnHeader;
                if ("?".Equals(columnHeader.Column?.Header))
                {

                }
            }

            // A marked row is flipped between "T" and "F", and Items.Refresh recolours it.
            if (dep is DataGridCell && SelecionouCell)
            {
                DataGridCell cell = dep as DataGridCell;
                classProduto drv = cell.DataContext as classProduto;
                string newStatu = "";

                if (drv.marcado.Equals("T"))
                    newStatu = "F";
                else
                    newStatu = "T";

                drv.marcado = newStatu;
                GridTabProduto.Items.Refresh();

                // While the separation list is open, marking a row adds it through SepararLista,
                // which may first ask for a quantity. Unmarking asks for confirmation. If the user
                // answers No, the list keeps the item and the row stays unmarked until the next
                // RemarcaTabela marks it again from the list.
                if (GridTabSeparacao.IsVisible)
                {
                    if (drv.marcado.Equals("T"))
                    {
                        TabelaChamado = "TabProduto";
                        SepararLista();
                    }
                    else
                    {
                        bool Removeu = false;
                        ListaSeparacao myList = null;
                        MessageBoxResult result = MessageBox.Show("Deseja remover esse item da lista de separação?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        switch (result)
                        {
                            case MessageBoxResult.Yes:
                                Removeu = true;
                                // If the list somehow held the id twice, only the last match would
                                // be removed.
                                foreach (ListaSeparacao item in myListaSeparacao.Where(x => x.id_prod == drv.id_prod))
                                {
                                    myList = item;
                                }
                                break;
                            case MessageBoxResult.No:
                                break;
                        }
                        if (Removeu)
                        {
                            myListaSeparacao.Remove(myList);
                            GridTabSeparacao.Items.Refresh();
                        }
                    }
                }
            }
        }
        private async void btnOkUnifica_Click(object sender, RoutedEventArgs e)
        {
            // In the "EI" merge step, all marked products are copied into app.Produto and shown in
            // a second instance of this window with the "EF" tag, a fixed size and no search bar.
            // The user picks the product that survives there.
            if (GridOKCancel.Tag.Equals("EI"))
            {
                app.Produto = new ObservableCollection<classProduto>();
                foreach (classProduto prod in sProduto.ListProduto.Where(x => x.marcado.Equals("T")))
                {
                    app.Produto.Add(prod);
                }

                Tabela_Produto TabelaDeProduto = new Tabela_Produto();
                TabelaDeProduto.Owner = Owner;

                TabelaDeProduto.Width = 800;
                TabelaDeProduto.Height = 400;
                TabelaDeProduto.GridOKCancel.Visibility = Visibility.Visible;
                TabelaDeProduto.btnAjuda.Visibility = Visibility.Collapsed;
                TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
                TabelaDeProduto.GridOKCancel.Tag = "EF";
                TabelaDeProduto.gridPesquisar.Visibility = Visibility.Hidden;
                TabelaDeProduto.GridMessage.Visibility = Visibility.Visible;
                // The new window's constructor starts its own search, which leaves ItemsSource
                // alone once its Tag is "EF".
                await Task.Delay(1000);
                TabelaDeProduto.GridTabProduto.ItemsSource = app.Produto;
                bool? result = TabelaDeProduto.ShowDialog();
                if (result == true)
                {
                    if (SharedVariables.apps.id_produto > 0)
                    {
                        // The database merge gets the survivor id and the full marked set.
                        // Afterwards, every other merged product is removed from the local cache
                        // by reference, the grid is searched again and the survivor is reselected.
                        bool unificou = await unProd.UnificarProduto(SharedVariables.apps.StrConn, SharedVariables.apps.id_produto, app.Produto);

                        foreach (classProduto dr in app.Produto)
                        {
                            if (dr.id_prod != SharedVariables.apps.id_produto)
                            {
                                sProduto.ListProduto.Remove(dr);
                            }
                        }
                        GridOKCancel.Visibility = Visibility.Collapsed;
                        btnAjuda.Visibility = Visibility.Visible;
                        await BuscaProduto();
                        foreach (classProduto dr in GridTabProduto.ItemsSource)
                        {
                            if (dr.id_prod == SharedVariables.apps.id_produto)
                            {
                                GridTabProduto.SelectedItem = dr;
                                GridTabProduto.ScrollIntoView(dr);
                                GridTabProduto.Focus();
                                break;
                            }
                        }
                        if (unificou)
                            MessageBox.Show("Seus produtos foram unificados.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            else
            {
                // Any other Tag, including the "EF" popup, returns the selected product's id as
                // the chosen one and closes with DialogResult true.
                classProduto drv = GridTabProduto.SelectedItem as classProduto;
                if (drv == null) return;
                SharedVariables.apps.id_produto = drv.id_prod;
                DialogResult = true;
                Close();
            }
            GridTabProduto.Items.Refresh();
        }
        /// <summary>
        /// Leaves merge mode. It clears every mark, resets the shared id and app.Produto, and
        /// closes with false when this is the "EF" popup (the one showing GridMessage).
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            GridTabProduto.Columns[1].Visibility = Visibility.Collapsed;
            GridOKCancel.Visibility = Visibility.Collapsed;
            btnAjuda.Visibility = Visibility.Visible;
            foreach (classProduto prod in sProduto.ListProduto.Where(x => x.marcado.Equals("T")))
            {
                prod.marcado = "F";
            }
            SharedVariables.apps.id_produto = 0;
            app.Produto = new ObservableCollection<classProduto>();
            GridTabProduto.Items.Refresh();

            if (GridMessage.IsVisible)
                DialogResult = false;
        }
        /// <summary>
        /// Flips between showing and hiding inactive products and saves the choice in the preferred
        /// SQLite config row, so the next window opens with the same setting. Only the fixed values
        /// "S" and "N" are ever put into the SQL.
        /// </summary>
        private async void ItemMostrarProd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MostrarProdInativo.Equals("S"))
                MostrarProdInativo = "N";
            else
                MostrarProdInativo = "S";

            cr.Exec_SQLite("update ConfigGerais set mostrar_produto_inativo='" + MostrarProdInativo + "' where preferencial ='S'");
            imgMostrarProd.Tag = MostrarProdInativo;
            await BuscaProduto();
            GridTabProduto.Items.Refresh();
        }
        /// <summary>
        /// Clears the five report toggles before the report chooser is shown.
        /// </summary>
        private void ItemRelatEstoq_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GridMenu.Width = 0;
            tgTodosEmEstoque.trocaStatus(false);
            tgApenasMateriaprima.trocaStatus(false);
            tgContagemEstoque.trocaStatus(false);
            tgTodosCadastrado.trocaStatus(false);
            tgTodosCadastradoVenda.trocaStatus(false);
            gridEscolhaRelatorio.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Opens the stock-movement history for the last 365 days, with the code already in its
        /// search box. The history window's own search runs before the dialog is shown, and the UI
        /// thread pauses for one second before the fields are filled.
        /// </summary>
        private void MnHistoricoMov_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            SharedVariables.apps.id_produto = prod.id_prod;
            hist_mov_estoque hist = new hist_mov_estoque();
            hist.Owner = Owner;
            Thread.Sleep(1000);
            hist.cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-365);
            hist.cbxDatafinal.SelectedDate = DateTime.Now;
            hist.edtBusca.Text = prod.codigo;
            hist.BuscaHistorico(prod.id_prod);
            hist.ShowDialog();
        }
        /// <summary>
        /// Each switched-on toggle opens its report one after another, as modal dialogs, with
        /// TipoRelatorio set just before each one. The last two toggles share the same
        /// TipoRelatorio value but open different report windows.
        /// </summary>
        private void btnOkImp_Click(object sender, RoutedEventArgs e)
        {

            if (tgTodosEmEstoque.Toggled1 == true)
            {
                SharedVariables.apps.TipoRelatorio = "TodoEstoquePositivo";
                Relatorios.rlMainProdEstoqueCusto Rel = new Relatorios.rlMainProdEstoqueCusto();
                Rel.Owner = Owner;
                Rel.ShowDialog();
            }

            if (tgApenasMateriaprima.Toggled1 == true)
            {
                SharedVariables.apps.TipoRelatorio = "ApenasMateriaPrima";
                Relatorios.rlMainProdEstoqueCusto Rel = new Relatorios.rlMainProdEstoqueCusto();
                Rel.Owner = Owner;
                Rel.ShowDialog();
            }

            if (tgContagemEstoque.Toggled1 == true)
            {
                SharedVariables.apps.TipoRelatorio = "TodoEstoque";
                Relatorios.rlMainContagemEstoque Rel = new Relatorios.rlMainContagemEstoque();
                Rel.Owner = Owner;
                Rel.ShowDialog();
            }

            if (tgTodosCadastrado.Toggled1 == true)
            {
                SharedVariables.apps.TipoRelatorio = "TodosCadastrado";
                Relatorios.rlMainContagemEstoque Rel = new Relatorios.rlMainContagemEstoque();
                Rel.Owner = Owner;
                Rel.ShowDialog();
            }

            if (tgTodosCadastradoVenda.Toggled1 == true)
            {
                SharedVariables.apps.TipoRelatorio = "TodosCadastrado";
                Relatorios.rlMainProdEstoqueVenda Rel = new Relatorios.rlMainProdEstoqueVenda();
                Rel.Owner = Owner;
                Rel.ShowDialog();
            }
            // Only three of the five toggles are cleared here. ItemRelatEstoq_MouseLeftButtonUp
            // clears all five the next time the chooser opens.
            gridEscolhaRelatorio.Visibility = Visibility.Collapsed;
            tgTodosEmEstoque.trocaStatus(false);
            tgApenasMateriaprima.trocaStatus(false);
            tgContagemEstoque.trocaStatus(false);
        }
        private void btnCancelImp_Click(object sender, RoutedEventArgs e)
        {
            gridEscolhaRelatorio.Visibility = Visibility.Collapsed;
            tgTodosEmEstoque.trocaStatus(false);
            tgApenasMateriaprima.trocaStatus(false);
            tgContagemEstoque.trocaStatus(false);
        }
        /// <summary>
        /// With no selection, the context menu is hidden. Otherwise the copy item is titled after
        /// the current column, so a column header "valor" becomes "Copiar Valor...". If reading the
        /// header fails, the copy item is hidden.
        /// </summary>
        private void GridTabProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null)
            {
                gridMenu.Visibility = Visibility.Collapsed;
                return;
            }

            try
            {
                string header = "";
                gridMenu.Visibility = Visibility.Visible;
                MnCopiar.Visibility = Visibility.Visible;

                if (GridTabProduto.CurrentCell.Column != null)
                {
                    header = GridTabProduto.CurrentCell.Column.Header.ToString();
                    CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
                    TextInfo textInfo = cultureInfo.TextInfo;
                    MnCopiar.Header = "Copiar " + textInfo.ToTitleCase(header) + "...";
                }
            }
            catch (Exception)
            {
                MnCopiar.Visibility = Visibility.Collapsed;
            }

            if (SharedVariables.apps.TipoVersao.Equals("L"))
                mnEstruProd.Visibility = Visibility.Collapsed;

            // Products with a service type get the "D" tag, which mnSolicitaCompra_Click and
            // MnCompraLista_Click check to refuse purchase requests.
            if (prod.id_tipo_servico > 0)
                imgSolicitaCompra.Tag = "D";
            else
                imgSolicitaCompra.Tag = "A";
        }
        /// <summary>
        /// Prepares the purchase-request dialog with a suggested quantity. The default supplier's
        /// minimum order and the product's minimum stock for its default warehouse (1 or 3) decide
        /// the number.
        /// </summary>
        private async void mnSolicitaCompra_Click(object sender, RoutedEventArgs e)
        {
            if (imgSolicitaCompra.Tag.Equals("D")) return;
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            txtProduto.Text = prod.descricao;
            edtUnid.Text = prod.unid_compra;

            SelectOrdemCompra sOrdem = new SelectOrdemCompra();
            await sOrdem.ListaProdFornecedor(SharedVariables.apps.StrConn, prod.forn_padrao, prod.id_prod);

            // Warns when purchases are already open. RemoveZeros turns 5.000 into "5", which is
            // then followed by the unit text.
            if (prod.qtd_compras > 0)
                MessageBox.Show("Atenção! Esse produto já tem " + RemoveZeros(prod.qtd_compras).ToString() + prod.unid_compra + " comprada...", "SSL Info"
                    , MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // With a default supplier, each of its rows overwrites the suggestion, so the last
            // matching row wins.
            if (sOrdem.ListProdFornecedor.Where(x => x.forne_padrao).Count() >= 1)
            {
                foreach (classAuxProdForn item2 in sOrdem.ListProdFornecedor.Where(x => x.forne_padrao))
                {
                    // When the minimum stock is above the minimum order, the suggestion starts
                    // from the current stock and adds whole minimum orders until it reaches the
                    // minimum. For example, stock 4, minimum 25 and order size 10 go 14, 24, 34,
                    // so the suggestion is 34. If stock is already above the minimum, one minimum
                    // order is suggested. The check that the order size is above zero stops the
                    // loop from running forever.
                    if (prod.estoq_min > item2.qtd_min_compra)
                    {
                        if (prod.ax_padrao == 1)
                        {
                            if (prod.qtd_estq_mp > prod.estoq_min)
                                edtQtd.Text = item2.qtd_min_compra.ToString();
                            else
                                if (prod.qtd_estq_mp < prod.estoq_min)
                            {
                                decimal Valor = prod.qtd_estq_mp + item2.qtd_min_compra;
                                while (Valor < prod.estoq_min && item2.qtd_min_compra > 0)
                                {
                                    Valor = Valor + item2.qtd_min_compra;
                                }
                                edtQtd.Text = Valor.ToString();
                            }
                            else
                                if (prod.estoq_min > item2.qtd_min_compra)
                            {
                                // Stock equal to the minimum lands here. Stock 25, minimum 25 and
                                // order size 10 suggest 35. For a warehouse code other than 1 or
                                // 3, this block leaves the previous text in the box.
                                decimal Valor = prod.qtd_estq_mp + item2.qtd_min_compra;
                                while (Valor < prod.estoq_min && item2.qtd_min_compra > 0)
                                {
                                    Valor = Valor + item2.qtd_min_compra;
                                }
                                edtQtd.Text = Valor.ToString();
                            }
                            else
                                edtQtd.Text = item2.qtd_min_compra.ToString();
                        }
                        else if (prod.ax_padrao == 3)
                        {
                            // Same rule as above, using the stock for warehouse 3.
                            if (prod.qtd_estq_pa > prod.estoq_min)
                                edtQtd.Text = item2.qtd_min_compra.ToString();
                            else
                                if (prod.qtd_estq_pa < prod.estoq_min)
                            {
                                decimal Valor = prod.qtd_estq_pa + item2.qtd_min_compra;
                                while (Valor < prod.estoq_min && item2.qtd_min_compra > 0)
                                {
                                    Valor = Valor + item2.qtd_min_compra;
                                }
                                edtQtd.Text = Valor.ToString();
                            }
                            else
                                if (prod.estoq_min > item2.qtd_min_compra)
                            {
                                decimal Valor = prod.qtd_estq_pa + item2.qtd_min_compra;
                                while (Valor < prod.estoq_min && item2.qtd_min_compra > 0)
                                {
                                    Valor = Valor + item2.qtd_min_compra;
                                }
                                edtQtd.Text = Valor.ToString();
                            }
                            else
                                edtQtd.Text = item2.qtd_min_compra.ToString();
                        }
                    }
                    else
                        edtQtd.Text = item2.qtd_min_compra.ToString();
                }
            }
            else
            {
                // With no default supplier, the suggestion is the shortfall. Minimum 25 and stock
                // 4 suggest 21. The box is left blank when there is no minimum or stock already
                // meets it.
                if (prod.ax_padrao == 1)
                {
                    if (prod.estoq_min == 0)
                        edtQtd.Text = "";
                    else if (prod.qtd_estq_mp < prod.estoq_min)
                    {
                        decimal Valor = prod.estoq_min - prod.qtd_estq_mp;
                        edtQtd.Text = Valor.ToString();
                    }
                    else
                        edtQtd.Text = "";
                }
                else if (prod.ax_padrao == 3)
                {
                    if (prod.estoq_min == 0)
                        edtQtd.Text = "";
                    else if (prod.qtd_estq_pa < prod.estoq_min)
                    {
                        decimal Valor = prod.estoq_min - prod.qtd_estq_pa;
                        edtQtd.Text = Valor.ToString();
                    }
                    else
                        edtQtd.Text = "";
                }
            }
            gridQtdCompra.Visibility = Visibility.Visible;
            edtQtd.Focus();
            edtQtd.SelectAll();
        }
        /// <summary>
        /// Drops trailing zero decimals using the current culture's separator. In pt-BR, 5.000m
        /// prints as "5,000", the fraction "000" parses to 0, and the method returns 5. A value
        /// printed with no separator throws on index 1, and the exception is caught, so the value
        /// comes back unchanged, as it also does when the fraction is not zero.
        /// </summary>
        public static decimal RemoveZeros(decimal valor)
        {
            try
            {
                var decSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.First();
                var fractionalPart = valor.ToString(NumberFormatInfo.CurrentInfo).Split(decSeparator)[1];
                if (decimal.Parse(fractionalPart) == 0)
                {
                    return Math.Truncate(valor);
                }
            }
            catch (Exception)
            {
            }
            return valor;
        }
        private void edtQtd_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                TelaDeCompra();
        }
        private void btnOkQtd_Click(object sender, RoutedEventArgs e)
        {
            TelaDeCompra();
        }
        /// <summary>
        /// Refuses a zero quantity, asks for the purchase from the product's default supplier, then
        /// closes the dialog and searches again so the open-purchase figures reload.
        /// </summary>
        private async void TelaDeCompra()
        {
            if (Aux.ConverterParaDecimal(edtQtd.Text) == 0)
            {
                MessageBox.Show("Uma Quantidade maior que zero é Obrigatória", "SSL Info",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;

            await sCompra.SolicitarCompra(prod.forn_padrao, prod.id_prod, Aux.ConverterParaDecimal(edtQtd.Text));
            MessageBox.Show("Solicitação de compra realizada!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            edtQtd.Text = "";
            gridQtdCompra.Visibility = Visibility.Hidden;
            await BuscaProduto();
        }
        private void btnCancelQtd_Click(object sender, RoutedEventArgs e)
        {
            edtQtd.Text = "";
            gridQtdCompra.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Answering Yes prints the price. During a running promotion, where today falls between
        /// the start and end dates inclusive, the label reads "De &lt;price&gt; Por &lt;promo
        /// price&gt;". Otherwise it shows the sale price in the current culture's currency.
        /// Answering No opens the same label with an empty price text.
        /// </summary>
        private void mnEtiqProduto_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            string valorPara = "";
            MessageBoxResult result = MessageBox.Show("Imprimir etiqueta com valor de venda?",
                    "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    //Valida se tem Oferta e se não a data está vencida
                    if (prod.em_promocao)
                    {
                        DateTime hoje = DateTime.Now.Date;
                        int datePromoIni = DateTime.Compare(hoje, prod.data_ini_promo);
                        int datePromoFin = DateTime.Compare(hoje, prod.data_fim_promo);
                        if (datePromoIni >= 0 && datePromoFin <= 0)
                        {
                            valorPara = "De " + string.Format("{0:C2}", prod.valor_venda) + " Por " + string.Format("{0:C2}", prod.vlr_desc_promo);
                        }
                        else
                        {
                            valorPara = string.Format("{0:C2}", prod.valor_venda);
                        }
                    }
                    else
                    {
                        valorPara = string.Format("{0:C2}", prod.valor_venda);
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
            Relatorios.Etiqueta.mainEtiquetaProd_100x50 windows = new Relatorios.Etiqueta.mainEtiquetaProd_100x50(prod.codigo, prod.desc_reduzida, valorPara);
            windows.Owner = Owner;
            bool? result2 = windows.ShowDialog();
            if (result2 == true)
            {
            }
        }
        /// <summary>
        /// Opens the shipping-label dialog with one entry for the selected product: quantity 1, its
        /// use unit and today's short date.
        /// </summary>
        private void mnEtiqExpProduto_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            ObservableCollection<ProdutoEtiquetaExped> ListProd = new ObservableCollection<ProdutoEtiquetaExped>();
            ListProd.Add(
            new ProdutoEtiquetaExped(
                "", "", "", "",
                prod.codigo,
                prod.descricao,
                1,
                prod.unid_uso,
                DateTime.Now.Date.ToShortDateString(),
                false));
            Custom_Dialog.CustomDialogEtiquetaExped windows = new Custom_Dialog.CustomDialogEtiquetaExped(ListProd);
            windows.Owner = Owner;
            bool? result = windows.ShowDialog();
            if (result == true)
            {
            }
        }
        /// <summary>
        /// Products with the "D" tag on the scrap image are skipped. Otherwise the scrap dialog is
        /// filled with the selected product.
        /// </summary>
        private void mnMoveSucata_Click(object sender, RoutedEventArgs e)
        {
            if (imgMoveSucata.Tag.Equals("D")) return;

            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            txtDescProdSucata.Text = prod.codigo + " - " + prod.descricao;
            GridLancarSucata.Visibility = Visibility.Visible;
        }
        private void btnCancelSucata_Click(object sender, RoutedEventArgs e)
        {
            GridLancarSucata.Visibility = Visibility.Hidden;
            edtQtdSuacata.Value = 0;
        }
        private async void btnOKLancarSucata_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            // A null quantity fails the "<= 0" test but is caught by the null test, so both empty
            // and non-positive values are refused.
            if (edtQtdSuacata.Value <= 0 || edtQtdSuacata.Value == null)
            {
                MessageBox.Show("A quantidade informada precisa ser maior que zero!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtQtdSuacata.Focus();
                return;
            }
            if (edtQtdSuacata.Value <= 0 || edtQtdSuacata.Value == null)
            {
                MessageBox.Show("A quantidade informada não pode ser zero ou menor que zero!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtQtdSuacata.Focus();
                return;
            }

            decimal QtdSucata = (decimal)edtQtdSuacata.Value;

            // Scrapping is recorded as two manual movements of the same quantity: an exit from the
            // product's default warehouse and an entry into warehouse 5. Both carry the same
            // history text and user.
            await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "M",
                prod.id_prod, QtdSucata, prod.ax_padrao, "DESCARTE PRODUTO DO ESTOQUE", SharedVariables.apps.id_user, "", 0);
            await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "M",
                prod.id_prod, QtdSucata, 5, "DESCARTE PRODUTO DO ESTOQUE", SharedVariables.apps.id_user, "", 0);

            MessageBox.Show("Feito..", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // The cached quantity for the default warehouse is lowered so the grid updates without
            // a new query. For example, warehouse 1 with 10 in stock and 3 scrapped shows 7.
            if (prod.ax_padrao == 1)
                prod.qtd_estq_mp = prod.qtd_estq_mp - QtdSucata;
            else if (prod.ax_padrao == 2)
                prod.qtd_estq_pe = prod.qtd_estq_pe - QtdSucata;
            else if (prod.ax_padrao == 3)
                prod.qtd_estq_pa = prod.qtd_estq_pa - QtdSucata;

            GridTabProduto.Items.Refresh();
            GridLancarSucata.Visibility = Visibility.Hidden;
            edtQtdSuacata.Value = 0;
        }
        private void btnCalucQtdSucata_Click(object sender, RoutedEventArgs e)
        {
            edtQtdSuacata.IsOpen = true;
        }
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GridMenu.Width = 0;
        }
        /// <summary>
        /// Opens the manual stock-adjustment window. A PDG_ESTOQUE screen entry without permission
        /// stops with a message. If there is no such entry, or it grants permission, the window
        /// opens. The EstaEmUso checks are run on every path.
        /// </summary>
        private async void AdjEstoque_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;

            bool EncontrouPermicao = false;
            SharedVariables.apps.id_produto = prod.id_prod;

            foreach (PermissaoTelas tela in SharedList.appl.uPermissaoTelas)
            {
                // The flag is set by the first permission entry of any kind, so only an empty
                // permission list reaches the block after the loop.
                EncontrouPermicao = true;
                if (tela.cod_tela.Equals("PDG_ESTOQUE") && !tela.permissao)
                {
                    MessageBox.Show("Você não tem permissão para fazer ajustes no estoque!", "SSL - Info",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    await adj.EstaEmUsoOrdem(SharedVariables.apps.StrConn, prod.id_prod);
                    await adj.EstaEmUsoNFe(SharedVariables.apps.StrConn, prod.id_prod);
                    return;
                }
                if (tela.cod_tela.Equals("PDG_ESTOQUE") && tela.permissao)
                {
                    await adj.EstaEmUsoOrdem(SharedVariables.apps.StrConn, prod.id_prod);
                    await adj.EstaEmUsoNFe(SharedVariables.apps.StrConn, prod.id_prod);
                    break;
                }
            }
            if (!EncontrouPermicao)
            {
                await adj.EstaEmUsoOrdem(SharedVariables.apps.StrConn, prod.id_prod);
                await adj.EstaEmUsoNFe(SharedVariables.apps.StrConn, prod.id_prod);
            }

            AdjManualEstoque Adj_Estoque = new AdjManualEstoque();
            Adj_Estoque.Owner = Owner;
            Adj_Estoque.edtCodigo.Text = prod.codigo;
            Adj_Estoque.edtDesc.Text = prod.descricao;
            Adj_Estoque.txtUnidade.Text = prod.unid_uso;
            bool? result = Adj_Estoque.ShowDialog();
            // After a successful adjustment, the grid is searched again and the product whose id
            // was stored in the shared id before the window opened is reselected. The shared id is
            // then reset to 0.
            if (result == true)
            {
                await BuscaProduto();
                foreach (classProduto dr in GridTabProduto.ItemsSource)
                {
                    if (dr.id_prod == SharedVariables.apps.id_produto)
                    {
                        GridTabProduto.SelectedItem = dr;
                        GridTabProduto.ScrollIntoView(dr);
                        GridTabProduto.Focus();
                        break;
                    }
                }
                SharedVariables.apps.id_produto = 0;
            }
        }
        private async void AdjEntradaEstoque_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            if (!await VerificaPermicaoEstoque()) return;

            edtQtdEstoque.Focus();
            // The image Tag carries the movement type ("E" or "S") that btnOKEstoque_Click sends
            // to the stock insert.
            imgTipoMovimento.Tag = "E";
            txtTipoMovimento.Text = "Entrada no estoque";
            GridQtdEntradaSaidaEstoque.Visibility = Visibility.Visible;
            txtDescProdEstoque.Text = prod.codigo + " - " + prod.descricao;
        }
        private async void AdjSaidaEstoque_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            if (!await VerificaPermicaoEstoque()) return;

            edtQtdEstoque.Focus();
            imgTipoMovimento.Tag = "S";
            txtTipoMovimento.Text = "Saída do estoque";
            GridQtdEntradaSaidaEstoque.Visibility = Visibility.Visible;
            txtDescProdEstoque.Text = prod.codigo + " - " + prod.descricao;
        }
        /// <summary>
        /// Returns false only when no product is selected or a PDG_ESTOQUE entry denies permission.
        /// A permission list with no such entry allows the adjustment.
        /// </summary>
        private async Task<bool> VerificaPermicaoEstoque()
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return false;

            bool EncontrouPermicao = true;
            foreach (PermissaoTelas tela in SharedList.appl.uPermissaoTelas)
            {
                if (tela.cod_tela.Equals("PDG_ESTOQUE") && !tela.permissao)
                {
                    MessageBox.Show("Você não tem permissão para fazer ajustes no estoque!", "SSL - Info",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    await adj.EstaEmUsoOrdem(SharedVariables.apps.StrConn, prod.id_prod);
                    await adj.EstaEmUsoNFe(SharedVariables.apps.StrConn, prod.id_prod);
                    return false;
                }
                if (tela.cod_tela.Equals("PDG_ESTOQUE") && tela.permissao)
                {
                    await adj.EstaEmUsoOrdem(SharedVariables.apps.StrConn, prod.id_prod);
                    await adj.EstaEmUsoNFe(SharedVariables.apps.StrConn, prod.id_prod);
                    break;
                }
            }
            if (!EncontrouPermicao)
            {
                await adj.EstaEmUsoOrdem(SharedVariables.apps.StrConn, prod.id_prod);
                await adj.EstaEmUsoNFe(SharedVariables.apps.StrConn, prod.id_prod);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Lets only digits from either key row and a single decimal comma through. Once the text
        /// holds ",", another comma or decimal key is blocked, so "12,5" cannot get a second comma.
        /// Every other key, including Backspace and the arrows, is marked handled.
        /// </summary>
        private void edtQtdEstoque_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Decimal || e.Key == Key.OemComma) && edtQtdEstoque.Text.Contains(","))
            {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Decimal || e.Key == Key.OemComma)
            {
                e.Handled = false;
                return;
            }

            if ((int)e.Key >= (int)Key.NumPad0 && (int)e.Key <= (int)Key.NumPad9)
            {
                e.Handled = false;
                return;
            }

            if ((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9)
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
        }
        private void btnCalucQtdEstoque_Click(object sender, RoutedEventArgs e)
        {
            edtQtdEstoque.IsOpen = true;
        }
        private async void btnOKEstoque_Click(object sender, RoutedEventArgs e)
        {
            object item = GridTabProduto.SelectedItem;
            classProduto prod = item as classProduto;
            if (prod == null) return;
            if (edtQtdEstoque.Value == null || edtQtdEstoque.Value <= 0)
            {
                MessageBox.Show("O valor informado precisa ser maior que zero!", "SSL - Info",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            InsertEstoque iEstoque = new InsertEstoque();
            // The cached quantity changes only when the insert reports success. For example, an
            // "E" of 2 into warehouse 3 with 8 in stock shows 10. The dialog is closed and reset
            // whether the insert succeeded or not.
            if (await iEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, imgTipoMovimento.Tag.ToString(), "M",
                prod.id_prod, (decimal)edtQtdEstoque.Value, prod.ax_padrao, "AJUSTE MANUAL DE ESTOQUE", SharedVariables.apps.id_user, "", 0))
            {
                if (imgTipoMovimento.Tag.ToString().Equals("E"))
                {
                    if (prod.ax_padrao == 1)
                        prod.qtd_estq_mp = prod.qtd_estq_mp + (decimal)edtQtdEstoque.Value;
                    if (prod.ax_padrao == 2)
                        prod.qtd_estq_pe = prod.qtd_estq_pe + (decimal)edtQtdEstoque.Value;
                    if (prod.ax_padrao == 3)
                        prod.qtd_estq_pa = prod.qtd_estq_pa + (decimal)edtQtdEstoque.Value;
                }
                if (imgTipoMovimento.Tag.ToString().Equals("S"))
                {
                    if (prod.ax_padrao == 1)
                        prod.qtd_estq_mp = prod.qtd_estq_mp - (decimal)edtQtdEstoque.Value;
                    if (prod.ax_padrao == 2)
                        prod.qtd_estq_pe = prod.qtd_estq_pe - (decimal)edtQtdEstoque.Value;
                    if (prod.ax_padrao == 3)
                        prod.qtd_estq_pa = prod.qtd_estq_pa - (decimal)edtQtdEstoque.Value;
                }
            }
            edtQtdEstoque.Value = 0;
            GridTabProduto.Items.Refresh();
            GridQtdEntradaSaidaEstoque.Visibility = Visibility.Collapsed;
        }
        private void btnCancelEstoque_Click(object sender, RoutedEventArgs e)
        {
            edtQtdEstoque.Value = 0;
            GridQtdEntradaSaidaEstoque.Visibility = Visibility.Collapsed;
        }
        private void GridTabSeparacao_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridTabSeparacao, e);
        }
        /// <summary>
        /// Opens the separation list beside the product grid and shows the mark column used to add
        /// products by clicking.
        /// </summary>
        private void mnCriarLista_Click(object sender, RoutedEventArgs e)
        {
            mnCriarLista.Visibility = Visibility.Collapsed;
            GridTabSeparacao.Visibility = Visibility.Visible;
            mnSeparar.Visibility = Visibility.Visible;
            SeparadorTabelas.Visibility = Visibility.Visible;
            btnFecharTabelaSep.Visibility = Visibility.Visible;
            GridTabProduto.Columns[1].Visibility = Visibility.Visible;
        }
        private void GridTabSeparacao_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The "send to PDV" item appears only when the PDV is enabled in shared settings.
            if (SharedVariables.apps.PDV_Habilitado)
                mnEnviarPDV.Visibility = Visibility.Visible;
            else
                mnEnviarPDV.Visibility = Visibility.Collapsed;

            string header = "";
            try
            {
                mnCopiarItemList.Visibility = Visibility.Visible;
                if (GridTabSeparacao.CurrentCell.Column != null)
                {
                    gridMenu.Visibility = Visibility.Visible;
                    header = GridTabSeparacao.CurrentCell.Column.Header.ToString();
                    CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
                    TextInfo textInfo = cultureInfo.TextInfo;
                    mnCopiarItemList.Header = "Copiar " + textInfo.ToTitleCase(header) + "...";
                }
            }
            catch (Exception)
            {
                mnCopiarItemList.Visibility = Visibility.Collapsed;
            }
        }
        private void mnApagarLista_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Deseja apagar toda essa Listagem?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    EscondeTabelaSeparacao();
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }
        /// <summary>
        /// Opens the product registration for the selected list item through the shared id, the
        /// same way CadProduto_Click does for the product grid.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ListaSeparacao lst = GridTabSeparacao.SelectedItem as ListaSeparacao;
            if (lst == null) return;
            SharedVariables.apps.id_produto = lst.id_prod;
            AbreCadastro();
        }
        /// <summary>
        /// Copies the text of the current list cell. The first displayed column and cells that are
        /// not TextBlock are skipped, and clipboard errors are ignored.
        /// </summary>
        private void mnCopiarItemList_Click(object sender, RoutedEventArgs e)
        {
            ListaSeparacao prod = GridTabSeparacao.SelectedItem as ListaSeparacao;
            if (prod == null || GridTabSeparacao.CurrentCell.Column == null) return;
            int columnIndex = GridTabSeparacao.CurrentCell.Column.DisplayIndex;
            if (columnIndex == 0) return;
            var celula = GridTabSeparacao.CurrentCell.Column.GetCellContent(prod) as TextBlock;
            if (celula == null) return;
            string cellValue = celula.Text;
            try
            {
                Clipboard.SetDataObject(cellValue);
            }
            catch (Exception)
            {
            }
        }
        private void MnSeparar_Click(object sender, RoutedEventArgs e)
        {
            TabelaChamado = "TabProduto";
            SepararLista();
        }
        /// <summary>
        /// Starts adding the selected product with a default quantity of 1. When the toggle is on,
        /// the item is added right away with that quantity. Otherwise the quantity dialog opens and
        /// BtnOKSeparar_Click finishes the add.
        /// </summary>
        private void SepararLista()
        {
            int QtdPadraoSeparar = 1;
            classProduto item = GridTabProduto.SelectedItem as classProduto;
            if (item == null) return;

            edtQtdSeparar.Value = QtdPadraoSeparar;
            txtDescProdSeparacao.Text = item.codigo + " - " + item.descricao;
            if (!tgSoliQtd.Toggled1)
            {
                GridQtdSeparacao.Visibility = Visibility.Visible;
                this.edtQtdSeparar.Focus();
            }
            else
            {
                OK_QtdTabProduto();
            }
        }
        /// <summary>
        /// Cancelling also leaves edit mode and puts the default quantity back, so the next dialog
        /// starts from 1.
        /// </summary>
        private void BtnCancelSeparar_Click(object sender, RoutedEventArgs e)
        {
            int QtdPadraoSeparar = 1;
            EditarQtd = false;
            edtQtdSeparar.Value = QtdPadraoSeparar;
            txtDescProdSeparacao.Text = "";
            GridQtdSeparacao.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// The two checks are exclusive, and TabelaChamado is cleared afterwards so a stale target
        /// cannot be applied by a later OK.
        /// </summary>
        private void BtnOKSeparar_Click(object sender, RoutedEventArgs e)
        {
            if (TabelaChamado.Equals("TabProduto")) OK_QtdTabProduto();
            if (TabelaChamado.Equals("TabSeparacao")) OK_QtdTabSeparacao();
            TabelaChamado = "";
        }
        /// <summary>
        /// Adds the product grid's selection to the list. A new item stores the stock of warehouse
        /// 1 or 3 (0 for any other warehouse), the main barcode or else the first registered
        /// barcode, and the sale price. Repeating a product adds to its quantity, so 2 then 3 gives
        /// 5. Edit mode replaces the quantity instead.
        /// </summary>
        private async void OK_QtdTabProduto()
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null) return;
            if (edtQtdSeparar.Value == 0)
            {
                MessageBox.Show("A Quantidade não pode ser Zero!", "SSL Info",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtQtdSeparar.Focus();
                return;
            }
            if (myListaSeparacao == null)
                myListaSeparacao = new ObservableCollection<ListaSeparacao>();

            if (!EditarQtd)
            {

                if (myListaSeparacao.Where(x => x.id_prod == prod.id_prod).Count() == 0)
                {
                    decimal EmEstoque = 0;
                    switch (prod.ax_padrao)
                    {
                        case 1:
                            EmEstoque = prod.qtd_estq_mp;
                            break;
                        case 3:
                            EmEstoque = prod.qtd_estq_pa;
                            break;
                    }
                    string CodBarra = prod.cod_barra_princ;
                    if (string.IsNullOrEmpty(CodBarra))
                    {
                        await sProduto.BuscaListaCodBarra(SharedVariables.apps.StrConn, prod.id_prod);
                        foreach (classProdBarra list in sProduto.ListCodBarras)
                        {
                            CodBarra = list.cod_barra;
                            break;
                        }
                    }
                    myListaSeparacao.Add(new ListaSeparacao(prod.id_prod, prod.codigo, prod.descricao, prod.desc_reduzida,
                        prod.unid_uso, (decimal)edtQtdSeparar.Value, prod.forn_padrao, EmEstoque, CodBarra, prod.valor_venda));

                    // The grid is bound to the list only on the first add. Later adds rely on
                    // Items.Refresh, because the same collection instance stays bound.
                    if (GridTabSeparacao.ItemsSource == null)
                    {
                        GridTabSeparacao.ItemsSource = myListaSeparacao;
                        menuListaSeparacao.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    foreach (ListaSeparacao item2 in myListaSeparacao.Where(x => x.id_prod == prod.id_prod))
                    {
                        item2.qtd = item2.qtd + (decimal)edtQtdSeparar.Value;
                    }
                }
            }
            else
            {
                foreach (ListaSeparacao item2 in myListaSeparacao.Where(x => x.id_prod == prod.id_prod))
                {
                    item2.qtd = (decimal)edtQtdSeparar.Value;
                }
            }

            // The product is marked and both grids are refreshed, so the row turns green right
            // away.
            prod.marcado = "T";
            btnFecharTabelaSep.Visibility = Visibility.Hidden;
            GridQtdSeparacao.Visibility = Visibility.Collapsed;
            GridTabSeparacao.Items.Refresh();
            GridTabProduto.Items.Refresh();
            EditarQtd = false;
        }
        /// <summary>
        /// Same add, sum or replace rules as OK_QtdTabProduto, but the selected list item is the
        /// source and the stock, barcode and price come from that item.
        /// </summary>
        private void OK_QtdTabSeparacao()
        {
            ListaSeparacao prod = GridTabSeparacao.SelectedItem as ListaSeparacao;
            if (prod == null) return;
            if (edtQtdSeparar.Value == 0)
            {
                MessageBox.Show("A Quantidade não pode ser Zero!", "SSL Info",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtQtdSeparar.Focus();
                return;
            }

            if (myListaSeparacao == null)
                myListaSeparacao = new ObservableCollection<ListaSeparacao>();

            if (!EditarQtd)
            {
                if (myListaSeparacao.Where(x => x.id_prod == prod.id_prod).Count() == 0)
                {
                    decimal EmEstoque = prod.qtd;
                    myListaSeparacao.Add(new ListaSeparacao(prod.id_prod, prod.codigo, prod.descricao, prod.desc_reduzida,
                        prod.unid_uso, (decimal)edtQtdSeparar.Value, prod.forn_padrao, EmEstoque, prod.codigo_barra, prod.preco_venda));

                    if (GridTabSeparacao.ItemsSource == null)
                    {
                        GridTabSeparacao.ItemsSource = myListaSeparacao;
                        menuListaSeparacao.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    foreach (ListaSeparacao item2 in myListaSeparacao.Where(x => x.id_prod == prod.id_prod))
                    {
                        item2.qtd = item2.qtd + (decimal)edtQtdSeparar.Value;
                    }
                }
            }
            else
            {
                foreach (ListaSeparacao item2 in myListaSeparacao.Where(x => x.id_prod == prod.id_prod))
                {
                    item2.qtd = (decimal)edtQtdSeparar.Value;
                }
            }
            btnFecharTabelaSep.Visibility = Visibility.Hidden;
            GridQtdSeparacao.Visibility = Visibility.Collapsed;
            GridTabSeparacao.Items.Refresh();
            EditarQtd = false;
        }
        /// <summary>
        /// Sends one purchase request per list item, each to the item's default supplier with the
        /// listed quantity, and then offers to clear the list. The service-tag check uses the tag
        /// set for the last product context menu opened.
        /// </summary>
        private async void MnCompraLista_Click(object sender, RoutedEventArgs e)
        {
            if (imgSolicitaCompra.Tag.Equals("D")) return;

            if (myListaSeparacao != null && myListaSeparacao.Count > 0)
            {
                foreach (var item in myListaSeparacao)
                {
                    await sCompra.SolicitarCompra(item.forn_padrao, item.id_prod, item.qtd);
                }

                MessageBoxResult result = MessageBox.Show("Solicitação de compra realizada! Deseja apagar essa Listagem?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        EscondeTabelaSeparacao();
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
        }
        private void BtnCalucQtdSeparar_Click(object sender, RoutedEventArgs e)
        {
            if (!edtQtdSeparar.IsOpen)
                edtQtdSeparar.IsOpen = true;
            else
                edtQtdSeparar.IsOpen = false;
        }
        private void btnFecharTabelaSep_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EscondeTabelaSeparacao();
        }
        /// <summary>
        /// Copies the text of the current product cell, using the same rules as the list copy.
        /// </summary>
        private void MnCopiar_Click(object sender, RoutedEventArgs e)
        {
            classProduto prod = GridTabProduto.SelectedItem as classProduto;
            if (prod == null || GridTabProduto.CurrentCell.Column == null) return;
            int columnIndex = GridTabProduto.CurrentCell.Column.DisplayIndex;
            if (columnIndex == 0) return;
            var celula = GridTabProduto.CurrentCell.Column.GetCellContent(prod) as TextBlock;
            if (celula == null) return;
            string cellValue = celula.Text;
            try
            {
                Clipboard.SetDataObject(cellValue);
            }
            catch (Exception)
            {
            }
        }
        private void GridTabProduto_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter picks the selected row only when the OK button is visible, which means the
            // window was opened as a picker.
            if (e.Key == Key.Return && GridTabProduto.SelectedIndex > -1 && btnOk.IsVisible)
            {
                e.Handled = true;
                SelecionaProduto();
            }
        }
        /// <summary>
        /// In point-of-sale mode Ctrl+S and Esc close the window. The Down arrow with no selection
        /// moves into the grid, Enter picks the selected product when OK is visible, and any other
        /// key sends focus back to the search box unless a quantity dialog is open.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.S)
            {
                if (TipoTelaChamada.Equals("CUPOM_FISCAL"))
                {
                    e.Handled = true;
                    Close();
                    return;
                }
            }
            if (e.Key == Key.Escape)
            {
                if (TipoTelaChamada.Equals("CUPOM_FISCAL"))
                {
                    e.Handled = true;
                    Close();
                    return;
                }
            }
            if (e.Key == Key.Down && GridTabProduto.SelectedIndex == -1)
            {
                GridTabProduto.SelectedIndex = 0;
                GridTabProduto.Focus();
            }
            else
                if (e.Key == Key.Return && GridTabProduto.SelectedIndex > -1 && btnOk.IsVisible)
            {
                e.Handled = true;
                SelecionaProduto();
            }
            else
            if (GridQtdSeparacao.IsVisible)
            {
                if (!edtQtdSeparar.Focusable) edtQtdSeparar.Focus();
            }
            else if (!gridQtdCompra.IsVisible && !GridQtdEntradaSaidaEstoque.IsVisible && !GridLancarSucata.IsVisible)
                edtBusca.Focus();
        }
        private async void edtBusca_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down move the grid selection while the cursor stays in the search box. Down
            // with no selection jumps into the grid at the first row.
            if (e.Key == Key.Down && GridTabProduto.SelectedIndex == -1)
            {
                GridTabProduto.SelectedIndex = 0;
                GridTabProduto.Focus();
            }
            else
               if (e.Key == Key.Down)
            {
                GridTabProduto.SelectedIndex += 1;
            }
            else
                if (e.Key == Key.Up)
            {
                if (GridTabProduto.SelectedIndex > 0) GridTabProduto.SelectedIndex -= 1;
            }

            if (e.Key == Key.Return)
            {
                e.Handled = true;
                try
                {
                    if (app.Produto != null)
                        app.Produto.Clear();

                    // Text made only of digits and longer than 7 characters is treated as a
                    // barcode. "7891234567890" goes to BuscaProdCodBarra, while "1234567" runs the
                    // normal search. Each product found reloads the grid by id, so with several
                    // hits the last one is shown. A null result falls back to the normal search,
                    // and any error is swallowed.
                    if (Aux.IsInteiro(edtBusca.Text.Trim()) && edtBusca.Text.Length > 7)
                    {
                        app.Produto = await sProduto.BuscaProdCodBarra(SharedVariables.apps.StrConn, edtBusca.Text.Trim());

                        if (app.Produto != null)
                        {

                            foreach (classProduto prod in app.Produto)
                            {
                                GridMenu.Width = 0;
                                GridTabProduto.ItemsSource = await sProduto.ListaProduto(SharedVariables.apps.StrConn, prod.id_prod.ToString(), "ID", 0, false);

                                edtBusca.SelectAll();
                                edtBusca.Focus();
                                await Progress(false);
                            }
                        }
                        else
                        {
                            await BuscaProduto();
                        }
                    }
                    else
                    {
                        await BuscaProduto();
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
        private void mnEnviarPDV_Click(object sender, RoutedEventArgs e)
        {
            CriarUmaNFCe();
        }
        /// <summary>
        /// Turns the separation list into invoice items. It either creates a new
        /// unidentified-customer header and asks for name and CPF, or reuses the current invoice id
        /// when UsarNFCeOuNFeAtual is set. The header list is loaded by that id before the items
        /// are added.
        /// </summary>
        private async void CriarUmaNFCe()
        {
            InsertCabNFCe insertCab = new InsertCabNFCe();
            SelectNfeCab sNfeCab = new SelectNfeCab();
            EvreVik.NFe.AddProdNFe add_prod = new EvreVik.NFe.AddProdNFe();

            int id_nfe = 0;
            if(!SharedVariables.apps.UsarNFCeOuNFeAtual)
            {
                id_nfe = await insertCab.GravarCab(-10, "CLIENTE SEM IDENTIFICAÇÃO (FRENTE DE CAIXA)", 0);
                await sNfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", id_nfe.ToString());

                Custom_Dialog.DialogInfoNameCPF windows = new Custom_Dialog.DialogInfoNameCPF();
                windows.Owner = Owner;
                windows.gridAux.Visibility = Visibility.Collapsed;
                windows.PassaId(id_nfe);
                bool? resulr1 = windows.ShowDialog();
                if (resulr1 == true)
                {
                }
            }
            else
            {
                id_nfe = SharedVariables.apps.id_nfe;
                await sNfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", id_nfe.ToString());
            }
            int seq = 0;

            foreach (ListaSeparacao i in myListaSeparacao)
            {
                // Reloading the cache by id leaves a single product in ListProduto, so each
                // AddProd call receives just that item.
                await sProduto.ListaProduto(SharedVariables.apps.StrConn, i.id_prod.ToString(), "ID", 0, false);

                foreach (classNFeCabecalho rec in sNfeCab.ListNFeCab)
                {
                    // In the "F" edition with tpamb 2 on the header, the first item's description
                    // is replaced with the fixed test-environment text before it is added. seq
                    // makes sure this happens only once per invoice.
                    if (SharedVariables.apps.TipoVersao.Equals("F"))
                    {
                        if (rec.tpamb == 2 && seq == 0)
                        {
                            i.descricao = "NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
                            foreach (classProduto p in sProduto.ListProduto) p.descricao = i.descricao;
                        }
                        seq++;
                    }

                    await add_prod.AddProd(
                        SharedVariables.apps.StrConn, //Conn
                        id_nfe,
                        "S", //Produto ou Serviço
                        1,
                        rec.cfop_nf.ToString(),
                        sProduto.ListProduto, //Lista de Produto
                        0, //Ordem Cada nota tem a sua Seq
                        65,
                        false,
                        0,
                        0,
                        0,
                        SharedVariables.apps.id_user_pdv == 0 ? SharedVariables.apps.id_user : SharedVariables.apps.id_user_pdv,
                        0, 0, "", 0
                        );
                }
            }
            // In coupon mode, the new invoice id and a load flag go back through shared variables
            // and the window closes with true. Elsewhere the user only gets a message.
            if (TipoTelaChamada.Equals("CUPOM_FISCAL"))
            {
                SharedVariables.apps.id_nfe = id_nfe;
                SharedVariables.apps.CarregarUmaNFCe = true;
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Uma nova nota foi criada no PDV/Frente de Caixa", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Exports the separation list to a sheet with headers in row 1 and one item per row from
        /// row 2. Code and barcode are written with a leading apostrophe, an empty barcode falls
        /// back to the product code, and the price is written as pt-BR currency text.
        /// </summary>
        private void mnExportarExcel_Click(object sender, RoutedEventArgs e)
        {
            var excel = new XLWorkbook();
            excel.AddWorksheet("Produtos");
            var ws = excel.Worksheet("Produtos");

            ws.Column("A").Width = 28;
            ws.Column("B").Width = 50;
            ws.Column("C").Width = 50;
            ws.Column("D").Width = 14;
            ws.Column("E").Width = 10;
            ws.Column("F").Width = 10;
            ws.Column("G").Width = 19;

            int plinnxls = 1;

            ws.Cell("A" + plinnxls.ToString()).Value = "Código";
            ws.Cell("B" + plinnxls.ToString()).Value = "Descrição";
            ws.Cell("C" + plinnxls.ToString()).Value = "Descrição_Reduzida";
            ws.Cell("D" + plinnxls.ToString()).Value = "Quantidade";
            ws.Cell("E" + plinnxls.ToString()).Value = "Unidade";
            ws.Cell("F" + plinnxls.ToString()).Value = "Preço";
            ws.Cell("G" + plinnxls.ToString()).Value = "Codigo_Barra";
            foreach (ListaSeparacao i in myListaSeparacao)
            {
                plinnxls++;
                ws.Cell("A" + plinnxls.ToString()).Value = "'" + i.codigo;
                ws.Cell("B" + plinnxls.ToString()).Value = i.descricao;
                ws.Cell("C" + plinnxls.ToString()).Value = i.desc_reduzida;
                ws.Cell("D" + plinnxls.ToString()).Value = i.qtd;
                ws.Cell("E" + plinnxls.ToString()).Value = i.unid_uso;
                ws.Cell("F" + plinnxls.ToString()).Value = string.Format(cultura, "{0:C2}", i.preco_venda);
                ws.Cell("G" + plinnxls.ToString()).Value = "'" + (string.IsNullOrEmpty(i.codigo_barra) ? i.codigo : i.codigo_barra);
            }
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = "Produtos.xlsx";
                saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                if (saveFileDialog.ShowDialog() == true)
                {
                    excel.SaveAs(saveFileDialog.FileName);
                }

            }
            catch (Exception error)
            {
                // Only an error whose text contains the Portuguese "file in use by another
                // process" wording gets a message. Any other export error is ignored with no
                // message.
                if (error.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info",
                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
        }
        /// <summary>
        /// Exports the whole cached product list, not only the visible rows. The quantity comes
        /// from the default warehouse: 1 uses the MP stock, 2 uses the PE stock and anything else
        /// uses the PA stock. The barcode cell holds just the apostrophe when there is no main
        /// barcode.
        /// </summary>
        private void mnExportarTabelaExcel_Click(object sender, RoutedEventArgs e)
        {
            var excel = new XLWorkbook();
            excel.AddWorksheet("Produtos");
            var ws = excel.Worksheet("Produtos");

            ws.Column("A").Width = 28;
            ws.Column("B").Width = 50;
            ws.Column("C").Width = 50;
            ws.Column("D").Width = 14;
            ws.Column("E").Width = 10;
            ws.Column("F").Width = 10;
            ws.Column("G").Width = 19;

            int plinnxls = 1;

            ws.Cell("A" + plinnxls.ToString()).Value = "Código";
            ws.Cell("B" + plinnxls.ToString()).Value = "Descrição";
            ws.Cell("C" + plinnxls.ToString()).Value = "Descrição Reduzida";
            ws.Cell("D" + plinnxls.ToString()).Value = "Quantidade";
            ws.Cell("E" + plinnxls.ToString()).Value = "Unidade";
            ws.Cell("F" + plinnxls.ToString()).Value = "Preço";
            ws.Cell("G" + plinnxls.ToString()).Value = "Codigo de Barra";
            foreach (classProduto i in sProduto.ListProduto)
            {
                plinnxls++;
                ws.Cell("A" + plinnxls.ToString()).Value = "'" + i.codigo;
                ws.Cell("B" + plinnxls.ToString()).Value = i.descricao;
                ws.Cell("C" + plinnxls.ToString()).Value = i.desc_reduzida;
                ws.Cell("D" + plinnxls.ToString()).Value = i.ax_padrao == 1 ? i.qtd_estq_mp : (i.ax_padrao == 2 ? i.qtd_estq_pe : i.qtd_estq_pa);
                ws.Cell("E" + plinnxls.ToString()).Value = i.unid_uso;
                ws.Cell("F" + plinnxls.ToString()).Value = string.Format(cultura, "{0:C2}", i.valor_venda);
                ws.Cell("G" + plinnxls.ToString()).Value = "'" + (string.IsNullOrEmpty(i.cod_barra_princ) ? "" : i.cod_barra_princ);
            }
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = "Produtos.xlsx";
                saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                if (saveFileDialog.ShowDialog() == true)
                {
                    excel.SaveAs(saveFileDialog.FileName);
                }

            }
            catch (Exception error)
            {
                if (error.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info",
                       MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
        }
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://youtu.be/PCMTxfSiyqM");
            }
            catch (Exception) { }
        }
        private void edtQtd_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }
        /// <summary>
        /// Sets the one-shot unlimited flag and closes the context menu, then searches.
        /// BuscaProduto clears the flag afterwards, in the "T"/"S" branch only.
        /// </summary>
        private async void mnTodoProdCad_Click(object sender, RoutedEventArgs e)
        {
            SemLimiteNaPesquisa = true;
            gridMenu.IsOpen = false;
            AuxTelas.AllowUIToUpdate();
            await BuscaProduto();
        }
        /// <summary>
        /// Opens the quantity dialog in replace mode for the selected list item, filled with its
        /// current quantity.
        /// </summary>
        private void mnEditarQtd_Click(object sender, RoutedEventArgs e)
        {
            ListaSeparacao prod = GridTabSeparacao.SelectedItem as ListaSeparacao;
            if (prod == null) return;
            TabelaChamado = "TabSeparacao";
            EditarQtd = true;
            edtQtdSeparar.Value = prod.qtd;
            txtDescProdSeparacao.Text = prod.codigo + " - " + prod.descricao;
            GridQtdSeparacao.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Removes the item and re-marks the product grid so its row loses the green colour. When
        /// the list becomes empty, the whole separation panel is hidden.
        /// </summary>
        private void mnApagarItem_Click(object sender, RoutedEventArgs e)
        {
            ListaSeparacao prod = GridTabSeparacao.SelectedItem as ListaSeparacao;
            if (prod == null) return;
            myListaSeparacao.Remove(prod);
            GridTabSeparacao.Items.Refresh();
            RemarcaTabela();
            if (myListaSeparacao.Count == 0)
            {
                EscondeTabelaSeparacao();
            }
        }
        /// <summary>
        /// Resets the separation panel. The list is emptied before RemarcaTabela runs, and the grid
        /// is still visible at that point, so every product goes back to "F". Running it after
        /// hiding the grid would skip the re-marking and leave old marks behind. Widths, menus and
        /// the quantity toggle then go back to their defaults.
        /// </summary>
        private void EscondeTabelaSeparacao()
        {
            myListaSeparacao = new ObservableCollection<ListaSeparacao>();
            GridTabSeparacao.Items.Refresh();
            GridTabSeparacao.ItemsSource = null;
            RemarcaTabela();
            GridTabSeparacao.Visibility = Visibility.Hidden;
            GridTabProduto.Columns[1].Visibility = Visibility.Hidden;
            mnCriarLista.Visibility = Visibility.Visible;
            mnSeparar.Visibility = Visibility.Hidden;
            menuListaSeparacao.Visibility = Visibility.Hidden;
            SeparadorTabelas.Visibility = Visibility.Hidden;
            btnFecharTabelaSep.Visibility = Visibility.Hidden;
            gridAuxSeparacao.Width = new GridLength(0, GridUnitType.Auto);
            gridPrincipal.Width = new GridLength(1, GridUnitType.Star);
            tgSoliQtd.trocaStatus(false);
            GridTabProduto.Items.Refresh();
            EditarQtd = false;
        }
    }
}
