/*
 * Modal picker that lists records from SelectEnqIPI, filtered by the search text and the CST
 * passed to the constructor. It preselects the row whose codigo matches
 * SharedVariables.apps.BuscEnqIPI. On OK it writes the chosen codigo and descricao back to
 * SharedVariables.apps instead of returning them. Startup, the search button and Enter in the
 * search box all run the same query and replace the grid's items.
 */
using EvreVik.Selects;
using System.Windows;
using System.Windows.Input;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for BuscaEnqIPI.xaml
    /// </summary>

    public partial class BuscaEnqIPI : Window
    {
        SelectEnqIPI s_EnqIPI = new SelectEnqIPI();
        private string CST = "";
        public BuscaEnqIPI(string cst)
        {
            InitializeComponent();
            // CST is stored before Inicializa because the first query reads it.
            CST = cst;
            Inicializa();
        }

        /// <summary>
        /// Being async void, this lets the constructor return before the grid is filled, and
        /// exceptions from ListaEnqIPI do not reach the code creating the window.
        /// </summary>
        private async void Inicializa()
        {
            GridEnqIPI.ItemsSource = await s_EnqIPI.ListaEnqIPI(SharedVariables.apps.StrConn, edtBusca.Text,CST);

            // vai direto no registro selecionado
            foreach (ViewModel.classEnqIPI drv in GridEnqIPI.ItemsSource)
            {
                // pega o valor do coluna$
                if (drv.codigo.ToString().Equals(SharedVariables.apps.BuscEnqIPI))
                {
                    GridEnqIPI.SelectedItem = drv;
                    GridEnqIPI.ScrollIntoView(drv);
                    GridEnqIPI.Focus();
                    // Clearing BuscEnqIPI makes the preselection one-shot.
                    SharedVariables.apps.BuscEnqIPI = "";
                    break;
                }
            }
        }

        // botao pesquisar
        private async void btnpesquisa_Click(object sender, RoutedEventArgs e)
        {
            GridEnqIPI.ItemsSource = await s_EnqIPI.ListaEnqIPI(SharedVariables.apps.StrConn, edtBusca.Text,CST);
        }

        // Botao ok
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Gravando as Variáveis que serão retornadas
            ViewModel.classEnqIPI cPag = GridEnqIPI.SelectedItem as ViewModel.classEnqIPI;
            if(cPag != null)
            {
                SharedVariables.apps.CodEnqIpi = cPag.codigo;
                SharedVariables.apps.DescEnqIPI = cPag.descricao;
            }
            else
            {
                // OK with no row selected still closes with DialogResult true, but with an empty
                // code and description.
                SharedVariables.apps.CodEnqIpi = "";
                SharedVariables.apps.DescEnqIPI = "";
            }
            DialogResult = true;
            this.Close();
        }

        // Cancelar Operacao
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false and leaves the
            // shared values untouched.
            this.Close();
        }

        // Enter no Campo Busca
        private async void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Key.Equals(Key.Return)) return;
            GridEnqIPI.ItemsSource = await s_EnqIPI.ListaEnqIPI(SharedVariables.apps.StrConn, edtBusca.Text,CST);
        }

        // evento de scroll do mouse sobre o dataGrid
        private void GridEnqIPI_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel steps the selection one row, up for a positive Delta and down otherwise,
            // and holds it at the first and last rows. With no selection (-1), wheel up gives -2,
            // which the clamp below turns into 0, and wheel down gives 0.
            int indice = GridEnqIPI.SelectedIndex;

            if (e.Delta > 0)
            {
                if (GridEnqIPI.SelectedIndex != 0)
                {
                    indice = indice - 1;
                }
            }
            else
            {
                if (GridEnqIPI.SelectedIndex != GridEnqIPI.Items.Count - 1)
                {
                    indice = indice + 1;
                }
            }

            // se o valor for menor que 0, seta o primeiro elemento 
            if (indice<0)
            {
                indice = 0;
            }
            GridEnqIPI.SelectedIndex = indice;
        }
    }

}
