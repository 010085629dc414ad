/*
 * Drives the cash-drawer panel of the point-of-sale window and the customer-document fields of the
 * selected invoice. The side-menu handlers set flgSangria or flgAporte, or leave both false, and
 * AberturaOuFechamentoCaixa reads imgArtFecha.Tag to prepare an opening or a closing.
 * OKAberturaOuFechamento then picks its branch from those flags first and the tag second, and
 * writes one row to pdv_abertura_fechamento. The closing branch reuses the totals list and the
 * entries label that AberturaOuFechamentoCaixa filled, so that method must run before a closing is
 * confirmed. The CPF/CNPJ and e-mail handlers write the recipient fields of the nfe_cabecalho row
 * identified by id_nfe and, when a document is given, look up the customer's cashback.
 */
using Boleto2Net;
using EvreVik.ViewModel;
using LiveCharts.Wpf;
using Newtonsoft.Json;
using Npgsql;
using Selects;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;
using ZXing;
using ZXing.Common;
using CheckBox = System.Windows.Controls.CheckBox;
using TextBox = System.Windows.Controls.TextBox;
using MessageBox = System.Windows.MessageBox;
using ViewModel;
using FastReport;
using ESC_POS_USB_NET.Printer;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Resources;
using System.Windows.Interop;
using System.Windows.Threading;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Lógica interna para PDV.xaml
    /// </summary>
    public partial class PDV : Window
    {
        #region Botões do Canto Superior Esquerdo - Abertura/Fechamento, Sangria de Caixa, Aporte no Caixa. 
        /// <summary>
        /// Prepares the shared value panel. With Tag "A" it asks for the opening amount; otherwise
        /// it loads the per-method totals of the current opening (id_abertura_cx) for this register
        /// and shows the closing summary.
        /// </summary>
        private async void AberturaOuFechamentoCaixa()
        {
            GridMenuLateral.Width = 0;
            edtObsCaixa.Text = "";
            txtAberFecha.Text = "Informe o valor do caixa:";
            grpEspecie.Visibility = Visibility.Visible;

            if (imgArtFecha.Tag.Equals("A"))// Verifica se é abertura ou fechamento de caixa.
            {
                gridStatusCaixa.Visibility = Visibility.Collapsed;
                GridAberturaCaixa.Visibility = Visibility.Visible;
            }
            else// Caso seja o fechamento do caixa. 
            {
                // Fills s_pdv.ListSomaFechamento, which OKAberturaOuFechamento reads again when
                // the closing is confirmed.
                await s_pdv.ListaSomaFechamento(apps.StrConn, id_abertura_cx, idDoCaixa);
                // Only rows named exactly "Dinheiro" or "Cheque" count as drawer sales, so card
                // and other methods stay out of this total.
                decimal TotalVendas = s_pdv.ListSomaFechamento.Where(x => x.metodpag_nfe.Equals("Dinheiro") || x.metodpag_nfe.Equals("Cheque")).Sum(x => x.vpago);

                // A withdrawal total counts only when it is negative and a contribution total only
                // when it is positive. For example, vlrSangriaD = -50 appends a "Sangria Dinheiro"
                // row of -50.
                if (vlrSangriaC < 0) s_pdv.ListSomaFechamento.Add(new pdvfechamento("Sangria Cheque", vlrSangriaC));
                if (vlrSangriaD < 0) s_pdv.ListSomaFechamento.Add(new pdvfechamento("Sangria Dinheiro", vlrSangriaD));
                if (vlrAporteD > 0) s_pdv.ListSomaFechamento.Add(new pdvfechamento("Aporte Dinheiro", vlrAporteD));
                if (vlrAporteC > 0) s_pdv.ListSomaFechamento.Add(new pdvfechamento("Aporte Cheque", vlrAporteC));

                // This is the same list instance that is cleared and refilled below.
                myListFechamento.ItemsSource = s_pdv.ListSomaFechamento;

                // The list is copied, cleared and refilled with the opening row first, so the
                // summary shows "Abertura do Caixa" above the sales and movements. The refill
                // builds new objects from the method name and amount only.
                List<pdvfechamento> copy = new List<pdvfechamento>();
                foreach (pdvfechamento p in s_pdv.ListSomaFechamento)
                {
                    copy.Add(new pdvfechamento(p.metodpag_nfe, p.vpago));
                }
                s_pdv.ListSomaFechamento.Clear();
                s_pdv.ListSomaFechamento.Add(new pdvfechamento("Abertura do Caixa", VrlAbertura));
                foreach (pdvfechamento p in copy)
                {
                    s_pdv.ListSomaFechamento.Add(new pdvfechamento(p.metodpag_nfe, p.vpago));
                }
                // Entries are drawer sales plus both contributions. For example, Dinheiro 300,
                // Cheque 50 and a cash contribution of 20 give 370. Withdrawals and the opening
                // amount are left out.
                txtTotalEntradas.Text = string.Format("{0:C2}", TotalVendas + vlrAporteD + vlrAporteC);
                // Sales over every payment method, found by dropping each row whose name contains
                // "Abertura", "Sangria" or "Aporte".
                txtTotalEmVendas.Text = string.Format("{0:C2}", s_pdv.ListSomaFechamento.Where(x => !x.metodpag_nfe.Contains("Abertura") && !x.metodpag_nfe.Contains("Sangria") 
                                                                                                                                        && !x.metodpag_nfe.Contains("Aporte")).Sum(y => y.vpago));
                gridResumo.Visibility = Visibility.Visible;
                GridAberturaCaixa.Visibility = Visibility.Visible;
            }
            edtVlrCaixa.Focus();
        }
        private void ItemSangria_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SangriaDeCaixa();
        }
        private void ItemAporte_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AporteNoCaixa();
        }
        /// <summary>
        /// Sets the withdrawal flag and clears the contribution flag, so OKAberturaOuFechamento
        /// takes the withdrawal branch. Both radio buttons are cleared, so the operator must pick
        /// cash or cheque, which that branch requires.
        /// </summary>
        private void SangriaDeCaixa()
        {
            GridMenuLateral.Width = 0;
            flgSangria = true;
            flgAporte = false;

            edtObsCaixa.Text = "";
            txtAberFecha.Text = "Informe o valor da sangria:";
            rdCheque.IsChecked = false;
            rdDinheiro.IsChecked = false;
            gridResumo.Visibility = Visibility.Collapsed;
            grpEspecie.Visibility = Visibility.Visible;
            gridStatusCaixa.Visibility = Visibility.Collapsed;
            gridObsCaixa.Visibility = Visibility.Visible;
            GridAberturaCaixa.Visibility = Visibility.Visible;
            edtVlrCaixa.Focus();
            edtVlrCaixa.SelectAll();
        }

        /// <summary>
        /// Mirror of SangriaDeCaixa for a contribution: only flgAporte is left true, and the same
        /// species choice is required on confirmation.
        /// </summary>
        private void AporteNoCaixa()
        {
            GridMenuLateral.Width = 0;
            flgSangria = false;
            flgAporte = true;

            edtObsCaixa.Text = "";
            txtAberFecha.Text = "Informe o valor do aporte:";
            rdCheque.IsChecked = false;
            rdDinheiro.IsChecked = false;
            gridResumo.Visibility = Visibility.Collapsed;
            grpEspecie.Visibility = Visibility.Visible;
            gridStatusCaixa.Visibility = Visibility.Collapsed;
            GridAberturaCaixa.Visibility = Visibility.Visible;
            gridObsCaixa.Visibility = Visibility.Visible;
            edtVlrCaixa.Focus();
            edtVlrCaixa.SelectAll();
        }

        private void BtnCancelAbre_Click(object sender, RoutedEventArgs e)
        {
            CancelaAberturaFechamento();
        }

        /// <summary>
        /// Closes the value panel without saving. With Tag "F" the status grid stays hidden; with
        /// any other tag it is shown again. Flags, inputs and the species choice are reset, so the
        /// next use of the panel starts with no mode and no value.
        /// </summary>
        private void CancelaAberturaFechamento()
        {
            if (imgArtFecha.Tag.Equals("F"))
            {
                GridAberturaCaixa.Visibility = Visibility.Collapsed;
                gridStatusCaixa.Visibility = Visibility.Collapsed;
            }
            else
            {
                GridAberturaCaixa.Visibility = Visibility.Collapsed;
                gridStatusCaixa.Visibility = Visibility.Visible;
            }

            flgSangria = false;
            flgAporte = false;
            edtVlrCaixa.Text = "";
            edtObsCaixa.Text = "";
            rdCheque.IsChecked = false;
            rdDinheiro.IsChecked = false;
            grpEspecie.Visibility = Visibility.Collapsed;
            gridObsCaixa.Visibility = Visibility.Collapsed;
        }
        private void BtnOKAbre_Click(object sender, RoutedEventArgs e)
        {
            OKAberturaOuFechamento();
        }
        /// <summary>
        /// Confirms the value panel. Order matters: the withdrawal and contribution flags are
        /// tested before the tag, so while either flag is set the opening or closing branch is
        /// never reached.
        /// </summary>
        private async void OKAberturaOuFechamento()
        {
            // Text formatted by EdtVlrCaixa_LostFocus carries the currency symbol and, in a
            // culture such as pt-BR, dots as thousand separators. Removing the dots turns "R$
            // 1.234,56" into "R$ 1234,56" before conversion.
            if (edtVlrCaixa.Text.Contains("R$")) edtVlrCaixa.Text = edtVlrCaixa.Text.Replace(".", "");

            decimal ValorCaixa = Aux.ConverterParaDecimal(edtVlrCaixa.Text);
            if (ValorCaixa < 0)
            {
                MessageBox.Show("O valor informado não pode ser menor que Zero!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtVlrCaixa.Focus();
                edtVlrCaixa.SelectAll();
                return;
            }

            // Valor is the text spliced into the SQL of the opening and closing branches, and the
            // closing branch also parses it with the invariant culture.
            string Valor = Aux.ReplaceVirgula(edtVlrCaixa.Text.Trim());

            if (string.IsNullOrEmpty(Valor))
            {
                MessageBox.Show("Você precisa informar algum valor...", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Obs becomes either the SQL keyword null or a quoted literal with each single quote
            // doubled, so O'Neil becomes 'O''Neil'.
            string Obs = "null";
            if (!edtObsCaixa.Text.Trim().Equals("")) Obs = "'" + edtObsCaixa.Text.Trim().Replace("'", "''") + "'";

            #region Sangria
            if (flgSangria)
            {
                // The general check above lets zero through, so withdrawals need this extra test
                // to demand a positive amount.
                if (Aux.ConverterParaDecimal(edtVlrCaixa.Text) == 0)
                {
                    MessageBox.Show("O valor da Sangria deve ser maior que Zero!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (rdCheque.IsChecked == false && rdDinheiro.IsChecked == false)
                {
                    MessageBox.Show("Você precisa informar uma espécie Cheque ou Dinheiro.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The amount is negated before it is stored, so a withdrawal of 50 is written as
                // -50, with type "SC" for cheque or "SD" for cash. The comma is swapped for a dot
                // to match SQL decimal syntax.
                string INSERT = "insert into pdv_abertura_fechamento (vlr_informado, tipo, id_user, id_caixa, id_controle, obs) values ('" + (Aux.ConverterParaDecimal(Valor) * -1).ToString().Replace(",", ".") + "','" + (rdCheque.IsChecked == true ? "SC" : "SD") + "','" + apps.id_user_pdv.ToString() + "','" + idDoCaixa.ToString() + "','" + id_controle.ToString() + "'," + Obs + ")";
                VerificaSeTemMaisDeUmaImpressora();

                // A receipt is offered once for each configured printer that matches
                // apps.id_impressora and has paper type "80"; with no such printer, no prompt
                // appears. The prompt comes before the insert, so printing does not wait on the
                // insert's result.
                foreach (ClassImpressorasPDV ci in sImpressora.ListImpressoras.Where(x => x.id == apps.id_impressora && x.tipo_papel.Equals("80")))
                {
                    MessageBoxResult result = MessageBox.Show("Deseja Imprimir um Recibo para a Sangria de Caixa?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            RecAporteSangria.ImprimeReciboSangriaAporte("Sangria do Caixa", Aux.ConverterParaDecimal(Valor), edtObsCaixa.Text.Trim(), apps.impressora_pdv, ci.tipo_papel, ci.id);
                            break;
                    }
                }

                // The panel closes only when the insert succeeds, but the flag and value are reset
                // either way. The return skips the shared cleanup at the end of the method.
                if (await Update.ExcSql(apps.StrConn, INSERT))
                {
                    GridAberturaCaixa.Visibility = Visibility.Collapsed;
                    gridStatusCaixa.Visibility = Visibility.Collapsed;
                }
                flgSangria = false;
                grpEspecie.Visibility = Visibility.Collapsed;
                edtVlrCaixa.Text = "";
                return;
            }
            #endregion
            #region Aporte
            else if (flgAporte)
            {
                if (Aux.ConverterParaDecimal(edtVlrCaixa.Text) == 0)
                {
                    MessageBox.Show("O valor do Aporte deve ser maior que Zero!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (rdCheque.IsChecked == false && rdDinheiro.IsChecked == false)
                {
                    MessageBox.Show("Você precisa informar uma espécie Cheque ou Dinheiro.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Same as the withdrawal insert, except the amount keeps its positive sign and the
                // type is "AC" or "AD".
                string INSERT = "insert into pdv_abertura_fechamento (vlr_informado, tipo, id_user, id_caixa, id_controle, obs) values ('" + Aux.ConverterParaDecimal(Valor).ToString().Replace(",", ".") + "','" + (rdCheque.IsChecked == true ? "AC" : "AD") + "','" + apps.id_user_pdv.ToString() + "','" + idDoCaixa.ToString() + "','" + id_controle.ToString() + "'," + Obs + ")";
                VerificaSeTemMaisDeUmaImpressora();

                foreach (ClassImpressorasPDV ci in sImpressora.ListImpressoras.Where(x => x.id == apps.id_impressora && x.tipo_papel.Equals("80")))
                {
                    MessageBoxResult result = MessageBox.Show("Deseja Imprimir um Recibo para o Aporte do Caixa?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            RecAporteSangria.ImprimeReciboSangriaAporte("Aporte do Caixa", Aux.ConverterParaDecimal(Valor), edtObsCaixa.Text.Trim(), apps.impressora_pdv, ci.tipo_papel, ci.id);
                            break;
                    }
                }

                if (await Update.ExcSql(apps.StrConn, INSERT))
                {
                    GridAberturaCaixa.Visibility = Visibility.Collapsed;
                    gridStatusCaixa.Visibility = Visibility.Collapsed;
                }
                flgSangria = false;
                flgAporte = false;
                grpEspecie.Visibility = Visibility.Collapsed;
                edtVlrCaixa.Text = "";
                return;
            }
            #endregion
            #region Abertura
            else if (imgArtFecha.Tag.Equals("A"))
            {
                // The opening row stores the typed value and the tag itself as its type, without
                // id_controle or an observation.
                string INSERT = "insert into pdv_abertura_fechamento (vlr_abertura_caixa, tipo, id_user, id_caixa) values ('" + Valor + "','" + imgArtFecha.Tag?.ToString() + "','" + apps.id_user_pdv.ToString() + "','" + idDoCaixa.ToString() + "')";
                if (await Update.ExcSql(apps.StrConn, INSERT))
                {
                    // AberturaFechamentoCaixa runs only after the row is saved, while the barcode
                    // field gets focus whatever the outcome.
                    AberturaFechamentoCaixa();
                    GridAberturaCaixa.Visibility = Visibility.Collapsed;
                    gridStatusCaixa.Visibility = Visibility.Collapsed;
                }
                edtBarra.Focus();
            }
            #endregion
            #region Fechamento
            else
            {
                // The closing amount is read with the invariant culture, so a dot in Valor is
                // taken as the decimal separator.
                decimal VlrInfFechamento = decimal.Parse(Valor, System.Globalization.CultureInfo.InvariantCulture);

                decimal TotalVendas = s_pdv.ListSomaFechamento.Where(x => x.metodpag_nfe.Equals("Dinheiro") || x.metodpag_nfe.Equals("Cheque")).Sum(x => x.vpago);
                decimal TotalEntradas = Aux.ConverterParaDecimal(txtTotalEntradas.Text);
                decimal ValorVendaCalulado = VlrInfFechamento;
                // Withdrawal rows were added only with negative amounts, so adding Sangria lowers
                // the expected drawer total.
                decimal Sangria = s_pdv.ListSomaFechamento.Where(x => x.metodpag_nfe.Equals("Sangria Dinheiro") || x.metodpag_nfe.Equals("Sangria Cheque")).Sum(x => x.vpago);

                // The expected drawer value is drawer sales plus the opening plus withdrawals plus
                // contributions. For example, opening 100, cash sales 300, a cash withdrawal of
                // -50 and a contribution of 20 expect 370. On a mismatch, Yes returns with the
                // panel still open so the operator can retype, and No records the closing anyway.
                if (TotalVendas + VrlAbertura + Sangria + vlrAporteD + vlrAporteC != VlrInfFechamento)
                {
                    MessageBoxResult result = MessageBox.Show("O valor informado não fecha com a soma da venda em Dinheiro/Cheque, mais o valor da abertura do caixa...\r\n\r\n" + "O valor em caixa deveria ser de " + string.Format("{0:C2}", TotalVendas + VrlAbertura + vlrSangriaC + vlrSangriaD + vlrAporteD + vlrAporteC) + "\r\n\r\nDeseja corrigir esse valor?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            return;
                    }
                }

                // The closing row keeps the opening amount, drawer sales, the typed value, and the
                // entries total read back from txtTotalEntradas. That label must therefore still
                // hold the figure AberturaOuFechamentoCaixa wrote.
                string INSERT = "insert into pdv_abertura_fechamento (vlr_abertura_caixa, vlr_venda, vlr_informado, total_em_vendas, tipo, id_user, id_caixa, id_controle) values ('" + VrlAbertura.ToString().Replace(",", ".") + "','" + TotalVendas.ToString().Replace(",", ".") + "','" + Valor + "','" + TotalEntradas.ToString().Replace(",", ".") + "','" + imgArtFecha.Tag?.ToString() + "','" + apps.id_user_pdv.ToString() + "','" + idDoCaixa.ToString() + "','" + id_controle.ToString() + "')";
                if (await Update.ExcSql(apps.StrConn, INSERT))
                {
                    GridAberturaCaixa.Visibility = Visibility.Collapsed;
                    gridStatusCaixa.Visibility = Visibility.Visible;
                }
            }
            #endregion

            // Only the opening and closing branches reach this cleanup, because the withdrawal and
            // contribution branches return earlier.
            gridObsCaixa.Visibility = Visibility.Visible;
            edtVlrCaixa.Text = "";
            edtObsCaixa.Text = "";
            flgSangria = false;
            flgAporte = false;
        }
        private void BtnOK_NomeCaixa_Click(object sender, RoutedEventArgs e)
        {
            NomeDoCaixa();
        }
        /// <summary>
        /// Registers this terminal under the typed number, with quotes doubled, then reloads the
        /// register by uid_caixa. Only the first returned row is used, because both branches of the
        /// loop break after it. For example, num_caixa 3 shows "Terminal 03" in pdv mode and "Caixa
        /// 03" otherwise.
        /// </summary>
        private async void NomeDoCaixa()
        {
            if (edtNumCaixa.Text.Trim().Equals("")) return;

            if (await Update.ExcSql(apps.StrConn, "insert into pdv_nome_caixas (num_caixa, uid_caixa, descricao) values ('" + edtNumCaixa.Text.Trim().Replace("'", "''") + "','" + uid_caixa + "','" + edtDescCaixa.Text.Trim().Replace("'", "''") + "');"))
            {
                await s_pdv.BuscaInfoCaixa(apps.StrConn, uid_caixa);
                if (s_pdv.ListNomeCaixas.Count > 0)
                {
                    foreach (pdv_caixas p in s_pdv.ListNomeCaixas)
                    {
                        idDoCaixa = p.id;
                        if (pdv_modo.Equals("pdv"))
                        {
                            txtNomeCaixa.Text = "Terminal " + p.num_caixa.ToString("00");
                            break;
                        }
                        else
                        {
                            txtNomeCaixa.Text = "Caixa " + p.num_caixa.ToString("00");
                            break;
                        }
                    }

                    gridDefNomeCaixa.Visibility = Visibility.Collapsed;
                    GridLogin.Visibility = Visibility.Visible;
                }
                // Runs whenever the insert succeeded, even if the reload returned no rows and
                // idDoCaixa kept its earlier value.
                DefinirImpressora();
            }
        }

        /// <summary>
        /// When no printer name is configured, the operator must choose one in a modal dialog. A
        /// false result stops here; any other result resets and reloads the regional settings and
        /// reloads the printer list for this register.
        /// </summary>
        private async void DefinirImpressora()
        {
            if (string.IsNullOrEmpty(apps.impressora_pdv.Trim()))
            {
                MessageBox.Show("Para usar o Frente de Caixa você precisa antes escolher uma impressora.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                ConfigImpressoraPDV cip = new ConfigImpressoraPDV(idDoCaixa) { Owner = this.Owner };
                if (cip.ShowDialog() == false) return;

                appr.ListConfigSQLite = new ObservableCollection<ListConfigRegionais>();
                cr.BuscaConfigRegionais();
                await sImpressora.BuscaImpressoras(apps.StrConn, idDoCaixa);
            }
        }
        /// <summary>
        /// A terminal with no register id (0) cannot use the screen, so cancelling then closes the
        /// window; otherwise it returns to login.
        /// </summary>
        private void BtnCancelarNomeCaixa_Click(object sender, RoutedEventArgs e)
        {
            if (idDoCaixa == 0)
            {
                MessageBox.Show("Não é possível continuar no Frente de Caixa sem especificar um número de caixa para este terminal.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
            else
            {
                gridDefNomeCaixa.Visibility = Visibility.Collapsed;
                if (!gridDefNomeCaixa.IsVisible) GridLogin.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Lets through only Return and Tab, top-row digits, keypad digits and the keypad decimal
        /// key, the comma key and Backspace. Any other key, including minus and the period key, is
        /// swallowed. Return and Tab move focus to the OK button.
        /// </summary>
        private void EdtVlrCaixa_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                e.Handled = false;
                btnOKAbre.Focus();
                return;
            }
            // && binds tighter than ||, so this reads as (D0 through D9) or Decimal.
            if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.Decimal) // verifico se é algum numero
            {
                e.Handled = false;
                return;
            }
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key == Key.OemComma) // verifico se é algum numero
            {
                e.Handled = false;
                return;
            }
            if (e.Key == Key.Back) // verifico se é backspace
            {
                e.Handled = false;
                return;
            }
            else e.Handled = true; // se deu tudo errado
        }

        /// <summary>
        /// Turns the typed value into currency text. Blank becomes 0, and a negative value stays as
        /// typed and is selected for correction.
        /// </summary>
        private void EdtVlrCaixa_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtVlrCaixa.Text.Trim().Equals("")) edtVlrCaixa.Text = "0";
            decimal Entrada = Aux.ConverterParaDecimal(edtVlrCaixa.Text);
            // Non-negative values are shown with the C2 format of the current culture; under
            // pt-BR, 1234.5 shows as "R$ 1.234,50". OKAberturaOuFechamento strips those dots
            // again.
            if (Entrada < 0)
            {
                MessageBox.Show("O valor informado não pode ser menor que Zero!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtVlrCaixa.SelectAll();
            }
            else
                edtVlrCaixa.Text = string.Format("{0:C2}", Entrada, System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

        /// <summary>
        /// Copies the selected invoice's XML to the clipboard and opens SSL_WebBrowser. The folder
        /// is PathMeusDocumentos plus the recipient name of the last header in sNfeCab.ListNFeCab,
        /// with "&amp;" turned into "E" and "/" into "-", so "A&amp;B/C" gives the folder "AEB-C".
        /// The file is named after Chave.
        /// </summary>
        private void myErros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string caminhoPasta = "";
                foreach (classNFeCabecalho Cab in sNfeCab.ListNFeCab) { caminhoPasta = PathMeusDocumentos + "\\" + Cab.dest_razao_social.Replace("&", "E").Replace("/", "-"); }
                string lerArquivo = File.ReadAllText(caminhoPasta + "\\" + Chave + ".xml");
                Clipboard.SetText(lerArquivo);

                SSL_WebBrowser formulario = new SSL_WebBrowser() { Owner = Owner };
                if (formulario.ShowDialog() == true) { };
            }
            catch (Exception)
            {
                // If the XML cannot be read, for instance with no header loaded, the selected
                // error row's description is copied instead, and any failure there is ignored.
                try
                {
                    if (myErros.SelectedItem is classListaErroNFe erros) Clipboard.SetText(erros.desc_erro);
                }
                catch (Exception) { /// Não fazer nada
                }

            }
        }
        /// <summary>
        /// The clicked button's DataContext is the error row it sits on; that row is removed from
        /// tx.Erros and the list is rebound.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            classListaErroNFe provItemDel = (classListaErroNFe)btn.DataContext;
            tx.Erros.Remove(provItemDel);
            myErros.ItemsSource = tx.Erros;
        }

        private void edtCpf_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (edtCpf.Text.Equals("___.___.___-__")) edtCpf.Text = "";
            // Selecting the whole field lets a new CPF overwrite the old one instead of being
            // inserted into it.
            edtCpf.SelectAll();
        }
        /// <summary>
        /// Formats the customer's CPF or CNPJ and stores it on the selected invoice. An empty field
        /// restores the mask text and saves nothing. With no invoice loaded, the field is reset and
        /// the pending list opens.
        /// </summary>
        private async void edtCpf_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtCpf.Text.Equals(""))
            {
                edtCpf.Text = "___.___.___-__";
                return;
            }

            if (sNfeCab.ListNFeCab == null || sNfeCab.ListNFeCab.Count == 0)
            {
                MessageBox.Show("Você não selecionou nenhuma nota! Para poder vincular um CNPJ e/ou CPF você precisa selecionar uma nota! Selecione e tente novamente!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtCpf.Text = "___.___.___-__";
                AbreAsPendencias();
                return;
            }

            try // Parte do código para verificar se o CNPJ ou CPF está correto
            {
                if (!edtCpf.Text.Equals("___.___.___-__"))
                {
                    // Separators are stripped before counting. Eleven digits are shaped as a CPF,
                    // and any other count as a CNPJ zero-padded to 14 digits. Leading zeros
                    // survive: "01234567890" becomes "012.345.678-90", and "12345678000195"
                    // becomes "12.345.678/0001-95".
                    if (edtCpf.Text.Replace(".", "").Replace("-", "").Replace("/", "").Length == 11) // Verificando se o CPF tem 11 dígitos
                    {
                        edtCpf.Text = Convert.ToUInt64(edtCpf.Text.Replace(".", "").Replace("-", "").Replace("/", "")).ToString(@"000\.000\.000\-00");
                    }
                    else
                    {
                        if (!edtCpf.Text.Trim().Equals(""))
                        {
                            edtCpf.Text = Convert.ToUInt64(edtCpf.Text.Replace(".", "").Replace("-", "").Replace("/", "")).ToString(@"00\.000\.000\/0000\-00");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Non-digit characters make Convert.ToUInt64 throw, so the text stays as typed and
                // nothing is saved.
                MessageBox.Show("O CPF ou CNPJ informado não é válido", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string CNPJ;
            // Both values become either SQL null or a quoted literal with single quotes doubled.
            if (edtCpf.Text.Trim().Equals("___.___.___-__") || edtCpf.Text.Trim().Equals("")) CNPJ = "null"; else CNPJ = "'" + edtCpf.Text.Trim().Replace("'", "''") + "'";
            string Email;
            if (edtEmail.Text.Trim().Equals("")) Email = "null"; else Email = "'" + edtEmail.Text.Trim().Replace("'", "''") + "'";

            // -10 is stored as id_destinatario when no customer matches the document; with several
            // matches, the last one wins.
            int id_destinatario = -10;
            await sClifor.ListaClifor(apps.StrConn, "C", "CNPJ-CPF", CNPJ.Replace("'", ""));

            if (sClifor.ListClifor != null && sClifor.ListClifor.Count > 0)
            {
                foreach (classListClifor Cli in sClifor.ListClifor)
                {
                    id_destinatario = Cli.id_clifor;
                }
            }

            // The in-memory headers are changed only when the database update succeeds, which
            // keeps them matching the saved row.
            if (await Update.ExcSql(apps.StrConn, "update nfe_cabecalho set dest_cnpj_cpf=" + CNPJ + ", dest_email=" + Email + ", id_destinatario='" + id_destinatario.ToString() + "' where id ='" + id_nfe.ToString() + "'"))
            {
                foreach (classNFeCabecalho Cab in sNfeCab.ListNFeCab)
                {
                    Cab.dest_cnpj_cpf = CNPJ.Equals("null") ? null : edtCpf.Text.Trim();
                    Cab.dest_email = Email.Equals("null") ? null : edtEmail.Text.Trim();
                }
            }

            // Cashback is looked up by the unquoted document, and UsarCashBack runs only for a
            // positive balance.
            if (!CNPJ.Equals("null"))
            {
                apps.ValorCashBack = await sClifor.BuscaValorCashBack(apps.StrConn, CNPJ.Replace("'", ""));
                if (apps.ValorCashBack > 0) UsarCashBack();
            }
        }

        /// <summary>
        /// Saves the current document and e-mail to the row with id_nfe. It does not format the
        /// document, relink the customer, touch the in-memory headers, or check sNfeCab.ListNFeCab
        /// first.
        /// </summary>
        private async void EdtEmail_LostFocus(object sender, RoutedEventArgs e)
        {// CASO O CLIENTE ESQUEÇA DE ALTERAR O E-MAIL, DEIXA SALVO
            string CNPJ;
            if (edtCpf.Text.Trim().Equals("___.___.___-__") || edtCpf.Text.Trim().Equals("")) CNPJ = "null"; else CNPJ = "'" + edtCpf.Text.Trim().Replace("'", "''") + "'";
            string Email;
            if (edtEmail.Text.Trim().Equals("")) Email = "null"; else Email = "'" + edtEmail.Text.Trim().Replace("'", "''") + "'";
            await Update.ExcSql(apps.StrConn, "update nfe_cabecalho set dest_cnpj_cpf=" + CNPJ + ", dest_email=" + Email + " where id ='" + id_nfe.ToString() + "'");
        }
    }
}
