/*
 * Shows third-party stock grouped by incoming NFe: GridCliente lists the notes and GridProduto
 * lists the products of the selected note, with a photo panel for the selected product.
 * BuscaCliente runs the note query from cbxTipoBusca and an optional column filter kept in TEXTO
 * and COLUNA, which mnFiltrarPro_Click fills from the clicked cell. Product rows can open details,
 * where a short DispatcherTimer fills the nested grids once the fetched detail list is ready. The
 * shared row field tracks which row has details open, and the static apps.id_produto carries a
 * product id into the cad_produto dialog. The selected note can also be exported to an Excel sheet
 * with a company header.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
#region
using global::ViewModel;
using EvreVik.ViewModel;
using EvreVik.Email;
using EvreVik.Selects;
using SharedVariables;
using ClosedXML.Excel;
using System.Diagnostics.CodeAnalysis;
#endregion
namespace EvreVik
{
    /// <summary>
    /// Interaction logic for EstoqueTerceiros.xaml
    /// </summary>
    public partial class EstoqueTerceiros : Window
    {
        /// <summary>
        /// Replaced each time a row's details are opened; it is a field so that
        /// dispatcherTimer_Tick can stop the instance that raised it.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// The active manual filter: COLUNA is a column's SortMemberPath and TEXTO its value.
        /// BuscaCliente appends an operator to COLUNA only for the duration of one query, e.g.
        /// "razaosocial" becomes "razaosocial like " with TEXTO "%abc%".
        /// </summary>
        string TEXTO = "", COLUNA = "";
        /// <summary>
        /// Last DataGridRow whose details were toggled; used to hide the earlier details and as the
        /// root that dispatcherTimer_Tick searches.
        /// </summary>
        private DataGridRow row = null;

        App app = Application.Current as App;

        ClassUpdate sql = new ClassUpdate();
        /// <summary>
        /// Loads, saves and deletes product photos by product id, and writes the logo bytes used by
        /// the Excel export.
        /// </summary>
        classFoto auxFoto = new classFoto();

        SelectFone s_Fone                      = new SelectFone();
        /// <summary>
        /// Each catch block that reports an error passes it the method name and the full exception
        /// text.
        /// </summary>
        EnviaEmailSSL e_email                  = new EnviaEmailSSL();
        SelectsClifor s_clifor                 = new SelectsClifor();
        classAuxiliarTelas Aux                 = new classAuxiliarTelas();
        SelectCongGeraisLogo sGerais           = new SelectCongGeraisLogo();
        /// <summary>
        /// Holds the last results of each query in its List properties; every Busca call is awaited
        /// before the matching list is bound, so the fetch must come before the bind.
        /// </summary>
        SelectEstoqueTerceiros sEstoqTerceiros = new SelectEstoqueTerceiros();

        public EstoqueTerceiros()
        {
            InitializeComponent();
            // Runs the first search as soon as the controls exist; being async void, the
            // constructor returns before the data arrives.
            BuscaCliente();
        }

        /// <summary>
        /// Builds the filter, awaits the query and binds the result to GridCliente, then empties
        /// the product grid and resets the photo. Because it is async void, a caller cannot await
        /// it, and exceptions from the query are not caught here.
        /// </summary>
        private async void BuscaCliente()
        {
            Boolean Devolvido = false;
            // Index 0 searches returned stock and index 1 not returned; any other index, such as
            // -1 with nothing selected, leaves false.
            if (cbxTipoBusca.SelectedIndex == 0) Devolvido = true;
            if (cbxTipoBusca.SelectedIndex == 1) Devolvido = false;

            // COLUNA is given an operator below; restoring it after the query keeps repeated
            // searches from stacking suffixes such as "num_nfe = =".
            string bkpColuna = COLUNA;

            // These null checks let the method run while the named controls are not assigned yet,
            // as can happen when a handler fires during XAML loading.
            if (chkColunaBusca != null)
            {
                if (chkColunaBusca.IsChecked == true)
                {
                    TEXTO = edtBusca.Text.Trim();

                    // For the note number: empty text drops the filter and hides the filter panel;
                    // text that is not an integer shows a message, and the query below still runs;
                    // otherwise the text is rewritten through Aux.StringToInt.
                    if (COLUNA.Equals("num_nfe"))
                    {
                        if (edtBusca.Text.Equals(""))
                        {
                            edtBusca.Text = "";
                            TEXTO         = "";
                            COLUNA        = "";

                            gridFiltrar.Visibility = Visibility.Hidden;
                        }
                        else if(Aux.IsInteiro(TEXTO) == false)
                        {
                            MessageBox.Show("O Valor informado para a pesquisa não é válido para o campo Nº da NFe! O Campo Nº NFe aceita apenas números!", "SSL - Validação", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            TEXTO = Aux.StringToInt(TEXTO).ToString();
                        }
                    }

                    // Company name matches by substring with wildcards on both sides; the emission
                    // date has its slashes turned into dots, so dd/mm/yyyy becomes dd.mm.yyyy; any
                    // other column matches by equality.
                    if (COLUNA.Equals("razaosocial"))
                    {
                        COLUNA += " like ";
                        TEXTO   = "%" + edtBusca.Text + "%";
                    }
                    else if (COLUNA.Equals("data_emissao"))
                    {
                        TEXTO  = edtBusca.Text.Replace("/", ".");
                        COLUNA += " =";
                    }
                    else
                    {
                        COLUNA += " =";
                    }    
                }
            }

            if(edtBusca != null)
            {
                // Passes both the raw trimmed text and the column/value pair; with the checkbox
                // off, COLUNA and TEXTO go through unchanged, which after chkColunaBusca_Unchecked
                // means empty.
                await sEstoqTerceiros.BuscaEstoqTerceiroCliente(apps.StrConn, Devolvido, edtBusca.Text.Trim(), COLUNA, TEXTO);

                COLUNA = bkpColuna;

                GridCliente.ItemsSource = sEstoqTerceiros.ListEstoqTerceiroCliente;

                // The product list belongs to the previous note selection, so it is cleared until
                // a note is selected again.
                GridProduto.ItemsSource = null;

                // Id 0 stands for no selected product; when SelectFoto returns null for it, the
                // placeholder image is shown.
                CarregaFoto(0);
            }
        }

        private void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cbxTipoBusca_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching between returned and not returned reruns the search with the current
            // filter.
            BuscaCliente();
        }

        #region "GridPrincipal - Ações"

        /// <summary>
        /// Offers the Desktop with the product code as the file name. The photo bytes are read from
        /// the database only after the user confirms a path; cancelling returns without a message.
        /// Errors are emailed and then shown.
        /// </summary>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            if (GridProduto.SelectedItem is ClassEstoqTerceiroProdutos item)
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                try
                {
                    var saveFileDialog =
                        new Microsoft.Win32.SaveFileDialog { InitialDirectory = folder, FileName = item.codigo + ".jpg", Filter = "Imagem file (*.jpg)|*.jpg" };

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // WriteAllBytes replaces any existing file at the chosen path.
                        File.WriteAllBytes(saveFileDialog.FileName, await auxFoto.SelectByteFoto(item.id_prod, apps.StrConn));
                    }
                    else
                        return;

                    MessageBox.Show("O Arquivo foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (Exception caught)
                {
                    e_email.EnviaErro("EstoqueTerceiros - SalvarFoto_Click()", caught.ToString());
                    MessageBox.Show(caught.Message);
                }
            }
        }
        // remover foto

        private async void ApgFoto_Click(object sender, RoutedEventArgs e)
        {
            if (GridProduto.SelectedItem is ClassEstoqTerceiroProdutos item)
            {
                try
                {
                    // Only Yes deletes. No, or closing the box, leaves the photo in place.
                    MessageBoxResult result = MessageBox.Show("Deseja apagar está Foto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    switch (result)
                    {
                        case MessageBoxResult.Yes: // REMOVE A FOTO DO BANCO DE DADOS.        

                            // The placeholder is set only after the delete completes; if the
                            // delete throws, the current image stays and the catch reports the
                            // error.
                            await auxFoto.ExcluirtFoto(item.id_prod, apps.StrConn);

                            myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                            break;
                        case MessageBoxResult.No: // NÃO REMOVE
                            break;
                    }
                }
                catch (Exception caught)
                {
                    e_email.EnviaErro("EstoqueTerceiros - ApgFoto_Click()", caught.ToString());
                    MessageBox.Show(caught.Message);
                }
            }
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // Reruns the search with whatever filter is active.
            BuscaCliente();
        }

        #endregion

        #region "GridPrincipal - Busca Manual"

        private void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clearing the filter state before searching makes the next query unfiltered.
            edtBusca.Text = "";
            TEXTO         = "";
            COLUNA        = "";
            gridFiltrar.Visibility = Visibility.Hidden;
            BuscaCliente();
        }

        private void edtBusca_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the Return key starts a search; other keys just edit the text.
            if(e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return) BuscaCliente();
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaCliente();
        }

        /// <summary>
        /// Turns the clicked cell of GridCliente into a filter: its displayed text becomes TEXTO,
        /// the column's SortMemberPath becomes COLUNA, and the header labels the checkbox. Any
        /// exception unchecks the filter and hides its panel. When a column is known, the filter is
        /// shown and the search reruns.
        /// </summary>
        private async void mnFiltrarPro_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClassEstoqTerceiroCliente item = GridCliente.SelectedItem as ClassEstoqTerceiroCliente;
                if (item != null)
                {
                    if (GridCliente.CurrentCell.Column != null)
                    {
                        // Content that is not a TextBlock makes the cast yield null, and reading
                        // Text then throws into the catch below.
                        TEXTO = (GridCliente.CurrentCell.Column.GetCellContent(item) as TextBlock).Text;
                        COLUNA = GridCliente.CurrentCell.Column.SortMemberPath;
                        chkColunaBusca.Content = GridCliente.CurrentCell.Column.Header.ToString();

                        // Note numbers are normalized the same way BuscaCliente normalizes typed
                        // input.
                        if (COLUNA.Equals("num_nfe")) TEXTO = Aux.StringToInt(TEXTO).ToString();
                    }
                }
            }
            catch (Exception caught)
            {
                chkColunaBusca.IsChecked = false;
                gridFiltrar.Visibility = Visibility.Hidden;
                return;
            }

            // COLUNA keeps its earlier value when no item or column was found, so a previously
            // chosen column is searched again.
            if (!COLUNA.Equals(""))
            {
                chkColunaBusca.IsChecked = true;
                gridFiltrar.Visibility = Visibility.Visible;
                // TEXTO may still hold a wildcard-wrapped value from an earlier company-name
                // search, e.g. "%abc%", so the percent signs are removed before it is shown for
                // editing.
                edtBusca.Text = TEXTO.Replace("%", "");

                BuscaCliente();
            }
        }

        #endregion

        #region "Propiedades form - Alt Shift x"

        private void GridCliente_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void GridCliente_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel handling for the grid is delegated to the mouse helper.
            mouse.PreviewMouseWheel(GridCliente, e);
        }

        private async void GridCliente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GridCliente.SelectedItem is ClassEstoqTerceiroCliente item)
            {
                // Loads the products of the selected note by its id_nfe_entrada, then binds the
                // refreshed list.
                await sEstoqTerceiros.BuscaEstoqTerceiroProdutos(apps.StrConn, item.id_nfe_entrada);

                GridProduto.ItemsSource = sEstoqTerceiros.ListEstoqTerceiroProdutos;
            }
        }

        #endregion

        #region GridProduto

        /// <summary>
        /// Titles the copy item after the current column using the current culture's title case,
        /// e.g. header "descrição" gives "Copiar Descrição...". TextInfo.ToTitleCase leaves words
        /// that are entirely upper case unchanged. Any exception hides the copy item.
        /// </summary>
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                gridMenuProd.Visibility = Visibility.Visible;
                MnCopiar.Visibility     = Visibility.Visible;

                if (GridProduto.CurrentCell.Column != null)
                {
                    string ColHeader    = GridProduto.CurrentCell.Column.Header.ToString();
                    System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                    System.Globalization.TextInfo textInfo = cultureInfo.TextInfo;

                    MnCopiar.Header = "Copiar " + textInfo.ToTitleCase(ColHeader) + "...";
                }
            }
            catch (Exception caught)
            {
                MnCopiar.Visibility = Visibility.Hidden;
            }

        }

        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridProduto, e);
        }

        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GridProduto.SelectedItem is ClassEstoqTerceiroProdutos _item)
            {
                CarregaFoto(_item.id_prod);
            }
        }

        /// <summary>
        /// The new thread only posts the work back to the UI dispatcher, so the photo query and
        /// image assignment run on the UI thread. The loader is shown while SelectFoto is awaited,
        /// and a null result falls back to the placeholder image.
        /// </summary>
        private void CarregaFoto(int id_prod)
        {
            var th = new Thread(() =>
            {
                // As a background thread it cannot keep the process alive; it ends right after
                // posting the delegate.
                Thread.CurrentThread.IsBackground = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new Action(async delegate ()
                    {
                        LoaderImage2.Visibility = Visibility.Visible;

                        myFoto.Source = await auxFoto.SelectFoto(id_prod, apps.StrConn);

                        if (myFoto.Source == null)
                        {
                            myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        }

                        LoaderImage2.Visibility = Visibility.Hidden;
                    }
                    )
                );
            });
            th.Start();
        }

        /// <summary>
        /// Copies the displayed text of the current cell. The first displayed column is skipped,
        /// cells whose content is not a TextBlock are skipped, and clipboard exceptions are
        /// swallowed, so a failed copy is silent.
        /// </summary>
        private void MnCopiar_Click(object sender, RoutedEventArgs e)
        {
            if (GridProduto.SelectedItem is ClassEstoqTerceiroProdutos item)
            {
                if (GridProduto.CurrentCell.Column == null)
                    return;
                int index = GridProduto.CurrentCell.Column.DisplayIndex;

                if (index == 0) return; // SE O CLIQUE FOR NO INDEXADOR DO PRODUTO NÃO COPIA.

                var celula = GridProduto.CurrentCell.Column.GetCellContent(item) as TextBlock;
                if (celula == null)
                    return;
                string copiarTexto = celula.Text;

                try
                {
                    Clipboard.SetDataObject(copiarTexto);
                }
                catch (Exception caught)
                {
                }
            }
        }

        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            if (GridProduto.SelectedItem is ClassEstoqTerceiroProdutos item)
            {
                // The product dialog reads the product to open from this static field.
                apps.id_produto = item.id_prod;

                AbreCadastro();
            }
        }

        /// <summary>
        /// Opens cad_produto modally under this window's owner. On an OK result the photo is
        /// reloaded for the id the dialog left in apps.id_produto. Either way the id is reset to 0,
        /// so a later opening does not reuse it.
        /// </summary>
        private void AbreCadastro()
        {
            cad_produto V_cad = new cad_produto() { Owner = this.Owner };

            if (V_cad.ShowDialog() == true)
            {
                // The id is copied first because the posted delegate runs after apps.id_produto
                // has already been set to 0 below.
                int varProd = apps.id_produto;

                var th = new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new Action(async delegate ()
                        {
                            LoaderImage2.Visibility = Visibility.Visible;

                            myFoto.Source = await auxFoto.SelectFoto(varProd, apps.StrConn);

                            if (myFoto.Source == null)
                            {
                                myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                            }

                            LoaderImage2.Visibility = Visibility.Hidden;
                        }
                        )
                    );
                });
                th.Start();

                apps.id_produto = 0;
            }
            else
            {
                apps.id_produto = 0;
            }
        }
        #endregion

        #region "Detalhes Produtos"
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        { }

        /// <summary>
        /// Reaches the grid through the menu item's ContextMenu and its PlacementTarget. The row
        /// for the selected item then has its details toggled, and the detail list is loaded for
        /// its note and product.
        /// </summary>
        private async void VisProdDetalhe_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)menuItem.Parent;
            DataGrid item = (DataGrid)contextMenu.PlacementTarget;
            if (item.SelectedCells.Count == 0 || GridProduto.SelectedItem == null) return;
            ClassEstoqTerceiroProdutos itemDetalhe = (ClassEstoqTerceiroProdutos)item.SelectedCells[0].Item;

            #region "Fecha detalhes"
            // Hiding the earlier row first means that using this item again on the same row finds
            // Hidden and shows the details again, so this action opens details rather than closing
            // them.
            if (row != null)
                row.DetailsVisibility = Visibility.Hidden;
            #endregion

            #region "Ativa detalhes da Selecionado"
            row = (DataGridRow)GridProduto.ItemContainerGenerator.ContainerFromItem(GridProduto.SelectedItem);

            // Busca base de detalhe
            await sEstoqTerceiros.BuscaEstoqTercProdDetalhe(apps.StrConn, itemDetalhe.id_nfe_entrada, itemDetalhe.id_prod);

            // Liga ou desliga detalhe
            if (row.DetailsVisibility == Visibility.Visible)
                row.DetailsVisibility = Visibility.Hidden;
            else
                row.DetailsVisibility = Visibility.Visible;
            #endregion

            #region "Timer que carrega os detalhes"
            // The 10 ms delay lets the details template be created before its nested DataGrids are
            // searched in the visual tree.
            if (row.DetailsVisibility == Visibility.Visible)
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
                dispatcherTimer.Start();
            }
            #endregion
        }

        // Evento duplo click na linha da grid
        private async void RowDoubleClick(object sender, RoutedEventArgs e)
        {
            #region "Fecha detalhes anterior caso esteja aberto."
            // A double-click on a row closes details opened on a different row, toggles its own,
            // and then fetches the detail data.
            DataGridRow rowAnterior = null;
            if (row != null) rowAnterior = row;
            #endregion

            #region "Ativa detalhes da Selecionado"
            row = (DataGridRow)sender;

            // Força fechar detalhes aberto
            if (rowAnterior != null && rowAnterior != row)
            {
                rowAnterior.DetailsVisibility = Visibility.Hidden;
            }
            // Null if the row's DataContext is not a product item; the fetch below reads its
            // fields.
            ClassEstoqTerceiroProdutos Item = row.DataContext as ClassEstoqTerceiroProdutos;

            // Liga ou desliga detalhe
            row.DetailsVisibility = row.DetailsVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;

            // Busca base de detalhe
            await sEstoqTerceiros.BuscaEstoqTercProdDetalhe(apps.StrConn, Item.id_nfe_entrada, Item.id_prod);
            #endregion

            #region "Timer que carrega os detalhes"
            // The timer starts only after the detail fetch is awaited, so the tick binds data that
            // is already loaded.
            if (row.DetailsVisibility == Visibility.Visible)
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
                dispatcherTimer.Start();
            }
            #endregion
        }

        // Evento timer ao abrir detalhes sincroniza os resultados
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopping at once makes each timer fire a single time.
            dispatcherTimer.Stop();

            // The search is lazy and runs inside the loop, so any exception it throws is swallowed
            // by the catch below along with binding errors.
            var dataGrids = FindVisualChildren<DataGrid>(row);
            try
            {
                foreach (DataGrid grid in dataGrids)
                {
                    // Every DataGrid found in the row, at any depth, gets the same detail list.
                    grid.ItemsSource = sEstoqTerceiros.ListEstoqTercProdDetalhe;
                    grid.Items.Refresh();
                }
            }
            catch (Exception caught) { }
        }

        /// <summary>
        /// Walks the visual tree depth first from depObj's children, yielding each match before its
        /// own descendants and still searching inside matches. A null root yields nothing, and the
        /// root itself is never yielded.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(FrameworkElement depObj) where T : FrameworkElement
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = (FrameworkElement)VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        #endregion


        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

        }

        private async void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            // Builds a workbook with one sheet named after the note number, a company header in
            // rows 1 to 5, the note's header in rows 7 and 8, and its products from row 11. The
            // file is written only when a save path is chosen.
            if (GridCliente.SelectedItem is ClassEstoqTerceiroCliente Cliente)
            {
                System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                var workbook = new XLWorkbook();
                workbook.AddWorksheet("NFe Nº" + Cliente.num_nfe.ToString());
                var ws = workbook.Worksheet("NFe Nº" + Cliente.num_nfe.ToString());
                string myEmpresa = "";

                System.Globalization.TextInfo textInfo = cultureInfo.TextInfo;

                // Company data, phones and logo configuration are read first; the values passed
                // here are the queries' own selectors and are used as they stand.
                ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(apps.StrConn, "M", "ID", "-1");
                ObservableCollection<classFone> Fone = await s_Fone.ListaFone(apps.StrConn, -1, 1);
                ObservableCollection<classConfigGeral_Logo> Logo = await sGerais.ListaGerais(apps.StrConn);
                // The logo is written without an extension, but only a file at this path plus
                // ".jpg" is inserted below, so whether a logo appears depends on what
                // SalvaByteArrayFoto writes.
                string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\Logo";

                #region "Insere Logomarca"
                // Each logo row is written to the same path, so the last one is what remains on
                // disk.
                foreach (classConfigGeral_Logo item in Logo)
                {
                    auxFoto.SalvaByteArrayFoto(myLogo, item.logo);
                }
                #endregion

                try
                {
                    #region "Insere cabeçalho dados EMPRESA."
                    myLogo = myLogo + ".jpg";
                    if (File.Exists(myLogo))
                    {
                        string imagePath = myLogo;

                        // The picture is anchored at A1 and set to 193 by 100 pixels, and A1:A5 is
                        // merged to frame it.
                        var image = ws.AddPicture(imagePath).MoveTo(ws.Cell("A1")).Scale(1);
                        image.Width = 193;
                        image.Height = 100;
                    }

                    ws.Range("A1:A5").Merge();
                    ws.Cell("A1").Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    ws.Cell("A1").Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;

                    // Each record rewrites B1 to B4, so with several records the last one shows.
                    // Text is lowered before title casing so that stored upper case becomes, e.g.,
                    // "SAO JOAO" to "Sao Joao".
                    foreach (classListClifor item in MeusDados)
                    {
                        myEmpresa = item.razaosocial.ToLower();

                        ws.Cell("B1").Value = textInfo.ToTitleCase(myEmpresa);
                        ws.Range("B1:G1").Row(1).Merge();

                        ws.Cell("B2").Value = textInfo.ToTitleCase("Rua: " + (item.logradouro + ", " + item.numero).ToLower());
                        ws.Range("B2:G2").Row(1).Merge();

                        ws.Cell("B3").Value = textInfo.ToTitleCase(("Bairro: " + item.bairro + " CEP: " + item.cep).ToLower());
                        ws.Range("B3:G3").Row(1).Merge();

                        // The state code is appended after title casing, so it keeps its stored
                        // case.
                        ws.Cell("B4").Value = textInfo.ToTitleCase((item.cidade + " - ").ToLower()) + item.uf + " - Brasil";
                        ws.Range("B4:G4").Row(1).Merge();
                    }

                    foreach (classFone item in Fone)
                    {
                        // Each phone overwrites B5, so only the last one listed remains.
                        ws.Cell("B5").Value = "Fone: " + textInfo.ToTitleCase(("(" + item.ddd + ") " + item.numerofone).ToLower());
                        ws.Range("B5:G5").Row(1).Merge();
                    }
                    ws.Range("A1:D1").Style.Font.SetBold();
                    #endregion

                    // CABEÇALHO INFORMAÇÃO DO CLIENTE DA NFE.
                    #region "Insere cabeçalho titulo"
                    ws.Range("A7:C7").Style.Border.TopBorder = XLBorderStyleValues.Thin;
                    // Row 7 holds the note headings and row 8 its values; left borders run one
                    // column further, to D, so the left edge of D closes the table on the right of
                    // C.
                    ws.Range("A7:C7").Style.Border.TopBorderColor = XLColor.Black;
                    ws.Range("A7:C7").Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    ws.Range("A7:C7").Style.Border.BottomBorderColor = XLColor.Black;
                    ws.Range("A7:D7").Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                    ws.Range("A7:D7").Style.Border.LeftBorderColor = XLColor.Black;
                    ws.Range("A7:C7").Style.Font.SetBold();
                    ws.Range("A7:C7").Style.Fill.BackgroundColor = XLColor.FromArgb(183, 222, 232);
                    ws.Cell("A7").Value = "Nº da NFe";
                    ws.Cell("B7").Value = "Razão Social";
                    ws.Cell("C7").Value = "Data Emissão NFe";


                    ws.Range("A8:C8").Style.Border.TopBorder = XLBorderStyleValues.Thin;
                    ws.Range("A8:C8").Style.Border.TopBorderColor = XLColor.Black;
                    ws.Range("A8:C8").Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    ws.Range("A8:C8").Style.Border.BottomBorderColor = XLColor.Black;
                    ws.Range("A8:D8").Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                    ws.Range("A8:D8").Style.Border.LeftBorderColor = XLColor.Black;
                    ws.Cell("A8").Value = Cliente.num_nfe;
                    ws.Cell("B8").Value = Cliente.razaosocial;
                    // The date is the current culture's short form, written as a string with a
                    // leading apostrophe.
                    ws.Cell("C8").Value = "'" + Cliente.data_emissao.ToShortDateString();
                    ws.Range("A8:C8").Style.Fill.BackgroundColor = XLColor.FromArgb(220, 230, 241);

                    #endregion
                    
                    #region "Insere cabeçalho itens produtos"

                    // Product headings go in row 10; left borders extend to G so the left edge of
                    // G closes the table after column F.
                    ws.Range("A10:F10").Style.Border.TopBorder = XLBorderStyleValues.Thin;
                    ws.Range("A10:F10").Style.Border.TopBorderColor = XLColor.Black;
                    ws.Range("A10:F10").Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                    ws.Range("A10:F10").Style.Border.BottomBorderColor = XLColor.Black;
                    ws.Range("A10:G10").Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                    ws.Range("A10:G10").Style.Border.LeftBorderColor = XLColor.Black;
                    ws.Range("A10:F10").Style.Font.SetBold();
                    ws.Range("A10:F10").Style.Fill.BackgroundColor = XLColor.FromArgb(183, 222, 232);

                    ws.Cell("A10").Value = "Código";
                    ws.Cell("B10").Value = "Descrição";
                    ws.Cell("C10").Value = "Qtd. Recebida";
                    ws.Cell("D10").Value = "Qtd. Devolvida";
                    ws.Cell("E10").Value = "Qtd. Faltante";
                    ws.Cell("F10").Value = "Unidade";

                    ws.Column("A").Width = 28;
                    ws.Column("B").Width = 46;
                    ws.Column("C").Width = 16;
                    ws.Column("D").Width = 16;
                    ws.Column("E").Width = 16;
                    ws.Column("F").Width = 9;
                    #endregion

                    // BUSCA OS PRODUTO DO CLIENTE NA NFE
                    #region "Inserir Produtos"

                    int row = 11, Cor = 0;
                    // The local row declared above hides the row field and starts at 11, just
                    // below the headings. Odd rows are shaded light blue and even rows white, e.g.
                    // row 11 blue, row 12 white.
                    await sEstoqTerceiros.BuscaEstoqTerceiroProdutos(apps.StrConn, Cliente.id_nfe_entrada);
                    foreach (ClassEstoqTerceiroProdutos produto in sEstoqTerceiros.ListEstoqTerceiroProdutos)
                    {
                        Cor = 1;
                        if (row % 2 == 0) Cor = 0;

                        ws.Cell("A" + row).Value = produto.codigo;
                        ws.Cell("A" + row).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                        ws.Cell("B" + row).Value = produto.descricao;
                        // Quantities are formatted with two decimals and group separators of the
                        // current culture, e.g. 1234.5 gives "1,234.50" in en-US or "1.234,50" in
                        // pt-BR.
                        ws.Cell("C" + row).Value = string.Format("{0:N2}", produto.qtd_recebida);
                        ws.Cell("D" + row).Value = string.Format("{0:N2}", produto.qtd_devolvida);
                        ws.Cell("E" + row).Value = string.Format("{0:N2}", produto.qtd_faltante);
                        ws.Cell("F" + row).Value = produto.unidade;

                        ws.Range($"A{row}:F{row}").Style.Fill.BackgroundColor = Cor == 1 ? XLColor.FromArgb(220, 230, 241) : XLColor.FromArgb(255, 255, 255);

                        // @Margens
                        ws.Range($"A{row}:F{row}").Style.Border.BottomBorder = XLBorderStyleValues.Thin;
                        ws.Range($"A10:A{row}").Style.Border.BottomBorderColor = XLColor.Black;

                        ws.Range($"A{row}:G{row}").Style.Border.LeftBorder = XLBorderStyleValues.Thin;
                        ws.Range($"A{row}:G{row}").Style.Border.LeftBorderColor = XLColor.Black;

                        // ADICIONA MAIS UMA LINHA
                        row++;
                    }
                    #endregion

                    // Cancelling skips SaveAs, but control still reaches the closing message
                    // below.
                    var saveFileDialog =
                        new Microsoft.Win32.SaveFileDialog { InitialDirectory = folder, FileName = "Produtos do Cliente.xlsx", Filter = "Excel file (*.xlsx)|*.xlsx" };

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        workbook.SaveAs(saveFileDialog.FileName);
                    }
                }
                catch (Exception caught)
                {
                    // An exception whose text contains this Portuguese file-in-use phrase
                    // shows the file-in-use message. Any other exception is reported and its
                    // message shown. Both return before the closing message below.
                    if (caught.ToString().Contains("porque ele está sendo usado por outro processo"))
                    {
                        MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    e_email.EnviaErro("EstoqueTerceiros - btnExportar_Click()", caught.ToString());
                    MessageBox.Show(caught.Message);
                    return;
                }

                // Shown after the try block completes, whether or not a file was saved.
                MessageBox.Show("O Arquivo foi.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Export needs a note selected in GridCliente.
                MessageBox.Show("Escolha um cliente na tabela para poder exportar para Excel", "SSL - Validação", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

    }
}
