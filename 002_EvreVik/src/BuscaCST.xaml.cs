/*
 * Lets the user pick an ICMS CST code from a grid and passes the choice back through
 * SharedVariables.apps. The grid is filled by sICMS.ListaCST_ICMS using the connection string, the
 * CRT filter and the search text. The constructor runs a first load with CRT taken from the shared
 * settings. The two check boxes change only the CRT filter, which takes effect on the next search
 * from the button or the Enter key. OK copies the selected row's description and code into shared
 * state, then closes with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvreVik.Selects;
using EvreVik;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for BuscaCST.xaml
    /// </summary>
    public partial class BuscaCST : Window
    {
        App app = System.Windows.Application.Current as App;
        SelectCST_ICMS sICMS = new SelectCST_ICMS();
        /// <summary>
        /// CRT filter sent to the query: chkTodas sets it to 0 and chkPreDefinidas restores the
        /// shared value.
        /// </summary>
        Int32 CRT = 0;

        public BuscaCST()
        {
            InitializeComponent();
            this.CRT= SharedVariables.apps.CRT;
            PesquisaCST();
        }

        private async void PesquisaCST()
        {
            GridCST.ItemsSource = await sICMS.ListaCST_ICMS(SharedVariables.apps.StrConn, CRT, edtBusca.Text);
        }

        private void chkTodas_Checked(object sender, RoutedEventArgs e)
        {
            this.CRT = 0;
        }

        private void chkPreDefinidas_Checked(object sender, RoutedEventArgs e)
        {
            this.CRT = SharedVariables.apps.CRT;
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            PesquisaCST();
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                PesquisaCST();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            classCST_ICMS obj = GridCST.SelectedItem as classCST_ICMS;
            if (obj == null) return;
            SharedVariables.apps.CST_DESC = obj.descricao;
            SharedVariables.apps.CST_ICMS = obj.cst;
            this.DialogResult = true;
        }

        private void GridCST_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridCST, e);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void GridCST_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ScrollViewer sr1;
            // Finds the grid template's scroll viewer by name and scrolls it back to the left edge
            // after each click.
            sr1 = GridCST.Template.FindName("DG_ScrollViewer", GridCST) as ScrollViewer;
            sr1.ScrollToHorizontalOffset(0);
        }
    }
}
