/*
 * Adds products to the point-of-sale fiscal document shown in GridProduto and keeps its line and
 * header totals in the database in step with the screen. InsertPodutoNFE opens the product search
 * dialog. For each chosen product it either inserts a new document line through AddProduto or adds
 * one unit to an existing line, moving that unit into reservation through SubtraiEstoque. The
 * quantity changes in this file end in CalculaTotaisItens, which reads quantity, unit price and
 * discount from the edit boxes, computes ICMS through Calc_vICMS_BC and Calc_vICMS (and PIS/COFINS
 * for the normal regime), writes the line to nfe_produtos and then calls rTotais to rewrite the
 * nfe_cabecalho totals. Shared state is the form's id_nfe and QtdInicial, the lists held by
 * s_NFeProduto, sNfeCab and s_AuxNFe, and flags on SharedVariables.apps. The remaining handlers
 * switch panels and open dialogs for cash opening, surcharge, total discount and new customers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using EvreVik.Enumeradores;
using EvreVik.PDV_Telas;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Selects;
using ESC_POS_USB_NET.Printer;

namespace EvreVik.PDV_Telas
{
    public partial class PDV : Window
    {
        #region ProcessaProd
        /// <summary>
        /// Opens the product search dialog and applies its selection to the open document. It
        /// returns true whether the dialog is confirmed or cancelled, so the result does not tell
        /// the two apart.
        /// </summary>
        private async Task<bool> InsertPodutoNFE()
        {
            // The search dialog is owned by this window's owner, fixed at 900 by 400 with no
            // resizing, and shows its OK button so a selection can be confirmed.
            Tabela_Produto TabelaDeProduto = new Tabela_Produto();
            TabelaDeProduto.Owner = this.Owner;
            TabelaDeProduto.Width = 900;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            // In barcode mode the typed code becomes the dialog's search text before the search
            // runs, so the list opens already filtered by it.
            if (BuscaPorCodigoBarra)
            {
                TabelaDeProduto.edtBusca.Text = edtBarra.Text.Trim();
            }
            TabelaDeProduto.BuscaApenProdPDV("P", BuscaPorCodigoBarra);
            TabelaDeProduto.DefineTipoTelaChamada("CUPOM_FISCAL");
            // When the supplier filter option is on, the dialog starts with its supplier filter
            // checked and its filter panel visible.
            if (pdv_hab_filtro_forne)
            {
                TabelaDeProduto.chkProdForne.IsChecked = true;
                TabelaDeProduto.gridFiltrosForn.Visibility = Visibility.Visible;
            }
            // A non-empty grid raises UsarNFCeOuNFeAtual while the dialog is open; both exit paths
            // below clear it again.
            if (GridProduto.Items.Count > 0) SharedVariables.apps.UsarNFCeOuNFeAtual = true;
            if (TabelaDeProduto.ShowDialog() == true)
            {
                // The dialog can ask for an existing NFC-e to be loaded instead of returning
                // products; the flag is cleared here so it does not carry into the next search.
                if (SharedVariables.apps.CarregarUmaNFCe)
                {
                    SharedVariables.apps.CarregarUmaNFCe = false;
                    await CarregaNFCeEscolhida();
                }
                else
                {
                    if (app.Produto != null)
                    {
                        // Each product returned by the dialog is handled on its own: a new line
                        // when needed, otherwise the matching line's quantity goes up by one.
                        foreach (var c in app.Produto)
                        {
                            // Without a loaded line list there is nothing to compare against, so
                            // the product goes straight to AddProduto(false).
                            if (s_NFeProduto.ListProduto != null)
                            {
                                // FazNovoInsert starts true, so a product with no line yet gets
                                // one. It only becomes false while every existing line of the
                                // product still totals valor_venda times its quantity; the first
                                // mismatch forces a new line. Example: valor_venda 5 and a line
                                // with qtd 2 and valor_total 10 reuses that line, while a
                                // valor_total of 9 makes a separate line.
                                bool FazNovoInsert = true;
                                foreach (var p in s_NFeProduto.ListProduto.Where(x => x.id_prod == c.id_prod))
                                {
                                    decimal valorFinal = c.valor_venda * p.qtd;
                                    if (valorFinal == p.valor_total) FazNovoInsert = false;
                                    else
                                    {
                                        FazNovoInsert = true;
                                        break;
                                    }
                                }
                                if (s_NFeProduto.ListProduto.Where(x => x.id_prod == c.id_prod).Count() == 0 || FazNovoInsert)
                                {
                                    // Passing true makes AddProduto insert without looking for an
                                    // existing line; the returned id is the new line's id, or 0
                                    // when nothing was inserted.
                                    int id_prod_nfe = await AddProduto(true);
                                    // In the "F" version, goods with id_tipo_servico 0 are checked
                                    // for the tax data the fiscal note needs: ICMS CST, CFOP, NCM,
                                    // COFINS and PIS, plus the relevant-scale indicator when a
                                    // CEST code is present. Each missing item appends one line to
                                    // the message.
                                    if (SharedVariables.apps.TipoVersao.Equals("F"))
                                    {
                                        if (c.id_tipo_servico == 0)
                                        {
                                            bool Problemas = false;
                                            string ProblemaPreenchimento = "Produto não Configurado Corretamente para emissão de NF!\r\n\r\n";
                                            if (string.IsNullOrEmpty(c.cst_icsms))
                                            {
                                                Problemas = true;
                                                ProblemaPreenchimento += "Produto com CST não cadastrada!\r\n";
                                            }
                                            if (c.cfop_saida == 0)
                                            {
                                                Problemas = true;
                                                ProblemaPreenchimento += "Produto com CFOP não cadastrada!\r\n";
                                            }
                                            if (string.IsNullOrEmpty(c.cod_ncm))
                                            {
                                                Problemas = true;
                                                ProblemaPreenchimento += "Produto com NCM não cadastrada!\r\n";
                                            }
                                            if (string.IsNullOrEmpty(c.cst_cofins))
                                            {
                                                Problemas = true;
                                                ProblemaPreenchimento += "Produto com COFINS não cadastrado!\r\n";
                                            }
                                            if (string.IsNullOrEmpty(c.cst_pis))
                                            {
                                                Problemas = true;
                                                ProblemaPreenchimento += "Produto com PIS não cadastrado!\r\n";
                                            }
                                            if (!string.IsNullOrEmpty(c.cod_cest) && c.ind_escala.Equals(""))
                                            {
                                                Problemas = true;
                                                ProblemaPreenchimento += "Produto com INDICADOR DE ESCALA RELEVANTE não cadastrado!\r\n";
                                            }
                                            // When anything is missing, the line just inserted is
                                            // opened for editing through id_prod_nfe, and
                                            // afterwards the product's registration screen is
                                            // opened so the correction also reaches later sales.
                                            if (Problemas)
                                            {
                                                SharedVariables.apps.id_prod_nfe = id_prod_nfe;
                                                MessageBox.Show(ProblemaPreenchimento, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                                AbreDetalheProduto();
                                                MessageBox.Show("Para que não de problema nas proximas vendas arrume as configurações de imposto na tela de cadastro de produto também!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                                SharedVariables.apps.id_produto = c.id_prod;
                                                AbreCadastro(true);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Existing-line path: the first grid line of this product gets
                                    // one more unit, that unit is moved into reservation, and the
                                    // quantity box shows the new value with CasasDecimais
                                    // decimals. edtQtd is set before the recalculation because
                                    // CalculaTotaisItens reads the quantity from that box.
                                    int id = 0;
                                    foreach (classNFeProduto drv in GridProduto.ItemsSource)
                                    {
                                        if (drv.id_prod == c.id_prod)
                                        {
                                            drv.qtd = drv.qtd + 1;
                                            await SubtraiEstoque(c.id_prod, 1, drv.ax_padrao, drv.id_nfe);
                                            edtQtd.Text = string.Format(cultura, "{0:N" + CasasDecimais.ToString() + "}", drv.qtd);
                                            id = drv.id;
                                            await RecalculaTotaisPorId(id);
                                            GridProduto.SelectedItem = drv;
                                            AllowUIToUpdate();
                                            // ScrollIntoView indexes Items with SelectedIndex,
                                            // which points at the line selected just above.
                                            GridProduto.ScrollIntoView(GridProduto.Items[GridProduto.SelectedIndex]);
                                            GridProduto.UpdateLayout();
                                            edtBarra.SelectAll();
                                            edtBarra.Focus();
                                            break;
                                        }
                                    }
                                    // After the loop the grid is refreshed and the same line's
                                    // totals are recalculated again; if no grid line matched, id
                                    // is still 0.
                                    GridProduto.Items.Refresh();
                                    await RecalculaTotaisPorId(id);
                                }
                            }
                            else await AddProduto(false);
                        }
                    }
                }
                // On confirmation focus moves to the quantity box with its text selected, ready to
                // edit the line just added or incremented; BuscaPorCodigoBarra is reset only on
                // the cancel path.
                SharedVariables.apps.UsarNFCeOuNFeAtual = false;
                edtQtd.SelectAll();
                edtQtd.Focus();
                return true;
            }
            // Cancelling leaves barcode mode and returns focus to the barcode box with its text
            // selected, so the next scan replaces it.
            BuscaPorCodigoBarra = false;
            SharedVariables.apps.UsarNFCeOuNFeAtual = false;
            edtBarra.SelectAll();
            edtBarra.Focus();
            return true;
        }
        /// <summary>
        /// Moves QtdFinal units of the product for document id_nfe: an "S" movement on location
        /// ax_padrao, a matching "E" movement on location 4, and the same amount added to
        /// estoque_prod_reservado for this document and product. The decimal's comma is swapped for
        /// a dot in the SQL text, e.g. 1,5 becomes '1.5'. The results of the three calls are not
        /// inspected and the method returns true.
        /// </summary>
        private async Task<bool> SubtraiEstoque(int id_prod, decimal QtdFinal, int ax_padrao, int id_nfe)
        {
            await movEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", id_prod, QtdFinal, ax_padrao, "ID NFe " + id_nfe.ToString() + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user_pdv, "NFE", id_nfe);
            await movEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", id_prod, QtdFinal, 4, "ID NFe " + id_nfe.ToString() + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user_pdv, "NFE", id_nfe);
            await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = qtd + '" + QtdFinal.ToString().Replace(",", ".") + "' where id_nfe ='" + id_nfe.ToString() + "' and id_prod ='" + id_prod.ToString() + "'");
            return true;
        }
        /// <summary>
        /// Adds the products in app.Produto to the open document, creating the document header
        /// first when id_nfe is 0. Returns the inserted line's id, or 0 when the phone dialog is
        /// cancelled, the header cannot be created or no insert happens. The path that only raises
        /// an existing line's quantity also leaves MAX_ID at 0.
        /// </summary>
        private async Task<int> AddProduto(bool FazNovoInsert = false)
        {
            int MAX_ID = 0;
            // Without a document the header needs the issuer's phone: an empty emi_fone opens the
            // phone registration with id_clifor set to -1 and, on OK, reads the phone list for -1,
            // -1 and keeps only the first entry as DDD plus number without dots or dashes.
            if (id_nfe == 0)
            {
                if (app.ListAuxTrocaMerc != null) app.ListAuxTrocaMerc.Clear();
                if (string.IsNullOrEmpty(emi_fone))
                {
                    MessageBox.Show("É necessário que seu cadastro tenha telefone para que seja possível a emissão do cupom!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    SharedVariables.apps.id_clifor = -1;
                    cad_Fone CadFone = new cad_Fone();
                    CadFone.Owner = this.Owner;
                    if (CadFone.ShowDialog() == true)
                    {
                        await s_Fone.ListaFone(StrCnn, -1, -1);
                        foreach (var c in s_Fone.ListFone)
                        {
                            emi_fone = c.ddd + c.numerofone.Replace(".", "").Replace("-", "");
                            break;
                        }
                    }
                    else return 0;
                }
                // The header is written with the counter-customer description; an id_nfe of 0
                // means it failed and nothing is added. The new header is then loaded into sNfeCab
                // so rTotais can mirror later totals into it.
                id_nfe = await insertCab.GravarCab(-10, "CLIENTE SEM IDENTIFICAÇÃO (FRENTE DE CAIXA)", 0);
                if (id_nfe == 0) return 0;
                await sNfeCab.ListaNFeCab(StrCnn, "ID", id_nfe.ToString());
            }
            // Outside the "L" version and lite mode, in environment tpamb 2 a single selected
            // product has its description replaced by the no-fiscal-value homologation text before
            // insertion.
            if (!SharedVariables.apps.TipoVersao.Equals("L") && !this.ModoLite)
            {
                if (app.Produto.Count == 1 && this.tpamb == 2)
                {
                    foreach (var c in app.Produto)
                    {
                        c.descricao = "NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
                    }
                }
            }
            // TipoNFe is "S" except for operation type "O", where an empty string is passed to
            // AddProd.
            string TipoNFe = "S";
            if (TipoOperacao.Equals("O")) TipoNFe = "";
            foreach (var c in app.Produto)
            {
                // Same choice as in InsertPodutoNFE but without the price check: a product with no
                // line, or a forced insert, goes to AddProd. Otherwise its existing line gains one
                // unit, the unit is reserved, and the promotion badge is shown or hidden by
                // whether the product is in promotion.
                if (s_NFeProduto.ListProduto != null)
                {
                    if (s_NFeProduto.ListProduto.Where(x => x.id_prod == c.id_prod).Count() == 0 || FazNovoInsert)
                    {
                        // MAX_ID takes the id AddProd returns; a value above 0 is treated below as
                        // the id of the new line.
                        MAX_ID = await add_prod.AddProd(SharedVariables.apps.StrConn, id_nfe, TipoNFe, 1,
                        CFOP.ToString(), app.Produto, 0, (int)classModeloDanfe.Modelo.DANFE_NFCe, false, 0, 0, 0, SharedVariables.apps.id_user_pdv, 0, 0, "", 0);
                    }
                    else
                    {
                        foreach (classNFeProduto drv in GridProduto.ItemsSource)
                        {
                            if (drv.id_prod == c.id_prod)
                            {
                                drv.qtd = drv.qtd + 1;
                                await SubtraiEstoque(c.id_prod, 1, drv.ax_padrao, drv.id_nfe);
                                edtQtd.Text = string.Format(cultura, "{0:N" + CasasDecimais.ToString() + "}", drv.qtd);
                                GridProduto.SelectedItem = drv;
                                GridProduto.ScrollIntoView(drv);
                                edtBarra.SelectAll();
                                edtBarra.Focus();
                                if (await sProduto.ProdutoEmPromocao(SharedVariables.apps.StrConn, c.id_prod)) txtPromocao.Visibility = Visibility.Visible;
                                else txtPromocao.Visibility = Visibility.Collapsed;
                                await RecalculaTotaisPorId(drv.id);
                                break;
                            }
                        }
                    }
                }
                else MAX_ID = await add_prod.AddProd(SharedVariables.apps.StrConn, id_nfe, TipoNFe, 1,
                            CFOP.ToString(), app.Produto, 0, (int)classModeloDanfe.Modelo.DANFE_NFCe, false, 0, 0, 0, SharedVariables.apps.id_user_pdv, 0, 0, "", 0);
            }
            // After an insert the grid is reloaded from the database, the line with id MAX_ID is
            // selected and its totals are recalculated.
            if (MAX_ID > 0)
            {
                GridProduto.ItemsSource = await s_NFeProduto.ListaNFeProduto(StrCnn, id_nfe.ToString(), "ID_NFE", 0, "", "");
                GridProduto.Items.Refresh();
                int id = 0;
                foreach (classNFeProduto drv in GridProduto.ItemsSource)
                {
                    if (drv.id == MAX_ID)
                    {
                        id = drv.id;
                        GridProduto.SelectedItem = drv;
                        // The view scrolls to the grid's last row, not to the selected line.
                        GridProduto.ScrollIntoView(GridProduto.Items[GridProduto.Items.Count - 1]);
                        GridProduto.UpdateLayout();
                        break;
                    }
                }
                await RecalculaTotaisPorId(id);
            }
            else
            {
                return 0;
            }
            return MAX_ID;
        }

        #endregion
        #region Total

        /// <summary>
        /// Recalculates the line selected in the grid; with no selection it returns false and
        /// changes nothing.
        /// </summary>
        private async Task<bool> RecalculaTotais()
        {
            if (!(GridProduto.SelectedItem is classNFeProduto selectedItem)) return false;
            await CalculaTotaisItens(selectedItem);
            return true;
        }
        /// <summary>
        /// Recalculates each loaded line whose id matches; an id with no loaded line only returns
        /// true.
        /// </summary>
        private async Task<bool> RecalculaTotaisPorId(int id)
        {
            foreach (var c in s_NFeProduto.ListProduto.Where(x => x.id == id))
            {
                await CalculaTotaisItens(c);
            }
            return true;
        }

        /// <summary>
        /// Computes a line's totals from edtValor, edtQtd and edtDescProd, not from the line
        /// object, so those boxes have to show the line being recalculated. The ICMS base, however,
        /// comes from the line's own fields. The row is written to nfe_produtos and the header
        /// totals are then rebuilt.
        /// </summary>
        private async Task<bool> CalculaTotaisItens(classNFeProduto c)
        {
            decimal Qtd = 0;
            decimal vDescProd = 0;
            decimal vUnit = 0;
            decimal vTotal_ComDesc = 0;

            // An empty box counts as 0, so an empty quantity gives a zero total.
            if (!string.IsNullOrEmpty(edtValor.Text)) vUnit = Aux.ConverterParaDecimal(edtValor.Text);
            if (!string.IsNullOrEmpty(edtQtd.Text)) Qtd = Aux.ConverterParaDecimal(edtQtd.Text);
            if (!string.IsNullOrEmpty(edtDescProd.Text)) vDescProd = Aux.ConverterParaDecimal(edtDescProd.Text);
            // The gross line total adds the line's child products from SomaProdFilho to unit price
            // times quantity. Example: 10 times 3 plus children worth 2 gives 32.
            decimal vTotal_SemDesc = (vUnit * Qtd) + await sProdExtra.SomaProdFilho(SharedVariables.apps.StrConn, c.id);

            //se tiver preenchido % Desconto para o item, calcular o valor pelo %
            if (c.prc_desconto > 0)
            {
                // prc_desconto is applied as a fraction, not divided by 100: 0.1 on a gross 32
                // gives a discount of 3.2 and a subtotal of 28.8. The computed discount replaces
                // what was typed and is shown in both discount boxes.
                vDescProd = vTotal_SemDesc * c.prc_desconto;
                edtDescProd.Text = string.Format(cultura, "{0:C2}", vDescProd);
                edtDeconto.Text = edtDescProd.Text;
            }

            edtTotalSemDesc.Text = string.Format(cultura, "{0:C2}", vTotal_SemDesc);
            vTotal_ComDesc = vTotal_SemDesc - vDescProd;
            edtSubTotal.Text = string.Format(cultura, "{0:C2}", vTotal_ComDesc);

            // Calc_vICMS_BC reads qtd, val_unit, vdesc and the other amounts from the line object,
            // so the new quantity must already be set on it.
            Calc_vICMS_BC(c);
            decimal vbc = c.vbc;

            decimal pis_vbc = 0;
            decimal pis_vpis = 0;
            decimal cofins_vbc = 0;
            decimal cofins_cofins = 0;

            //PIS - obrigatorio
            if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Regime_Normal)
            {
                // Only the normal regime computes PIS and COFINS, each on the ICMS base c.vbc at
                // its own rate; for other regimes all four values stay 0. Example: a base of 100
                // gives PIS 1.65 at 1.65% and COFINS 7.6 at 7.6%. CST 07, 08 or 09 zero both the
                // base and the value of that tax.
                bool PIS_CST_Calcular = true;
                pis_vbc = c.vbc;
                pis_vpis = pis_vbc * c.pis_ppis / 100;

                if (c.pis_cst.Equals("07") || c.pis_cst.Equals("08") || c.pis_cst.Equals("09"))
                    PIS_CST_Calcular = false;

                if (!PIS_CST_Calcular)
                {
                    pis_vbc = 0;
                    pis_vpis = 0;
                }
                bool COFINS_CST_Calcular = true;
                cofins_vbc = c.vbc;
                cofins_cofins = cofins_vbc * c.cofins_pcofins / 100;

                if (c.cofins_cst.Equals("07") || c.cofins_cst.Equals("08") || c.cofins_cst.Equals("09"))
                    COFINS_CST_Calcular = false;

                if (!COFINS_CST_Calcular)
                {
                    cofins_vbc = 0;
                    cofins_cofins = 0;
                }
            }
            if (c != null)
            {
                string UPDATE = "update nfe_produtos set qtd ='" + Aux.ReplaceVirgula(Qtd.ToString()) +
                                                                "', qtd_trib ='" + Aux.ReplaceVirgula(Qtd.ToString()) +
                                                                "', vdesc ='" + Aux.ReplaceVirgula(vDescProd.ToString()) +
                                                                "', val_unit ='" + Aux.ReplaceVirgula(vUnit.ToString()) +
                                                                "', valor_total ='" + Aux.ReplaceVirgula(vTotal_SemDesc.ToString()) +

                                                                //Base de cálculo e valor do ICMS 
                                                                "', vbc ='" + Aux.ReplaceVirgula(c.vbc.ToString()) +
                                                                "', vicms='" + Aux.ReplaceVirgula(c.vicms.ToString()) +

                                                                //Base de cálculo e valor do PIS 
                                                                "', pis_vbc='" + Aux.ReplaceVirgula(pis_vbc.ToString()) +
                                                                "', pis_vpis='" + Aux.ReplaceVirgula(pis_vpis.ToString()) +

                                                                //Base de cálculo e valor do COFINS 
                                                                "', cofins_vbc='" + Aux.ReplaceVirgula(cofins_vbc.ToString()) +
                                                                "', cofins_vcofins='" + Aux.ReplaceVirgula(cofins_cofins.ToString()) +

                                                                "' where id ='" + c.id.ToString() + "'";
                // The line object changes only when the write succeeds. In memory vbc takes the
                // gross total, while the database row holds the base computed by Calc_vICMS_BC.
                if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
                {
                    c.qtd = Qtd;
                    c.qtd_trib = Qtd;
                    c.vdesc = vDescProd;
                    c.valor_total = vTotal_SemDesc;
                    c.vbc = vTotal_SemDesc;
                    c.val_unit = vUnit;
                    GridProduto.Items.Refresh();
                }
            }
            // edtQuantidade mirrors the quantity box and shows 0 when it is blank; rTotais then
            // rebuilds the header totals.
            if (!edtQtd.Text.Trim().Equals("")) edtQuantidade.Text = edtQtd.Text;
            else edtQuantidade.Text = "0";
            await rTotais();
            return true;
        }
        /// <summary>
        /// Sets the line's ICMS base, and the ST base for CST 10 and 70, by tax regime and CST,
        /// then computes the values in Calc_vICMS. In the normal regime CST 60 gets base 0. Any CST
        /// other than 10, 20 and 70 sums goods, insurance, freight, other costs and import tax
        /// without subtracting the discount; Simples Nacional uses the same sum. Other regimes keep
        /// the current vbc. A blank CST returns before Calc_vICMS, so vicms is left unchanged.
        /// Errors are shown in a message box, not thrown.
        /// </summary>
        private void Calc_vICMS_BC(classNFeProduto dados)
        {
            try
            {
                if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Regime_Normal)
                {
                    if (string.IsNullOrEmpty(dados.icms_cst)) return;
                    if (dados.icms_cst.Equals("60"))
                    {
                        dados.vbc = 0;
                    }
                    else if (dados.icms_cst.Equals("10") || dados.icms_cst.Equals("20")
                        || dados.icms_cst.Equals("70"))
                    {
                        // Example: qtd 2, val_unit 50, vdesc 10 and no other amounts give 90; with
                        // predbc 20 the base becomes 72.
                        dados.vbc = (dados.qtd * dados.val_unit) + dados.vseg + dados.vfrete
                            + dados.voutro + dados.vii - dados.vdesc;

                        dados.vbc = dados.vbc - (dados.vbc * (dados.predbc / 100));

                        if (dados.icms_cst.Equals("10") || dados.icms_cst.Equals("70"))
                        {
                            // The ST base also adds IPI and multiplies by 1 plus pmvast percent:
                            // from the 90 above, with no IPI and pmvast 40, it is 126. For CST 70
                            // it is then reduced by predbcst percent.
                            dados.vbcst = ((dados.qtd * dados.val_unit) + dados.vseg + dados.vfrete + dados.voutro +
                                            dados.vii + dados.ipi_vipi - dados.vdesc) *
                                            (1 + dados.pmvast / 100);

                            if (dados.icms_cst.Equals("70"))
                                dados.vbcst = dados.vbcst - (dados.vbcst * (dados.predbcst / 100));
                        }
                    }
                    else
                    {
                        dados.vbc = (dados.qtd * dados.val_unit) + dados.vseg + dados.vfrete + dados.voutro +
                                        dados.vii;
                    }
                }
                else if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_EX)
                {
                    dados.vbc = (dados.qtd * dados.val_unit) + dados.vseg + dados.vfrete + dados.voutro +
                                    dados.vii;
                }
                Calc_vICMS(dados);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        private void Calc_vICMS(classNFeProduto c)
        {
            try
            {
                // ICMS is the base times picms percent in every regime, e.g. 72 at 18% gives
                // 12.96. In the normal regime CST 10 and 70 also get ST ICMS as vbcst times
                // picmsst percent.
                c.vicms = c.vbc * (c.picms / 100);
                if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Regime_Normal)
                {
                    if (string.IsNullOrEmpty(c.icms_cst)) return;
                    if (c.icms_cst.Equals("10") || c.icms_cst.Equals("70"))
                    {
                        c.vicmsst = c.vbcst * (c.picmsst / 100);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Reads the document totals for id_nfe, with product 0, and writes them to the
        /// nfe_cabecalho header; for the normal regime it then writes each line's valor_total_trib.
        /// The header object in sNfeCab is updated only after a successful write.
        /// </summary>
        private async Task<bool> rTotais()
        {
            await s_AuxNFe.TotaisNFe(StrCnn, id_nfe, 0);
            foreach (var item in s_AuxNFe.ListTotaisNFe)
            {
                ValTotProd = item.totalproduto;
                // The amount due is the product total minus the discount, shown as currency. Total
                // is then taken from that formatted text, so the header receives the two-decimal
                // display value.
                edtValTotNota.Text = string.Format(cultura, "{0:C2}", item.totalproduto - item.vdesc);
                string UPDATE = "";
                string Total = Aux.ReplaceVirgula(edtValTotNota.Text);

                // CRT 1 and 2 share one header update and CRT 3 builds its own; for other regimes
                // UPDATE stays empty.
                if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_EX)
                    UPDATE = "update nfe_cabecalho set tot_vnf ='" + Total +
                                                                        "', cobr_vorig ='" + Total +
                                                                        "', cobr_vliq ='" + Total + "'" +
                                                                        ", tot_vprod='" + Aux.ReplaceVirgula(ValTotProd.ToString()) + "', " +
                                                                        "tot_vdesc ='" + Aux.ConverterParaNumeric(item.vdesc.ToString()) +
                                                                        "' where id ='" + id_nfe.ToString() + "'";

                else if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Regime_Normal)
                {
                    // The normal-regime header also gets the ICMS base and the ICMS, PIS, COFINS
                    // and vtottrib totals from the same totals row.
                    decimal tot_vpis = item.pis_vpis;
                    decimal tot_vcofins = item.cofins_vcofins;
                    decimal tot_vtot_trib = item.vtottrib;
                    decimal tot_vicms = item.vicms;
                    UPDATE = "update nfe_cabecalho set tot_vnf='" + Total +
                    "', cobr_vorig='" + Total +
                    "', cobr_vliq='" + Total + "'" +
                    ", tot_vprod='" + Aux.ReplaceVirgula(ValTotProd.ToString()) + "', " +
                    "tot_vbc='" + Aux.ReplaceVirgula(item.icms_vbc.ToString()) + "', " +
                    "tot_vdesc='" + Aux.ConverterParaNumeric(item.vdesc.ToString()) + "', " +
                    "tot_vicms='" + Aux.ConverterParaNumeric(tot_vicms.ToString()) + "', " +
                    "tot_vpis='" + Aux.ConverterParaNumeric(tot_vpis.ToString()) + "'," +
                    "tot_vcofins='" + Aux.ConverterParaNumeric(tot_vcofins.ToString()) + "', " +
                    "tot_vtot_trib='" + Aux.ConverterParaNumeric(tot_vtot_trib.ToString()) +
                    "' where id='" + id_nfe.ToString() + "'";
                }
                if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
                {
                    // Only the amount due, the collection original and net values, the product
                    // total and the discount are copied into the loaded header; tax totals in
                    // memory stay as they were.
                    if (sNfeCab.ListNFeCab != null)
                    {
                        foreach (var c in sNfeCab.ListNFeCab)
                        {
                            c.tot_vnf = Aux.ConverterParaDecimal(Total);
                            c.cobr_vorig = Aux.ConverterParaDecimal(Total);
                            c.cobr_vliq = Aux.ConverterParaDecimal(Total);
                            c.tot_vprod = ValTotProd;
                            c.tot_vdesc = item.vdesc;
                        }
                    }
                }
                // For each line, the product's own totals give valor_total_trib, forced to 0 for
                // ICMS CST 60. The update filters by id_nfe and id_prod, so every line with the
                // same product gets the same value.
                if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Regime_Normal)
                {
                    foreach (var p in s_NFeProduto.ListProduto)
                    {
                        await s_AuxNFe.TotaisNFe(StrCnn, id_nfe, p.id_prod);
                        foreach (var c in s_AuxNFe.ListTotaisNFe)
                        {
                            decimal vtottrib = c.vtottrib;
                            if (p.icms_cst.Equals("60")) vtottrib = 0;
                            UPDATE = "update nfe_produtos set valor_total_trib='" + Aux.ConverterParaNumeric(vtottrib.ToString()) +
                                                                                            "' where id_nfe='" + id_nfe.ToString() +
                                                                                            "' and id_prod='" + p.id_prod.ToString() +
                                                                                            "'";
                            await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);
                        }
                    }
                }
            }
            return true;
        }

        #endregion
        #region Eventos
        private void txtAberturaCaixa_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TelaSolicitaAbrirCaixa();
        }
        /// <summary>
        /// Switches the panel area to the cash-opening prompt: the side menu collapses,
        /// imgArtFecha.Tag becomes "A", the summary and status panels hide and the opening panel
        /// appears.
        /// </summary>
        private void TelaSolicitaAbrirCaixa()
        {
            GridMenuLateral.Width = 0;
            imgArtFecha.Tag = "A";
            txtAberFecha.Text = "Informe o valor do caixa:";
            gridResumo.Visibility = Visibility.Collapsed;
            gridStatusCaixa.Visibility = Visibility.Collapsed;
            GridAberturaCaixa.Visibility = Visibility.Visible;
        }
        private void edtAcrecimo_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The shortcuts panel is hidden before the surcharge dialog opens.
            Atalhos.Visibility = Visibility.Collapsed;
            DialogoAcrecimo();
        }

        private void edtDescTotal_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The shortcuts panel is hidden, then VerificaSePodeDarDesconto is called with "T".
            Atalhos.Visibility = Visibility.Collapsed;
            VerificaSePodeDarDesconto("T");
        }
        /// <summary>
        /// Applies an edited quantity to the selected line. For sales ("V") of stock-controlled
        /// products, unless a receipt is being converted to a coupon, only the difference from
        /// QtdInicial moves. An increase goes from ax_padrao to location 4 and is added to the
        /// reservation; a decrease goes back and is subtracted. Example: QtdInicial 3 and 5 typed
        /// moves 2 out; 1 typed moves 2 back.
        /// </summary>
        private async Task<bool> CalcTotalItem()
        {
            if (!(GridProduto.SelectedItem is classNFeProduto selectedItem)) return false;
            if (TipoOperacao.Equals("V"))
            {
                if (selectedItem.controlar_estoque && !SharedVariables.apps.ConvertReciboParaCupom)
                {
                    decimal QtdFinal;
                    if (QtdInicial < Aux.ConverterParaDecimal(edtQtd.Text))
                    {
                        QtdFinal = Aux.ConverterParaDecimal(edtQtd.Text) - QtdInicial;
                        if (QtdFinal > 0)
                        {
                            await movEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", selectedItem.id_prod, QtdFinal, selectedItem.ax_padrao, "ID NFe " + selectedItem.id_nfe.ToString() + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user_pdv, "NFE", selectedItem.id_nfe);
                            await movEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", selectedItem.id_prod, QtdFinal, 4, "ID NFe " + selectedItem.id_nfe.ToString() + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user_pdv, "NFE", selectedItem.id_nfe);
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = qtd + '" + QtdFinal.ToString().Replace(",", ".") + "' where id_nfe ='" + selectedItem.id_nfe.ToString() + "' and id_prod ='" + selectedItem.id_prod.ToString() + "'");
                        }
                    }
                    else if (QtdInicial > Aux.ConverterParaDecimal(edtQtd.Text))
                    {
                        QtdFinal = QtdInicial - Aux.ConverterParaDecimal(edtQtd.Text);
                        if (QtdFinal > 0)
                        {
                            await movEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", selectedItem.id_prod, QtdFinal, 4, "ID NFe " + selectedItem.id_nfe.ToString() + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user_pdv, "NFE", selectedItem.id_nfe);
                            await movEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", selectedItem.id_prod, QtdFinal, selectedItem.ax_padrao, "ID NFe " + selectedItem.id_nfe.ToString() + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user_pdv, "NFE", selectedItem.id_nfe);
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = qtd - '" + QtdFinal.ToString().Replace(",", ".") + "' where id_nfe ='" + selectedItem.id_nfe.ToString() + "' and id_prod ='" + selectedItem.id_prod.ToString() + "'");
                        }
                    }
                }
            }
            // QtdInicial becomes the new quantity so a later edit moves only its own difference.
            // The line's qtd is set before RecalculaTotais because the ICMS base reads it.
            QtdInicial = Aux.ConverterParaDecimal(edtQtd.Text);
            selectedItem.qtd = QtdInicial;
            GridProduto.Items.Refresh();
            return await RecalculaTotais();
        }

        private void txtAtalhos_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Atalhos.Visibility = Visibility.Visible;
        }
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The product menu appears only when a line is selected; mnImpPedCz is shown only for
            // the bars, restaurants and snack bars business type.
            if (GridProduto.SelectedIndex == -1) MenuProduto.Visibility = Visibility.Collapsed;
            else MenuProduto.Visibility = Visibility.Visible;
            if (SharedVariables.apps.TipoComercio == (int)ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete) mnImpPedCz.Visibility = Visibility.Visible;
            else mnImpPedCz.Visibility = Visibility.Collapsed;
        }

        private void edtBarra_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all on focus lets the next scan or typed code replace the previous one.
            edtBarra.SelectAll();
        }

        private void ItemNovoCliente_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CadNovoCliente();
        }
        #endregion
    }
}
