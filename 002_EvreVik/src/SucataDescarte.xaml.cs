/*
 * Window that lists products held in scrap/discard stock, shows each one's photo, and lets the
 * user save the photo, open the product record, delete a scrap entry, or return part of its
 * quantity to standard stock. BuscaSucata fills sSucata.ListSucata from the database using the
 * search box text and binds it to GridTabProduto, and the grid's selection drives the photo
 * preview through the shared Id_Produto field. Deletion and returns send SQL through Update.ExcSql
 * and then change the bound list in place. The grid is redrawn afterwards instead of being
 * reloaded from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ViewModel;
using EvreVik.Selects;
using EvreVik.Email;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using Npgsql;
using System.Diagnostics.CodeAnalysis;
using EvreVik.sql_Insert;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for SucataDescarte.xaml
    /// </summary>
    public partial class SucataDescarte : Window
    {
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        classFoto auxFoto = new classFoto();
        SelectSucata sSucata = new SelectSucata();
        ClassUpdate Update = new ClassUpdate();
        InsertEstoque inEstoque = new InsertEstoque();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        App app = Application.Current as App;
        /// <summary>
        /// Id of the product selected in the grid, set on selection change and read by CarregaFoto
        /// when its queued UI action runs.
        /// </summary>
        int Id_Produto = 0;

        public SucataDescarte()
        {
            InitializeComponent();
            GridDevolverSucata.Visibility = Visibility.Collapsed;
            BuscaSucata();
        }
        /// <summary>
        /// Runs the scrap query filtered by edtBusca.Text; the grid is rebound only after the
        /// await, so it shows the list that ListaSucata left in sSucata.ListSucata.
        /// </summary>
        private async void BuscaSucata()
        {
            await sSucata.ListaSucata(SharedVariables.apps.StrConn, edtBusca.Text);
            GridTabProduto.ItemsSource = sSucata.ListSucata;
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            BuscaSucata();
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaSucata();
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search, so typing alone does not query the database on
            // every key.
            if (e.Key == Key.Return)
                BuscaSucata();
        }

        private void GridTabProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridTabProduto, e);
        }

        private void GridTabProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classSucataDescarte item = GridTabProduto.SelectedItem as classSucataDescarte;
            // Selection can become null when the grid is cleared or the selected item is removed,
            // so the photo is not reloaded then.
            if (item == null) return;
            Id_Produto = item.id_prod;
            CarregaFoto();
        }

        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            classSucataDescarte item = GridTabProduto.SelectedItem as classSucataDescarte;
            if (item == null) return;
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            try
            {

                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();

                saveFileDialog.InitialDirectory = folder;
                // The suggested file name is the product code plus ".jpg", and the default folder
                // is the user's desktop.
                saveFileDialog.FileName = item.codigo + ".jpg";
                saveFileDialog.Filter = "Imagem file (*.jpg)|*.jpg";

                if (saveFileDialog.ShowDialog() == true)
                {
                    // The photo bytes are read by id_prod only after the user confirms a path, so
                    // cancelling the dialog makes no database call.
                    System.IO.File.WriteAllBytes(saveFileDialog.FileName, await auxFoto.SelectByteFoto(item.id_prod, SharedVariables.apps.StrConn));

                    MessageBox.Show("O Arquivo foi salvo no local especificado!",
                        "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog, the query or the file write is sent through EnviaErro
                // with this method's name and the full exception text, then shown to the user.
                e_email.EnviaErro("SucataDescarte - SalvarFoto_Click()", ex.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        private void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking hides both the filter panel and the checkbox itself.
            gridFiltrar.Visibility = Visibility.Collapsed;
            chkColunaBusca.Visibility = Visibility.Collapsed;
            chkColunaBusca.IsChecked = false;
        }
        private void CarregaFoto()
        {
            // The new background thread only queues the work on the UI dispatcher, so the photo
            // query is started and awaited from the UI thread, and the image controls are updated
            // there.
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                {
                    LoaderImage2.Visibility = Visibility.Visible;
                    myFoto.Source = await auxFoto.SelectFoto(Id_Produto, SharedVariables.apps.StrConn);

                    // A null photo from SelectFoto is replaced by the packaged "semfoto"
                    // placeholder image.
                    if (myFoto.Source == null)
                    {
                        myFoto.Source = new BitmapImage(
                        new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                    }
                    LoaderImage2.Visibility = Visibility.Collapsed;
                }));
            }).Start();
        }

        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            classSucataDescarte item = GridTabProduto.SelectedItem as classSucataDescarte;
            if (item == null) return;

            // The selected product id is handed to cad_produto through
            // SharedVariables.apps.id_produto, so it must be set before the dialog is created; the
            // dialog's result is not used.
            SharedVariables.apps.id_produto = item.id_prod;
            cad_produto cad = new cad_produto()
            {
                Owner = this.Owner
            };

            if (cad.ShowDialog() == true)
            {
            }
        }

        private async void Remove_Click(object sender, RoutedEventArgs e)
        {
            classSucataDescarte item = GridTabProduto.SelectedItem as classSucataDescarte;
            if (item == null) return;
            MessageBoxResult result = MessageBox.Show(
                        "Deseja realmente remover o produto: " + item.codigo +
                        " - " + item.descricao + " da Sucata/Descarte?", "SSL - Info",
                        MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // The row is deleted by the scrap entry's own id, not id_prod, and it leaves
                    // the bound list only when ExcSql reports success.
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from estoque_sucata where id = '" + item.id.ToString() + "';"))
                    {
                        sSucata.ListSucata.Remove(item);
                        // Redraws the grid from its source so the removed entry disappears without
                        // querying the database again.
                        GridTabProduto.Items.Refresh();
                        MessageBox.Show("O  produto foi removido..", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        private void Devolve_Click(object sender, RoutedEventArgs e)
        {
            classSucataDescarte item = GridTabProduto.SelectedItem as classSucataDescarte;
            if (item == null) return;


            // This only opens the return panel with the product label; the quantity is checked and
            // stock is changed in btnOKDevolver_Click.
            txtDescProd.Text = item.codigo + " - " + item.descricao;
            GridDevolverSucata.Visibility = Visibility.Visible;
        }

        private void btnCalcQtd_Click(object sender, RoutedEventArgs e)
        {
            edtQtdDevolver.IsOpen = true;
        }

        private async void btnOKDevolver_Click(object sender, RoutedEventArgs e)
        {
            classSucataDescarte item = GridTabProduto.SelectedItem as classSucataDescarte;
            if (item == null) return;

            // A null Value makes this comparison false in C#, so an empty field passes here and is
            // caught by the null check below.
            if (edtQtdDevolver.Value <= 0)
            {
                MessageBox.Show("A quantidade informada precisa ser maior que zero!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (edtQtdDevolver.Value == null)
            {
                MessageBox.Show("A quantidade informada precisa ser maior que zero!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            decimal QtdLancar = (decimal)edtQtdDevolver.Value;

            // The returned quantity cannot exceed what the scrap entry holds; with qtd 5, entering
            // 6 is rejected while 5 is accepted.
            if (QtdLancar > item.qtd)
            {
                MessageBox.Show("A quantidade informada é maior que valor na Sucata!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The scrap row is reduced first, and the entry into the standard stock (item.ax_padrao)
            // is recorded only when that update succeeds.
            if (!await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_sucata set qtd = qtd - '" + Aux.ReplaceVirgula(QtdLancar.ToString()) + "' where id = '" + item.id.ToString() + "';"))
                return;

            // Records a stock movement for id_prod into the entry's ax_padrao stock with the
            // returned quantity, a fixed description and the current user id.
            await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "M",
                item.id_prod, QtdLancar, item.ax_padrao, "DEVOLUCAO DE SUCATA AO ESTOQUE PADRAO", SharedVariables.apps.id_user,
                "", 0);

            // The in-memory quantity is reduced to match the database; with qtd 5 and 2 returned
            // the entry stays with 3, while returning all 5 leaves 0 and the entry is deleted
            // below.
            item.qtd = item.qtd - QtdLancar;
            if (item.qtd == 0)
            {
                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from estoque_sucata where id = '" + item.id.ToString() + "';");
                sSucata.ListSucata.Remove(item);
            }
            GridTabProduto.Items.Refresh();

            MessageBox.Show("Feito..", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            // The panel is hidden and the quantity reset to 0, so the next return starts from an
            // empty value.
            GridDevolverSucata.Visibility = Visibility.Collapsed;
            edtQtdDevolver.Value = 0;

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling resets the same state as a finished return without touching the database.
            edtQtdDevolver.Value = 0;
            GridDevolverSucata.Visibility = Visibility.Collapsed;
        }
    }
}
