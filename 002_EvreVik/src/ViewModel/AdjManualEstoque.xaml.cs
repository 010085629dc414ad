/*
 * A WPF dialog for manually adjusting the stock quantities of one product across its stock rows,
 * and for zeroing whole stock categories. On open, Inicializa loads the product's stock rows into
 * GridEstoque and preselects the row matching the product's ax_padrao. Selecting a row fills the
 * description, current-value and new-value fields. CalculaValores, run on Save or when the
 * new-value field loses focus, turns the difference into an entry ("E") or exit ("S") adjustment
 * stored on the matching rows of s_Estoq.ListEstoque. Nothing is written until the window closes,
 * when SalvarAoSair inserts one movement per adjusted row. Cancel empties the list first, so no
 * movement is inserted.
 */
using System;
using System.Windows;
using EvreVik.Selects;
using Xceed.Wpf.Toolkit;
using scs = System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using EvreVik.sql_Insert;
using ViewModel;

namespace EvreVik.ViewModel
{
    /// <summary>
    /// Interaction logic for AdjManualEstoque.xaml
    /// </summary>
    public partial class AdjManualEstoque : Window
    {
        /// <summary>
        /// Field instance shared by loading, editing and saving: ListEstoque on this object is the
        /// list CalculaValores and MenuItem_Click change and SalvarAoSair reads on close.
        /// </summary>
        SelectEstoque s_Estoq = new SelectEstoque();
        InsertEstoque i_Estoque = new InsertEstoque();
        classZerarEstoque classZerraAx = new classZerarEstoque();
        SelectProduto s_produto = new SelectProduto();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        App app = Application.Current as App;
        public AdjManualEstoque()
        {
            InitializeComponent();
            Inicializa();
        }

        private async void Inicializa()
        {
            int ax_padrao = 0;
            GridEstoque.ItemsSource = await s_Estoq.ListaEstoque(SharedVariables.apps.StrConn, SharedVariables.apps.id_produto);
            // ListaProduto fills s_produto.ListProduto. The loop keeps ax_padrao of the last
            // product listed, and stays 0 if the list is empty.
            await s_produto.ListaProduto(SharedVariables.apps.StrConn, SharedVariables.apps.id_produto.ToString(), "TODOS_ID", 0, false);
            foreach (classProduto item in s_produto.ListProduto)
            {
                ax_padrao = item.ax_padrao;
            }
            // Selects and scrolls to the first row whose id_ax equals ax_padrao. Selecting it
            // raises GridEstoque_SelectionChanged, which fills the edit fields. With no match,
            // nothing is selected.
            foreach (classEstoque drv in GridEstoque.ItemsSource)
            {
                if (drv.id_ax == ax_padrao)
                {
                    GridEstoque.SelectedItem = drv;
                    GridEstoque.ScrollIntoView(drv);

                    break;
                }
            }
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            CalculaValores();
        }

        private void edtNovoVlr_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaValores();
        }

        private void CalculaValores()
        {
            classEstoque ax = this.GridEstoque.SelectedItem as classEstoque;
            if (ax == null) return;
            // A cleared field is set to "0" before Value is read, so an empty entry is treated as
            // a new quantity of zero.
            if (edtNovoVlr.Text.Equals("")) edtNovoVlr.Text = "0";
            decimal novo_valor = edtNovoVlr.Value.Value;
            // The current quantity is parsed back from the text that GridEstoque_SelectionChanged
            // wrote from the row's qtd.
            decimal valor_atual = Aux.ConverterParaDecimal(edtVlrAtual.Text);
            if (novo_valor == valor_atual)
            {
                MessageBox.Show("A quantidade informada deve ser diferente da quantidade atual!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Matches on id_ax, so every row sharing the selected row's id_ax receives the
                // same adjustment.
                foreach (var item in s_Estoq.ListEstoque)
                {
                    if (item.id_ax == ax.id_ax)
                    {
                        // The adjustment is stored as a positive amount plus a direction. For
                        // example, current 10 and new 14 give "E" with 4, while current 10 and new
                        // 6 give "S" with 4.
                        if (novo_valor > valor_atual)
                        {
                            item.tipo_adj = "E";
                            item.VlrDoAdj = novo_valor - valor_atual;
                        }
                        else if (novo_valor < valor_atual)
                        {
                            item.tipo_adj = "S";
                            item.VlrDoAdj = valor_atual - novo_valor;
                        }
                        // Runs after the branches above and overrides them, so a new value of zero
                        // always records an exit ("S") equal to the whole current value. For
                        // example, current 10 gives "S" with 10.
                        if (novo_valor == 0)
                        {
                            item.tipo_adj = "S";
                            item.VlrDoAdj = valor_atual;
                        }
                        // VlrInfo keeps the typed target, so reselecting the row shows it again in
                        // edtNovoVlr.
                        item.VlrInfo = novo_valor;
                        item.alterado = true;
                    }
                }
                // The rows were changed in place, so the grid is refreshed to redraw them.
                GridEstoque.Items.Refresh();
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Emptying the list means SalvarAoSair, which runs from Window_Closing when
            // DialogResult closes the window, finds no rows and inserts no movements.
            s_Estoq.ListEstoque.Clear();
            DialogResult = false;
        }

        private void btnNovoVlr_Click(object sender, RoutedEventArgs e)
        {
            edtNovoVlr.IsOpen = true;
        }

        private void GridEstoque_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridEstoque, e);
        }

