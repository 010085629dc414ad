/*
 * A WPF dialog that loads tax-credit settings into a list, lets the user flip each entry's status
 * between "A" and "I" by clicking, and on OK turns the entries into one SQL UPDATE on
 * aux_credito_imposto. The dialog closes with true only when that statement runs successfully.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cad_credito_imposto.xaml
    /// </summary>
    public partial class cad_credito_imposto : System.Windows.Window
    {
        private Selects.SelectCentral_Imposto s_Imposto = new SelectCentral_Imposto();
        private global::ViewModel.ClassUpdate sql = new global::ViewModel.ClassUpdate();
        private App app = System.Windows.Application.Current as App;
        public cad_credito_imposto()
        {
            InitializeComponent();
            Inicializar();
        }

        /// <summary>
        /// The constructor does not wait for this, so the window can show before the list is
        /// filled.
        /// </summary>
        private async void Inicializar()
        {
            myListCreditos.ItemsSource =  await s_Imposto.ListaConfigCreditoImposto(SharedVariables.apps.StrConn);
        }

        private void GridStatus_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any status other than "I" becomes "I", so only "I" turns into "A".
            confgImposto CI = myListCreditos.SelectedItem as confgImposto;
            if (CI.situacao.Equals("I")) CI.situacao = "A";
            else CI.situacao = "I";

            // Re-reads the items so the list shows the changed status.
            myListCreditos.Items.Refresh();

        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            String UPDATE = "";
            // The ICMS entry opens the statement and every other tax appends ", column=value", so
            // the SQL is well formed only if ICMS comes first; e.g. icms "A" then ipi "I" gives
            // "update aux_credito_imposto set icms=true, ipi=false". Taxes not matched here add
            // nothing.
            foreach(confgImposto CI in s_Imposto.ListConfigCreditoImposto)
            {
                if (CI.imposto.ToLower().Equals("icms"))
                {
                    String Valor = CI.situacao.Equals("A") ? "true" : "false";
                    UPDATE = UPDATE +"update aux_credito_imposto set icms="+Valor;
                }
                else if (CI.imposto.ToLower().Equals("icms_st"))
                {
                    String Valor = CI.situacao.Equals("A") ? "true" : "false";
                        UPDATE = UPDATE + ", icms_st=" + Valor;
                }
                else if (CI.imposto.ToLower().Equals("ipi"))
                {
                    String Valor = CI.situacao.Equals("A") ? "true" : "false";
                        UPDATE = UPDATE + ", ipi=" + Valor;
                }
                else if (CI.imposto.ToLower().Equals("pis"))
                {
                    String Valor = CI.situacao.Equals("A") ? "true" : "false";
                        UPDATE = UPDATE + ", pis=" + Valor;
                }
                else if (CI.imposto.ToLower().Equals("cofins"))
                {
                    String Valor = CI.situacao.Equals("A") ? "true" : "false";
                        UPDATE = UPDATE + ", cofins=" + Valor;
                }
            }


            // On a false result nothing is shown and the dialog stays open.
            if (await sql.ExcSql(SharedVariables.apps.StrConn, UPDATE))
            {
                MessageBox.Show("As modificações foram salvas com sucesso!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                this.DialogResult = true;
            }


        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
           
            // Toggled statuses are not written to the database.
            this.DialogResult = false;
        }
    }
}
