/*
 * Routes every key press in the PDV window through one PreviewKeyDown handler, which picks an
 * action from whichever overlay is visible (permission grid, Pix grid, register status and opening
 * grids, preferential-products panel, side menu, TelaCobanca) and which input has focus. Branches
 * are tested top to bottom and each one that acts returns, so their order sets priority. Most
 * handled shortcuts call window methods and set e.Handled = true; keys that match no branch reach
 * the focused control. The handler reads and writes state shared with the rest of the window:
 * TipoOperacao, RecebendoCrediario, pdv_modo, id_nfe, and the SharedVariables.apps fields that the
 * CPF dialog fills. TrataTelcaESC closes one layer per Escape press, AddClientOuCPFnaNota wraps
 * the customer/CPF dialog, and NovaNFCe returns the window to sale mode.
 */
using BarcodeLib;
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using EvreVik.Custom_Dialog;
using EvreVik.Properties;
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Npgsql;
using NpgsqlTypes;
using Selects;
using SharedVariables;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Printing;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Path = System.IO.Path;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Interaction logic for PDV.xaml
    /// </summary>
    public partial class PDV : Window
    {
        /// <summary>
        /// Handles the tunnelling PreviewKeyDown, so it sees the key before the focused text box or
        /// grid does. Setting e.Handled = true keeps the key from that control, and leaving it
        /// false lets the key through. A plain-letter branch never checks modifiers, so each Ctrl
        /// or Shift variant must come before the plain letter. Otherwise Shift+S would be taken by
        /// the plain S branch and run FecharSair. The method is async void because the Down and B
        /// branches await CalcTotalItem and InsertPodutoNFE.
        /// </summary>
        private async void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // While GridAutoPermi is shown, every key passes through untouched, Escape included,
            // and no other branch in this handler runs.
            if (GridAutoPermi.IsVisible)
            {
                e.Handled = false;
                return;
            }

            // Escape is checked before any overlay branch. TrataTelcaESC returns true on every
            // path, so Escape is always consumed here.
            if (e.Key == Key.Escape) //Ok
            {
                e.Handled = TrataTelcaESC();
                return;
            }

            // Fecha a Tela de Pix
            if (GridPix.IsVisible)
            {
                // Enter, Return or O close the Pix grid and release its image. Other keys fall
                // through to the later branches.
                if ((e.Key == Key.Enter || e.Key == Key.Return) ||
                    e.Key == Key.O)
                {
                    e.Handled = true;
                    GridPix.Visibility = Visibility.Collapsed;
                    imgPIX.Source = null;
                    return;
                }
            }

            if (gridStatusCaixa.IsVisible)
            {
                // Enter only acts when the status text, upper-cased so case does not matter, asks
                // about opening a new register. Otherwise the key falls to the guard below, which
                // stops the handler while gridStatusCaixa is visible.
                if (txtAberturaCaixa.Text.ToUpper().Contains("ABRIR UM NOVO CAIXA?"))
                {
                    if (e.Key == Key.Enter || e.Key == Key.Return)
                    {
                        e.Handled = true;
                        TelaSolicitaAbrirCaixa();
                        return;
                    }
                }
            }

            if (GridAberturaCaixa.IsVisible)
            {
                // Tab always jumps to the amount field with its text selected, instead of normal
                // focus traversal, so a new value replaces the old one.
                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                    edtVlrCaixa.SelectAll();
                    edtVlrCaixa.Focus();
                    return;
                }
                // The same grid serves the withdrawal flow, found by a case-sensitive "sangria" in
                // txtAberFecha, and the closing flow, found by imgArtFecha.Tag "F". The letter
                // shortcuts are ignored while edtObsCaixa has keyboard focus, so typing a note
                // does not trigger them.
                if (txtAberFecha.Text.Contains("sangria"))
                {
                    // C works in two steps: the first press selects cheque, and a second press
                    // while cheque is already checked cancels the dialog.
                    if (e.Key == Key.C && !edtObsCaixa.IsKeyboardFocused)
                    {
                        e.Handled = true;
                        if (rdCheque.IsChecked == true) CancelaAberturaFechamento();
                        else rdCheque.IsChecked = true;
                    }

                    if (e.Key == Key.D && !edtObsCaixa.IsKeyboardFocused)
                    {
                        e.Handled = true;
                        rdDinheiro.IsChecked = true;
                    }


                    if (e.Key == Key.O && !edtObsCaixa.IsKeyboardFocused)
                    {
                        e.Handled = true;
                        OKAberturaOuFechamento();
                    }

                    // In withdrawal mode every key stops here. Unmatched keys keep Handled false,
                    // so they still reach the focused field.
                    return;
                }
                else if (imgArtFecha.Tag.Equals("F"))
                {
                    // In closing mode only O (confirm) and C (cancel) act, under the same rule
                    // about the observation box.
                    if (e.Key == Key.O && !edtObsCaixa.IsKeyboardFocused)
                    {
                        e.Handled = true;
                        OKAberturaOuFechamento();
                    }
                    if (e.Key == Key.C && !edtObsCaixa.IsKeyboardFocused)
                    {
                        e.Handled = true;
                        CancelaAberturaFechamento();
                    }
                    return;
                }
            }

            //Não Realiza as Ações se estiver na tela de abertura ou Fechamento
            if (gridDefNomeCaixa.IsVisible || GridLogin.IsVisible || gridStatusCaixa.IsVisible || GridAberturaCaixa.IsVisible)
                return;

            // With no input field focused and TelaCobanca hidden, a digit from the top row or the
            // numpad moves focus to edtBarra. Handled stays false, so the press itself is not
            // swallowed.
            if (!TelaCobanca.IsVisible && !edtBarra.IsKeyboardFocused && !edtQtd.IsKeyboardFocused && !edtDescProd.IsKeyboardFocused && !edtValor.IsKeyboardFocused)
            {
                if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                {
                    e.Handled = false;
                    edtBarra.Focus();
                    return;
                }
                if (e.Key >= Key.D0 && e.Key <= Key.D9)
                {
                    e.Handled = false;
                    edtBarra.Focus();
                    return;
                }
            }

            //Desce o Item Selecionado, Conta Com porduto preferencial
            if (e.Key == Key.Down)
            {
                // Down while none of edtBarra, edtQtd or edtDescProd is focused moves the product
                // selection down.
                if (!TelaCobanca.IsVisible && !gridProdPref.IsVisible && GridMenuLateral.Width == 0 && !edtBarra.IsFocused && !edtQtd.IsFocused && !edtDescProd.IsFocused)
                {
                    // This repeats part of the outer test, so once the outer test passes this
                    // branch always runs.
                    if (!TelaCobanca.IsVisible && GridMenuLateral.Width == 0)
                    {
                        e.Handled = false;
                        if (GridProduto.Items.Count > 0)
                        {
                            if (GridProduto.SelectedIndex < GridProduto.Items.Count)
                                GridProduto.SelectedIndex += 1;
                        }
                        return;
                    }
                }
                // Reached with TelaCobanca hidden and the side menu closed only when one of those
                // fields has focus. There, Down works as a confirm: it recalculates the current
                // item if the grid has rows, then inserts the product.
                if (!TelaCobanca.IsVisible && GridMenuLateral.Width == 0 && !gridProdPref.IsVisible)
                {
                    if (GridProduto.Items.Count > 0)
                        await CalcTotalItem();

                    await InsertPodutoNFE();
                    return;
                }

                // On the TelaCobanca screen, Down walks the payment list instead of the product
                // list.
                if (TelaCobanca.IsVisible && GridMenuLateral.Width == 0 && !gridProdPref.IsVisible)
                {
                    e.Handled = false;
                    if (GridPagamentos.Items.Count > 0)
                    {
                        if (GridPagamentos.SelectedIndex < GridPagamentos.Items.Count)
                            GridPagamentos.SelectedIndex += 1;
                    }
                    return;
                }

                // GridMenuLateral.Width greater than 0 is used as the "side menu open" flag.
                // Selection stops at the last item and does not wrap, and focus is moved into the
                // list.
                if (GridMenuLateral.Width > 0 && !gridProdPref.IsVisible)
                {
                    e.Handled = true;
                    if (ListViewMenu.SelectedIndex < ListViewMenu.Items.Count - 1)
                        ListViewMenu.SelectedIndex += 1;

                    ListViewMenu.Focus();
                    return;
                }
            }

            //Sobe o item Selecionado
            if (e.Key == Key.Up && !gridProdPref.IsVisible)
            {
                // The whole Up block is skipped while gridProdPref is visible, so the arrows reach
                // the preferential-panel branch below.
                if (!TelaCobanca.IsVisible && GridMenuLateral.Width == 0)
                {
                    e.Handled = false;
                    if (GridProduto.Items.Count > 0)
                    {
                        // On the first product row, Up returns to scanning by focusing edtBarra
                        // with its text selected. With an empty grid nothing happens.
                        if (GridProduto.SelectedIndex > 0)
                            GridProduto.SelectedIndex -= 1;
                        else
                        {
                            edtBarra.SelectAll();
                            edtBarra.Focus();
                        }
                    }
                    return;
                }

                if (TelaCobanca.IsVisible && GridMenuLateral.Width == 0)
                {
                    e.Handled = false;
                    if (GridPagamentos.Items.Count > 0)
                    {
                        if (GridPagamentos.SelectedIndex > 0)
                            GridPagamentos.SelectedIndex -= 1;
                    }
                    return;
                }

                // Up in the side menu stops at index 0.
                if (GridMenuLateral.Width > 0)
                {
                    e.Handled = true;
                    if (ListViewMenu.SelectedIndex > 0)
                        ListViewMenu.SelectedIndex -= 1;

                    ListViewMenu.Focus();
                    return;
                }
            }

            //Sempre que Pressionar as Teclas B ou CTRL + B, Busca os Produtos Preferenciais
            if (e.Key == Key.B && !TelaCobanca.IsVisible && GridMenuLateral.Width == 0 && !edtDescProd.IsFocused)
            {
                // B toggles the preferential panel. Closing it also awaits InsertPodutoNFE.
                // Opening loads group 0, selects the first entry if there is one, and focuses the
                // list so the arrows work at once.
                e.Handled = true;
                if (gridProdPref.IsVisible)
                {
                    gridProdPref.Visibility = Visibility.Collapsed;
                    await InsertPodutoNFE();
                    return;
                }
                else
                {
                    //Busca os Grupos de Produtos Preferenciais
                    BuscaProdutosPreferenciais(0);
                    gridProdPref.Visibility = Visibility.Visible;
                    if (myListaPreferencial.Items.Count > 0)
                        myListaPreferencial.SelectedIndex = 0;
                   
                    myListaPreferencial.Focus();
                    return;
                }
            }

            // Inside the preferential panel, Shift with an arrow or Enter drives the group list,
            // while plain Tab, Enter and arrows drive the product list.
            if (gridProdPref.IsVisible)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && (e.Key == Key.Up ||
                                                                 e.Key == Key.Left ||
                                                                 e.Key == Key.Right ||
                                                                 e.Key == Key.Down ||
                                                                 e.Key == Key.Enter ||
                                                                 e.Key == Key.Return))
                {
                    e.Handled = true;
                    // Count is the last group index. Up or Right moves forward and wraps from the
                    // end to 0, and Down or Left moves back and wraps from 0 to the end. With 4
                    // groups (Count 3), Right at index 3 gives 0 and Left at index 0 gives 3.
                    var Count = myListaGrupos.Items.Count - 1;
                    //Operação inversa dos produtos, agora o shift vai para a esquerda na lista do grupo
                    if ((e.Key == Key.Up || e.Key == Key.Right))
                    {
                        if (myListaGrupos.SelectedIndex < Count)
                            myListaGrupos.SelectedIndex += 1;
                        else if (myListaGrupos.SelectedIndex == Count)
                            myListaGrupos.SelectedIndex = 0;
                    }
                    if ((e.Key == Key.Down || e.Key == Key.Left))
                    {
                        if (myListaGrupos.SelectedIndex > 0)
                            myListaGrupos.SelectedIndex -= 1;
                        else if (myListaGrupos.SelectedIndex == 0)
                            myListaGrupos.SelectedIndex = Count;
                    }


                    // ScrollIntoView plus UpdateLayout makes the list create the selected row's
                    // container before ContainerFromIndex is called. A virtualized list may not
                    // have one yet, hence the null-conditional Focus.
                    if (myListaGrupos.SelectedIndex > -1)
                    {
                        myListaGrupos.Focus();
                        myListaGrupos.ScrollIntoView(myListaGrupos.SelectedItem);
                        myListaGrupos.UpdateLayout();
                        var lvi = (ListBoxItem)myListaGrupos.ItemContainerGenerator.ContainerFromIndex(myListaGrupos.SelectedIndex);
                        lvi?.Focus();
                    }
                    else if (myListaGrupos.SelectedIndex == -1) myListaGrupos.SelectedIndex = 0;


                    // Shift+Enter reloads the product list for the selected group's id_grupo. It
                    // stops quietly if nothing of type ListGrupoComImagem is selected.
                    if (e.Key == Key.Enter || e.Key == Key.Return)
                    {
                        var item = myListaGrupos.SelectedItem as ListGrupoComImagem;
                        if (item == null) return;
                        BuscaProdutosPreferenciais(item.id_grupo);
                    }
                    return;
                }

                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                    var Count = myListaPreferencial.Items.Count - 1;
                    // The compound assignment sets the selection and keeps the new value in Inc,
                    // and moving past the last item restarts at 0. With 5 items (Count 4) at index
                    // 4, Inc becomes 5, which is greater than 4, so the selection returns to 0.
                    var Inc = myListaPreferencial.SelectedIndex += 1;

                    if (Inc > Count) myListaPreferencial.SelectedIndex = 0;
                    else myListaPreferencial.SelectedIndex = Inc;
                    return;
                }

                if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    // Enter on a preferential product looks it up by id_prod. With no selection
                    // the method returns with Handled left false.
                    var item = myListaPreferencial.SelectedItem as global::ViewModel.PdvProdPreferencial;
                    if (item is null) return;
                    e.Handled = true;
                    BuscaProdutoPreferencial(item.id_prod);
                    return;
                }

                if (e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Down)
                {
                    // The first arrow press moves keyboard focus onto the selected item's
                    // container. Handled is not set, so the ListBox also handles the arrow with
                    // its own navigation.
                    if (!myListaPreferencial.IsFocused && myListaPreferencial.SelectedIndex > -1)
                    {
                        myListaPreferencial.Focus();
                        myListaPreferencial.ScrollIntoView(myListaPreferencial.SelectedItem);
                        var lvi = (ListBoxItem)myListaPreferencial.ItemContainerGenerator.ContainerFromIndex(myListaPreferencial.SelectedIndex);
                        lvi.Focus();
                    }
                    else if (myListaPreferencial.SelectedIndex == -1) myListaPreferencial.SelectedIndex = 0;

                    return;
                }
            }

            // Enter in the side menu runs the entry at the selected index. This chain must stay in
            // the same order as the items of ListViewMenu, or Enter will start the wrong action.
            if (GridMenuLateral.Width > 0 && (e.Key == Key.Enter || e.Key == Key.Return)) //Ok
            {
                e.Handled = true;
                // Index 9 has no separate method, so the TEF item's MouseUp handler is called
                // directly with ItemTEF as sender and null event arguments.
                if (ListViewMenu.SelectedIndex == 0) AbreAsPendencias();
                else if (ListViewMenu.SelectedIndex == 1) BuscaOrcamentos();
                else if (ListViewMenu.SelectedIndex == 2) AbrirXML();
                else if (ListViewMenu.SelectedIndex == 3) SangriaDeCaixa();
                else if (ListViewMenu.SelectedIndex == 4) AporteNoCaixa();
                else if (ListViewMenu.SelectedIndex == 5) AberturaOuFechamentoCaixa();
                else if (ListViewMenu.SelectedIndex == 6) CadNovoCliente();
                else if (ListViewMenu.SelectedIndex == 7) BuscaNotaJaEmitidas();
                else if (ListViewMenu.SelectedIndex == 8) ConsultaPreco();
                else if (ListViewMenu.SelectedIndex == 9) ItemTEF_MouseUp(ItemTEF, null);
                else if (ListViewMenu.SelectedIndex == 10) AjudaSistema();
                return;
            }


            // Ctrl+B, and plain B further down, send the cursor back to edtBarra with the text
            // selected. They are reached only when the panel toggle above did not take B, for
            // example while edtDescProd has focus.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.B && !TelaCobanca.IsVisible) //OK
            {
                e.Handled = true;
                edtBarra.SelectAll();
                edtBarra.Focus();
                return;
            }

            if (e.Key == Key.B && !TelaCobanca.IsVisible && !edtEmail.IsFocused)
            {
                e.Handled = true;
                edtBarra.SelectAll();
                edtBarra.Focus();
                return;
            }

            // Needs an open note (id_nfe > 0). Outside TelaCobanca, or when edtCpf already has
            // focus, it opens the customer dialog. On TelaCobanca the first press only focuses
            // edtCpf, so a second press is needed to open the dialog.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && id_nfe > 0 && e.Key == Key.C)
            {
                e.Handled = true;
                if (edtCpf.IsFocused || !TelaCobanca.IsVisible)
                {
                    // ValorCashBack is cleared before the dialog opens, so a value left from an
                    // earlier sale cannot start UsarCashBack. On OK the dialog leaves
                    // DestinatarioCNPJ and ValorCashBack in SharedVariables.apps.
                    SharedVariables.apps.ValorCashBack = 0;
                    DialogInfoNameCPF window = new DialogInfoNameCPF();
                    window.Owner = this.Owner;
                    window.PassaId(id_nfe);
                    if (window.ShowDialog() == true)
                    {
                        edtCpf.Text = SharedVariables.apps.DestinatarioCNPJ;
                        if (this.habilit_cashback && SharedVariables.apps.ValorCashBack > 0)
                        {
                            UsarCashBack();
                        }
                    }
                }
                else
                {
                    edtCpf.SelectAll();
                    edtCpf.Focus();
                }
                return;
            }

            // The plain C variant carries the same logic through AddClientOuCPFnaNota and is
            // ignored while edtEmail has focus.
            if (e.Key == Key.C && id_nfe > 0 && !edtEmail.IsFocused) //Ok
            {
                e.Handled = true;
                if (edtCpf.IsFocused || !TelaCobanca.IsVisible)
                {
                    AddClientOuCPFnaNota();
                }
                else
                {
                    edtCpf.SelectAll();
                    edtCpf.Focus();
                }
                return;
            }

            // Discount: "P" is passed on the product screen, where the cursor then goes to
            // edtDescProd, and "T" is passed on TelaCobanca.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.D) //Ok
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                if (!TelaCobanca.IsVisible)
                {
                    VerificaSePodeDarDesconto("P");
                    edtDescProd.SelectAll();
                    edtDescProd.Focus();
                }
                else
                {
                    Atalhos.Visibility = Visibility.Collapsed;
                    VerificaSePodeDarDesconto("T");
                }
                return;
            }


            if (e.Key == Key.D && !edtEmail.IsFocused) //Ok
            {
                e.Handled = true;
                if (!TelaCobanca.IsVisible)
                {
                    VerificaSePodeDarDesconto("P");
                    edtDescProd.SelectAll();
                    edtDescProd.Focus();
                }
                else
                {
                    Atalhos.Visibility = Visibility.Collapsed;
                    VerificaSePodeDarDesconto("T");
                }
                return;
            }


            // The E shortcuts exist only on TelaCobanca. Once edtEmail has focus, the letter
            // branches below that test !edtEmail.IsFocused let letters be typed into the address.
            if (TelaCobanca.IsVisible)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.E) //Ok
                {
                    e.Handled = true;
                    Atalhos.Visibility = Visibility.Collapsed;
                    edtEmail.SelectAll();
                    edtEmail.Focus();
                    return;
                }

                if (e.Key == Key.E && !edtEmail.IsFocused && !GridAutoPermi.IsVisible) //Ok
                {
                    e.Handled = true;
                    Atalhos.Visibility = Visibility.Collapsed;
                    edtEmail.SelectAll();
                    edtEmail.Focus();
                    return;
                }
            }


            // Shift+F must come before the pdv_modo branches, which test plain F without checking
            // modifiers.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && e.Key == Key.F)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                AberturaOuFechamentoCaixa();
                return;
            }

            // F1 to F12 each pass their own key name as a string to EscolheMedotoPagamento. They
            // have no focus guard, so they work while any field is being typed in.
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F1");
                return;
            }
            if (e.Key == Key.F2)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F2");
                return;
            }
            if (e.Key == Key.F3)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F3");
                return;
            }
            if (e.Key == Key.F4)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F4");
                return;
            }
            if (e.Key == Key.F5)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F5");
                return;
            }
            if (e.Key == Key.F6)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F6");
                return;
            }
            if (e.Key == Key.F7)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F7");
                return;
            }
            if (e.Key == Key.F8)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F8");
                return;
            }
            if (e.Key == Key.F9)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F9");
                return;
            }
            if (e.Key == Key.F10)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F10");
                return;
            }
            if (e.Key == Key.F11)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F11");
                return;
            }
            if (e.Key == Key.F12)
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                EscolheMedotoPagamento("F12");
                return;
            }


            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.P)  //Ok
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                AbreAsPendencias();
                return;
            }

            if (e.Key == Key.P && !edtEmail.IsFocused) //Ok
            {
                e.Handled = true;
                Atalhos.Visibility = Visibility.Collapsed;
                AbreAsPendencias();
                return;
            }

            // Shift+S (withdrawal) is placed before Ctrl+S and plain S, which both call
            // FecharSair.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && e.Key == Key.S) //Ok
            {
                e.Handled = true;
                SangriaDeCaixa();
                return;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.S) //Ok
            {
                e.Handled = true;
                FecharSair();
                return;
            }

            if (e.Key == Key.S && !edtEmail.IsFocused) //Ok
            {
                e.Handled = true;
                FecharSair();
                return;
            }


            // Delete on the product screen removes the selected product only if
            // VerificaSePodeExcluirProduto allows it. On TelaCobanca it removes the selected
            // payment. With no row selected, Handled stays false, so Delete still edits text in
            // the focused box.
            if (e.Key == Key.Delete) //Ok
            {
                if (!TelaCobanca.IsVisible)
                {
                    if (GridProduto.SelectedIndex > -1)
                    {
                        e.Handled = true;
                        bool TemPermicao = VerificaSePodeExcluirProduto();
                        if (TemPermicao) ExcluirPoduto();
                    }
                }
                else if (TelaCobanca.IsVisible)
                {
                    if (GridPagamentos.SelectedIndex > -1)
                    {
                        e.Handled = true;
                        ExcluirPagamento();
                    }
                }
                return;
            }

            //No PDV, Finaliza com a tecla R o Recibo
            //Se for Caixa, Condicinada a Contigencia, Realiza a Impressão da NFCe
            //Finaliza com as Teclas R e F, o PDV emite o Cupom e o Recibo e em caixa emite o recibo
            if (pdv_modo.Equals("pdv+caixa"))
            {
                // In "pdv+caixa" mode, R issues a receipt and F finalizes. Both need at least one
                // product or a crediário receipt in progress (RecebendoCrediario).
                if (e.Key == Key.R && (GridProduto.Items.Count > 0 || RecebendoCrediario) && !edtEmail.IsFocused)
                {
                    e.Handled = true;
                    RotinaRecibo();
                    return;
                }
                if (e.Key == Key.F && (GridProduto.Items.Count > 0 || RecebendoCrediario) && !edtEmail.IsFocused)
                {
                    e.Handled = true;
                    FinalizarAcaoNoPDV();
                    return;
                }
            }
            else if (pdv_modo.Equals("caixa"))
            {
                // In "caixa" mode, F transmits through TranmiteNFCe. R is consumed but acts only
                // while a crediário receipt is in progress.
                if ((GridProduto.Items.Count > 0 || RecebendoCrediario) && !edtEmail.IsFocused)
                {
                    //Em caixa, sempre imprime de acordo com o Modo de Contigencia
                    //Ou emite certa a NFCe, ou Emite o Cupom não fiscal
                    //Evita a cópia no caso do certa
                    if (e.Key == Key.F)
                    {
                        e.Handled = true;
                        TranmiteNFCe();
                        return;
                    }
                    if (e.Key == Key.R)
                    {
                        e.Handled = true;
                        if (RecebendoCrediario)
                        {
                            FinalizaRecCrediario();
                        }
                        return;
                    }
                }
            }
            else if (pdv_modo.Equals("pdv"))
            {
                //Finalizar Nota
                if (e.Key == Key.F)
                {
                    // In "pdv" mode, F only clears the screen through LimpaCampos.
                    e.Handled = true;
                    LimpaCampos();
                    return;
                }
            }

            // Ctrl+A shows or hides the Atalhos panel.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.A && !edtEmail.IsFocused) //Ok
            {
                e.Handled = true;
                if (Atalhos.IsVisible) Atalhos.Visibility = Visibility.Collapsed;
                else Atalhos.Visibility = Visibility.Visible;
                return;
            }

            if (e.Key == Key.A && !edtEmail.IsFocused)
            {
                // Plain A reaches here even while the preferential panel is open, because that
                // branch does not take A. There it reloads the groups and group 0. Otherwise it
                // opens the surcharge dialog.
                e.Handled = true;
                if (gridProdPref.IsVisible)
                {
                    BuscaGrupos();
                    BuscaProdutosPreferenciais(0);
                }
                else DialogoAcrecimo();
                return;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.L) //OK
            {
                e.Handled = true;
                Login();
                return;
            }

            if (e.Key == Key.L && !edtEmail.IsFocused) //OK
            {
                e.Handled = true;
                Login();
                return;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.M) //OK
            {
                e.Handled = true;
                MenuLateral();
                return;
            }

            if (e.Key == Key.M && !edtEmail.IsFocused && !edtBarra.IsFocused) //OK
            {
                e.Handled = true;
                MenuLateral();
                return;
            }


            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.N) //Ok
            {
                e.Handled = true;
                NovaNFCe();
                return;
            }

            if (e.Key == Key.N && !edtEmail.IsFocused) //Ok
            {
                e.Handled = true;
                NovaNFCe();
                return;
            }


            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.O) //Ok
            {

                e.Handled = true;
                // O switches to TipoOperacao "O". The Contains check keeps the " - Orçamento"
                // suffix from being added twice, and NovaNFCe removes it again.
                TipoOperacao = "O";
                if (!NomeFantasia.Text.Contains("Orçamento")) NomeFantasia.Text += " - Orçamento";
                Atalhos.Visibility = Visibility.Collapsed;
                LimpaCampos();
                return;
            }

            if (e.Key == Key.O && !edtEmail.IsFocused) //Ok
            {
                e.Handled = true;
                TipoOperacao = "O";
                if (!NomeFantasia.Text.Contains("Orçamento")) NomeFantasia.Text += " - Orçamento";
                Atalhos.Visibility = Visibility.Collapsed;
                LimpaCampos();
                return;
            }


            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.T)
            {
                e.Handled = true;

                if (!TelaCobanca.IsVisible && GridProduto.Items.Count > 0)
                {
                    // If no row is selected, row 0 is selected first. MoveFocus(Next) then moves
                    // keyboard focus from that row's container into the grid, so the row can be
                    // edited from the keyboard.
                    if (GridProduto.SelectedIndex == -1) GridProduto.SelectedIndex = 0;
                    DataGridRow row = (DataGridRow)GridProduto.ItemContainerGenerator.ContainerFromIndex(GridProduto.SelectedIndex);
                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else if (TelaCobanca.IsVisible && GridPagamentos.Items.Count > 0)
                {
                    GridPagamentos.Focus();
                    if (GridPagamentos.SelectedIndex == -1) GridPagamentos.SelectedIndex = 0;
                    DataGridRow row = (DataGridRow)GridPagamentos.ItemContainerGenerator.ContainerFromIndex(GridPagamentos.SelectedIndex);
                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                return;
            }

            if (e.Key == Key.T && !edtEmail.IsFocused) //Ok
            {
                e.Handled = true;

                if (!TelaCobanca.IsVisible && GridProduto.Items.Count > 0)
                {
                    if (GridProduto.SelectedIndex == -1) GridProduto.SelectedIndex = 0;
                    // The plain T variant scrolls and refreshes the layout first so that
                    // ContainerFromIndex can find the row, and it uses a null-conditional call in
                    // case no container exists.
                    GridProduto.ScrollIntoView(GridProduto.SelectedItem);
                    GridProduto.UpdateLayout();
                    DataGridRow row = (DataGridRow)GridProduto.ItemContainerGenerator.ContainerFromIndex(GridProduto.SelectedIndex);
                    row?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else if (TelaCobanca.IsVisible && GridPagamentos.Items.Count > 0)
                {
                    if (GridPagamentos.SelectedIndex == -1) GridPagamentos.SelectedIndex = 0;
                    DataGridRow row = (DataGridRow)GridPagamentos.ItemContainerGenerator.ContainerFromIndex(GridPagamentos.SelectedIndex);
                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                return;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.V) //Ok
            {
                e.Handled = true;
                // V returns to sale entry. It clears RecebendoCrediario, keeps TelaCobanca visible
                // only in "caixa" mode, clears the payment-option selection and focuses edtBarra.
                RecebendoCrediario = false;
                Atalhos.Visibility = Visibility.Collapsed;
                if (pdv_modo.Equals("caixa")) TelaCobanca.Visibility = Visibility.Visible;
                else TelaCobanca.Visibility = Visibility.Collapsed;
                ListOpcaoPag.SelectedIndex = -1;
                edtBarra.Focus();
                return;
            }

            if (e.Key == Key.V && !edtEmail.IsFocused) //Ok
            {
                e.Handled = true;
                RecebendoCrediario = false;
                Atalhos.Visibility = Visibility.Collapsed;
                if (pdv_modo.Equals("caixa")) TelaCobanca.Visibility = Visibility.Visible;
                else TelaCobanca.Visibility = Visibility.Collapsed;
                ListOpcaoPag.SelectedIndex = -1;
                edtBarra.Focus();
                return;
            }
            // No shortcut matched, so the key continues to the focused control.
            e.Handled = false;

        }

        /// <summary>
        /// Opens DialogInfoNameCPF for the current id_nfe. It resets ValorCashBack first so an old
        /// value cannot apply. On OK it copies DestinatarioCNPJ into edtCpf, and calls UsarCashBack
        /// only when habilit_cashback is on and the dialog returned a positive cashback value.
        /// </summary>
        private void AddClientOuCPFnaNota()
        {
            SharedVariables.apps.ValorCashBack = 0;
            DialogInfoNameCPF window = new DialogInfoNameCPF();
            window.Owner = this.Owner;
            window.PassaId(id_nfe);
            if (window.ShowDialog() == true)
            {
                edtCpf.Text = SharedVariables.apps.DestinatarioCNPJ;
                if (this.habilit_cashback && SharedVariables.apps.ValorCashBack > 0)
                {
                    UsarCashBack();
                }
            }
        }



        /// <summary>
        /// Closes one layer per Escape press in a fixed order: Atalhos, the preferential panel, the
        /// side menu (MenuLateral toggles it), Pix, then the register dialog. With nothing open,
        /// Escape switches between a borderless maximized window and a bordered normal one. Every
        /// path returns true, so the caller always marks Escape as handled.
        /// </summary>
        private bool TrataTelcaESC()
        {
            if (Atalhos.IsVisible)
            {
                Atalhos.Visibility = Visibility.Collapsed;
                return true;
            }
            else if (this.gridProdPref.IsVisible)
            {
                this.gridProdPref.Visibility = Visibility.Collapsed;
                return true;
            }
            else if (GridMenuLateral.Width > 0)
            {
                MenuLateral();
                return true;
            }
            else if (GridPix.IsVisible)
            {
                GridPix.Visibility = Visibility.Collapsed;
                imgPIX.Source = null;
                return true;
            }
            else if (TelaCobanca.IsVisible && Atalhos.IsVisible)
            {
                Atalhos.Visibility = Visibility.Collapsed;
                return true;
            }
            else if (GridAberturaCaixa.IsVisible)
            {
                GridAberturaCaixa.Visibility = Visibility.Collapsed;
                // Closing the register dialog resets its amount to zero, formatted with the
                // current culture's currency format and two decimals, and unchecks both
                // payment-type radio buttons, so the next opening starts clean.
                edtVlrCaixa.Text = String.Format("{0:C2}", 0);
                rdCheque.IsChecked = false;
                rdDinheiro.IsChecked = false;
                return true;
            }
            else
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                    WindowStyle = WindowStyle.SingleBorderWindow;
                }
                else
                {
                    // The border is removed before maximizing, so the window fills the screen
                    // without chrome. Restoring puts back the single border.
                    WindowStyle = WindowStyle.None;
                    WindowState = WindowState.Maximized;
                }
                return true;
            }
        }
        /// <summary>
        /// Resets the window to sale mode. If there is a product list, it first awaits
        /// CalcTotalItem. It then sets TipoOperacao "V", clears ConvertReciboParaCupom, removes the
        /// budget suffix and empties ListAuxTrocaMerc. In "pdv+caixa" mode it hides TelaCobanca. It
        /// ends with LimpaCampos. Callers do not await this method, so the key handler returns
        /// before LimpaCampos runs.
        /// </summary>
        private async void NovaNFCe()
        {
            if (s_NFeProduto.ListProduto != null)
                await CalcTotalItem();


            TipoOperacao = "V";
            SharedVariables.apps.ConvertReciboParaCupom = false;
            NomeFantasia.Text = NomeFantasia.Text.Replace(" - Orçamento", "");
            Atalhos.Visibility = Visibility.Collapsed;

            if (app.ListAuxTrocaMerc != null)
                app.ListAuxTrocaMerc.Clear();

            if (pdv_modo == "pdv+caixa") TelaCobanca.Visibility = Visibility.Collapsed;
            LimpaCampos();

        }
    }
}
