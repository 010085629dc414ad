/*
 * Collects one number for a price adjustment and hands it back through SharedVariables.apps. By
 * default the number is a percentage; after switching to rounding mode it is a new target value.
 * The converted number goes in DialogValor and the mode goes in EhAredondamento, then DialogResult
 * is set to true. The caller reads those shared fields after the dialog closes. Buttons and the
 * shortcuts in Window_PreviewKeyDown all route to CalculaValores, Cancelar or Aredondar, which
 * share only the Arredondando flag.
 */
using System;


using System.Windows;

using System.Windows.Controls;


using System.Windows.Ink;

using System.Windows.Input;


using System.Windows.Media.Animation;





using System.Data.SqlClient;

using System.Data.Sql;

using System.ComponentModel;




using System.Drawing.Printing;



namespace EvreVik.PDV_Telas
{
    /// <summary>

    /// Lógica interna para DialogoDescontoAcrecimo.xaml

    /// </summary>

    public partial class DialogoDescontoAcrecimo : Window

    {

       



        App app = System.Windows.Application.Current as App;

        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// True while the dialog asks for a new value instead of a percentage; Aredondar sets it,
        /// Cancelar clears it and CalculaValores copies it to the shared flag.
        /// </summary>
        bool Arredondando = false;

        /// <summary>
        /// Amount shown in the rounding prompt; zero hides the round button, and any value not
        /// above zero disables the A shortcut.
        /// </summary>
        decimal ValorAPagar = 0;

        public DialogoDescontoAcrecimo(decimal ValorPagar)

        {



            InitializeComponent();

            Atalhos.Visibility = Visibility.Hidden;

           // The prompt is picked from the title as it stands right after InitializeComponent: a
           // title containing "Acrécimo" gets the surcharge wording, anything else the discount
           // wording.
           if (this.Title.Contains("Acrécimo"))
            {

                txtEntrada.Text = "Informe a porcentagem % do acrécimo.";

            }
            else
            {



                txtEntrada.Text = "Informe a porcentagem % do desconto.";

            }

            edtValor.Focus();
            ValorAPagar = ValorPagar;
            if (ValorPagar == 0) BtnAredondar.Visibility = Visibility.Hidden;



        }


      

        private void btn_A(object sender, RoutedEventArgs e)

        {



            CalculaValores();

        }



        private void btnCancelar_Click(object sender, RoutedEventArgs e)

        {

            Cancelar();

        }

        private void Cancelar()
        {
            // Cancel works in two steps: in rounding mode it only goes back to the percentage
            // prompt and empties the input; otherwise it closes the dialog with DialogResult
            // false.
            if (Arredondando)
            {
                Arredondando = false;

                if (this.Title.Contains("Acrécimo"))
                {

                    txtEntrada.Text = "Informe a porcentagem % do acrécimo.";

                }
                else
                {



                    txtEntrada.Text = "Informe a porcentagem % do desconto.";

                }
                edtValor.Text = "";
            }
            else this.DialogResult = false;
        }

        private void CalculaValores()

        {
            SharedVariables.apps.EhAredondamento = Arredondando;
            // The key filter ignores modifiers and pasted text, so a '%' can still reach the box;
            // it is rejected here rather than passed to the converter.
            if (edtValor.Text.Contains("%"))

            {



                MessageBox.Show("O carácter % não é válido! Digite apenas números!", "Nexora - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                edtValor.Focus();

                edtValor.SelectAll();



            }
            else if (edtValor.Text.Trim().Equals(","))
            {

                MessageBox.Show("O valor informado não é um número válido! Digite apenas números!", "Nexora - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                edtValor.Focus();

                edtValor.SelectAll();



            }

            else
            {



                // The mode flag was written before validation, so it is set even when input is
                // rejected; here the converted value goes to the shared field and setting
                // DialogResult closes the dialog.
                SharedVariables.apps.DialogValor = Aux.ConverterParaDecimal(edtValor.Text);

                this.DialogResult = true;



            }

        }



        private void edtValor_KeyDown(object sender, KeyEventArgs e)

        {

            if (e.Key == Key.Return)

            {

                CalculaValores();

            }



            // Top-row digits, numeric-pad digits, the numeric-pad decimal key, comma and Backspace
            // pass through; every other key, Return included, is marked handled so the box ignores
            // it.
            if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.Decimal)

            {

                e.Handled = false;



            }

            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key == Key.OemComma)

            {

                e.Handled = false;



            }

            else if (e.Key == Key.Back)
            {

                e.Handled = false;

            }
            else

                // this is a disallowed key, mark as handled

                // so that it does not do what it would do.

                e.Handled = true;
        }



        private void Window_Closing(object sender, CancelEventArgs e)

        {

        }

        private void BtnAredondar_Click(object sender, RoutedEventArgs e)
        {
            Aredondar();
        }
        private void Aredondar()
        {
            txtEntrada.Text = "Infome o novo valor. Valor Atual " + string.Format("{0:C2}", ValorAPagar);
            Arredondando = true;
            edtValor.Focus();
            
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // These shortcuts run in the tunnelling preview phase, so the keys handled here
            // (Escape, A, C, S, O, Return) never reach edtValor as input. Ctrl+A is tested first
            // so it toggles the panel instead of starting rounding.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.A)
            {
                if(Atalhos.IsVisible) Atalhos.Visibility = Visibility.Hidden;
                else Atalhos.Visibility = Visibility.Visible;
                e.Handled = true;

            }
            else if (e.Key == Key.Escape)
            {
                // Escape first hides an open shortcut panel; only when the panel is already hidden
                // does it close the window, leaving DialogResult unset.
                e.Handled = true;
                if (!Atalhos.IsVisible) this.Close();
                Atalhos.Visibility = Visibility.Hidden;
                
            }
            else if (ValorAPagar > 0 && e.Key == Key.A)
            {
                e.Handled = true;
                Aredondar();

            }
            else if (e.Key == Key.C || e.Key == Key.S)
            {
                e.Handled = true;
                Cancelar();

            }
            else if (e.Key == Key.Return || e.Key == Key.O)
            {
                e.Handled = true;
                CalculaValores();

            }
            else
            {
                e.Handled = false;

            }
        }
    }
}
