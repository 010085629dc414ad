/*
 * Lets the user review and edit a caller-supplied list of expedition label products before their
 * labels are produced. Selecting a grid row copies that product's fields into the edit boxes. Each
 * box's LostFocus, or the checkbox's Checked/Unchecked handler, writes its value back to whichever
 * row is selected at that moment. The print button then walks every product in the list. Depending
 * on ckImp, it either opens one mainEtiquetaExpedicao window per product or hands each product to
 * classImprimeEtiquetaExp.ImprimirEtiq.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;

using EvreVik.ViewModel;
using EvreVik.Selects;
using EvreVik.Relatorios.Etiqueta;
using global::ViewModel;



namespace EvreVik.Custom_Dialog
{
    /// <summary>
    /// Interaction logic for CustomDialogEtiquetaExped.xaml
    /// </summary>
    public partial class CustomDialogEtiquetaExped : Window
    {
        classOrcamentoPedido Pedido;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// This empty collection is replaced by the caller's own instance in the constructor, so
        /// row removals and field edits made here change the caller's list.
        /// </summary>
        ObservableCollection<ProdutoEtiquetaExped> ListProduto = new ObservableCollection<ProdutoEtiquetaExped>();

        public CustomDialogEtiquetaExped(ObservableCollection<ProdutoEtiquetaExped> ListProduto)
        {
            InitializeComponent();

            this.ListProduto = ListProduto;
            // The grid is bound to that same instance, which is why the handlers can edit products
            // in place and then only need a refresh.
            GridProduto.ItemsSource = ListProduto;

            Util.TrocaCor(edtNFe);
            Util.TrocaCor(edtQtd);
            Util.TrocaCor(edtCliente);
            Util.TrocaCor(edtProduto);
            Util.TrocaCor(edtNumOC);
            Util.TrocaCor(edtLote);
        }

        //Apagar item do produto da etiqueta
        private void mnExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            ProdutoEtiquetaExped prod = GridProduto.SelectedItem as ProdutoEtiquetaExped;
            // SelectedItem is null when no row is selected, so the menu action does nothing.
            if (prod == null)
                return;

            ListProduto.Remove(prod);
            // Refresh redraws the rows from the current collection after the removal.
            GridProduto.Items.Refresh();
        }

        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            classImprimeEtiquetaExp rel = new classImprimeEtiquetaExp();

            // Every product in the list is processed, not just the selected row, so each remaining
            // row yields one label or window.
            foreach(ProdutoEtiquetaExped prod in ListProduto)
            {
                // The checkbox's current state is copied to the selected product before printing;
                // the other products keep the per-item values set while each row was selected.
                if (prod == GridProduto.SelectedItem)
                    prod.nao_espec_data = (bool)ckEspecificaData.IsChecked;

                // IsChecked is a nullable bool, so only an explicit false opens preview windows; a
                // null state falls to the else branch and prints directly.
                if (ckImp.IsChecked == false)
                {
                    // Every window receives the same trimmed edtLote text, because the lot is
                    // never stored on individual products, and takes this dialog's Owner as its
                    // owner.
                    mainEtiquetaExpedicao WindowExp = new mainEtiquetaExpedicao(prod, edtLote.Text.Trim()) { Owner = Owner};
                    WindowExp.Show();
                } 
                else
                    rel.ImprimirEtiq(prod);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and makes ShowDialog return false.
            this.DialogResult = false;
        }

        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridProduto, e);
        }

        //Mostrar item do produto
        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProdutoEtiquetaExped prod = GridProduto.SelectedItem as ProdutoEtiquetaExped;
            if (prod == null)
                return;

            // data_entrega is held as a string and converted back to a date by
            // Aux.ConverterParaData; edtLote is left as is because it is shared by all rows.
            DataExp.SelectedDate = Aux.ConverterParaData(prod.data_entrega);
            edtCliente.Text = prod.cliente;
            edtProduto.Text = prod.descricao;
            edtNumOC.Text = prod.num_oc;
            edtQtd.Text = prod.qtd.ToString();
            edtUnid.Text = prod.unid;
            // Changing IsChecked here raises CheckBox_Checked or CheckBox_Unchecked, which write
            // the same value back to this newly selected product.
            ckEspecificaData.IsChecked = prod.nao_espec_data;
            edtNFe.Text = prod.num_nfe;
        }

        private void edtQtd_LostFocus(object sender, RoutedEventArgs e)
        { 
            var prod = GridProduto.SelectedItem as ProdutoEtiquetaExped;
            if (prod == null)
                return;

            // The text is parsed with Aux.ConverterParaDecimal; edtQtd_KeyDown limits what can be
            // typed into the box.
            prod.qtd = Aux.ConverterParaDecimal(edtQtd.Text);
            GridProduto.Items.Refresh();
        }
        private void edtNFe_LostFocus(object sender, RoutedEventArgs e)
        {
            var prod = GridProduto.SelectedItem as ProdutoEtiquetaExped;
            if (prod == null)
                return;

            prod.num_nfe = edtNFe.Text;
            GridProduto.Items.Refresh();
        }
        private void edtCliente_LostFocus(object sender, RoutedEventArgs e)
        {
            var prod = GridProduto.SelectedItem as ProdutoEtiquetaExped;
            if (prod == null)
                return;

            prod.cliente = edtCliente.Text;
            GridProduto.Items.Refresh();
        }
        private void edtProduto_LostFocus(object sender, RoutedEventArgs e)
        {
            var prod = GridProduto.SelectedItem as ProdutoEtiquetaExped;
            if (prod == null)
                return;

            prod.descricao = edtProduto.Text;
            GridProduto.Items.Refresh();
        }
        private void DataExp_LostFocus(object sender, RoutedEventArgs e)
        {
            var prod = GridProduto.SelectedItem as ProdutoEtiquetaExped;
            if (prod == null)
                return;

            if (DataExp.SelectedDate.HasValue)
                prod.data_entrega = DataExp.SelectedDate.Value.ToShortDateString();

            GridProduto.Items.Refresh();
        }
        private void edtNumOC_LostFocus(object sender, RoutedEventArgs e)
        {
            var prod = GridProduto.SelectedItem as ProdutoEtiquetaExped;
            if (prod == null)
                return;

            prod.num_oc = edtNumOC.Text;
            GridProduto.Items.Refresh();
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var prod = GridProduto.SelectedItem as ProdutoEtiquetaExped;
            if (prod == null)
                return;

            // Keeps the selected product's flag in step with the checkbox, so btnImprimir_Click
            // sees the latest state even for rows that are no longer selected.
            prod.nao_espec_data = false;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var prod = GridProduto.SelectedItem as ProdutoEtiquetaExped;
            if (prod == null)
                return;

            prod.nao_espec_data = true;
        }

        private void edtQtd_KeyDown(object sender, KeyEventArgs e)
        {
            // Filters keystrokes in the quantity box through EditBox.ApenasNumerosVirgula before
            // they reach the text.
            global::ViewModel.EditBox.ApenasNumerosVirgula(sender, e);
        }
    }
}
