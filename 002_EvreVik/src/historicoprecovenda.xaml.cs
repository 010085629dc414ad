/*
 * Shows the given product code and fills a grid with the sale price history that sHistorico
 * returns for the given product and client ids.
 */
using EvreVik.Selects;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para historicoprecovenda.xaml
    /// </summary>
    public partial class HistoricoPrecoVenda : Window
    {
        App app = Application.Current as App;
        SelectHistoricoPrecoVenda sHistorico = new SelectHistoricoPrecoVenda();
        
        public HistoricoPrecoVenda(string codigo, int id_prod, int id_clifor)
        {
            InitializeComponent();
            txtCodigo.Text = codigo;
            BuscaInfo(id_prod, id_clifor);
        }

        /// <summary>
        /// Because this method is async void, the constructor returns before the query finishes,
        /// and the grid stays empty until the result arrives.
        /// </summary>
        private async void BuscaInfo(int id_prod, int id_clifor)
        {
            GridHistorico.ItemsSource = await sHistorico.ListaHistorico(SharedVariables.apps.StrConn, id_prod, id_clifor);
        }

        private void GridHistorico_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridHistorico, e);
        }
    }
}
