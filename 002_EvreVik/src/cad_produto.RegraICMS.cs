/*
 * Loads the tax rules for the CST held in edtCSTDesc.Tag and uses them to enable or disable, and
 * recolor, each ICMS input on the product form. AplicaRegraICMS awaits
 * s_RegraICMS_R.ListaRegraTrib with the shared connection string, then walks
 * s_RegraICMS_R.ListRegraTrib. Each item's campo picks one control, and RegraHabilit(item.regra)
 * decides whether that control is enabled, gated by the form's Habilit flag. TrocaCor always gets
 * the same boolean that is written to IsEnabled, so a control's color follows its enabled state.
 */
using System;
using System.Runtime;
using System.ServiceModel;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using Selects;

namespace EvreVik
{ 
    public partial class cad_produto : Window
	{

        /// <summary>
        /// Because this is async void, callers cannot await it, so code that runs right after the
        /// call may see the controls before the rules are applied.
        /// </summary>
        private async void AplicaRegraICMS()
        {
            // Any exception, including a null edtCSTDesc.Tag, ends the method silently in the
            // empty catch. Controls handled before the failure keep their new state, and the rest
            // stay as they were.
            try
            {
                // The rules are read from s_RegraICMS_R.ListRegraTrib only after this call
                // completes, so the await must come before the loop.
                await s_RegraICMS_R.ListaRegraTrib(SharedVariables.apps.StrConn, edtCSTDesc.Tag.ToString());

                foreach (var item in s_RegraICMS_R.ListRegraTrib)
                {
                    // campo names the field a rule applies to. Names without a case fall to
                    // default and are ignored, and a control with no matching rule keeps its
                    // current state.
                    switch (item.campo)
                    {
                        case "orig":
                            // Unlike every other case, origin has no else branch. When Habilit is
                            // false, cbxOrigem is left exactly as it was.
                            if (Habilit)
                            {
                                // RegraHabilit is evaluated once for the color and once for
                                // IsEnabled, and both calls receive the same rule.
                                global::ViewModel.Util.TrocaCor(cbxOrigem, RegraHabilit(item.regra));
                                cbxOrigem.IsEnabled = RegraHabilit(item.regra);
                            }
                            break;
                        case "modBC":
                            if (Habilit)
                            {
                                global::ViewModel.Util.TrocaCor(cbxModBC, RegraHabilit(item.regra));
                                cbxModBC.IsEnabled = RegraHabilit(item.regra);
                            }
                            else
                            {
                                // When Habilit is false, the control is forced disabled and
                                // recolored as disabled, whatever the rule says.
                                global::ViewModel.Util.TrocaCor(cbxModBC, false);
                                cbxModBC.IsEnabled = false;
                            }
                            break;
                        case "pRedBC":
                            if (Habilit)
                            {
                                global::ViewModel.Util.TrocaCor(edtAliqReduBC, RegraHabilit(item.regra));
                                edtAliqReduBC.IsEnabled = RegraHabilit(item.regra);
                            }
                            else
                            {
                                global::ViewModel.Util.TrocaCor(edtAliqReduBC, false);
                                edtAliqReduBC.IsEnabled = false;
                            }
                            // IsEnabled is checked after both branches, so the reset covers both a
                            // rule that disables the field and Habilit being false. For example,
                            // if Habilit is true and RegraHabilit returns false, the field is
                            // disabled and its text becomes "0".
                            if (!edtAliqReduBC.IsEnabled)
                                edtAliqReduBC.Text = "0";
                            break;
                        case "pICMS":
                            if (Habilit)
                            {
                                global::ViewModel.Util.TrocaCor(edtAliqICMsNormal, RegraHabilit(item.regra));
                                edtAliqICMsNormal.IsEnabled = RegraHabilit(item.regra);
                            }
                            else
                            {
                                global::ViewModel.Util.TrocaCor(edtAliqICMsNormal, false);
                                edtAliqICMsNormal.IsEnabled = false;
                            }
                            // The normal ICMS rate is cleared to "0" whenever it ends up disabled,
                            // in the same way as the base reduction.
                            if (!edtAliqICMsNormal.IsEnabled)
                                edtAliqICMsNormal.Text = "0";
                            break;
                        // The ST cases from here on only toggle and recolor their controls. Any
                        // value already typed stays in the field while it is disabled.
                        case "modBCST":
                            if (Habilit)
                            {
                                global::ViewModel.Util.TrocaCor(cbxModBCST, RegraHabilit(item.regra));
                                cbxModBCST.IsEnabled = RegraHabilit(item.regra);
                            }
                            else
                            {
                                global::ViewModel.Util.TrocaCor(cbxModBCST, false);
                                cbxModBCST.IsEnabled = false;
                            }
                            break;
                        case "pMVAST":
                            if (Habilit)
                            {
                                global::ViewModel.Util.TrocaCor(edtMVA, RegraHabilit(item.regra));
                                edtMVA.IsEnabled = RegraHabilit(item.regra);
                            }
                            else
                            {
                                global::ViewModel.Util.TrocaCor(edtMVA, false);
                                edtMVA.IsEnabled = false;
                            }
                            break;
                        case "pRedBCST":
                            if (Habilit)
                            {
                                global::ViewModel.Util.TrocaCor(edtAliqICMsReduST, RegraHabilit(item.regra));
                                edtAliqICMsReduST.IsEnabled = RegraHabilit(item.regra);
                            }
                            else
                            {
                                global::ViewModel.Util.TrocaCor(edtAliqICMsReduST, false);
                                edtAliqICMsReduST.IsEnabled = false;
                            }
                            break;
                        case "pICMSST":
                            if (Habilit)
                            {
                                global::ViewModel.Util.TrocaCor(edtAliqICMSST, RegraHabilit(item.regra));
                                edtAliqICMSST.IsEnabled = RegraHabilit(item.regra);
                            }
                            else
                            {
                                global::ViewModel.Util.TrocaCor(edtAliqICMSST, false);
                                edtAliqICMSST.IsEnabled = false;
                            }
                            break;
                        case "pST":
                            if (Habilit)
                            {
                                global::ViewModel.Util.TrocaCor(edtpST, RegraHabilit(item.regra));
                                edtpST.IsEnabled = RegraHabilit(item.regra);
                            }
                            else
                            {
                                global::ViewModel.Util.TrocaCor(edtpST, false);
                                edtpST.IsEnabled = false;
                            }
                            break;
                        // pCredSN drives the credit rate field edtAliqCerdICMS, following the same
                        // Habilit gating as the ST fields.
                        case "pCredSN":
                            if (Habilit)
                            {
                                global::ViewModel.Util.TrocaCor(edtAliqCerdICMS, RegraHabilit(item.regra));
                                edtAliqCerdICMS.IsEnabled = RegraHabilit(item.regra);
                            }
                            else
                            {
                                global::ViewModel.Util.TrocaCor(edtAliqCerdICMS, false);
                                edtAliqCerdICMS.IsEnabled = false;
                            }
                            break;
                        // Unrecognized field names change nothing on the form.
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
