/*
 * Lets the user choose the terminal's work mode, "caixa", "pdv" or "pdv+caixa", and saves it. The
 * constructor reads pdv_modo from the preferential ConfigGerais row in SQLite and selects the
 * matching combo entry. btnOK_Click maps the chosen index back to the text and writes it to the
 * same row. On success it copies the mode into SharedVariables and closes the dialog with true.
 * The two switches must list the same index-to-text pairs.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.Sqlite;
using ViewModel;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Lógica interna para pdv_trab_modo.xaml
    /// </summary>
    public partial class pdv_trab_modo : Window
    {
        private App app = Application.Current as App;
        private ConfigRegionais cr = new ConfigRegionais();
        private string pdv_modo = "";

        public pdv_trab_modo()
        {
            InitializeComponent();

            using (SqliteConnection conexaoSQLite = new SqliteConnection("Data Source=" + app.SqliteConx))
            {
                conexaoSQLite.Open();

                using (SqliteCommand cmd = new SqliteCommand("SELECT pdv_modo FROM ConfigGerais where preferencial='S'", conexaoSQLite))
                using (SqliteDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.HasRows)
                    {
                        // With several preferential rows, the last non-null value is used.
                        while (dr.Read())
                        {
                            if (!dr.IsDBNull(0)) pdv_modo = dr.GetString(0);
                        }
                    }

                    conexaoSQLite.Close();
                }
            }

            // An unknown or empty mode matches no case, so SelectedIndex is not changed here.
            switch (pdv_modo)
            {
                case "caixa":
                    cbxModTrab.SelectedIndex = 0;
                    break;
                case "pdv":
                    cbxModTrab.SelectedIndex = 1;
                    break;
                case "pdv+caixa":
                    cbxModTrab.SelectedIndex = 2;
                    break;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            switch (cbxModTrab.SelectedIndex)
            {
                case 0:
                    pdv_modo = "caixa";
                    break;
                case 1:
                    pdv_modo = "pdv";
                    break;
                case 2:
                    pdv_modo = "pdv+caixa";
                    break;
            }

            // With index -1 no case above matched, so pdv_modo still holds the value read at start
            // and nothing is saved.
            if (cbxModTrab.SelectedIndex == -1)
            {
                MessageBox.Show("Você deve escolher um modo de trabalho para poder continuar", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxModTrab.IsDropDownOpen = true;
            }
            else
            {
                string strTrab = "update ConfigGerais set pdv_modo='" + pdv_modo + "' where preferencial ='S'";

                // If Exec_SQLite returns false, the window stays open and the shared mode is
                // unchanged.
                if (cr.Exec_SQLite(strTrab) == true)
                {
                    SharedVariables.apps.pdv_modo = pdv_modo;
                    this.DialogResult = true;
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            this.DialogResult = false;
        }
    }
}
