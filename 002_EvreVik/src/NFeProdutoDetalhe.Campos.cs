/*
 * Keeps one tax-invoice line item consistent while the user edits it, and serialises it to a JSON
 * text on request. Most handlers fire on LostFocus: each sets an empty field to 0, then reruns the
 * calculation chain. That chain is item total, then ICMS base (only while ICMS_BC_Calcular is
 * set), then IPI, PIS and COFINS, and the total tax last. Key handlers let Enter move focus
 * forward and limit the manufacturer id field to digits. The selected scale option decides whether
 * that id field can be edited. CriaJsonStringProduto reads the controls once these handlers have
 * left them in their final state.
 */
using Dropbox.Api.Files;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;
using Button = System.Windows.Controls.Button;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataGrid = System.Windows.Controls.DataGrid;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for NFeProdutoDetalhe.xaml
    /// </summary>
    public partial class NFeProdutoDetalhe : Window
    {
        /// <summary>
        /// Builds a one-element JSON array by plain string concatenation, so every value, numbers
        /// included, is written as a quoted string. Only descricao and inf_adprod pass through
        /// Aux.EscapaJson. Other typed text is inserted as typed. Money values go through
        /// Aux.TruncarDStr with 2 places, except vcredicmssn, which uses 4. The parameters carry
        /// values the caller has already computed, such as the unit and total tax.
        /// </summary>
        private string CriaJsonStringProduto(string UnidadeUso, string vTotTrib, string icms_cst, string MotIcmsDeson, string ind_escala, string cnpj_fab)                      
        {             
            // A thrown exception is shown to the user and the method returns "". Causes include
            // Substring on an empty combo text and Value.Value on a numeric control holding null.
            try
            {
                string RetValue = "";

                // Several keys share one source: qtd and qtd_trib, cod_barra and ean_trib, unid
                // and unid_trib, and voutros and voutro (edtOutrasDesp). An empty xped or
                // nitem_ped is written as the quoted text "null", not JSON null. orig takes the
                // first character of its combo, and the CST fields take the first two. For
                // example, a CST combo text starting "50" gives "50". modbc and modbcst are combo
                // indexes, so they become "-1" when nothing is selected.
                RetValue = "[{\"id\":\"" + id_detalhe.ToString() + "\"," +
                "\"cod_barra\":\"" + edtCEAN.Text + "\"," +
                "\"descricao\":\"" + Aux.EscapaJson(edtDesc.Text) + "\"," +
                 "\"ncm\":\"" + edtNCMCod.Text + "\"," +
                 "\"cest\":\"" + edtCest.Text + "\"," +
                 "\"cfop_nfe\":\"" + edtCFOPCod.Text + "\"," +
                 "\"unid\":\"" + UnidadeUso + "\"," +
                 "\"qtd\":\"" + Aux.ReplaceVirgula(edtQtd.Text) + "\"," +
                 "\"val_unit\":\"" + Aux.ReplaceVirgula(edtValorUnit.Text) + "\"," +
                 "\"valor_total\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtTotal.Text),2) + "\"," +
                 "\"ean_trib\":\"" + edtCEAN.Text + "\"," +
                 "\"unid_trib\":\"" + UnidadeUso + "\"," +
                 "\"qtd_trib\":\"" + Aux.ReplaceVirgula(edtQtd.Text) + "\"," +
                 "\"vdesc\":\"" + Aux.ReplaceVirgula(edtDesconto.Text) + "\"," +                  
                 "\"valor_total_trib\":\"" + vTotTrib + "\"," +
                 "\"voutros\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtOutrasDesp.Text),2) + "\"," +
                 "\"xped\":\"" + (edtxPed.Text.Trim().Equals("") ? "null" : edtxPed.Text.Trim()) + "\"," +
                 "\"nitem_ped\":\"" + (edtnPed.Text.Trim().Equals("") ? "null" : edtnPed.Text.Trim()) + "\"," +
                 "\"inf_adprod\":\"" + Aux.EscapaJson(edtInfoComple.Text.Trim().Replace(Environment.NewLine, "")) + "\"," +
                 "\"orig\":\"" + cbxOrigem.Text.Substring(0, 1) + "\"," +
                 "\"icms_cst\":\"" + icms_cst + "\"," +
                 //ICMS Normal ST   
                 "\"modbc\":\"" + cbxModBC.SelectedIndex.ToString() + "\"," +
                 "\"predbc\":\"" + Aux.ReplaceVirgula(edtAliqReduBC.Text) + "\"," +
                 "\"vbc\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtValBC.Text), 2) + "\"," +
                 "\"picms\":\"" + Aux.ReplaceVirgula(edtAliqICMsNormal.Text) + "\"," +
                 "\"vicms\":\"" + Aux.TruncarDStr(edtValorICMS.Value.Value, 2) + "\"," +
                 "\"icms_vicmsdeson\":\"" + Aux.TruncarDStr(edtValorICMSDeson.Value.Value, 2) + "\"," +
                 "\"mot_des_icms\":\"" + MotIcmsDeson + "\"," +
                 "\"modbcst\":\"" + cbxModBCST.SelectedIndex.ToString() + "\"," +
                 "\"pmvast\":\"" + Aux.ReplaceVirgula(edtMVA.Text) + "\"," +
                 "\"icms_vbcstret\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtvBCSTRet.Text), 2) + "\"," +
                 "\"icms_vicmsstret\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtvICMSSTRet.Text), 2) + "\"," +
                 "\"predbcst\":\"" + Aux.ReplaceVirgula(edtAliqICMsReduST.Text) + "\"," +
                 "\"vbcst\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtValBCST.Text), 2) + "\"," +
                 "\"picmsst\":\"" + Aux.ReplaceVirgula(edtAliqICMSST.Text) + "\"," +
                 "\"icms_pst\":\"" + Aux.ReplaceVirgula(edtpST.Text) + "\"," +
                 "\"vicmsst\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtValorICMSST.Text), 2) + "\"," +               

                 "\"cenq\":\"" + edtCodEnqIPI.Text + "\"," +
                 "\"ipi_cst\":\"" + cbxCST_IPI.Text.Substring(0, 2) + "\"," +
                 "\"ipi_pipi\":\"" + Aux.ReplaceVirgula(edtAliqIPI.Text) + "\"," +
                 "\"ipi_bc\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtBCIPI.Text),2) + "\"," +
                 "\"ipi_vipi\":\"" + Aux.ReplaceVirgula(edtValIPI.Text) + "\"," +
                 "\"ipi_ex\":\"" + Aux.StringToInt(edtEXTIPI.Text).ToString() + "\"," +
                
                 "\"pis_cst\":\"" + cbxCST_PIS.Text.Substring(0, 2) + "\"," +
                 "\"pis_vbc\":\"" + Aux.TruncarDStr(edtPISBC.Value.Value,2) + "\"," +
                 "\"pis_ppis\":\"" + Aux.ReplaceVirgula(edtAliqPIS.Text) + "\"," +
                 "\"pis_vpis\":\"" + Aux.TruncarDStr(edtValPIS.Value.Value,2) + "\"," +
                
                 "\"cofins_cst\":\"" + cbxCST_Cofins.Text.Substring(0, 2) + "\"," +
                 "\"cofins_vbc\":\"" + Aux.TruncarDStr(edtBCCofins.Value.Value,2) + "\"," +
                 "\"cofins_pcofins\":\"" + Aux.ReplaceVirgula(edtAliqCofins.Text) + "\"," +
                 "\"cofins_vcofins\":\"" + Aux.TruncarDStr(edtValCofins.Value.Value,2) + "\"," +

                 "\"nfci\":\"" + edtnFCI.Text.Trim() + "\"," +

                 "\"vseg\":\"" + Aux.TruncarDStr(edtSeguro.Value.Value,2) + "\"," +
                 "\"vfrete\":\"" + Aux.TruncarDStr(edtFrete.Value.Value,2) + "\"," +
                 "\"voutro\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtOutrasDesp.Text),2) + "\"," +                 
                 "\"pcredsn\":\"" + Aux.ReplaceVirgula(edtAliqCerdICMS.Text) + "\"," +
                 "\"vcredicmssn\":\"" + Aux.TruncarDStr(edtValCredICMS.Value.Value, 4) + "\"," +

                "\"vii\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtValorII.Text),2) + "\"," +
                "\"peso_liq\":\"" + Aux.ReplaceVirgula(edtPesoL.Text) + "\"," +
                "\"ind_escala\":\"" + ind_escala + "\"," +
                "\"ipi_pdevol\":\"" + edtpIPIDevolucao.Value.ToString() + "\"," +
                "\"ipi_vipidevol\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtIPIDevolvido.Text),2) + "\"," +

                "\"vbc_uf_dest\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_vBCUFDest.Text), 2) + "\"," +
                "\"vbc_fcpuf_dest\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_vBCFCPUFDest.Text), 2) + "\"," +
                "\"pfcp_uf_dest\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_pFCPUFDest.Text), 2) + "\"," +
                "\"picms_uf_dest\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_pICMSUFDest.Text), 2) + "\"," +
                "\"picms_inter\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_pICMSInter.Text), 2) + "\"," +
                "\"picms_inter_part\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_pICMSInterPart.Text), 2) + "\"," +
                "\"vfcp_uf_dest\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_vFCPUFDest.Text), 2) + "\"," +
                "\"vicms_uf_dest\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_vICMSUFDest.Text), 2) + "\"," +
                "\"vicms_uf_remet\":\"" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_vICMSUFRemet.Text), 2) + "\", " +

                "\"calc_auto\":\"" + tgCalculoAutomatico.Toggled1.ToString() + "\", " +

                "\"cnpj_fab\":\"" + cnpj_fab + "\"}]";
                // Reached only when every control was read without throwing.
                return RetValue;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }

            // An empty string tells the caller that serialisation failed.
            return "";
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it and makes ShowDialog
        /// return false.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// The product id is handed to the editor through shared state,
        /// SharedVariables.apps.id_produto. It is reset to 0 on both outcomes so a later opening
        /// does not see a stale id.
        /// </summary>
        private void btnprodu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SharedVariables.apps.id_produto = id_prod;
                // The editor shares this window's owner instead of being owned by this window.
                var cadProduto = new cad_produto { Owner = Owner };

                if (cadProduto.ShowDialog() == true)
                {
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        System.Threading.Thread.CurrentThread.IsBackground = true;
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                        }));
                    })).Start();
                    // The reset happens on the calling thread, right after the background thread
                    // is started.
                    SharedVariables.apps.id_produto = 0;
                }
                else
                {
                    SharedVariables.apps.id_produto = 0;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selecting the whole text on focus means the first keystroke replaces the rate instead of
        /// appending to it.
        /// </summary>
        private void edtAliqICMsNormal_GotFocus(object sender, RoutedEventArgs e)
        {
            edtAliqICMsNormal.Select(0, edtAliqICMsNormal.Text.Length);
        }

        /// <summary>
        /// Enter acts like Tab by moving focus to the next control in tab order. Other keys do
        /// nothing here.
        /// </summary>
        private void edtQtd_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Key.Equals(Key.Return))
            {
            }
            else
            {
                // The as cast yields null when the sender is not a FrameworkElement, hence the
                // guard.
                FrameworkElement oControl = sender as FrameworkElement;
                if (oControl != null)
                    oControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Same Enter-as-Tab behaviour as edtQtd_KeyUp, written with an early return.
        /// </summary>
        private void cbxUniUso_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Key.Equals(Key.Return))
                return;

            FrameworkElement oControl = sender as FrameworkElement;
            if (oControl != null)
                oControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Same Enter-as-Tab behaviour for the unit value.
        /// </summary>
        private void edtValorUnit_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Key.Equals(Key.Return))
                return;

            FrameworkElement oControl = sender as FrameworkElement;
            if (oControl != null)
                oControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Same Enter-as-Tab behaviour for the discount.
        /// </summary>
        private void edtDesconto_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Key.Equals(Key.Return))
                return;

            FrameworkElement oControl = sender as FrameworkElement;
            if (oControl != null)
                oControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Same Enter-as-Tab behaviour for the item total.
        /// </summary>
        private void edtTotal_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Key.Equals(Key.Return))
                return;

            FrameworkElement oControl = sender as FrameworkElement;
            if (oControl != null)
                oControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// The extra grid is hidden only when the value equals 0. A null Value makes the lifted
        /// comparison false, so the grid stays visible.
        /// </summary>
        private void edtValorICMSDeson_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtValorICMSDeson.Value ==0)
                GridIcmDeson.Visibility = Visibility.Collapsed;
            else
                GridIcmDeson.Visibility = Visibility.Visible;
        }

        private void btnValorII_Click(object sender, RoutedEventArgs e)
        {
            edtValorII.IsOpen = true;
        }

        private void btnValorICMSDeson_Click(object sender, RoutedEventArgs e)
        {
            edtValorICMSDeson.IsOpen = true;
        }

        /// <summary>
        /// Allows only digit keys. Every other key, including editing and navigation keys, is
        /// marked handled and suppressed.
        /// </summary>
        private void edtCnpjFab_KeyDown(object sender, KeyEventArgs e)
        {
            int key = (int)e.Key;

            // Key.D0 to Key.D9 are consecutive enum values, so this range covers exactly the ten
            // top-row digits. The NumPad range below works the same way.
            if ((((int)e.Key) >= (int)Key.D0 && (((int)e.Key) <= (int)Key.D9)))
            {
                e.Handled = false;
                return;
            }

            if ((((int)e.Key) >= (int)Key.NumPad0 && (((int)e.Key) <= (int)Key.NumPad9)))
            {
                e.Handled = false;
                return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Dots, dashes and slashes are stripped before counting. Exactly 11 digits get the
        /// 11-digit mask. For example, "01234567890" parses to 1234567890 and formats as
        /// "012.345.678-90", so the mask restores the leading zero.
        /// </summary>
        private void edtCnpjFab_LostFocus(object sender, RoutedEventArgs e)
        {
            ulong cnpjNum;
            if (edtCnpjFab.Text.Trim().Replace(".", "").Replace("-", "").Replace("/", "").Length == 11)
            {
                if (ulong.TryParse(edtCnpjFab.Text.Trim().Replace(".", "").Replace("-", "").Replace("/", ""), out cnpjNum))
                    edtCnpjFab.Text = cnpjNum.ToString(@"000\.000\.000\-00");
            }
            else
            {
                // Any other non-empty length gets the CNPJ mask, left-padded with zeros to 14
                // digits. Non-digit text or a number beyond UInt64 is left as typed.
                if (!edtCnpjFab.Text.Trim().Equals("") && ulong.TryParse(edtCnpjFab.Text.Trim().Replace(".", "").Replace("-", "").Replace("/", ""), out cnpjNum))
                {
                    // Example: "1234567890123" (13 digits) becomes "01.234.567/8901-23".
                    edtCnpjFab.Text = cnpjNum.ToString(@"00\.000\.000\/0000\-00");
                }
            }
        }

        /// <summary>
        /// Index -1 or 0 locks the manufacturer id field and index 1 unlocks it; any other index
        /// leaves the field as it was. Util.TrocaCor gets false when locking and true when
        /// unlocking.
        /// </summary>
        private void cbxEscala_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxEscala.SelectedIndex == -1)
            {
                edtCnpjFab.IsReadOnly = true;
                Util.TrocaCor(edtCnpjFab, false);
            }

            //Produção Própria
            if (cbxEscala.SelectedIndex == 0)
            {
                edtCnpjFab.IsReadOnly = true;
                Util.TrocaCor(edtCnpjFab, false);
            }
            //Produção de Terceiros
            if (cbxEscala.SelectedIndex == 1)
            {
                edtCnpjFab.IsReadOnly = false;
                Util.TrocaCor(edtCnpjFab, true);
            }
        }

        /// <summary>
        /// An empty base becomes "0" before recalculating. Calc_vICMS is awaited so Calc_vTotTrib
        /// runs only after the ICMS step has finished.
        /// </summary>
        private async void edtValBC_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtValBC.Text.Equals("")) edtValBC.Text = "0";
            await Calc_vICMS();
            Calc_vTotTrib();
        }

        /// <summary>
        /// Pattern shared by insurance, freight, other expenses and import tax: null becomes 0, the
        /// ICMS base is rebuilt only while ICMS_BC_Calcular is set, then the total tax is
        /// recomputed.
        /// </summary>
        private async void edtSeguro_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtSeguro.Value.HasValue) edtSeguro.Value = 0;
            if (ICMS_BC_Calcular) await Calc_vICMS_BC();
            Calc_vTotTrib();
        }

        private async void edtFrete_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtFrete.Value.HasValue) edtFrete.Value = 0;
            if (ICMS_BC_Calcular) await Calc_vICMS_BC();
            Calc_vTotTrib();
        }

        private async void edtOutrasDesp_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtOutrasDesp.Value.HasValue) edtOutrasDesp.Value = 0;
            if (ICMS_BC_Calcular) await Calc_vICMS_BC();
            Calc_vTotTrib();
        }

        private async void edtValorII_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtValorII.Value.HasValue) edtValorII.Value =0;
            if (ICMS_BC_Calcular) await Calc_vICMS_BC();
            Calc_vTotTrib();
        }       

        /// <summary>
        /// The IPI handlers also run CalculoIPI between the base step and the total tax, so IPI
        /// sees the updated base.
        /// </summary>
        private async void edtBCIPI_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtBCIPI.Value.HasValue) edtBCIPI.Value = 0;
            if (ICMS_BC_Calcular) await Calc_vICMS_BC();
            CalculoIPI();
            Calc_vTotTrib();
        }

        /// <summary>
        /// An empty rate becomes the text "0" so the calculations do not read an empty field.
        /// </summary>
        private async void edtAliqIPI_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtAliqIPI.Text.Equals(""))
                edtAliqIPI.Text = "0";

            if (ICMS_BC_Calcular) await Calc_vICMS_BC();
            CalculoIPI();
            Calc_vTotTrib();
        }

        private async void edtValIPI_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtValIPI.Value.HasValue) edtValIPI.Value = 0;
            if (ICMS_BC_Calcular) await Calc_vICMS_BC();
            CalculoIPI();
            Calc_vTotTrib();
        }

        private async void edtAliqICMsNormal_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtAliqICMsNormal.Text.Equals(""))
                edtAliqICMsNormal.Text = "0";

            await Calc_vICMS();
            Calc_vTotTrib();
        }

        /// <summary>
        /// A null or negative quantity is reset to 0 (for example, -3 becomes 0). The whole chain
        /// then runs in dependency order: item total, ICMS base, IPI, PIS, COFINS, and
        /// Calc_vTotTrib last.
        /// </summary>
        private async void edtQtd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtQtd.Value.HasValue || edtQtd.Value < Convert.ToDecimal(0))
                edtQtd.Value = 0;

            CalcTotalItem();
            if (ICMS_BC_Calcular) await Calc_vICMS_BC();
            CalculoIPI();
            CalculoPIS();
            CalculoCOFINS();
            Calc_vTotTrib();
        }

        /// <summary>
        /// Same reset and full recalculation chain as the quantity handler, for the unit value.
        /// </summary>
        private async void edtValorUnit_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtValorUnit.Value.HasValue || edtValorUnit.Value < Convert.ToDecimal(0))
                edtValorUnit.Value = 0;            

            CalcTotalItem();
            if (ICMS_BC_Calcular) await Calc_vICMS_BC();
            CalculoIPI();
            CalculoPIS();
            CalculoCOFINS();
            Calc_vTotTrib();
        }

        /// <summary>
        /// A discount is rejected when it exceeds quantity times unit value. For example, with 2 ×
        /// 10.00 the limit is 20.00, so 25 resets to 0. If quantity or unit value is null, the
        /// product is null and the check is skipped. This handler recomputes only the item total,
        /// not the taxes.
        /// </summary>
        private async void edtDesconto_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtDesconto.Value.HasValue || edtDesconto.Value < Convert.ToDecimal(0))
                edtDesconto.Value = 0;

            if (edtDesconto.Value > edtQtd.Value * edtValorUnit.Value)
            {
                MessageBox.Show("O Valor de desconto não pode ser maior que o valor total do produto!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtDesconto.Value = 0;
            }

            // The prompt appears when a stored promotional discount exists and the field is now
            // zero or negative. Answering No leaves prc_desconto unchanged, so the question
            // returns on the next focus loss.
            if (prc_desconto > 0 && edtDesconto.Value <= 0)
            {//Desconto Promocional deste produto que existia no banco foi alterado
                MessageBoxResult result = MessageBox.Show("Deseja apagar o Desconto Promocional para este Produto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        //Edita o valor desse campo para 0 (Zero) no DB
                        if (await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set prc_desconto ='0' where id ='" + id_detalhe.ToString() + "';"))
                        {
                            prc_desconto = 0;
                            edtDesconto.Value = 0;
                        }
                        break;
                }
            }

            CalcTotalItem();
        }

        /// <summary>
        /// Only the item total is recomputed here; the taxes are left as they are.
        /// </summary>
        private void edtTotal_LostFocus(object sender, RoutedEventArgs e)
        {
            CalcTotalItem();
        }
        
        /// <summary>
        /// PIS and COFINS edits recompute only their own tax and the total tax. They do not touch
        /// the ICMS base.
        /// </summary>
        private void edtPISBC_LostFocus(object sender, RoutedEventArgs e)
        {

            if (!edtPISBC.Value.HasValue)
                edtPISBC.Value = 0;

            CalculoPIS();
            Calc_vTotTrib();
        }

        /// <summary>
        /// An empty PIS rate becomes "0" before the PIS step.
        /// </summary>
        private void edtAliqPIS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtAliqPIS.Text.Equals(""))
                edtAliqPIS.Text = "0";

            CalculoPIS();
            Calc_vTotTrib();
        }

        private void edtValPIS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtValPIS.Value.HasValue)
                edtValPIS.Value = 0;

            CalculoPIS();
            Calc_vTotTrib();
        }

        private void edtBCCofins_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtBCCofins.Value.HasValue)
                edtBCCofins.Value = 0;

            CalculoCOFINS();
            Calc_vTotTrib();
        }

        /// <summary>
        /// An empty COFINS rate becomes "0" before the COFINS step.
        /// </summary>
        private void edtAliqCofins_LostFocus(object sender, RoutedEventArgs e)
        {
            if (edtAliqCofins.Text.Equals(""))
                edtAliqCofins.Text = "0";

            CalculoCOFINS();
            Calc_vTotTrib();
        }

        private void edtValCofins_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!edtValCofins.Value.HasValue)
                edtValCofins.Value = 0;

            CalculoCOFINS();
            Calc_vTotTrib();
        }

        private void btnExcluiST_Click(object sender, RoutedEventArgs e)
        {
            LimpaValoresST();
        }

        /// <summary>
        /// Clears the ST group. The mode combo goes to -1, so the JSON later writes modbcst as
        /// "-1", and every ST amount and rate is set to the text "0". The other ICMS fields are not
        /// touched.
        /// </summary>
        private void LimpaValoresST()
        {
            cbxModBCST.SelectedIndex = -1;
            edtvBCSTRet.Text = "0";
            edtvICMSSTRet.Text = "0";
            edtMVA.Text = "0";
            edtValBCST.Text = "0";
            edtAliqICMsReduST.Text = "0";
            edtAliqICMSST.Text = "0";
            edtValorICMSST.Text = "0";
            edtpST.Text = "0";
        }

    }
}
