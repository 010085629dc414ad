/*
 * Loads the service invoice selected in GridNFe into the window's fields and member state, checks
 * the form before services are added, and inserts a customer's predefined services with their
 * retention amounts. Restaurar copies recipient, carrier, totals and notes from the selected
 * classListNFSCab, then reloads phones, emails, service lines, receivable titles and work-site
 * data, and finally applies user permissions. btnBuscaProd_Click runs Verificacoes, saves a new
 * header first when id_nfse is zero, then either bulk-inserts the customer's services or goes to
 * InsertServicoNFSe. FinalizaInsertEdit leaves edit mode, reselects the saved row and calls
 * Restaurar, so the button tags are recomputed from the stored record.
 */
using EvreVik.Enumeradores;
using EvreVik.NFe;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Npgsql;
using SharedVariables;
using System;
using System.Data.Common;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ViewModel;

namespace EvreVik.NFSe
{
    public partial class CadNFSe : Window
    {
        /// <summary>
        /// Sets colour and read-only state of the carrier fields from SimNao and, separately, of
        /// the volume and weight fields from habilitaQtd. Each control gets Util.TrocaCor with a
        /// flag and IsReadOnly with its negation, so appearance and editability stay in step.
        /// </summary>
        private void HabiltCamposTransport(bool SimNao, bool habilitaQtd)
        {
            Util.TrocaCor(cbxTrans, SimNao);
            Util.TrocaCor(edtCPFCNPJ_TR, SimNao);
            Util.TrocaCor(edtTransIE, SimNao);
            Util.TrocaCor(edtCidade_TR, SimNao);
            Util.TrocaCor(edtUF_TR, SimNao);
            Util.TrocaCor(edtxEnder, SimNao);

            // Volume and weight follow their own flag. For example, (false, true) locks the
            // carrier data but leaves these three fields editable.
            Util.TrocaCor(edtQtdVolume, habilitaQtd);
            Util.TrocaCor(edtPesoBruto, habilitaQtd);
            Util.TrocaCor(edtPesoLiquido, habilitaQtd);
            edtQtdVolume.IsReadOnly = !habilitaQtd;
            edtPesoBruto.IsReadOnly = !habilitaQtd;
            edtPesoLiquido.IsReadOnly = !habilitaQtd;

            Util.TrocaCor(edtPlaca, SimNao);
            Util.TrocaCor(cbxUF, SimNao);
            Util.TrocaCor(edtRNTRC, SimNao);

            cbxTrans.IsReadOnly = !SimNao;
            edtCPFCNPJ_TR.IsReadOnly = !SimNao;
            edtCidade_TR.IsReadOnly = !SimNao;
            edtUF_TR.IsReadOnly = !SimNao;
            edtxEnder.IsReadOnly = !SimNao;
            edtTransIE.IsReadOnly = !SimNao;
            edtPlaca.IsReadOnly = !SimNao;
            cbxUF.IsReadOnly = !SimNao;
            edtRNTRC.IsReadOnly = !SimNao;
        }

