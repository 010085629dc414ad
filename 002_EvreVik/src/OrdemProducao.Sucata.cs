/*
 * Posts production scrap for the product selected in the order grid. The entered quantity is
 * checked and then moved by two stock movements, out of the item's default location and into
 * location 5, with any failure logged under the order. Cancel hides the panel and clears the
 * quantity, and help opens a video player dialog that falls back to the system browser.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using EvreVik.Custom_Control;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for OrdemProducao.xaml
    /// </summary>
    public partial class OrdemProducao : Window
    {
        #region "Falcon Gestão Industrial"
        private async void btnOKLancarSucata_Click(object sender, RoutedEventArgs e)
        {
            var ItemSelect = GridProduto.SelectedItem as classPedidoProdCliente;
            // With no row selected the click does nothing, and no message is shown.
            if (ItemSelect == null)
                return;

            if (edtQtdSuacata.Value == null || edtQtdSuacata.Value <= 0)
            {
                MessageBox.Show("A quantidade informada precisa ser maior que zero!", "ERP Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The limit is the produced quantity, not the stock on hand: with 10 produced, 12 is
            // rejected but 10 passes even if less is in stock.
            if ((edtQtdSuacata.Value > ItemSelect.qtd_produzida))
            {
                MessageBox.Show("A quantidade informada é maior que a quantidade produzida!", "ERP Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            decimal QtdSucata = (decimal)edtQtdSuacata.Value;

            #region "Saida da Sucata do Estoque"
            // The padded order id gives descriptions like "DESCARTE PRODUCAO OP-00042" for order
            // 42. A failed move logs the SQL errors under the order and stops before the entry is
            // posted.
            if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "M", ItemSelect.id_prod, QtdSucata, ItemSelect.ax_padrao, "DESCARTE PRODUCAO OP-"+ItemSelect.id_pedido.ToString("00000"), SharedVariables.apps.id_user, "OP", ItemSelect.id_pedido))
            {
                SQLite.InsertLogErroOP(ItemSelect.id_pedido, SharedVariables.apps.ErrosSQL);
                return;
            }
            #endregion

            #region "MOVIMENTO DE ENTRADA DE SUCATA"
            // The entry side reuses the same description and order link as the exit. If it fails,
            // the error is logged but the code goes on to the message and the local update.
            if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "M", ItemSelect.id_prod, QtdSucata, 5, "DESCARTE PRODUCAO OP-"+ItemSelect.id_pedido.ToString("00000"), SharedVariables.apps.id_user, "OP", ItemSelect.id_pedido))
            {
                SQLite.InsertLogErroOP(ItemSelect.id_pedido, SharedVariables.apps.ErrosSQL);
            }
            #endregion

            MessageBox.Show("Feito..", "ERP - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            // Only the bound row object is reduced here; Refresh redraws the grid from it without
            // reloading.
            ItemSelect.em_estoq -= QtdSucata;
            GridProduto.Items.Refresh();
            GridLancarSucata.Visibility = Visibility.Hidden;
            edtQtdSuacata.Value = 0;
        }
        private void btnCancelSucata_Click(object sender, RoutedEventArgs e)
        {
            GridLancarSucata.Visibility = Visibility.Hidden;
            edtQtdSuacata.Value = 0;
        }
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var myPlayer = new myPlayer();
                myPlayer.Owner = this.Owner;
                myPlayer.PassaURL("Jf6fyOskdNM");
                if (myPlayer.ShowDialog() == true)
                {
                }
            }
            catch (Exception)
            {
                // Any failure while creating or showing the player dialog opens the same video
                // with the operating system's default handler.
                Process.Start("https://www.youtube.com/watch?v=Jf6fyOskdNM&t=65s");
            }

        }
        #endregion
    }
}
