/*
 * Reacts to choices on an invoice-style editing window. Picking a cbxCliente entry copies that
 * record into the visible recipient fields and the dest_* fields, sets the CFOP direction flags in
 * SharedVariables.apps, and fills in phone, email, freight and carrier defaults. The mode string
 * InsertOuEdite decides which defaults apply. Double-clicking an error entry takes the user to the
 * place where it can be fixed, and the observation handlers keep ListaObservacao in step with an
 * editor box. String values in the Tag properties of imgOk, imgAddInfo and imgExInfo serve as
 * state flags that the observation handlers share.
 */
using EvreVik.Email;
using Newtonsoft.Json;
using Selects;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EvreVik.ViewModel;

namespace EvreVik.NFSe
{
    /// <summary>
    /// Interaction logic for CadNFSe.xaml
    /// </summary>
    public partial class CadNFSe : Window
    {
        #region === EVENTOS CFOP
       
        /// <summary>
        /// The handler is async void, so the UI thread stays free while the phone and email lookups
        /// are awaited. Defaults are applied only when InsertOuEdite is "I" or "E"; in any other
        /// mode the loop body leaves everything unchanged.
        /// </summary>
        private async void cbxCliente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object r;

            // Read before any await. It is used only in edit mode, to compare the client stored on
            // the selected row with the newly chosen one.
            classListNFSCab cab = GridNFe.SelectedItem as classListNFSCab;
            
