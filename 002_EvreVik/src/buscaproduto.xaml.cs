/*
 * Implements a product picker dialog that lists products of one group, filtered by the text in
 * edtBusca. The group id comes from the constructor, which loads the list at once with the current
 * box text. OK stores the selected product in app.Produto and its id in
 * SharedVariables.apps.id_produto, then closes. Window_Closing turns the Resultado flag into the
 * DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ViewModel;
using EvreVik.Selects;
using System.Collections.ObjectModel;

namespace EvreVik
{
	/// <summary>
	/// Interação lógica para BuscaProduto.xaml
	/// </summary>
	public partial class BuscaProduto : Window
	{
        App app = System.Windows.Application.Current as App;

        SelectPetProdutoGrupo sProdPorGrupo = new SelectPetProdutoGrupo();

        int id_grupo = 0;
		/// <summary>
		/// Read only in Window_Closing. It stays false for any close that does not go through a
		/// successful OK, including the title-bar close button.
		/// </summary>
		bool Resultado = false;

        public BuscaProduto(int IdGrupo)
		{
			this.InitializeComponent();
            id_grupo = IdGrupo;
            Buscar();
        }
        
		async void Buscar(){
			// The box text is passed without trimming or case change. The method is async void, so
			// the constructor returns before the grid is filled.
			GridTabProduto.ItemsSource = await sProdPorGrupo.ListaProduto(SharedVariables.apps.StrConn, edtBusca.Text, id_grupo);
		}
		
		private void btnPesquisa_Click(object sender, RoutedEventArgs e){
			Buscar();
		}
		
		private void btnOk_Click(object sender, RoutedEventArgs e){
			var r = GridTabProduto.SelectedItem as classProduto;
			if (r == null) {
				MessageBox.Show("Selecione um Produto/Serviço para poder continuar!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			
			try{
                // A new collection is created on each OK, so app.Produto always holds exactly the
                // one product just chosen.
                app.Produto = new ObservableCollection<classProduto>();
                SharedVariables.apps.id_produto = r.id_prod;
                app.Produto.Add(r);
				Resultado = true;
				// Close raises Window_Closing, which copies Resultado into DialogResult. Resultado
				// must therefore be set before this call.
				this.Close();
			}catch(Exception) {}
		}
		
		private void btnCancelar_Click(object sender, RoutedEventArgs e){
			Resultado = false;
			this.Close();
		}
		
		private void GridTabProduto_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e){
		
		}
		
		private void GridTabProduto_MouseDoubleClick(object sender, MouseButtonEventArgs e){
		}
		
		private void GridTabProduto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e){
		
		}
		
		private void GridTabProduto_PreviewKeyDown(object sender, KeyEventArgs e){
		
		}
		
		private void GridTabProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e){
		
		}
		
		private void GridTabProduto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e){
		
		}
		
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e){
		
		}
		
		private void Window_Closing(object sender,  System.ComponentModel.CancelEventArgs e){
			// The dialog result is decided here rather than in the buttons, so every way of
			// closing ends with the same result rule.
			this.DialogResult = Resultado;		
		}

        private void edtBusca_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter) {
                Buscar();
            }
        }
    }
}
