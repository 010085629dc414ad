/*
 * Event handlers for the product registration window. They cover tax lookups, numeric-only key
 * filters, manual stock adjustment, copying a product under a new code, sale price and markup
 * arithmetic, promotion fields and label printing. Most handlers check shared window state before
 * acting: the Habilit flag, the InsertOuEdite mode ("I", "E" or empty), or an image Tag of "D"
 * that blocks a button. Lookup dialogs return their choice through static fields on
 * SharedVariables.apps, and the form reads those fields only after ShowDialog returns true.
 * Database helpers receive the connection string from SharedVariables.apps.StrConn together with
 * the current Id_Produto.
 */
using EvreVik.Relatorios;
using EvreVik.Relatorios.Etiqueta;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.Primitives;
using Xceed.Wpf.Toolkit;
using SharedList;
using SharedVariables;
using ViewModel;
using System.Diagnostics;
using System.Net.Http.Headers;
namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cad_produto.xaml
    /// </summary>
    public partial class cad_produto : Window
    {
        private void btnEqIPI_Click(object sender, RoutedEventArgs e)
        {
            // The IPI classification lookup works only while the form is editable. Otherwise the
            // click does nothing.
            if (!Habilit)
                return;

            // The lookup is filtered by the IPI CST, so a CST must be chosen first. Focus is sent
            // back to the CST box so the user can pick one.
            if (cbxCST_IPI.SelectedIndex == -1)
            {
                System.Windows.MessageBox.Show("O Antes de selecionar o enquadramento do IPI você deve selecionar o CST do IPI.", "Nortix - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxCST_IPI.Focus();
                return;
            }


            // The first two characters of the combo text are taken as the CST code. Text of two
            // characters or fewer leaves _cst empty. For example, a text of "50 - Tributada" gives
            // "50".
            string _cst = "";
            if (!cbxCST_IPI.Text.Trim().Equals("") && cbxCST_IPI.Text.Length > 2)
                _cst = cbxCST_IPI.Text.Substring(0, 2);

            // The dialog is owned by this window's own Owner, not by this window.
            BuscaEnqIPI r = new BuscaEnqIPI(_cst)
            {
                Owner = this.Owner,

            };

            // Only a confirmed selection changes the form. The chosen code and description are
            // read from SharedVariables.apps, where the lookup dialog stores them.
            bool? result = r.ShowDialog();
            if (result == true)
            {
                edtCodEnqIpi.Text = SharedVariables.apps.CodEnqIpi;
                // The edit box shows at most 50 characters plus "...". An 80-character description
                // becomes its first 50 characters followed by "...", and a 50-character one is
                // shown unchanged.
                if (SharedVariables.apps.DescEnqIPI.Length > 50)
                {
                    edtDescEnqIPI.Text = SharedVariables.apps.DescEnqIPI.Substring(0, 50) + "...";
                }
                else
                {
                    edtDescEnqIPI.Text = SharedVariables.apps.DescEnqIPI;
                }
                // The full, untruncated description is kept in txtEqIPI.
                txtEqIPI.Text = SharedVariables.apps.DescEnqIPI;
            }

        }
        /// <summary>
        /// Ao selecionar a unidade de estoque 
        /// a mesma aparece no label destinado a unidade de estoque 
        /// </summary>
        private void cbxUniUso_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item is wrapped in a one-element list so the foreach below can cast it
            // to classUnidade. An item of any other type would throw an InvalidCastException
            // there.
            List<object> _listUnid = new List<object>();
            _listUnid.Add(cbxUniUso.SelectedItem);

            foreach (classUnidade r in _listUnid)
            {
                // When the selection is cleared, SelectedItem is null and the label keeps its
                // previous unit.
                if (r != null)
                {
                    labelUnidEstoque.Text = r.sigla;

                }
            }

        }
        #region "Entradas de dados controladas KeyDown"
        /// <summary>
        /// The purchase-unit quantity accepts only digits and a decimal separator. Both the comma
        /// and the period keys are allowed, so either separator can be typed.
        /// </summary>
        private void edtEmCompra_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // OemComma and OemPeriod are the main keyboard keys, and Decimal is the numeric keypad
            // separator.
            if (e.Key == System.Windows.Input.Key.OemComma || e.Key == System.Windows.Input.Key.Decimal || e.Key == System.Windows.Input.Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;

        }
        /// <summary>
        /// Uses the same digit-and-separator filter as edtEmCompra_KeyDown, applied to the
        /// stock-unit quantity.
        /// </summary>
        private void edtEmEstoque_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.OemComma || e.Key == System.Windows.Input.Key.Decimal || e.Key == System.Windows.Input.Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }
        /// <summary>
        /// Uses the same digit-and-separator filter, applied to weight.
        /// </summary>
        private void edtPeso_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.OemComma || e.Key == System.Windows.Input.Key.Decimal || e.Key == System.Windows.Input.Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }
        /// <summary>
        /// Uses the same digit-and-separator filter, applied to height.
        /// </summary>
        private void edtAltura_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.OemComma || e.Key == System.Windows.Input.Key.Decimal || e.Key == System.Windows.Input.Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }
        /// <summary>
        /// Uses the same digit-and-separator filter, applied to width.
        /// </summary>
        private void edtLargura_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.OemComma || e.Key == System.Windows.Input.Key.Decimal || e.Key == System.Windows.Input.Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }
        /// <summary>
        /// Uses the same digit-and-separator filter, applied to length.
        /// </summary>
        private void edtCompr_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.OemComma || e.Key == System.Windows.Input.Key.Decimal || e.Key == System.Windows.Input.Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }
        #endregion
        /// <summary>
        /// Entra em tela para Fazer ajuste manual do estoque do produto atual
        /// tem controle de acesso pela permissão de tela PDG_ESTOQUE
        /// </summary>
        private async void btnEstoq_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of "D" on the button image blocks the stock adjustment.
            if (imgEstoq.Tag.Equals("D"))
                return;

            // With no permission list loaded, or no PDG_ESTOQUE entry in it, the loop has no
            // effect and the adjustment window opens.
            if (SharedList.appl.uPermissaoTelas != null)
            {
                foreach (global::ViewModel.PermissaoTelas item in SharedList.appl.uPermissaoTelas)
                {
                    // Without PDG_ESTOQUE permission, the adjustment is allowed only when the
                    // product is used neither in an order nor in an NF-e. In that case the break
                    // leaves the loop and the window opens; in every other case the return below
                    // ends the click.
                    if (item.cod_tela.Equals("PDG_ESTOQUE") && item.permissao == false)
                    {
                        if (!await adj.EstaEmUsoOrdem(SharedVariables.apps.StrConn, Id_Produto))
                        {
                            if (!await adj.EstaEmUsoNFe(SharedVariables.apps.StrConn,Id_Produto))
                            {
                                break;
                                
                            }
                        }

                        // Reached when the product is in use in an order or an NF-e and the user
                        // lacks permission, so no adjustment window is shown.
                        return;
                    }

                    // With permission granted, both usage lookups are awaited and the loop ends,
                    // so the adjustment window always opens.
                    if (item.cod_tela.Equals("PDG_ESTOQUE") && item.permissao == true)
                    {
                        var _produtoOrdem = await adj.EstaEmUsoOrdem(SharedVariables.apps.StrConn, Id_Produto);
                        var _produtoNfe = await adj.EstaEmUsoNFe(SharedVariables.apps.StrConn, Id_Produto);
                        break;
                    }
                }
            }


            // The adjustment window gets the product code, description and usage unit copied into
            // its fields before it is shown.
            AdjManualEstoque Adj_Estoque = new AdjManualEstoque()
            {
                Owner = this.Owner,

            };
            Adj_Estoque.edtCodigo.Text = edtCodigo.Text;
            Adj_Estoque.edtDesc.Text = edtDesc.Text;
            Adj_Estoque.txtUnidade.Text = UnidadeUso;

            // The dialog result does not change anything on this form.
            bool? result = Adj_Estoque.ShowDialog();
            if (result == true)
            {

            }


        }
        #region "Cacular formulas de valor de venda atravez do form"
        private void btnCalcCustoComImp_Click(object sender, RoutedEventArgs e)
        {
            // The cost drop-down opens only while the form is editable. The two handlers below
            // follow the same rule.
            if (Habilit)
                edtCustoComImp.IsOpen = true;

        }
        private void btnCalcCustoSemImp_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit)
                edtCustoSemImp.IsOpen = true;

        }
        private void btnCalcVlrVenda_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit)
                edtVlrVenda.IsOpen = true;


        }

        #region Controla Seleção CNPJ da Escala Sefator
        private void cbxEscala_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The manufacturer CNPJ field can be edited only in insert ("I") or edit ("E") mode.
            // Any other mode locks it whatever the selection.
            if (InsertOuEdite.Equals("I") || InsertOuEdite.Equals("E"))
            {
                // Both "no selection" (-1) and the first option lock the CNPJ field and reset its
                // colour.
                if (cbxEscala.SelectedIndex == -1)
                {
                    edtCnpjFab.IsReadOnly = true;
                    Util.TrocaCor(edtCnpjFab, false);
                }
                if (cbxEscala.SelectedIndex == 0)
                {
                    edtCnpjFab.IsReadOnly = true;
                    Util.TrocaCor(edtCnpjFab, false);
                }
                // Only the second option of the scale combo unlocks the CNPJ field.
                if (cbxEscala.SelectedIndex == 1)
                {
                    edtCnpjFab.IsReadOnly = false;
                    Util.TrocaCor(edtCnpjFab, true);
                }
            }
            else
            {
                edtCnpjFab.IsReadOnly = true;
                Util.TrocaCor(edtCnpjFab, false);
            }

        }


        #endregion

        private void edtCnpjFab_KeyDown(object sender, KeyEventArgs e)
        {
            // Only digits are accepted. Dots, slashes and hyphens are added by the mask in
            // edtCnpjFab_LostFocus.
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }

        /// <summary>
        /// Formata o Cnpj +do fabricante
        /// </summary>
        private void edtCnpjFab_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Habilit)
            {

                // Eleven digits are formatted with the CPF mask; any other non-empty value gets
                // the 14-digit CNPJ mask. Leading zeros are restored by the mask: "1234" becomes
                // "00.000.000/0012-34". After dots, hyphens and slashes are removed, text that is
                // not all digits, or a number beyond UInt64, is left as typed.
                ulong cnpjNum;
                if (edtCnpjFab.Text.Replace(".", "").Replace("-", "").Replace("/", "").Length == 11)
                {
                    if (ulong.TryParse(edtCnpjFab.Text.Replace(".", "").Replace("-", "").Replace("/", ""), out cnpjNum))
                        edtCnpjFab.Text = cnpjNum.ToString(@"000\.000\.000\-00");
                }
                else
                {
                    if (!edtCnpjFab.Text.Trim().Equals("") && ulong.TryParse(edtCnpjFab.Text.Replace(".", "").Replace("-", "").Replace("/", ""), out cnpjNum))
                    {
                        edtCnpjFab.Text = cnpjNum.ToString(@"00\.000\.000\/0000\-00");
                    }
                }
            }
        }

        #endregion
        #region Botões de Ação
        /// <summary>
        /// Ação dos botões de ação do cadastro de produto.
        /// Cria uma copia do produto sem preços e com estoque zerado
        /// </summary>
        private void btnCopiar_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of "D" on the copy image blocks copying.
            if (imgCopiar.Tag.Equals("D"))
                return;

            // Switches back to the first tab so the copied main data is visible.
            myTab.SelectedIndex = 0;

            // This async method is not awaited. In the sequential-code branch, the new code
            // appears only after the database call returns, while the lines below run straight
            // away.
            CriaNovoCodigoProduto();

            Habilit = true;
            // Putting the form into insert mode means that saving creates a new product instead of
            // updating the one that was copied.
            InsertOuEdite = "I";
            Habilitado(true);

            // The two description boxes get a distinct background so the copied text stands out.
            Color _fundo = Color.FromArgb(255, 255, 215, 255);
            edtDesc.Background = new SolidColorBrush(_fundo);
            edtDescRed.Background = new SolidColorBrush(_fundo);

            edtDesc.Text = edtDesc.Text + " - (COPIA DE ITEM)";
            edtDescRed.Text = edtDescRed.Text + " - (COPIA DE ITEM)";
            // The copy starts with cost and sale prices set to zero (new decimal() is 0) and with
            // zero purchase and stock quantities.
            edtCustoComImp.Value = new decimal();
            edtCustoSemImp.Value = new decimal();
            edtVlrVenda.Value = new decimal();
            edtEmCompra.Text = "0";
            edtEmEstoque.Text = "0";

            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
            // The add button image is set to "D" and the cancel image to "CA". This matches the
            // cancel tooltip set just above.
            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";
        }
        /// <summary>
        /// Função executada para gerar um novo código para o produto baseado no onde está configurado no grupo do produto.
        /// </summary>
        private async void CriaNovoCodigoProduto()
        {
            List<object> Lista1 = new List<object>();

            // A code can be built only from a product group, because the group holds the mask, the
            // sequence counter and the length.
            if (cbxGrupoProd.SelectedItem == null)
            {
                System.Windows.MessageBox.Show("Não é possível duplicar um código que não tem um grupo definido!", "Nortix - Info",
                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxGrupoProd.IsDropDownOpen = true;
                return;
            }
            Lista1.Add(cbxGrupoProd.SelectedItem);
            // The single selected group is cast to classGrupoProd. cod_pai takes the group's
            // parent so the copy stays under the same parent.
            foreach (classGrupoProd r in Lista1)
            {
                cod_pai = r.grupo_pai;
                // When UsarCodigoSequecial is false, the code is the group mask plus zero padding
                // plus the group's next sequence number. IncSequanecia keeps that next number.
                if (!UsarCodigoSequecial)
                {
                    IncSequanecia = r.num_sequencial + 1;

                    edtCodigo.Text = r.mascara;
                    // Zeros are appended until the mask length plus the digits of the number reach
                    // autonum_qtd. For example, mask "10", num_sequencial 41 and autonum_qtd 6
                    // give "10", then "100", then "1000", then "100042". A mask already at the
                    // full length gets no padding.
                    for (int i = 0; edtCodigo.Text.Length + IncSequanecia.ToString().Length < r.autonum_qtd; i++)
                    {
                        edtCodigo.Text = edtCodigo.Text + "0";
                    }
                    edtCodigo.Text = edtCodigo.Text + (r.num_sequencial + 1).ToString();

                }
                else
                {
                    // Sequential mode takes the next value from the database and adds 1. The
                    // result does not depend on the group mask.
                    int NovoCodigo = await sProduto.ProximoValorCodigoProd(SharedVariables.apps.StrConn);
                    edtCodigo.Text = (NovoCodigo + 1).ToString();

                    // The number is padded on the left with zeros up to autonum_qtd. For example,
                    // 57 becomes 58 and, with autonum_qtd 5, "00058". A longer number is left as
                    // it is.
                    for (int i = 0; edtCodigo.Text.Length < r.autonum_qtd; i++)
                    {
                        edtCodigo.Text = "0" + edtCodigo.Text;
                    }
                }


            }
        }

        private void GridFornecedor_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Forwards the wheel event to the shared mouse helper together with the supplier grid.
            global::ViewModel.mouse.PreviewMouseWheel(GridFornecedor, e);
        }

        private void EdtMarkap_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaMargem();

        }

        private void EdtMarkap_KeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Enter runs the margin calculation without leaving the field, the same as
            // losing focus.
            if (e.Key == Key.Return)
                CalculaMargem();
        }

        private void BtnCalcMarkap_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit)
                edtMarkap.IsOpen = true;
        }

        private void btnCalcMarDesc_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit)
            {
                // Each click toggles the discount drop-down open or closed. The new sale price
                // button below toggles the same way.
                if (edtMarDesc.IsOpen)
                    edtMarDesc.IsOpen = false;
                else
                    edtMarDesc.IsOpen = true;
            }
        }

        private void btnCalcNovoVlrVenda_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit)
            {
                if (edtNovoVlrVenda.IsOpen)
                    edtNovoVlrVenda.IsOpen = false;
                else
                    edtNovoVlrVenda.IsOpen = true;
            }

        }
        #endregion
        #region Manipulação de eventos nos camposd do valor de Venda
        private void edtVlrVenda_KeyDown(object sender, KeyEventArgs e)
        {
            int CentMultiplica = 100;

            // A read-only sale price never recalculates the markup.
            if (edtVlrVenda.IsReadOnly)
                return;

            // On Enter, the markup is worked out backwards from the sale price. It uses cost with
            // tax when MargemVendaTipo is "CI" and cost without tax when it is "SI"; any other
            // value does nothing.
            if (e.Key == Key.Return)
            {
                if (MargemVendaTipo.Equals("CI"))
                {
                    if (edtCustoComImp.Value == 0) return;
                    // The formula reduces to price / cost - 1. For example, price 150 and cost 100
                    // give ((15000 / 100) - 100) / 100 = 0.5. A zero cost returns before this
                    // line, which avoids dividing by zero.
                    edtMarkap.Value = (((edtVlrVenda.Value * CentMultiplica) / edtCustoComImp.Value) - CentMultiplica) / CentMultiplica;
                }
                else
                if (MargemVendaTipo.Equals("SI"))
                {
                    // Same calculation as the "CI" branch, but based on cost without tax. A zero
                    // cost again returns early.
                    if (edtCustoSemImp.Value == 0) return;
                    edtMarkap.Value = (((edtVlrVenda.Value * CentMultiplica) / edtCustoSemImp.Value) - CentMultiplica) / CentMultiplica;
                }
            }

        }
        private void edtVlrVenda_KeyUp(object sender, KeyEventArgs e)
        {
            if (edtVlrVenda.IsReadOnly)
                return;

            // The cash price is recalculated on every key release, so it follows the sale price as
            // it is typed.
            CalculaValorAvista();
        }
        #endregion
        #region "Eventos Multimindo Componentes"
        private void cbxTipoProd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classClassificacaoProd lnkClassificacao = cbxTipoProd.SelectedItem as classClassificacaoProd;

            // A cleared or non-classification selection leaves the visibility and stock settings
            // unchanged.
            if (lnkClassificacao == null)
                return;

            //Se for classificado como serviço a descrição reduzida não fica disponível e o estoque não é controlado
            if (lnkClassificacao.id == 7)
            {
                txtDescRedu.Visibility = Visibility.Collapsed;
                edtDescRed.Visibility = Visibility.Collapsed;
                btnBuscaServ.Visibility = Visibility.Visible;
                ckContrEstoque.IsChecked = false;
                ckContrEstoque.IsEnabled = false;

            }
            else
            {
                txtDescRedu.Visibility = Visibility.Visible;
                edtDescRed.Visibility = Visibility.Visible;
                btnBuscaServ.Visibility = Visibility.Collapsed;
                // Leaving the service classification clears any linked service id. Stock control
                // becomes available again only while the form is editable.
                id_serv = 0;
                if (Habilit)
                    ckContrEstoque.IsEnabled = true;
            }

        }
        private void btnBuscaServ_Click(object sender, RoutedEventArgs e)
        {
            BuscaServico();
        }
        /// <summary>
        /// Ao marcar o produto como estrutura o controle de estoque
        /// fica disponível para alteração.
        /// </summary>
        private void ckEstrutura_Checked(object sender, RoutedEventArgs e)
        {
            if (Habilit)
                ckContrEstoque.IsEnabled = true;
        }
        #endregion
        #region Imprimir Etiqueta
        private void btnQRCode_Click(object sender, RoutedEventArgs e)
        {
            // Printing stops here when Windows reports no installed printer.
            if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                System.Windows.MessageBox.Show("Você não tem nenhum drive de impressora instalada!", "Nortix - Info",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                //Imprime etiqueta com ou sem valor de venda conforme a escolha do usuário

                string valor_etiqueta = "";
                // Answering No leaves valor_etiqueta empty, so the label is printed without a
                // price.
                MessageBoxResult dr = System.Windows.MessageBox.Show($"Imprimir etiqueta com valor de venda?", "Nortix - Info",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (dr)
                {
                    case MessageBoxResult.Yes:
                        //Imprime valor a vista com valor da promoção se o for
                        if (chkEmPromocao.IsChecked == true)
                        {
                            //Controla periodo da promoção
                            DateTime _dtAtual = DateTime.Now.Date;
                            // A missing promotion date leaves the label at the regular price. The
                            // range is inclusive on both ends and compared by date only.
                            int _dtMenor = cbxDtInicial.SelectedDate.HasValue ? DateTime.Compare(_dtAtual, cbxDtInicial.SelectedDate.Value) : -1;
                            int _dtMaior = cbxDatafinal.SelectedDate.HasValue ? DateTime.Compare(_dtAtual, cbxDatafinal.SelectedDate.Value) : 1;
                            // The promotional "De ... Por ..." text is used only when today falls
                            // inside the promotion dates. Outside that range the regular price is
                            // printed. The {0:C2} format uses the current culture's currency.
                            if (_dtMenor >= 0 && _dtMaior <= 0)
                            {
                                // When no promotional price was entered, the regular price is
                                // printed even inside the promotion period.
                                if (edtNovoVlrVenda.Value != null)
                                    valor_etiqueta = "De " + string.Format("{0:C2}", Convert.ToDecimal(edtVlrVenda.Value)) +
                                    " Por " + string.Format("{0:C2}", Convert.ToDecimal(edtNovoVlrVenda.Value));
                                else
                                    if (edtVlrVenda.Value != null)
                                    valor_etiqueta = string.Format("{0:C2}", Convert.ToDecimal(edtVlrVenda.Value));
                            }
                            else
                            {
                                if (edtVlrVenda.Value != null)
                                    valor_etiqueta = string.Format("{0:C2}", Convert.ToDecimal(edtVlrVenda.Value));
                            }

                        }
                        else
                        {
                            if (edtVlrVenda.Value != null)
                                valor_etiqueta = string.Format("{0:C2}", Convert.ToDecimal(edtVlrVenda.Value));
                        }
                        break;
                    case MessageBoxResult.No:
                        break;

                }


                //Chama tela de impressão da etiqueta
                mainEtiquetaProd_100x50 rel = new mainEtiquetaProd_100x50(edtCodigo.Text.Trim(), edtDescRed.Text.Trim(), valor_etiqueta)
                {
                    Owner = this.Owner,

                };

                // The label window gets the trimmed code, short description and price text. Its
                // result is not used.
                bool? result = rel.ShowDialog();
                if (result == true)
                {

                }

            }





        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from launching the help video is swallowed, so a missing browser does
            // not affect the form.
            try
            {
                System.Diagnostics.Process.Start("https://youtu.be/tToYwWXmjhY");
            }
            catch (Exception)
            {
            }
        }
        private void edtCEAN_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter is consumed in the preview phase, so the EAN box and the window never receive
            // it.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }
        private void edtCEAN_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click selects the whole EAN so the next entry replaces it.
            edtCEAN.SelectAll();
            edtCEAN.Focus();
        }
        /// <summary>
        /// Evento executado quando o campo de custo let o foco
        /// se o campo tiver sem informação ele coloc 0 (zero) como valor padrão
        /// </summary>
        private void edtCustoComImp_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied cost box is reset to zero, so later price and markup arithmetic does not
            // receive a null.
            if (edtCustoComImp.Value == null)
                edtCustoComImp.Value = new decimal();

        }
        /// <summary>
        /// Evento executado quando o campo de custo let o foco
        /// se o campo tiver sem informação ele coloc 0 (zero) como valor padrão
        /// </summary>
        private void edtCustoSemImp_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtCustoSemImp.Value == null)
                edtCustoSemImp.Value = new decimal();
        }

        private void edtMarDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtMarDesc.Value == null)
                edtMarDesc.Value = new decimal();
            // The discount is a fraction of the sale price. For example, price 200 with discount
            // 0.1 gives 200 - 20 = 180. If the sale price is null, the new price also becomes
            // null.
            edtNovoVlrVenda.Value = edtVlrVenda.Value - (edtVlrVenda.Value * edtMarDesc.Value);
        }
        private void edtNovoVlrVenda_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied promotional price is stored as zero. Because of this, the label code sees
            // a value rather than null.
            if (edtNovoVlrVenda.Value == null)
                edtNovoVlrVenda.Value = new decimal();
        }
        /// <summary>
        /// Evento executado quando o campo de VlrVenda let o foco
        /// se o campo tiver sem informação ele coloc 0 (zero) como valor padrão
        /// </summary>
        private void edtVlrVenda_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied sale price is stored as zero.
            if (edtVlrVenda.Value == null)
                edtVlrVenda.Value = new decimal();

        }

        private void edtMarDesc_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter moves from the discount field to the new price field.
            if (e.Key == Key.Return)
                edtNovoVlrVenda.Focus();
        }
        #endregion
        #region Manipula layout em tela Promoção
        private void chkEmPromocao_Checked(object sender, RoutedEventArgs e)
        {
            // The promotion fields are unlocked only when the form is in insert or edit mode.
            // Checking the box while only viewing changes nothing here.
            if (!InsertOuEdite.Equals(""))
            {
                Util.TrocaCor(cbxDtInicial, true);
                Util.TrocaCor(cbxDatafinal, true);
                Util.TrocaCor(edtMarDesc, true);
                Util.TrocaCor(edtNovoVlrVenda, true);
                Util.TrocaCor(btnCalcMarDesc, true);
                Util.TrocaCor(btnCalcNovoVlrVenda, true);

                cbxDtInicial.IsEnabled = true;
                cbxDatafinal.IsEnabled = true;
                edtMarDesc.IsReadOnly = false;
                edtNovoVlrVenda.IsReadOnly = false;

                txtPromocao.FontWeight = FontWeights.Bold;
            }
        }

        private void edtAliqIPI_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The IPI rate is display-only here. A click only tells the user that the rate is
            // changed in the NCM register.
            System.Windows.MessageBox.Show("O Valor do IPI é alterado no cadastro de NCM. Se você precisa Alterar esse valor Abra o cadastro de NCM para fazer a alteração!", "Nortix - Info",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void chkEmPromocao_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking always locks and recolours the promotion fields, whatever the form mode.
            // The dates and values already entered are kept.
            Util.TrocaCor(cbxDtInicial, false);
            Util.TrocaCor(cbxDatafinal, false);
            Util.TrocaCor(edtMarDesc, false);
            Util.TrocaCor(edtNovoVlrVenda, false);
            Util.TrocaCor(btnCalcMarDesc, false);
            Util.TrocaCor(btnCalcNovoVlrVenda, false);

            cbxDtInicial.IsEnabled = false;
            cbxDatafinal.IsEnabled = false;
            edtMarDesc.IsReadOnly = true;
            edtNovoVlrVenda.IsReadOnly = true;
            txtPromocao.FontWeight = FontWeights.Normal;
        }



        #endregion
    }
}
