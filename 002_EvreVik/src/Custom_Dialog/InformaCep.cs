/*
 * Shows a small dialog for typing a CEP. It accepts only digit keys and masks the text as
 * "12.345-678" while the user types. Enter or OK stores the digits without the mask in
 * SharedVariables.apps.CEP and closes with true. The constructor clears that value first, so a
 * cancelled dialog leaves it empty.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;

namespace EvreVik.Custom_Dialog
{
    public partial class InformaCep : Window
    {
        private classAuxiliarTelas auxUI = new classAuxiliarTelas();
        private App app = Application.Current as App;
        public InformaCep()
        {
            this.InitializeComponent();
            SharedVariables.apps.CEP = "";
        }

        private void edtCep_KeyDown(object sender, KeyEventArgs e)
        {
            // Both the top-row and the keypad digit ranges are let through; KeyDown marks every
            // other key as handled.
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
                return;
            }
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
            return;
        }

        private void edtCep_KeyUp(object sender, KeyEventArgs e)
        {
            // Backspace adds no separator, so deleting back past "." or "-" does not put it
            // straight back.
            if (e.Key == Key.Back)
            {
            }
            else if (e.Key == Key.Return)
            {
                SharedVariables.apps.CEP = auxUI.SemFormatacao(this.edtCep.Text);
                this.DialogResult = true;
            }
            else if (this.edtCep.Text.Length == 2)
            {
                this.edtCep.Text += ".";
                this.edtCep.Select(this.edtCep.Text.Length, 0);
            }
            else if (this.edtCep.Text.Length == 6)
            {
                this.edtCep.Text += "-";
                this.edtCep.Select(this.edtCep.Text.Length, 0);
            }
        }

        private void edtCep_LostFocus(object sender, RoutedEventArgs e)
        {
            // Strips and reapplies the mask, so text that was pasted or edited out of order ends
            // up in the standard layout.
            this.edtCep.Text = auxUI.FormataCep(auxUI.SemFormatacao(this.edtCep.Text));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SharedVariables.apps.CEP = auxUI.SemFormatacao(this.edtCep.Text);
            this.DialogResult = true;
        }
    }
}