        private void GridEstoque_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ax = GridEstoque.SelectedItem as classEstoque;
            if (ax == null)
            {
                return;
            }
            else
            {
                edtDescEstoque.Text = "ESTOQUE - " + ax.tip_estoque;
                edtVlrAtual.Text = ax.qtd.ToString();
                edtNovoVlr.Text = ax.VlrInfo.ToString();
            }
        }

        private void btnSair_Click(object sender, RoutedEventArgs e)
        {
            // Closing with true lets Window_Closing save the pending adjustments.
            DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SalvarAoSair();
        }

        /// <summary>
        /// Inserts one manual ("M") movement per row with a nonzero VlrDoAdj, using the row's
        /// tipo_adj, id_prod and id_ax and the current user. Rows left at zero are skipped.
        /// </summary>
        private async void SalvarAoSair()
        {
            foreach (var item in s_Estoq.ListEstoque)
            {
                if (item.VlrDoAdj != 0)
                    await i_Estoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, item.tipo_adj, "M",item.id_prod ,item.VlrDoAdj, item.id_ax, "AJUSTE MANUAL DE ESTOQUE", SharedVariables.apps.id_user, "", 0);
            }
        }

        private void edtNovoVlr_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Marks the selected row, matched by id rather than id_ax, as an exit of its whole qtd. It
        /// does not set VlrInfo or alterado.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            classEstoque ax = this.GridEstoque.SelectedItem as classEstoque;
            if (ax == null) return;
            foreach (var item in s_Estoq.ListEstoque)
            {
                if (item.id == ax.id)
                {
                    item.tipo_adj = "S";
                    item.VlrDoAdj = item.qtd;
                }
            }
            GridEstoque.Items.Refresh();
        }

        /// <summary>
        /// The four zeroing handlers differ only in the category code passed to ZerarEstoque (1 to
        /// 4) and in their messages. They act directly through classZerraAx, not through
        /// ListEstoque. The success message appears only when ZerarEstoque returns true, and
        /// answering No does nothing.
        /// </summary>
        private async void MnMP_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Deseja realmente zerar todo o estoque de Matéria Prima?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (await classZerraAx.ZerarEstoque(SharedVariables.apps.StrConn, 1, SharedVariables.apps.NomeUser, SharedVariables.apps.id_user))
                    {
                        MessageBox.Show("O estoque de Matéria Prima foi Zerado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                case MessageBoxResult.No:
                    break;
                default: break;
            }
        }

        private async void MnPE_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Deseja realmente zerar todo o estoque de Produto em Elaboração?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (await classZerraAx.ZerarEstoque(SharedVariables.apps.StrConn, 2, SharedVariables.apps.NomeUser, SharedVariables.apps.id_user))
                    {
                        MessageBox.Show("O estoque de Produto em Elaboração foi Zerado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                case MessageBoxResult.No:
                    break;
                default:
                    break;
            }
        }

        private async void MnPA_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Deseja realmente zerar todo o estoque de Produto Acabado?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (await classZerraAx.ZerarEstoque(SharedVariables.apps.StrConn, 3, SharedVariables.apps.NomeUser, SharedVariables.apps.id_user))
                    {
                        MessageBox.Show("O estoque de Produto Acabaco foi Zerado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                case MessageBoxResult.No:

                    break;
                default:
                    break;
            }
        }

        private async void MnPR_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Deseja realmente zerar todo o estoque de Produto Reservado/Requisitado?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (await classZerraAx.ZerarEstoque(SharedVariables.apps.StrConn, 4, SharedVariables.apps.NomeUser, SharedVariables.apps.id_user))
                    {
                        MessageBox.Show("O estoque de Produto Reservado/Requisitado foi Zerado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                case MessageBoxResult.No:
                    
                    break;
                default:
                    break;
            }
        }
    }
}
