/*
 * Asks the user for a month and a year, then runs SelectXMLContador.SelectXMLs for that period
 * against the shared connection string. The year list is filled asynchronously from the same
 * selector when the window is constructed. OK checks both choices before running the selection.
 */
using System;
using System.Windows;
using EvreVik;
using System.Windows.Controls;
using EvreVik.Selects;
using System.Diagnostics.CodeAnalysis;

namespace EvreVik.Custom_Dialog
{
    public partial class NotasPeriodo : Window
    {
        App app = Application.Current as App;

        SelectXMLContador sXML = new SelectXMLContador();

        public NotasPeriodo()
        {
            InitializeComponent();
            BuscaAnos();
        }

        private async void BuscaAnos()
        {
            // The constructor does not wait for this call, so the year combo stays empty until the
            // query completes.
            cbxAnos.ItemsSource = await sXML.BuscaAnos(SharedVariables.apps.StrConn);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 is rejected along with -1, so the first month entry counts as no selection.
            if (cbxMes.SelectedIndex == -1 || cbxMes.SelectedIndex == 0)
            {
                MessageBox.Show("Selecione o mês!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxMes.IsDropDownOpen = true;
            }
            else if (cbxAnos.SelectedIndex == -1)
            {
                MessageBox.Show("Selecione o ano!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxAnos.IsDropDownOpen = true;
            }
            else
            { 
                // Only the first two characters of the chosen month's text are passed, so each
                // month entry has to begin with its two-character month code.
                sXML.SelectXMLs(SharedVariables.apps.StrConn, cbxMes.Text.Substring(0,2), cbxAnos.Text);        

                this.Close();
            }
        }        

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }        
    }
}
