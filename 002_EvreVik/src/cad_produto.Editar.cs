/*
 * Saves changes to an existing product from the cad_produto window. Editar reads the form
 * controls, rejects missing required choices, fills blank numeric boxes with defaults, and turns
 * each optional value into a shared field holding either the text null or a single-quoted literal.
 * It then takes one of two paths. One sends a JSON payload, built by CriaStringJsonProduto from
 * those same fields, to a web service. The other runs a PostgreSQL UPDATE through Npgsql. After a
 * successful save, IncSerialCode may advance the product code counter. CriaStringJsonProduto reads
 * fields that Editar has just normalized, so it is only meaningful when called from inside Editar
 * after that work.
 */
using Boleto2Net;
using ClosedXML.Excel;
using EvreVik.ViewModel;
using Npgsql;
using Selects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ViewModel;
using static System.Convert;

namespace EvreVik
{
    public partial class cad_produto : Window
    {
        /// <summary>
        /// Returns true when the product was saved, and false when validation stops the save or the
        /// database reports an error. Control ends at the final return in most cases, so the result
        /// is whatever AtualizarAoSair holds at that point. In the web path, a false reply from
        /// InsertUpdateProduto leaves AtualizarAoSair untouched, so the method returns its earlier
        /// value.
        /// </summary>
        private async Task<bool> Editar()
        {
            // Copied from UsarCodigoSequecial only once a group is confirmed. It later decides
            // whether IncSerialCode and the duplicate-code handler advance the group counter or
            // the shared sequence.
            bool codigoSerial = false;
            // These fields use the literal text null as a marker for a missing value; a present
            // value is stored wrapped in single quotes. ParamSql later tells the two forms apart
            // by comparing against exactly null and by stripping the two quote characters.
            prod_origem = "null";
            cst_ipi = "null";
            enq_ipi = "null";
            nfci = "null";
            cst_pis = "null";
            cst_cofins = "null";
            cfop_entrada = "null";
            cfop_saida = "null";
            modbc = "null";
            modbcst = "null";
            ind_escala = "null";
            cnpj_fab = "null";
            inf_adprod = "null";
            // The numeric ids are reset to 0 so that a value left over from an earlier save cannot
            // reach this UPDATE when the matching combobox is empty.
            TipoProduto = 0;
            id_grupo = 0;
            id_marca = 0;
            cst_icms = "null";
            aliq_icms = "null";
            aliq_icms_redu = "null";
            cod_barra_princ = "null";
            // Reset to an empty string rather than null, because the UPDATE tests it with
            // IsNullOrEmpty and writes SQL null when no purchase unit is chosen.
            UnidadeCompra = "";

            #region Compobox Grupo 

            #region Verifica a descrição reduzida            

            // When id_serv is zero, the reduced description may not be longer than the full one;
            // equal lengths pass. For example, a full text of 6 characters with a reduced text of
            // 11 is rejected. Otherwise the reduced description is simply replaced by the trimmed
            // full description.
            if (id_serv == 0)
            {
                if (edtDesc.Text.Length < edtDescRed.Text.Length)
                {
                    MessageBox.Show("A descrição reduzida deve ser menor que a descrição normal!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    edtDescRed.SelectAll();
                    return false;
                }
            }
            else
                edtDescRed.Text = edtDesc.Text.Trim();

            #endregion

            // The selected item is wrapped in a one-element list. The foreach then casts it to
            // classGrupoProd; a null selection still runs the loop once with c set to null. A
            // selected item of another type would throw InvalidCastException.
            List<object> Lista1 = new List<object>
            {
                (cbxGrupoProd.SelectedItem)
            };
            foreach (classGrupoProd c in Lista1)
            {
                // A group is required, and the check stops the save before anything is written.
                if (c == null)
                {
                    MessageBox.Show("O Campo Grupo de Produto é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                id_grupo = c.id_grupo;
                codigoSerial = UsarCodigoSequecial;
            }

            #endregion

            #region Combobox Marca

            List<object> Lista2 = new List<object>
            {
                (cbxMarca.SelectedItem)
            };
            // A brand is optional; with no selection, id_marca stays 0 from the reset above.
            foreach (classMarca c in Lista2)
            {
                if (c != null)
                {
                    id_marca = c.id;
                }
            }

            #endregion

            #region Combobox Unidade de Compra

            List<object> Lista3 = new List<object>
            {
                (cbxUniCompra.SelectedItem)
            };
            // A purchase unit is optional; with no selection, UnidadeCompra stays empty, which the
            // UPDATE turns into SQL null.
            foreach (classUnidade c in Lista3)
            {
                if (c != null)
                {
                    UnidadeCompra = c.sigla;
                }
            }

            #endregion

            #region Combobox Unidade de Uso

            List<object> Lista4 = new List<object>
            {
                (cbxUniUso.SelectedItem)
            };
            foreach (classUnidade c in Lista4)
            {
                // A usage unit is required. BuscaCadUnid is called before the method returns
                // false.
                if (c == null)
                {
                    MessageBox.Show("A unidade de uso informada não está cadastrada! Cadastre e tente novamente!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    BuscaCadUnid();
                    return false;
                }
                // UnidadeUso is not reset at the top, so it is only trustworthy after this
                // assignment runs.
                UnidadeUso = c.sigla;
            }

            #endregion

            #region CST ICMS

            try
            {
                #region Preenche Nota                

                // The ICMS CST code comes from the Tag of edtCSTDesc, not from its text. A null or
                // empty tag maps to null, and any other tag is quoted, so a tag of 060 becomes
                // '060'.
                if (edtCSTDesc.Tag == null || string.IsNullOrEmpty(edtCSTDesc.Tag.ToString()))
                    cst_icms = "null";
                else
                    cst_icms = "'" + edtCSTDesc.Tag?.ToString() + "'";

                #endregion
            }
            catch (Exception)
            {
                // Any failure while reading the tag falls back to the null marker instead of
                // stopping the save.
                cst_icms = "null";
            }
            #endregion ICMS

            #region PIS/COFINS

            #region CST PIS

            List<object> Lista7 = new List<object>
            {
                (cbxCST_PIS.SelectedItem)
            };
            // The PIS CST code is optional; a selected entry's codigo is stored quoted, otherwise
            // the null marker from the reset remains.
            foreach (classCST_PIS_COFINS c in Lista7)
            {
                if (c != null)
                {
                    cst_pis = "'" + c.codigo + "'";
                    break;
                }
            }

            #endregion

            #region CST COFINS

            List<object> Lista8 = new List<object>
            {
                (cbxCST_Cofins.SelectedItem)
            };
            // The COFINS CST code follows the same rule as PIS, with its own combobox.
            foreach (classCST_PIS_COFINS c in Lista8)
            {
                if (c != null)
                {
                    cst_cofins = "'" + c.codigo + "'";
                    break;
                }
            }

            #endregion

            #endregion

            #region Combobox de Almoxarifado Padrão

            List<object> Lista9 = new List<object>
            {
                (cbxEstoqPadrao.SelectedItem)
            };
            // When no warehouse is selected, ax_padrao keeps whatever value it already had,
            // because it is not reset at the top of the method.
            foreach (classAlmoxarifado c in Lista9)
            {
                if (c != null)
                    ax_padrao = c.id_ax;
            }

            #endregion

            #region Combobox Tipo Produto

            List<object> Lista5 = new List<object>
            {
                (cbxTipoProd.SelectedItem)
            };
            // A product type is required. Unlike the other required fields, this check returns
            // false without showing any message.
            foreach (classClassificacaoProd c in Lista5)
            {
                if (c == null)
                    return false;

                TipoProduto = c.id;
            }

            #endregion            

            #region Verifica se o peso esta vazio ou null

            #region Peso

            // Blank measurement boxes are set to 0 on the form itself, so later ReplaceVirgula
            // calls and parameters always receive numeric text. These four checks do not trim, so
            // whitespace-only text is left as it is.
            if (edtPeso.Text.Equals(""))
                edtPeso.Text = "0";

            #endregion

            #region Altura

            if (edtAltura.Text.Equals(""))
                edtAltura.Text = "0";

            #endregion

            #region largura

            if (edtLargura.Text.Equals(""))
                edtLargura.Text = "0";

            #endregion

            #region comprimento

            if (edtCompr.Text.Equals(""))
                edtCompr.Text = "0";

            #endregion                 

            #region Em Compra

            if (edtEmCompra.Text.Trim().Equals(""))
                edtEmCompra.Text = "0";

            #endregion

            #region Valor de Conversão

            // The conversion value defaults to 1 rather than 0 when blank.
            if (edtValConv.Text.Trim().Equals(""))
                edtValConv.Text = "1";

            #endregion

            #region Em Estoque

            if (edtEmEstoque.Text.Trim().Equals(""))
                edtEmEstoque.Text = "0";

            #endregion

            #endregion

            #region Trata informação de campos nulos

            #region Origem

            // Only the first character of the origin combobox text is kept. A text beginning with
            // 3 yields '3'.
            if (!cbxOrigem.Text.Equals(""))
                prod_origem = "'" + cbxOrigem.Text.Substring(0, 1) + "'";

            #endregion

            #region CST IPI

            // The first two characters of the IPI CST text are kept. A non-empty text shorter than
            // two characters makes Substring throw ArgumentOutOfRangeException.
            if (!cbxCST_IPI.Text.Equals(""))
                cst_ipi = "'" + cbxCST_IPI.Text.Substring(0, 2) + "'";

            #endregion

            #region Código de Enquadramento IPI

            if (!edtCodEnqIpi.Text.Equals(""))
                enq_ipi = "'" + edtCodEnqIpi.Text + "'";

            #endregion

            #region nfci

            if (!edtnFCI.Text.Trim().Equals(""))
                nfci = "'" + edtnFCI.Text.Trim() + "'";

            #endregion

            #region CFOP Entrada

            // Both an empty box and a box holding 0 count as having no entry CFOP, so the null
            // marker stays.
            if (!edtCFOPCodImpNFe.Text.Trim().Equals("") && !edtCFOPCodImpNFe.Text.Trim().Equals("0"))
                cfop_entrada = "'" + edtCFOPCodImpNFe.Text.Trim() + "'";

            #endregion

            #region cfop_saida

            if (!edtCFOPCodSaida.Text.Trim().Equals("") && !edtCFOPCodSaida.Text.Trim().Equals("0"))
                cfop_saida = "'" + edtCFOPCodSaida.Text.Trim() + "'";

            #endregion cfop_saida

            #region Modalidade BC Normal ICMS

            // The stored code is the combobox's SelectedIndex, not its text; index 2 becomes '2'.
            // Index -1 means no selection and keeps the null marker.
            if (!cbxModBC.SelectedIndex.Equals(-1))
                modbc = "'" + cbxModBC.SelectedIndex.ToString() + "'";

            #endregion

            #region Modalidade BC ST

            if (!cbxModBCST.SelectedIndex.Equals(-1))
                modbcst = "'" + cbxModBCST.SelectedIndex.ToString() + "'";

            #endregion

            #region Porcentagem de Redução da Base de Cálculo Efetiva

            // Blank ICMS and ST percentage boxes are set to 0 so that each is always sent as a
            // number.
            if (edtAliqReduBC.Text.Trim().Equals(""))
                edtAliqReduBC.Text = "0";

            #endregion

            #region Alíquota de Crédito do ICMS

            if (edtAliqCerdICMS.Text.Trim().Equals(""))
                edtAliqCerdICMS.Text = "0";

            #endregion

            #region Porcentagem da MVA

            if (edtMVA.Text.Trim().Equals(""))
                edtMVA.Text = "0";

            #endregion

            #region Porcentagem de Alíquota do ICMS ST

            if (edtAliqICMSST.Text.Trim().Equals(""))
                edtAliqICMSST.Text = "0";

            #endregion

            #region Porcentagem de Redução da Base de Cálculo do ICMS ST

            if (edtAliqICMsReduST.Text.Trim().Equals(""))
                edtAliqICMsReduST.Text = "0";

            #endregion

            #region Porcentagem do Fundo de Combate a Pobreza Estadual - FCPST

            if (edtpFCPST.Text.Trim().Equals(""))
                edtpFCPST.Text = "0";

            #endregion

            #region C BARRA

            // The emptiness test uses the trimmed EAN text, but the stored literal uses the raw
            // text.
            if (!edtCEAN.Text.Trim().Equals(""))
                cod_barra_princ = "'" + edtCEAN.Text + "'";

            #endregion

            #region Alíquota ICMS Normal

            // Both ICMS rates pass through Aux.ReplaceVirgula before quoting, the same as every
            // other numeric text sent to the database.
            if (!edtAliqICMsNormal.Text.Equals(""))
                aliq_icms = "'" + Aux.ReplaceVirgula(edtAliqICMsNormal.Text) + "'";

            #endregion

            #region Alíquota ICMS Redução

            if (!edtAliqICMsRedu.Text.Equals(""))
                aliq_icms_redu = "'" + Aux.ReplaceVirgula(edtAliqICMsRedu.Text) + "'";

            #endregion

            #region Valores de Venda e Custo

            // Each money field is forced to 0m when it has no value or shows no text. This lets
            // the later .Value.ToString() calls produce a number instead of an empty string.
            if (!edtVlrVenda.Value.HasValue || edtVlrVenda.Text.Equals(""))
                edtVlrVenda.Value = 0m;

            if (!edtMarkap.Value.HasValue || edtMarkap.Text.Equals(""))
                edtMarkap.Value = 0m;

            if (!edtCustoComImp.Value.HasValue || edtCustoComImp.Text.Equals(""))
                edtCustoComImp.Value = 0m;

            if (!edtCustoSemImp.Value.HasValue || edtCustoSemImp.Text.Equals(""))
                edtCustoSemImp.Value = 0m;

            #endregion

            #region Combobox Escala Produção

            // The production-scale indicator is only considered when TipoVersao is F; in other
            // versions ind_escala stays null.
            if (SharedVariables.apps.TipoVersao.Equals("F"))
            {
                bool Obrigatorio = false;

                // Tag is an object, so Equals with a string literal only matches when the tag
                // holds that exact string. Any of the listed codes makes the scale indicator
                // required.
                if (edtCSTDesc.Tag != null)
                {
                    if (edtCSTDesc.Tag.Equals("10") || edtCSTDesc.Tag.Equals("30") || edtCSTDesc.Tag.Equals("60") || edtCSTDesc.Tag.Equals("70") || edtCSTDesc.Tag.Equals("90"))
                        Obrigatorio = true;

                    if (edtCSTDesc.Tag.Equals("201") || edtCSTDesc.Tag.Equals("202") || edtCSTDesc.Tag.Equals("203") || edtCSTDesc.Tag.Equals("500") || edtCSTDesc.Tag.Equals("900"))
                        Obrigatorio = true;
                }

                // The scale is recorded only when a scale is chosen and either the CST requires it
                // or a CEST code is filled in. Its first character is stored quoted.
                if (cbxEscala.SelectedIndex > -1 && (Obrigatorio || !edtCestCod.Text.Equals("")))
                {
                    ind_escala = "'" + cbxEscala.Text.Substring(0, 1) + "'";
                    // A scale starting with N needs a manufacturer CNPJ. Without one, the method
                    // switches to the tab holding edtCnpjFab, focuses it, and stops the save.
                    if (cbxEscala.Text.Substring(0, 1).Equals("N") && edtCnpjFab.Text.Trim().Equals(""))
                    {
                        MessageBox.Show("O CNPJ do Fabricante do Produto é obrigatório para escala de fabricação não relevante", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        myTab.SelectedIndex = 2;
                        myTabOutros.SelectedIndex = 1;
                        edtCnpjFab.Focus();
                        return false;
                    }
                }
            }

            #endregion

            #region Combobox Informações Adicionais do Produto

            if (!edtInfoAdd.Text.Trim().Equals(""))
            {
                // Line breaks are removed so the additional information is stored as a single
                // line.
                inf_adprod = "'" + edtInfoAdd.Text.Trim().Replace(Environment.NewLine, "") + "'";
            }

            #endregion

            #region Combobox CNPJ

            if (!edtCnpjFab.Text.Trim().Equals(""))
                cnpj_fab = "'" + edtCnpjFab.Text.Trim() + "'";

            #endregion            

            #region CUSTO COM E SEM IMPOSTO

            // These strings are concatenated into the UPDATE as quoted literals and reused
            // unchanged in the JSON payload.
            custo_com_imp = Aux.ReplaceVirgula(edtCustoComImp.Value.ToString());
            custo_sem_imp = Aux.ReplaceVirgula(edtCustoSemImp.Value.ToString());
            MargemVenda = Aux.ReplaceVirgula(edtMarkap.Value.ToString());
            #endregion

            #endregion           

            // In the web version no database connection is opened; the whole product travels as
            // JSON to InsertUpdateProduto under the uProduto key.
            if (SharedVariables.apps.VersaoWeb)
            {
                // The JSON builder reads the normalized fields set above, so it has to run after
                // them.
                string JSon = CriaStringJsonProduto(Id_Produto.ToString());

                if(await wProduto.InsertUpdateProduto("uProduto", JSon))
                {
                    AtualizarAoSair = true;
                    // The code counter only advances when PermirtGerarNovoCodigo is set, and the
                    // flag is cleared so a second save does not advance it again.
                    if (PermirtGerarNovoCodigo)
                    {
                        IncSerialCode(codigoSerial);
                        PermirtGerarNovoCodigo = false;
                    }
                    return true;
                }
            }
            else
            {
                // In the desktop version the UPDATE runs on a new connection, which is closed when
                // the using block ends.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();

                    #region Captura o Fornecedor Padrão

                    // The default supplier is the id_clifor of a ProdForn entry marked T. If
                    // several are marked, the last one wins. When none is marked it stays 0, and
                    // the UPDATE writes null.
                    forn_padrao = 0;
                    if (sProduto.ListProdForn != null)
                    {
                        if (sProduto.ListProdForn.Count > 0)
                        {
                            foreach (var c in from classProdForncedor c in sProduto.ListProdForn where c.forne_padrao.Equals("T") select c)
                                forn_padrao = c.id_clifor;
                        }
                    }
                    #endregion

                    // Param names each value @p0, @p1 and so on from the current list size, so
                    // names are unique and follow the order in which the UPDATE text calls Param.
                    // The Unknown type leaves PostgreSQL to resolve each value against its target
                    // column.
                    var parametros = new List<NpgsqlParameter>();
                    string Param(string valor)
                    {
                        string nome = "@p" + parametros.Count;
                        parametros.Add(new NpgsqlParameter(nome, NpgsqlTypes.NpgsqlDbType.Unknown) { Value = valor });
                        return nome;
                    }
                    // ParamSql turns a marker-style field into SQL. The exact text null stays a
                    // literal null; anything else loses its first and last characters, the quotes
                    // added earlier, and is bound as a parameter. For example, '3' binds the value
                    // 3.
                    string ParamSql(string valorSql) => valorSql == "null" ? "null" : Param(valorSql.Substring(1, valorSql.Length - 2));

                    // Some values are bound through Param or ParamSql, while others go straight
                    // into the SQL text. The directly inserted ones are the integer ids, the
                    // quoted cost and margin strings, modbc and modbcst, the promotion dates, and
                    // the checkbox states written as True or False. Both promotion dates must be
                    // selected, because SelectedDate.Value throws on an empty picker before the
                    // command exists. valor_venda is written as 0 when TipoCadProd is AltoNFe.
                    // Single quotes in both descriptions become spaces before binding.
                    string UPDATE = "UPDATE produto_cad SET id_grupo = '" +
                                      id_grupo.ToString() +
                                      "', tipo_produto ='" +
                                      TipoProduto.ToString() +
                                      "', codigo =" +
                                      Param(edtCodigo.Text.Replace(" ", "").Trim()) +
                                      ", descricao =" +
                                      Param(edtDesc.Text.Replace("'", " ").Replace(Environment.NewLine, "").Trim().ToUpper()) +
                                      ", desc_reduzida =" +
                                      Param(edtDescRed.Text.Replace("'", " ").Replace(Environment.NewLine, "").Trim().ToUpper()) +
                                      ", situacao =" +
                                      Param(Status.Text.Substring(0, 1)) +
                                      ", id_marca ='" +
                                      id_marca.ToString() +
                                      "', aux_cor=" +
                                      (edtCor.Text.Trim().Equals("") ? "null" : Param(edtCor.Text.Trim())) +
                                      ", aux_tamanho=" +
                                      (edtAuxTamanho.Text.Trim().Equals("") ? "null" : Param(edtAuxTamanho.Text.Trim())) +
                                      ", localizador =" +
                                      Param(edtPosicao.Text) +
                                      ", unid_compra =" +
                                      (string.IsNullOrEmpty(UnidadeCompra) ? "null" : Param(UnidadeCompra)) +
                                      ", unid_uso =" +
                                      Param(UnidadeUso) +
                                      ", id_conv ='" +
                                      cbxConvEnt.SelectedIndex +
                                      "', val_conv =" +
                                      Param(Aux.ReplaceVirgula(edtValConv.Text)) +
                                      ", qtd_compras =" +
                                      Param(Aux.ReplaceVirgula(edtEmCompra.Text)) +
                                      ", gerar_etiqueta = " +
                                      ckEtiqueta.IsChecked.ToString() +
                                      ", controlar_estoque =" +
                                      ckContrEstoque.IsChecked.ToString() +
                                      ", contem_estrutura =" +
                                      ckEstrutura.IsChecked.ToString() +
                                      ", soma_estoque = " +
                                      ckSomarEstoque.IsChecked.ToString() +
                                      ", peso =" +
                                      Param(Aux.ReplaceVirgula(edtPeso.Text)) +
                                      ", peso_unidade =" +
                                      Param(cbxUniPeso.Text.Trim()) +
                                      ", altura =" +
                                      Param(Aux.ReplaceVirgula(edtAltura.Text)) +
                                      ", largura =" +
                                      Param(Aux.ReplaceVirgula(edtLargura.Text)) +
                                      ", comprimento =" +
                                      Param(Aux.ReplaceVirgula(edtCompr.Text)) +
                                      ", unid_dimensao =" +
                                      Param(cbxUniMedida.Text.Trim()) +
                                      ", prod_origem =" +
                                      ParamSql(prod_origem) +
                                      ", cod_ncm = " +
                                      Param(edtNCMCod.Text) +
                                      ", cod_cest =" +
                                      Param(edtCestCod.Text) +
                                      ", extipi = " +
                                      Param(edtEXTIPI.Text) +
                                      ", cst_ipi = " +
                                      ParamSql(cst_ipi) +
                                      ", enq_ipi = " +
                                      ParamSql(enq_ipi) +
                                      ", cst_icms = " +
                                      ParamSql(cst_icms) +
                                      ", aliq_icms = " +
                                      ParamSql(aliq_icms) +
                                      ", aliq_icms_redu =" +
                                      ParamSql(aliq_icms_redu) +
                                      ", cst_pis =" +
                                      ParamSql(cst_pis) +
                                      ", cst_cofins =" +
                                      ParamSql(cst_cofins) +
                                      ", ax_padrao ='" +
                                      ax_padrao.ToString() +
                                      "', valor_venda ='" +
                                      (TipoCadProd.Equals("AltoNFe") ? "0" : Aux.ReplaceVirgula(edtVlrVenda.Value.ToString())) +
                                      "',ind_escala =" +
                                      ParamSql(ind_escala) +
                                      ", cnpj_fab =" +
                                      ParamSql(cnpj_fab) +
                                      ", cod_pai =" +
                                      cod_pai.ToString() +
                                      ", permite_venda_pdv =" +
                                      ckPdv.IsChecked.ToString() +
                                      ", preferencial =" +
                                      ckPreferencial.IsChecked.ToString() +
                                      ", inf_adprod =" +
                                      ParamSql(inf_adprod) +
                                      ", nfci =" +
                                      ParamSql(nfci) +
                                      ", cfop_entrada = " +
                                      ParamSql(cfop_entrada) +
                                      ", cfop_saida = " +
                                      ParamSql(cfop_saida) +
                                      ", modbc =" +
                                      modbc +
                                      ", modbcst =" +
                                      modbcst +
                                      ", predbc =" +
                                      Param(Aux.ReplaceVirgula(edtAliqReduBC.Text)) +
                                      ", pcredsn =" +
                                      Param(Aux.ReplaceVirgula(edtAliqCerdICMS.Text)) +
                                      ", pmvast = " +
                                      Param(Aux.ReplaceVirgula(edtMVA.Text)) +
                                      ", picmsst =" +
                                      Param(Aux.ReplaceVirgula(edtAliqICMSST.Text)) +
                                      ", predbcst =" +
                                      Param(Aux.ReplaceVirgula(edtAliqICMsReduST.Text)) +
                                      ", icms_pfcpst =" +
                                      Param(Aux.ReplaceVirgula(edtpFCPST.Text)) +
                                      ",custo_com_imp ='" +
                                      custo_com_imp +
                                      "', custo_sem_imp ='" +
                                      custo_sem_imp +
                                      "', cod_barra_princ=" +
                                      ParamSql(cod_barra_princ) +
                                      ", margem_venda ='" +
                                      MargemVenda +
                                      "', id_tipo_servico =" +
                                      (id_serv.ToString().Equals("0") ? "null" : "'" + id_serv.ToString() + "'") +
                                      ", estoq_min =" +
                                      Param(edtEstoqMinimo.Text.Equals("") ? "0" : Aux.ReplaceVirgula(edtEstoqMinimo.Text)) +
                                      ", forn_padrao =" +
                                      (forn_padrao == 0 ? "null" : "'" + forn_padrao + "'") +
                                      ", em_promocao=" +
                                      chkEmPromocao.IsChecked.ToString() +
                                      ", data_ini_promo =" +
                                      Aux.FormatToDataSQL(cbxDtInicial.SelectedDate.Value) +
                                      ", data_fim_promo=" +
                                      Aux.FormatToDataSQL(cbxDatafinal.SelectedDate.Value) +
                                      ", prc_desc_promo='" +
                                      Aux.ReplaceVirgula(edtMarDesc.Value.ToString()) +
                                      "', vlr_desc_promo='" +
                                      Aux.ReplaceVirgula(edtNovoVlrVenda.Value.ToString()) +
                                      "', prc_desc_avista ='" +
                                      Aux.ReplaceVirgula(edtPrcDescAvista.Value.ToString()) +
                                      "', desc_por_atacado=" +
                                      chkAtacado.IsChecked.ToString() +
                                      " where id_prod ='" +
                                      Id_Produto.ToString() +
                                      "'";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        // The parameter list is complete only after the whole UPDATE string has
                        // been built, since each Param call inside the concatenation adds one
                        // entry.
                        pgCom.Parameters.AddRange(parametros.ToArray());
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            #region Desativa Anterior e Insert novo Cod. Barra Principal
                            // After the UPDATE succeeds, a filled EAN is handed to BuscaCadUnid's
                            // counterpart sProduto.BuscaCodBarraInsert along with the product id.
                            if (!edtCEAN.Text.Trim().Equals(""))
                            {
                                await sProduto.BuscaCodBarraInsert(SharedVariables.apps.StrConn, Id_Produto, edtCEAN.Text.Trim());
                            }
                            #endregion Desativa Anterior e Insert novo Cod. Barra Principal

                            // Success is recorded before the counter step, so both the early
                            // return below and the final return yield true.
                            AtualizarAoSair = true;

                            if (PermirtGerarNovoCodigo)
                            {
                                IncSerialCode(codigoSerial);
                                PermirtGerarNovoCodigo = false;
                                return AtualizarAoSair;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The duplicate-code and generic handling below only runs when
                            // Aux.MessagemErrosPostgres returns false. When it returns true,
                            // nothing else happens here and AtualizarAoSair keeps its prior value.
                            if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            {
                                // The exception text is matched against the produto_cad_codigo_key
                                // constraint name to detect a code already used by another
                                // product.
                                if (ex.ToString().Contains("produto_cad_codigo_key"))
                                {
                                    MessageBox.Show("Já existe um produto cadastrado com o código " + edtCodigo.Text, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    // The counter is advanced even though nothing was saved.
                                    // Without a sequential code, the group serial moves by
                                    // IncSequanecia; with one, a fresh sequence value is fetched
                                    // and CriaCodigoSerial is called for the selected group.
                                    if (!codigoSerial)
                                        await updateTb.UpdadeSerialGrupo(id_grupo, IncSequanecia, SharedVariables.apps.StrConn);
                                    else
                                    {
                                        var c = cbxGrupoProd.SelectedItem as classGrupoProd;
                                        if (c != null)
                                        {
                                            int Seq = await sProduto.NovoValorCodigoProd(SharedVariables.apps.StrConn);
                                            await CriaCodigoSerial(c, Seq);
                                        }
                                    }
                                    AtualizarAoSair = false;
                                }
                                else
                                {
                                    // The error report carries the UPDATE text with its @p
                                    // placeholders, not the bound values, followed by the full
                                    // exception.
                                    email.EnviaErro("Cadastro de Produto - Editar()", " - " + UPDATE + " - " + ex.ToString());
                                    MessageBox.Show("Houve um erro ao ao salvar suas informações.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    AtualizarAoSair = false;
                                }
                            }
                        }
                    }
                }                    
            }

            // This final return covers the normal UPDATE path, handled errors, and a web call that
            // reported false.
            return AtualizarAoSair;
        }

        /// <summary>
        /// Starts a thread whose only job is to post an async action to the UI dispatcher at Send
        /// priority, so the counter work itself runs on the UI thread. The method returns at once
        /// without waiting, which means Editar can return before the counter has moved. id_grupo is
        /// read when the action runs, not when IncSerialCode is called.
        /// </summary>
        private void IncSerialCode(bool codigoSerial)
        {
            new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    // Without a sequential code, the group serial advances by IncSequanecia. With
                    // one, nextval consumes one value of public.sequenc_cod_prod.
                    if (!codigoSerial)
                        await updateTb.UpdadeSerialGrupo(id_grupo, IncSequanecia, SharedVariables.apps.StrConn);
                    else
                        await Update.ExcSql(SharedVariables.apps.StrConn, "SELECT nextval('public.sequenc_cod_prod');");
                }));
            }).Start();
        }

