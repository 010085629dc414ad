/*
 * Recomputes the per-item taxes for an NF-e's products and saves the invoice's header totals.
 * SelectsTotaisNFe reads the totals for an invoice id through SelectAuxNFe and keeps them as
 * strings in instance fields. UpdateTotaisNFe then writes those fields, either as a JSON body sent
 * to the web service or as a PostgreSQL UPDATE of nfe_cabecalho, chosen by
 * SharedVariables.apps.VersaoWeb. The Calc methods change, in place, the items a caller has put in
 * ListImpostosProd. Run CalcIPI_PIS_CONFINS before Calc_vICMS_BC, because the ST base and the
 * PessoaFisica base both read each item's ipi_vipi.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.NFe
{
    public class CalculaTotaisNFe
    {
        // Private
        private App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Loads the invoice totals; SelectsTotaisNFe reads its ListTotaisNFe after TotaisNFe has
        /// filled it.
        /// </summary>
        private SelectAuxNFe s_AuxNFe = new SelectAuxNFe();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Client used only when SharedVariables.apps.VersaoWeb is true, in place of the direct
        /// database connection.
        /// </summary>
        private classWebServiceRestFull.classWebAuxSelectNFe wAuxNFe = new classWebServiceRestFull.classWebAuxSelectNFe();

        /// <summary>
        /// Items the Calc methods work on. Callers fill it first, and each method writes its
        /// results back onto the same objects.
        /// </summary>
        public ObservableCollection<classDadosCalcImpostoProd> ListImpostosProd = new ObservableCollection<classDadosCalcImpostoProd>();

        /// <summary>
        /// These strings carry the totals from SelectsTotaisNFe to both the SQL parameters and the
        /// JSON body. Each holds the value after it has passed through Aux.ReplaceVirgula.
        /// </summary>
        private string totalproduto = "";
        private string vdesc = "";
        private string vfrete = "";
        private string vseg = "";
        private string voutro = "";
        private string tot_vnf = "";
        private string icms_vbc = "";
        private string vicms = "";
        private string vicmsst = "";
        private string icms_vicmsdeson = "";
        private string ipi_vipi = "";
        private string cofins_vcofins = "";
        private string pis_vpis = "";
        private string vtottrib = "";
        private string vii = "";
        private string peso_liq = "";
        private string vbcst = "";
        
        private string TipoDeNFe = "";
        /// <summary>
        /// Per-item switches that CalcIPI_PIS_CONFINS reads and sets. They are instance fields, so
        /// their values carry over between items and between calls.
        /// </summary>
        private bool IPI_CST_Calcular = true;
        private bool PIS_CST_Calcular = true;
        private bool COFINS_CST_Calcular = true;
        private bool ICMS_BC_Calcular = true;

        /// <summary>
        /// Being async void, callers cannot await it or see whether saving succeeded. Any exception
        /// ends up in a message box here.
        /// </summary>
        public async void SelectsTotaisNFe(string StrCnn, int id_nfe)
        {
            try
            {
            // Awaited before the loop, because ListTotaisNFe is read only after this query has
            // filled it.
            await s_AuxNFe.TotaisNFe(StrCnn, id_nfe, 0);

            // With several rows, each overwrites the fields, so the last row wins. With no rows,
            // the fields keep their earlier values ("" on a new instance) and are saved as they
            // are.
            foreach (var item in s_AuxNFe.ListTotaisNFe)
            {
                totalproduto = Aux.ReplaceVirgula(item.totalproduto.ToString());
                vdesc = Aux.ReplaceVirgula(item.vdesc.ToString());
                vfrete = Aux.ReplaceVirgula(item.vfrete.ToString());
                vseg = Aux.ReplaceVirgula(item.vseg.ToString());
                voutro = Aux.ReplaceVirgula(item.voutro.ToString());
                tot_vnf = Aux.ReplaceVirgula(item.tot_vnf.ToString());
                icms_vbc = Aux.ReplaceVirgula(item.icms_vbc.ToString());
                vicms = Aux.ReplaceVirgula(item.vicms.ToString());
                vicmsst = Aux.ReplaceVirgula(item.vicmsst.ToString());
                icms_vicmsdeson = Aux.ReplaceVirgula(item.icms_vicmsdeson.ToString());
                ipi_vipi = Aux.ReplaceVirgula(item.ipi_vipi.ToString());
                cofins_vcofins = Aux.ReplaceVirgula(item.cofins_vcofins.ToString());
                pis_vpis = Aux.ReplaceVirgula(item.pis_vpis.ToString());
                vtottrib = Aux.ReplaceVirgula(item.vtottrib.ToString());
                vii = Aux.ReplaceVirgula(item.vii.ToString());
                peso_liq = Aux.ReplaceVirgula(item.peso_L.ToString());
                vbcst = Aux.ReplaceVirgula(item.vbcst.ToString());
            }

            // The bool result is ignored. A failed update shows its own message box inside
            // UpdateTotaisNFe.
            await UpdateTotaisNFe(StrCnn, id_nfe);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
            }
        }

        private async Task<bool> UpdateTotaisNFe(string StrCnn, int id_nfe)
        {
            // Web mode returns the service's own result. The database branch returns false only
            // when ExecuteNonQuery throws.
            if (SharedVariables.apps.VersaoWeb)
            {
                var StrJSon = CriaJSonUpdateTotais(id_nfe.ToString());
                return await wAuxNFe.UpdateTotaisNFe(StrJSon);
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    // Connection failures here are not caught in this method. They reach the catch
                    // in SelectsTotaisNFe.
                    Conex1.Open();
                    string UPDATE = " update nfe_cabecalho set" +
                                    " tot_vbc = @tot_vbc," +
                                    " tot_vicms = @tot_vicms," +
                                    " tot_vbcst = @tot_vbcst," +
                                    " tot_vst = @tot_vst," +
                                    " tot_vprod = @tot_vprod," +
                                    " tot_vfrete = @tot_vfrete," +
                                    " tot_vseg = @tot_vseg," +
                                    " tot_vdesc = @tot_vdesc," +
                                    " tot_vii = @tot_vii," +
                                    " tot_vipi = @tot_vipi," +
                                    " tot_vpis = @tot_vpis," +
                                    " tot_vcofins = @tot_vcofins," +
                                    " tot_voutros = @tot_voutros," +
                                    " tot_vicms_deson = @tot_vicms_deson," +
                                    " tot_vnf = @tot_vnf," +
                                    " tot_vtot_trib = @tot_vtot_trib," +
                                    " transp_pesol = @transp_pesol" +
                                    " where id = @id";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        // Every value is a string sent with NpgsqlDbType.Unknown, so PostgreSQL
                        // converts the text to each column's type. An empty string for a numeric
                        // column fails at execution and lands in the catch below.
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vbc", NpgsqlDbType.Unknown) { Value = icms_vbc });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vicms", NpgsqlDbType.Unknown) { Value = vicms });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vbcst", NpgsqlDbType.Unknown) { Value = vbcst });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vst", NpgsqlDbType.Unknown) { Value = vicmsst });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vprod", NpgsqlDbType.Unknown) { Value = totalproduto });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vfrete", NpgsqlDbType.Unknown) { Value = vfrete });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vseg", NpgsqlDbType.Unknown) { Value = vseg });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vdesc", NpgsqlDbType.Unknown) { Value = vdesc });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vii", NpgsqlDbType.Unknown) { Value = vii });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vipi", NpgsqlDbType.Unknown) { Value = ipi_vipi });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vpis", NpgsqlDbType.Unknown) { Value = pis_vpis });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vcofins", NpgsqlDbType.Unknown) { Value = cofins_vcofins });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_voutros", NpgsqlDbType.Unknown) { Value = voutro });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vicms_deson", NpgsqlDbType.Unknown) { Value = icms_vicmsdeson });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vnf", NpgsqlDbType.Unknown) { Value = tot_vnf });
                        pgCom.Parameters.Add(new NpgsqlParameter("tot_vtot_trib", NpgsqlDbType.Unknown) { Value = vtottrib });
                        pgCom.Parameters.Add(new NpgsqlParameter("transp_pesol", NpgsqlDbType.Unknown) { Value = peso_liq });
                        // The id is sent as text too, which is why id_nfe is converted with
                        // ToString.
                        pgCom.Parameters.Add(new NpgsqlParameter("id", NpgsqlDbType.Unknown) { Value = id_nfe.ToString() });

                        try
                        {
                            pgCom.ExecuteNonQuery();
                        }
                        catch (Exception err)
                        {
                            MessageBox.Show(err.ToString());
                            return false;
                        }
                    }
                }
                // Reached after a successful ExecuteNonQuery. It does not check how many rows
                // matched the id.
                return true;
            }
        }

        private string CriaJSonUpdateTotais(string id_nfe)
        {
            try
            {
                // Builds a one-element JSON array by concatenation. It has the same keys as the
                // SQL parameters, every value is a quoted string, and id is the last field.
                var varJSon = "[{\"tot_vbc\":\"" + icms_vbc +
                                             "\",\"tot_vicms\":\"" + vicms +
                                             "\",\"tot_vbcst\":\"" + vbcst +
                                             "\",\"tot_vst\":\"" + vicmsst +
                                             "\",\"tot_vprod\":\"" + totalproduto +
                                             "\",\"tot_vfrete\":\"" + vfrete +
                                             "\",\"tot_vseg\":\"" + vseg +
                                             "\",\"tot_vdesc\":\"" + vdesc +
                                             "\",\"tot_vii\":\"" + vii +
                                             "\",\"tot_vipi\":\"" + ipi_vipi +
                                             "\",\"tot_vpis\":\"" + pis_vpis +
                                             "\",\"tot_vcofins\":\"" + cofins_vcofins +
                                             "\",\"tot_voutros\":\"" + voutro +
                                             "\",\"tot_vicms_deson\":\"" + icms_vicmsdeson +
                                             "\",\"tot_vnf\":\"" + tot_vnf +
                                             "\",\"tot_vtot_trib\":\"" + vtottrib +
                                             "\",\"transp_pesol\":\"" + peso_liq +
                                             "\",\"id\":\"" + id_nfe + "\"}]";
                return varJSon;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
            }
            // Reached only when building the string threw; the caller then sends an empty body.
            return "";
        }

        /// <summary>
        /// Maps the note type to a letter and to whether the ICMS base is calculated. Tipo 0 and 1
        /// both give "N", 2 gives "C", 3 gives "A" with the flag false, and 4 gives "D". Any other
        /// value leaves both fields unchanged.
        /// </summary>
        public void tipoNotaFiscal(int Tipo)
        {
            switch (Tipo)
            {
                case 0:
                    TipoDeNFe = "N";
                    ICMS_BC_Calcular = true;
                    break;
                case 1:
                    TipoDeNFe = "N";
                    ICMS_BC_Calcular = true;
                    break;
                case 2:
                    TipoDeNFe = "C";
                    ICMS_BC_Calcular = true;
                    break;
                case 3:
                    TipoDeNFe = "A";
                    ICMS_BC_Calcular = false;
                    break;
                case 4:
                    TipoDeNFe = "D";
                    ICMS_BC_Calcular = true;
                    break;
            }
        }

        /// <summary>
        /// Fills IPI, PIS and COFINS bases and values for every item, each base being qtd ×
        /// val_unit. CST_PIS and CST_Cofins are applied to all items alike. Example: qtd 2 and
        /// val_unit 50 give a base of 100, and a pis_ppis of 1.65 gives pis_vpis 1.65.
        /// </summary>
        public void CalcIPI_PIS_CONFINS(int TipoNF, string CST_IPI, string CST_PIS, string CST_Cofins)
        {
            foreach (classDadosCalcImpostoProd par in ListImpostosProd)
            {
                // Under Simples Nacional, all three taxes are zeroed for each item.
                if (SharedVariables.apps.CRT == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional_EX)
                {
                    IPI_CST_Calcular = false;
                    PIS_CST_Calcular = false;
                    COFINS_CST_Calcular = false;
                }
                else
                {
                    // Only the PIS and COFINS flags are set back to true. IPI_CST_Calcular keeps
                    // its current value, and nothing in this class sets it to true after
                    // initialization.
                    PIS_CST_Calcular = true;
                    COFINS_CST_Calcular = true;
                }

                decimal Qtd_x_Valor = par.val_unit * par.qtd;

                // The NFC-e model gets no IPI whatever the flag says, so the rate, base and value
                // are all reset to zero.
                if (!IPI_CST_Calcular || TipoNF == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)//Se for Nfce não pode ter destaque IPI
                {
                    par.ipi_pipi = "0";
                    par.ipi_bc = 0;
                    par.ipi_vipi = 0;
                }
                else
                {
                    #region Calculando IPI

                    // A blank or "NT" rate is stored as "0" so the conversion below gets a number.
                    if (par.ipi_pipi.Trim().Equals("") || par.ipi_pipi.Trim().Equals("NT"))
                        par.ipi_pipi = "0";

                    par.ipi_bc = Qtd_x_Valor;
                    // The rate is a percent held as a string. For example, a base of 100 with
                    // ipi_pipi "10" gives ipi_vipi 10.
                    par.ipi_vipi = par.ipi_bc * (Aux.ConverterParaDecimal(par.ipi_pipi) / 100);
                    #endregion
                }

                if (PIS_CST_Calcular)
                {
                    #region Calculando PIS
                    par.pis_vbc = Qtd_x_Valor;
                    par.pis_vpis = par.pis_vbc * par.pis_ppis / 100;

                    // CST 07, 08 or 09 computes the values first and then clears the flag. The
                    // block below then zeroes the base and value for this item.
                    if (CST_PIS.Equals("07") || CST_PIS.Equals("08") || CST_PIS.Equals("09"))
                        PIS_CST_Calcular = false;
                    #endregion
                }

                // Also runs after the Simples Nacional branch, which keeps PIS at zero there.
                if (!PIS_CST_Calcular)
                {
                    par.pis_vbc = 0;
                    par.pis_vpis = 0;
                }

                if (COFINS_CST_Calcular)
                {
                    #region Calculando COFINS
                    par.cofins_vbc = Qtd_x_Valor;
                    par.cofins_vcofins = par.cofins_vbc * par.cofins_pcofins / 100;

                    if (CST_Cofins.Equals("07") || CST_Cofins.Equals("08") || CST_Cofins.Equals("09"))
                        COFINS_CST_Calcular = false;
                    #endregion
                }

                // Same as the PIS rule: the COFINS base and value end at zero for Simples Nacional
                // or for CST 07, 08 and 09.
                if (!COFINS_CST_Calcular)
                {
                    par.cofins_vbc = 0;
                    par.cofins_vcofins = 0;
                }
            }
        }

        public void Calc_vICMS_BC()
        {
            foreach (classDadosCalcImpostoProd par in ListImpostosProd)
            {
                try
                {
                    // Only Regime Normal looks at the item CST. Under Simples Nacional, every item
                    // gets the gross base without discount. For any other CRT value, icms_vbc is
                    // left as it was.
                    if (SharedVariables.apps.CRT == (int)Enumeradores.ClassEnum.CRT.Regime_Normal)
                    {
                        // An empty CST skips only this item; later items are still processed.
                        if (string.IsNullOrEmpty(par.cst)) continue;

                        // CST 60 gets a zero own-ICMS base. Its ST fields are not touched here.
                        if (par.cst.Equals("60"))
                        {
                            par.icms_vbc = 0;
                        }
                        else if (par.cst.Equals("10") || par.cst.Equals("20") || par.cst.Equals("70"))
                        {
                            //vBC= Qtd * val_unit + seg + frete + outros + vII - desc
                            par.icms_vbc = (par.qtd * par.val_unit) + par.vseg + par.vfrete + par.voutro + 
                                            par.vii - par.vdesc;
                            
                            //Caso tenha redução da base de cálculo referente ao ICMS próprio
                            par.icms_vbc = par.icms_vbc - (par.icms_vbc * (par.predbc / 100));

                            // Example: qtd × val_unit 100, ipi_vipi 10 and pmvast 40 give vbcst
                            // (100 + 10) × 1.4 = 154. Under CST 70, a predbcst of 10 lowers it to
                            // 138.6. The own base uses the same terms without IPI; for example,
                            // 100 with predbc 20 gives 80.
                            if (par.cst.Equals("10") || par.cst.Equals("70"))
                            {
                                //vBCSt = (Qtd * val_unit +  seg + frete + outros + vII + vIPI - desc ) * (1 + Perc Margem) 
                                par.vbcst = (par.qtd * par.val_unit + par.vseg + par.vfrete + par.voutro +
                                            par.vii + par.ipi_vipi - par.vdesc)
                                            * (1 + (par.pmvast / 100));

                                //Caso tenha redução da base de cálculo referente ao Icms Subst
                                if (par.cst.Equals("70"))
                                    par.vbcst = par.vbcst - (par.vbcst * (par.predbcst / 100));
                            }
                        }
                        else
                        {
                            //vBC= Qtd * val_unit + seg + frete + outros + vII
                            par.icms_vbc = par.qtd * par.val_unit + par.vseg + par.vfrete + par.voutro +
                                        par.vii;
                        }
                    }
                    else if (SharedVariables.apps.CRT == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional_EX)
                    {
                        // The same sum as the Regime Normal default case, so the discount is not
                        // subtracted.
                        par.icms_vbc = par.qtd * par.val_unit + par.vseg + par.vfrete + par.voutro + 
                                            par.vii;
                    }

                    // For PessoaFisica, the item's IPI is added on top of whichever base was
                    // chosen. Items skipped by the empty-CST check do not get this.
                    if (SharedVariables.apps.PessoaFisica)
                    {
                        par.icms_vbc = par.icms_vbc + par.ipi_vipi;
                    }

                    // Runs inside the loop, so every item's vicms is recomputed once per item
                    // processed. Items not yet reached use their current icms_vbc until their own
                    // pass. Each exception is caught per item, and the loop goes on.
                    Calc_vICMS();
                }
                catch(Exception err)
                {
                    MessageBox.Show(err.ToString());
                }
            }
        }

        public void Calc_vICMS()
        {
            foreach (classDadosCalcImpostoProd par in ListImpostosProd)
            {
                try
                {
                    // Example: icms_vbc 80 with picms 18 gives vicms 14.4. This runs for every
                    // item, whatever the CRT.
                    par.vicms = (par.icms_vbc * (par.picms / 100));

                    if (SharedVariables.apps.CRT == (int)Enumeradores.ClassEnum.CRT.Regime_Normal)
                    {
                        // vicms for this item is already written; only ST is skipped for it.
                        if (string.IsNullOrEmpty(par.cst))
                            continue;

                        // ST value only for CST 10 and 70, from the vbcst that Calc_vICMS_BC set.
                        // For example, 154 with picmsst 18 gives vicmsst 27.72.
                        if (par.cst.Equals("10") || par.cst.Equals("70"))
                        {
                            par.vicmsst = par.vbcst * (par.picmsst / 100);
                        }
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.ToString());
                }
            }
        }

        private void Calc_vTotTrib()
        {
            foreach (classDadosCalcImpostoProd par in ListImpostosProd)
            {
                // The sum of the item's IPI, PIS, COFINS and own ICMS. vicmsst and vii are not
                // included.
                par.valor_total_trib = par.ipi_vipi + par.pis_vpis + par.cofins_vcofins + par.vicms;
            }
        }

    }
}
