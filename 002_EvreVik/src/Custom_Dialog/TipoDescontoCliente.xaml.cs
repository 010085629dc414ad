/*
 * Has the user pick one discount type and stores it as a two-letter code in
 * SharedVariables.apps.tipo_desconto, for code elsewhere to read after the dialog returns. OK
 * reports true only once a type has been chosen; Cancel reports false and leaves the stored value
 * as it was.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace EvreVik.Custom_Dialog
{
    public partial class TipoDescontoCliente : Window
    {
        App app = Application.Current as App;

        public TipoDescontoCliente()
        {
            InitializeComponent();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Each button is compared with false, so a button whose IsChecked is null does not
            // count as unchecked here.
            if (rdDescCliente.IsChecked == false && rdDescAtacado.IsChecked == false && rdDescPromo.IsChecked == false)
            {
                MessageBox.Show("Você precisa escolher pelo menos uma das opções!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                //Desconto promocional
                if (rdDescPromo.IsChecked == true)
                    SharedVariables.apps.tipo_desconto = "DP";
                //Desconto de cliente                
                if (rdDescCliente.IsChecked == true)
                    SharedVariables.apps.tipo_desconto = "DC";
                //Desconto de vendas à atacado
                if (rdDescAtacado.IsChecked == true)
                    SharedVariables.apps.tipo_desconto = "DA";

                DialogResult = true;
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        
    }
}
