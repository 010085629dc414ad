/*
 * Collects a payment amount in a WPF dialog, plus, depending on the chosen method, a Pix bank
 * account, card brand, installment count and who pays the card fee, and writes the results into
 * SharedVariables.apps for the caller to read once DialogResult is set. The constructor clears the
 * shared bank code and queues a load of TEF settings that acts only when the window title contains
 * "Crédito". Choosing an item in cbxMetodo shows or hides the Pix bank and card brand grids, loads
 * their lists asynchronously and resizes the window to match. Enter, O or the A button run
 * FinalizaCobranca, which calls Validacao before writing any shared state; C, S or the B button
 * cancel. While the brand grid is visible, function keys pick a card brand by its shortcut key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvreVik.Email;
using EvreVik.Selects;
using Selects;
using ViewModel;
using EvreVik.ViewModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using FastReport;
using System.Windows.Media.Imaging;
using System.Diagnostics.CodeAnalysis;

namespace EvreVik.Custom_Dialog
{
    /// <summary>
    /// Interaction logic for EntradaValores.xaml
    /// </summary>
    public partial class EntradaValores : Window
    {
        SelectTef sDadosTef = new SelectTef();
        EnviaEmailSSL email = new EnviaEmailSSL();
        SelectDadosPix sPix = new SelectDadosPix();
        SelectBandeiraCartao sBandeira = new SelectBandeiraCartao();
        /// <summary>
        /// Financing-type codes that FinalizaCobranca writes to TEF_TIPO_FINANCIAMENTO.
        /// </summary>
        string A_VISTA = "01";
        string PARCELADO_EMISSOR = "04";
        string PARCELADO_LOJA = "02";

        public EntradaValores()
        {
            InitializeComponent();
            Atalhos.Visibility = Visibility.Hidden;

            // Cleared so that a bank code left in the shared state by an earlier payment is not
            // read back unless this dialog sets a new one.
            SharedVariables.apps.cod_banco = "";
            edtValor.Focus();

            buscaDadosTef();
        }

        private void buscaDadosTef()
        {
            // The thread only queues the work on the UI dispatcher, so control access and the
            // await run on the UI thread. BeginInvoke returns at once, so the constructor does not
            // wait for the database query.
            new System.Threading.Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                {
                    int ParcelaMax = 1;
                    // Because the work is queued rather than run in the constructor, a Title the
                    // caller assigns in the same synchronous code before showing the window is
                    // already set when this check runs.
                    if (Title.Contains("Crédito"))
                    {
                        await sDadosTef.BuscaDadosTef(SharedVariables.apps.StrConn);

                        // Each active TEF row adds 50 to the height, plus 50 more when the fee
                        // payer is "E". With two active rows the window grows twice, and the later
                        // row's limit and fee choice override the earlier one's.
                        foreach (ClassDadosTef c in sDadosTef.ListDadosTef.Where(x => x.status == true))
                        {
                            gridParcelas.Visibility = Visibility.Visible;
                            this.Height += 50;

                            if (c.quem_paga_taxa.Equals("E"))
                            {
                                gridTaxas.Visibility = Visibility.Visible;
                                this.Height += 50;
                            }

                            // A row that cannot split payments caps installments at 1, so the TEF
                            // code later resolves to A_VISTA.
                            if (c.pode_parcelar)
                                edtParcelas.Maximum = c.max_parcelas;
                            else
                                edtParcelas.Maximum = ParcelaMax;

                            // "C" preselects index 0 and "L" preselects index 1. "E" clears the
                            // selection and shows gridTaxas, so Validacao makes the operator
                            // choose.
                            switch (c.quem_paga_taxa)
                            {
                                case "C":
                                    cbxTaxa.SelectedIndex = 0;
                                    break;
                                case "L":
                                    cbxTaxa.SelectedIndex = 1;
                                    break;
                                case "E":
                                    cbxTaxa.SelectedIndex = -1;
                                    break;
                            }
                        }

                        edtValor.Focus();
                    }


                }));
            }).Start();
        }

        /// <summary>
        /// Checks run in a fixed order, and the first one that fails shows a message, usually
        /// focuses or opens the offending control, and returns false. Required-choice checks apply
        /// only to grids that are currently visible.
        /// </summary>
        private bool Validacao()
        {
            // Upper bound on the amount: fourteen nines.
            long MaxTamanho = 99999999999999;

            // Null and zero are treated the same, and both leave the field at 0.
            if (edtValor.Value == null || edtValor.Value == 0)
            {
                edtValor.Value = 0;
                MessageBox.Show("O valor informado não pode ser zero!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtValor.Focus();
                return false;
            }
            else if (Title.Equals("Cashback") && edtValor.Value > SharedVariables.apps.ValorCashBack)
            {
                // Applies only when the title equals exactly "Cashback", and caps the amount at
                // the shared cashback balance.
                MessageBox.Show("O valor informado não pode ser maior que o valor do Cashback!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (edtValor.Value < 0)
            {
                edtValor.Value = 0;
                MessageBox.Show("O valor informado não pode ser menor zero!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtValor.Focus();
                return false;
            }
            else if(edtValor.Value > MaxTamanho)
            {
                MessageBox.Show("O valor informado é muito grande!!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtValor.Focus();
                return false;
            }
            else if (GridMetodo.IsVisible == true && cbxMetodo.SelectedIndex == -1)
            {
                // Reached only when the method grid is visible and nothing is selected.
                MessageBox.Show("O Método de Pagamento é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxMetodo.IsDropDownOpen = true;
                return false;
            }
            else if (gridBancoPix.IsVisible == true && cbxBancoPix.SelectedIndex == -1)
            {
                MessageBox.Show("O Banco Com a Conta do Pix é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxBancoPix.IsDropDownOpen = true;
                return false;
            }
            else if (gridBandeira.IsVisible == true && cbxBandeira.SelectedIndex == -1)
            {
                MessageBox.Show("A Bandeira do Cartão é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxBandeira.IsDropDownOpen = true;
                return false;
            }
            else if (Title.Contains("Crédito") && cbxTaxa.SelectedIndex == -1 && gridTaxas.IsVisible == true)
            {
                // gridTaxas is shown only when an active TEF row has fee payer "E", so this check
                // is skipped in every other case.
                MessageBox.Show("Escolha quem vai pagar as taxa do cartão!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxTaxa.IsDropDownOpen = true;
                return false;
            }

            return true;
        }

        private void btn_A(object sender, RoutedEventArgs e)
        {
            FinalizaCobranca();
        }

        /// <summary>
        /// Writes the results to shared state only after Validacao passes. Setting DialogResult to
        /// true at the end closes the dialog and reports success to whoever called ShowDialog.
        /// </summary>
        private void FinalizaCobranca()
        {
            int ParcelaMax = 1;
            if (!Validacao())
                return;

            if (GridMetodo.IsVisible)
                SharedVariables.apps.metodpag = cbxMetodo.Text.Trim();

            if (edtValor.Value == null)
                edtValor.Value = 0;

            SharedVariables.apps.DialogValor = (decimal)edtValor.Value;

            // A visible Pix grid means the operator picked the account. Otherwise, if a Pix list
            // was loaded earlier, the loop leaves the last entry's values; with a single account,
            // which is when VerificaPix hides the grid, that is the only one.
            if (gridBancoPix.IsVisible)
            {
                if (cbxBancoPix.SelectedItem is ClassAuxBancoPixPag BancoPix)
                {
                    SharedVariables.apps.id_banco_contas = BancoPix.id_banco_contas;
                    SharedVariables.apps.cod_banco = BancoPix.cod_banco;
                }
            }
            else if (sPix.ListAuxPixPDV != null)
            {
                if (sPix.ListAuxPixPDV.Count > 0)
                {
                    foreach (ClassAuxBancoPixPag p in sPix.ListAuxPixPDV)
                    {
                        SharedVariables.apps.id_banco_contas = p.id_banco_contas;
                        SharedVariables.apps.cod_banco = p.cod_banco;
                    }
                }
            }

            // Runs after the Pix block, so a selected brand's cod_banco replaces any Pix bank
            // code. A title containing neither "Crédito" nor "Débito" leaves taxa_cartao
            // unchanged.
            if(cbxBandeira.SelectedItem is ClassBandeiraCartao a)
            {
                if(Title.Contains("Crédito") == true)
                {
                    SharedVariables.apps.taxa_cartao = a.taxa_c;
                }

                if (Title.Contains("Débito") == true)
                {
                    SharedVariables.apps.taxa_cartao = a.taxa_d;
                }

                SharedVariables.apps.cod_banco = a.cod_banco;
                SharedVariables.apps.id_bandeira = a.id;
            }

            // Cleared first, then set by cbxTaxa: index 0 gives "04" and index 1 gives "02". One
            // installment overrides both with "01". For example, 3 installments with index 1 give
            // "02", and 1 installment with either index gives "01". No fee choice with more than
            // one installment leaves it empty.
            SharedVariables.apps.TEF_TIPO_FINANCIAMENTO = "";
            if (cbxTaxa.SelectedIndex == 0)
                SharedVariables.apps.TEF_TIPO_FINANCIAMENTO = PARCELADO_EMISSOR;

            if (cbxTaxa.SelectedIndex == 1)
                SharedVariables.apps.TEF_TIPO_FINANCIAMENTO = PARCELADO_LOJA;

            if (edtParcelas.Value == ParcelaMax)
                SharedVariables.apps.TEF_TIPO_FINANCIAMENTO = A_VISTA;

            // The installment count as a whole-number string, e.g. 3 becomes "3".
            SharedVariables.apps.TEF_NUMERO_DE_PARCELAS = ((int)edtParcelas.Value).ToString();
            // Both "," and "." are stripped, so the result is the same under a comma or dot
            // decimal culture. For example, 12.50 prints as "12,50" or "12.50" and becomes "1250".
            SharedVariables.apps.TEF_VALOR = ((decimal)edtValor.Value).ToString("F2").Replace(",", "").Replace(".", "");

            DialogResult = true;
        }

        private void btn_B_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnCalcValor_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the amount control's pop-up calculator.
            if (edtValor.IsOpen)
                edtValor.IsOpen = false;
            else
                edtValor.IsOpen = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// PreviewKeyDown tunnels, so the window sees keys before the focused control does. Ctrl+A
        /// toggles the shortcut panel and stops there. Plain C, S, O and Enter act no matter which
        /// control has focus, and are marked handled so the control never receives them.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                //Atalhos Menu
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.A)
                {
                    if (Atalhos.IsVisible)
                        Atalhos.Visibility = Visibility.Hidden;
                    else
                        Atalhos.Visibility = Visibility.Visible;

                    e.Handled = true;
                    return;
                }

                
                if (gridBandeira.IsVisible == true)
                {
                    // The key name, e.g. "F7" for Key.F7, which SetaCartao compares with each
                    // brand's shortcut text.
                    string p = e.Key.ToString();

                    // Any key name containing an uppercase "F" is marked handled here, including
                    // F1 to F12 and the letter F itself.
                    if (p.Contains("F"))
                        e.Handled = true;

                    if (e.Key == Key.F1)
                        SetaCartao(p);

                    if (e.Key == Key.F2)
                        SetaCartao(p);

                    if (e.Key == Key.F3)
                        SetaCartao(p);

                    if (e.Key == Key.F4)
                        SetaCartao(p);

                    if (e.Key == Key.F5)
                        SetaCartao(p);

                    if (e.Key == Key.F6)
                        SetaCartao(p);

                    if (e.Key == Key.F7)
                        SetaCartao(p);

                    if (e.Key == Key.F8)
                        SetaCartao(p);

                    if (e.Key == Key.F9)
                        SetaCartao(p);

                    if (e.Key == Key.F10)
                        SetaCartao(p);

                    if (e.Key == Key.F11)
                        SetaCartao(p);

                    if (e.Key == Key.F12)
                        SetaCartao(p);

                }

                // Escape only hides the shortcut panel and does not close the dialog.
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    Atalhos.Visibility = Visibility.Hidden;
                    return;
                }
                else if (e.Key == Key.C || e.Key == Key.S)
                {
                    e.Handled = true;
                    DialogResult = false;
                }
                else if (e.Key == Key.Return || e.Key == Key.O)
                {
                    e.Handled = true;
                    FinalizaCobranca();
                }
                else
                {
                    e.Handled = false;
                }

            }
            catch (Exception ex)
            {
                // Errors are reported by email with the method name and are not rethrown, so a
                // failing key press leaves the dialog open.
                email.EnviaErro("EntradaValores - Window_PreviewKeyDown()", ex.ToString());
            }

        }

        /// <summary>
        /// Selects each brand whose tecla_atalho equals the key name, so when several match, the
        /// last one stays selected; when none match, the selection does not change.
        /// </summary>
        private void SetaCartao(string Tecla)
        {  
            foreach (ClassBandeiraCartao p in sBandeira.ListBandeiras.Where(x => x.tecla_atalho.Equals(Tecla)))
            {
                cbxBandeira.SelectedItem = p;
            }
        }

        #region Banco e Bandeira

        private void cbxBancoPix_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
         
        }
        /// <summary>
        /// The method is recognised by a code inside the item text: "17" for Pix, "03" or "04" for
        /// card, "19" for cash, and anything else as a plain method. The card branch leaves the
        /// height for BuscaBandeiras to set; the final branch fixes it at 215.
        /// </summary>
        private void cbxMetodo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxMetodo.SelectedIndex != -1)
            {
                if (cbxMetodo.SelectedItem is ComboBoxItem Item)
                {
                    //Pix
                    if (Item.Content.ToString().Contains("17"))
                    {
                        Icon.Source = new BitmapImage(new Uri("/Icons;component/Imagens_128x128/Pix_128x128.png", UriKind.RelativeOrAbsolute));
                        gridBandeira.Visibility = Visibility.Hidden;
                        cbxBandeira.SelectedIndex = -1;
                        // Not awaited, so this handler returns before the Pix accounts load, and
                        // the grid and height change afterwards.
                        VerificaPix();
                    }
                    else if (Item.Content.ToString().Contains("03") || Item.Content.ToString().Contains("04")) //Cartão crédito ou débito
                    {
                        Icon.Source = new BitmapImage(new Uri("/Icons;component/Imagens_128x128/operadora_cartao128.png", UriKind.RelativeOrAbsolute));
                        gridBancoPix.Visibility = Visibility.Hidden;
                        BuscaBandeiras();
                    }
                    else if (Item.Content.ToString().Contains("19")) //Cash
                    {
                        Icon.Source = new BitmapImage(new Uri("/Icons;component/Imagens_128x128/wallet_icon128x128.png", UriKind.RelativeOrAbsolute));
                        gridBancoPix.Visibility = Visibility.Hidden;
                        gridBandeira.Visibility = Visibility.Hidden;
                        cbxBandeira.SelectedIndex = -1;
                        
                    }
                    else
                    {
                        this.Height = 215;
                        
                        gridBandeira.Visibility = Visibility.Hidden;
                        cbxBandeira.SelectedIndex = -1;
                        gridBancoPix.Visibility = Visibility.Hidden;
                        Icon.Source = new BitmapImage(new Uri("/Icons;component/Imagens_128x128/moedas_128x128.png", UriKind.RelativeOrAbsolute));
                    }

                }

            }
        }

        /// <summary>
        /// async void, so callers cannot wait for it. With no accounts, or exactly one, the grid
        /// stays hidden and FinalizaCobranca later reads the list itself. With two or more, the
        /// grid is shown with nothing selected, so Validacao forces a choice. Height is 270 or 215
        /// with the grid shown, and 215 or 175 without it, depending on whether the method grid is
        /// visible.
        /// </summary>
        public async void VerificaPix()
        {
            await sPix.BuscaDadosPixPDV(SharedVariables.apps.StrConn);

            if (sPix.ListAuxPixPDV == null || sPix.ListAuxPixPDV.Count == 0)
                gridBancoPix.Visibility = Visibility.Hidden;
            else
            {
                if (sPix.ListAuxPixPDV.Count > 1)
                {
                    if (GridMetodo.IsVisible == true)
                        this.Height = 270;
                    else
                        this.Height = 215;

                    gridBancoPix.Visibility = Visibility.Visible;
                    cbxBancoPix.ItemsSource = sPix.ListAuxPixPDV;
                    cbxBancoPix.SelectedIndex = -1;
                }
                else
                {
                    gridBancoPix.Visibility = Visibility.Hidden;

                    if (GridMetodo.IsVisible == true)
                        this.Height = 215;
                    else
                        this.Height = 175;
                }

            }
        }

        /// <summary>
        /// Loads the brand list with argument 0 and binds it. With two or more brands, the grid is
        /// shown with no selection, so Validacao requires one. With exactly one brand, it is
        /// selected silently without making the grid visible, so FinalizaCobranca still picks up
        /// its fee and bank code.
        /// </summary>
        public async void BuscaBandeiras()
        {
            await sBandeira.BuscaBandeiras(SharedVariables.apps.StrConn, 0);
            int Count = sBandeira.ListBandeiras.Count;

            if (sBandeira.ListBandeiras != null && Count > 0)
            {
                cbxBandeira.ItemsSource = sBandeira.ListBandeiras;
                if (Count > 1)
                {
                    if (GridMetodo.IsVisible == true)
                        this.Height = 270;
                    else
                        this.Height = 215;

                    gridBandeira.Visibility = Visibility.Visible;
                    cbxBandeira.SelectedIndex = -1;

                }
                else
                {
                    if (GridMetodo.IsVisible == true)
                        this.Height = 215;
                    else
                        this.Height = 175;

                    cbxBandeira.SelectedIndex = 0;
                }
            }
        }

        #endregion


        private void cbxBandeira_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// When the installment grid is visible, Tab on the amount field goes straight to the
        /// installment count and skips the normal tab order.
        /// </summary>
        private void edtValor_KeyDown(object sender, KeyEventArgs e)
        {
            if(gridParcelas.IsVisible == true)
            {
                if(e.Key == Key.Tab)
                {
                    e.Handled = true;
                    edtParcelas.Focus();

                }
            }
            
        }
    }
}
