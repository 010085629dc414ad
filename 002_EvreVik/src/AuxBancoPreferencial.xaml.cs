/*
 * Lets the user mark banks as preferred and saves those flags. Inicializar loads the bank rows
 * into GridBanco, and the search narrows the in-memory ListAuxBanco by description instead of
 * querying again. Clicking a tagged image in a cell flips the row's preferencial flag, swaps its
 * icon and sets alterado. Save writes every altered row, either through the web service or as a
 * direct update on aux_banco. AtualizarAoSair records whether an update went through, and it
 * becomes the dialog result however the window closes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Npgsql;
using System.Linq;
using EvreVik.ViewModel;
using EvreVik.Selects;

namespace EvreVik
{
    /// <summary>
    /// public partial class AuxBancoPreferencial : Window
    /// </summary>
    public partial class AuxBancoPreferencial : Window
    {
        private App app = Application.Current as App;
        SelectFinanceiro s_bancos = new SelectFinanceiro();

        /// <summary>
        /// Set by each update during save and cleared by Cancel. Window_Closing hands it to the
        /// caller as DialogResult, so Save with no altered rows still ends as false.
        /// </summary>
        bool AtualizarAoSair = false;

        public AuxBancoPreferencial()
        {
            InitializeComponent();

            Inicializar();
        }

        /// <summary>
        /// Declared async void so the constructor can start the load without waiting. The grid
        /// stays empty until the query returns.
        /// </summary>
        async void Inicializar()
        {
            GridBanco.ItemsSource = await s_bancos.ListaAuxBanco(SharedVariables.apps.StrConn, "");
        }

        /// <summary>
        /// Filters with string.Contains, which is case-sensitive. An empty search box matches every
        /// row, which brings back the full list.
        /// </summary>
        private void BuscaDados()
        {
            GridBanco.ItemsSource = s_bancos.ListAuxBanco.Where(x => x.descricao.Contains(edtBusca.Text));
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BuscaDados();
            }
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaDados();
        }
        /// <summary>
        /// Only rows flagged alterado are sent. With none flagged, the loop is skipped and the
        /// dialog closes at once.
        /// </summary>
        private async void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            foreach (classAuxBanco person in s_bancos.ListAuxBanco.Where(person => person.alterado))
            {
                // In web mode each call overwrites AtualizarAoSair, so the last row decides. For
                // example, results true, false, true leave it true.
                if (SharedVariables.apps.VersaoWeb == true)
                {
                    classWebServiceRestFull.classWebBancos w_web = new classWebServiceRestFull.classWebBancos();
                    AtualizarAoSair = await w_web.UpdatePreferencial(person.preferencial.ToString(), person.id_banco.ToString());
                }
                else
                {
                    // Each row opens its own connection. The using block closes it even when the
                    // catch returns early.
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();

                        string UPDATE = ("update aux_banco set " + "preferencial = '" + person.preferencial.ToString() + "' " + "WHERE id_banco ='" + person.id_banco.ToString() + "'");


                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                        {
                            try
                            {
                                pgCom.ExecuteNonQuery();
                                AtualizarAoSair = true;
                            }
                            catch (Exception ex)
                            {
                                // On any failure the handler returns before DialogResult is set,
                                // so the dialog stays open. Rows already written stay in the
                                // database.
                                if (ex.ToString().Contains("nfe_duplicata_fk3"))
                                {
                                    MessageBox.Show("Este metodo de pagamento já foi utilizado e não pode mais ser apagado...", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    return;
                                }
                                else
                                {
                                    MessageBox.Show(ex.ToString());
                                    return;
                                }
                            }

                        }

                    }
                }
            }

            DialogResult = true;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            AtualizarAoSair = false;
            DialogResult = false;
        }

        private void GridBanco_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridBanco, e);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Whatever closed the window, the caller receives AtualizarAoSair as the result. This
            // replaces the true that Save assigned.
            DialogResult = AtualizarAoSair;
        }

        private void GridBanco_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a click that lands directly on an Image with a Tag counts as a toggle. A click
            // elsewhere in the same cell does nothing.
            bool img = false;

            DependencyObject dep = (DependencyObject)e.OriginalSource;

            try
            {
                Image el = dep as Image;
                if (el != null)
                {
                    if (el.Tag != null)
                    {
                        img = true;
                    }
                }

            }
            catch (Exception)
            {
                return;
            }

            // Walks up the visual tree until it reaches a cell or a column header. Header clicks
            // end here without effect, because only the cell branch acts.
            while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null) return;

            if (dep is DataGridCell && img == true)
            {
                DataGridCell dg = dep as DataGridCell;

                classAuxBanco classe_banco = dg.DataContext as classAuxBanco;

                // Each click flips the flag and sets alterado either way. Toggling a row twice
                // still marks it, so Save writes its original value back.
                if (classe_banco.preferencial == false)
                {
                    classe_banco.imgCheck = "/Icons;component/Imagens_16x16\\Checks\\mark_vermelho.png";
                    classe_banco.preferencial = true;
                    classe_banco.alterado = true;
                }
                else
                {
                    classe_banco.imgCheck = "/Icons;component/Imagens_16x16\\Checks\\laranja_unchecked.png";
                    classe_banco.preferencial = false;
                    classe_banco.alterado = true;
                }

                // Makes the grid reread imgCheck so the new icon shows.
                GridBanco.Items.Refresh();

            }
        }

        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            classAuxBanco funcionariosSelecionado = GridBanco.SelectedItem as classAuxBanco;
            if (funcionariosSelecionado == null) return;

            // The first displayed column is never copied.
            int w_coluna = this.GridBanco.CurrentCell.Column.DisplayIndex;

            if (w_coluna == 0) return;

            // This assumes the current column renders a TextBlock. If the clipboard call fails,
            // the error is ignored and nothing is copied.
            string valor = ((TextBlock)this.GridBanco.CurrentCell.Column.GetCellContent(funcionariosSelecionado)).Text;
            try
            {
                Clipboard.SetDataObject(valor);
            }
            catch (Exception)
            {

            }
        }

        private void GridBanco_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            classAuxBanco funcionariosSelecionado = GridBanco.SelectedItem as classAuxBanco;
            if (funcionariosSelecionado == null) return;

            try
            {
                mnCopiar.Visibility = Visibility.Visible;
                // The menu label follows the current column under the thread's culture. For
                // example, header "descrição" gives "Copiar Descrição...". If no current cell is
                // available, the exception hides the item.
                String header = this.GridBanco.CurrentCell.Column.Header.ToString();
                Thread thread = Thread.CurrentThread;
                System.Globalization.CultureInfo cultInfo = thread.CurrentCulture;
                System.Globalization.TextInfo textInfo = cultInfo.TextInfo;

                mnCopiar.Header = "Copiar " + textInfo.ToTitleCase(header) + "...";
            }
            catch (Exception)
            {
                this.mnCopiar.Visibility = Visibility.Hidden;
                return;
            }

        }
    }
}