        /// <summary>
        /// Always returns true, so the result carries no validation outcome. If ListClifor is null,
        /// nothing is loaded, but the title grid is still refreshed and permissions are still
        /// applied.
        /// </summary>
        private async Task<bool> Restaurar()
        {
            int id_clifor = 0;
            gridMenu.Visibility = Visibility.Collapsed;
            // The whole load depends on the customer list, because the customer and carrier combos
            // are matched against s_clifor.ListClifor and s_Transp.ListClifor.
            if (s_clifor.ListClifor != null)
            {
                // With no selection and customers loaded, the first invoice row is selected so the
                // form shows a record. The count checked is the customer list's, not the grid's.
                if (GridNFe.SelectedItem == null && s_clifor.ListClifor.Count > 0)
                {
                    GridNFe.SelectedIndex = 0;
                }
                classListNFSCab c = GridNFe.SelectedItem as classListNFSCab;
                if (c != null)
                {
                    // Document length decides the person type. A value longer than 14 characters
                    // (for example 18) sets PessoaFisica false. A value of 14 or fewer, or an
                    // empty one, sets it true.
                    if (!string.IsNullOrEmpty(c.dest_cnpj)) SharedVariables.apps.PessoaFisica = c.dest_cnpj.Length > 14 ? false : true; else SharedVariables.apps.PessoaFisica = true;

                    // id_nfse and apps.id_nfe are kept equal, so the later service and title
                    // queries and the shared state use the same invoice id.
                    id_nfse = c.id;
                    apps.id_nfe = id_nfse;
                    cnfs_e = c.cnfs_e;
                    edtNNFiscal.Text = c.nnfs_e.ToString();
                    edtNSerie.Text = c.serie.ToString();
                    edtChave.Text = c.refnf.ToString();
                    cbxDtEmisao.Text = c.demi.ToString();
                    cbxDataSaida.Text = c.hemi.ToString();
                    // Only the time of day from hemi is kept: today's date plus hemi. A stored
                    // 14:30 shows as today at 14:30 in the time picker.
                    DateTime dt = DateTime.Now;
                    dt = dt.Date + c.hemi;
                    cbxHora.Value = dt;
                    txtAjuda.Text = c.dest_xnome;
                    edtEmailDest.Text = c.dest_xemail;
                    edtCliente.Text = c.dest_xnome;
                    edtCPFCNPJ.Text = c.dest_cnpj;
                    edtCidade.Text = c.dest_xmun;

                    edtUF_dest.Text = c.dest_uf;
                    dest_id = c.dest_id;
                    dest_xnome = c.dest_xnome;
                    dest_ie = c.dest_ie;
                    dest_im = c.dest_im;
                    dest_xlgr = c.dest_xlgr;
                    dest_nro = c.dest_nro;
                    dest_xcpl = c.dest_xcpl;
                    dest_xbairro = c.dest_xbairro;
                    dest_cmun = c.dest_cmun;
                    dest_xmun = c.dest_xmun;
                    dest_cep = c.dest_cep;
                    dest_uf = c.dest_uf;
                    // Country code and name are fixed here rather than read from the record.
                    dest_cpais = 1058;
                    dest_xpais = "BRASIL";
                    tipo_cadastro = c.tipo_cadastro;

                    Sigla = c.dest_uf;
                    // id_dest starts at 2 and the letter at "F". A recipient state equal to
                    // apps.MeuEstado, or no state at all, switches them to 1 and "D". For example,
                    // MeuEstado "SP" with dest_uf "RJ" keeps 2 and "F". The letter is published in
                    // apps.CFOP_fora_estado.
                    id_dest = 2;
                    string ForaEstado = "F";
                    if (SharedVariables.apps.MeuEstado.Equals(dest_uf) || string.IsNullOrEmpty(dest_uf))
                    {
                        id_dest = 1;
                        ForaEstado = "D";
                    }
                    SharedVariables.apps.CFOP_fora_estado = ForaEstado;
                    // Only the first phone returned is used. The area code is prefixed and dots
                    // and hyphens are stripped, so ddd "11" with "9.8765-4321" gives
                    // "11987654321". With an empty list, dest_fone keeps its previous value.
                    await s_Fone.ListaFone(SharedVariables.apps.StrConn, c.dest_id, -1);
                    if (s_Fone.ListFone != null)
                    {
                        foreach (classFone f in s_Fone.ListFone)
                        {
                            dest_fone = f.ddd + f.numerofone.Replace(".", "").Replace("-", "");
                            break;
                        }
                    }
                    // Replaces the email copied from the header with the first contact flagged
                    // email_nfe. If none is flagged, the header's email stays.
                    await s_Email.ListaEmail(SharedVariables.apps.StrConn, c.dest_id);
                    if (s_Email.ListEmail != null)
                    {
                        foreach (classEmail f in s_Email.ListEmail)
                        {
                            if (f.email_nfe)
                            {
                                edtEmailDest.Text = f.email;
                                break;
                            }
                        }
                    }
                    // The entry/exit flag defaults to "S" and becomes "E" only for the entry text.
                    // cbxTipoNf is set from c.tpnf only further down, so this reads whatever the
                    // combo held before this load.
                    try
                    {
                        SharedVariables.apps.CFOP_ent_saida = "S";
                        if (cbxTipoNf.Text.Equals("0 - Entrada"))
                        {
                            SharedVariables.apps.CFOP_ent_saida = "E";
                        }
                    }
                    catch { }
                    // Freight types 0 to 2 map directly to combo indexes, and any other value
                    // gives -1. Verificacoes later requires a carrier for any index below 2,
                    // including -1.
                    switch (c.trans_vtipofrete)
                    {
                        case 0:
                            cbxTipFrete.SelectedIndex = 0;
                            break;
                        case 1:
                            cbxTipFrete.SelectedIndex = 1;
                            break;
                        case 2:
                            cbxTipFrete.SelectedIndex = 2;
                            break;
                        default:
                            cbxTipFrete.SelectedIndex = -1;
                            break;
                    }
                    // Records still editable ("D" or "E") take carrier data from the carrier
                    // registry entry. Every other status takes it from the values stored on the
                    // header.
                    if (c.status.Equals("D") || c.status.Equals("E"))
                    {
                        foreach (var item in s_clifor.ListClifor)
                        {
                            // A null entry stops the scan, so customers after it are never
                            // matched.
                            if (item == null) break;
                            if (item.id_clifor == c.dest_id)
                            {
                                cbxCliente.SelectedItem = item;
                                id_clifor = item.id_clifor;
                                id_dest = 2;
                                // id_dest is recomputed here from the issuer's emi_uf and the
                                // customer's registered uf, replacing the value derived from
                                // MeuEstado above.
                                if (emi_uf.Equals(item.uf)) { id_dest = 1; }
                                // On a match, the carrier's registry document, city, state, IE and
                                // street fill the fields, while the plate still comes from the
                                // header.
                                foreach (classListClifor y in s_Transp.ListClifor)
                                {
                                    if (y.id_clifor == c.transp_id)
                                    {
                                        cbxTrans.SelectedItem = y;
                                        transp_id = y.id_clifor;
                                        edtCPFCNPJ_TR.Text = y.cnpj_cpf;
                                        edtCidade_TR.Text = y.cidade;
                                        edtUF_TR.Text = y.uf;
                                        edtPlaca.Text = c.trans_xplaca;
                                        trans_xinsc_est = y.inscricao_ci;
                                        edtTransIE.Text = y.inscricao_ci;
                                        edtxEnder.Text = y.logradouro;
                                        break;
                                    }
                                    // Each non-matching entry met before the match clears the
                                    // carrier selection and transp_id. If no entry matches, both
                                    // stay cleared.
                                    cbxTrans.SelectedIndex = -1;
                                    transp_id = 0;
                                }
                                // Stops after the first customer whose id equals dest_id.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The carrier fields are written from the header on each pass until the
                        // matching customer is reached. The carrier combo is matched by transp_id
                        // independently of which customer is being checked.
                        foreach (classListClifor citem in s_clifor.ListClifor)
                        {
                            if (citem == null) break;
                            if (citem.id_clifor == c.dest_id)
                            {
                                cbxCliente.SelectedItem = citem;
                            }
                            foreach (var item in s_Transp.ListClifor)
                            {
                                if (item.id_clifor == c.transp_id)
                                {
                                    cbxTrans.SelectedItem = item;
                                    break;
                                }
                            }
                            edtCPFCNPJ_TR.Text = c.trans_cnpj;
                            edtCidade_TR.Text = c.trans_xmun;
                            edtUF_TR.Text = c.trans_uf.Trim();
                            edtPlaca.Text = c.trans_xplaca;
                            trans_xinsc_est = c.trans_xinsc_est;
                            edtTransIE.Text = c.trans_xinsc_est;
                            edtxEnder.Text = c.trans_xend;
                            // The break comes after the carrier fields, so the pass that finds the
                            // matching customer still fills them.
                            if (citem.id_clifor == c.dest_id) break;
                        }
                    }
                    // Types 0 and 1 select the first two entries. Any other value leaves cbxTipoNf
                    // without a selection.
                    switch (c.tpnf)
                    {
                        case 0:
                            cbxTipoNf.SelectedIndex = 0;
                            break;
                        case 1:
                            cbxTipoNf.SelectedIndex = 1;
                            break;
                        default:
                            cbxTipoNf.SelectedIndex = -1;
                            break;
                    }
                    // These are the default states for an editable record. The status switch below
                    // overrides them for transmitted and cancelled notes, and PermissoesUsuarios
                    // may override them again at the end.
                    imgEditar.Tag = "A";
                    imgEmail.Tag = "D";
                    // imgEnv gets "D" while the form is in edit mode (Habilit) and "A" otherwise.
                    if (Habilit) imgEnv.Tag = "D";
                    else imgEnv.Tag = "A";
                    imgSituacao.Tag = c.status;
                    switch (c.status)
                    {
                        case "D":
                            edtSituacao.Text = "Em Digitação";
                            TipTilCancelar.Text = "Apagar um registro\r\n";
                            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                            imgCancelar.Tag = "EA";
                            break;
                        case "E":
                            // An "E" record without refnf gets cancel tag "EA", and one with refnf
                            // gets "ED". The tooltip texts are the same either way.
                            if (string.IsNullOrEmpty(c.refnf))
                            {
                                TipTilCancelar.Text = "Apagar um registro\r\n";
                                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                                imgCancelar.Tag = "EA";
                            }
                            else
                            {
                                TipTilCancelar.Text = "Apagar um registro\r\n";
                                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                                imgCancelar.Tag = "ED";
                            }
                            edtSituacao.Text = "Com Erro";
                            break;
                        // Transmitted and cancelled notes get the same tags: edit and send "D",
                        // email "A", cancel "CD".
                        case "T":
                            edtSituacao.Text = "Transmitida";
                            imgEditar.Tag = "D";
                            imgEmail.Tag = "A";
                            imgEnv.Tag = "D";
                            imgCancelar.Tag = "CD";
                            break;
                        case "C":
                            imgCancelar.Tag = "CD";
                            edtSituacao.Text = "Cancelada";
                            imgEditar.Tag = "D";
                            imgEmail.Tag = "A";
                            imgEnv.Tag = "D";
                            break;
                        // Any other status keeps the defaults set above and leaves edtSituacao
                        // unchanged.
                        default:
                            break;
                    }
                    edtValTotServ.Text = c.vserv.ToString();
                    edtvRedBcCivil.Text = c.vredbccivil.ToString();
                    edtTDesconto.Value = c.vdesc;
                    edtValTotNota.Text = c.vtnf.ToString();
                    edtValTotLiq.Text = c.vtliq.ToString();
                    // The net value shown subtracts the ISS substitution amount from the
                    // installments' net total. For example, vtliqfaturas 1000 and vstiss 20 give
                    // 980.
                    edtValLiq.Text = (c.vtliqfaturas - c.vstiss).ToString();
                    edtValTotTributos.Text = c.totalaproxtrib.ToString();
                    edtValRetIR.Text = c.vret_ir.ToString();
                    edtValTotPIS.Text = c.vret_pispasep.ToString();
                    edtValTotCOFINS.Text = c.vret_cofins.ToString();
                    edtValCSLL.Text = c.vret_csll.ToString();
                    edtVal_Inss.Text = c.vret_inss.ToString();
                    edtBCvISS.Text = c.vbciss.ToString();
                    edtISS.Text = c.viss.ToString();
                    edtBcISS_ST.Text = c.vbcstiss.ToString();
                    edt_vISS_ST.Text = c.vstiss.ToString();

                    // The title section's original value and discount mirror the invoice's service
                    // total and discount.
                    edtValorOrignal.Text = c.vserv.ToString();
                    edtDescTitulo.Text = c.vdesc.ToString();

                    // Notes are split on carriage returns and any line feed left in a piece is
                    // removed, so "a\r\nb" becomes "a" and "b". Verificacoes joins them back with
                    // Environment.NewLine. Split returns an array, so the list is cleared and
                    // rebuilt on every load.
                    string[] myArrayInfo = c.infadic.Split('\r');
                    edtInfoComple.Text = "";
                    if (myArrayInfo != null)
                    {
                        ListaObservacao.Clear();
                        foreach (string x in myArrayInfo) ListaObservacao.Add(x.Replace("\n", "").Replace("\r", ""));
                    }
                    myListInfoAdd.Items.Refresh();
                    // Service lines are read synchronously. When there are rows, the add button
                    // turns into an edit button. Otherwise the product search texts are cleared
                    // and the tag becomes "AD".
                    GridServicos.ItemsSource = s_NFSeServico.ListaNFSeServ(SharedVariables.apps.StrConn, id_nfse, 0);
                    if (GridServicos.ItemsSource != null && GridServicos.Items.Count > 0)
                    {
                        if (Habilit)
                        {
                            imgAddTitulo.Tag = "EA";
                            txtBtnAdd.Text = "Editar";
                        }
                        else
                        {
                            imgAddTitulo.Tag = "ED";
                            txtBtnAdd.Text = "Editar";
                        }
                    }
                    else
                    {
                        edtPesqProd.Text = "";
                        TextAjudaDesc.Text = "";
                        TextAjudaCod.Text = "";
                        imgAddTitulo.Tag = "AD";
                    }
                    // Loads receivable titles ("REC") for this invoice and recipient. Their count
                    // then sets imgAddTitulo and txtBtnAdd again, replacing what the service check
                    // just set.
                    GridTitulo.ItemsSource = await s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, id_nfse, 0, 0, 0, dest_id, "REC");
                    if (s_Duplicata.ListCadTitulo != null)
                    {
                        if (s_Duplicata.ListCadTitulo.Count > 0)
                        {
                            if (Habilit)
                            {
                                txtBtnAdd.Text = "Editar";
                                imgAddTitulo.Tag = "EA";
                            }
                            else
                            {
                                txtBtnAdd.Text = "Editar";
                                imgAddTitulo.Tag = "ED";
                            }
                        }
                        else
                        {
                            if (Habilit)
                            {
                                txtBtnAdd.Text = "Add..";
                                imgAddTitulo.Tag = "AA";
                            }
                            else
                            {
                                txtBtnAdd.Text = "Add..";
                                imgAddTitulo.Tag = "AD";
                            }
                            txtBtnAdd.Text = "Add..";
                            // A transmitted note with no titles gets "AA" even outside edit mode.
                            if (c.status.Equals("T"))
                            {
                                txtBtnAdd.Text = "Add..";
                                imgAddTitulo.Tag = "AA";
                            }
                        }
                    }
                    else
                    {
                        txtBtnAdd.Tag = "AE";
                    }
                    // With imgAddProd tagged "D", btnBuscaProd_Click returns at once until the tag
                    // is changed elsewhere.
                    imgAddProd.Tag = "D";
                    // BuscaDadosObra is async void and not awaited, so the work-site fields may be
                    // filled after Restaurar has returned.
                    BuscaDadosObra(c.id);
                }
            }
            // These steps run even when nothing was loaded, so permission restrictions are
            // reapplied after every restore and take precedence over the tags set above.
            GridTitulo.Items.Refresh();
            PermissoesUsuarios();
            return true;
        }
        /// <summary>
        /// Fills the work-site address from the rows found for the invoice. With several rows, the
        /// last row's values remain in the fields. With none, the address boxes are cleared.
        /// </summary>
        private async void BuscaDadosObra(int id_nfse)
        {
            await sDadosObra.BuscaDadosObra(SharedVariables.apps.StrConn, id_nfse);
            if (sDadosObra.ListDadosObra != null && sDadosObra.ListDadosObra.Count > 0)
            {
                foreach (var c in sDadosObra.ListDadosObra)
                {
                    edtRua.Text = c.xlog_obra;
                    edtComp.Text = c.xcompl_obra;
                    edtNumero.Text = c.vnumero_obra;
                    edtCep.Text = c.xcep_obra;
                    edtBairro.Text = c.xbairro_obra;
                    // The state is matched by abbreviation. A null entry ends the search and
                    // leaves the previous state selected.
                    foreach (classAuxEstado e in sEstados.ListAuxEstado)
                    {
                        if (e == null) break;
                        if (e.sigla.Equals(c.xuf_obra))
                        {
                            cbxEstado.SelectedItem = e;
                            break;
                        }
                    }
                    new System.Threading.Thread(() =>
                    {

                    }).Start();
                }
            }
            else
            {
                LimparDadosObra();
            }
        }
        /// <summary>
        /// Clears only the five address text boxes. cbxEstado keeps its selection.
        /// </summary>
        private void LimparDadosObra()
        {
            edtRua.Text = "";
            edtComp.Text = "";
            edtNumero.Text = "";
            edtCep.Text = "";
            edtBairro.Text = "";
        }
        /// <summary>
        /// Each permission entry for a known screen code whose permissao is anything other than
        /// true removes a capability. It may hide add, hide edit and block sending, hide the cancel
        /// menu, or set the delete tag to "ED". Other codes are ignored. Permissions only restrict
        /// here: nothing is made visible again.
        /// </summary>
        private void PermissoesUsuarios()
        {
            if (SharedList.appl.uPermissaoTelas != null)
            {
                foreach (PermissaoTelas item in SharedList.appl.uPermissaoTelas)
                {
                    if (item.cod_tela.Equals("NFSE_ADC"))
                    {
                        if (item.permissao != true) btnAdd.Visibility = Visibility.Collapsed;
                    }
                    if (item.cod_tela.Equals("NFSE_EDIT"))
                    {
                        if (item.permissao != true)
                        {
                            btnEditar.Visibility = Visibility.Collapsed;
                            imgEnv.Tag = "D";
                        }
                    }
                    if (item.cod_tela.Equals("NFSE_CANCEL"))
                    {
                        if (item.permissao != true) mnCancelNF4_0.Visibility = Visibility.Collapsed;
                    }
                    if (item.cod_tela.Equals("NFSE_EXCLUIR"))
                    {
                        if (item.permissao != true)
                        {
                            imgCancelar.Tag = "ED";
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the checks in order and stops at the first failure with a message, returning false.
        /// Some checks also open the type dropdown, switch to the relevant tab or open the phone
        /// form. Observacoes is rebuilt before any check. BuscaMeuCadastro runs only once all
        /// earlier checks pass.
        /// </summary>
        private async Task<bool> Verificacoes()
        {
            Observacoes = "";
            // Each note gets a trailing newline, so notes "a" and "b" give "a\r\nb\r\n" on
            // Windows.
            foreach (string s in ListaObservacao)
            {
                Observacoes = Observacoes + s + Environment.NewLine;
            }
            if (cbxCliente.SelectedIndex < 0)
            {
                MessageBox.Show("O Campo Cliente é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // When the recipient's IE indicator is -1 or 0, a BuscaCRT result of 0 for dest_id
            // blocks issuing. Other indicator values skip this lookup.
            if (ind_ie_dest == -1 || ind_ie_dest == 0)
            {
                if(await s_AuxNFe.BuscaCRT(SharedVariables.apps.StrConn , dest_id) == 0)
                {
                    MessageBox.Show("Cliente sem códido de situação tributária!\r\n\r\nO Campo \"Contribuinte do ICMS\"em Dados Complementar no cadastro do Cliente é de preenchimento Obrigatório!\r\n", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            if (cbxTipoNf.Text.Equals(""))
            {
                MessageBox.Show("O Campo Tipo NFe é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxTipoNf.IsDropDownOpen = true;
                return false;
            }
            if (string.IsNullOrEmpty(emi_fone))
            {
                MessageBox.Show("É necessário que seu cadastro tenha telefone para que seja possível a emissão de nota fiscal!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // A missing recipient phone opens the phone form, with apps.id_clifor set to dest_id
            // beforehand. Closing it without confirming fails validation. Otherwise the first
            // phone listed for dest_id becomes dest_fone and the checks continue.
            if (string.IsNullOrEmpty(dest_fone))
            {
                MessageBox.Show("É necessário que o cliente tenha telefone cadastrado para que seja possível a emissão de nota fiscal!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                apps.id_clifor = dest_id;
                var CadFone = new cad_Fone()
                {
                    Owner = Owner,
                };
                if (CadFone.ShowDialog() != true) return false;
                await s_Fone.ListaFone(StrConn, dest_id, -1);
                foreach (classFone f in s_Fone.ListFone)
                {
                    dest_fone = f.ddd + f.numerofone.Replace(".", "").Replace("-", "");
                    break;
                }
            }

            // Freight indexes below 2, including -1 for no selection, require a carrier document
            // in trans_cnpj. Index 2 skips this check.
            if (cbxTipFrete.SelectedIndex < 2)
            {
                if (string.IsNullOrEmpty(trans_cnpj))
                {
                    MessageBox.Show("É necessário selecionar uma transportadora!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabControlPoduto.SelectedIndex = 1;
                    return false;
                }
            }

            BuscaMeuCadastro();
            // Because of Trim, an email made only of spaces counts as empty.
            if (string.IsNullOrEmpty(edtEmailDest.Text.Trim()))
            {
                MessageBox.Show("É necessário um endereço de email para o envio da NFe!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TabControlPoduto.SelectedIndex = 3;
                return false;
            }
            return true;
        }
        private void cbxEmisao_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        private void cbxTipoFinalidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnCFOP_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing outside edit mode or while imgAddProd is tagged "D". An unsaved header
        /// (id_nfse zero) is saved first, and a failed Gravar ends the click. The selected grid row
        /// then decides whose predefined services are looked up.
        /// </summary>
        private async void btnBuscaProd_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit || imgAddProd.Tag.Equals("D")) return;
            if (!await Verificacoes()) return;
            if (id_nfse == 0)
            {
                if (!Gravar()) { return; }
                // FinalizaInsertEdit is async void and not awaited. btnEditar's click is raised
                // right after it starts.
                FinalizaInsertEdit();

                btnEditar.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            if (GridNFe.SelectedItem is classListNFSCab p)
            {
                await s_ServClifor.ListaServicosCliente(SharedVariables.apps.StrConn, p.dest_id);
                // The customer's services are bulk-inserted only when the customer has predefined
                // services and ListNFSeServ is empty. Otherwise InsertServicoNFSe is used.
                if (s_ServClifor.ListServicosCliente.Count > 0 && s_NFSeServico.ListNFSeServ.Count == 0)
                    InsertProdutoCliente();
                else
                    InsertServicoNFSe();
            }
            
        }
        /// <summary>
        /// Inserts one nfs_servicos row per predefined customer service, each on its own
        /// connection. It then reloads the service grid, selects the last inserted line,
        /// recalculates totals and asks the user to review. A failed insert is shown and the loop
        /// moves on to the next service.
        /// </summary>
        private async void InsertProdutoCliente()
        {
            decimal pretinss = 0;
            decimal pret_ir = 0;
            decimal pretcofins = 0;
            decimal pretcsll = 0;
            decimal pretpispasep = 0;
            decimal pretiss = 0;
            // Retention rates come from the central tax list. A tax type that is not listed keeps
            // rate 0, and if a type appears twice, the later row wins.
            await s_CentralImposto.ListaCentralImposto(SharedVariables.apps.StrConn, 0);
            foreach (classCentralImposto x in s_CentralImposto.ListCentralImposto)
            {
                switch (x.tipo)
                {
                    case "ISS": pretiss = x.pecentual;
                        break;
                    case "INSS": pretinss = x.pecentual;
                        break;
                    case "IR": pret_ir = x.pecentual;
                        break;
                    case "PISPASEP": pretpispasep = x.pecentual;
                        break;
                    case "CSLL": pretcsll = x.pecentual;
                        break;
                    case "COFINS": pretcofins = x.pecentual;
                        break;
                }
            }
            
            foreach(classServicosCliente c in s_ServClifor.ListServicosCliente)
            {
                string INSERT = "insert into nfs_servicos (id_nfs, id_servico, cserv, clcserv, xserv, utrib, vunit, vserv, vdesc, vbciss, piss, viss, vbcinss, pretinss, vretinss, vbcret_ir, pret_ir, vret_ir, vbccofins, pretcofins, vretcofins, vbccsll, pretcsll, vretcsll, vbcpispasep, pretpispasep, vretpispasep, totalaproxtribserv, localtributacao) values (@id_nfs, @id_servico, @cserv, @clcserv, @xserv, @utrib, @vunit, @vserv, @vdesc, @vbciss, @piss, @viss, @vbcinss, @pretinss, @vretinss, @vbcret_ir, @pret_ir, @vret_ir, @vbccofins, @pretcofins, @vretcofins, @vbccsll, @pretcsll, @vretcsll, @vbcpispasep, @pretpispasep, @vretpispasep, @totalaproxtribserv, @localtributacao);";
                try
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                    {
                        Conex1.Open();
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            // The discount is a percentage of the unit value. A value of 200 with
                            // discount 10 gives ValorDesconto 20 and ValorServico 180. Each
                            // retention is then a percentage of 180, so an ISS rate of 5 gives 9.
                            decimal ValorDesconto = (c.valor_servico * c.valor_desconto) / 100;
                            decimal ValorServico = c.valor_servico - ValorDesconto;

                            decimal ValorISS = (ValorServico * pretiss) / 100;
                            decimal ValorINSS = (ValorServico * pretinss) / 100;
                            decimal ValorIR = (ValorServico * pret_ir) / 100;
                            decimal ValCofins = (ValorServico * pretcofins) / 100;
                            decimal ValCSLL = (ValorServico * pretcsll) / 100;
                            decimal ValPISPASEP = (ValorServico * pretpispasep) / 100;

                            pgCom.Parameters.AddWithValue("id_nfs", id_nfse);
                            pgCom.Parameters.AddWithValue("id_servico", c.id);
                            pgCom.Parameters.AddWithValue("cserv", c.cod_servico);
                            pgCom.Parameters.AddWithValue("clcserv", c.lei);
                            pgCom.Parameters.AddWithValue("xserv", c.descricao);
                            pgCom.Parameters.AddWithValue("utrib", c.unidade);
                            pgCom.Parameters.AddWithValue("vunit", c.valor_servico);
                            pgCom.Parameters.AddWithValue("vserv", ValorServico);
                            pgCom.Parameters.AddWithValue("vdesc", ValorDesconto);
                            // Only issuers in the normal regime store bases, rates and retained
                            // amounts. For any other regime all eighteen of these columns are
                            // zero.
                            if (emi_crt == (int)ClassEnum.CRT.Regime_Normal)
                            {
                                pgCom.Parameters.AddWithValue("vbciss", ValorServico);
                                pgCom.Parameters.AddWithValue("piss", pretiss);
                                pgCom.Parameters.AddWithValue("viss", ValorISS);

                                pgCom.Parameters.AddWithValue("vbcinss", ValorServico);
                                pgCom.Parameters.AddWithValue("pretinss", pretinss);
                                pgCom.Parameters.AddWithValue("vretinss", ValorINSS);

                                pgCom.Parameters.AddWithValue("vbcret_ir", ValorServico);
                                pgCom.Parameters.AddWithValue("pret_ir", pret_ir);
                                pgCom.Parameters.AddWithValue("vret_ir", ValorIR);

                                pgCom.Parameters.AddWithValue("vbccofins", ValorServico);
                                pgCom.Parameters.AddWithValue("pretcofins", pretcofins);
                                pgCom.Parameters.AddWithValue("vretcofins", ValCofins);

                                pgCom.Parameters.AddWithValue("vbccsll", ValorServico);
                                pgCom.Parameters.AddWithValue("pretcsll", pretcsll);
                                pgCom.Parameters.AddWithValue("vretcsll", ValCSLL);

                                pgCom.Parameters.AddWithValue("vbcpispasep", ValorServico);
                                pgCom.Parameters.AddWithValue("pretpispasep", pretpispasep);
                                pgCom.Parameters.AddWithValue("vretpispasep", ValPISPASEP);
                            }
                            else
                            {
                                pgCom.Parameters.AddWithValue("vbciss", 0);
                                pgCom.Parameters.AddWithValue("piss", 0);
                                pgCom.Parameters.AddWithValue("viss", 0);

                                pgCom.Parameters.AddWithValue("vbcinss", 0);
                                pgCom.Parameters.AddWithValue("pretinss", 0);
                                pgCom.Parameters.AddWithValue("vretinss", 0);

                                pgCom.Parameters.AddWithValue("vbcret_ir", 0);
                                pgCom.Parameters.AddWithValue("pret_ir", 0);
                                pgCom.Parameters.AddWithValue("vret_ir", 0);

                                pgCom.Parameters.AddWithValue("vbccofins", 0);
                                pgCom.Parameters.AddWithValue("pretcofins", 0);
                                pgCom.Parameters.AddWithValue("vretcofins", 0);

                                pgCom.Parameters.AddWithValue("vbccsll", 0);
                                pgCom.Parameters.AddWithValue("pretcsll", 0);
                                pgCom.Parameters.AddWithValue("vretcsll", 0);

                                pgCom.Parameters.AddWithValue("vbcpispasep", 0);
                                pgCom.Parameters.AddWithValue("pretpispasep", 0);
                                pgCom.Parameters.AddWithValue("vretpispasep", 0);
                            }
                            // The approximate tax total is the sum of the six computed amounts in
                            // every regime. A non-normal issuer therefore still records it, for
                            // example 9 plus the other five amounts for a base of 180.
                            pgCom.Parameters.AddWithValue("totalaproxtribserv", ValorISS + ValorINSS + ValorIR + ValCofins + ValCSLL + ValPISPASEP);
                            // The issuer's municipality code is stored as the place of taxation.
                            pgCom.Parameters.AddWithValue("localtributacao", emi_cmun);
                            try
                            {
                                pgCom.ExecuteNonQuery();
                                // After each insert, the highest service id is read back into
                                // id_nfServico and apps.id_nfServico. After the loop, the last
                                // value read decides which row is selected.
                                id_nfServico = s_NFSeServico.SelectMaxID(SharedVariables.apps.StrConn);
                                SharedVariables.apps.id_nfServico = id_nfServico;
                            }
                            catch (Exception ex)
                            {
                                // A failure of the insert itself is reported through
                                // email.EnviaErro and shown. Connection errors reach only the
                                // outer message box.
                                email.EnviaErro($"NFSe - GravarServico()", ex.ToString());
                                MessageBox.Show(ex.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                
            }
            GridServicos.ItemsSource = s_NFSeServico.ListaNFSeServ(StrConn, id_nfse, 0);
            // Selects the service line whose id matches the last id read back. If none matches,
            // nothing is selected.
            foreach (classListServicos drv in GridServicos.ItemsSource)
            {
                if (drv.id == id_nfServico)
                {
                    GridServicos.SelectedItem = drv;
                    GridServicos.ScrollIntoView(drv);
                    GridServicos.Focus();
                    break;
                }
            }

            RecalculaTotais();
            MessageBox.Show($"Os produtos do seu cliente foram inseridos. Uma revisão pode ser nescessaria.", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// Leaves edit mode, resets environment-2 headers when the current environment is 1, then
        /// reselects the record that was being edited by its id and reloads it through Restaurar.
        /// </summary>
        private async void FinalizaInsertEdit()
        {
            string NNFiscal = edtNNFiscal.Text;
            InsertOuEdite = "";
            Habilit = false;
            Habilitado(false);
            int GuardaID = id_nfse;

            // When ambienteemi is 1, each environment-2 header that is "T" or "D" is reset in
            // memory to "D" with number 0 and an empty key. For each such header, the update
            // resets every environment-2 row in the table to "D" with null number and key,
            // whatever its status.
            foreach (classListNFSCab c in s_NfSeCab.ListaNFSeCab(StrConn, "", ""))
            {
                if (ambienteemi == 1 && c.ambienteemi == 2 && (c.status.Equals("T") || c.status.Equals("D")))
                {
                    c.status = "D";
                    c.nnfs_e = 0;
                    c.refnf = "";
                    c.ambienteemi = ambienteemi;
                    await sql.ExcSql(StrConn, "update nfs_cabecalho set nnfs_e = null, refnf = NULL, status = 'D' WHERE ambienteemi = 2");
                }
            }
            GridNFe.Items.Refresh();
            // GuardaID holds the id captured before the reset loop. The matching row is selected
            // and scrolled into view, and Restaurar then reloads the form from it.
            foreach (classListNFSCab drv in GridNFe.ItemsSource)
            {
                if (drv.id == GuardaID)
                {
                    GridNFe.SelectedItem = drv;
                    GridNFe.ScrollIntoView(drv);
                    GridNFe.Focus();
                    break;
                }
            }
            await Restaurar();
        }
    }
}
