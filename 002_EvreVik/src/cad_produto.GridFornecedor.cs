/*
 * Runs the supplier grid and the price fields of the product registration window. Selecting a
 * supplier row copies its purchase data into the edit fields, or clears and locks them when
 * nothing is selected. Clicking the image in a row toggles that supplier as the product's default,
 * both in memory and in storage, through either a web service or direct SQL. Adding a supplier
 * opens a lookup, appends an unsaved row and puts the window into insert mode through the toolbar
 * image tags. Cost, markup, sale price, cash discount and cash price are recalculated from one
 * another.
 */
using System;
using System.Data;
using System.Drawing;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using ViewModel;
using Selects;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using EvreVik.NFSe;
using System.Net.Http;
using EvreVik.Relatorios;
using Image = System.Windows.Controls.Image;
using Muxx.Lib;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_produto.xaml
    /// </summary>
    public partial class cad_produto : Window
    {
        #region Métodos Privados
        /// <summary>
        /// Opens the service lookup and, when it is confirmed, reloads service codes for
        /// SharedVariables.apps.id_servico. It then shows the code and description and keeps the
        /// id. If several entries come back, the last one wins. An empty list leaves the fields
        /// unchanged.
        /// </summary>
        private async void BuscaServico()
        {
            BuscaServicos lookup = new BuscaServicos() { Owner = this.Owner };
            if (lookup.ShowDialog() == true)
            {
                await s_CodigosServ.ListaCodigosServicos(SharedVariables.apps.StrConn, "", SharedVariables.apps.id_servico);
                foreach (classCodigosServicos Item in s_CodigosServ.ListCodigosServicos)
                {
                    edtDesc.Text = Item.cod_atv_municipio.ToString() + " - " + Item.descricao;
                    id_serv = Item.id;
                }
            }
        }

        /// <summary>
        /// Markup is held as a fraction. With cost 50, sale 75 and markup 0, the markup becomes
        /// ((75*100)/50 - 100)/100 = 0.5, and the sale price is then rebuilt as 50 + 50*0.5 = 75.
        /// "CI" uses cost with taxes and "SI" uses cost without taxes. Any other type skips
        /// straight to the cash price.
        /// </summary>
        private void CalculaMargem()
        {
            decimal Const = 100;

            // When imgOk's tag is "D", nothing is recalculated, not even the cash price.
            if (imgOk.Tag.Equals("D")) return;


            if (MargemVendaTipo.Equals("CI"))
            {
                // A zero cost returns before the division below can divide by zero.
                if (edtCustoComImp.Value == 0) return;

                // The markup is derived from the current sale price only when it is zero, so a
                // typed markup takes precedence and overwrites the sale price.
                if (edtMarkap.Value == 0 && edtVlrVenda.Value > 0)
                {
                    edtMarkap.Value = ((edtVlrVenda.Value * Const) / edtCustoComImp.Value - Const) / Const;
                }
                // With no markup and no sale price, the method stops so the sale price is not
                // reset to the bare cost.
                if (edtMarkap.Value == 0) return;

                edtVlrVenda.Value = (edtCustoComImp.Value + (edtCustoComImp.Value * edtMarkap.Value));

            }
            else if (MargemVendaTipo.Equals("SI"))
            {

                if (edtCustoSemImp.Value == 0) return;

                if (edtMarkap.Value == 0 && edtVlrVenda.Value > 0)
                {
                    edtMarkap.Value = ((edtVlrVenda.Value * Const) / edtCustoSemImp.Value - Const) / Const;
                }
                if (edtMarkap.Value == 0) return;

                edtVlrVenda.Value = (edtCustoSemImp.Value + (edtCustoSemImp.Value * edtMarkap.Value));

            }

            CalculaValorAvista();
        }

        /// <summary>
        /// A null selection, such as an empty grid, clears every supplier field, makes them
        /// read-only and resets their colour. A selected row only fills the values.
        /// </summary>
        private void GridFornecedor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            classProdForncedor Item = GridFornecedor.SelectedItem as classProdForncedor;

            if (Item == null)
            {
                edtRefForn.Text = "";
                edtLote.Text = "";
                txtUniLote.Text = "";
                edtCustoPadraoF.Value = 0;
                edtPrazo.Text = "";
                cbxTipoPrazo.SelectedIndex = -1;

                edtDataUtimaComp.Text = "";
                edtValorPago.Text = "";
                edtQtdComprado.Text = "";
                txtUniComprada.Text = "";

                edtCodigoF.IsReadOnly = true;
                edtRefForn.IsReadOnly = true;
                edtLote.IsReadOnly = true;
                edtCustoPadraoF.IsReadOnly = true;
                edtPrazo.IsReadOnly = true;
                cbxTipoPrazo.IsReadOnly = true;
                edtDataUtimaComp.IsReadOnly = true;
                edtValorPago.IsReadOnly = true;
                edtQtdComprado.IsReadOnly = true;

                Util.TrocaCor(edtCodigoF, false);
                Util.TrocaCor(edtRefForn, false);
                Util.TrocaCor(edtLote, false);
                Util.TrocaCor(edtCustoPadraoF, false);
                Util.TrocaCor(edtPrazo, false);
                Util.TrocaCor(cbxTipoPrazo, false);
                Util.TrocaCor(edtDataUtimaComp, false);
                Util.TrocaCor(edtValorPago, false);
                Util.TrocaCor(edtQtdComprado, false);
            }
            else
            {
                edtRefForn.Text = Item.cod_fornecedor;
                edtLote.Text = Item.qtd_min_compra.ToString();
                edtCustoPadraoF.Value = Item.vlr_padrao_compra;
                edtPrazo.Text = Item.prazo_entrega.ToString();
                // The lead-time unit codes "D", "S" and "M" map to combo indexes 0, 1 and 2. Any
                // other code leaves the combo without a selection.
                switch (Item.tipo_prazo)
                {
                    case "D":
                        cbxTipoPrazo.SelectedIndex = 0;
                        break;
                    case "S":
                        cbxTipoPrazo.SelectedIndex = 1;
                        break;
                    case "M":
                        cbxTipoPrazo.SelectedIndex = 2;
                        break;
                    default:
                        cbxTipoPrazo.SelectedIndex = -1;
                        break;
                }
                edtDataUtimaComp.Text = Item.utima_compra;
                // The amount is formatted as currency with CasasDecimais digits, so a value of 2
                // gives the format "{0:C2}".
                edtValorPago.Text = string.Format("{0:C" + CasasDecimais.ToString() + "}", Item.vlr_prod);
                edtQtdComprado.Text = Item.utima_qtd_comp.ToString();
                txtUniComprada.Text = Item.unid;
            }
        }


        /// <summary>
        /// Only top-row and numpad digit keys reach the lead-time box. Every other key is marked
        /// handled and swallowed.
        /// </summary>
        private void edtPrazo_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            #region Direcionais

            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }

            #endregion
        }

        /// <summary>
        /// Toggles the default supplier, but only while editing is enabled and the product is not
        /// inactive.
        /// </summary>
        private void GridFornecedor_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!Habilit) return;

            if (Status.Text.Equals("Inativo"))
            {
                System.Windows.MessageBox.Show("Este Produto está marcado como Inativo. Não é possível atribuir um fornecedor para um produto Inativo!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            bool clicked = false;
            // A click counts only if its original source is an Image with a non-null Tag. Any
            // exception here ends the handler silently.
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            try
            {
                if (obj is Image img)
                {
                    if (!(img.Tag == null)) clicked = true;
                }
            }
            catch (Exception)
            {
                return;
            }


            // Walks up the visual tree until it reaches a cell or a column header. Reaching null
            // means the click was outside both, so the handler returns.
            while (!(obj is System.Windows.Controls.DataGridCell || obj is System.Windows.Controls.Primitives.DataGridColumnHeader) && obj != null)
                obj = VisualTreeHelper.GetParent(obj);

            if (obj == null) return;

            if (obj is System.Windows.Controls.DataGridCell && clicked)
            {
                System.Windows.Controls.DataGridCell dgCell = (obj as System.Windows.Controls.DataGridCell);

                classProdForncedor vw = (dgCell.DataContext as classProdForncedor);
                string vl = "";
                // Flips the clicked row's flag between "T" and "F".
                if (vw.forne_padrao.Equals("T"))
                {
                    vl = "F";
                }
                else
                {
                    vl = "T";
                }
                // Every row is cleared to "F" first, so at most the clicked row ends up as "T".
                foreach (classProdForncedor Item in sProduto.ListProdForn)
                {
                    Item.forne_padrao = "F";
                }

                vw.forne_padrao = vl;
                // Persists the new flag and then redraws the grid so the changed flags show.
                ApenasUmDefalt(vw.id_clifor, vw.id_prod, vl);
                GridFornecedor.Items.Refresh();
            }
        }

        private void edtObs_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {

        }

        private void edtPrcDescAvista_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
                CalculaValorAvista();
        }

        /// <summary>
        /// An empty percentage is set to zero. Otherwise the lifted decimal arithmetic in
        /// CalculaValorAvista would leave the cash price empty.
        /// </summary>
        private void edtPrcDescAvista_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtPrcDescAvista.Value == null)
            {
                edtPrcDescAvista.Value = 0;
            }
            CalculaValorAvista();
        }

        private void btnPrcDescAvista_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit)
                edtPrcDescAvista.IsOpen = true;
        }


        /// <summary>
        /// This is the inverse of CalculaValorAvista. With sale 200 and cash price 180, the
        /// discount is (100 - 18000/200)/100 = 0.10. With no sale price set, any key shows the
        /// warning and moves focus to the sale price instead.
        /// </summary>
        private void edtVlrVendaAvista_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            #region Calcula Desconto

            decimal Const = 100; //Constante representativa do 100%

            if (edtVlrVenda.Value == 0)
            {
                System.Windows.MessageBox.Show("Antes de definir um valor de venda à vista, defina o valor padrão de venda!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtVlrVenda.Focus();
            }
            else
            {
                if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
                {
                    //(100 - ((Valor de Venda Avista * 100) / Valor de Venda)) / 100
                    edtPrcDescAvista.Value = ((Const - (((edtVlrVendaAvista.Value * Const) / edtVlrVenda.Value))) / Const);
                }
            }
            #endregion
        }

        private void edtVlrVendaAvista_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtVlrVendaAvista.Value == null)
            {
                edtVlrVendaAvista.Value = 0;
            }
        }

        /// <summary>
        /// The chosen CST code is kept in the Tag and displayed with its description. The ICMS rule
        /// is then reapplied for it.
        /// </summary>
        private void btnCST_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D")) return;

            BuscaCST lookup = new BuscaCST() { Owner = this.Owner };
            if (lookup.ShowDialog() == true)
            {
                edtCSTDesc.Tag = SharedVariables.apps.CST_ICMS;
                edtCSTDesc.Text = SharedVariables.apps.CST_ICMS + " - " + SharedVariables.apps.CST_DESC;
                AplicaRegraICMS();

            }
        }

        private void btnCalcVlrVendaAvista_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit)
                edtVlrVendaAvista.IsOpen = true;
        }

        /// <summary>
        /// The discount is a fraction of the sale price, so sale 200 with 0.05 gives a cash price
        /// of 190.
        /// </summary>
        private void CalculaValorAvista()
        {
            edtVlrVendaAvista.Value = edtVlrVenda.Value - (edtVlrVenda.Value * edtPrcDescAvista.Value);
        }

        /// <summary>
        /// The photo action button is visible only while the pointer is over the photo area.
        /// </summary>
        private void GridFoto_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            btnActionFoto.Visibility = Visibility.Visible;
        }

        private void GridFoto_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            btnActionFoto.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Funções e Métodos


        /// <summary>
        /// The row update uses the grid's selected item id, not the parameters, and returns if
        /// nothing is selected. The web version delegates everything to the service and stops
        /// there.
        /// </summary>
        private async void ApenasUmDefalt(int id_clifor, int id_prod, string Valor)
        {
            var ItemSel = GridFornecedor.SelectedItem;
            classProdForncedor Item = ItemSel as classProdForncedor;
            if (Item == null) return;

            if (SharedVariables.apps.VersaoWeb)
            {
                await wProdForn.ApenasUmDefalt(id_clifor.ToString(), id_prod.ToString(), Valor);
                return;
            }

            //Altera todos para F
            await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_fornecedor set forne_padrao ='F' where id_prod ='" + id_prod.ToString() + "'");

            // Only when the row update succeeds is the product's forn_padrao set to the supplier
            // id for "T", or to null for "F".
            if (await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_fornecedor set forne_padrao ='" + Valor + "' where id ='" + Item.id.ToString() + "'"))
            {
                if (Valor.Equals("T"))
                {
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set forn_padrao ='" + id_clifor.ToString() + "' where id_prod ='" + id_prod.ToString() + "';");
                }
                else
                {

                    await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set forn_padrao = null where id_prod ='" + id_prod.ToString() + "';");
                }
            }
        }
        
        /// <summary>
        /// Adds a supplier row locally. Nothing is saved here; the row carries id 0 until it is
        /// persisted elsewhere.
        /// </summary>
        private void btnAddFornecedor_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddForn.Tag.Equals("D")) return;
            if (Status.Text.Equals("Inativo"))
            {
                System.Windows.MessageBox.Show("Este Produto está marcado como Inativo. Não é possível atribuir um fornecedor para um produto Inativo!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            BuscaClifor lookup = new BuscaClifor() { Owner = this.Owner };
            lookup.ParametroInicial("F", "Produto", false);
            if (lookup.ShowDialog() == true)
            {

                // A supplier already linked to this product in the in-memory list is rejected with
                // a message.
                if (sProduto.ListProdForn.Where(x => x.id_prod == Id_Produto && x.id_clifor == SharedVariables.apps.id_clifor).Count() > 0)
                {
                    System.Windows.MessageBox.Show("Este Fornecedor já está cadastrado para este produto!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {

                    // Tagging the add button "D" makes later clicks return at the first check
                    // while this insert is pending.
                    imgAddForn.Tag = "D";

                    // The new row starts with zero values, the purchase unit from txtUnidCompra
                    // and default flag "F".
                    sProduto.ListProdForn.Add(new classProdForncedor(0, Id_Produto, "", SharedVariables.apps.id_clifor, SharedVariables.apps.RazaoSocial, "", "", 0, txtUnidCompra.Text, 0, 0, 0, "F", 0, "N"));
                    GridFornecedor.Items.Refresh();

                    // Selecting the new row by supplier id fires SelectionChanged, which fills the
                    // edit fields from it.
                    foreach (classProdForncedor Item in GridFornecedor.ItemsSource)
                    {
                        if (Item.id_clifor == SharedVariables.apps.id_clifor)
                        {
                            GridFornecedor.SelectedItem = Item;
                            GridFornecedor.ScrollIntoView(Item);
                            GridFornecedor.Focus();
                            break;
                        }
                    }
                    TipTilCancelar.Text = "Cancelar Ação";
                    TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

                    // Marks the supplier edit as an insert rather than an edit.
                    InsertOuEditeProdForne = "I";

                    Util.TrocaCor(edtRefForn, true);
                    Util.TrocaCor(edtLote, true);
                    Util.TrocaCor(edtCustoPadraoF, true);
                    Util.TrocaCor(btnCalcCustoPadrao, true);
                    Util.TrocaCor(edtPrazo, true);
                    Util.TrocaCor(cbxTipoPrazo, true);
                    edtRefForn.IsReadOnly = false;
                    edtLote.IsReadOnly = false;
                    edtCustoPadraoF.IsReadOnly = false;
                    edtPrazo.IsReadOnly = false;
                    cbxTipoPrazo.IsReadOnly = false;
                    // The toolbar tags set insert mode: add and edit get "D", cancel gets "CA",
                    // and OK gets "A", which also lets CalculaMargem and the CST lookup run.
                    imgAdd.Tag = "D";
                    imgEditar.Tag = "D";
                    imgCancelar.Tag = "CA";
                    imgOk.Tag = "A";
                }
            }
            else
            {
                // A cancelled lookup restores the add button's tag to "A".
                imgAddForn.Tag = "A";
            }
        }
        #endregion
    }
}
