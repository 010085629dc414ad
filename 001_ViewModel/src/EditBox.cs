/*
 * Key filters for text boxes: each sets KeyEventArgs.Handled to true to swallow a key or false to
 * let it through, keeping input to digits and, in one variant, a single comma.
 */
using System; 
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ViewModel
{
    public static class EditBox
    {
        #region Teclado - Bluetooth
        /// <summary>
        /// Top-row and numeric-keypad digits pass; any other key, Backspace and arrows included, is
        /// swallowed.
        /// </summary>
        public static void ApenasNumerosInteiros(KeyEventArgs e)
        {
            //Aceitar somente número inteiro
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }

            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }

        public static void ApenasNumerosVirgula(object sender, KeyEventArgs e)
        {
            // The sender must be a TextBox, or the cast throws.
            TextBox textBox = (TextBox)sender;
            // Bloqueia uma segunda vírgula
            if ((e.Key == Key.Decimal || e.Key == Key.OemComma) && textBox.Text.Contains(","))
            {
                // E.g. with text 12,5 a further comma key is swallowed.
                e.Handled = true;
            } // Aceita a vírgula
            else if (e.Key == Key.Decimal || e.Key == Key.OemComma)
            {
                e.Handled = false;
            } // Tratativa para números do NumLock
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            } // Números do teclado principal
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }
        #endregion
    }
}
