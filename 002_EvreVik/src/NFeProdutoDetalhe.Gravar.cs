
/*
 * Validates and saves one NF-e item edited in this window, then adjusts stock reservations for the
 * change in quantity. btnOK_Click first normalises empty fields, optionally reruns the tax
 * calculations, and checks required fields, returning early with a message and focus on the first
 * failing field. It then saves either through a JSON call when SharedVariables.apps.VersaoWeb is
 * set, or through a PostgreSQL UPDATE on nfe_produtos keyed by id_detalhe. Only after a successful
 * save does it call ReservarEstoque and set DialogResult to true. ReservarEstoque compares
 * QtdInicial with the edited quantity and writes paired stock movements plus a change to
 * estoque_prod_reservado for the difference.
 */
using EvreVik;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using Selects;
using SharedList;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik
{
    public partial class NFeProdutoDetalhe : Window
    {
        /// <summary>
        /// Saves the item, or returns early and leaves the dialog open when a required field is
        /// missing, the MVA is zero in a substitution case, or the save fails.
        /// </summary>
        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // UnidadeUso and CFOP start empty and are filled later; the next three start as the
            // literal text null so that they go into the SQL as NULL when nothing sets them.
            string UnidadeUso = "";  //Unidade
            string icms_cst = "";
            string MotIcmsDeson = "null";
            string ind_escala = "null";
            string cnpj_fab = "null";
            String CFOP = "";
            // Asks sAuxNFe.CalcularST whether the CFOP typed so far needs tax substitution; the
            // result is used below with CST 10 and 70 to require an MVA.
            bool CalculaST = await sAuxNFe.CalcularST(SharedVariables.apps.StrConn, edtCFOPCod.Text);
            // Blank discount, MVA, ICMS ST rate and base reduction become zero, so the decimal
            // conversion below and the SQL parameters later always get a number.
            if (edtDesconto.Value == null) edtDesconto.Value = 0;
            if (edtMVA.Text.Trim().Equals("")) edtMVA.Text = "0";
            if (edtAliqICMSST.Text.Trim().Equals("")) edtAliqICMSST.Text = "0";
            if (edtAliqReduBC.Text.Trim().Equals("")) edtAliqReduBC.Text = "0";
            decimal MVA = Aux.ConverterParaDecimal(edtMVA.Text);
            // This block only runs when a CST has been chosen; a missing CST is reported further
            // down.
            if ((edtCSTDesc.Tag != null) && !String.IsNullOrEmpty(edtCSTDesc.Tag.ToString()))
            {
                // If the CST is not one of the codes in this list, CEST and the scale indicator
                // are cleared, so the later check that a CEST needs a scale cannot fire for those
                // CSTs.
                if (!((edtCSTDesc.Tag.Equals("10") || edtCSTDesc.Tag.Equals("30") || edtCSTDesc.Tag.Equals("60") || edtCSTDesc.Tag.Equals("70") || edtCSTDesc.Tag.Equals("90")) || (edtCSTDesc.Tag.Equals("201") || edtCSTDesc.Tag.Equals("202") || edtCSTDesc.Tag.Equals("203") || edtCSTDesc.Tag.Equals("500") || edtCSTDesc.Tag.Equals("900")) || (edtCSTDesc.Tag.Equals("11") || edtCSTDesc.Tag.Equals("12") || edtCSTDesc.Tag.Equals("13") || edtCSTDesc.Tag.Equals("71") || edtCSTDesc.Tag.Equals("72")) || edtCSTDesc.Tag.Equals("73") || edtCSTDesc.Tag.Equals("75")))
                {
                    edtCest.Text = "";
                    cbxEscala.SelectedIndex = -1;
                }

                // CST 10, CST 70, or a CFOP that CalcularST marks as substitution all need a
                // non-zero MVA; a zero MVA moves to the first tab pair and selects the field.
                if (edtCSTDesc.Tag.Equals("10") || edtCSTDesc.Tag.Equals("70") || CalculaST)
                {
                    if (MVA == 0)
                    {
                        MessageBox.Show("Em operações com substituição tributária o Campo Margem do Valor Agregado (MVA) deve ser informado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                        myTabOutros.SelectedIndex = 0;
                        myTabImpostos.SelectedIndex = 0;
                        edtMVA.Focus();
                        edtMVA.SelectAll();
                        return;
                    }
                }

            }

            // With automatic calculation on, the item total, IPI, PIS and COFINS are recalculated
            // from the current fields, so the values saved are the recalculated ones and not what
            // was typed.
            if (tgCalculoAutomatico.Toggled1)
            {
                CalcTotalItem();
                CalculoIPI();
                CalculoPIS();
                CalculoCOFINS();
            }

            // The destination-state ICMS and FCP values are only computed when NfeCab has id_dest
            // 2, ind_final 1 and ind_ie_dest 9, and then only with automatic calculation on.
            if (NfeCab.id_dest == 2 && NfeCab.ind_final == 1 && NfeCab.ind_ie_dest == 9)
            {
                if (tgCalculoAutomatico.Toggled1)
                {
                    CalcvFCPUFDest();
                    CalcvICMSUFDest();
                    CalcvICMSUFRemet();
                }
            }
            else
            {
                // In every other case these fields are reset to zero, with the interstate share at
                // 100, so no stale values from an earlier case are saved.
                edt_pICMSUFDest.Text = "0";
                edt_vBCUFDest.Text = "0";
                edt_vBCFCPUFDest.Text = "0";
                edt_pFCPUFDest.Text = "0";
                edt_pICMSInter.Text = "0";
                edt_pICMSInterPart.Text = "100";
                edt_vFCPUFDest.Text = "0";
                edt_vICMSUFDest.Text = "0";
                edt_vICMSUFRemet.Text = "0";
            }

            // The ICMS base is only recalculated when ICMS_BC_Calcular is set, while the ICMS
            // value and the total tax always are; these run before the checks below, so the form
            // keeps the new values even when a later check stops the save.
            if (ICMS_BC_Calcular)
                await Calc_vICMS_BC();
            await Calc_vICMS();

            Calc_vTotTrib();


            // A CFOP of blank or 0 counts as missing; the field is cleared and focused before the
            // message.
            if ((edtCFOPCod.Text.Trim().Equals("") || edtCFOPCod.Text.Trim().Equals("0")))
            {
                edtCFOPCod.Text = "";
                edtCFOPCod.Focus();
                MessageBox.Show("O Campo CFOP é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The selected unit is put in a one-item list and cast to classUnidade in the loop; a
            // null selection reaches the null check, and otherwise its sigla is used for both unid
            // and unid_trib.
            List<dynamic> Lista4 = new List<dynamic>();
            Lista4.Add(cbxUniUso.SelectedItem);
            foreach (classUnidade reg4 in Lista4)
            {
                if (reg4 == null)
                {
                    MessageBox.Show("O Campo Unidade é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxUniUso.IsDropDownOpen = true;
                    return;
                }
                else
                {
                    UnidadeUso = reg4.sigla;
                }
            }

            // A missing CST sends the user to the ICMS tab and opens the CST search instead of
            // just focusing a field.
            if ((edtCSTDesc.Tag == null) || String.IsNullOrEmpty(edtCSTDesc.Tag.ToString()))
            {
                MessageBox.Show("O campo CST ICMS é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTabOutros.SelectedIndex = 0;
                myTabImpostos.SelectedIndex = 0;
                AbreBuscaDeCST();
                return;
            }

            // Origin, IPI, PIS and COFINS situations must each be chosen; every check switches to
            // the inner tab that holds its field (0 to 3) and opens its dropdown.
            if (cbxOrigem.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Origem do produto é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTabOutros.SelectedIndex = 0;
                myTabImpostos.SelectedIndex = 0;
                cbxOrigem.IsDropDownOpen = true;
                cbxOrigem.Focus();
                return;
            }

            if (cbxCST_IPI.SelectedIndex == -1)
            {
                MessageBox.Show("O campo IPI Situação Tributaria é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTabOutros.SelectedIndex = 0;
                myTabImpostos.SelectedIndex = 1;
                cbxCST_IPI.IsDropDownOpen = true;
                return;
            }

            if (cbxCST_PIS.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo PIS Situação Tributaria é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTabOutros.SelectedIndex = 0;
                myTabImpostos.SelectedIndex = 2;
                cbxCST_PIS.IsDropDownOpen = true;
                return;
            }

            if (cbxCST_Cofins.SelectedIndex == -1)
            {
                MessageBox.Show("O campo COFINS Situação Tributaria é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTabOutros.SelectedIndex = 0;
                myTabImpostos.SelectedIndex = 3;
                cbxCST_Cofins.IsDropDownOpen = true;

                return;
            }

            // Empty PIS value and rate become zero before the save.
            if (String.IsNullOrEmpty(edtValPIS.Text))
            {
                edtValPIS.Text = "0";
            }

            if (String.IsNullOrEmpty(edtAliqPIS.Text))
            {
                edtAliqPIS.Text = "0";
            }


            // An empty exemption value becomes zero before its Value is tested against zero below.
            if (String.IsNullOrEmpty(edtValorICMSDeson.Text.Trim()))
            {
                edtValorICMSDeson.Text = "0";
            }

            if ((edtCSTDesc.Tag != null) && !String.IsNullOrEmpty(edtCSTDesc.Tag.ToString()))
            {
                // CFOP is taken trimmed here for the modality check that follows.
                CFOP = edtCFOPCod.Text.Trim();

                if ((edtCSTDesc.Tag.Equals("900") || edtCSTDesc.Tag.Equals("90")) && (!(CFOP.Equals("5124") && CFOP.Equals("5125") && CFOP.Equals("6124")) || !CFOP.Equals("6125")))
                {
                    if (cbxModBC.SelectedIndex == -1)
                    {
                        MessageBox.Show("O Campo Modalidade da base de Cálculo é de preenchimento Obrigatório para o CSOSN escolhido!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                        myTabOutros.SelectedIndex = 0;
                        myTabImpostos.SelectedIndex = 0;
                        cbxModBC.IsDropDownOpen = true;
                        return;
                    }
                }

                // The CST is wrapped in single quotes so it can be placed straight into the UPDATE
                // text; the else branch writes an unquoted null.
                icms_cst = "'" + edtCSTDesc.Tag.ToString() + "'";
            }
            else
            {
                icms_cst = "null";
            }


            // A positive ICMS exemption value requires a reason; the reason code is the first two
            // characters of the selected text, trimmed and quoted for the SQL.
            if (edtValorICMSDeson.Value > 0)
            {
                if (cbxMotIcmsDeson.SelectedIndex == -1)
                {
                    MessageBox.Show("O Campo Motivo Desoneração é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                else
                {
                    MotIcmsDeson = "'" + cbxMotIcmsDeson.Text.Substring(0, 2).Trim() + "'";
                }
            }


            // The scale indicator is the first character of the selected text, quoted; when that
            // character is N, a manufacturer CNPJ must also be filled in.
            if (cbxEscala.SelectedIndex > -1)
            {
                ind_escala = "'" + cbxEscala.Text.Substring(0, 1) + "'";
                if ((cbxEscala.Text.Substring(0, 1).Equals("N")) && (edtCnpjFab.Text.Trim().Equals("")))
                {
                    MessageBox.Show("O CNPJ do Fabricante do Produto é obrigatório para escala de fabricação não relevante", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtCnpjFab.Focus();
                    return;
                }
            }
            // A non-empty manufacturer CNPJ is also kept here in quoted form, although the UPDATE
            // below binds @cnpj_fab separately.
            if (!edtCnpjFab.Text.Trim().Equals(""))
                cnpj_fab = "'" + edtCnpjFab.Text.Trim() + "'";

            // A filled CEST requires a scale indicator; this moves to the fourth outer tab and
            // opens that dropdown.
            if (!edtCest.Text.Trim().Equals("") && cbxEscala.SelectedIndex == -1)
            {
                MessageBox.Show("O campo Ind. Escala é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTabOutros.SelectedIndex = 3;
                cbxEscala.IsDropDownOpen = true;
                return;
            }


            try
            {
                // A null total tax becomes zero and is then turned into a string truncated to two
                // decimals, e.g. 12.349 gives 12.34.
                if (edtValTotTribLT.Value == null) edtValTotTribLT.Value = 0;
                var vTotTrib = Aux.TruncarDStr(edtValTotTribLT.Value.Value, 2);

                // With CRT 1 or 4 the total tax is saved as 0 unless the CST, with its quotes
                // stripped, is 900 or 90.
                if ((SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                    && icms_cst.Replace("'", "") != "900" && icms_cst.Replace("'", "") != "90")
                    vTotTrib = "0";

                // The web path sends the same values as JSON through wNFeProdu.UpdateProdutoNFe;
                // stock is reserved and the dialog closes only when that call returns true, and
                // the method returns either way, skipping the database path.
                if (SharedVariables.apps.VersaoWeb)
                {
                    var JSon = CriaJsonStringProduto(UnidadeUso, vTotTrib, icms_cst, MotIcmsDeson, ind_escala, cnpj_fab);

                    if (await wNFeProdu.UpdateProdutoNFe(JSon))
                    {
                        await ReservarEstoque();
                        DialogResult = true;
                    }
                    return;
                }

                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    // An empty order item number becomes 0 before it is bound to @nitem_ped.
                    if (edtnPed.Text.Trim().Equals(""))
                        edtnPed.Text = "0";
                    // The ICMS value is converted once here and truncated to four decimals in the
                    // UPDATE.
                    decimal vlrICMS;
                    vlrICMS = Aux.ConverterParaDecimal(edtValorICMS.Text);

                    string UPDATE = "";

                    // The UPDATE mixes bound parameters for free text and rates with values
                    // written straight into the SQL text, mostly truncated to two decimals and to
                    // four for unit price, ICMS and the credit value; ean_trib and qtd_trib reuse
                    // the @cod_barra and @qtd parameters, modbc and modbcst store the dropdown
                    // index, picms_inter_part is always 100, calc_auto is the toggle's True or
                    // False, and the row is chosen by id_detalhe.
                    UPDATE = @"update nfe_produtos set cod_barra = @cod_barra"
                    + ",descricao = @descricao"
                    + ",ncm = @ncm"
                    + ",cest = @cest"
                    + ",cfop_nfe = @cfop_nfe"
                    + ",unid ='" + UnidadeUso
                    + "',qtd = @qtd"
                    + ",val_unit ='" + Aux.TruncarDStr(edtValorUnit.Value.Value, 4)
                    + "',valor_total ='" + Aux.TruncarDStr(edtTotal.Value.Value, 2)
                    + "',ean_trib = @cod_barra"
                    + ",unid_trib ='" + UnidadeUso
                    + "',qtd_trib = @qtd"
                    + ",vdesc ='" + Aux.ReplaceVirgula(edtDesconto.Value.ToString())
                    + "',valor_total_trib ='" + vTotTrib
                    + "',voutros ='" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtOutrasDesp.Text), 2)
                    + "',indtot ='1',xped = @xped"
                    + ",nitem_ped = @nitem_ped"
                    + ",inf_adprod = @inf_adprod"
                    + ",orig ='" + cbxOrigem.Text.Substring(0, 1)
                    + "',icms_cst =" + icms_cst
                    + ",modbc ='" + cbxModBC.SelectedIndex.ToString()
                    + "',predbc = @predbc"
                    + ",vbc ='" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtValBC.Text), 2)
                    + "',picms = @picms"
                    + ",vicms ='" + Aux.TruncarDStr(vlrICMS, 4)
                    + "',icms_vicmsdeson ='" + Aux.TruncarDStr(edtValorICMSDeson.Value.Value, 2)
                    + "',mot_des_icms =" + MotIcmsDeson
                    + ",modbcst ='" + cbxModBCST.SelectedIndex.ToString()
                    + "',pmvast = @pmvast"
                    + ",icms_vbcstret ='" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtvBCSTRet.Text), 2)
                    + "',icms_vicmsstret ='" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtvICMSSTRet.Text), 2)
                    + "',predbcst = @predbcst"
                    + ",vbcst ='" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtValBCST.Text), 2)
                    + "',picmsst = @picmsst"
                    + ",icms_pst = @icms_pst"
                    + ",vicmsst ='" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtValorICMSST.Text), 2)
                    + "',cenq = @cenq"
                    + ",ipi_cst ='" + cbxCST_IPI.Text.Substring(0, 2)
                    + "',ipi_pipi = @ipi_pipi"
                    + ",ipi_bc ='" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtBCIPI.Text), 2)
                    + "',ipi_vipi = @ipi_vipi"
                    + ", ipi_ex =" + Aux.StringToInt(edtEXTIPI.Text)
                    + ", pis_cst ='" + cbxCST_PIS.Text.Substring(0, 2)
                    + "',pis_vbc ='" + Aux.TruncarDStr(edtPISBC.Value.Value, 2)
                    + "',pis_ppis = @pis_ppis"
                    + ",pis_vpis ='" + Aux.TruncarDStr(edtValPIS.Value.Value, 2)
                    + "',cofins_cst ='" + cbxCST_Cofins.Text.Substring(0, 2)
                    + "',cofins_vbc ='" + Aux.TruncarDStr(edtBCCofins.Value.Value, 2)
                    + "',cofins_pcofins = @cofins_pcofins"
                    + ",cofins_vcofins ='" + Aux.TruncarDStr(edtValCofins.Value.Value, 2)
                    + "',nfci = @nfci"
                    + ",vseg ='" + Aux.TruncarDStr(edtSeguro.Value.Value, 2)
                    + "',vfrete ='" + Aux.TruncarDStr(edtFrete.Value.Value, 2)
                    + "',voutro ='" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtOutrasDesp.Text), 2)
                    + "',pcredsn = @pcredsn"
                    + ",vcredicmssn ='" + Aux.TruncarDStr(edtValCredICMS.Value.Value, 4)
                    + "',vii ='" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtValorII.Text), 2)
                    + "',peso_liq = @peso_liq"
              
                    + ", ind_escala =" + ind_escala
                    + ", cnpj_fab = @cnpj_fab"
                    + ", ipi_pdevol ='" + edtpIPIDevolucao.Value.ToString()
                    + "', ipi_vipidevol ='" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edtIPIDevolvido.Text), 2)
                    + "', vbc_uf_dest = '" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_vBCUFDest.Text), 2)
                    + "', vbc_fcpuf_dest = '" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_vBCFCPUFDest.Text), 2)
                    + "', pfcp_uf_dest = '" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_pFCPUFDest.Text), 2)
                    + "', picms_uf_dest = '" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_pICMSUFDest.Text), 2)
                    + "', picms_inter = '" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_pICMSInter.Text), 2)
                    + "', picms_inter_part = '" + (100).ToString()
                    + "', vfcp_uf_dest = '" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_vFCPUFDest.Text), 2)
                    + "', vicms_uf_dest = '" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_vICMSUFDest.Text), 2)
                    + "', vicms_uf_remet = '" + Aux.TruncarDStr(Aux.ConverterParaDecimal(edt_vICMSUFRemet.Text), 2)
                    + "', calc_auto = " + tgCalculoAutomatico.Toggled1.ToString()
                    + "  where id ='" + id_detalhe + "'";

                    Conex1.Open();
                    // Each parameter is added under the name it has in the UPDATE; the ones typed
                    // as NpgsqlDbType.Unknown are sent as text and PostgreSQL infers their column
                    // types.
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("@cod_barra", edtCEAN.Text);
                        pgCom.Parameters.AddWithValue("@descricao", edtDesc.Text);
                        pgCom.Parameters.AddWithValue("@xped", edtxPed.Text.Trim());
                        // Line breaks are removed from the extra product information before it is
                        // saved.
                        pgCom.Parameters.AddWithValue("@inf_adprod", edtInfoComple.Text.Trim().Replace(Environment.NewLine, ""));
                        pgCom.Parameters.AddWithValue("@nfci", edtnFCI.Text.Trim());
                        pgCom.Parameters.Add(new NpgsqlParameter("@ncm", NpgsqlDbType.Unknown) { Value = edtNCMCod.Text });
                        pgCom.Parameters.Add(new NpgsqlParameter("@cest", NpgsqlDbType.Unknown) { Value = edtCest.Text });
                        pgCom.Parameters.Add(new NpgsqlParameter("@cfop_nfe", NpgsqlDbType.Unknown) { Value = edtCFOPCod.Text });
                        pgCom.Parameters.Add(new NpgsqlParameter("@nitem_ped", NpgsqlDbType.Unknown) { Value = edtnPed.Text.Trim() });
                        pgCom.Parameters.Add(new NpgsqlParameter("@cenq", NpgsqlDbType.Unknown) { Value = edtCodEnqIPI.Text });
                        // A blank manufacturer CNPJ is stored as NULL rather than as an empty
                        // string.
                        pgCom.Parameters.Add(new NpgsqlParameter("@cnpj_fab", NpgsqlDbType.Unknown) { Value = edtCnpjFab.Text.Trim().Equals("") ? (object)DBNull.Value : edtCnpjFab.Text.Trim() });
                        pgCom.Parameters.Add(new NpgsqlParameter("@qtd", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtQtd.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@predbc", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtAliqReduBC.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@picms", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtAliqICMsNormal.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@pmvast", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtMVA.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@predbcst", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtAliqICMsReduST.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@picmsst", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtAliqICMSST.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@icms_pst", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtpST.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@ipi_pipi", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtAliqIPI.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@ipi_vipi", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtValIPI.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@pis_ppis", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtAliqPIS.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@cofins_pcofins", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtAliqCofins.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@pcredsn", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtAliqCerdICMS.Text) });
                        pgCom.Parameters.Add(new NpgsqlParameter("@peso_liq", NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtPesoL.Text) });
                        try
                        {
                            // Stock is reserved only after the UPDATE succeeds, and DialogResult
                            // closes the dialog only after both finish.
                            pgCom.ExecuteNonQuery();
                            await ReservarEstoque();
                            DialogResult = true;
                        }
                        catch (Exception ex)
                        {
                            // A failure sends the UPDATE text and the full exception through
                            // email.EnviaErro, then shows the full exception and leaves the dialog
                            // open.
                            email.EnviaErro("NFeProdutoDetalhe - btnOK_Click()", "\r\n\r\n" + UPDATE + "\r\n\r\n" + ex.ToString());
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors raised before the database command, including in the web path, only show
                // the exception message.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns false after zeroing the reservations for CFOP 5922 or 6922, and true otherwise,
        /// including when the quantity did not change.
        /// </summary>
        private async Task<bool> ReservarEstoque()
        {
            String CFOP = edtCFOPCod.Text.Trim();
            // For these two CFOPs every reservation row of the NF-e is set to zero, not just this
            // item's row, and no movement is written.
            if (CFOP.Equals("5922") || CFOP.Equals("6922"))
            {
                await sql.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + id_nfe + "';");
                return false;
            }

            // If the quantity went up, the difference is moved with an E movement passing 4 and an
            // S movement passing Ax_Padrao, and is added to this item's reservation; for example,
            // 10 changed to 15 gives 5.
            if (QtdInicial < edtQtd.Value)
            {
                // A null edited quantity makes both comparisons false, so no branch runs and
                // nothing is moved.
                decimal? QtdFinal = edtQtd.Value - QtdInicial;

                if (QtdFinal > 0)
                {
                    await eIEstoq.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", id_prod, QtdFinal.Value, 4, "ID NFe " + id_nfe + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user, "NFE", id_nfe);
                    await eIEstoq.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", id_prod, QtdFinal.Value, Ax_Padrao, "ID NFe " + id_nfe + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user, "NFE", id_nfe);

                    await sql.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = qtd + '" + Aux.ReplaceVirgula(QtdFinal.ToString()) + "' where id_nfe ='" + id_nfe + "' and id_nf_prod ='" + id_detalhe + "'");
                }

            }
            else if (QtdInicial > edtQtd.Value)
            {
                // If the quantity went down, the same two movements are written with E and S
                // swapped, and the difference is subtracted from the reservation; for example, 15
                // changed to 12 gives 3.
                decimal? QtdFinal = QtdInicial - edtQtd.Value;
                if (QtdFinal > 0)
                {
                    await eIEstoq.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", id_prod, QtdFinal.Value, 4, "ID NFe " + id_nfe + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user, "NFE", id_nfe);
                    await eIEstoq.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", id_prod, QtdFinal.Value, Ax_Padrao, "ID NFe " + id_nfe + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user, "NFE", id_nfe);

                    await sql.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = qtd - '" + Aux.ReplaceVirgula(QtdFinal.ToString()) + "' where id_nfe ='" + id_nfe + "' and id_nf_prod ='" + id_detalhe + "'");
                }
            }

            return true;
        }
    }
}
