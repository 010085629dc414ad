/*
 * Dialog that lists a cash register's printers filtered by a location code. On OK it stores the
 * chosen printer's id in SharedVariables.apps.id_impressora and closes with DialogResult true;
 * Cancel closes with false.
 */
using System;
using System.Linq;
using System.Windows;
using ViewModel;
using EvreVik.Selects;
using EvreVik.ViewModel;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Interação lógica para EscolhaDeImpressora.xam
    /// </summary>
    public partial class EscolhaDeImpressora : Window
    {
        App app = Application.Current as App;
        ClassUpdate Update = new ClassUpdate();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        SelectImpressorasPDV sImpre = new SelectImpressorasPDV();

        private int id_caixa = 0;
        /// <summary>
        /// Default location code; the constructor always replaces it.
        /// </summary>
        private string Local = "CX";

        public EscolhaDeImpressora(int id_caixa, string Local)
        {
            InitializeComponent();
            this.id_caixa = id_caixa;
            this.Local = Local;
            BuscaImpressoras();
        }
        /// <summary>
        /// async void started from the constructor, so the list fills after the window is built.
        /// The Where filter is deferred and runs when the list enumerates its ItemsSource.
        /// </summary>
        private async void BuscaImpressoras()
        {
            await sImpre.BuscaImpressoras(SharedVariables.apps.StrConn, id_caixa);
            myListImpressoras.ItemsSource = sImpre.ListImpressoras.Where(x => x.local_impressora.Equals(Local));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ClassImpressorasPDV selected = myListImpressoras.SelectedItem as ClassImpressorasPDV;
            if (selected == null)
            {
                MessageBox.Show("Escolha uma impressora na lista!", "Nortex - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Keeps the dialog open until a printer is chosen.
                return;
            }
            else
            {
                SharedVariables.apps.id_impressora = selected.id;
                DialogResult = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
