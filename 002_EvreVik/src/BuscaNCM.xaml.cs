/*
 * Modal picker that lists records from SelectNCM, filtered by the search box text, and preselects
 * the row whose ncm equals SharedVariables.apps.BuscNCM. On OK it copies the chosen row's ncm,
 * cest, descricao, ex and aliq_ipi into SharedVariables.apps. Startup, the search button and Enter
 * in the search box all run the same query and replace the grid's items. OK refuses to finish
 * without a selection, so DialogResult is set to true only after all five shared values have been
 * filled from a row.
 */
using EvreVik.ViewModel;
using System.Windows;
using System.Windows.Input;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for BuscaNCM.xaml
    /// </summary>
    public partial class BuscaNCM : Window
    {
        App app = Application.Current as App;
        SelectNCM s_NCM = new SelectNCM();

        public BuscaNCM()
        {
            InitializeComponent();
            // Inicializa runs after InitializeComponent so GridNCM and edtBusca already exist.
            Inicializa();
        }

        /// <summary>
        /// Being async void, this lets the constructor return before the grid is filled, and
        /// exceptions from ListaNCM do not reach the code creating the window.
        /// </summary>
        private async void Inicializa()
        {
            GridNCM.ItemsSource = await s_NCM.ListaNCM(SharedVariables.apps.StrConn, edtBusca.Text);

            // vai direto no registro selecionado
            foreach (ViewModel.classNCM drv in GridNCM.ItemsSource)
            {
                // pega o valor do coluna$
                if (drv.ncm.Equals(SharedVariables.apps.BuscNCM))
                {
                    GridNCM.SelectedItem = drv;
                    GridNCM.ScrollIntoView(drv);
                    GridNCM.Focus();
                    // Clearing BuscNCM makes the preselection one-shot.
                    SharedVariables.apps.BuscNCM = "";
                    break;
                }
            }
        }

        // botao pesquisar
        private async void btnpesquisa_Click(object sender, RoutedEventArgs e)
        {
            GridNCM.ItemsSource = await s_NCM.ListaNCM(SharedVariables.apps.StrConn, edtBusca.Text);
        }

        // Botao ok
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Gravando as Variáveis que serão retornadas
            ViewModel.classNCM cPag = GridNCM.SelectedItem as ViewModel.classNCM;

            if (cPag != null)
            {
                SharedVariables.apps.CodNCM = cPag.ncm.ToString();
                SharedVariables.apps.CodCest = cPag.cest.ToString();
                SharedVariables.apps.DescNCM = cPag.descricao.ToString();
                SharedVariables.apps.ExtIPI = cPag.ex.ToString();
                SharedVariables.apps.AliqIPI = cPag.aliq_ipi;

                DialogResult = true;
                this.Close();
            }
            else
            {
                // Without a selection the window stays open and DialogResult is not set, while the
                // shared fields are blanked so no earlier pick is left behind.
                MessageBox.Show("Selecione um registro na tabela para confirmar sua escolha!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                SharedVariables.apps.CodNCM = "";
                SharedVariables.apps.CodCest = "";
                SharedVariables.apps.DescNCM = "";
                SharedVariables.apps.ExtIPI = "";
                SharedVariables.apps.AliqIPI = "";
            }

        }

        // Cancelar Operacao
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves DialogResult unset, so ShowDialog returns false.
            this.Close();
        }

        // Enter no Campo Busca
        private async void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Key.Equals(Key.Return)) return;

            GridNCM.ItemsSource = await s_NCM.ListaNCM(SharedVariables.apps.StrConn, edtBusca.Text);
        }

        // evento de scroll do mouse sobre o dataGrid
        private void GridNCM_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel steps the selection one row, up for a positive Delta and down otherwise,
            // held at the ends. With 5 rows at index 4, wheel down keeps 4; with no selection
            // (-1), wheel up gives -2 and the clamp below makes it 0.
            int indice = GridNCM.SelectedIndex;

            if (e.Delta > 0)
            {
                if (GridNCM.SelectedIndex != 0)
                {
                    indice = indice - 1;
                }
            }
            else
            {
                if (GridNCM.SelectedIndex != GridNCM.Items.Count - 1)
                {
                    indice = indice + 1;
                }
            }

            // se o valor for menor que 0, seta o primeiro elemento 
            if (indice < 0)
            {
                indice = 0;
            }
            GridNCM.SelectedIndex = indice;
        }
    }

}
