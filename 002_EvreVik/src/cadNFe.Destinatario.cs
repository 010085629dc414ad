/*
 * Adds the invoice header form's handlers for the totals panel, choosing the recipient, transport,
 * delivery and pickup addresses, the invoice key, and printing. rTotais reads the selected grid
 * header, asks sAuxNFe for the ST flag and totals, and writes them to the total boxes, zeroing tax
 * fields in the cases it matches. btnAtulizarCliente_Click copies the picked clifor into the
 * recipient fields and form state (id_destinatario, dest_*, id_dest, Sigla, SharedVariables.apps
 * CFOP flags), and these are read later in building the note. btnXML_Click fetches the next number
 * and series, builds the 44-character key with CalcChave, and saves it to nfe_cabecalho.
 */
using EvreVik.NFe;
using EvreVik.Relatorios;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Data;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvreVik {
    public partial class cadNFe : Window {
        /// <summary>
        /// Returns false without touching any box when no classNFeCabecalho is selected in GridNFe,
        /// and true otherwise, even when the totals list comes back empty. Each item in
        /// ListTotaisNFe overwrites the same text boxes, so with several rows only the last one
        /// stays on screen.
        /// </summary>
        private async Task<bool> rTotais() {
            object selecionado = GridNFe.SelectedItem;
            if (!(selecionado is classNFeCabecalho a)) return false;

            // The ST flag is looked up from the selected header's cfop_nf, not from edtCFOPCod. It
            // feeds the zeroing test below, so a CFOP with ST keeps its tax values.
            bool TemST = await sAuxNFe.CalcularST(StrConn, a.cfop_nf.ToString());

            // Fills sAuxNFe.ListTotaisNFe for the current id_nfe. The loop below reads that shared
            // list, so the await has to finish first.
            await sAuxNFe.TotaisNFe(StrConn, id_nfe, 0);
            foreach (classTotaisNFe item in sAuxNFe.ListTotaisNFe) {
                edtValTotProd.Text = string.Format(cultura, "{0:C2}", item.totalproduto);
                edtTDesconto.Value = item.vdesc;
                edtFrete.Text = string.Format(cultura, "{0:C2}", item.vfrete);
                edtSeguro.Text = string.Format(cultura, "{0:C2}", item.vseg);
                edtOutrasDesp.Text = string.Format(cultura, "{0:C2}", item.voutro);
                edtValTotNota.Text = string.Format(cultura, "{0:C2}", item.tot_vnf - item.tot_vipidevol); //COMO HOUVE ALGUNS ERROS DE PROGRAMAÇÃO NA ALTERAÇÃO DE ALGUN TOTAIS, ONDE VALORES IPI QUE DEVIAM GERAL UM CRÉDITO, ESTAVAM DESCONTANDO O VALOR DO TOTAL PRODUTO
                // Original value puts the discount back on top of tot_vnf. For example, tot_vnf
                // 90.00 with vdesc 10.00 shows 100.00.
                edtValorOrignal.Text = string.Format(cultura, "{0:C2}", item.tot_vnf + item.vdesc);
                // This box gets vbcst here, but the zeroing branch below may overwrite it with 0,
                // and the 5603/6603 branch sets it to vbcst again.
                edtICMS_ST.Text = string.Format(cultura, "{0:C2}", item.vbcst);
                edtPesoLiquido.Text = string.Format(cultura, "{0:N2}", item.peso_L);

                // Tax boxes are zeroed only when all of these hold: CRT is 1 or 4, the finalidade
                // index is not 1, 2 or 3, there is no ST, and the finalidade text before its first
                // '-' is neither "1.1" nor "1.2". In addition, the CFOP must not be 5949, the
                // nature of operation must not contain "DEVOLU", and, outside the inner
                // parentheses, the CFOP must not be 5916. Product, freight and note totals set
                // above are left as they are.
                if ((SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4) &&
                   (cbxTipoFinalidade.SelectedIndex != 1 &&
                    cbxTipoFinalidade.SelectedIndex != 2 &&
                    cbxTipoFinalidade.SelectedIndex != 3 &&
                    TemST == false &&
                    !cbxTipoFinalidade.Text.Split('-')[0].Trim().Equals("1.1") &&
                    !cbxTipoFinalidade.Text.Split('-')[0].Trim().Equals("1.2") &&
                    !edtCFOPCod.Text.Equals("5949") &&
                    !edtNatOper.Text.Contains("DEVOLU")) &&
                    !edtCFOPCod.Text.Equals("5916")) {
                    // These eleven boxes cover every tax total the form shows, except the three UF
                    // destination and sender values, which are set after the branch for every
                    // path.
                    edtBCICMS.Text = string.Format(cultura, "{0:C2}", 0);
                    edtValICMS.Text = string.Format(cultura, "{0:C2}", 0);
                    edtValICMS_ST.Text = string.Format(cultura, "{0:C2}", 0);
                    edtValorICMSDeson.Value = 0;
                    edtValIPI.Text = string.Format(cultura, "{0:C2}", 0);
                    edtValTotCOFINS.Text = string.Format(cultura, "{0:C2}", 0);
                    edtValTotPIS.Text = string.Format(cultura, "{0:C2}", 0);
                    edtValTotTributos.Text = string.Format(cultura, "{0:C2}", 0);
                    edtValTotII.Text = string.Format(cultura, "{0:C2}", 0);
                    edtICMS_ST.Text = string.Format(cultura, "{0:C2}", 0);
                    edtValIPIDevol.Text = string.Format(cultura, "{0:C2}", 0);
                } else {
                    // This case is reached only when the zeroing test failed: CRT 1 or 4,
                    // finalidade index 2, and CFOP 5603 or 6603. Here the note total becomes the
                    // ICMS ST value alone, and the product total is cleared.
                    if (((SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4) && cbxTipoFinalidade.SelectedIndex ==
                        2) && (edtCFOPCod.Text.Equals("5603") || edtCFOPCod.Text.Equals("6603"))) {
                        // The product total is zeroed here as well, unlike in the first branch,
                        // because in this case the note carries only the ST value.
                        edtValTotProd.Text = string.Format(cultura, "{0:C2}", 0);
                        edtBCICMS.Text = string.Format(cultura, "{0:C2}", 0);
                        edtValICMS.Text = string.Format(cultura, "{0:C2}", 0);
                        edtValICMS_ST.Text = string.Format(cultura, "{0:C2}", 0);
                        edtValorICMSDeson.Value = 0;
                        edtValIPI.Text = string.Format(cultura, "{0:C2}", 0);
                        edtValTotCOFINS.Text = string.Format(cultura, "{0:C2}", 0);
                        edtValTotPIS.Text = string.Format(cultura, "{0:C2}", 0);
                        edtValTotTributos.Text = string.Format(cultura, "{0:C2}", 0);
                        edtValTotII.Text = string.Format(cultura, "{0:C2}", 0);
                        edtValIPIDevol.Text = string.Format(cultura, "{0:C2}", 0);
                        // The note total is replaced by vicmsst. For example, vicmsst 12.50 shows
                        // 12.50 even when tot_vnf was 500.00.
                        edtValTotNota.Text = string.Format(cultura, "{0:C2}", item.vicmsst);
                        edtICMS_ST.Text = string.Format(cultura, "{0:C2}", item.vbcst);
                        // Writes back into the list item itself, so any later reader of
                        // sAuxNFe.ListTotaisNFe sees totalproduto 0 and tot_vnf equal to vicmsst.
                        item.totalproduto = 0;
                        item.tot_vnf = item.vicmsst;
                    } else {
                        // Default path: every tax box shows the stored totals. The one exception
                        // is IPI, which is zeroed for CFOP 5411/6411 unless CRT is 3.
                        edtBCICMS.Text = string.Format(cultura, "{0:C2}", item.icms_vbc);
                        edtValICMS.Text = string.Format(cultura, "{0:C2}", item.vicms);
                        edtValICMS_ST.Text = string.Format(cultura, "{0:C2}", item.vicmsst);
                        edtValorICMSDeson.Value = item.icms_vicmsdeson; //Item 99/100
                        if ((edtCFOPCod.Text.Equals("5411") || edtCFOPCod.Text.Equals("6411")) && SharedVariables.apps.CRT != 3) {
                            edtValIPI.Text = string.Format(cultura, "{0:C2}", 0);
                        } else {
                            edtValIPI.Text = string.Format(cultura, "{0:C2}", item.ipi_vipi); // Item 107 Versao 4.00
                        }


                        edtValTotCOFINS.Text = string.Format(cultura, "{0:C2}", item.cofins_vcofins);
                        edtValTotPIS.Text = string.Format(cultura, "{0:C2}", item.pis_vpis);
                        edtValTotTributos.Text = string.Format(cultura, "{0:C2}", item.vtottrib);
                        edtValTotII.Text = string.Format(cultura, "{0:C2}", item.vii);
                        edtValIPIDevol.Text = string.Format(cultura, "{0:C2}", item.tot_vipidevol);
                    }
                }
                // These three values are shown on every path, including the zeroing ones.
                edtvFCPUFDest.Text = string.Format(cultura, "{0:C2}", item.tot_vfcp_ufdest);
                edtICMS_UF_Dest.Text = string.Format(cultura, "{0:C2}", item.tot_vicms_ufdest);
                edtICMS_UF_Remet.Text = string.Format(cultura, "{0:C2}", item.tot_vicms_ufremet);
            }

            return true;

        }

        /// <summary>
        /// Stores the selected product id in SharedVariables.apps.id_prod_nfe before the CFOP
        /// check, so the id is updated even when the warning stops the dialog from opening.
        /// </summary>
        private async void DetalheProduto_Click(object sender, RoutedEventArgs e) {
            if (GridProduto.SelectedItem is classNFeProduto selecionado) SharedVariables.apps.id_prod_nfe = selecionado.id;
            // A blank CFOP, or one equal to "0", blocks the product detail dialog. The
            // double-click handler below applies the same rule.
            if (edtCFOPCod.Text.Trim().Equals("") || edtCFOPCod.Text.Trim().Equals("0")) {
                MessageBox.Show("O Campo CFOP é de preenchimento Obrigatório!", "SSL - Campo Obrigatório",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            await AbreDetalheProduto();
        }
        /// <summary>
        /// Same steps as DetalheProduto_Click, run when a product row is double-clicked.
        /// </summary>
        private async void GridProduto_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (GridProduto.SelectedItem is classNFeProduto selecionado) SharedVariables.apps.id_prod_nfe = selecionado.id;
            if (edtCFOPCod.Text.Trim().Equals("") || edtCFOPCod.Text.Trim().Equals("0")) {
                MessageBox.Show("O Campo CFOP é de preenchimento Obrigatório!", "SSL - Campo Obrigatório",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            await AbreDetalheProduto();
        }

        /// <summary>
        /// Lets the user pick a client or supplier in BuscaClifor, then copies it into the
        /// recipient fields. It also sets the representative, phone, presence and final-consumer
        /// indicators, CFOP, e-mails and transport. What gets refreshed depends on InsertOuEdite
        /// ("I" or "E").
        /// </summary>
        private async void btnAtulizarCliente_Click(object sender, RoutedEventArgs e) {
            // Does nothing while the form is not in an editable state.
            if (!Habilit) return;
            string TipoCad = "C";
            classNFeCabecalho cab = GridNFe.SelectedItem as classNFeCabecalho;
            // In edit mode the search opens on the header's own cadastro type; otherwise it opens
            // on "C".
            if (InsertOuEdite.Equals("E"))
                {
                    if (cab != null)
                        TipoCad = cab.tipo_cadastro;
                }

            BuscaClifor Cad_Clifor = new BuscaClifor {
                Owner = this.Owner
            };
            Cad_Clifor.ParametroInicial(TipoCad, "NFe", false);
            if (Cad_Clifor.ShowDialog() == true) {
                if (app.Clifor == null) return;
                foreach (classListClifor c in app.Clifor) {
                    if (c == null) break;
                    // A client with a linked representative triggers a question. Answering No
                    // keeps the current representative fields unchanged.
                    if (c.id_representante > 0) {
                        MessageBoxResult result = MessageBox.Show("Deseja incluir nesta venda o representante deste Cliente?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        switch (result) {
                            case MessageBoxResult.Yes:
                                // Fills s_Repre.ListRepresentanteDoCliente. Each returned row
                                // overwrites the same fields, so the last row wins.
                                await s_Repre.RepresentanteDoCliente(SharedVariables.apps.StrConn, c.id_clifor.ToString(), c.id_representante.ToString());
                                foreach (classRepresentanteDoCliente rep in s_Repre.ListRepresentanteDoCliente) {
                                    id_representante = c.id_representante;
                                    edtRepresentante.Text = rep.razaosocial;
                                    edtComissao.Text = rep.comissao.ToString();
                                    // The "EA" tag and the new tooltip texts switch the
                                    // representative image into its remove state.
                                    imgAddExcluirRep.Tag = "EA";
                                    txtTipTitulo.Text = "Excluir Reperesentante";
                                    txtTipMsg.Text = "Excluir o Representante desta venda.";
                                }
                                break;
                            default:
                                break;
                        }
                    } else {
                        // A client without a representative clears any representative left over
                        // from an earlier choice, including the cached list.
                        id_representante = 0;
                        edtRepresentante.Text = "";
                        edtComissao.Text = "";
                        if (s_Repre.ListRepresentanteDoCliente != null) s_Repre.ListRepresentanteDoCliente.Clear();
                    }

                    if (InsertOuEdite.Equals("I") || InsertOuEdite.Equals("E")) {
                        edtCliente.Text = c.razaosocial;
                        txtAjuda.Text = c.razaosocial;
                        // Any tipojuridico other than "J" is treated as an individual (pessoa
                        // física).
                        SharedVariables.apps.PessoaFisica = c.tipojuridico.Equals("J") ? false : true;
                        SharedVariables.apps.Cliente_CRT = c.crt;
                        edtCPFCNPJ.Text = c.cnpj_cpf;
                        edtCidade.Text = c.cidade;
                        edtUF_dest.Text = c.uf;

                        // Sigla is read by the CFOP block below to choose between the same-state
                        // and other-state flags.
                        Sigla = c.uf;

                        percDesconto = c.tabela_desconto;

                        id_destinatario = c.id_clifor;
                        dest_razao_social = c.razaosocial;
                        dest_nome_fantasia = c.nomefantasia;            // [opcional]
                        dest_ie = c.inscricao_ci;                       // [opcional]
                        dest_im = c.inscricao_municipal;                // [opcional]
                        dest_logradouro = c.logradouro;
                        dest_numero = c.numero;
                        dest_complemento = c.complemento;               // [opcional]
                        dest_bairro = c.bairro;
                        dest_cep = c.cep;
                        dest_uf = c.uf;
                        dest_ibge = c.codcidade;
                        dest_cidade = c.cidade;
                        dest_cpais = (int)sql_Insert.classCodPaisBacen.Pais.Brasil; // [opcional] // codigo do Pais = Brasil
                        dest_xpais = "BRASIL";                          // [opcional] // Nome do Pais = Brasil
                        ind_ie_dest = c.ind_ie_dest;
                        id_conta_contabil = c.cont_contab;

                        // The first flag that is set wins, in the order C, F, R, T. If none is
                        // set, tipo_cadastro keeps its previous value.
                        if (c.cad_cliente) tipo_cadastro = "C";
                        else if (c.cad_fornecedor) tipo_cadastro = "F";
                        else if (c.cad_representante) tipo_cadastro = "R";
                        else if (c.cad_transportador) tipo_cadastro = "T";
                        // An empty MeuEstado leaves id_dest at 2.
                        id_dest = 2;            // Outro estado
                        if (!string.IsNullOrEmpty(SharedVariables.apps.MeuEstado)) {
                            if (SharedVariables.apps.MeuEstado.Equals(dest_uf)) {
                                id_dest = 1;
                            }
                        }

                        // Loads phones for this clifor into s_Fone.ListFone.
                        await s_Fone.ListaFone(StrConn, c.id_clifor, -1);
                        if (s_Fone.ListFone != null) {
                            foreach (global::ViewModel.classFone f in s_Fone.ListFone) {

                                // Every branch in this loop breaks on the first phone, so the box
                                // always gets the first listed phone, whatever its sector. The
                                // sector checks do not change the result.
                                if (f.desc_setor.Equals("COMPRAS")) {
                                    edtDestFone.Text = f.ddd + Aux.SemFormatacao(f.numerofone);
                                    break;
                                }
                                if (f.desc_setor.Equals("ADMINISTRATIVO")) {
                                    edtDestFone.Text = f.ddd + Aux.SemFormatacao(f.numerofone);
                                    break;
                                }

                                edtDestFone.Text = f.ddd + Aux.SemFormatacao(f.numerofone);
                                break;
                            }
                        }

                        // Presence is set from the clifor only when the combo is still unset.
                        // Codes 0–5 map to the same index, code 9 maps to index 6, and anything
                        // else leaves it at -1.
                        if (cbxIndPresenca.SelectedIndex == -1) {
                            switch (c.ind_pres) {
                                case 0:
                                    cbxIndPresenca.SelectedIndex = 0;
                                    break;
                                case 1:
                                    cbxIndPresenca.SelectedIndex = 1;
                                    break;
                                case 2:
                                    cbxIndPresenca.SelectedIndex = 2;
                                    break;
                                case 3:
                                    cbxIndPresenca.SelectedIndex = 3;
                                    break;
                                case 4:
                                    cbxIndPresenca.SelectedIndex = 4;
                                    break;
                                case 5:
                                    cbxIndPresenca.SelectedIndex = 5;
                                    break;
                                case 9:
                                    cbxIndPresenca.SelectedIndex = 6;
                                    break;
                                default:
                                    cbxIndPresenca.SelectedIndex = -1;
                                    break;
                            }
                        }
                        //------------SETANDO Ind_Final
                        if (cbxIndFinal.SelectedIndex == -1) {
                            switch (c.indfinal) {
                                case 0:
                                    cbxIndFinal.SelectedIndex = 0;
                                    break;
                                case 1:
                                    cbxIndFinal.SelectedIndex = 1;
                                    break;
                                default:
                                    cbxIndFinal.SelectedIndex = -1;
                                    break;
                            }
                        }




                        try {
                            string sCFOP_entr_saida = "S";
                            // The entry/exit flag comes from the visible text of the note type
                            // combo, so only the exact text "0 - Entrada" gives "E".
                            if (cbxTipoNf.Text.Equals("0 - Entrada")) {
                                sCFOP_entr_saida = "E";
                            }
                            SharedVariables.apps.CFOP_ent_saida = sCFOP_entr_saida;
                            string sCFOP_fora_estado = "F";
                            // "D" is used when the recipient's state matches MeuEstado or is
                            // empty; otherwise "F". For example, MeuEstado "SP" with Sigla "RJ"
                            // gives "F".
                            if (Sigla.Equals(SharedVariables.apps.MeuEstado) || string.IsNullOrEmpty(Sigla)) {
                                sCFOP_fora_estado = "D";
                            }
                            SharedVariables.apps.CFOP_fora_estado = sCFOP_fora_estado;

                            // Presence index 1 forces the same-state flag, whatever the
                            // recipient's state.
                            if (cbxIndPresenca.SelectedIndex == 1) {
                                SharedVariables.apps.CFOP_fora_estado = "D";
                            }
                            // Non-matching rows clear the CFOP boxes and a match stops the loop,
                            // so the boxes end filled only when c.cfop (if positive) is in
                            // s_cfop.ListCFOP. A null row stops the search.
                            foreach (classCFOP i in s_cfop.ListCFOP) {
                                if (i == null) break;
                                if (i.codigo == c.cfop && i.codigo > 0) {
                                    txtcfop.Text = i.descricao;
                                    edtCFOPCod.Text = i.codigo.ToString();
                                    break;
                                } else {
                                    txtcfop.Text = "";
                                    edtCFOPCod.Text = "";
                                }
                            }
                        } catch (Exception) {
                            // Any exception in this block leaves the CFOP boxes empty instead of
                            // ending the handler.
                            txtcfop.Text = "";
                            edtCFOPCod.Text = "";
                        }

                    }
                    // In insert mode the e-mail, freight type and transporter always come from the
                    // chosen clifor.
                    if (InsertOuEdite.Equals("I")) {
                        // The list is rebuilt from scratch. Addresses flagged email_nfe are
                        // prepended with ';', and one already present as a substring is skipped.
                        // For example, adding b@x to a@x gives "b@x;a@x".
                        if (await s_Email.ListaEmail(StrConn, c.id_clifor) != null) {
                            edtEmailDest.Text = "";
                            foreach (global::ViewModel.classEmail f in s_Email.ListEmail) {
                                if (f.email_nfe == true) {
                                    if (!edtEmailDest.Text.Trim().Equals("")) {
                                        if (!edtEmailDest.Text.Contains(f.email)) {
                                            edtEmailDest.Text = f.email + ";" + edtEmailDest.Text.Trim();
                                        }
                                    } else {
                                        edtEmailDest.Text = f.email;
                                    }
                                }
                            }
                        }

                        //------------SETANDO Tipo Frete Padrão
                        switch (c.default_pagtofrete) {
                            // Client default freight codes 0–4 map to the same index, code 9 maps
                            // to index 5, and other codes clear the combo.
                            case 0:
                                cbxTipFrete.SelectedIndex = 0;
                                break;
                            case 1:
                                cbxTipFrete.SelectedIndex = 1;
                                break;
                            case 2:
                                cbxTipFrete.SelectedIndex = 2;
                                break;
                            case 3:
                                cbxTipFrete.SelectedIndex = 3;
                                break;
                            case 4:
                                cbxTipFrete.SelectedIndex = 4;
                                break;
                            case 9:
                                cbxTipFrete.SelectedIndex = 5;
                                break;
                            default:
                                cbxTipFrete.SelectedIndex = -1;
                                break;
                        }
                        // When freight index 5 is selected, no transporter is filled in. Otherwise
                        // the client's default transporter is searched in the cached
                        // s_Transp.ListClifor.
                        if (!(cbxTipFrete.SelectedIndex == 5)) {
                            foreach (classListClifor t in s_Transp.ListClifor) {
                                // Each non-matching row clears the selection, and a match stops
                                // the loop. So the combo ends set only when transportadorpadrao is
                                // found; otherwise it is left at -1 with id_Trans_Padrao 0.
                                if (c.transportadorpadrao == t.id_clifor && !InsertOuEdite.Equals("")) {

                                    cbxTrans.SelectedItem = t;
                                    id_Trans_Padrao = t.id_clifor;

                                    edtCPFCNPJ_TR.Text = t.cnpj_cpf;
                                    edtCidade_TR.Text = t.cidade;
                                    edtUF_TR.Text = t.uf;
                                    // Plate, plate UF and RNTRC come from the client record, while
                                    // the CNPJ, address and IE come from the transporter.
                                    edtPlaca.Text = c.placa_transp;
                                    cbxUF.Text = c.placauf_transp;
                                    edtRNTRC.Text = c.transp_rntc;
                                    TR_InsEstadual = t.inscricao_ci;
                                    edtTransIE.Text = t.inscricao_ci;
                                    edtxEnder.Text = t.logradouro;

                                    break;
                                } else {
                                    cbxTrans.SelectedIndex = -1;
                                    id_Trans_Padrao = 0;
                                }
                            }
                        } else {
                            cbxTrans.SelectedIndex = -1;
                            id_Trans_Padrao = 0;
                        }
                    } else if (InsertOuEdite.Equals("E")) {
                        // In edit mode, e-mail, freight and final-consumer are refreshed only when
                        // the chosen clifor differs from the recipient already stored on the
                        // header.
                        if (cab != null) {
                            if (!(cab.id_dest == c.id_clifor)) {
                                if (await s_Email.ListaEmail(StrConn, c.id_clifor) != null) {
                                    edtEmailDest.Text = "";
                                    foreach (global::ViewModel.classEmail f in s_Email.ListEmail) {
                                        if (f.email_nfe == true) {
                                            if (!edtEmailDest.Text.Trim().Equals("")) {
                                                if (!edtEmailDest.Text.Contains(f.email)) {
                                                    edtEmailDest.Text = f.email + ";" + edtEmailDest.Text.Trim();
                                                }
                                            } else {
                                                edtEmailDest.Text = f.email;
                                            }
                                        }
                                    }
                                }

                                //------------SETANDO Tipo Frete Padrão
                                switch (cab.transp_modfrete) {
                                    // Here the freight type comes from the header's stored
                                    // transp_modfrete, not from the client's default, with the
                                    // same 0–4 and 9-to-5 mapping.
                                    case 0:
                                        cbxTipFrete.SelectedIndex = 0;
                                        break;
                                    case 1:
                                        cbxTipFrete.SelectedIndex = 1;
                                        break;
                                    case 2:
                                        cbxTipFrete.SelectedIndex = 2;
                                        break;
                                    case 3:
                                        cbxTipFrete.SelectedIndex = 3;
                                        break;
                                    case 4:
                                        cbxTipFrete.SelectedIndex = 4;
                                        break;
                                    case 9:
                                        cbxTipFrete.SelectedIndex = 5;
                                        break;
                                    default:
                                        cbxTipFrete.SelectedIndex = -1;
                                        break;
                                }
                                //------------SETANDO Ind_Final
                                switch (cab.ind_final) {
                                    // Final-consumer here is taken from the header and overrides
                                    // whatever the earlier block set from the client.
                                    case 0:
                                        cbxIndFinal.SelectedIndex = 0;
                                        break;
                                    case 1:
                                        cbxIndFinal.SelectedIndex = 1;
                                        break;
                                    default:
                                        cbxIndFinal.SelectedIndex = -1;
                                        break;
                                }
                            }
                        }

                        // In edit mode the transporter is looked up again for every selection,
                        // with no check on freight index 5, using the same match-or-clear loop.
                        foreach (classListClifor t in s_Transp.ListClifor) {
                            if (c.transportadorpadrao == t.id_clifor && !InsertOuEdite.Equals("")) {

                                cbxTrans.SelectedItem = t;
                                id_Trans_Padrao = t.id_clifor;

                                edtCPFCNPJ_TR.Text = t.cnpj_cpf;
                                edtCidade_TR.Text = t.cidade;
                                edtUF_TR.Text = t.uf;
                                edtPlaca.Text = c.placa_transp;
                                cbxUF.Text = c.placauf_transp;
                                edtRNTRC.Text = c.transp_rntc;
                                TR_InsEstadual = t.inscricao_ci;
                                edtTransIE.Text = t.inscricao_ci;
                                edtxEnder.Text = t.logradouro;

                                break;
                            } else {
                                cbxTrans.SelectedIndex = -1;
                                id_Trans_Padrao = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the transporter list from the database and keeps the current selection when
        /// there is one. WPF matches the old item against the new source by equality, so an item
        /// not found there leaves nothing selected.
        /// </summary>
        private async void btnAtTrans_Click(object sender, RoutedEventArgs e) {
            if (cbxTrans.SelectedItem is classListClifor item) {
                cbxTrans.ItemsSource = await s_Transp.ListaClifor(StrConn, "T", "SEM_BUSCA", "");
                cbxTrans.SelectedItem = item;
            } else {
                cbxTrans.ItemsSource = await s_Transp.ListaClifor(StrConn, "T", "SEM_BUSCA", "");
                cbxTrans.SelectedIndex = -1;
            }
        }
        private void btnRetirada_Click(object sender, RoutedEventArgs e) {
            // While the image tag is "D" the pickup address dialog does not open.
            if (imgRetirada.Tag.Equals("D")) return;

            var a = new nfe_end_entrega_retirada {
                Owner = Owner
            };
            a.TipoEndereco("R", id_nfe);
            if (a.ShowDialog() == true) {
            }
        }
        private void btnLocalEntrega_Click(object sender, RoutedEventArgs e) {
            if (imgEntrega.Tag.Equals("D")) return;

            var a = new nfe_end_entrega_retirada {
                Owner = Owner
            };
            a.TipoEndereco("E", id_nfe);
            if (a.ShowDialog() == true) {
            }
        }

        /// <summary>
        /// Builds an 8-digit random string from a cryptographic generator, one byte per digit.
        /// </summary>
        private string cNF() {
            string num_a_converter = string.Empty;
            using (var oRand = System.Security.Cryptography.RandomNumberGenerator.Create()) {
                byte[] sorteio = new byte[1];
                for (int i = 0; i < 8; i++) {
                    // Bytes of 250 or more are drawn again, so the 250 accepted values split
                    // evenly over the ten digits (25 each) and the modulo has no bias.
                    do {
                        oRand.GetBytes(sorteio);
                    } while (sorteio[0] >= 250);
                    // Turns the byte into an ASCII digit. For example, byte 137 gives 137 % 10 =
                    // 7, and 48 + 7 is '7'.
                    num_a_converter += (Convert.ToChar(48 + sorteio[0] % 10)).ToString();
                }
            }
            return num_a_converter;
        }
        /// <summary>
        /// Builds the access key from the form's series and number, the selected header's emission
        /// date and the class fields cuf, emi_cnpj and cnf. Returns "" when no header is selected,
        /// when the result is not 44 characters long, or after an exception.
        /// </summary>
        private string CalcChave() {
            string chave = "";
            try {
                CriaXML cri_Xml = new CriaXML();
                string mes = "";
                // Series and number are taken from the text boxes, so btnXML_Click writes the
                // fresh sequence into them before calling this.
                string zero_serie = edtNSerie.Text;
                string zero_Nnf = edtNNFiscal.Text;

                if (!(GridNFe.SelectedItem is classNFeCabecalho c)) return "";

                // Left-pads with zeros to 3 and 9 digits. For example, series "1" becomes "001"
                // and number "1234" becomes "000001234". Longer values are kept as they are.
                for (int i = 0; zero_serie.Length < 3; i++) {
                    zero_serie = "0" + zero_serie;
                }
                for (int i = 0; zero_Nnf.Length < 9; i++) {
                    zero_Nnf = "0" + zero_Nnf;
                }
                // The month is always two digits. For example, March gives "03".
                if (c.data_emissao.Month.ToString().Length < 2) {
                    mes = "0" + c.data_emissao.Month.ToString();
                } else {
                    mes = c.data_emissao.Month.ToString();
                }

                // Order: cuf, two-digit year, month, emi_cnpj, "55", series, number, "1", cnf. For
                // example, a date in 2024 contributes "24".
                chave = cuf.ToString() + c.data_emissao.Year.ToString().Substring(2, 2) + mes +
                        emi_cnpj + "55" + zero_serie + zero_Nnf + 1.ToString() + cnf;

                // CalculoOnze returns the final key; only a 44-character result is accepted.
                chave = cri_Xml.CalculoOnze(chave);
                if (chave.Length == 44) {
                    return chave;
                }
            } catch (Exception e) {
                // Errors are shown to the user and also sent by email with the partial key.
                MessageBox.Show(e.ToString());
                email.EnviaErro("Erro no calculo 11 Chave = " + chave, e.ToString());
            }
            return "";
        }
        /// <summary>
        /// After validation it takes the next number and series for model "55", shows them, builds
        /// the key and stores number, series, key and last key character on the header row.
        /// </summary>
        private async void btnXML_Click(object sender, RoutedEventArgs e) {
            if (await ValidaInformacoes()) {
                string Chave = "";
                string UPDATE = "";
                UInt32 nfe_num_seq = 0;
                int serie = 0;
                // Each row returned overwrites nfe_num_seq and serie, so the last row wins. With
                // no rows, both stay 0 and are still shown.
                await s_NumerosNFE.SelectNumSeqNFe(StrConn, "55");
                foreach (classNumNFe i in s_NumerosNFE.ListNumerosSeqNFe) {
                    nfe_num_seq = i.nfe_num_seq;
                    serie = i.serie;
                }
                edtNNFiscal.Text = nfe_num_seq.ToString();
                edtNSerie.Text = serie.ToString();

                Chave = CalcChave();
                edtChave.Text = Chave;

                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn)) {
                    Conex1.Open();
                    // The update runs only with a non-empty key and a saved note (id_nfe other
                    // than 0). Otherwise the new number and series remain only on screen.
                    if (!Chave.Equals("") && id_nfe != 0) {
                        UPDATE = @" update nfe_cabecalho set num_nfe=@num_nfe, serie =@serie, chave_nfe = @chave_nfe, c_dv = @c_dv where id =@id";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1)) {
                            // All values are sent as text with type Unknown, leaving PostgreSQL to
                            // convert them to the column types.
                            pgCom.Parameters.Add(new NpgsqlParameter("num_nfe", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = edtNNFiscal.Text });
                            pgCom.Parameters.Add(new NpgsqlParameter("serie", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = edtNSerie.Text });
                            pgCom.Parameters.Add(new NpgsqlParameter("chave_nfe", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = Chave });
                            // The last key character (index 43) is saved as c_dv. This is only
                            // reached with a 44-character key, so the index is in range.
                            pgCom.Parameters.Add(new NpgsqlParameter("c_dv", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = Chave.Substring(43, 1) });
                            pgCom.Parameters.Add(new NpgsqlParameter("id", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = id_nfe.ToString() });
                            try {
                                pgCom.ExecuteNonQuery();
                                // The database is already updated at this point. Without a
                                // selected grid row, the in-memory header just keeps its old
                                // number, series and key.
                                if (!(GridNFe.SelectedItem is classNFeCabecalho cab)) return;
                                cab.num_nfe = nfe_num_seq;
                                cab.serie = serie;
                                cab.chave_nfe = Chave;
                            } catch (Exception ex) {
                                // A failed update is logged to the console, sent by email and
                                // shown to the user; the on-screen number and key stay as set.
                                Console.WriteLine(ex.ToString());
                                email.EnviaErro("NFE - btnXML_Click()", ex.ToString());
                                MessageBox.Show(ex.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the DANFE view only when at least one printer is installed. The note id is passed
        /// through SharedVariables.apps.id_nfe, which the view reads.
        /// </summary>
        private void btnImprimir_Click(object sender, RoutedEventArgs e) {
            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters == null || System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count == 0) {
                MessageBox.Show("Você não tem nenhum drive de impressora instalada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            } else {
                SharedVariables.apps.id_nfe = id_nfe;
                DanfeView Danfe = new DanfeView {
                    Owner = this.Owner
                };
                if (Danfe.ShowDialog() == true) {
                }
            }
        }

        /// <summary>
        /// Prints the correction letter for the header selected in GridNFe, not for id_nfe, and
        /// does nothing when no row is selected.
        /// </summary>
        private void mnImpCartaCorrecao_Click(object sender, RoutedEventArgs e) {
            if (!(GridNFe.SelectedItem is classNFeCabecalho cab)) return;
            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters == null || System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count == 0) {
                MessageBox.Show("Você não tem nenhum drive de impressora instalada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            } else {
                // The selected header's id is passed through the shared id_nfe before the event
                // report opens in "CARTA" mode.
                SharedVariables.apps.id_nfe = cab.id;
                rlMainDanfeEventosNFe Danfe = new rlMainDanfeEventosNFe("CARTA") {
                    Owner = this.Owner
                };
                if (Danfe.ShowDialog() == true) {
                }
            }
        }
    }
}
