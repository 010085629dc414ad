/*
 * Saves a new product from the product registration window and reports success as a boolean.
 * Gravar resets the tax and selection fields shared by this partial class, reads them from combo
 * boxes and text boxes, and stops with false when a required selection is missing. With the web
 * flag set, it sends a JSON payload through the web service. Otherwise it runs a parameterized
 * PostgreSQL insert into produto_cad. After a successful insert it advances the product-code
 * sequence, finds the new id, stores the barcode and photo, and records the opening stock. Tax
 * fields that hold quoted text are turned into parameters by ParametroLiteral.
 */
using Microsoft.Win32;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit.Primitives;
using Image = System.Windows.Controls.Image;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cad_produto.xaml
    /// </summary>
    public partial class cad_produto : Window
    {
        /// <summary>
        /// Returns true only when the product was saved, either through the web service or through
        /// the direct insert. Every validation failure and every caught database error returns
        /// false, so callers can keep the window open for correction.
        /// </summary>
        private async Task<bool> Gravar()
        {
            // Set from UsarCodigoSequecial once a product group is selected. It chooses which code
            // sequence is advanced after a save: true uses the serial product-code sequence, and
            // false uses the per-group counter.
            bool codigoSerial = false;

            // These string fields hold either the word "null" or a value wrapped in single quotes,
            // such as "'18.00'". Resetting them on every call keeps values from an earlier save
            // out of this one. ParametroLiteral later turns them back into a database null or the
            // unquoted text.
            cst_ipi = "null"; enq_ipi = "null"; cst_icms = "null"; aliq_icms = "null"; aliq_icms_redu = "null";
            cst_pis = "null"; cst_cofins = "null"; cod_barra_princ = "null"; UnidadeCompra = ""; id_grupo = 0;
            id_marca = 0; TipoProduto = 0;

            // The tax code is read from the description box's Tag. A missing Tag and an empty Tag
            // both leave cst_icms as the "null" sentinel.
            if (edtCSTDesc.Tag != null)
                if (String.IsNullOrEmpty(edtCSTDesc.Tag.ToString()))
                    cst_icms = "null";
                else
                {
                    try
                    {
                        cst_icms = "'" + edtCSTDesc.Tag?.ToString() + "'";
                    }
                    catch (Exception)
                    {
                        cst_icms = "null";
                    }
                }
            else
                cst_icms = "null";

            // Each single-item list lets foreach cast SelectedItem to the view-model type. A null
            // selection still gives one pass with Item set to null, so the null checks inside each
            // loop act as the "nothing selected" branch.
            List<object> Lista7 = new List<object>();
            Lista7.Add(cbxCST_PIS.SelectedItem);

            // cst_pis and cst_cofins keep the plain code with no quotes. The insert compares them
            // to "null" directly instead of passing them through ParametroLiteral.
            foreach (ViewModel.classCST_PIS_COFINS Item in Lista7)
            {
                if (Item != null)
                {
                    cst_pis = Item.codigo;
                    break;
                }
            }

            List<object> Lista8 = new List<object>();
            Lista8.Add(cbxCST_Cofins.SelectedItem);
            foreach (ViewModel.classCST_PIS_COFINS Item in Lista8)
            {
                if (Item != null)
                {
                    cst_cofins = Item.codigo;
                    break;
                }
            }

            List<object> Lista9 = new List<object>();
            Lista9.Add(cbxEstoqPadrao.SelectedItem);
            // ax_padrao is not reset at the top of the method. With no warehouse selected, it
            // keeps whatever value it already held, and that value is also used for the opening
            // stock movement.
            foreach (global::ViewModel.classAlmoxarifado Item in Lista9)
            {
                if (Item != null)
                    ax_padrao = Item.id_ax;
            }

            List<object> Lista1 = new List<object>();
            Lista1.Add(cbxGrupoProd.SelectedItem);
            // Product group is mandatory. A null selection shows a warning and stops the save
            // before anything is written.
            foreach (ViewModel.classGrupoProd Item in Lista1)
            {
                if (Item == null)
                {
                    MessageBox.Show("O Campo Grupo de Produto é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                else
                    id_grupo = Item.id_grupo;

                // Because a null group has already returned, codigoSerial is always set whenever
                // the method gets past this loop.
                codigoSerial = UsarCodigoSequecial;
            }

            List<object> Lista2 = new List<object>();
            Lista2.Add(cbxMarca.SelectedItem);
            foreach (ViewModel.classMarca Item in Lista2)
            {
                if (Item != null)
                {
                    id_marca = Item.id;
                }
            }

            List<object> Lista3 = new List<object>();
            Lista3.Add(cbxUniCompra.SelectedItem);
            // The purchase unit is optional. Without a selection it stays an empty string, and the
            // insert sends a database null for it.
            foreach (ViewModel.classUnidade Item in Lista3)
            {
                if (Item != null)
                {
                    UnidadeCompra = Item.sigla;
                }
            }

            List<object> Lista4 = new List<object>();
            Lista4.Add(cbxUniUso.SelectedItem);
            // The usage unit is mandatory. A missing selection warns the user, calls BuscaCadUnid,
            // and aborts the save.
            foreach (ViewModel.classUnidade Item in Lista4)
            {
                if (Item == null)
                {
                    MessageBox.Show("A unidade de uso informada não esta cadastrada! Cadastre e tente novamente!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    BuscaCadUnid();
                    return false;
                }
                else
                    UnidadeUso = Item.sigla;
            }

            List<object> Lista5 = new List<object>();
            Lista5.Add(cbxTipoProd.SelectedItem);
            // Product type is also mandatory, but a null selection here returns false without
            // showing any message.
            foreach (ViewModel.classClassificacaoProd Item in Lista5)
            {
                if (Item == null)
                {
                    return false;
                }
                else
                    TipoProduto = Item.id;
            }

            // Percentages go through Aux.ReplaceVirgula and are then wrapped in quotes, so they
            // match the quoted-literal form that ParametroLiteral strips.
            if (!edtAliqICMsNormal.Text.Equals(""))
            {
                aliq_icms = "'" + Aux.ReplaceVirgula(edtAliqICMsNormal.Text) + "'";
            }

            if (!edtAliqICMsRedu.Text.Equals(""))
                aliq_icms_redu = "'" + Aux.ReplaceVirgula(edtAliqICMsRedu.Text) + "'";

            // The barcode is kept without quotes, and only when the trimmed text is not blank.
            // Otherwise it stays "null", and the insert falls back to the product code.
            if (!edtCEAN.Text.Trim().Equals(""))
                cod_barra_princ = edtCEAN.Text;

            if (!cbxCST_IPI.Text.Equals(""))
            {
                // Only the first two characters of the IPI combo text are stored. For example,
                // text such as "50 - ..." becomes "'50'".
                cst_ipi = "'" + cbxCST_IPI.Text.Substring(0, 2) + "'";
            }

            if (!edtCodEnqIpi.Text.Equals(""))
            {
                enq_ipi = "'" + edtCodEnqIpi.Text + "'";
            }

            // Blank numeric boxes are filled with "0" in the UI itself, so the later
            // Aux.ConverterParaDecimal calls read a number. The user also sees the defaults after
            // saving.
            if (edtPeso.Text.Equals(""))
            {
                edtPeso.Text = "0";
            }

            if (edtAltura.Text.Equals(""))
            {
                edtAltura.Text = "0";
            }

            if (edtLargura.Text.Equals(""))
            {
                edtLargura.Text = "0";
            }

            if (edtCompr.Text.Equals(""))
            {
                edtCompr.Text = "0";
            }

            if (edtEmCompra.Text.Trim().Equals(""))
            {
                edtEmCompra.Text = "0";
            }

            // The conversion value defaults to "1", unlike the other numeric fields, which default
            // to "0".
            if (edtValConv.Text.Trim().Equals(""))
            {
                edtValConv.Text = "1";
            }

            if (edtEmEstoque.Text.Trim().Equals(""))
            {
                edtEmEstoque.Text = "0";
            }

            if (edtAliqReduBC.Text.Trim().Equals(""))
                edtAliqReduBC.Text = "0";

            if (edtAliqCerdICMS.Text.Trim().Equals(""))
                edtAliqCerdICMS.Text = "0";

            if (edtMVA.Text.Trim().Equals(""))
                edtMVA.Text = "0";

            if (edtAliqICMSST.Text.Trim().Equals(""))
                edtAliqICMSST.Text = "0";

            if (edtAliqICMsReduST.Text.Trim().Equals(""))
                edtAliqICMsReduST.Text = "0";

            if (edtpFCPST.Text.Trim().Equals(""))
                edtpFCPST.Text = "0";

            // Web mode sends the whole product as JSON and never reaches the direct insert below.
            // In this mode no photo, no extra barcode row and no opening stock movement are
            // written.
            if (SharedVariables.apps.VersaoWeb)
            {
                String JSon = CriaStringJsonProduto("0");
                if (await wProduto.InsertUpdateProduto("iProduto", JSon))
                {
                    // After a web save, the non-serial path advances the group counter. The serial
                    // path consumes one value from the sequenc_cod_prod sequence with nextval.
                    if (!codigoSerial)
                        await updateTb.UpdadeSerialGrupo(id_grupo, IncSequanecia, SharedVariables.apps.StrConn);
                    else
                        await Update.ExcSql(SharedVariables.apps.StrConn, "SELECT nextval('public.sequenc_cod_prod');");

                    // The highest product id is taken as the id of the product just saved, then
                    // shared through SharedVariables and copied to the other tabs' code boxes.
                    Id_Produto = await sAuxDiversos.MaxIdProd(SharedVariables.apps.StrConn);
                    SharedVariables.apps.id_produto = Id_Produto;
                    edtCodigoC.Text = edtCodigo.Text;
                    edtCodigoF.Text = edtCodigo.Text;

                    // Tells the window that the product list should be refreshed when the window
                    // closes.
                    AtualizarAoSair = true;
                    return true;
                }
                else return false;
            }

            // The connection is opened synchronously and disposed by the using block. Every return
            // inside the block, including the early error returns, closes it.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                string INSERT = @"insert into produto_cad 
                    (id_grupo,tipo_produto, codigo, descricao, desc_reduzida, situacao, id_marca, aux_cor, aux_tamanho, localizador, unid_compra, 
                    unid_uso, id_conv, val_conv, qtd_compras, gerar_etiqueta, controlar_estoque, contem_estrutura, soma_estoque, peso, peso_unidade, 
                    altura, largura, comprimento, unid_dimensao, forn_padrao, cod_pai, prod_origem, cod_ncm,cod_cest,extipi,cst_ipi,enq_ipi, cst_icms,
                    aliq_icms,aliq_icms_redu,cst_pis,cst_cofins, ax_padrao, valor_venda, ind_escala, cnpj_fab, permite_venda_pdv, inf_adprod, nfci,
                    cfop_entrada, cfop_saida, modbc, pcredsn, predbc, modbcst, pmvast, picmsst, predbcst, icms_pfcpst, cod_barra_princ, margem_venda, 
                    id_tipo_servico, estoq_min, custo_com_imp, custo_sem_imp, em_promocao, data_ini_promo, data_fim_promo, prc_desc_promo, vlr_desc_promo,
                    prc_desc_avista, preferencial, desc_por_atacado)
                    
                    values (@id_grupo,@tipo_produto, @codigo, @descricao, @desc_reduzida, @situacao, @id_marca, @aux_cor, @aux_tamanho, @localizador, 
                    @unid_compra, @unid_uso,  @id_conv, @val_conv, @qtd_compras, @gerar_etiqueta, @controlar_estoque, @contem_estrutura, @soma_estoque, 
                    @peso, @peso_unidade, @altura, @largura, @comprimento, @unid_dimensao, @forn_padrao, @cod_pai, @prod_origem, @cod_ncm, @cod_cest,
                    @extipi, @cst_ipi, @enq_ipi, @cst_icms, @aliq_icms, @aliq_icms_redu, @cst_pis, @cst_cofins, @ax_padrao, 
                    @valor_venda, @ind_escala, @cnpj_fab, @permite_venda_pdv, @inf_adprod, @nfci, @cfop_entrada, @cfop_saida, @modbc, @pcredsn, 
                    @predbc, @modbcst, @pmvast, @picmsst, @predbcst, @icms_pfcpst, @cod_barra_princ, @margem_venda, @id_tipo_servico, @estoq_min, @custo_com_imp, 
                    @custo_sem_imp, @em_promocao, @data_ini_promo, @data_fim_promo, @prc_desc_promo, @vlr_desc_promo, @prc_desc_avista, 
                    @preferencial, @desc_por_atacado
                    )";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    try
                    {
                        // All values are sent as parameters named after the columns in INSERT.
                        // Each name must match a placeholder there, or the command fails and the
                        // outer catch returns false.
                        pgCom.Parameters.AddWithValue("id_grupo", id_grupo);
                        pgCom.Parameters.AddWithValue("tipo_produto", TipoProduto);
                        // Spaces are removed from anywhere in the code, not just the ends. Line
                        // breaks are likewise stripped from both descriptions.
                        pgCom.Parameters.AddWithValue("codigo", edtCodigo.Text.Replace(" ", "").Trim());
                        pgCom.Parameters.AddWithValue("descricao", edtDesc.Text.Replace(Environment.NewLine, "").Trim());
                        pgCom.Parameters.AddWithValue("desc_reduzida", edtDescRed.Text.Replace(Environment.NewLine, "").Trim());
                        // Only the first character of the status text is stored as situacao.
                        pgCom.Parameters.AddWithValue("situacao", Status.Text.Substring(0, 1));
                        pgCom.Parameters.AddWithValue("id_marca", id_marca);
                        // Empty color and size become database nulls. Any other text is trimmed
                        // and stored.
                        if (edtCor.Text.Equals(""))
                            pgCom.Parameters.AddWithValue("aux_cor", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("aux_cor", edtCor.Text.Trim());
                        if (edtAuxTamanho.Text.Equals(""))
                            pgCom.Parameters.AddWithValue("aux_tamanho", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("aux_tamanho", edtAuxTamanho.Text.Trim());
                        pgCom.Parameters.AddWithValue("localizador", edtPosicao.Text);
                        if (String.IsNullOrEmpty(UnidadeCompra))
                            pgCom.Parameters.AddWithValue("unid_compra", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("unid_compra", UnidadeCompra);
                        pgCom.Parameters.AddWithValue("unid_uso", UnidadeUso);
                        // id_conv stores the position of the selected conversion entry, so the
                        // order of that combo's items decides the stored value.
                        pgCom.Parameters.AddWithValue("id_conv", cbxConvEnt.SelectedIndex);
                        pgCom.Parameters.AddWithValue("val_conv", Aux.ConverterParaDecimal(edtValConv.Text));
                        pgCom.Parameters.AddWithValue("qtd_compras", Aux.ConverterParaDecimal(edtEmCompra.Text));
                        pgCom.Parameters.AddWithValue("gerar_etiqueta", ckEtiqueta.IsChecked);
                        pgCom.Parameters.AddWithValue("controlar_estoque", ckContrEstoque.IsChecked);
                        pgCom.Parameters.AddWithValue("contem_estrutura", ckEstrutura.IsChecked);
                        pgCom.Parameters.AddWithValue("soma_estoque", ckSomarEstoque.IsChecked);
                        pgCom.Parameters.AddWithValue("peso", Aux.ConverterParaDecimal(edtPeso.Text));
                        pgCom.Parameters.AddWithValue("peso_unidade", cbxUniPeso.Text.Trim());
                        pgCom.Parameters.AddWithValue("altura", Aux.ConverterParaDecimal(edtAltura.Text));
                        pgCom.Parameters.AddWithValue("largura", Aux.ConverterParaDecimal(edtLargura.Text));
                        pgCom.Parameters.AddWithValue("comprimento", Aux.ConverterParaDecimal(edtCompr.Text));
                        pgCom.Parameters.AddWithValue("unid_dimensao", cbxUniMedida.Text.Trim());
                        pgCom.Parameters.AddWithValue("forn_padrao", DBNull.Value);
                        pgCom.Parameters.AddWithValue("cod_pai", cod_pai);
                        pgCom.Parameters.AddWithValue("contem_estrutura", contem_estrutura);
                        pgCom.Parameters.AddWithValue("ax_padrao", ax_padrao);
                        pgCom.Parameters.AddWithValue("valor_venda", Aux.ConverterParaDecimal(edtVlrVenda.Value.ToString()));

                        // The product origin is the first character of the combo text, converted
                        // to a 16-bit integer. Blank text stores null.
                        if (!cbxOrigem.Text.Equals(""))
                            pgCom.Parameters.AddWithValue("prod_origem", Convert.ToInt16(cbxOrigem.Text.Substring(0, 1)));
                        else
                            pgCom.Parameters.AddWithValue("prod_origem", DBNull.Value);

                        pgCom.Parameters.AddWithValue("cod_ncm", edtNCMCod.Text);
                        pgCom.Parameters.AddWithValue("cod_cest", edtCestCod.Text);
                        pgCom.Parameters.AddWithValue("extipi", edtEXTIPI.Text);
                        // These five tax columns receive the quoted-literal fields prepared above,
                        // unwrapped to plain text or to a database null.
                        pgCom.Parameters.Add(ParametroLiteral("cst_ipi", cst_ipi));
                        pgCom.Parameters.Add(ParametroLiteral("enq_ipi", enq_ipi));
                        pgCom.Parameters.Add(ParametroLiteral("cst_icms", cst_icms));
                        pgCom.Parameters.Add(ParametroLiteral("aliq_icms", aliq_icms));
                        pgCom.Parameters.Add(ParametroLiteral("aliq_icms_redu", aliq_icms_redu));
                        if (cst_pis.Equals("null"))
                            pgCom.Parameters.AddWithValue("cst_pis", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cst_pis", cst_pis);
                        if (cst_cofins.Equals("null"))
                            pgCom.Parameters.AddWithValue("cst_cofins", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cst_cofins", cst_cofins);

                        // The scale indicator stores the first character of the chosen item. No
                        // selection (index -1) stores null.
                        if (cbxEscala.SelectedIndex == -1)
                            pgCom.Parameters.AddWithValue("ind_escala", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("ind_escala", cbxEscala.Text.Substring(0, 1));

                        if (edtCnpjFab.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("cnpj_fab", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cnpj_fab", edtCnpjFab.Text.Trim());

                        pgCom.Parameters.AddWithValue("permite_venda_pdv", ckPdv.IsChecked);
                        pgCom.Parameters.AddWithValue("preferencial", ckPreferencial.IsChecked);
                        pgCom.Parameters.AddWithValue("inf_adprod", edtInfoAdd.Text.Trim().Replace(Environment.NewLine, ""));

                        if (edtnFCI.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("nfci", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("nfci", edtnFCI.Text.Trim());

                        // Because of the first clause, null is sent only when the trimmed text is
                        // empty. Any other text, including "0", is converted by Aux.StringToInt;
                        // the exit CFOP below uses Convert.ToInt16 instead.
                        if (edtCFOPCodImpNFe.Text.Trim().Equals("") && (edtCFOPCodImpNFe.Text.Trim().Equals("0") || edtCFOPCodImpNFe.Text.Trim().Equals("")))
                            pgCom.Parameters.AddWithValue("cfop_entrada", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cfop_entrada", Aux.StringToInt(edtCFOPCodImpNFe.Text));

                        if (edtCFOPCodSaida.Text.Trim().Equals("") && (edtCFOPCodSaida.Text.Trim().Equals("0") || edtCFOPCodSaida.Text.Trim().Equals("")))
                            pgCom.Parameters.AddWithValue("cfop_saida", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cfop_saida", Convert.ToInt16(edtCFOPCodSaida.Text.Trim()));

                        // modbc and modbcst store the combo's selected index as the code, so the
                        // item order must match the stored codes. No selection stores null.
                        if (cbxModBC.SelectedIndex == -1)
                            pgCom.Parameters.AddWithValue("modbc", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("modbc", cbxModBC.SelectedIndex);
                        if (cbxModBCST.SelectedIndex == -1)
                            pgCom.Parameters.AddWithValue("modbcst", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("modbcst", cbxModBCST.SelectedIndex);

                        // Without a barcode, the product code with Aux.RemovePontos applied is
                        // stored as the main barcode. Otherwise the prepared cod_barra_princ value
                        // is used.
                        if (edtCEAN.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("cod_barra_princ", Aux.RemovePontos(edtCodigo.Text.Trim()));
                        else
                            pgCom.Parameters.AddWithValue("cod_barra_princ", cod_barra_princ);

                        pgCom.Parameters.AddWithValue("predbc", Aux.ConverterParaDecimal(edtAliqReduBC.Text));
                        pgCom.Parameters.AddWithValue("pcredsn", Aux.ConverterParaDecimal(edtAliqCerdICMS.Text));
                        pgCom.Parameters.AddWithValue("pmvast", Aux.ConverterParaDecimal(edtMVA.Text));
                        pgCom.Parameters.AddWithValue("picmsst", Aux.ConverterParaDecimal(edtAliqICMSST.Text));
                        pgCom.Parameters.AddWithValue("predbcst", Aux.ConverterParaDecimal(edtAliqICMsReduST.Text));
                        pgCom.Parameters.AddWithValue("icms_pfcpst", Aux.ConverterParaDecimal(edtpFCPST.Text));
                        pgCom.Parameters.AddWithValue("margem_venda", Aux.ConverterParaDecimal(edtMarkap.Value.ToString()));

                        // An id_serv of 0 means no service type, and null is stored.
                        if (id_serv == 0)
                            pgCom.Parameters.AddWithValue("id_tipo_servico", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("id_tipo_servico", id_serv);

                        pgCom.Parameters.AddWithValue("estoq_min", Aux.ConverterParaDecimal(edtEstoqMinimo.Text));

                        pgCom.Parameters.AddWithValue("custo_com_imp", edtCustoComImp.Value);
                        pgCom.Parameters.AddWithValue("custo_sem_imp", edtCustoSemImp.Value);
                        pgCom.Parameters.AddWithValue("em_promocao", chkEmPromocao.IsChecked);
                        // Both promotion dates are read through SelectedDate.Value, so each date
                        // picker needs a selected date when the save runs.
                        pgCom.Parameters.AddWithValue("data_ini_promo", cbxDtInicial.SelectedDate.Value);
                        pgCom.Parameters.AddWithValue("data_fim_promo", cbxDatafinal.SelectedDate.Value);
                        pgCom.Parameters.AddWithValue("prc_desc_promo", edtMarDesc.Value);
                        pgCom.Parameters.AddWithValue("vlr_desc_promo", edtNovoVlrVenda.Value);
                        pgCom.Parameters.AddWithValue("prc_desc_avista", edtPrcDescAvista.Value);
                        pgCom.Parameters.AddWithValue("desc_por_atacado", chkAtacado.IsChecked);

                        // The inner try covers only the insert and the steps that rely on it
                        // succeeding. Its catch turns known constraint violations into specific
                        // recovery steps.
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            // After a successful insert, the next code must be reserved. For
                            // group-based codes, the stored counter is advanced and the cached
                            // group list is bumped by one, so the next code generated in memory
                            // matches the database.
                            if (!codigoSerial)
                            {
                                //objeto com número atual de sequencia nao serial
                                await updateTb.UpdadeSerialGrupo(id_grupo, IncSequanecia, SharedVariables.apps.StrConn);
                                //cria novo número sequencial em memória.
                                foreach (var s in s_gproduto.ListGrupo.Where(x => x.id_grupo == id_grupo))
                                {
                                    s.num_sequencial = s.num_sequencial + 1;
                                }
                            }
                            else
                                await sProduto.NovoValorCodigoProd(SharedVariables.apps.StrConn);

                            // The barcode row and the photo are written only after the new id is
                            // known, because both are attached to Id_Produto.
                            Id_Produto = await sAuxDiversos.MaxIdProd(SharedVariables.apps.StrConn);

                            if (!edtCEAN.Text.Trim().Equals(""))
                            {
                                await sProduto.BuscaCodBarraInsert(SharedVariables.apps.StrConn, Id_Produto, edtCEAN.Text.Trim());
                            }

                            await SalvaFoto();

                            SharedVariables.apps.id_produto = Id_Produto;
                            edtCodigoC.Text = edtCodigo.Text;
                            edtCodigoF.Text = edtCodigo.Text;
                            AtualizarAoSair = true;
                        }
                        catch (Exception ex)
                        {
                            // The constraint names below are checked only when
                            // Aux.MessagemErrosPostgres returns false. Each check searches the
                            // full exception text.
                            if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            {
                                // A primary key clash on id_prod resets the table's id sequence to
                                // the current maximum id. It then returns false so the user can
                                // save again, and the retry gets a free id.
                                if (ex.ToString().Contains("cad_produto_pkey"))
                                {
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "select setval('produto_cad_id_prod_seq', (select max(id_prod) from produto_cad));");
                                    return false;
                                }

                                // A duplicate product code advances the code source, just as a
                                // successful save does, so the next code does not clash again.
                                if (ex.ToString().Contains("produto_cad_codigo_key"))
                                {
                                    MessageBox.Show("Já existe um produto cadastrado com o código " + edtCodigo.Text, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                    if (!codigoSerial)
                                    {
                                        //objeto com número atual de sequencia nao serial
                                        await updateTb.UpdadeSerialGrupo(id_grupo, IncSequanecia, SharedVariables.apps.StrConn);
                                        //cria novo número sequencial em memória.
                                        foreach (var s in s_gproduto.ListGrupo.Where(x => x.id_grupo == id_grupo))
                                        {
                                            s.num_sequencial = s.num_sequencial + 1;
                                        }
                                        // Group-based codes are regenerated by
                                        // CriaNovoCodigoProduto, and the method returns right
                                        // away.
                                        CriaNovoCodigoProduto();
                                        return false;
                                    }
                                    else
                                    {
                                        // Serial codes take a new sequence value and rebuild the
                                        // code for the selected group. Control then continues to
                                        // the foreign-key check, whose else branch also emails the
                                        // error and shows the generic message.
                                        ViewModel.classGrupoProd gProduto = (cbxGrupoProd.SelectedItem as ViewModel.classGrupoProd);
                                        if (gProduto != null)
                                        {
                                            int Seq = await sProduto.NovoValorCodigoProd(SharedVariables.apps.StrConn);
                                            await CriaCodigoSerial(gProduto, Seq);
                                        }
                                    }

                                    edtCodigo.Focus();
                                }

                                // The produto_cad_fk3 violation is reported as an unknown usage
                                // unit. The unit is included in the emailed error text, and the
                                // unit lookup is opened.
                                if (ex.ToString().Contains("produto_cad_fk3"))
                                {
                                    email.EnviaErro("Cadastro de Produto - Gravar()", UnidadeUso + " - " + ex.ToString());
                                    MessageBox.Show("A unidade de uso informada não esta cadastrada! Cadastre e tente novamente!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    BuscaCadUnid();
                                }
                                else
                                {
                                    email.EnviaErro("Cadastro de Produto - Gravar()", ex.ToString());
                                    MessageBox.Show("Houve um erro ao salvar seu produto.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                            // Every exception handled by this catch ends in false, whichever
                            // branch ran.
                            return false;
                        }

                        // An opening stock entry is written only for a non-empty quantity other
                        // than "0". It is posted to the default warehouse ax_padrao under the new
                        // product id.
                        if (!edtEmEstoque.Text.Equals("") && !edtEmEstoque.Text.Equals("0"))
                            await insertEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "M", Id_Produto, Aux.ConverterParaDecimal(edtEmEstoque.Text), ax_padrao, "INICIALIZACAO ESTOQUE INSERT PRODUTO", SharedVariables.apps.id_user, "", 0);
                    }
                    catch (Exception exp)
                    {
                        // Exceptions from parameter building or the stock movement land here. The
                        // product row may already exist when this returns false.
                        if (!Aux.MessagemErrosPostgres(exp.ToString()))
                        {
                            email.EnviaErro("Cadastro de Produto - Gravar()", exp.ToString());
                            MessageBox.Show("Houve um erro ao salvar seu produto.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        return false;
                    }
                }
            }
            // Reached only when the direct insert path finished without an exception.
            return true;
        }

        /// <summary>
        /// Turns a quoted-literal field into a parameter. Null, the word "null", or anything
        /// shorter than two characters becomes a database null. Otherwise the first and last
        /// characters are removed, so "'18.00'" becomes 18.00 and "''" becomes an empty string. The
        /// parameter is created with NpgsqlDbType.Unknown instead of a fixed type.
        /// </summary>
        private static NpgsqlParameter ParametroLiteral(string nome, string valor)
        {
            NpgsqlParameter parametro = new NpgsqlParameter(nome, NpgsqlDbType.Unknown);
            if (valor == null || valor == "null" || valor.Length < 2)
                parametro.Value = DBNull.Value;
            else
                parametro.Value = valor.Substring(1, valor.Length - 2);
            return parametro;
        }
    }
}
