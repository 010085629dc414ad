/*
 * Picks an e-mail address for the destination id in SharedVariables.apps.id_dest_email and writes
 * the chosen address to SharedVariables.apps.EmailCliente. On open, Inicializa loads the full list
 * into s_Email.ListEmail and binds it to the grid. The search box and button instead run
 * s_Email.BuscaEmail with the trimmed text. Save and double-click both return the selected row
 * with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvreVik.Selects;
using EvreVik;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for BuscaEmail.xaml
    /// </summary>
    public partial class BuscaEmail : Window
    {
        System.Windows.Threading.DispatcherTimer dispatcherTimer;

        SelectEmail s_Email = new SelectEmail();
        App app = System.Windows.Application.Current as App;

        public BuscaEmail()
        {
            InitializeComponent();
            Inicializa();
        }

        /// <summary>
        /// ListaEmail fills s_Email.ListEmail rather than returning the list, so the grid is bound
        /// only after the await. The binding goes through the application dispatcher, and any error
        /// is dropped, leaving the grid empty.
        /// </summary>
        private async void Inicializa()
        {
            try
            {
                await s_Email.ListaEmail(SharedVariables.apps.StrConn, SharedVariables.apps.id_dest_email);
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                          (Action)(() =>
                          {
                              GridEmail.ItemsSource = s_Email.ListEmail;
                          }
                ));
            }
            catch (Exception caughtEx)
            {
            }
        }

        private async void Pesquisar()
        {
            GridEmail.ItemsSource = await s_Email.BuscaEmail(SharedVariables.apps.StrConn, edtBusca.Text.Trim(),SharedVariables.apps.id_dest_email);
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                Pesquisar();
            }
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            Pesquisar();
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            classEmail obj = (GridEmail.SelectedItem as classEmail);
            if (obj == null) return;
            SharedVariables.apps.EmailCliente = obj.email;
            this.DialogResult = true;
        }

        private void GridEmail_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            classEmail obj = (GridEmail.SelectedItem as classEmail);
            if (obj == null) return;
            SharedVariables.apps.EmailCliente = obj.email;
            this.DialogResult = true;
        }

        /// <summary>
        /// Closes without setting DialogResult, so a modal ShowDialog call returns false.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void GridEmail_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridEmail, e);
        }
    }
}
