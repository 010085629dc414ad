/*
 * Modal WPF dialog that collects a justification text, stores it in
 * SharedVariables.apps.Justificativa and closes with true once it is long enough, or closes with
 * false on cancel.
 */
using System.Windows;
using System.Windows.Controls;


namespace EvreVik
{
    /// <summary>
    /// Interaction logic for CustomInputDIalog.xaml
    /// </summary>
    public partial class CustomInputDIalog : Window
    {
        public CustomInputDIalog()
        {
            InitializeComponent();
        }

        private void btnCancelarNfe(object sender, RoutedEventArgs e)
        {
            // Length is checked on the trimmed text but the untrimmed text is stored, so fourteen
            // letters padded with spaces still fail.
            if (!string.IsNullOrEmpty(edtJust.Text.Trim()) && edtJust.Text.Trim().Length >= 15)
            {
                SharedVariables.apps.Justificativa = edtJust.Text;
                // Setting DialogResult closes the window and makes ShowDialog return this value.
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("É necessário informar uma justificativa com pelo menos 15 caractéres!", "Justificativa em branco", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
