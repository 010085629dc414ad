/*
 * Handles a left-button release on the titles grid. A click on a tagged image inside a row's cell
 * toggles whether that duplicate may generate a bank slip. The user is then asked to confirm the
 * change. On Yes, the new flag is written to nfe_duplicata and copied to every in-memory row of
 * the same invoice. On No, the row goes back to its previous value.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Npgsql;
using System.Windows.Controls.Primitives;
using EvreVik.ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para CadNFe.xaml
    /// </summary>
    
    
    public partial class cadNFe : System.Windows.Window
    {
        #region eventos da grid de titulos
        private async void GridTitulo_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bool HeImagem = false;
            // While imgOk's Tag equals "D", clicks on the grid are ignored and nothing is
            // refreshed.
            if (imgOk.Tag.Equals("D"))
                return;
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            try
            {
                // Only an Image with a non-null Tag counts as the toggle target; clicks on any
                // other element leave HeImagem false, so no row changes.
                System.Windows.Controls.Image img = dep as System.Windows.Controls.Image;
                if (img != null)
                    if (img.Tag != null)
                        HeImagem = true;
            }
            catch (Exception)
            {
                return;
            }

            // Walks up the visual tree to the enclosing cell or column header; a click outside
            // both ends with dep null and an early return.
            while ((dep != null) &&
                   !(dep is DataGridCell) &&
                   !(dep is DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep == null)
                return;

            if (dep is DataGridColumnHeader)
            {
                DataGridColumnHeader columnHeader = dep as DataGridColumnHeader;
                if ("Gerar Boleto".Equals(columnHeader.Column?.Header))
                {
                }

            }
            if ((dep is DataGridCell) && HeImagem)
            {
                DataGridCell cell = dep as DataGridCell;

                var item = cell.DataContext as EvreVik.ViewModel.ClassDuplicataNFe;
                // The flag is flipped before the prompt, so the test below sees the new value: a
                // row that was true is now false and gets the disable question.
                if (item.nfe_pode_gerar_boleto)
                    item.nfe_pode_gerar_boleto = false;
                else
                    item.nfe_pode_gerar_boleto = true;

                // Ativando ou desativando.
                if (!item.nfe_pode_gerar_boleto)
                {
                    MessageBoxResult result = MessageBox.Show("Deseja realmente desabilitar a emissão desse boleto?", "SSL - Info",
                              MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:

                            // Matches on id_nf, id_clifor and tipo_titulo 'REC', so every
                            // receivable of that invoice and client changes together. The loop
                            // that follows updates in-memory rows by id_nf alone.
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set nfe_pode_gerar_boleto = FALSE where id_nf='" + item.id_nf.ToString().Replace("'", "''") + "' and id_clifor ='" + item.id_clifor.ToString().Replace("'", "''") + "' and tipo_titulo='REC';");
                            // Atualizando os outros itens da nota.
                            foreach (var c in s_Duplicata.ListDuplicataNFe.Where(x => x.id_nf == item.id_nf))
                                c.nfe_pode_gerar_boleto = false;
                            break;
                        case MessageBoxResult.No:
                            // Answering No restores the value the row had before the click.
                            item.nfe_pode_gerar_boleto = true;
                            break;
                    }
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show("Deseja realmente habilitar a emissão desse boleto?", "SSL - Info",
                              MessageBoxButton.YesNo, MessageBoxImage.Question);

                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            // Same as the disable branch, setting TRUE.
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set nfe_pode_gerar_boleto = TRUE where id_nf='" + item.id_nf.ToString().Replace("'", "''") + "' and id_clifor ='" + item.id_clifor.ToString().Replace("'", "''") + "' and tipo_titulo='REC';");
                            // Atualizando os outros itens da nota.
                            foreach (var c in s_Duplicata.ListDuplicataNFe.Where(x => x.id_nf == item.id_nf))
                                c.nfe_pode_gerar_boleto = true;
                            break;
                        case MessageBoxResult.No:
                            item.nfe_pode_gerar_boleto = false;
                            break;

                    }


                }

            }

            // Reached for header clicks and untagged cells too, so the grid redraws after any
            // click that was not ignored earlier.
            GridTitulo.Items.Refresh();
        }
        #endregion
    }
}
