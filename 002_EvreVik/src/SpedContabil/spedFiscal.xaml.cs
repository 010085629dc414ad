/*
 * A window that preselects the current month as the period. When OK is pressed, it checks that an
 * inventory option is chosen, maps the profile choice to a letter, and awaits
 * classSpedFiscal.BLOCO0. The returned text is written to a file on the Desktop in ISO-8859-1
 * encoding.
 */
using System;
using System.Windows;

namespace EvreVik.SpedContabil
{
    /// <summary>
    /// Lógica interna para spedFiscal.xaml
    /// </summary>
    public partial class SpedFiscal : Window
    {
        classSpedFiscal sFiscal = new classSpedFiscal();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        App app = Application.Current as App;

        public SpedFiscal()
        {
            InitializeComponent();
            // The month is not zero-padded, so for March this gives "/3/<year>". The result relies
            // on Aux.ConverterParaData accepting that day/month/year form.
            string DATA_MES = "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString();
            DT_INI.SelectedDate = Aux.ConverterParaData("01" + DATA_MES);
            // DaysInMonth supplies the last day, for example 28 or 29 for February, so the range
            // covers the whole month.
            DT_FIN.SelectedDate = Aux.ConverterParaData(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month).ToString() + DATA_MES);

        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // If a picker has been cleared, .Value throws here before any check. ToShortDateString
            // follows the current culture, and the same text is used in the file name.
            string Inicio = DT_INI.SelectedDate.Value.ToShortDateString();
            string Fim = DT_FIN.SelectedDate.Value.ToShortDateString();
            string Perfil = "";
            // Always "0"; no control on this window changes it.
            string IND_ATIV = "0";
            // Only the presence of a selection is checked; the chosen inventory option is not
            // passed on.
            if(cbxInventario.SelectedIndex == -1)
            {
                MessageBox.Show("Selecione uma modalidade para o Inventário", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Index 0 maps to "A", 1 to "B" and 2 to "C"; with no selection Perfil stays "".
            if (cbxPerfil.SelectedIndex == 0) Perfil = "A";
            else if (cbxPerfil.SelectedIndex == 1) Perfil = "B";
            else if (cbxPerfil.SelectedIndex == 2) Perfil = "C";

            // Finalidade is sent as the index text: "0" for the original file, "1" for the
            // substitute, matching the item labels.
            // The block goes to a text file on the Desktop, as the XMLs of the month do (NotasPeriodo).
            string Arquivo = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "SPED Fiscal " + Inicio.Replace("/", "-") + " a " + Fim.Replace("/", "-") + ".txt");
            // WriteAllText replaces any file of the same name, so running the same period twice
            // overwrites the earlier file.
            System.IO.File.WriteAllText(Arquivo, await sFiscal.BLOCO0(SharedVariables.apps.StrConn, cbxFinalidade.SelectedIndex.ToString(), Inicio, Fim, Perfil, IND_ATIV), System.Text.Encoding.GetEncoding("ISO-8859-1"));
            MessageBox.Show("O arquivo do SPED Fiscal foi salvo no Desktop: " + Arquivo, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


    }
}
