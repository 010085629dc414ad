/*
 * Calculates the ICMS fields of one product line in the NFeProdutoDetalhe window from its text
 * boxes, and does nothing while the tgCalculoAutomatico toggle is off. Calc_vICMS reads the CRT
 * from SharedVariables.apps, the CST code in edtCSTDesc.Tag and the CFOP typed in edtCFOPCod, then
 * writes the ICMS, ST and credit values or zeroes base fields. The LostFocus handlers for the
 * destination-state fields recompute the FCP or destination ICMS and then call CalcvICMSUFRemet.
 * Choosing a CST in the BuscaCST dialog stores its code in edtCSTDesc.Tag, which is the value
 * Calc_vICMS tests.
 */
using EvreVik.Selects;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;
using System.Windows.Media.Effects;
using EvreVik.Email;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para NFProdutoDetalhe.xam  
    /// </summary>
    public partial class NFeProdutoDetalhe : Window
    {
        /// <summary>
        /// Returns false when automatic calculation is off, when the CST tag is empty in the CRT
        /// 2/3/ST branch, or when an exception occurs. Otherwise it returns true after updating the
        /// fields.
        /// </summary>
        private async Task<bool> Calc_vICMS()
        {
            if(!tgCalculoAutomatico.Toggled1)
                return false;
            try
            {
                // Disabled fields are forced to zero, so the conversions below read 0 instead of
                // an old value the user can no longer edit.
                if (!edtAliqICMsNormal.IsEnabled) edtAliqICMsNormal.Text = "0";
                if (!edtAliqReduBC.IsEnabled) edtAliqReduBC.Text = "0";
                if (!edtValBC.IsEnabled) edtValBC.Text = "0";
                if (!edtValorICMSDeson.IsEnabled) edtValorICMSDeson.Value = 0;
                // When this returns true for the CFOP, it forces entry into the branch below and
                // the ST calculation whatever the CST is.
                bool CalculaST = await sAuxNFe.CalcularST(SharedVariables.apps.StrConn, edtCFOPCod.Text);

                string CFOP = edtCFOPCod.Text.Trim();
                decimal Alicota = Aux.ConverterParaDecimal(edtAliqICMsNormal.Text);

                // vICMS_BC is the default base, and only a TipoDeNFe of "D" uses the typed base
                // instead. Example: a base of 200 at an aliquot of 18 gives 200 * 0.18 = 36.
                decimal vBC = vICMS_BC;
                if (TipoDeNFe.Equals("D"))
                {
                    vBC = Aux.ConverterParaDecimal(edtValBC.Text);
                }
                edtValorICMS.Value = vBC * (Alicota / 100);

                //-------------
                //Se for regra normal
                if (SharedVariables.apps.CRT == 3 || SharedVariables.apps.CRT == 2 || CalculaST == true)
                {
                    // Returning here also skips the CRT 1/4 credit step and the donation check
                    // further down.
                    if (edtCSTDesc.Tag == null || string.IsNullOrEmpty(edtCSTDesc.Tag.ToString()))
                        return false;

                    //---------------------
                    //SE FOR CST 10 e 70
                    if (edtCSTDesc.Tag.Equals("10") || edtCSTDesc.Tag.Equals("70") || CalculaST == true)
                    {
                        // The ST aliquot is filled only when it is blank or "0", and then only
                        // from the first "ICMS" entry in ListCentralImposto. An aliquot the user
                        // typed is kept.
                        if (edtAliqICMSST.Text.Equals("") || edtAliqICMSST.Text.Equals("0"))
                        {
                            //De acordo com a tabela central imposto irá buscar o perecntual
                            if (s_Central_Imp.ListCentralImposto != null)
                            {
                                foreach (ViewModel.classCentralImposto arq in s_Central_Imp.ListCentralImposto)
                                {
                                    if (arq.tipo.Equals("ICMS"))
                                    {
                                        edtAliqICMSST.Text = arq.pecentual.ToString();
                                        break;
                                    }
                                }
                            }
                        }
                        decimal AlicotaST = Aux.ConverterParaDecimal(edtAliqICMSST.Text);
                        decimal MVA = Aux.ConverterParaDecimal(edtMVA.Text);
                        decimal vBC_ST = Aux.ConverterParaDecimal(edtValBCST.Text);
                        // The ST value is vBC * MVA% * ST aliquot%, formatted as currency with
                        // cultura. Example: vBC 100, MVA 40 and aliquot 18 give 100 * 0.40 * 0.18
                        // = 7.20. An MVA of 0 yields 0.
                        edtValorICMSST.Text = String.Format(cultura, "{0:C2}", (vBC * (MVA / 100) * (AlicotaST / 100)));

                    }
                    //---------------------
                    //------------------------
                    //SE FOR CST 40 ou 41 Limpar o campo de valor de ICMS Desoneração
                    //para não gerar Tag na no XML
                    if (edtCSTDesc.Tag.Equals("40") || edtCSTDesc.Tag.Equals("41"))
                    {
                        // CST 40 and 41 zero the typed base. This runs even when the ST block
                        // above did not.
                        edtValBC.Text = "0";
                    }
                }
                //-------------------

                //-----------------
                //Se for lucro real ou presumido
                if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                {
                    //-----------------------
                    //Calcular o crédito do ICMS
                    if (edtCSTDesc.Tag != null && !string.IsNullOrEmpty(edtCSTDesc.Tag.ToString()))
                    {
                        // For CST 101 or 00, the credit is the base times the credit rate.
                        // Example: 500 * 2.5% = 12.50. Every other non-empty CST clears the
                        // credit.
                        if (edtCSTDesc.Tag.Equals("101") || edtCSTDesc.Tag.Equals("00"))
                        {
                            decimal AliqCred = Aux.ConverterParaDecimal(edtAliqCerdICMS.Text);
                            edtValCredICMS.Value = vICMS_BC * (AliqCred / 100);
                        }
                        else
                        {
                            edtAliqCerdICMS.Text = "0";
                            edtValCredICMS.Value = 0;
                            //IMPOSTOS INSENTOS - Zerar base de cálculo
                            if (edtCSTDesc.Tag.Equals("900") || edtCSTDesc.Tag.Equals("90"))
                            {
                                // The CFOP is re-read from the same box, so it matches the value
                                // taken at the start.
                                CFOP = edtCFOPCod.Text.Trim();
                                //Verificar se é um cfop de indenização
                                if (CFOP.Equals("5124") || CFOP.Equals("5125")
                                    || CFOP.Equals("6124") || CFOP.Equals("6125"))
                                {
                                    edtValBC.Text = "0";
                                    // For these four CFOPs with CST 90/900, the base is cleared
                                    // and the base-mode combo is set to item index 3.
                                    cbxModBC.SelectedIndex = 3;
                                }
                            }
                            if (edtCSTDesc.Tag.Equals("400") || edtCSTDesc.Tag.Equals("41"))
                            {
                                edtValBC.Text = "0";
                            }
                        }
                    }
                }
                // Se o CFOP for de Doação
                if (CFOP.Equals("5922") || CFOP.Equals("6922"))
                {
                    edtValBC.Text = "0";
                }

            }
            catch (Exception ex)
            {
                // Any exception is e-mailed with its full text, shown to the user, and makes the
                // method return false.
                email.EnviaErro("NFeProdutoDetalhe - edtValBC_LostFocus() \r\n\r\n", ex.ToString());
                MessageBox.Show(ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats the credit rule of Calc_vICMS when the rate field loses focus. CRT 2/3 always
        /// clears the credit, while other CRT values or an empty CST tag leave both fields
        /// unchanged.
        /// </summary>
        private void EdtAliqCerdICMS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!tgCalculoAutomatico.Toggled1)
                return;
            //Se for lucro real ou presumido
            if(SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
            {                 
                if(edtCSTDesc.Tag != null && !string.IsNullOrEmpty(edtCSTDesc.Tag.ToString()))
                {
                    if(edtCSTDesc.Tag.Equals("101") || edtCSTDesc.Tag.Equals("00"))
                    {
                        decimal AliqCred = Aux.ConverterParaDecimal(edtAliqCerdICMS.Text);
                        edtValCredICMS.Value = vICMS_BC * (AliqCred / 100);
                    }
                    else
                    {
                        edtAliqCerdICMS.Text = "0";
                        edtValCredICMS.Value = 0;
                    }
                }
            }
            else if (SharedVariables.apps.CRT == 3 || SharedVariables.apps.CRT == 2)
            {               
                edtAliqCerdICMS.Text = "0";
                edtValCredICMS.Value = 0;
            }            
        }

        

        /// <summary>
        /// The total adds IPI, COFINS, PIS and ICMS only. The ST value and the credit are not part
        /// of it.
        /// </summary>
        private void Calc_vTotTrib()
        {
            if (!tgCalculoAutomatico.Toggled1)
                return;

            edtValTotTribLT.Value = edtValIPI.Value + edtValCofins.Value + edtValPIS.Value + edtValorICMS.Value;
        }

        private void edtQtd_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void edt_vBCUFDest_LostFocus(object sender, RoutedEventArgs e)
        {
            // The FCP value is recalculated first, then the sender-state value is reset.
            CalcvFCPUFDest();
            CalcvICMSUFRemet();
        }

        private void edt_pICMSUFDest_LostFocus(object sender, RoutedEventArgs e)
        {
            CalcvICMSUFDest();
            CalcvICMSUFRemet();
        }

        private void edt_vFCPUFDest_LostFocus(object sender, RoutedEventArgs e)
        {
            CalcvFCPUFDest();
            CalcvICMSUFRemet();
        }

        /// <summary>
        /// Calculores referente a ICMS UF Destino e outros
        /// </summary>
        private void CalcvFCPUFDest()
        {
            // Blank fields become "0" before the toggle check, so they are normalized even when
            // automatic calculation is off. The FCP is vBCFCPUFDest * pFCPUFDest%, truncated to 2
            // decimals. Example: 1000 * 2% = 20.00.
            if (edt_vBCUFDest.Text.Equals(""))
                edt_vBCUFDest.Text = "0";

            if (edt_pICMSUFDest.Text.Equals(""))
                edt_pICMSUFDest.Text = "0";

            if (edt_vBCFCPUFDest.Text.Equals(""))
                edt_vBCFCPUFDest.Text = "0";

            if (edt_pFCPUFDest.Text.Equals(""))
                edt_pFCPUFDest.Text = "0";

            if (!tgCalculoAutomatico.Toggled1)
                return;


            edt_vFCPUFDest.Text = Aux.TruncarDStr((Aux.ConverterParaDecimal(edt_vBCFCPUFDest.Text) * (Aux.ConverterParaDecimal(edt_pFCPUFDest.Text) / 100)), 2);
        }

        /// <summary>
        /// This handler recomputes the destination ICMS, not the FCP, and only when automatic
        /// calculation is on.
        /// </summary>
        private void edt_vBCFCPUFDest_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!tgCalculoAutomatico.Toggled1)
                return;
            CalcvICMSUFDest();
            CalcvICMSUFRemet();
        }

        /// <summary>
        /// Evento opcional que verifica se o campo nPed so contem números
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edtnPed_KeyDown(object sender, KeyEventArgs e)
        {
            // Keystrokes are limited to integer digits, and the LostFocus check below catches text
            // that arrives another way.
            EditBox.ApenasNumerosInteiros(e);
        }

        private void edtnPed_LostFocus(object sender, RoutedEventArgs e)
        {
            // Verifica se o campo nPed so possui números
            if (!edtnPed.Text.Equals(""))
            {
                // Invalid text shows a message, switches myTabOutros to tab index 2 and clears the
                // field.
                if (!Aux.IsInteiro(edtnPed.Text))
                {
                    MessageBox.Show("O valor informado no campo \"Número do Item no Pedido de Compra\" não é valido. Informe apenas números!",
                        "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    myTabOutros.SelectedIndex = 2;

                    edtnPed.Text = "";
                }
            }
        }

        private void btnCST_Click(object sender, RoutedEventArgs e)
        {
            AbreBuscaDeCST();
        }

        public void AbreBuscaDeCST()
        {
            // The dialog gets this window's owner, not this window. On OK, the chosen code and
            // description are read back from SharedVariables.apps, where the dialog leaves them.
            BuscaCST janela = new BuscaCST();
            janela.Owner = this.Owner;
            if (janela.ShowDialog() == true)
            {
                edtCSTDesc.Tag = SharedVariables.apps.CST_ICMS;
                edtCSTDesc.Text = SharedVariables.apps.CST_DESC;
                RegraTributacaoPelaCST();
            }
        }

        private void edt_pICMSInter_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!tgCalculoAutomatico.Toggled1)
                return;
            CalcvICMSUFDest();
            CalcvICMSUFRemet();
        }

        private void edt_vICMSUFDest_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!tgCalculoAutomatico.Toggled1)
                return;
            CalcvICMSUFRemet();
        }

        /// <summary>
        /// The destination ICMS is the base times the rate difference, truncated to 2 decimals.
        /// Example: 1000 * (18 − 12)% = 60.00. A negative difference gives a negative value.
        /// </summary>
        private void CalcvICMSUFDest()
        {
            if (edt_vBCFCPUFDest.Text.Equals(""))
                edt_vBCFCPUFDest.Text = "0";

            if (edt_pICMSInter.Text.Equals(""))
                edt_pICMSInter.Text = "0";

            if (!tgCalculoAutomatico.Toggled1)
                return;

            edt_vICMSUFDest.Text = Aux.TruncarDStr((Aux.ConverterParaDecimal(edt_vBCFCPUFDest.Text) * ((Aux.ConverterParaDecimal(edt_pICMSUFDest.Text) - Aux.ConverterParaDecimal(edt_pICMSInter.Text)) / 100)), 2);
        }

        private void edt_pFCPUFDest_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!tgCalculoAutomatico.Toggled1)
                return;
            CalcvICMSUFRemet();
        }

        private void edt_pICMSInterPart_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!tgCalculoAutomatico.Toggled1)
                return;
            CalcvFCPUFDest();
            CalcvICMSUFRemet();
        }

        private void edt_vICMSUFRemet_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Always writes "0", with no toggle check, so every handler that calls it leaves the
        /// sender-state value at zero.
        /// </summary>
        private void CalcvICMSUFRemet()
        {
            edt_vICMSUFRemet.Text = "0";
        }

        #region Função que forçar utilizar a informação do vlr baze de calculo colocando MengeMantida
        /// <summary>
        /// Only combo index 4 enables the MVA. Any other choice zeroes and disables it, which makes
        /// the ST value in Calc_vICMS come out as 0.
        /// </summary>
        private void cbxModBCST_DropDownClosed(object sender, EventArgs e)
        {
            if (cbxModBCST.SelectedIndex == 4)
            {
                edtMVA.IsEnabled = true;
            }
            else
            {
                edtMVA.Text = "0";
                edtMVA.IsEnabled = false;
            }
        }
        #endregion
    }
}
