/*
 * Lets the user pick a CNAE activity. The constructor reads SharedVariables.apps.id_cnae as the
 * row to preselect, then loads the list filtered by the search text. OK or a double-click writes
 * the chosen id and a shortened description back to the shared variables.
 */
using System;
using System.Windows;
using System.Windows.Input;

using System.Diagnostics.CodeAnalysis;
using EvreVik.ViewModel;


namespace EvreVik
{
    /// <summary>
    /// public partial class BuscaCNAE : Window
    /// </summary>
    public partial class BuscaCNAE : Window
    {
        private App app = Application.Current as App;

        SelectCNAE s_RamoAtividade = new SelectCNAE();
        /// <summary>
        /// Copied once at construction, so later changes to the shared id do not move the
        /// selection.
        /// </summary>
        int id_cnae;

        public BuscaCNAE()
        {
            InitializeComponent();

            id_cnae = SharedVariables.apps.id_cnae;

            Inicializa();

        }

        async void Inicializa()
        {
            GridCNAE.ItemsSource = await s_RamoAtividade.ListaRamoAtividade(SharedVariables.apps.StrConn, edtBusca.Text, 0);

            try
            {

                //posicionar no CNAE //
                foreach (classCNAE drv in GridCNAE.ItemsSource)
                {
                    if (drv.id == id_cnae)
                    {
                        GridCNAE.SelectedItem = drv;
                        GridCNAE.ScrollIntoView(drv);
                        GridCNAE.Focus();
                    }

                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }

        }

        private void GridCNAE_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Moves the selection one row per wheel notch and clamps at 0 and the last row. From
            // -1, scrolling down lands on 0.
            int w_rodape = GridCNAE.SelectedIndex;

            if (e.Delta > 0)
            {
                if (GridCNAE.SelectedIndex != 0)
                {
                    w_rodape = w_rodape - 1;
                }
            }
            else
            {
                if (GridCNAE.SelectedIndex < GridCNAE.Items.Count - 1)
                {
                    w_rodape = w_rodape + 1;
                }
            }

            if (w_rodape < 0)
            {
                w_rodape = 0;
            }

            GridCNAE.SelectedIndex = w_rodape;

        }

        private async void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            GridCNAE.ItemsSource = await s_RamoAtividade.ListaRamoAtividade(SharedVariables.apps.StrConn, edtBusca.Text, 0);

        }

        void SalvaItens()
        {
            classCNAE piscarrow = GridCNAE.SelectedItem as classCNAE;
            if (piscarrow != null)
            {

                // The id is stored even if the description step later fails.
                SharedVariables.apps.id_cnae = piscarrow.id;

                // Long descriptions are cut to 59 characters plus "...". For example, 80
                // characters become 62. A 59-character description is kept whole.
                if (piscarrow.descricao.Length > 59)
                {
                    SharedVariables.apps.DescCNAE = piscarrow.descricao.Substring(0, 59) + "...";
                }
                else
                {
                    SharedVariables.apps.DescCNAE = piscarrow.descricao;
                }

                DialogResult = true;
            }
            // Runs even with no selection. DialogResult is then never set, and the caller sees
            // false.
            Close();

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SalvaItens();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                GridCNAE.ItemsSource = await s_RamoAtividade.ListaRamoAtividade(SharedVariables.apps.StrConn, edtBusca.Text, 0);
            }
        }

        /// <summary>
        /// Any double-click on the grid saves the current selection, including one on a header.
        /// </summary>
        private void GridCNAE_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SalvaItens();
        }
    }
}
