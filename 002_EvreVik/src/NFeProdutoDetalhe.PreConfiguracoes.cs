/*
 * Prefills the tax fields of one product line in an NF-e detail window and recalculates its IPI,
 * PIS and COFINS values. The defaults depend on the note type in TipoDeNFe, the chosen CFOP and
 * the company CRT held in SharedVariables.apps. NFePreConfiguracoes and NFeAjustePreConfig branch
 * on the note type. btnCFOP_Click lets the user pick a CFOP in a search dialog, then either
 * applies CST defaults itself or hands the code to PreConfiguraPelaCFOP, which uses the
 * SetICMS_CST_900_ou_041 and PIS_COFINS_99 helpers. Every lookup scans a shared code list (s_ICMS,
 * s_PIS, s_COFINS, s_CST_IPI) and selects the first entry with the wanted code. The search dialogs
 * exchange their input and results through SharedVariables.apps fields, which are written before
 * ShowDialog and read only after it returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvreVik.ViewModel;
using SharedVariables;
using SharedList;
using System.Windows.Threading;
using System.Transactions;
using System.ServiceProcess;
using ESC_POS_USB_NET.Printer;
namespace EvreVik
{
    public partial class NFeProdutoDetalhe : Window
    {
        /// <summary>
        /// Applies the defaults for the current TipoDeNFe; a value that matches no branch changes
        /// nothing. Each lookup selects the first list entry whose code matches. When a list is
        /// null the combo is cleared, but when a loaded list has no match the previous selection
        /// stays. The chosen ICMS CST is kept twice: the code in edtCSTDesc.Tag and its description
        /// in edtCSTDesc.Text.
        /// </summary>
        public void NFePreConfiguracoes()
        {
            if (TipoDeNFe == "GARANTIA")
            {
                // Runs before any CST default is set, as in the other branches that call it; the A
                // and COBRANCA_INDUST branches never call it.
                LimpaValoresST();

                // The PIS and COFINS lists are checked separately, so one combo can be set while
                // the other is cleared.
                if (s_PIS.ListCST_PIS_COFINS != null)
                {
                    foreach (classCST_PIS_COFINS item in s_PIS.ListCST_PIS_COFINS)
                    {
                        if (item.codigo == "08")
                        {
                            cbxCST_PIS.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                    cbxCST_PIS.SelectedIndex = -1;

                if (s_COFINS.ListCST_PIS_COFINS != null)
                {
                    foreach (classCST_PIS_COFINS item in s_COFINS.ListCST_PIS_COFINS)
                    {
                        if (item.codigo == "08")
                        {
                            cbxCST_Cofins.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                    cbxCST_Cofins.SelectedIndex = -1;

                // Only the exact value "D" in CFOP_fora_estado picks 5949; any other value,
                // including null, picks 6949.
                if (SharedVariables.apps.CFOP_fora_estado == "D")
                    edtCFOPCod.Text = "5949";
                else
                    edtCFOPCod.Text = "6949";

                // Normalizes the reduction rate. Blank text, or any text that
                // Aux.ConverterParaDecimal turns into 0, is rewritten as "0", while a nonzero rate
                // is kept. The blank test comes first, and || short-circuits, so the converter is
                // never called on an empty string.
                if (edtAliqReduBC.Text == "" || (Aux.ConverterParaDecimal(edtAliqReduBC.Text) == 0))
                    edtAliqReduBC.Text = "0";
            }
            else if (TipoDeNFe == "RET_INDUST" || TipoDeNFe == "RET_NAO_UTILI_INDUST")
            {
                // Serves both return types; they differ only in the CFOP pair chosen further down.
                LimpaValoresST();

                // Selects IPI CST 53 and its enquadramento code 999 together when the entry is
                // found.
                if (s_CST_IPI.ListCST_IPI != null)
                {
                    foreach (classCST_IPI item in s_CST_IPI.ListCST_IPI)
                    {
                        if (item.codigo == "53")
                        {
                            cbxCST_IPI.SelectedItem = item;
                            edtCodEnqIPI.Text = "999";
                            break;
                        }
                    }
                }
                else
                    cbxCST_IPI.SelectedIndex = -1;

                // Set outside the lookup, so the field holds 999 even when the IPI list is null or
                // has no 53 entry.
                edtCodEnqIPI.Text = "999";

                if (s_PIS.ListCST_PIS_COFINS != null)
                {
                    foreach (classCST_PIS_COFINS item in s_PIS.ListCST_PIS_COFINS)
                    {
                        if (item.codigo == "99")
                        {
                            cbxCST_PIS.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                    cbxCST_PIS.SelectedIndex = -1;

                if (s_COFINS.ListCST_PIS_COFINS != null)
                {
                    foreach (classCST_PIS_COFINS item in s_COFINS.ListCST_PIS_COFINS)
                    {
                        if (item.codigo == "99")
                        {
                            cbxCST_Cofins.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                    cbxCST_Cofins.SelectedIndex = -1;

                // The ICMS CST depends on CRT. For 1 or 4 the first entry whose cst is either 400
                // or 41 wins, whichever comes first in the list; for any other CRT it is 50. The
                // CRT test sits inside the loop but gives the same answer on every pass.
                if (s_ICMS.ListCST_ICMS != null)
                {
                    foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
                    {
                        if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                        {
                            if (item.cst == "400" || item.cst == "41")
                            {
                                edtCSTDesc.Tag = item.cst;
                                edtCSTDesc.Text = item.descricao;
                                break;
                            }
                        }
                        else
                        {
                            if (item.cst == "50")
                            {
                                edtCSTDesc.Tag = item.cst;
                                edtCSTDesc.Text = item.descricao;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    edtCSTDesc.Tag = "";
                    edtCSTDesc.Text = "";
                }

                // Example: RET_INDUST with CFOP_fora_estado "D" gives 5902, and any other value
                // gives 6902; RET_NAO_UTILI_INDUST gives 5903 or 6903 the same way.
                if (TipoDeNFe == "RET_INDUST")
                {
                    if (SharedVariables.apps.CFOP_fora_estado == "D")
                        edtCFOPCod.Text = "5902";
                    else
                        edtCFOPCod.Text = "6902";
                }
                else if (TipoDeNFe == "RET_NAO_UTILI_INDUST")
                {
                    if (SharedVariables.apps.CFOP_fora_estado == "D")
                        edtCFOPCod.Text = "5903";
                    else
                        edtCFOPCod.Text = "6903";
                }

                if (edtAliqReduBC.Text == "" || (Aux.ConverterParaDecimal(edtAliqReduBC.Text) == 0))
                    edtAliqReduBC.Text = "0";
            }
            else if (TipoDeNFe == "DEVOL_BENS")
            {
                // DEVOL_BENS sets PIS and COFINS to 49, sets ICMS to 900/90 or 41 by CRT, and then
                // forces the ICMS amounts to zero.
                LimpaValoresST();

                if (s_PIS.ListCST_PIS_COFINS != null)
                {
                    foreach (classCST_PIS_COFINS item in s_PIS.ListCST_PIS_COFINS)
                    {
                        if (item.codigo == "49")
                        {
                            cbxCST_PIS.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                    cbxCST_PIS.SelectedIndex = -1;

                if (s_COFINS.ListCST_PIS_COFINS != null)
                {
                    foreach (classCST_PIS_COFINS item in s_COFINS.ListCST_PIS_COFINS)
                    {
                        if (item.codigo == "49")
                        {
                            cbxCST_Cofins.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                    cbxCST_Cofins.SelectedIndex = -1;

                if (s_ICMS.ListCST_ICMS != null)
                {
                    foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
                    {
                        if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                        {
                            if (item.cst == "900" || item.cst == "90")
                            {
                                edtCSTDesc.Tag = item.cst;
                                edtCSTDesc.Text = item.descricao;
                                break;
                            }
                        }
                        else
                        {
                            // The comparison is exact text, so this matches only an entry stored
                            // as "41".
                            if (item.cst == "41")
                            {
                                edtCSTDesc.Tag = item.cst;
                                edtCSTDesc.Text = item.descricao;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    edtCSTDesc.Tag = "";
                    edtCSTDesc.Text = "";
                }

                // After the CST lookups the ICMS fields are forced: modality to the fourth item
                // (index 3), and base, rate and reduction to "0", with the value 0. Unlike
                // GARANTIA, the reduction rate is overwritten here even when it is nonzero.
                cbxModBC.SelectedIndex = 3;
                edtValBC.Text = "0";
                edtAliqICMsNormal.Text = "0";
                edtAliqReduBC.Text = "0";

                edtValorICMS.Value = 0;

                if (SharedVariables.apps.CFOP_fora_estado == "D")
                    edtCFOPCod.Text = "5949";
                else
                    edtCFOPCod.Text = "6949";
            }
            else if (TipoDeNFe == "D" || TipoDeNFe == "REF_CUPOM")
            {
                // D and REF_CUPOM share the same CST defaults, and neither branch sets a CFOP.
                LimpaValoresST();

                if (s_PIS.ListCST_PIS_COFINS != null)
                {
                    foreach (classCST_PIS_COFINS item in s_PIS.ListCST_PIS_COFINS)
                    {
                        if (item.codigo == "49")
                        {
                            cbxCST_PIS.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                    cbxCST_PIS.SelectedIndex = -1;

                if (s_COFINS.ListCST_PIS_COFINS != null)
                {
                    foreach (classCST_PIS_COFINS item in s_COFINS.ListCST_PIS_COFINS)
                    {
                        if (item.codigo == "49")
                        {
                            cbxCST_Cofins.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                    cbxCST_Cofins.SelectedIndex = -1;

                // Selects IPI CST 53 here without touching edtCodEnqIPI, unlike the return branch.
                if (s_CST_IPI.ListCST_IPI != null)
                {
                    foreach (classCST_IPI item in s_CST_IPI.ListCST_IPI)
                    {
                        if (item.codigo == "53")
                        {
                            cbxCST_IPI.SelectedItem = item;
                            break;
                        }
                    }
                }
                else
                    cbxCST_IPI.SelectedIndex = -1;

                if (s_ICMS.ListCST_ICMS != null)
                {
                    foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
                    {
                        if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                        {
                            if (item.cst == "900" || item.cst == "90")
                            {
                                edtCSTDesc.Tag = item.cst;
                                edtCSTDesc.Text = item.descricao;
                                break;
                            }
                        }
                        else
                        {
                            if (item.cst == "41")
                            {
                                edtCSTDesc.Tag = item.cst;
                                edtCSTDesc.Text = item.descricao;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    edtCSTDesc.Tag = "";
                    edtCSTDesc.Text = "";
                }

                cbxModBC.SelectedIndex = 3;

                // Only REF_CUPOM zeroes the ICMS base, rate, reduction and value; for D those
                // fields keep what they held.
                if (TipoDeNFe == "REF_CUPOM")
                {
                    edtValBC.Text = "0";
                    edtAliqICMsNormal.Text = "0";
                    edtAliqReduBC.Text = "0";

                    edtValorICMS.Value = 0;
                }
            }
            else if (TipoDeNFe == "A")
            {
                // Type A acts only when apps.CFOPCod is 6603 or 5603; for any other code this
                // branch changes nothing.
                if (SharedVariables.apps.CFOPCod == "6603" || SharedVariables.apps.CFOPCod == "5603")
                {
                    edtNCMCod.Text = "00";

                    if (s_PIS.ListCST_PIS_COFINS != null)
                    {
                        foreach (classCST_PIS_COFINS item in s_PIS.ListCST_PIS_COFINS)
                        {
                            if (item.codigo == "08")
                            {
                                cbxCST_PIS.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    else
                        cbxCST_PIS.SelectedIndex = -1;

                    if (s_COFINS.ListCST_PIS_COFINS != null)
                    {
                        foreach (classCST_PIS_COFINS item in s_COFINS.ListCST_PIS_COFINS)
                        {
                            if (item.codigo == "08")
                            {
                                cbxCST_Cofins.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    else
                        cbxCST_Cofins.SelectedIndex = -1;

                    if (s_CST_IPI.ListCST_IPI != null)
                    {
                        foreach (classCST_IPI item in s_CST_IPI.ListCST_IPI)
                        {
                            if (item.codigo == "53")
                            {
                                cbxCST_IPI.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    else
                        cbxCST_IPI.SelectedIndex = -1;

                    // The ICMS lookup only matches for CRT 1 or 4 (cst 103). For any other CRT the
                    // loop runs without effect, so edtCSTDesc keeps its old value even though the
                    // list is loaded.
                    if (s_ICMS.ListCST_ICMS != null)
                    {
                        foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
                        {
                            if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                            {
                                if (item.cst == "103")
                                {
                                    edtCSTDesc.Tag = item.cst;
                                    edtCSTDesc.Text = item.descricao;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        edtCSTDesc.Tag = "";
                        edtCSTDesc.Text = "";
                    }
                }
            }
            else if (TipoDeNFe == "COBRANCA_INDUST")
            {
                // COBRANCA_INDUST acts only when apps.CFOPCod is 5124 or 6124.
                if (SharedVariables.apps.CFOPCod == "5124" || SharedVariables.apps.CFOPCod == "6124")
                {
                    // Returns early and leaves every field as it is when the CFOP field already
                    // holds a return code. For example, edtCFOPCod "5902" makes the branch do
                    // nothing.
                    if (edtCFOPCod.Text == "5902" || edtCFOPCod.Text == "6902" || edtCFOPCod.Text == "5903" ||
                        edtCFOPCod.Text == "6903")
                    {
                        return;
                    }

                    if (s_PIS.ListCST_PIS_COFINS != null)
                    {
                        foreach (classCST_PIS_COFINS item in s_PIS.ListCST_PIS_COFINS)
                        {
                            if (item.codigo == "99")
                            {
                                cbxCST_PIS.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    else
                        cbxCST_PIS.SelectedIndex = -1;

                    if (s_COFINS.ListCST_PIS_COFINS != null)
                    {
                        foreach (classCST_PIS_COFINS item in s_COFINS.ListCST_PIS_COFINS)
                        {
                            if (item.codigo == "99")
                            {
                                cbxCST_Cofins.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    else
                        cbxCST_Cofins.SelectedIndex = -1;

                    if (s_CST_IPI.ListCST_IPI != null)
                    {
                        foreach (classCST_IPI item in s_CST_IPI.ListCST_IPI)
                        {
                            if (item.codigo == "53")
                            {
                                cbxCST_IPI.SelectedItem = item;
                                edtCodEnqIPI.Text = "999";
                                break;
                            }
                        }
                    }
                    else
                        cbxCST_IPI.SelectedIndex = -1;

                    // Only CRT 1 or 4 can match an ICMS entry here (900 or 90); other CRT values
                    // leave edtCSTDesc unchanged.
                    if (s_ICMS.ListCST_ICMS != null)
                    {
                        foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
                        {
                            if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                            {
                                if (item.cst == "900" || item.cst == "90")
                                {
                                    edtCSTDesc.Tag = item.cst;
                                    edtCSTDesc.Text = item.descricao;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        edtCSTDesc.Tag = "";
                        edtCSTDesc.Text = "";
                    }

                    // Sets the modality to index 3 and the ICMS base to "0". The ICMS rate and
                    // reduction fields keep their values in this branch.
                    if (SharedVariables.apps.CFOPCod == "5124" || SharedVariables.apps.CFOPCod == "6124")
                    {
                        cbxModBC.SelectedIndex = 3;
                        edtValBC.Text = "0";
                    }
                }
            }
        }

        /// <summary>
        /// Called from btnCFOP_Click for codes it does not handle itself. It resets the IPI grids,
        /// then presets 5922/6922, 5405, 5916/6916 and 5411; any other code only gets the grid
        /// reset. None of these loops checks for null, so the code lists must be loaded before a
        /// call, since foreach over a null list throws NullReferenceException.
        /// </summary>
        private void PreConfiguraPelaCFOP(string CFOP)
        {
            // The grid visibility is reset first so that the swap made for 5411 does not persist
            // after another CFOP is chosen.
            gridIPIDevolucao.Visibility = Visibility.Collapsed;
            gridIPINormal.Visibility = Visibility.Visible;

            if (CFOP == "5922" || CFOP == "6922")
            {
                SetICMS_CST_900_ou_041();

                // Forces the modality to index 3 and zeroes the ICMS base and rate, after the CST
                // is chosen.
                cbxModBC.SelectedIndex = 3;
                edtValBC.Text = "0";
                edtAliqICMsNormal.Text = "0";
            }
            else if (CFOP == "5405")
            {
                // For 5405 the first entry with cst 500 or 60 wins for CRT 1 or 4, and 60 for any
                // other CRT. The modality is cleared to -1 here instead of index 3.
                foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
                {
                    if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                    {
                        if (item.cst == "500" || item.cst == "60")
                        {
                            edtCSTDesc.Tag = item.cst;
                            edtCSTDesc.Text = item.descricao;
                            break;
                        }
                    }
                    else
                    {
                        if (item.cst == "60")
                        {
                            edtCSTDesc.Tag = item.cst;
                            edtCSTDesc.Text = item.descricao;
                            break;
                        }
                    }
                }
                cbxModBC.SelectedIndex = -1;
                edtValBC.Text = "0";
                edtAliqICMsNormal.Text = "0";
            }
            else if (CFOP == "5916" || CFOP == "6916")
            {
                // The outer loop runs once per ICMS entry, and the IPI and PIS/COFINS steps below
                // sit inside it, so they are applied again on every pass.
                foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
                {
                    if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                    {
                        // For CRT 1 or 4, every product in s_Produto.ListProduto is checked on
                        // each ICMS pass. A product whose cst_icsms is neither 900 nor 90 lets a
                        // 400 or 60 entry be written; any other product calls
                        // SetICMS_CST_900_ou_041. The break exits only the product loop, so later
                        // passes can overwrite edtCSTDesc and the last write stays.
                        foreach (global::ViewModel.classProduto prod in s_Produto.ListProduto)
                        {
                            if (prod.cst_icsms != "900" && prod.cst_icsms != "90")
                            {
                                if (item.cst == "400" || item.cst == "60")
                                {
                                    edtCSTDesc.Tag = item.cst;
                                    edtCSTDesc.Text = item.descricao;
                                    break;
                                }
                            }
                            else
                            {
                                SetICMS_CST_900_ou_041();
                            }
                        }
                    }
                    else
                    {
                        if (item.cst == "41")
                        {
                            edtCSTDesc.Tag = item.cst;
                            edtCSTDesc.Text = item.descricao;
                            break;
                        }
                    }

                    // Selects IPI CST 53 and zeroes the IPI base.
                    foreach (classCST_IPI ipiICMS in s_CST_IPI.ListCST_IPI)
                    {
                        if (ipiICMS.codigo == "53")
                        {
                            cbxCST_IPI.SelectedItem = ipiICMS;
                            edtBCIPI.Value = 0;
                            break;
                        }
                    }

                    PIS_COFINS_99();
                }

                // Runs once after all ICMS passes: modality index 3, and ICMS base and rate "0".
                cbxModBC.SelectedIndex = 3;
                edtValBC.Text = "0";
                edtAliqICMsNormal.Text = "0";
            }
            else if (CFOP == "5411")
            {
                // Only 5411 shows the devolution IPI grid in place of the normal one.
                gridIPINormal.Visibility = Visibility.Collapsed;
                gridIPIDevolucao.Visibility = Visibility.Visible;

                SetICMS_CST_900_ou_041();
                PIS_COFINS_99();

                cbxModBC.SelectedIndex = 3;
            }
        }

        /// <summary>
        /// Only type A is handled. It fills fixed values for scale, CEST and NCM, and chooses the
        /// CFOP by CFOP_fora_estado as in NFePreConfiguracoes.
        /// </summary>
        public void NFeAjustePreConfig()
        {
            if (TipoDeNFe == "A")
            {
                cbxEscala.SelectedIndex = 0;
                edtCest.Text = "9999999";
                edtNCMCod.Text = "00000000";
                if (SharedVariables.apps.CFOP_fora_estado == "D")
                    edtCFOPCod.Text = "5949";
                else
                    edtCFOPCod.Text = "6949";

                // Selects the last entry of each combo. For example, 5 items give index 4, while
                // an empty combo gives index -1, which clears the selection.
                cbxCST_IPI.SelectedIndex = (cbxCST_IPI.Items.Count - 1);
                cbxCST_PIS.SelectedIndex = (cbxCST_PIS.Items.Count - 1);
                cbxCST_Cofins.SelectedIndex = (cbxCST_Cofins.Items.Count - 1);
                cbxOrigem.SelectedIndex = 0;
                cbxModBC.SelectedIndex = 3;
            }
        }

        /// <summary>
        /// Selects the first ICMS entry with cst 900 or 90 for CRT 1 or 4, or with cst 41
        /// otherwise. No match leaves edtCSTDesc unchanged, and a null list throws.
        /// </summary>
        private void SetICMS_CST_900_ou_041()
        {
            foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
            {
                if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                {
                    if (item.cst == "900" || item.cst == "90")
                    {
                        edtCSTDesc.Tag = item.cst;
                        edtCSTDesc.Text = item.descricao;
                        break;
                    }
                }
                else
                {
                    if (item.cst == "41")
                    {
                        edtCSTDesc.Tag = item.cst;
                        edtCSTDesc.Text = item.descricao;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Selects code 99 in both the PIS and COFINS combos, each from its own list; there is no
        /// null guard.
        /// </summary>
        private void PIS_COFINS_99()
        {
            foreach (classCST_PIS_COFINS item in s_PIS.ListCST_PIS_COFINS)
            {
                if (item.codigo == "99")
                {
                    cbxCST_PIS.SelectedItem = item;
                    break;
                }
            }
            foreach (classCST_PIS_COFINS item in s_COFINS.ListCST_PIS_COFINS)
            {
                if (item.codigo == "99")
                {
                    cbxCST_Cofins.SelectedItem = item;
                    break;
                }
            }
        }

        private void CalculoIPI()
        {
            // Every calculation returns at once while the automatic-calculation toggle is off,
            // leaving the fields as the user typed them.
            if (!tgCalculoAutomatico.Toggled1)
                return;

            int cfop = Aux.StringToInt(edtCFOPCod.Text);

            // For CFOP 5411 or 6411 with CRT 1 or 4, the method returns before any field is
            // touched, so the IPI value, base and rate stay as they are.
            if ((cfop == 5411 || cfop == 6411) && (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)) //calcular IPI se o CFOP noa for de devolução pq é simples
            {
                return;
            }

            if (IPI_CST_Calcular)
            {
                // Decimal arithmetic. For example, base 1000 with rate text "10" gives 1000 × (10
                // / 100) = 100.
                edtValIPI.Value = (edtBCIPI.Value * (Aux.ConverterParaDecimal(edtAliqIPI.Text) / 100));
            }
            else
            {
                // When the CST flag says not to calculate, the value, base and rate are all reset
                // to zero.
                edtValIPI.Value = 0;
                edtBCIPI.Value = 0;
                edtAliqIPI.Text = "0";
            }
        }

        private void CalculoPIS()
        {
            if (!tgCalculoAutomatico.Toggled1)
                return;

            // Example: base 200 with rate "1.65" gives 3.30. Unlike CalculoIPI there is no else
            // branch, so when PIS_CST_Calcular is false the old value stays.
            if (PIS_CST_Calcular)
            {
                edtValPIS.Value = (edtPISBC.Value * (Aux.ConverterParaDecimal(edtAliqPIS.Text) / 100));
            }
        }

        private void CalculoCOFINS()
        {
            if (!tgCalculoAutomatico.Toggled1)
                return;

            // Example: base 200 with rate "7.6" gives 15.20. As with PIS, the value is left alone
            // when COFINS_CST_Calcular is false.
            if (COFINS_CST_Calcular)
            {
                edtValCofins.Value = (edtBCCofins.Value * (Aux.ConverterParaDecimal(edtAliqCofins.Text) / 100));
            }
        }

        private void btnNCM_Click(object sender, RoutedEventArgs e)
        {
            // The current NCM is stored in apps.BuscNCM before the dialog opens; results are read
            // back only when ShowDialog returns true, so cancelling changes nothing.
            SharedVariables.apps.BuscNCM = edtNCMCod.Text;

            BuscaNCM _BuscaNCM = new BuscaNCM();
            // The dialog's owner is this window's own Owner, not this window.
            _BuscaNCM.Owner = Owner;

            if (_BuscaNCM.ShowDialog() == true)
            {
                edtNCMCod.Text = SharedVariables.apps.CodNCM;
                txtncm.Text = SharedVariables.apps.DescNCM;
                edtAliqIPI.Text = SharedVariables.apps.AliqIPI;
                edtCest.Text = SharedVariables.apps.CodCest;
                edtEXTIPI.Text = SharedVariables.apps.ExtIPI;

                decimal valor;
                string CST = "";

                // Derives the IPI CST from the rate: 0 gives 51 and a positive value gives 50,
                // while a negative value leaves CST empty. If the conversion throws, "NT" gives
                // 53, empty text gives 99, and any other text leaves CST empty.
                try
                {
                    valor = Aux.ConverterParaDecimal(SharedVariables.apps.AliqIPI);

                    if (valor == 0)
                    {
                        CST = "51";
                    }

                    if (valor > 0)
                    {
                        CST = "50";
                    }
                }
                catch
                {
                    if (SharedVariables.apps.AliqIPI.Equals("NT"))
                    {
                        CST = "53";
                    }
                    if (SharedVariables.apps.AliqIPI.Equals(""))
                    {
                        CST = "99";
                    }
                }

                // Selects the first IPI entry whose code equals CST. When CST stays empty and no
                // entry has an empty code, the previous selection is kept.
                foreach (classCST_IPI item in s_CST_IPI.ListCST_IPI)
                {
                    if (item.codigo.Equals(CST))
                    {
                        cbxCST_IPI.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        private void btnCFOP_Click(object sender, RoutedEventArgs e)
        {
            // The current code is stored in apps.BuscCFOP before the dialog is created.
            SharedVariables.apps.BuscCFOP = edtCFOPCod.Text;

            BuscaCFOP _BuscaCFOP;
            // When NFCe is "S" the dialog receives the current ICMS CST from edtCSTDesc.Tag. That
            // Tag must be non-null here, because ToString on null throws.
            if (NFCe != "S")
                _BuscaCFOP = new BuscaCFOP("") { Owner = Owner };
            else
            {
                _BuscaCFOP = new BuscaCFOP(edtCSTDesc.Tag.ToString()) { Owner = Owner };
            }

            // The search with an empty filter always runs first; for type D a second search with
            // "DEVOLU" follows.
            _BuscaCFOP.PesquisaPor("", NFCe);
            if (TipoDeNFe == "D")
            {
                _BuscaCFOP.PesquisaPor("DEVOLU", NFCe);
            }

            // The fields are updated only when the dialog returns true, but the presets below run
            // either way, using whatever code is in the field after trimming.
            if (_BuscaCFOP.ShowDialog() == true)
            {
                edtCFOPCod.Text = SharedVariables.apps.CFOPCod;
                txtcfop.Text = SharedVariables.apps.CFOPDesc;
            }

            string CFOP = edtCFOPCod.Text.Trim();

            // Nine codes get their presets here; every other code goes to PreConfiguraPelaCFOP.
            if (CFOP == "5124" || CFOP == "5125" || CFOP == "6124" || CFOP == "6125" ||
                CFOP == "5902" || CFOP == "6902" || CFOP == "5903" || CFOP == "6903" || CFOP == "5925")
            {
                // For CRT 1 or 4, the ICMS CST is 400/50 for the return codes and 5925, or 102/51
                // for the 5124-family codes. IPI is set to 53, and PIS and COFINS to 99.
                if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)//Simples Nacional
                {
                    foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
                    {
                        if (CFOP == "5902" || CFOP == "6902" || CFOP == "5903" ||
                            CFOP == "6903" || CFOP == "5925")
                        {
                            if (item.cst == "400" || item.cst == "50")
                            {
                                edtCSTDesc.Tag = item.cst;
                                edtCSTDesc.Text = item.descricao;
                                break;
                            }
                        }
                        else
                        {
                            if (item.cst == "102" || item.cst == "51")
                            {
                                edtCSTDesc.Tag = item.cst;
                                edtCSTDesc.Text = item.descricao;
                                break;
                            }
                        }
                    }

                    foreach (classCST_IPI item in s_CST_IPI.ListCST_IPI)
                    {
                        if (item.codigo == "53")
                        {
                            cbxCST_IPI.SelectedItem = item;
                            break;
                        }
                    }

                    foreach (classCST_PIS_COFINS item in s_PIS.ListCST_PIS_COFINS)
                    {
                        if (item.codigo == "99")
                        {
                            cbxCST_PIS.SelectedItem = item;
                            break;
                        }
                    }

                    foreach (classCST_PIS_COFINS item in s_COFINS.ListCST_PIS_COFINS)
                    {
                        if (item.codigo == "99")
                        {
                            cbxCST_Cofins.SelectedItem = item;
                            break;
                        }
                    }
                }
                else if (SharedVariables.apps.CRT == 3 || SharedVariables.apps.CRT == 2)//Normal
                {
                    // For CRT 2 or 3 the ICMS CST is 50 for the return codes and 5925, or 51
                    // otherwise. CRT values outside 1 to 4 reach neither branch, so nothing is
                    // preset.
                    if (CFOP == "5902" || CFOP == "6902" || CFOP == "5903" ||
                            CFOP == "6903" || CFOP == "5925")
                    {
                        foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
                        {
                            if (item.cst == "50")
                            {
                                edtCSTDesc.Tag = item.cst;
                                edtCSTDesc.Text = item.descricao;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (classCST_ICMS item in s_ICMS.ListCST_ICMS)
                        {
                            if (item.cst == "51")
                            {
                                edtCSTDesc.Tag = item.cst;
                                edtCSTDesc.Text = item.descricao;
                                break;
                            }
                        }
                    }
                    foreach (classCST_IPI item in s_CST_IPI.ListCST_IPI)
                    {
                        if (item.codigo == "53")
                        {
                            cbxCST_IPI.SelectedItem = item;
                            break;
                        }
                    }
                    // PIS and COFINS get 08 for the return codes, 5925 or a GARANTIA note, and 01
                    // otherwise. For example, CFOP 5124 on a GARANTIA note gets 08.
                    foreach (classCST_PIS_COFINS item in s_PIS.ListCST_PIS_COFINS)
                    {
                        if (CFOP == "5902" || CFOP == "6902" || CFOP == "5903" ||
                            CFOP == "6903" || CFOP == "5925" || TipoDeNFe == "GARANTIA")
                        {
                            if (item.codigo == "08")
                            {
                                cbxCST_PIS.SelectedItem = item;
                                break;
                            }
                        }
                        else
                        {
                            if (item.codigo == "01")
                            {
                                cbxCST_PIS.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    foreach (classCST_PIS_COFINS item in s_COFINS.ListCST_PIS_COFINS)
                    {
                        if (CFOP == "5902" || CFOP == "6902" || CFOP == "5903" ||
                            CFOP == "6903" || CFOP == "5925" || TipoDeNFe == "GARANTIA")
                        {
                            if (item.codigo == "08")
                            {
                                cbxCST_Cofins.SelectedItem = item;
                                break;
                            }
                        }
                        else
                        {
                            if (item.codigo == "01")
                            {
                                cbxCST_Cofins.SelectedItem = item;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Codes outside the list above, including an empty field, are handed to
                // PreConfiguraPelaCFOP, which changes only the IPI grids for codes it does not
                // know.
                PreConfiguraPelaCFOP(CFOP);
            }
        }

        private void btnEqIPI_Click(object sender, RoutedEventArgs e)
        {
            // The enquadramento search needs an IPI CST. Without one, the user sees a message and
            // focus moves to that combo.
            if (cbxCST_IPI.SelectedIndex == -1)
            {
                MessageBox.Show("O Antes de selecionar o enquadramento do IPI você deve selecionar o CST do IPI.", "Kestrova - Campo Obrigatório",
                               MessageBoxButton.OK, MessageBoxImage.Information);

                cbxCST_IPI.Focus();
            }
            else
            {
                SharedVariables.apps.BuscEnqIPI = edtCodEnqIPI.Text;

                // The first two characters of the combo's displayed text are taken as the CST.
                // That text must be at least two characters long, or Substring throws
                // ArgumentOutOfRangeException.
                string CST = cbxCST_IPI.Text.Substring(0, 2);

                BuscaEnqIPI _BuscaEnqIPI = new BuscaEnqIPI(CST);
                _BuscaEnqIPI.Owner = Owner;

                // As with the other searches, the code and description are copied back only when
                // the dialog returns true.
                if (_BuscaEnqIPI.ShowDialog() == true)
                {
                    edtCodEnqIPI.Text = SharedVariables.apps.CodEnqIpi;
                    txtEqIPI.Text = SharedVariables.apps.DescEnqIPI;
                }
            }
        }

        /// <summary>
        /// WPF raises SelectionChanged when code sets SelectedItem or SelectedIndex too, so every
        /// preset above that changes cbxCST_PIS also runs PIS_VALIDACAO.
        /// </summary>
        private void cbxCST_PIS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PIS_VALIDACAO();
        }
    }
}
