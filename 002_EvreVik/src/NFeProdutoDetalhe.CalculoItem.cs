/*
 * Computes the per-item tax values on an NF-e product detail form from its input controls: item
 * total, discount, IPI, PIS, COFINS, the interstate destination ICMS values, and the ICMS and
 * ICMS-ST bases. CalcTotalItem and Calc_vICMS_BC return without changing anything unless the
 * tgCalculoAutomatico toggle is on. Calc_vICMS_BC asks sAuxNFe.CalcularST whether the CFOP needs
 * ST. It then picks a base formula from the company CRT, the CST kept in edtCSTDesc.Tag and the
 * reduction rates. It writes the results into the shared vICMS_BC field and the base text boxes,
 * and finally awaits Calc_vICMS.
 */
using System;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Npgsql;
using Selects;
using SharedVariables;
using ViewModel;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace EvreVik
{
    public partial class NFeProdutoDetalhe
    {
        private void edtpIPIDevolucao_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int CONSTANTE_VALOR_PARA_DIVISAO = 100;
            if (edtValIPI.Value != null && edtpIPIDevolucao.Value != null)
            {
                // Returned IPI is the IPI value times the return percentage over 100, truncated to
                // two decimals by Aux.TruncarDStr; e.g. 50 × 40 / 100 = 20. Nothing changes while
                // either control is empty.
                edtIPIDevolvido.Text = Aux.TruncarDStr(Aux.ConverterParaDecimal((
                    (edtValIPI.Value) *
                    ((decimal)(edtpIPIDevolucao.Value)) /
                    CONSTANTE_VALOR_PARA_DIVISAO)
                    .ToString()), 2);
            }
        }

        #region "CALCULOS AUTOMATICOS"
        private void CalcTotalItem()
        {
            if (!tgCalculoAutomatico.Toggled1)
                return;

            #region "CALCULO PRINCIPAL"
            edtTotal.Value = edtValorUnit.Value * edtQtd.Value;

            // prc_desconto is used as a fraction, not a percentage: 0.1 on a total of 200 gives a
            // discount of 20. When it is zero or less, the discount already in the field is kept.
            if (prc_desconto > 0)
                edtDesconto.Value = edtTotal.Value * prc_desconto;

            // A blank or "NT" IPI rate becomes "0", so the rate parsed further down is zero.
            if (edtAliqIPI.Text.Trim().Equals("") || edtAliqIPI.Text.Trim().Equals("NT"))
                edtAliqIPI.Text = "0";

            if (edtAliqPIS.Text.Trim().Equals(""))
                edtAliqPIS.Text = "0";

            edtBCIPI.Value = edtTotal.Value;

            // With CRT 1 or 4, IPI is zeroed unless the CFOP is 5411 or 6411; for those two it
            // keeps its current value. Other CRTs apply the rate as a percent: a base of 1000 at
            // 10 gives 100.
            if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
            {
                #region "CFOP 5411 - Devolução de compra para comercialização
                int CFOP = Aux.StringToInt(edtCFOPCod.Text);
                if (CFOP != 5411 && CFOP != 6411)
                    edtValIPI.Value = 0;
                #endregion
            }
            else
                edtValIPI.Value = edtBCIPI.Value * (Aux.ConverterParaDecimal(edtAliqIPI.Text) / 100);

            edtValIPI.Text = string.Format(cultura, "{0:C2}", edtValIPI.Value);
            #endregion

            #region "PIS"
            // PIS and COFINS are recalculated only when their CST flags allow it; otherwise the
            // values already entered stay unchanged.
            if (PIS_CST_Calcular)
            {
                edtPISBC.Value = edtTotal.Value;
                edtValPIS.Value = edtPISBC.Value * (Aux.ConverterParaDecimal(edtAliqPIS.Text) / 100);
                edtValPIS.Text = string.Format(cultura, "{0:C2}", edtValPIS.Value);
            }
            #endregion

            #region "COFINS"
            if (COFINS_CST_Calcular)
            {
                edtBCCofins.Value = edtTotal.Value;
                edtValCofins.Value = edtBCCofins.Value * (Aux.ConverterParaDecimal(edtAliqCofins.Text) / 100);
                edtValCofins.Text = String.Format(cultura, "{0:C2}", edtValCofins.Value);
            }
            #endregion

            #region "VALORES ICMS UF DEST"
            // Runs only when id_dest is 2, ind_final is 1 and ind_ie_dest is 9. Both destination
            // bases take the truncated item total before the three dependent calculations run in
            // order.
            if (NfeCab.id_dest == 2 && NfeCab.ind_final == 1 && NfeCab.ind_ie_dest == 9)
            {
                edt_vBCUFDest.Text = Aux.TruncarDStr((decimal)edtTotal.Value, 2);
                edt_vBCFCPUFDest.Text = Aux.TruncarDStr((decimal)edtTotal.Value, 2);

                CalcvFCPUFDest();
                CalcvICMSUFDest();
                CalcvICMSUFRemet();
            }
            #endregion
        }
        #endregion

        #region "CALC BCST"
        /// <summary>
        /// Leaving the MVA or ST rate field recalculates the bases only when ICMS_BC_Calcular is
        /// set.
        /// </summary>
        private async void EdtMVA_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ICMS_BC_Calcular)
                await Calc_vICMS_BC();
        }

        private async void edtAliqICMSST_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ICMS_BC_Calcular)
                await Calc_vICMS_BC();
        }

        /// <summary>
        /// Returns false when automatic calculation is off, when the CST tag is empty on the main
        /// branch, or when an exception occurs. Otherwise it returns true after Calc_vICMS has
        /// finished.
        /// </summary>
        private async Task<Boolean> Calc_vICMS_BC()
        {
            if (!tgCalculoAutomatico.Toggled1)
                return false;

            try
            {
                Boolean CalculaST = await sAuxNFe.CalcularST(SharedVariables.apps.StrConn, edtCFOPCod.Text);

                #region "CALCULO ST"
                // Stays zero unless the CST 10/70 or CalculaST path below sets it, so edtValBCST
                // then shows zero.
                decimal vICMS_BC_ST = 0;

                #region "REDUÇÃO DE BC PARA ST"
                decimal AliqReduBC = 0;
                decimal AliqReduBC_ST = 0;

                // A blank reduction field counts as a 0% reduction.
                if (!edtAliqReduBC.Text.Trim().Equals(""))
                    AliqReduBC = Aux.ConverterParaDecimal(edtAliqReduBC.Text);

                if (!edtAliqICMsReduST.Text.Trim().Equals(""))
                    AliqReduBC_ST = Aux.ConverterParaDecimal(edtAliqICMsReduST.Text);
                #endregion

                #region "CAL.VALOR BASE"
                // This branch is taken when CRT is 2 or 3, when CalculaST is true, when AliqReduBC
                // is above zero, or when the client CRT is 3 on a "GARANTIA" note.
                if (
                        !(SharedVariables.apps.CRT != 3 &&
                        SharedVariables.apps.CRT != 2 &&
                        !CalculaST &&
                        AliqReduBC <= 0.0M)
                        || (SharedVariables.apps.Cliente_CRT == 3
                        && TipoDeNFe.Equals("GARANTIA"))
                    )
                {
                    if (edtCSTDesc.Tag == null || string.IsNullOrEmpty(edtCSTDesc.Tag.ToString()))
                        return false;

                    // CST 60 writes its zero base here directly, because the later write skips a
                    // zero base.
                    if (edtCSTDesc.Tag.Equals("60"))
                    {
                        vICMS_BC = 0;
                        edtValBC.Text = string.Format(cultura, "{0:C3}", vICMS_BC);
                    }
                    else if (edtCSTDesc.Tag.Equals("10") || edtCSTDesc.Tag.Equals("20")
                        || edtCSTDesc.Tag.Equals("70") || CalculaST
                        || edtCSTDesc.Tag.Equals("900") && AliqReduBC > 0)
                    {
                        // Example: 10 × 20 = 200, plus 10 freight minus 10 discount gives 200. A
                        // 20% base reduction then leaves 160.
                        vICMS_BC = (decimal)(edtQtd.Value * edtValorUnit.Value + edtSeguro.Value + edtFrete.Value + edtOutrasDesp.Value + edtValorII.Value - edtDesconto.Value);

                        vICMS_BC = vICMS_BC - (vICMS_BC * (AliqReduBC / 100));
                        
                        #region "CALC BC ST"
                        if (edtCSTDesc.Tag.Equals("10") ||
                        edtCSTDesc.Tag.Equals("70") || CalculaST)
                        {
                            decimal MVA = Aux.ConverterParaDecimal(edtMVA.Text);
                            // The ST base also adds IPI and applies the MVA markup: (200 + 20 IPI)
                            // × (1 + 40/100) = 308. For CST 70 the ST reduction rate is then taken
                            // off.
                            vICMS_BC_ST = (decimal)(
                                (edtQtd.Value * edtValorUnit.Value +
                                edtSeguro.Value +
                                edtFrete.Value +
                                edtOutrasDesp.Value +
                                edtValorII.Value +
                                edtValIPI.Value -
                                edtDesconto.Value) *
                                (1 + (MVA / 100)));

                            if (edtCSTDesc.Tag.Equals("70"))
                                vICMS_BC_ST = vICMS_BC_ST - (vICMS_BC_ST * (AliqReduBC_ST / 100));
                        }
                        #endregion
                    }
                    else
                    {
                        // Other CSTs use the gross sum, with no discount and no reduction.
                        vICMS_BC = (decimal)(edtQtd.Value * edtValorUnit.Value + edtSeguro.Value + edtFrete.Value + edtOutrasDesp.Value + edtValorII.Value);
                    }
                }
                else
                { 
                    // With CRT other than 1 or 4, vICMS_BC keeps whatever value the field already
                    // held.
                    if (SharedVariables.apps.CRT == 1 ||
                    SharedVariables.apps.CRT == 4)
                {
                    vICMS_BC = (decimal)(edtQtd.Value * edtValorUnit.Value + edtSeguro.Value + edtFrete.Value + edtOutrasDesp.Value + edtValorII.Value);

                    // CASO A DEVOLUÇÃO SEJA COM VALOR DE IPI E O VALOR ESTEJA MARCADO
                    if(TipoDeNFe.Equals("D") && Aux.ConverterParaDecimal(edtIPIDevolvido.Text) > 0)
                    {
                        // On a return note ("D"), the returned IPI typed in edtIPIDevolvido is
                        // added to the base.
                        vICMS_BC = (decimal)(edtQtd.Value * edtValorUnit.Value + edtSeguro.Value + edtFrete.Value + edtOutrasDesp.Value + edtValorII.Value);
                        vICMS_BC += Aux.ConverterParaDecimal(edtIPIDevolvido.Text);
                    }
                }
                }

                // When PessoaFisica is set, the item IPI is added to whichever base was chosen.
                if (SharedVariables.apps.PessoaFisica)
                    vICMS_BC = vICMS_BC + (decimal)edtValIPI.Value;
                #endregion

                // A zero base leaves edtValBC's previous text in place. The base is shown with
                // three decimals and the ST base with two.
                if (vICMS_BC != 0)
                    edtValBC.Text = string.Format(cultura, "{0:C3}", vICMS_BC);

                edtValBCST.Text = string.Format(cultura, "{0:C2}", vICMS_BC_ST);

                await Calc_vICMS();
                return true;
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure is emailed with the full exception text, shown to the user, and
                // reported as false.
                email.EnviaErro("NFeProdutoDetalhe - Calc_vICMS_BC() \r\n\r\n", ex.ToString());
                System.Windows.MessageBox.Show(ex.ToString());
                return false;
            }

        }

        private void OperacaoComReducaoBaseCalculo()
        {
        }
        #endregion
    }
}
