using System;
using System.Windows;
using System.Windows.Controls;
using Npgsql;
using Microsoft.Data.Sqlite;

using EvreVik.ViewModel;
using SharedVariables;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para NFeProdutoDetalhe.xaml
    /// </summary>
    public partial class NFeProdutoDetalhe : Window
    {
        /// <summary>
        /// Order matters: default rates are loaded first, and the per-field rules then run over
        /// them, so a rule that disables a field can zero a rate just loaded.
        /// </summary>
        private async void RegraTributacaoPelaCST()
        {
            // Only the ST branch below picks a basis again, so for every other CST the basis
            // choice stays empty.
            cbxModBC.SelectedIndex = -1;

            // This is evaluated for every item but only consulted when the CST is neither 101 nor
            // 00, so those two codes take precedence over ST.
            Boolean vCalcularST = await sAuxNFe.CalcularST(SharedVariables.apps.StrConn, edtCFOPCod.Text);

            // Tag must hold the CST code as a string; a null Tag throws here, before the try block
            // below.
            if (edtCSTDesc.Tag.Equals("101") || edtCSTDesc.Tag.Equals("00"))
            {
                await s_Central_Imp.ListaCentralImposto(SharedVariables.apps.StrConn, SharedVariables.apps.CRT);

                foreach (var col in s_Central_Imp.ListCentralImposto)
                {
                    // There is no break here, so if several rows match, the last one sets the
                    // rate.
                    if (col.tipo.Equals("ALIQ. CREDITO ICMS SN"))
                        edtAliqCerdICMS.Text = col.pecentual.ToString();
                }
            }
            else if (vCalcularST)
            {
                await s_Central_Imp.ListaCentralImposto(SharedVariables.apps.StrConn, SharedVariables.apps.CRT);

                foreach (var col in s_Central_Imp.ListCentralImposto)
                {
                    // The first ICMS row wins, and its rate fills both the normal and the ST rate.
                    if (col.tipo.Equals("ICMS"))
                    {
                        edtAliqICMsNormal.Text = col.pecentual.ToString();
                        edtAliqICMSST.Text = col.pecentual.ToString();
                        edtpST.Text = "0";

                        break;
                    }
                }

                cbxModBC.SelectedIndex = 0;
                // The index follows the order of items in cbxModBCST.
                cbxModBCST.SelectedIndex = 4;
            }
            else
            {
                // The normal ICMS rate is left as it was in this branch.
                edtAliqCerdICMS.Text = "0";
                edtValCredICMS.Value = 0;
                edtAliqICMSST.Text = "0";
            }

            // Any exception while loading or applying the rules is discarded. Fields handled
            // before the failure keep their new state, and the rest keep their previous one.
            try
            {
                // Rules are looked up by CST alone; the operation code plays no part here.
                await s_RegraICMS_R.ListaRegraTrib(SharedVariables.apps.StrConn, edtCSTDesc.Tag.ToString());

                foreach (var col in s_RegraICMS_R.ListRegraTrib)
                {
                    string vCampo = col.campo;

                    // Field names with an empty case, or not listed at all, leave their controls
                    // unchanged.
                    switch (vCampo)
                    {
                        //ORIGEM MERCADORIA
                        case "orig":
                            cbxOrigem.IsEnabled = Habilitado(col.regra);

                            break;

                        case "UFST":
                            break;

                        case "pBCop":
                            break;

                        //MODALIDADE DA DETERMINAÇÃO DA BASE DE CALCULO
                        case "modBC":
                            cbxModBC.IsEnabled = Habilitado(col.regra);

                            break;

                        //INDICA O PORCENTUAL APLICADO SOBRE A BASE DE CALCULO
                        case "pICMS":
                            edtAliqICMsNormal.IsEnabled = Habilitado(col.regra);

                            // The value is zeroed when the field is disabled so that a rate it no
                            // longer accepts does not remain.
                            if (!edtAliqICMsNormal.IsEnabled) edtAliqICMsNormal.Text = "0";

                            break;

                        //INDICA O VALOR DO ICMS DO ITEM
                        case "vICMS":
                            edtValorICMS.IsEnabled = Habilitado(col.regra);
                            btnValorICMS.IsEnabled = Habilitado(col.regra);

                            if (!edtValorICMS.IsEnabled) edtValorICMS.Value = 0;
                            
                            break;

                        //MODALIDADE DA DETERMINAÇÃO DA BASE DE CÁLCULO DO ICMS ST
                        case "modBCST":
                            cbxModBCST.IsEnabled = Habilitado(col.regra);

                            break;

                        //SALDO DE BASE DE CALCULO DO ICMS ST
                        case "vBCST":
                            edtValBCST.IsEnabled = Habilitado(col.regra);
                            
                            break;

                        //VALOR DE MARGEM DE VALOR AGREGADO DO ICMS ST
                        case "pMVAST":
                            edtMVA.IsEnabled = Habilitado(col.regra);

                            break;

                        //INDICA PER. DE REDUÇÃO DA BASE DE CÁLCULO DO ICMS ST
                        case "pRedBCST":
                            edtAliqICMsReduST.IsEnabled = Habilitado(col.regra);

                            break;

                        //PERMITE INFORMAR UM PERCENTUAL DE REDUÇÃO DA BASE DE CÁLCULO
                        case "pRedBC":
                            edtAliqReduBC.IsEnabled = Habilitado(col.regra);

                            if (!edtAliqReduBC.IsEnabled) edtAliqReduBC.Text = "0";

                            break;

                        //PERMITE INFORMAR O VALOR DE BASE DE CÁLCULO
                        case "vBC":
                            edtValBC.IsEnabled = Habilitado(col.regra);

                            if (!edtValBC.IsEnabled)
                            {
                                edtValBC.Text = "0";
                            }

                            break;

                        //PERMITE INFORMAR O PERCENTUAL DA MARGEM DE ADIÇÃO DO SIMPLES NACIONAL
                        case "pST":
                            // Here and for pICMSST only the enabled state changes, so values set
                            // above are kept even when the field is disabled.
                            edtpST.IsEnabled = Habilitado(col.regra);
                            break;

                        case "pICMSST":
                            edtAliqICMSST.IsEnabled = Habilitado(col.regra);
                            break;

                        //PERMITE INFORMAR O VALOR DO ICMS ST
                        case "vICMSST":
                            edtValorICMSST.IsEnabled = Habilitado(col.regra);

                            break;

                        //VALOR DO ICMS PLENO
                        case "vICMSOp":
                            break;

                        //PERCENTUAL DIFERIDO DO ICMS DA OPERAÇÃO
                        case "pDif":
                            break;

                        //PERMITE INFORMAR O VALOR DO ICMS DIFERIDO
                        case "vICMSDif":
                            break;

                        //INDICA O PERCENTUAL PARA DETERMINAÇÃO DE CRÉDITO DO ICMS SIMPLES NACIONAL
                        case "pCredSN":
                            edtAliqCerdICMS.IsEnabled = Habilitado(col.regra);
                            break;

                        //GUARDA O VALOR DO CRÉDITO DO ICMS SIMPLES NACIONAL
                        case "vCredICMSSN":
                            edtValCredICMS.IsEnabled = Habilitado(col.regra);
                            break;

                        //GUARDA O VALOR DO BASE DE CÁLCULO R RETIDO ANTERIORMENTE, UTILIZANDO O CÓDIGO 60 
                        case "vBCSTRet":
                            edtvBCSTRet.IsEnabled = Habilitado(col.regra);
                            break;

                        //GUARDA O VALOR DO ICMS R RETIDO ANTERIORMENTE, UTILIZANDO O CÓDIGO 60
                        case "vICMSSTRet":
                            edtvICMSSTRet.IsEnabled = Habilitado(col.regra);
                            break;
                        //MOTIVO DA DESONERAÇÃO DO ICMS 
                        case "motDesICMS":
                            break;

                        //VALOR ABSOLUTO DO ICMS DESONERADO
                        case "vICMSDeson":
                            edtValorICMSDeson.IsEnabled = Habilitado(col.regra);
                            btnValorICMSDeson.IsEnabled = Habilitado(col.regra);
                            // The button shares the same rule as the edit field, so its state
                            // matches the field's.
                            if (!btnValorICMSDeson.IsEnabled) edtValorICMSDeson.Value = 0;
                            break;

                        //VALOR ICMS DA UF DE DESTINO
                        case "vICMSSTDest":
                            break;

                        //VALOR BASE DE CALCULO DA UF DE DESTINO
                        case "vBCSTDest":
                            break;
                    }
                }
            }
            catch (Exception ex) { }
            
        }

        /// <summary>
        /// "N" disables the field, and "O", "F" and "S" enable it. Any other value, including
        /// null, falls through to false.
        /// </summary>
        private Boolean Habilitado(String vRegra)
        {
            Boolean Hab = false;

            switch (vRegra)
            {
                case "N":
                    Hab = false;
                    break;

                case "O":
                    Hab = true;
                    break;

                case "F":
                    Hab = true;
                    break;

                case "S":
                    Hab = true;
                    break;
            }

            return Hab;
        }
    }
}