            // The single selection is wrapped in a list so the typed foreach below casts it to
            // classListClifor.
            List<object> Lista1 = new List<object>();
            Lista1.Add(cbxCliente.SelectedItem);
            // Clearing the selection blanks only these three visible fields. The dest_* fields,
            // id_dest and tipo_cadastro keep their earlier values.
            if (cbxCliente.SelectedItem == null)
            {
                edtCPFCNPJ.Text = "";
                edtCidade.Text = "";
                edtUF_dest.Text = "";
                return;
            }
            foreach (ViewModel.classListClifor c in Lista1)
            {
                if (c == null)
                {
                    break;
                }
                if (InsertOuEdite.Equals("I") || InsertOuEdite.Equals("E"))
                {
                    // Any tipojuridico other than "J" is treated as PessoaFisica = true.
                    SharedVariables.apps.PessoaFisica = c.tipojuridico.Equals("J") ? false : true;
                    edtCPFCNPJ.Text = c.cnpj_cpf;
                    edtCidade.Text = c.cidade;
                    edtUF_dest.Text = c.uf;
                    Sigla = c.uf;
                    percDesconto = c.tabela_desconto;
                    dest_id = c.id_clifor;
                    dest_xnome = c.razaosocial;
                    dest_xlgr = c.logradouro;
                    dest_nro = c.numero;
                    dest_xcpl = c.complemento;
                    dest_xbairro = c.bairro;
                    dest_cep = c.cep;
                    dest_uf = c.uf;
                    dest_cmun = c.codcidade;
                    dest_xmun = c.cidade;
                    dest_cpais = 1058;
                    dest_xpais = "BRASIL";
                    ind_ie_dest = c.ind_ie_dest;
                    id_conta_contabil = c.cont_contab;
                    // Flags are checked in the order C, F, R, T. If none is set, tipo_cadastro
                    // keeps whatever value it had before.
                    if (c.cad_cliente) tipo_cadastro = "C";
                    else if (c.cad_fornecedor) tipo_cadastro = "F";
                    else if (c.cad_representante) tipo_cadastro = "R";
                    else if (c.cad_transportador) tipo_cadastro = "T";
               

                    // Defaults to 2 and becomes 1 only when MeuEstado is non-empty and equals
                    // dest_uf. For example, MeuEstado "SP" with dest_uf "SP" gives 1, while "RJ"
                    // or an empty MeuEstado gives 2.
                    id_dest = 2;
                    if (!String.IsNullOrEmpty(SharedVariables.apps.MeuEstado))
                    {
                        if (SharedVariables.apps.MeuEstado.Equals(dest_uf))
                        {
                            id_dest = 1;
                        }
                    }

                    // ListaFone fills s_Fone.ListFone, and only its first entry is used. The area
                    // code is prefixed and dots and hyphens are stripped, so ddd "11" with
                    // "3456-7890" gives "1134567890". An empty list leaves dest_fone unchanged.
                    r = await s_Fone.ListaFone(StrConn, c.id_clifor, -1);
                    if (s_Fone.ListFone != null)
                    {
                        foreach (global::ViewModel.classFone f in s_Fone.ListFone)
                        {
                            dest_fone = f.ddd + f.numerofone.Replace(".", "").Replace("-", "");
                            break;
                        }
                    }

                    try
                    {
                        string entSaida = "S";
                        // Direction is "E" only when the combo text is exactly "0 - Entrada"; any
                        // other text gives "S".
                        if (cbxTipoNf.Text.Equals("0 - Entrada"))
                        {
                            entSaida = "E";
                        }
                        SharedVariables.apps.CFOP_ent_saida = entSaida;

                        string ForaEstado = "F";
                        // "D" when the client's UF matches MeuEstado or is empty, otherwise "F".
                        // For example, Sigla "MG" with MeuEstado "MG" gives "D". Any exception in
                        // this block is caught and ignored, so the flags can be left partly
                        // updated.
                        if (Sigla.Equals(SharedVariables.apps.MeuEstado) || String.IsNullOrEmpty(Sigla))
                        {
                            ForaEstado = "D";
                        }
                        SharedVariables.apps.CFOP_fora_estado = ForaEstado;
                    }
                    catch (Exception ex) { }
                }

                if (InsertOuEdite.Equals("I"))
                {
                    // ListaEmail is awaited twice, first as a null test and then to fill
                    // s_Email.ListEmail. The first address with email_nfe set goes to
                    // edtEmailDest; if none has it, the box keeps its previous text.
                    if (await s_Email.ListaEmail(StrConn, c.id_clifor) != null)
                    {
                        r = await s_Email.ListaEmail(StrConn, c.id_clifor);
                        foreach (global::ViewModel.classEmail f in s_Email.ListEmail)
                        {
                            if (f.email_nfe)
                            {
                                edtEmailDest.Text = f.email;
                                break;
                            }
                        }
                    }
                    #region FRETE
                    // Maps the client's default freight code to a combo index: 0 to 0, 1 to 1, and
                    // 9 or any other value to 2.
                    switch (c.default_pagtofrete)
                    {
                        case 0:
                            cbxTipFrete.SelectedIndex = 0;
                            break;
                        case 1:
                            cbxTipFrete.SelectedIndex = 1;
                            break;
                        case 9:
                            cbxTipFrete.SelectedIndex = 2;
                            break;
                        default:
                            cbxTipFrete.SelectedIndex = 2;
                            break;
                    }
                    // The carrier is looked up only for indexes 0 and 1; index 2 clears the
                    // carrier selection and transp_id.
                    if (cbxTipFrete.SelectedIndex < 2)
                    {
                        // Each entry that does not match clears the selection and transp_id, and
                        // the loop breaks on a match. The net result is that the matching carrier
                        // is filled in, no match leaves the carrier cleared, and an empty list
                        // changes nothing. Plate, plate UF and RNTRC come from the client record
                        // c; the other fields come from the carrier c1.
                        foreach (ViewModel.classListClifor c1 in s_Transp.ListClifor)
                        {
                            if (c.transportadorpadrao == c1.id_clifor && !InsertOuEdite.Equals(""))
                            {
                                cbxTrans.SelectedItem = c1;
                                transp_id = c1.id_clifor;
                                edtCPFCNPJ_TR.Text = c1.cnpj_cpf;
                                edtCidade_TR.Text = c1.cidade;
                                edtUF_TR.Text = c1.uf;
                                edtPlaca.Text = c.placa_transp;
                                cbxUF.Text = c.placauf_transp;
                                edtRNTRC.Text = c.transp_rntc;
                                trans_xinsc_est = c1.inscricao_ci;

                                edtTransIE.Text = c1.inscricao_ci;
                                edtxEnder.Text = c1.logradouro;

                                break;
                            }
                            else
                            {
                                cbxTrans.SelectedIndex = -1;
                                transp_id = 0;
                            }
                        }
                    }
                    else
                    {
                        cbxTrans.SelectedIndex = -1;
                        transp_id = 0;
                    }
                    #endregion
                }
                else if (InsertOuEdite.Equals("E"))
                {
                    // In edit mode, email and freight type are re-defaulted only when the chosen
                    // client differs from cab.dest_id, so reselecting the same client keeps the
                    // stored values. Here the freight index comes from the row's trans_vtipofrete,
                    // and any value other than 0 or 1 clears the combo.
                    if (cab != null)
                    {
                        if (cab.dest_id != c.id_clifor)
                        {
                            if (await s_Email.ListaEmail(StrConn, c.id_clifor) != null)
                            {
                                r = await s_Email.ListaEmail(StrConn, c.id_clifor);
                                foreach (global::ViewModel.classEmail f in s_Email.ListEmail)
                                {
                                    if (f.email_nfe)
                                    {
                                        edtEmailDest.Text = f.email;
                                        break;
                                    }
                                }
                            }
                            #region FRETE
                            switch (cab.trans_vtipofrete)
                            {
                                case 0:
                                    cbxTipFrete.SelectedIndex = 0;
                                    break;
                                case 1:
                                    cbxTipFrete.SelectedIndex = 1;
                                    break;
                                default:
                                    cbxTipFrete.SelectedIndex = -1;
                                    break;
                            }
                        }
                    }
                    // Unlike insert mode, this carrier lookup runs whatever freight type is
                    // selected.
                    foreach (ViewModel.classListClifor c1 in s_Transp.ListClifor)
                    {
                        if (c.transportadorpadrao == c1.id_clifor && !InsertOuEdite.Equals(""))
                        {
                            cbxTrans.SelectedItem = c1;
                            transp_id = c1.id_clifor;
                            edtCPFCNPJ_TR.Text = c1.cnpj_cpf;
                            edtCidade_TR.Text = c1.cidade;
                            edtUF_TR.Text = c1.uf;
                            edtPlaca.Text = c.placa_transp;
                            cbxUF.Text = c.placauf_transp;
                            edtRNTRC.Text = c.transp_rntc;
                            trans_xinsc_est = c1.inscricao_ci;

                            edtTransIE.Text = c1.inscricao_ci;
                            edtxEnder.Text = c1.logradouro;

                            break;
                        }
                        else
                        {
                            cbxTrans.SelectedIndex = -1;
                            transp_id = 0;
                        }
                    }
                    #endregion
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows the detail dialog modally. Only a true result reloads the service grid for id_nfse
        /// and reselects the row whose id equals id_nfServico; a cancelled dialog leaves the grid
        /// as it was.
        /// </summary>
        void AbriDetalhe(ProdServicos DetalheProduto)
        {
                       
            if (DetalheProduto.ShowDialog() == true)
            {
                #region Atualiza Lista de Produto
                GridServicos.ItemsSource = s_NFSeServico.ListaNFSeServ(SharedVariables.apps.StrConn, id_nfse, 0);
                foreach (classListServicos c in GridServicos.ItemsSource)
                {
                    if (c.id == id_nfServico)
                    {
                        GridServicos.SelectedItem = c;
                        GridServicos.ScrollIntoView(c);
                        GridServicos.Focus();
                        break;
                    }
                }
                // If no row is selected in GridNFe and s_clifor.ListClifor has entries, the first
                // row is selected.
                if (GridNFe.SelectedItem == null)
                {
                    if (s_clifor.ListClifor.Count > 0)
                    {
                        GridNFe.SelectedIndex = 0;
                    }
                }
                #endregion
            }
            else
            {
            }
        }
        /// <summary>
        /// The clicked button's DataContext is the error row itself. Items.Refresh rebuilds the
        /// list view so the removal becomes visible.
        /// </summary>
        private void btnExcluirErro_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            classListaErroNFe Dif_Erro = (classListaErroNFe)btn.DataContext;
            ListaErros.Remove(Dif_Erro);
            myErros.Items.Refresh();
        }
        /// <summary>
        /// Each selected error entry is routed by its tag to the part of the form that fixes it.
        /// Unknown tags are ignored.
        /// </summary>
        private void myErros_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            foreach (classListaErroNFe c in myErros.SelectedItems)
            {
                if (c.tag.Equals("trans_vtipofrete"))
                {
                    // Switches to edit mode and enables the controls, then opens the freight
                    // dropdown on tab 1. The cancel tooltip and imgCancelar's "CA" tag are set so
                    // the user can back out.
                    InsertOuEdite = "E";
                    Habilit = true;
                    Habilitado(true);
                    TabControlPoduto.SelectedIndex = 1;
                    cbxTipFrete.IsDropDownOpen = true;

                    TipTilCancelar.Text = "Cancelar Ação\r\n";
                    TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                    imgCancelar.Tag = "CA";

                }
                else if (c.tag.Equals("vunit"))
                {
                    // The ids are stored in shared state before the dialog is created and shown
                    // through AbriDetalhe, which reloads the services on confirmation.
                    SharedVariables.apps.id_nfse = id_nfse;
                    SharedVariables.apps.id_nfServico = c.id_prod;
                    ProdServicos _ProdServicos = new ProdServicos(emi_crt) { Owner = this.Owner };
                    _ProdServicos.edtValorUnit.Focus();
                    this.AbriDetalhe(_ProdServicos);
                }
                else if (c.tag.Equals("LocalTributação"))
                {
                    // Does nothing for this entry; the loop goes on to the next one.
                    continue;
                }
                else if (c.tag.Equals("add_servico"))
                {
                    InsertServicoNFSe();
                }
                else if (c.tag.Equals("cobranca"))
                {
                    TITULO();
                }
                else if (c.tag.Equals("SerieNaoAutorizada"))
                {
                    classListNFSCab _cab = GridNFe.SelectedItem as classListNFSCab;
                    // With no selected row, return ends the whole loop, so any remaining selected
                    // entries are not processed.
                    if (_cab == null) return;
                    // Resets the row to status "D" with number 0 and an empty refnf. These changes
                    // are made on the bound object only.
                    _cab.status = "D";
                    _cab.nnfs_e = 0;
                    _cab.refnf = "";
                }
                else if (c.tag.Equals("LocalObra"))
                {
                    // Opens tab index 4.
                    TabControlPoduto.SelectedIndex = 4;
                }
            }
        }
        #region === OBSERVACAO
        private void btnAddInfo_Click(object sender, RoutedEventArgs e)
        {
            SalvaObservacoes();
        }
        /// <summary>
        /// Works only when imgOk.Tag is "A". When imgAddInfo.Tag is "OK" (an existing entry was
        /// loaded), changed text removes the old entry and appends the new one at the end; an
        /// emptied text still replaces it, with an empty string. Otherwise non-empty text is
        /// appended as a new entry. Afterwards the tags return to "AA" and "ED" and the editor is
        /// cleared.
        /// </summary>
        void SalvaObservacoes()
        {
            if (!imgOk.Tag.Equals("A")) return;
            
            try
            {
                if (imgAddInfo.Tag.Equals("OK"))
                {
                    if (myListInfoAdd.SelectedValue != null)
                    {
                        if (!edtInfoComple.Text.Trim().Equals(myListInfoAdd.SelectedValue.ToString()))
                        {
                            ListaObservacao.Remove(myListInfoAdd.SelectedValue.ToString());
                            ListaObservacao.Add(edtInfoComple.Text.Trim());
                        }
                    }
                }
                else
                {
                    if (!edtInfoComple.Text.Trim().Equals(""))
                    {
                        ListaObservacao.Add(edtInfoComple.Text.Trim());
                    }
                }
                imgAddInfo.Tag = "AA";
                imgExInfo.Tag = "ED";
                // Deselecting raises SelectionChanged with a null SelectedValue, which that
                // handler ignores.
                myListInfoAdd.SelectedIndex = -1;
                edtInfoComple.Text = "";
                myListInfoAdd.Items.Refresh();
            }
            catch (Exception ex)
            {
                // The failure is reported through email.EnviaErro and also shown to the user.
                email.EnviaErro("SalvaObservacoes()",ex.ToString());
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Deletion needs a selected entry and an imgExInfo.Tag other than "ED". The "EA" value is
        /// set only when an entry is picked while imgOk.Tag is "A".
        /// </summary>
        private void btnExcluirInfo_Click(object sender, RoutedEventArgs e)
        {
            if (myListInfoAdd.SelectedIndex == -1) return;
            if (imgExInfo.Tag.Equals("ED")) return;
            ListaObservacao.Remove(myListInfoAdd.SelectedValue.ToString());
            myListInfoAdd.Items.Refresh();
            myListInfoAdd.SelectedIndex = -1;
            edtInfoComple.Text = "";
            imgExInfo.Tag = "ED";
        }
        /// <summary>
        /// Loads the picked entry into the editor and marks imgAddInfo as "OK", so the next save
        /// replaces that entry. When imgOk.Tag is not "A", the tag becomes "AD" instead and
        /// deletion stays disabled.
        /// </summary>
        private void myListInfoAdd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early for a null control or a cleared selection, for example after
            // SelectedIndex = -1 in SalvaObservacoes.
            if (myListInfoAdd == null) return;
            if (myListInfoAdd.SelectedValue == null) return;
            edtInfoComple.Text = myListInfoAdd.SelectedValue.ToString();
            imgAddInfo.Tag = "OK";
            if (imgOk.Tag.Equals("A"))
            {
                imgExInfo.Tag = "EA";
            }
            else
            {
                imgAddInfo.Tag = "AD";
            }   
        }
        #endregion
    }
}
