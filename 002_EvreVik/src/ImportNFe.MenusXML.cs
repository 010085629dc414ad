/*
 * Handles the mouse and context-menu events of the tvXML tree of pending NF-e XMLs, along with the
 * save actions of the imported-notes grid. The selection handlers paint a node's first Label
 * white. That white foreground is the mark the tree's context-menu handlers look for among the
 * labels of the clicked node's parent container, where each Label's Tag holds a
 * ClassListInfoXmlBaixar. Marked entries can be loaded, deleted, saved to a file, copied, or sent
 * to DownNFe.Manifesto with an event code. FindVisualChildren supplies the depth-first label
 * search these handlers share, and SalvarXML writes the grid's selected XML to the Desktop from
 * either the database or the web service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using EvreVik;
using System.IO;
using System.IO.Compression;
using System.Windows.Controls;
using ViewModel;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Markup;
using System.Windows.Input;
using EvreVik.classWebServiceRestFull;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using EvreVik.NFe;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para ImportNFe.xaml
    /// </summary>
    public partial class ImportNFe
    {
        /// <summary>
        /// Loads the XML of the double-clicked node into the import screen. Labels are visited
        /// depth-first under the item, so labels of expanded child items are visited too. The first
        /// label without a ClassListInfoXmlBaixar tag ends the handler. When download_nfe is off,
        /// the notice is shown and nothing is loaded.
        /// </summary>
        private void tvXML_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TreeView tr = (TreeView)sender;

            if (tr.SelectedValue != null)
            {
                var item = tr.SelectedItem as TreeViewItem;

                foreach (var c in FindVisualChildren<Label>(item))
                {
                    var info = c.Tag as ClassListInfoXmlBaixar;
                    if (info == null) return;

                    if (!download_nfe)
                    {
                        MessageBox.Show("Esse recurso não está disponível no seu sistema. Esse recurso tem um preço especial para ser habilitado. Por favor, entre em contato com o suporte.\r\n\r\nFone: (11) 5555-0100", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // Fetches the stored bytes by the entry's id and hands them to LeArquivoXML.
                    // Afterwards the notes panel is collapsed to the 20-pixel tab width that
                    // GridAba_MouseLeftButtonUp also uses.
                    var bytes = s_Selects.SelectXMLPendente(SharedVariables.apps.StrConn, info.id);
                    LeArquivoXML(bytes);

                    GridNotasImport.Width = 20;
                }
            }
        }

        /// <summary>
        /// Paints only the first Label of the selected node white, which is the mark the
        /// context-menu handlers check for.
        /// </summary>
        private void tvXML_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TreeView tr = (TreeView)sender;

            if (tr.SelectedValue != null)
            {
                var item = tr.SelectedItem as TreeViewItem;

                foreach (var c in FindVisualChildren<Label>(item))
                {
                    c.Foreground = System.Windows.Media.Brushes.White;
                    break;
                }
            }

            // Relies on the TreeView template containing a ScrollViewer named _tv_scrollviewer_.
            // Resetting its horizontal offset keeps the tree scrolled to its left edge after a
            // click.
            var scrollViewer = tvXML.Template.FindName("_tv_scrollviewer_", tvXML) as ScrollViewer;
            scrollViewer.ScrollToHorizontalOffset(0);
        }

        /// <summary>
        /// Stores the current foreground of the newly selected node's first Label in CorDaFonte
        /// before painting it white, and clears ArrayTagIdPai on each selection.
        /// </summary>
        private void tvXML_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int l = 0;

            TreeView tr = (TreeView)sender;


            // The horizontal scroll is reset before the selection check, so it also happens when
            // the selection becomes null.
            var scrollViewer = tvXML.Template.FindName("_tv_scrollviewer_", tvXML) as ScrollViewer;
            scrollViewer.ScrollToHorizontalOffset(0);

            if (tr.SelectedValue != null)
            {
                l = l + 1;

                var item = tr.SelectedItem as TreeViewItem;
                ArrayTagIdPai = null;

                if (item != null)
                {
                    var cc = ItemsControl.ItemsControlFromItemContainer(item);

                    if (cc != null)
                    {
                        foreach (var c in FindVisualChildren<Label>(cc))
                        {
                            break;
                        }

                    }
                }

                foreach (var c in FindVisualChildren<Label>(item))
                {
                    var texto = c.Content.ToString();
                    CorDaFonte = c.Foreground;
                    c.Foreground = System.Windows.Media.Brushes.White;

                    break;
                }

                // Counts the depth of the selected node. l is 1 for the node itself and grows by
                // one for each TreeViewItem ancestor. A top-level item's container is the TreeView
                // itself, so the loop does not run and l stays 1. For a grandchild of a top-level
                // item, l reaches 2 at its parent item and 3 at the top-level item, then stops at
                // the TreeView.
                ItemsControl cca = ItemsControl.ItemsControlFromItemContainer(item);

                while (cca != null && cca.GetType() == typeof(TreeViewItem))
                {
                    l = l + 1;

                    cca = ItemsControl.ItemsControlFromItemContainer(cca);
                }

                var nivel = l.ToString();
            }
        }

        /// <summary>
        /// Deletes the nfe_xml_baixar row of each white-marked label among the siblings of the
        /// right-clicked node, rebuilding the tree with MontaTreeViewXMLBaixar after every
        /// successful delete. The ContextMenu is taken by casting menuItem.Parent directly, whereas
        /// the other handlers walk up the visual tree to find it.
        /// </summary>
        private async void ExcluirXML_Click(object sender, RoutedEventArgs e)
        {

            MenuItem menuItem = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)menuItem.Parent;
            TreeViewItem xitem = (TreeViewItem)contextMenu.PlacementTarget;


            if (xitem != null)
            {
                var parent = ItemsControl.ItemsControlFromItemContainer(xitem);

                if (parent != null)
                {
                    // Searching the parent container rather than the clicked node covers every
                    // sibling node, so several white labels can be acted on in one click.
                    foreach (var c in FindVisualChildren<Label>(parent))
                    {
                        var info = c.Tag as ClassListInfoXmlBaixar;
                        if (info != null)
                        {
                            if (c.Foreground == Brushes.White)
                            {
                                if (await sql.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_xml_baixar where id='" + info.id + "';"))
                                {
                                    MontaTreeViewXMLBaixar();
                                }

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Records confirmation of the operation for each white-marked sibling entry. Any failure
        /// is shown to the user in a message box.
        /// </summary>
        private async void mnConfOperacao_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                DependencyObject parent = menuItem.Parent;

                while (parent != null && !(parent is ContextMenu)) parent = VisualTreeHelper.GetParent(parent);

                // A MenuItem placed directly in a ContextMenu has it as its logical Parent;
                // otherwise the loop climbs the visual tree. A null result skips the action
                // without any message.
                if (parent != null)
                {
                    ContextMenu contextMenu = parent as ContextMenu;
                    TreeViewItem xitem = contextMenu.PlacementTarget as TreeViewItem;

                    if (xitem != null)
                    {
                        var cc = ItemsControl.ItemsControlFromItemContainer(xitem);

                        if (cc != null)
                        {
                            foreach (var c in FindVisualChildren<Label>(cc))
                            {
                                var info = c.Tag as ClassListInfoXmlBaixar;
                                if (info != null)
                                {
                                    if (c.Foreground == Brushes.White)
                                    {
                                        // Each marked sibling is sent and awaited before the next,
                                        // so the first failing call stops the remaining ones, and
                                        // its message is shown by the catch below.
                                        await DownNFe.Manifesto(info.chave, "210200", false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Records that the operation is unknown, with the same lookup and failure message as the
        /// confirmation handler.
        /// </summary>
        private async void mnDescoOperacao_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                DependencyObject parent = menuItem.Parent;

                while (parent != null && !(parent is ContextMenu)) parent = VisualTreeHelper.GetParent(parent);

                if (parent != null)
                {
                    ContextMenu contextMenu = parent as ContextMenu;
                    TreeViewItem xitem = contextMenu.PlacementTarget as TreeViewItem;

                    if (xitem != null)
                    {
                        var cc = ItemsControl.ItemsControlFromItemContainer(xitem);

                        if (cc != null)
                        {
                            foreach (var c in FindVisualChildren<Label>(cc))
                            {
                                var info = c.Tag as ClassListInfoXmlBaixar;
                                if (info != null)
                                {
                                    if (c.Foreground == Brushes.White)
                                    {
                                        await DownNFe.Manifesto(info.chave, "210220", false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sends event 210240 with a justification for each white-marked sibling label. A dialog
        /// opens for every marked entry, and cancelling it skips only that entry.
        /// </summary>
        private async void mnOperacaoNãoRealizada_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                DependencyObject parent = menuItem.Parent;

                while (parent != null && !(parent is ContextMenu)) parent = VisualTreeHelper.GetParent(parent);

                if (parent != null)
                {
                    ContextMenu contextMenu = parent as ContextMenu;
                    TreeViewItem xitem = contextMenu.PlacementTarget as TreeViewItem;

                    if (xitem != null)
                    {
                        var cc = ItemsControl.ItemsControlFromItemContainer(xitem);

                        if (cc != null)
                        {
                            foreach (var c in FindVisualChildren<Label>(cc))
                            {
                                var info = c.Tag as ClassListInfoXmlBaixar;
                                if (info != null)
                                {

                                    if (c.Foreground == Brushes.White)
                                    {
                                        string xJust = "";

                                        CustomInputDIalog custo_dialog = new CustomInputDIalog { Owner = this.Owner };
                                        custo_dialog.txtTextoInical.Text = "Insira uma justificativa:";

                                        if (custo_dialog.ShowDialog() == true)
                                        {
                                            // The text sent is the trimmed
                                            // SharedVariables.apps.Justificativa value, read only
                                            // after the dialog has closed with true.
                                            xJust = SharedVariables.apps.Justificativa.Trim();
                                            await DownNFe.Manifesto(info.chave, "210240", false, xJust);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Lets the user save the stored XML of each white-marked sibling to a file of their
        /// choice, starting in the Desktop with the name "NFe - &lt;chave&gt;.xml". The
        /// download_nfe check runs first, so without it no dialog opens.
        /// </summary>
        private async void mnSalvarXMLDaTreview_Click(object sender, RoutedEventArgs e)
        {
            if (!download_nfe)
            {
                MessageBox.Show("Esse recurso não está disponível no seu sistema. Esse recurso tem um preço especial para ser habilitado. Por favor, entre em contato com o suporte.\r\n\r\nFone: (11) 5555-0100", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                MenuItem menuItem = sender as MenuItem;
                DependencyObject parent = menuItem.Parent;

                while (parent != null && !(parent is ContextMenu)) parent = VisualTreeHelper.GetParent(parent);

                if (parent != null)
                {
                    ContextMenu contextMenu = parent as ContextMenu;
                    TreeViewItem xitem = contextMenu.PlacementTarget as TreeViewItem;

                    if (xitem != null)
                    {
                        var cc = ItemsControl.ItemsControlFromItemContainer(xitem);

                        if (cc != null)
                        {
                            foreach (var c in FindVisualChildren<Label>(cc))
                            {
                                var info = c.Tag as ClassListInfoXmlBaixar;
                                if (info != null)
                                {
                                    if (c.Foreground == Brushes.White)
                                    {
                                        try
                                        {
                                            var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

                                            try
                                            {
                                                SaveFileDialog saveFileDialog = new SaveFileDialog();
                                                saveFileDialog.InitialDirectory = folder;
                                                saveFileDialog.FileName = "NFe - " + info.chave + ".xml";
                                                saveFileDialog.Filter = "Arquivo XMl (*.xml)|*.xml";

                                                if (saveFileDialog.ShowDialog() == true)
                                                {
                                                    // WriteAllBytes replaces any existing file at the
                                                    // chosen path with the bytes loaded by id.
                                                    File.WriteAllBytes(saveFileDialog.FileName, s_Selects.SelectXMLPendente(SharedVariables.apps.StrConn, info.id));
                                                    MessageBox.Show("O Arquivo foi salvo na pasta especificada!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A file-in-use error is detected by searching the
                                                // exception text for that Portuguese phrase. In that
                                                // case the handler returns, skipping any remaining
                                                // marked entries; other errors show their message
                                                // and the loop continues.
                                                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                                                {
                                                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                                    return;
                                                }
                                                MessageBox.Show(ex.Message, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
                                            }
                                        }
                                        catch (Exception er)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
            }
        }


        /// <summary>
        /// Copies the chave of the white-marked sibling labels to the clipboard. With several
        /// marked, each SetText replaces the previous one, so the last in depth-first order
        /// remains. Any exception is discarded.
        /// </summary>
        private async void mnCopiarChave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;
                DependencyObject parent = menuItem.Parent;

                while (parent != null && !(parent is ContextMenu)) parent = VisualTreeHelper.GetParent(parent);

                if (parent != null)
                {
                    ContextMenu contextMenu = parent as ContextMenu;
                    TreeViewItem xitem = contextMenu.PlacementTarget as TreeViewItem;

                    if (xitem != null)
                    {
                        var cc = ItemsControl.ItemsControlFromItemContainer(xitem);

                        if (cc != null)
                        {
                            foreach (var c in FindVisualChildren<Label>(cc))
                            {

                                var info = c.Tag as ClassListInfoXmlBaixar;
                                if (info != null)
                                {
                                    if (c.Foreground == Brushes.White)
                                    {
                                        System.Windows.Clipboard.SetText(info.chave);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Toggles the notes panel between its full width LarguraAba and a 20-pixel tab. It
        /// collapses only when ActualWidth equals LarguraAba exactly; any other width, such as 20,
        /// restores the full width.
        /// </summary>
        private void GridAba_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (GridNotasImport.ActualWidth == LarguraAba)
                GridNotasImport.Width = 20;
            else
                GridNotasImport.Width = LarguraAba;
        }

        /// <summary>
        /// Yields every descendant of type T depth-first in pre-order. A matching child comes
        /// before its own descendants, and the search continues inside matches, so nested Labels
        /// are found too. A null element yields nothing, and results are produced lazily as the
        /// caller enumerates.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(FrameworkElement depObj) where T : FrameworkElement
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    // The cast assumes each visual child is a FrameworkElement.
                    FrameworkElement child = (FrameworkElement)VisualTreeHelper.GetChild(depObj, i);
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

        /// <summary>
        /// Reports SalvarXML's result to the user. The success text names the Desktop because
        /// SalvarXML refuses any path outside it.
        /// </summary>
        private async void mnSalvarXML_Click(object sender, RoutedEventArgs e)
        {
            if (await SalvarXML())
                System.Windows.MessageBox.Show("Uma cópia do XML foi salva no Desktop", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                System.Windows.MessageBox.Show("Não foi possível salvar o XML", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Returns false when nothing is selected, the built path leaves the Desktop or the write
        /// threw. Otherwise it returns true.
        /// </summary>
        private async Task<bool> SalvarXML()
        {
            var formObj = GridNotaFiscal.SelectedItem;

            var item = formObj as ViewModel.classNFeCabXmlEntrada;

            if (item == null) return false;


            try
            {
                // Both paths are normalised with GetFullPath so the check compares resolved
                // locations. For example, a chave of "a/b" gives Desktop/NFe-a/b.xml, whose
                // directory is Desktop/NFe-a rather than the Desktop, so nothing is written.
                var desktop = Path.GetFullPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));
                var folder = Path.GetFullPath(Path.Combine(desktop, "NFe-" + item.chave + ".xml"));

                // GetDirectoryName returns the folder without a trailing separator, so the Desktop
                // path is trimmed the same way before the case-insensitive comparison.
                if (!string.Equals(Path.GetDirectoryName(folder), desktop.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    return false;

                // In the web version the XML arrives as a Base64 string from
                // classWebSelectsAuxImport and is decoded before writing. Otherwise the bytes come
                // straight from the database by the note's id.
                if (SharedVariables.apps.VersaoWeb)
                {
                    var wImportAux = new classWebSelectsAuxImport();

                    var xmlS = await wImportAux.SelectXML_Entrada(item.id.ToString());
                    byte[] byteXML = Convert.FromBase64String(xmlS);
                    File.WriteAllBytes(folder, byteXML);
                }
                else
                {
                    File.WriteAllBytes(folder, s_Selects.SelectByteXML(SharedVariables.apps.StrConn, item.id));
                }
            }
            catch (Exception er)
            {
                // Any failure, such as a malformed Base64 string or a write error, is reported
                // only through the false result.
                return false;
            }

            return true;
        }

    }

}