        /// <summary>
        /// Builds a JSON array holding one object by string concatenation. Every value is written
        /// as a JSON string, including numbers, True and False, and the word null. Only some text
        /// fields pass through Aux.EscapaJson. On any exception it shows the error and returns an
        /// empty string, which Editar then sends to the web service unchanged.
        /// </summary>
        private string CriaStringJsonProduto(string id_prod)
        {
            string retorno = "";
            #region Buscando o Fornecedor Padrão                   

            // The default supplier is recomputed here with the same rule as the desktop path,
            // because the web path never runs that code.
            forn_padrao = 0;
            if (sProduto.ListProdForn != null)
            {
                if (sProduto.ListProdForn.Count > 0)
                {
                    foreach (var f in from classProdForncedor f in sProduto.ListProdForn where f.forne_padrao.Equals("T") select f)
                        forn_padrao = f.id_clifor;
                }
            }
            #endregion

            try
            {
                // The marker fields are copied with their quotes in most cases, so prod_origem may
                // appear as '3' inside the JSON string. Only cst_ipi, cst_icms and aliq_icms have
                // their single quotes removed. aux_tamanho gets its own quotes added, and cod_pai
                // and ax_padrao are written as plain numbers.
                retorno = "[{\"id_prod\":\"" +
                                id_prod +
                                "\",\"id_grupo\":\"" +
                            id_grupo.ToString() +
                            "\",\"tipo_produto\":\"" +
                            TipoProduto.ToString() +
                            "\",\"codigo\":\"" +
                            Aux.EscapaJson(edtCodigo.Text.Replace(" ", "").Trim()) +
                            "\",\"descricao\":\"" +
                            Aux.EscapaJson(edtDesc.Text.Replace(Environment.NewLine, "").Trim().ToUpper()) +
                            "\",\"desc_reduzida\":\"" +
                            Aux.EscapaJson(edtDescRed.Text.Replace(Environment.NewLine, "").Trim().ToUpper()) +
                            "\",\"situacao\":\"" +
                            Status.Text.Substring(0, 1) +
                            "\",\"id_marca\":\"" +
                            (id_marca == 0 ? "null" : id_marca.ToString()) +
                            "\",\"aux_cor\":\"" +
                            (edtCor.Text.Trim().Equals("") ? "null" : Aux.EscapaJson(edtCor.Text.Trim())) +
                            "\",\"aux_tamanho\":\"" +
                            (edtAuxTamanho.Text.Trim().Equals("") ? "null" : "'" + Aux.EscapaJson(edtAuxTamanho.Text.Trim()) + "'") +
                            "\",\"localizador\":\"" +
                            Aux.EscapaJson(edtPosicao.Text) +
                            "\",\"unid_compra\":\"" +
                            UnidadeCompra +
                            "\",\"unid_uso\":\"" +
                            UnidadeUso +
                            "\",\"id_conv\":\"" +
                            cbxConvEnt.SelectedIndex +
                            "\",\"val_conv\":\"" +
                            Aux.ReplaceVirgula(edtValConv.Text) +
                            "\",\"qtd_compras\":\"" +
                            Aux.ReplaceVirgula(edtEmCompra.Text) +
                            "\",\"gerar_etiqueta\":\"" +
                            ckEtiqueta.IsChecked.ToString() +
                            "\",\"controlar_estoque\":\"" +
                            ckContrEstoque.IsChecked.ToString() +
                            "\",\"contem_estrutura\":\"" +
                            ckEstrutura.IsChecked.ToString() +
                            "\",\"soma_estoque\":\"" +
                            ckSomarEstoque.IsChecked.ToString() +
                            "\",\"peso\":\"" +
                            Aux.ReplaceVirgula(edtPeso.Text) +
                            "\",\"peso_unidade\":\"" +
                            (cbxUniPeso.SelectedIndex == -1 ? "null" : cbxUniPeso.Text.Trim()) +
                            "\",\"altura\":\"" +
                            Aux.ReplaceVirgula(edtAltura.Text) +
                            "\",\"largura\":\"" +
                            Aux.ReplaceVirgula(edtLargura.Text) +
                            "\",\"comprimento\":\"" +
                            Aux.ReplaceVirgula(edtCompr.Text) +
                            "\",\"unid_dimensao\":\"" +
                            cbxUniMedida.Text.Trim() +
                            "\",\"forn_padrao\":\"" +
                            (forn_padrao == 0 ? "null" : forn_padrao.ToString()) +
                            "\",\"prod_origem\":\"" +
                            prod_origem +
                            "\",\"cod_ncm\":\"" +
                            edtNCMCod.Text +
                            "\",\"cod_cest\":\"" +
                            edtCestCod.Text +
                            "\",\"extipi\":\"" +
                            edtEXTIPI.Text +
                            "\",\"cst_ipi\":\"" +
                            cst_ipi.Replace("'", "") +
                            "\",\"enq_ipi\":\"" +
                            enq_ipi +
                            "\",\"cst_icms\":\"" +
                            cst_icms.Replace("'", "") +
                            "\",\"aliq_icms\":\"" +
                            aliq_icms.Replace("'", "") +
                            "\",\"aliq_icms_redu\":\"" +
                            aliq_icms_redu +
                            "\",\"cst_pis\":\"" +
                            cst_pis +
                            "\",\"cst_cofins\":\"" +
                            cst_cofins +
                            "\",\"ax_padrao\":\"" +
                            ax_padrao.ToString() +
                            "\",\"valor_venda\":\"" +
                            Aux.ReplaceVirgula(edtVlrVenda.Value.ToString()) +
                            "\",\"margem_venda\":\"" +
                            Aux.ReplaceVirgula(edtMarkap.Value.ToString()) +
                            "\",\"ind_escala\":\"" +
                            ind_escala +
                            "\",\"cnpj_fab\":\"" +
                            cnpj_fab +
                            "\",\"cod_pai\":\"" +
                            cod_pai.ToString() +
                            "\",\"permite_venda_pdv\":\"" +
                            ckPdv.IsChecked.ToString() +
                            "\",\"preferencial\":\"" +
                            ckPreferencial.IsChecked.ToString() +
                            "\",\"inf_adprod\":\"" +
                            Aux.EscapaJson(inf_adprod) +
                            "\",\"nfci\":\"" +
                            nfci +
                            "\",\"cfop_entrada\":\"" +
                            cfop_entrada +
                            "\",\"cfop_saida\":\"" +
                            cfop_saida +
                            "\",\"modbc\":\"" +
                            modbc +
                            "\",\"modbcst\":\"" +
                            modbcst +
                            "\",\"predbc\":\"" +
                            Aux.ReplaceVirgula(edtAliqReduBC.Text) +
                            "\",\"pcredsn\":\"" +
                            Aux.ReplaceVirgula(edtAliqCerdICMS.Text) +
                            "\",\"pmvast\":\"" +
                            Aux.ReplaceVirgula(edtMVA.Text) +
                            "\",\"picmsst\":\"" +
                            Aux.ReplaceVirgula(edtAliqICMSST.Text) +
                            "\",\"predbcst\":\"" +
                            Aux.ReplaceVirgula(edtAliqICMsReduST.Text) +
                            "\",\"icms_pfcpst\":\"" +
                            Aux.ReplaceVirgula(edtpFCPST.Text) +
                            "\",\"cod_barra_princ\":\"" +
                            cod_barra_princ +
                            "\",\"custo_com_imp\":\"" +
                            custo_com_imp +
                            "\",\"custo_sem_imp\":\"" +
                            custo_sem_imp +
                            "\",\"em_promocao\":\"" +
                            chkEmPromocao.IsChecked.ToString() +
                            "\",\"data_ini_promo\":\"" +
                            cbxDtInicial.SelectedDate.Value.ToShortDateString().Replace("/", ".") +
                            "\",\"data_fim_promo\":\"" +
                            cbxDatafinal.SelectedDate.Value.ToShortDateString().Replace("/", ".") +
                            "\",\"prc_desc_promo\":\"" +
                            Aux.ReplaceVirgula(edtMarDesc.Value.ToString()) +
                            "\",\"vlr_desc_promo\":\"" +
                            Aux.ReplaceVirgula(edtNovoVlrVenda.Value.ToString()) +
                            "\",\"id_tipo_servico\":\"" +
                            (id_serv.ToString().Equals("0") ? "null" : id_serv.ToString()) +
                            "\",\"estoq_min\":\"" +
                            (edtEstoqMinimo.Text.Equals("") ? "0" : Aux.ReplaceVirgula(edtEstoqMinimo.Text)) +
                            "\"}]";
            }
            catch (Exception ex)
            {
                // A failure here, such as an empty date picker making SelectedDate.Value throw,
                // shows the exception text and returns an empty string.
                MessageBox.Show(ex.ToString());
                return "";
            }

            // When no exception occurs, the returned JSON ends with the estoq_min entry, which is
            // 0 when the minimum stock box is blank.
            return retorno;
        }
    }    
}
