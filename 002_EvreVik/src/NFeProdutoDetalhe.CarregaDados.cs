/*
 * Fills the NF-e item detail window from the loaded item rows and starts the automatic tax
 * recalculation for that item. Inicializa awaits the item list and the ICMS CST list, sets the
 * CFOP and the automatic-calculation toggle, calls PegaInfo_icms, and then starts one thread per
 * tax, each handed the shared NfeCab. CarregaDados sets the PIS, COFINS and IPI calculation flags
 * from the CRT and copies every stored field of the matching row into the editors and private
 * fields. It then applies the CFOP presets and runs the PIS and COFINS validation. tipoNotaFiscal
 * maps an invoice type code to TipoDeNFe and ICMS_BC_Calcular, and CarregaDados reads TipoDeNFe
 * when deciding the IPI return fields.
 */
namespace EvreVik
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Threading;
    using System.Data.SqlClient;
    using System.Data;
    using System;
    using System.Linq;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Markup;
    using System.CodeDom.Compiler;
    using EvreVik.Selects;
    using EvreVik.ViewModel;
    using EvreVik.Custom_Control;
    using ClosedXML.Excel;
    using Microsoft.Win32;
    using Npgsql;
    using Control = System.Windows.Controls.Control;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for NFeProdutoDetalhe.xaml
    /// </summary>
    public partial class NFeProdutoDetalhe : Window
    {
        /// <summary>
        /// Loads the item rows for id_prod_nfe first, because the loop below filters ListProduto
        /// and would see stale or empty data without the await. The ICMS CST list is loaded here,
        /// before the timer tick's presets loop over it. For each matching row it sets the CFOP,
        /// fills the CST, origin and unit selectors (PegaInfo_icms) and starts the tax
        /// calculations, each on its own thread.
        /// </summary>
        private async void Inicializa()
        {
            // The item id goes in as text together with "ID", but the rows are still matched on id
            // below before anything is used.
            await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, SharedVariables.apps.id_prod_nfe.ToString(), "ID", 0, "", "");
            // The CST list is fetched for the current CRT, so it has to be reloaded whenever the
            // CRT changes.
            await s_ICMS.ListaCST_ICMS(SharedVariables.apps.StrConn, SharedVariables.apps.CRT, "");

            // If no row carries id_prod_nfe, the loop body never runs: no field is set and no
            // calculation thread starts.
            foreach (var c in s_NFeProduto.ListProduto.Where(x => x.id == SharedVariables.apps.id_prod_nfe))
            {
                // A stored CFOP of 0 means the item has none, so the application-wide CFOP is
                // shown instead; for example, 0 shows apps.CFOPCod and 5102 shows "5102".
                if (c.cfop_nfe == 0)
                    edtCFOPCod.Text = SharedVariables.apps.CFOPCod;
                else
                    edtCFOPCod.Text = c.cfop_nfe.ToString();

                tgCalculoAutomatico.trocaStatus(c.calc_auto);

                // The CFOP and NCM are copied into locals on the UI thread because the worker
                // threads below must not read WPF controls directly.
                string cfop = edtCFOPCod.Text;
                string ncmCod = c.ncm;
                PegaInfo_icms(c);

                // The threads are never joined and run in no fixed order, all working on the same
                // NfeCab. This one runs only when calc_auto is set, the NCM has at least two
                // characters and the CFOP starts with "52" or "61" ("6102" passes, "5102" does
                // not). Substring(0, 2) needs a CFOP of at least two characters.
                new Thread(() =>
                {
                    //Se for cálculo automatico, precisa definir o que deve ser calculado, depende da CFOP
                    if (c.calc_auto && c.ncm.Length >= 2 && (cfop.Substring(0, 2).Equals("52") || cfop.Substring(0, 2).Equals("61")))
                    {
                        Classes.classImpostoICMS imposto = new Classes.classImpostoICMS();
                        imposto.CalculodoICMS(NfeCab);
                    }
                }).Start();

                // Unlike the other threads, the IPI one does not test the CFOP prefix, so it runs
                // for any CFOP once calc_auto is set and the NCM is long enough.
                new Thread(() =>
                {
                    //Se for cálculo automatico, precisa definir o que deve ser calculado, depende da CFOP, IPI definido pe CST
                    if (c.calc_auto && c.ncm.Length >= 2)
                    {
                        Classes.classImpostoIPI imposto = new Classes.classImpostoIPI();
                        imposto.CalculoIPl(NfeCab);
                    }
                }).Start();

                // With CRT 1 or 4 this thread runs CalculadoCSOSN instead of the PIS calculation;
                // the NCM length is not checked here.
                new Thread(() =>
                {
                    //Se for cálculo automatico, precisa definir o que deve ser calculado, depende da CFOP

                    if (c.calc_auto && (cfop.Substring(0, 2).Equals("52") || cfop.Substring(0, 2).Equals("61")))
                    {
                        if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                        {
                            Classes.classImpostoCSOSN imposto = new Classes.classImpostoCSOSN();
                            imposto.CalculadoCSOSN(NfeCab);
                        }
                        else
                        {
                            Classes.classImpostoPIS imposto = new Classes.classImpostoPIS();
                            imposto.CalculoPIS(NfeCab);
                        }
                    }
                }).Start();

                // Same branching as the PIS thread, with COFINS in place of PIS.
                new Thread(() =>
                {
                    //Se for cálculo automatico, precisa definir o que deve ser calculado, depende da CFOP

                    if (c.calc_auto && (cfop.Substring(0, 2).Equals("52") || cfop.Substring(0, 2).Equals("61")))
                    {
                        if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                        {
                            Classes.classImpostoCSOSN imposto = new Classes.classImpostoCSOSN();
                            imposto.CalculadoCSOSN(NfeCab);
                        }
                        else
                        {
                            Classes.classImpostoCOFINS imposto = new Classes.classImpostoCOFINS();
                            imposto.CalculoCOFINS(NfeCab);
                        }
                    }
                }).Start();

                // Computes the destination-state ICMS and then, if a credit rate is present, the
                // SN credit.
                new Thread(() =>
                {
                    //Se for cálculo automatico, precisa definir o que deve ser calculado, depende da CFOP
                    if (c.calc_auto && c.ncm.Length >= 2 && (cfop.Substring(0, 2).Equals("52") || cfop.Substring(0, 2).Equals("61")))
                    {
                        Classes.classICMSUFDestino imposto = new Classes.classICMSUFDestino();

                        // The flag passed depends only on the first two NCM digits: "73181500"
                        // gives true and "84713012" gives false.
                        if (ncmCod.Substring(0, 2).Equals("72") || ncmCod.Substring(0, 2).Equals("73"))
                            imposto.GetProdutoNCM(NfeCab, true);
                        else
                            imposto.GetProdutoNCM(NfeCab, false);

                        Progress(false);
                        // The three editors are read through Dispatcher.Invoke because this code
                        // runs off the UI thread. The array holds the credit rate, the unit value
                        // and the quantity, in that order.
                        string[] valores = Dispatcher.Invoke(() => new[] { edtAliqCerdICMS.Text, edtValorUnit.Text, edtQtd.Text });

                        // The SN credit runs only for a positive credit rate. The unit value is
                        // passed both as the second and the fourth argument, converted to double.
                        if (Aux.ConverteStringDecimal(valores[0]) > (decimal)0.00)
                        {
                            Classes.classImpostoSN imposto_sn = new Classes.classImpostoSN();
                            imposto_sn.cSN(false, decimal.ToDouble(Aux.ConverteStringDecimal(valores[1])), decimal.ToDouble(Aux.ConverteStringDecimal(valores[2])), decimal.ToDouble(Aux.ConverteStringDecimal(valores[1])));
                        }
                    }
                }).Start();

                // Same condition as the ICMS thread: calc_auto set, an NCM of at least two
                // characters and a CFOP starting with "52" or "61".
                new Thread(() =>
                {
                    //Se for cálculo automatico, precisa definir o que deve ser calculado, depende da CFOP
                    if (c.calc_auto && c.ncm.Length >= 2 && (cfop.Substring(0, 2).Equals("52") || cfop.Substring(0, 2).Equals("61")))
                    {
                        Classes.classImpostoICMSST imposto = new Classes.classImpostoICMSST();
                        imposto.CalculodoICMSST(NfeCab);
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Copies the matching item row into the form, then loads the product list if needed,
        /// applies the CFOP presets, validates PIS and COFINS and hides the progress indicator.
        /// </summary>
        private async void CarregaDados()
        {
            global::ViewModel.Util.TrocaCor(edtCnpjFab, false);

            // CRT 1 or 4 switches off the IPI, PIS and COFINS calculations. Any other CRT switches
            // on only PIS and COFINS, leaving IPI_CST_Calcular as it was.
            if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
            {
                IPI_CST_Calcular = false;
                PIS_CST_Calcular = false;
                COFINS_CST_Calcular = false;
            }
            else
            {
                PIS_CST_Calcular = true;
                COFINS_CST_Calcular = true;
            }

            // Every row is scanned, but only the one whose id equals id_prod_nfe is applied.
            foreach (var c in s_NFeProduto.ListProduto)
            {
                if (c.id == SharedVariables.apps.id_prod_nfe)
                {
                    prc_desconto = c.prc_desconto;
                    Ax_Padrao = c.ax_padrao;

                    // These ids are kept in fields; id_prod is used below to load the product
                    // list.
                    id_detalhe = c.id;
                    id_nfe = c.id_nfe;
                    id_prod = c.id_prod;
                    edtCodigo.Text = c.codigo_prod;
                    edtDesc.Text = c.descricao;
                    edtCEAN.Text = c.ean_trib;
                    edtNCMCod.Text = c.ncm;
                    edtCest.Text = c.cest;

                    if (c.cfop_nfe == 0)
                        edtCFOPCod.Text = SharedVariables.apps.CFOPCod;
                    else
                        edtCFOPCod.Text = c.cfop_nfe.ToString();

                    edtQtd.Text = c.qtd.ToString();
                    // Keeps the quantity as loaded, separate from the editable text box.
                    QtdInicial = c.qtd;
                    edtValorUnit.Text = c.val_unit.ToString();
                    edtDesconto.Text = c.vdesc.ToString();
                    edtTotal.Text = c.valor_total.ToString();
                    edtAliqICMsNormal.Text = c.picms.ToString();
                    edtAliqReduBC.Text = c.predbc.ToString();
                    edtValBC.Text = c.vbc.ToString();
                    edtValorICMS.Text = c.vicms.ToString();

                    // A zero or negative ST rate is shown as "0".
                    if (c.picmsst > (decimal)0.00)
                        edtAliqICMSST.Text = c.picmsst.ToString();
                    else
                        edtAliqICMSST.Text = "0";

                    edtpST.Text = c.icms_pst.ToString();
                    // Currency format with two decimals in the culture held by cultura.
                    edtvBCSTRet.Text = String.Format(cultura, "{0:C2}", c.icms_vbcstret);
                    edtvICMSSTRet.Text = String.Format(cultura, "{0:C2}", c.icms_vicmsstret);
                    edtAliqCerdICMS.Text = String.Format(cultura, "{0:C2}", c.pcredsn);
                    edtValorICMSDeson.Value = c.icms_vicmsdeson;

                    // The desonerated-ICMS section is shown only when there is a nonzero amount.
                    if (edtValorICMSDeson.Value == 0)
                        GridIcmDeson.Visibility = Visibility.Collapsed;
                    else
                        GridIcmDeson.Visibility = Visibility.Visible;

                    // Stored reason codes map to combo positions: 3 to 0, 9 to 1 and 12 to 2. Any
                    // other code leaves the current selection unchanged.
                    switch (c.mot_des_icms)
                    {
                        case 3:
                            cbxMotIcmsDeson.SelectedIndex = 0; //Uso na agropecuária
                            break;
                        case 9:
                            cbxMotIcmsDeson.SelectedIndex = 1; //Outros
                            break;
                        case 12:
                            cbxMotIcmsDeson.SelectedIndex = 2; //Órgão de Fomento e Desenvolvimento Agropecuário                    
                            break;
                    }

                    // "S" selects the first entry and "N" the second; any other value, including
                    // null, clears the selection.
                    switch (c.ind_escala)
                    {
                        case "S":
                            cbxEscala.SelectedIndex = 0;
                            break;
                        case "N":
                            cbxEscala.SelectedIndex = 1;
                            break;
                        default:
                            cbxEscala.SelectedIndex = -1;
                            break;
                    }

                    edtCnpjFab.Text = c.cnpj_fab;

                    edtAliqICMsReduST.Text = c.predbcst.ToString();
                    edtValBCST.Text = c.vbcst.ToString();
                    edtValorICMSST.Text = c.vicmsst.ToString();

                    edtCodEnqIPI.Text = c.cenq;
                    edtBCIPI.Text = c.ipi_bc.ToString();

                    // The IPI rate is stored as text; an empty value or "NT" is shown as "0".
                    if (c.ipi_pipi.Equals("") || c.ipi_pipi.Equals("NT"))
                        edtAliqIPI.Text = "0";
                    else
                        edtAliqIPI.Text = c.ipi_pipi;

                    // The EX code is shown with two digits, so 5 becomes "05".
                    edtEXTIPI.Text = c.ipi_ex.ToString("00");
                    edtValIPI.Text = c.ipi_vipi.ToString();
                    edtPISBC.Text = c.pis_vbc.ToString();
                    edtValPIS.Value = c.pis_vpis;
                    edtAliqPIS.Text = c.pis_ppis.ToString();
                    edtBCCofins.Text = c.cofins_vbc.ToString();
                    edtAliqCofins.Text = c.cofins_pcofins.ToString();
                    edtValCofins.Text = c.cofins_vcofins.ToString();
                    edtSeguro.Value = c.vseg;
                    edtFrete.Text = c.vfrete.ToString();
                    edtOutrasDesp.Text = c.voutro.ToString();
                    edtValCredICMS.Text = c.vcredicmssn.ToString();
                    edtValTotTribLT.Text = c.valor_total_trib.ToString();
                    edtxPed.Text = c.xped;

                    // The test uses the application-wide CFOP, not the item's, or a TipoDeNFe of
                    // "D".
                    if (SharedVariables.apps.CFOPCod.Equals("5411") || (SharedVariables.apps.CFOPCod.Equals("6411")) || TipoDeNFe.Equals("D"))
                    {
                        // A return percentage of 0 defaults to 100, and the default is written
                        // back onto the row object itself.
                        if (c.ipi_pdevol == 0)
                            c.ipi_pdevol = 100;

                        edtpIPIDevolucao.Value = (int)c.ipi_pdevol;
                        // Returned IPI = vipi * pdevol / 100, passed through text, converted back
                        // and given to TruncarDStr with 2 decimals; for example, 20.00 at 50%
                        // gives 10.00.
                        edtIPIDevolvido.Text = Aux.TruncarDStr(Aux.ConverterParaDecimal(((((c.ipi_vipi) * (c.ipi_pdevol)) / (100)).ToString())), 2);
                    }
                    else
                    {
                        edtIPIDevolvido.Text = "0";
                        edtpIPIDevolucao.Value = 0;
                    }

                    edtnPed.Text = c.nitem_ped.ToString();
                    // -1 is the stored marker for no order item number, so the box is left empty.
                    if (c.nitem_ped == -1)
                    {
                        edtnPed.Text = "";
                    }

                    edtnFCI.Text = c.nfci;
                    edtInfoComple.Text = c.inf_adprod;
                    edtPesoL.Text = c.peso_liq.ToString();
                    edtValorII.Value = c.vii;
                    // The stored modBC and modBCST values are used directly as combo indexes, so
                    // the combo entries must follow the code order.
                    cbxModBC.SelectedIndex = c.modbc;
                    cbxModBCST.SelectedIndex = c.modbcst;

                    // The MVA is editable only when the ST base mode is at index 4; otherwise it
                    // is reset to "0" and disabled.
                    if (cbxModBCST.SelectedIndex == 4)
                    {
                        edtMVA.Text = c.pmvast.ToString();
                        edtMVA.IsEnabled = true;
                    }
                    else
                    {
                        edtMVA.Text = "0";
                        edtMVA.IsEnabled = false;
                    }

                    // The destination-state tab is shown only when id_dest is 2, ind_final is 1
                    // and ind_ie_dest is 9. Outside that case this code does not change the tab's
                    // visibility and just shows the stored rate.
                    if (NfeCab.id_dest == 2 && NfeCab.ind_final == 1 && NfeCab.ind_ie_dest == 9)
                    {
                        tabUFDestito.Visibility = System.Windows.Visibility.Visible;

                        // A stored rate of zero triggers a lookup in the central tax table; a
                        // nonzero rate is shown as stored.
                        if (c.picms_uf_dest == (decimal)0.00) // Vai buscar quando for saidas interestaduais e for cliente NÃO CONTRIBUINTES
                        {
                            // The new thread only queues work at Send priority, so the list load
                            // and the text write both run on the UI thread.
                            new Thread(() =>
                            {
                                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(async () =>
                                {
                                    await s_Central_Imp.ListaCentralImposto(SharedVariables.apps.StrConn, 0);
                                    // If several entries have type "ICMS", the last one wins.
                                    foreach (var x in s_Central_Imp.ListCentralImposto)
                                    {
                                        if (x.tipo.Equals("ICMS"))
                                            edt_pICMSUFDest.Text = x.pecentual.ToString();
                                    }
                                }));
                            }).Start();
                        }
                        else
                            edt_pICMSUFDest.Text = c.picms_uf_dest.ToString();
                    }
                    else
                        edt_pICMSUFDest.Text = c.picms_uf_dest.ToString();

                    // Each stored amount is passed to TruncarDStr with 2 decimals.
                    edt_vBCUFDest.Text = Aux.TruncarDStr(c.vbc_uf_dest, 2);
                    edt_vBCFCPUFDest.Text = Aux.TruncarDStr(c.vbc_fcpuf_dest, 2);
                    edt_pFCPUFDest.Text = c.pfcp_uf_dest.ToString();
                    edt_pICMSInter.Text = c.picms_inter.ToString();
                    edt_pICMSInterPart.Text = c.picms_inter_part.ToString();
                    edt_vFCPUFDest.Text = Aux.TruncarDStr(c.vfcp_uf_dest, 2);
                    edt_vICMSUFDest.Text = Aux.TruncarDStr(c.vicms_uf_dest, 2);
                    edt_vICMSUFRemet.Text = Aux.TruncarDStr(c.vicms_uf_remet, 2);

                    // The item total is recalculated only after all fields above are filled.
                    CalcTotalItem();
                }
            }

            // The product list is fetched only when it is null or empty. It uses id_prod from the
            // matched row, or the field's earlier value if no row matched.
            if (s_Produto.ListProduto == null || s_Produto.ListProduto.Count == 0)
                await s_Produto.ListaProduto(SharedVariables.apps.StrConn, id_prod.ToString(), "ID", 0, false);

            // The presets run on the CFOP finally shown in the box, with surrounding spaces
            // trimmed.
            PreConfiguraPelaCFOP(edtCFOPCod.Text.Trim());

            PIS_VALIDACAO();
            COFINS_VALIDACAO();
            Progress(false);
        }

        /// <summary>
        /// Sets NFCe and maps the type code to TipoDeNFe and to whether the ICMS base is
        /// calculated.
        /// </summary>
        public void tipoNotaFiscal(string Tipo, string _NFCe)
        {
            NFCe = _NFCe;

            // An unknown code leaves TipoDeNFe and ICMS_BC_Calcular unchanged. Both "0" and "1"
            // map to "N".
            switch (Tipo)
            {
                case "0":
                    TipoDeNFe = "N";
                    ICMS_BC_Calcular = true;
                    break;
                case "1.1": //Garantia
                    TipoDeNFe = "GARANTIA";
                    ICMS_BC_Calcular = true;
                    break;
                case "1.2": // Devolução
                    TipoDeNFe = "DEVOL_BENS";
                    ICMS_BC_Calcular = false;
                    break;
                case "1.3": // Referente a Cupom
                    TipoDeNFe = "REF_CUPOM";
                    ICMS_BC_Calcular = false;
                    break;
                case "1.4": // Retorno Industrialização
                    TipoDeNFe = "RET_INDUST";
                    ICMS_BC_Calcular = false;
                    break;
                case "1.5":
                    TipoDeNFe = "RET_NAO_UTILI_INDUST";
                    ICMS_BC_Calcular = false;
                    break;
                case "1.6": // Cobrança Industrializada
                    TipoDeNFe = "COBRANCA_INDUST";
                    ICMS_BC_Calcular = false;
                    break;
                case "1":
                    TipoDeNFe = "N"; //manual
                    ICMS_BC_Calcular = true;
                    break;
                case "2":
                    TipoDeNFe = "C"; //complemento ICMS
                    ICMS_BC_Calcular = true;
                    break;
                case "3":
                    TipoDeNFe = "A"; //complemento IPI
                    ICMS_BC_Calcular = false;
                    break;
                case "4":
                    TipoDeNFe = "D";
                    ICMS_BC_Calcular = true;
                    break;
            }

            // Applied after the switch, so CFOP 5902 or 6902 turns off the ICMS base calculation
            // for every type code. It reads the CFOP box as it stands when this method is called.
            if (edtCFOPCod.Text.Equals("5902") || edtCFOPCod.Text.Equals("6902")) // Cobrança Indiustrializada
                ICMS_BC_Calcular = false;
        }
    }
}
