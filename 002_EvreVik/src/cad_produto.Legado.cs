using EvreVik.Custom_Control;
using Npgsql;
using System;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace EvreVik
{
    public partial class cad_produto : Window
    {
        private acesso Conn = new acesso();

        /// <summary>
        /// editar replaces the StatusProd default of true, and Codigo becomes the search key used
        /// on activation.
        /// </summary>
        public cad_produto(string Codigo, Boolean editar)
        {
            InitializeComponent();
            strCodProd = Codigo;
            StatusProd = editar;

            EditableGridComprar(false);
            Vendas(false);
            Habilitado(true);

            // Sizes the window to the primary screen, ignoring any other monitors.
            ModoDeTela();
        }

        /// <summary>
        /// This runs on every activation of the window, not only the first. While _NoCreate is
        /// false, each return to the window reloads the combos and refills the whole form from the
        /// database.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            // When the menu is pinned (_MenuFixo), the tab width is left as it is.
            if (!_MenuFixo)
            {
                // The tab width ends at 487 in both branches. Only the narrow case also disables
                // imgMenu.
                if (tabAj.Width > 600)
                    tabAj.Width = 487;
                else
                {
                    tabAj.Width = 487;
                    imgMenu.IsEnabled = false;
                }
            }

            if (!_NoCreate)
            {
                // Combos are filled before BuscaProd runs because assigning SelectedValue to a
                // ComboBox selects nothing when no item with that value exists yet, so reversing
                // these two calls would leave the lookups blank.
                CarregaCombos();
                BuscaProd(1);
            }
        }

        #region Pesquisa
        /// <summary>
        /// Loads the product whose codauxiliar is strCodProd and fills every tab from the first
        /// returned row. If no row is found, the form is left unchanged and a message is shown;
        /// after that message, or an error message, OnActivated no longer searches.
        /// tipo is passed unchanged to ConsultaProduto.Select.
        /// </summary>
        private void BuscaProd(int tipo)
        {
            try
            {
                string StrPesquisa = ConsultaProduto.Select
                    ("*", true, new StringFilter("codauxiliar", strCodProd), tipo,
                    true, false, true, true);

                // Tables[0] assumes BuscarDados always returns at least one table.
                DataTable dt = Conn.BuscarDados(StrPesquisa).Tables[0];

                if (dt.Rows.Count > 0)
                {
                    // Only the first row is used when the filter matches several.
                    DataRow rows = dt.Rows[0];

                    #region Principal
                    edtCodigo.Text = rows["codauxiliar"].ToString();
                    edtDescRed.Text = rows["descricao"].ToString();
                    edtDesc.Text = rows["descricaonfe"].ToString();
                    cbxGrupoProd.SelectedValue = rows["grupo"].ToString();
                    cbxTipoProd.SelectedValue = rows["codigo"].ToString();
                    edtCor.Text = rows["cor"].ToString();
                    cbxMarca.SelectedValue = rows["marca"].ToString();
                    edtCEAN.Text = rows["codigobarra"].ToString();
                    #endregion

                    #region Unidades
                    // The origin is taken from the first character of csosn. An empty csosn
                    // clears the selection.
                    cbxOrigem.SelectedValue = (string.IsNullOrEmpty(rows["csosn"].ToString()) ? null : rows["csosn"].ToString().Substring(0, 1));
                    // The handler is called directly with null event args so the origin-dependent
                    // controls update as if the user had picked the value. That handler must
                    // therefore not use its e argument.
                    cbxOrigem_SelectionChanged(cbxOrigem, null);
                    cbxEstoqPadrao.Text = rows["estoquepadrao"].ToString();
                    cbxUniMedida.SelectedValue = rows["unimedida"].ToString();
                    cbxUniCompra.SelectedValue = rows["unicompra"].ToString();
                    cbxUniUso.SelectedValue = rows["uniuso"].ToString();
                    #endregion

                    #region Convesões
                    // convenciaent is stored as an item index, not a value. The meaning of a saved
                    // number therefore depends on the order of cbxConvEnt's items. An empty column
                    // maps to -1, which clears the selection.
                    cbxConvEnt.SelectedIndex = (string.IsNullOrEmpty(rows["convenciaent"].ToString()) ? -1 : Convert.ToInt32(rows["convenciaent"].ToString()));
                    edtValConv.Text = (string.IsNullOrEmpty(rows["valconversao"].ToString()) ? "0,00" : ManipuladorString.RetFormatNumber(rows["valconversao"].ToString(), true));
                    edtEmCompra.Text = ManipuladorString.RetFormatNumber(rows["QTDUNICONVCOMPRA"].ToString(), false);
                    edtEmEstoque.Text = (string.IsNullOrEmpty(rows["mantemestoque"].ToString()) ? "0.000" : ManipuladorString.RetFormatNumber(rows["mantemestoque"].ToString(), false));
                    edtEstoqMinimo.Text = (string.IsNullOrEmpty(rows["mantemminimo"].ToString()) ? "0.000" : ManipuladorString.RetFormatNumber(rows["mantemminimo"].ToString(), false));
                    #endregion

                    #region Especiais
                    edtPosicao.Text = rows["posicao"].ToString();
                    // Aux.ConvertToBoolean reads "True" (and "t", "1", "s", "sim") as true; an
                    // empty string from a NULL column, and any other text, reads as false.
                    ckPdv.IsChecked = Aux.ConvertToBoolean(rows["pdv"].ToString());
                    ckPreferencial.IsChecked = Aux.ConvertToBoolean(rows["preferencial"].ToString());
                    ckSomarEstoque.IsChecked = Aux.ConvertToBoolean(rows["somarestoque"].ToString());
                    ckEstrutura.IsChecked = Aux.ConvertToBoolean(rows["estruturabasica"].ToString());
                    ckContrEstoque.IsChecked = Aux.ConvertToBoolean(rows["contrestoque"].ToString());
                    ckEtiqueta.IsChecked = Aux.ConvertToBoolean(rows["etiqueta"].ToString());
                    edtAuxTamanho.Text = rows["tamanho"].ToString();
                    edtPeso.Text = ManipuladorString.RetFormatNumber(rows["pesoliquido"].ToString(), true);
                    cbxUniPeso.SelectedValue = (string.IsNullOrEmpty(rows["unipeso"].ToString()) ? "KG" : rows["unipeso"].ToString());
                    edtAltura.Text = ManipuladorString.RetFormatNumber(rows["altura"].ToString(), true);
                    edtLargura.Text = ManipuladorString.RetFormatNumber(rows["largura"].ToString(), true);
                    edtCompr.Text = ManipuladorString.RetFormatNumber(rows["comprimento"].ToString(), true);
                    #endregion

                    #region Precos
                    // Convert.ToDecimal parses with the current culture, so the formatted text
                    // must use that culture's decimal separator. The "0.00" fallback is zero under
                    // both dot-decimal and comma-decimal cultures, because the dot is accepted as
                    // a group separator.
                    edtCustoComImp.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["prccustocomimportacao"].ToString()) ? "0.00" : ManipuladorString.RetFormatNumber(rows["prccustocomimportacao"].ToString(), true)));
                    edtCustoSemImp.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["prccustosemimportacao"].ToString()) ? "0.00" : ManipuladorString.RetFormatNumber(rows["prccustosemimportacao"].ToString(), true)));

                    // The cash-price panel is made visible for every loaded product, whatever its
                    // values.
                    gridVlrAvista.Visibility = System.Windows.Visibility.Visible;
                    edtMarkap.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["prcmarkup"].ToString()) ? "0.00" : ManipuladorString.RetFormatNumber(rows["prcmarkup"].ToString(), true)));
                    edtVlrVenda.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["prcvenda"].ToString()) ? "0.00" : ManipuladorString.RetFormatNumber(rows["prcvenda"].ToString(), true)));
                    edtPrcDescAvista.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["prcdescavista"].ToString()) ? "0.00" : ManipuladorString.RetFormatNumber(rows["prcdescavista"].ToString(), true)));
                    edtVlrVendaAvista.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["prcvendaavista"].ToString()) ? "0.00" : ManipuladorString.RetFormatNumber(rows["prcvendaavista"].ToString(), true)));

                    //-- Atacado --//
                    if (rows["atacado"] != DBNull.Value)
                    {
                        chkAtacado.IsChecked = true;

                        // An empty date leaves the conditional null, and Convert.ToDateTime on a
                        // null string returns DateTime.MinValue, so the picker gets that date
                        // rather than no selection.
                        cbxAtacadoDtInicial.SelectedDate = Convert.ToDateTime(string.IsNullOrEmpty(rows["dtiniatacado"].ToString()) ? null : rows["dtiniatacado"].ToString());
                        cbxAtacadoDtFinal.SelectedDate = Convert.ToDateTime(string.IsNullOrEmpty(rows["dtfimatacado"].ToString()) ? null : rows["dtfimatacado"].ToString());
                        edtQtdAtacado.Text = ManipuladorString.RetFormatNumber(rows["qtdatacado"].ToString(), false);
                        edtDescAtacado.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["prcdescatacado"].ToString()) ? "0.00" : ManipuladorString.RetFormatNumber(rows["prcdescatacado"].ToString(), true)));
                        edtVlrVendaAtacado.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["prcvendaatacado"].ToString()) ? "0.00" : ManipuladorString.RetFormatNumber(rows["prcvendaatacado"].ToString(), true)));

                        // The promotion list is queried only when DtBuscaAtacado is present.
                        // Otherwise GridAtacado keeps whatever ItemsSource it already had.
                        if (rows["DtBuscaAtacado"] != DBNull.Value)
                        {
                            // Only type 'A' promotions for this codauxiliar whose start-to-end
                            // range contains the database's now() are listed. Single quotes in the
                            // code are doubled so it stays one literal.
                            dt = Conn.BuscarDados(String.Format(@"SELECT ptats.idpromocao as iditem, prp.descricao, ptats.qtdevenda, ptats.prcvendaatacado,
                                            ptats.prcdescatacado
                                            FROM promocao_tabelaatacado ptats
                                            JOIN promocao_principal prp ON (ptats.idpromocao=prp.id)
                                            where prp.codauxiliar='{0}' and prp.tipo='A' and now() between prp.datainicio and prp.datafim
                                        ;", edtCodigo.Text.Trim().Replace("'", "''"))).Tables[0];

                            // An active wholesale promotion locks the wholesale inputs and the
                            // promotion checkbox. With none active, the same controls are unlocked
                            // and the caption switches to insert mode.
                            if (dt.Rows.Count > 0)
                            {
                                GridAtacado.Columns[0].Visibility = Visibility.Hidden;

                                txtAtacado.Text = "Editar Desconto Atacado";
                                btnCalcDescAtacado.Visibility = System.Windows.Visibility.Hidden;
                                chkAtacado.IsEnabled = chkEmPromocao.IsEnabled = false;

                                edtDescAtacado.IsEnabled = edtQtdAtacado.IsEnabled = false;

                                cbxAtacadoDtFinal.IsEnabled = cbxAtacadoDtInicial.IsEnabled = false;
                            }
                            else
                            {
                                GridAtacado.Columns[0].Visibility = Visibility.Visible;

                                txtAtacado.Text = "Inserir Desconto Atacado";
                                btnCalcDescAtacado.Visibility = System.Windows.Visibility.Visible;
                                chkAtacado.IsEnabled = chkEmPromocao.IsEnabled = true;

                                edtDescAtacado.IsEnabled = edtQtdAtacado.IsEnabled = true;

                                cbxAtacadoDtFinal.IsEnabled = cbxAtacadoDtInicial.IsEnabled = true;
                                txtAtacado.Text = "Inserir Desconto Atacado";
                            }

                            // Field<T> casts the stored value without converting it. iditem must
                            // come back as integer and qtdevenda, prcvendaatacado and
                            // prcdescatacado as text, or the cast throws InvalidCastException and
                            // the catch below takes over.
                            var Filtro = from c in dt.AsEnumerable()
                                         select new
                                         {
                                             id = c.Field<int>("iditem"),
                                             item = c.Field<string>("descricao"),
                                             qtdevenda = c.Field<string>("qtdevenda"),
                                             vlrvenda = String.Format("{0:C}", Convert.ToDouble((string.IsNullOrEmpty(c.Field<string>("prcvendaatacado")) ? "0.00" : c.Field<string>("prcvendaatacado")))),
                                             vlrpromocional = String.Format("{0:N}", Convert.ToDouble((string.IsNullOrEmpty(c.Field<string>("prcdescatacado")) ? "0.00" : c.Field<string>("prcdescatacado")))) + " %"
                                         };

                            // ToList materialises the query once. The grid binds to the anonymous
                            // type's property names id, item, qtdevenda, vlrvenda and
                            // vlrpromocional.
                            GridAtacado.ItemsSource = Filtro.ToList();
                        }
                    }

                    //-- Desconto --//
                    if (rows["EmPromocao"] != DBNull.Value)
                    {
                        chkEmPromocao.IsChecked = cbxDtInicial.IsEnabled = cbxDatafinal.IsEnabled = true;
                        chkAtacado.IsEnabled = false;

                        // These two values are parsed straight from the column text without
                        // RetFormatNumber, so the raw text must already match the current
                        // culture's decimal separator.
                        edtMarDesc.Value = Convert.ToDecimal(string.IsNullOrEmpty(rows["prcmarkup"].ToString()) ? "0" : rows["prcmarkup"].ToString());
                        edtNovoVlrVenda.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["prcvenda"].ToString()) ? "0.00" : rows["prcvenda"].ToString()));
                        cbxDtInicial.SelectedDate = Convert.ToDateTime(string.IsNullOrEmpty(rows["datainicio"].ToString()) ? null : rows["datainicio"].ToString());
                        cbxDatafinal.SelectedDate = Convert.ToDateTime(string.IsNullOrEmpty(rows["datafim"].ToString()) ? null : rows["datafim"].ToString());

                        // A present DtBuscaPromocao locks the promotional markup and both dates.
                        // Without it they stay editable.
                        if (rows["DtBuscaPromocao"] != DBNull.Value)
                        {
                            edtMarDesc.IsEnabled = false;
                            cbxDtInicial.IsEnabled = cbxDatafinal.IsEnabled = false;
                        }
                        else
                        {
                            edtMarDesc.IsEnabled = true;
                            cbxDtInicial.IsEnabled = cbxDatafinal.IsEnabled = true;
                        }

                        // The subquery keeps only the listinha row whose id equals the count of
                        // listinha rows sharing the same codauxiliarpai. For example, with 3 rows
                        // under one parent, only the row with lin.id = 3 joins. Quotes in the code
                        // are doubled so it stays a single SQL literal.
                        dt = Conn.BuscarDados(@"select lpv.idlistporlinha, lin.id as IDItem, lin.descricao, 
                                                    lpv.qtdevenda, lpv.prcvenda, round(lpv.prcvendaavista,2) as prcvendaavista 
                                                from listaporlinha lpv
                                                    left join listinha lin on (lpv.codauxiliar=lin.codauxiliar) 
                                                where marcadodel=false and lpv.codauxiliar='" + edtCodigo.Text.Replace("'", "''") + "'" +
                                              "and lin.id=(select count(id) from listinha where codauxiliarpai=lpv.codauxiliarpai)").Tables[0];

                        // When client list rows exist, column 1 of GridCliente is hidden and the
                        // wholesale checkbox is also disabled.
                        if (dt.Rows.Count > 0)
                        {
                            GridCliente.Columns[1].Visibility = Visibility.Hidden;

                            chkAtacado.IsEnabled = false;
                        }
                        else
                        {
                            GridCliente.Columns[1].Visibility = Visibility.Visible;
                        }

                        var FiltroCliente = from c in dt.AsEnumerable()
                                            select new
                                            {
                                                // idlistporlinha is read as long and IDItem as int.
                                                // These must match the column types returned by the
                                                // query exactly, or Field throws.
                                                id = c.Field<int>("IDItem"),
                                                idpai = c.Field<long>("idlistporlinha"),
                                                item = c.Field<string>("descricao"),
                                                qtdevenda = c.Field<string>("qtdevenda"),
                                                prcvenda = String.Format("{0:C}", Convert.ToDouble((string.IsNullOrEmpty(c.Field<string>("prcvenda")) ? "0.00" : c.Field<string>("prcvenda")))),
                                                prcvendaavista = String.Format("{0:C}", Convert.ToDouble((string.IsNullOrEmpty(c.Field<string>("prcvendaavista")) ? "0.00" : c.Field<string>("prcvendaavista")))),
                                            };

                        GridCliente.ItemsSource = FiltroCliente.ToList();
                    }
                    #endregion

                    #region Fornecedor
                    edtCodigoF.Text = rows["codigofornecedor"].ToString();
                    edtRefForn.Text = rows["codexclusivo"].ToString();
                    // The date is compared as text. Only a column string that reads exactly
                    // "01.01.1753" is shown as blank, and any other formatting of that date
                    // appears as is.
                    edtDataUtimaComp.Text = ((rows["dataultimacompra"].ToString() == "01.01.1753") ? "" : rows["dataultimacompra"].ToString());
                    edtValorPago.Text = ManipuladorString.RetFormatNumber(rows["ultimopagamento"].ToString(), true);
                    edtLote.Text = rows["codlote"].ToString();
                    // unimedidacomprada feeds the lot unit label, the purchased unit label and,
                    // below, the client's purchased unit label.
                    txtUniLote.Text = rows["unimedidacomprada"].ToString();
                    edtCustoPadraoF.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["custopadraoitemfornecedor"].ToString()) ? "0.00" : rows["custopadraoitemfornecedor"].ToString()));
                    edtPrazo.Text = rows["prazoentrega"].ToString();
                    cbxTipoPrazo.SelectedValue = rows["tipoprazoentrega"].ToString();
                    edtQtdComprado.Text = (string.IsNullOrEmpty(rows["ultqtdcomprada"].ToString()) ? "0.00" : rows["ultqtdcomprada"].ToString());
                    txtUniComprada.Text = rows["unimedidacomprada"].ToString();
                    #endregion

                    #region Clientes
                    edtCodigoC.Text = rows["codigocliente"].ToString();
                    txtDescprodC.Text = rows["descrofi"].ToString();
                    edtRefCliente.Text = rows["codexclusivo"].ToString();
                    edtDataUtimaCompC.Text = rows["dataultimacompra"].ToString();
                    txtUniCompradaC.Text = rows["unimedidacomprada"].ToString();
                    edtValorPagoC.Text = ManipuladorString.RetFormatNumber(rows["ultimopagamento"].ToString(), true);
                    edtVlrVendaPadraoC.Text = ManipuladorString.RetFormatNumber(rows["ultimopagamento"].ToString(), true);
                    #endregion

                    #region Fiscal
                    cbxCST_PIS.SelectedValue = rows["situacaotributariapis"].ToString();
                    // Only COFINS gets a default ("49") when the column is empty. PIS and IPI
                    // receive the raw text, so an empty column leaves those combos unselected.
                    cbxCST_Cofins.SelectedValue = (string.IsNullOrEmpty(rows["situacaotribcofins"].ToString()) ? "49" : rows["situacaotribcofins"].ToString());
                    cbxCST_IPI.SelectedValue = rows["situacaotributaria"].ToString();
                    edtCodEnqIpi.Text = rows["codigoenqipi"].ToString();
                    edtAliqIPI.Text = ManipuladorString.RetFormatNumber(rows["aliquotaipi"].ToString(), true);
                    edtDescEnqIPI.Text = rows["descrenqipi"].ToString();
                    edtEXTIPI.Text = rows["excecaoipi"].ToString();
                    cbxModBC.SelectedValue = rows["manvalbcicms"].ToString();
                    cbxModBCST.SelectedValue = rows["manvalbcst"].ToString();

                    edtCestCod.Text = rows["codigocestfiscal"].ToString();

                    edtNCMCod.Text = rows["ncm"].ToString();
                    edtNCMDesc.Text = rows["ncmdescricao"].ToString();

                    edtCFOPCodSaida.Text = rows["codigofiscalproduto"].ToString();
                    edtCFOPDesc.Text = rows["cfopdescricao"].ToString();
                    edtCSTDesc.Text = rows["icmsdescricao"].ToString();

                    edtCFOPCodImpNFe.Text = rows["cfopentradacodigo"].ToString();
                    edtCFOPDescImpNFe.Text = rows["cfopentradadescricao"].ToString();

                    edtAliqICMsNormal.Text = ManipuladorString.RetFormatNumber(rows["AliqIcms"].ToString(), true);
                    edtAliqCerdICMS.Text = ManipuladorString.RetFormatNumber(rows["AliqCreditoIcms"].ToString(), true);
                    edtAliqReduBC.Text = ManipuladorString.RetFormatNumber(rows["redbattribicmsst"].ToString(), true);
                    edtAliqICMsRedu.Text = ManipuladorString.RetFormatNumber(rows["aliquotaicms"].ToString(), true);
                    edtMVA.Text = ManipuladorString.RetFormatNumber(rows["aliquotamva"].ToString(), true);
                    edtAliqICMsReduST.Text = ManipuladorString.RetFormatNumber(rows["reducaobicmsst"].ToString(), true);
                    edtpST.Text = ManipuladorString.RetFormatNumber(rows["PRCICMSST"].ToString(), true);
                    edtAliqICMSST.Text = ManipuladorString.RetFormatNumber(rows["AliqICMSST"].ToString(), true);
                    edtpFCPST.Text = ManipuladorString.RetFormatNumber(rows["aliquotaservbasicms"].ToString(), true);
                    edtAliqPIS.Text = ManipuladorString.RetFormatNumber(rows["aliquotapis"].ToString(), true);
                    edtAliqCofins.Text = ManipuladorString.RetFormatNumber(rows["aliquotacofins"].ToString(), true);
                    edtPesoL.Text = ManipuladorString.RetFormatNumber(rows["pesoliquido"].ToString(), true);
                    edtnFCI.Text = ManipuladorString.RetFormatNumber(rows["nfci"].ToString(), true);

                    cbxEscala.SelectedValue = rows["fabricacao"].ToString();
                    edtCnpjFab.Text = rows["cnpjfabericante"].ToString();
                    edtInfoAdd.Text = rows["infoadicionais"].ToString();

                    edtVlrCusto.Value = Convert.ToDecimal((string.IsNullOrEmpty(rows["custosemicms"].ToString()) ? "0.00" : rows["custosemicms"].ToString()));
                    #endregion

                    // Products flagged especial enable the restaurant controls and relabel the
                    // description fields. Nothing here resets the labels for products without the
                    // flag. A NULL especial counts as not flagged.
                    if (Aux.ConvertToBoolean(rows["especial"].ToString()) == true)
                    {
                        gridRestaurante.IsEnabled = btnDescPrato.IsEnabled = true;

                        txtDesc.Text = "Nome do Prato";
                        txtDescRedu.Text = "Descrição";
                    }

                    // The key is replaced with the database's own codauxiliar, so later reloads
                    // use the stored code rather than the text first passed in.
                    strCodProd = rows["codauxiliar"].ToString();
                    // The flag becomes true only after every field has been assigned. Any
                    // exception above skips this line.
                    _CamposPreenchidos = true;
                }
                else
                {
                    // Closing the message reactivates the window; _NoCreate keeps OnActivated from
                    // searching again and showing it endlessly.
                    _NoCreate = true;
                    MessageBox.Show("Item não encontrado. \nVerifique o código auxiliar!", "Pesquisa", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception erro)
            {
                // After a failure partway through, some fields hold new values and others old
                // ones. ValidaPreenchidos runs before the message is shown.
                ValidaPreenchidos();
                _NoCreate = true;
                MessageBox.Show("Erro: " + erro, "Busca Erros", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion
    }
}
