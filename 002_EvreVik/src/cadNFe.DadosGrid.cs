/*
 * Loads the NF-e header row selected in GridNFe into the cadNFe window: text boxes, combo boxes
 * and image tags, plus form fields and SharedVariables.apps values that other code reads.
 * DadosGridNFe does the whole job in one pass on the UI thread. It looks up related data in the
 * in-memory lists of s_clifor, s_cfop and s_Transp, and awaits one database query per client
 * through s_Repre. CFOP totals and referenced-note lookups are started on separate threads. The
 * progress indicator is switched on at the start and off at the end, after permissions are
 * reapplied.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using FastReport;
using EvreVik.Properties;
using SharedVariables;
using EvreVik.Selects;
using Npgsql;
using NpgsqlTypes;
using EvreVik.ViewModel;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using DataTable = System.Data.DataTable;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Net.Mime;
using Dropbox.Api.Files;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para cadNFe.xam
    /// </summary>
    public partial class cadNFe : Window
    {
        /// <summary>
        /// Fills the form from the selected grid row and returns true when it finishes. If
        /// s_clifor.ListClifor is null, or the selection is not a classNFeCabecalho, no field is
        /// touched, but the grid refresh, the permission check and the progress reset still run.
        /// </summary>
        public async Task<bool> DadosGridNFe()
        {
            // The stopwatch time is read at the end but not passed on.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Turns the progress indicator on; the matching Progress(false) is near the end of the
            // method.
            this.Progress(true);


            // The grid menu is hidden each time a row is loaded.
            gridMenu.Visibility = Visibility.Collapsed;

            //Listar Clifor
            if (s_clifor.ListClifor != null)
            {
                //Cabecalho
                // Dados principais
                if (GridNFe.SelectedItem == null && s_clifor.ListClifor.Count > 0)
                {
                    // A first row is selected only when nothing is selected and the client list
                    // has items; the test uses s_clifor.ListClifor.Count, not the grid's own item
                    // count.
                    GridNFe.SelectedIndex = 0;
                }
                // The as cast gives null when the selected item is not a classNFeCabecalho, and
                // the null check below then skips all filling.
                var p_gridNFe = this.GridNFe.SelectedItem as classNFeCabecalho;

                if (p_gridNFe != null)
                {
                    // A document with more than 14 characters sets PessoaFisica to false. A length
                    // of 14 or less, null or empty sets it to true, so a 14-character value counts
                    // as a person and an 18-character one does not.
                    if (!string.IsNullOrEmpty(p_gridNFe.dest_cnpj_cpf))
                        SharedVariables.apps.PessoaFisica = p_gridNFe.dest_cnpj_cpf.Length > 14 ? false : true;
                    else
                        SharedVariables.apps.PessoaFisica = true;

                    // Shows the returned-IPI panel only for CFOP 5411 or 6411 when the issuer's
                    // CRT is not 3; in every other case the normal IPI panel is shown.
                    if ((p_gridNFe.cfop_nf == 5411 || p_gridNFe.cfop_nf == 6411) && SharedVariables.apps.CRT != 3)
                    {
                        gridIPI_Normal.Visibility = Visibility.Collapsed;
                        gridIPI_Devolvido.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        gridIPI_Normal.Visibility = Visibility.Visible;
                        gridIPI_Devolvido.Visibility = Visibility.Collapsed;
                    }


                    //Variaveis Globais*****
                    id_nfe = p_gridNFe.id;
                    // The note id is copied into SharedVariables.apps so that code outside this
                    // window can see which note is loaded.
                    SharedVariables.apps.id_nfe = id_nfe;
                    cnf = p_gridNFe.cnf;
                    //******Variaveis Globais

                    edtNNFiscal.Text = p_gridNFe.num_nfe.ToString();
                    edtNSerie.Text = p_gridNFe.serie.ToString();
                    edtChave.Text = p_gridNFe.chave_nfe.ToString();

                    cbxDtEmisao.Text = p_gridNFe.data_emissao.ToString();
                    cbxDataSaida.Text = p_gridNFe.data_saida.ToString();

                    // The time picker takes the same data_saida value that is shown as text in the
                    // date box above.
                    cbxHora.Value = p_gridNFe.data_saida;

                    txtAjuda.Text = p_gridNFe.dest_razao_social;


                    edtEmailDest.Text = p_gridNFe.dest_email;
                    edtCliente.Text = p_gridNFe.dest_razao_social;
                    id_representante = p_gridNFe.id_representante;

                //~~~Destinatario~~~
                edtCPFCNPJ.Text = p_gridNFe.dest_cnpj_cpf;
                edtCidade.Text = p_gridNFe.dest_cidade;
                edtUF_dest.Text = p_gridNFe.dest_uf;




                // Matches the client on both id and company name, so a client whose stored name
                // differs from the one saved on the note is not found.
                var listClifor = from n in s_clifor.ListClifor

                                 where n.id_clifor == p_gridNFe.id_destinatario
                                     && n.razaosocial == p_gridNFe.dest_razao_social
                                 select n;
                    // If there are several matches, the last one wins; if there are none,
                    // Cliente_CRT and dest_ie keep whatever they held from the previously loaded
                    // note.
                    foreach (var c_clifor in listClifor)
                    {
                        SharedVariables.apps.Cliente_CRT = c_clifor.crt;

                    dest_ie = c_clifor.inscricao_ci;
                    }
                //~~

                id_destinatario = p_gridNFe.id_destinatario;
                    dest_razao_social = p_gridNFe.dest_razao_social;
                    dest_nome_fantasia = p_gridNFe.dest_nome_fantasia;
                    dest_im = p_gridNFe.dest_im;
                    dest_logradouro = p_gridNFe.dest_logradouro;
                    dest_numero = p_gridNFe.dest_numero;
                    dest_complemento = p_gridNFe.dest_complemento;
                    dest_bairro = p_gridNFe.dest_bairro;
                    dest_cep = p_gridNFe.dest_cep;
                    dest_uf = p_gridNFe.dest_uf;
                    dest_ibge = p_gridNFe.dest_ibge;
                    dest_cidade = p_gridNFe.dest_cidade;
                    // The destination country is always set to Brazil here, whatever is stored on
                    // the note.
                    dest_cpais = (int)sql_Insert.classCodPaisBacen.Pais.Brasil;
                    dest_xpais = "BRASIL";

                    ind_ie_dest = p_gridNFe.ind_ie_dest;

                    tipo_cadastro = p_gridNFe.tipo_cadastro;

                    Sigla = p_gridNFe.dest_uf;


                    // Defaults to out-of-state, id_dest 2 and "F". It becomes 1 and "D" only when
                    // MeuEstado equals dest_uf or dest_uf is empty. For example, MeuEstado "SP"
                    // with dest_uf "RJ" stays 2 and "F", while "SP" with "SP" gives 1 and "D". The
                    // comparison is case-sensitive.
                    id_dest = 2;
                    var CFOP_fora_estado = "F";

                    if (SharedVariables.apps.MeuEstado.Equals(dest_uf) || string.IsNullOrEmpty(dest_uf))
                    {
                        id_dest = 1;
                        CFOP_fora_estado = "D";
                    }
                    // The flag is published in SharedVariables.apps for code outside this method.
                    SharedVariables.apps.CFOP_fora_estado = CFOP_fora_estado;


                    edtDestFone.Text = p_gridNFe.dest_fone;

                    //GridCFOP--
                    try
                    {
                        // Direction is "S" unless the type combo's text is exactly "0 - Entrada".
                        // The combo is read as it stands at this point, and its selection for this
                        // row is set further down, from tipo_nf.
                        SharedVariables.apps.CFOP_ent_saida = "S";
                        if (cbxTipoNf.Text.Equals("0 - Entrada"))
                        {
                            SharedVariables.apps.CFOP_ent_saida = "E";
                        }

                        foreach (var cf in s_cfop.ListCFOP)
                        {
                            // A null entry ends the whole search, not just that item.
                            if (cf == null)
                                break;

                            // Only positive codes can match, so a note with CFOP 0 never picks up
                            // a description.
                            if (cf.codigo == p_gridNFe.cfop_nf && cf.codigo > 0)
                            {
                                txtcfop.Text = cf.descricao;
                                break;
                            }
                            else
                            {
                                txtcfop.Text = "";
                            }
                        }
                    }
                    catch
                    {
                        // Any exception in the lookup, such as a null ListCFOP, is swallowed and
                        // the description is cleared.
                        txtcfop.Text = "";
                    }


                    // ind_pres values 0 to 5 map to the same combo index, and 9 maps to index 6.
                    // Any other value clears the selection with -1.
                    switch (p_gridNFe.ind_pres)
                    {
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

                    // Freight mode 0 to 4 maps to the same index and 9 maps to index 5. Anything
                    // else clears the selection.
                    switch (p_gridNFe.transp_modfrete)
                    {
                        case 0:
                            cbxTipFrete.SelectedIndex = 0;;
                            break;
                        case 1:
                            cbxTipFrete.SelectedIndex = 1;;
                            break;
                        case 2:
                            cbxTipFrete.SelectedIndex = 2;;
                            break;
                        case 3:
                            cbxTipFrete.SelectedIndex = 3;;
                            break;
                        case 4:
                            cbxTipFrete.SelectedIndex = 4;;
                            break;
                        case 9:
                            cbxTipFrete.SelectedIndex = 5;;
                            break;
                        default:
                            cbxTipFrete.SelectedIndex = -1;
                            break;
                    }

                    // ind_final 0 and 1 select the matching index of cbxIndFinal.
                    switch (p_gridNFe.ind_final)
                    {
                        case 0:
                            cbxIndFinal.SelectedIndex = 0;;
                            break;
                        case 1:
                            cbxIndFinal.SelectedIndex = 1;;
                            break;
                        default:
                            cbxTipFrete.SelectedIndex = -1;
                            break;
                    }

                    // Notes in status "D" or "E" take the carrier's document, city, UF, state
                    // registration and address from the current carrier list, s_Transp. Plate,
                    // plate UF and RNTRC still come from the note itself. status must not be null
                    // here, because Equals is called on it.
                    if (p_gridNFe.status.Equals("D") || p_gridNFe.status.Equals("E"))
                    {
                        foreach (var t_clifor in s_Transp.ListClifor)
                        {
                            // Each non-matching carrier checked before a match resets the
                            // selection and id_Trans_Padrao to 0. If no carrier matches, those two
                            // end reset, while the text boxes keep the previous note's values. An
                            // empty list changes nothing.
                            if (t_clifor.id_clifor == p_gridNFe.transp_id)
                            {
                                cbxTrans.SelectedItem = t_clifor;
                                this.id_Trans_Padrao = t_clifor.id_clifor;
                                edtCPFCNPJ_TR.Text = t_clifor.cnpj_cpf;
                                edtCidade_TR.Text = t_clifor.cidade;
                                edtUF_TR.Text = t_clifor.uf;
                                edtPlaca.Text = p_gridNFe.transp_placa;
                                cbxUF.Text = p_gridNFe.transp_placa_uf;
                                edtRNTRC.Text = p_gridNFe.transp_rntc;
                                TR_InsEstadual = t_clifor.inscricao_ci;
                                edtTransIE.Text = t_clifor.inscricao_ci;

                                edtxEnder.Text = t_clifor.logradouro;
                                break;
                            }
                            else
                            {
                                cbxTrans.SelectedIndex = -1;
                                this.id_Trans_Padrao = 0;
                            }
                        }
                    }
                    else
                    {

                        // For any other status, the carrier is selected in the combo only if
                        // found, and the fields are always filled from the values stored on the
                        // note. transp_uf must not be null, since Trim is called on it.
                        foreach (var t_clifor in s_Transp.ListClifor)
                        {
                            if (t_clifor.id_clifor == p_gridNFe.transp_id)
                            {
                                cbxTrans.SelectedItem = t_clifor;
                                break;
                            }
                        }

                        edtCPFCNPJ_TR.Text = p_gridNFe.transp_cnpj;
                        edtCidade_TR.Text = p_gridNFe.transp_xmun;
                        edtUF_TR.Text = p_gridNFe.transp_uf.Trim();
                        edtPlaca.Text = p_gridNFe.transp_placa;
                        cbxUF.Text = p_gridNFe.transp_placa_uf;
                        edtRNTRC.Text = p_gridNFe.transp_rntc;
                        TR_InsEstadual = p_gridNFe.transp_ie;
                        edtTransIE.Text = p_gridNFe.transp_ie;

                        edtxEnder.Text = p_gridNFe.transp_ender;

                    }




                    // ~~Representante~~~

                    this.id_representante = 0;
                    // The representative fields are cleared first, so a note without a
                    // representative never shows the previous note's data.
                    edtRepresentante.Text = "";
                    edtComissao.Text = "0";

                    // Only notes with a positive representative id go on to look one up.
                    if (p_gridNFe.id_representante > 0)
                    {
                        var listClifor1 = from n in s_clifor.ListClifor
                                          where n.cad_cliente
                                          select n;
                        // Walks every client flagged cad_cliente, not only the note's destination.
                        // Each pass queries with the note's destination id and that client's
                        // representative id. The edit boxes end up showing the result of the last
                        // query that returned rows, unless the last one returned none.
                        foreach (var r in listClifor1)
                        {
                            if (r == null)
                                break;

                            if (p_gridNFe.id_representante > 0)
                            {
                                this.id_representante = p_gridNFe.id_representante;

                                // The await hands control back to the UI between queries. The
                                // fields set after this loop are filled only once all the queries
                                // have finished.
                                await s_Repre.RepresentanteDoCliente(SharedVariables.apps.StrConn, id_destinatario.ToString(),
                                       r.id_representante.ToString());

                                foreach (var c in s_Repre.ListRepresentanteDoCliente)
                                {
                                    this.edtRepresentante.Text = c.razaosocial;
                                    // The note's own commission is used when it is not zero.
                                    // Otherwise the representative's default is used: with a note
                                    // commission of 0 and a representative commission of 5, the
                                    // box shows "5".
                                    if (p_gridNFe.comissao == 0) this.edtComissao.Text = c.comissao.ToString();
                                    else this.edtComissao.Text = p_gridNFe.comissao.ToString();
                                }

                                //Se não encontrar representante na Lista ClifisSelectRepresentanteDoCliente, zerar vars e edits** 07/11/2019
                                if (s_Repre.ListRepresentanteDoCliente.Count == 0)
                                {
                                    // An empty result clears the name and resets the commission to
                                    // "0", even if an earlier client in the loop had filled them.
                                    this.edtRepresentante.Text = "";
                                    this.edtComissao.Text = "0";
                                }

                            }
                            else
                            {
                                this.id_representante = 0;
                                this.edtRepresentante.Text = "";
                                this.edtComissao.Text = "0";
                            }


                        }
                    }

                    // ~~Representante~~~



                    // Cabecalho
                    string tipo_nf = p_gridNFe.tipo_nf;
                    // Type "0" selects index 0 and "1" selects index 1; any other value clears the
                    // combo.
                    switch (tipo_nf)
                    {
                        case "0":
                            cbxTipoNf.SelectedIndex = 0;
                            break;
                        case "1":
                            cbxTipoNf.SelectedIndex = 1;
                            break;
                        default:
                            cbxTipoNf.SelectedIndex = -1;
                            break;
                    }


                    string fin_nfe = p_gridNFe.fin_nfe;
                    // A null purpose leaves the combo's selection unchanged. The codes "1" to "4"
                    // map to indexes 0 to 3 and "1.1" to "1.6" map to indexes 5 to 10, so this
                    // switch never selects index 4.
                    if (fin_nfe != null)
                        switch (fin_nfe)
                        {
                            case "1": cbxTipoFinalidade.SelectedIndex = 0;;
                                break;
                            case "1.1": cbxTipoFinalidade.SelectedIndex = 5;;
                                break;
                            case "1.2": cbxTipoFinalidade.SelectedIndex = 6;;
                                break;
                            case "1.3": cbxTipoFinalidade.SelectedIndex = 7;;
                                break;
                            case "1.4": cbxTipoFinalidade.SelectedIndex = 8;;
                                break;
                            case "1.5": cbxTipoFinalidade.SelectedIndex = 9;;
                                break;
                            case "1.6": cbxTipoFinalidade.SelectedIndex = 10;
                                break;
                            case "2": cbxTipoFinalidade.SelectedIndex = 1;
                                break;
                            case "3": cbxTipoFinalidade.SelectedIndex = 2;;
                                break;
                            case "4": cbxTipoFinalidade.SelectedIndex = 3;;
                                break;
                            default: cbxTipoFinalidade.SelectedIndex = -1;
                                break;
                        }

                    #region CfopInd


                    switch (p_gridNFe.ind_pres)
                    {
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


                    // The CFOP code and nature of operation are shown exactly as stored on the
                    // note.
                    edtCFOPCod.Text = p_gridNFe.cfop_nf.ToString();

                    edtNatOper.Text = p_gridNFe.nat_operacao;




                    #endregion


                    // The description saved on the note replaces whatever the CFOP list lookup
                    // above put in txtcfop.
                    txtcfop.Text = p_gridNFe.desc_cfop;

                    // These tags are the default for editable notes. The status switch below
                    // overrides them for "T" and "C", and for any other status they stay as set
                    // here.
                    imgEditar.Tag = "A";
                    imgEmail.Tag = "D";
                    // imgEnv is tagged "D" when Habilit is true and "A" otherwise.
                    if (Habilit == true) imgEnv.Tag = "D";
                    else imgEnv.Tag = "A";
                    imgSituacao.Tag = p_gridNFe.status;


                    switch (p_gridNFe.status)
                    {
                        case "D":


                            edtSituacao.Text = "Em Digitação";



                            // imgEditar.Tag was set to "A" just above, so at this point the delete
                            // tooltip and the "EA" tag are what apply.
                            if (imgEditar.Tag.Equals("A"))
                            {
                                TipTilCancelar.Text = "Apagar um registro\r\n";
                                TipDetalheCalcelar.Text =
                                    "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";

                                imgCancelar.Tag = "EA";
                            }
                            else if (imgEditar.Tag.Equals("D"))
                            {
                                TipTilCancelar.Text = "Cancelar Ação\r\n";
                                TipDetalheCalcelar.Text =
                                    "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                                imgCancelar.Tag = "CA";
                            }

                            break;
                        case "E":

                            // Both branches show the same delete tooltip. Only the tag differs:
                            // "EA" when the note has no access key, "ED" when it has one.
                            if (string.IsNullOrEmpty(p_gridNFe.chave_nfe))
                            {
                                TipTilCancelar.Text = "Apagar um registro\r\n";
                                TipDetalheCalcelar.Text =
                                    "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";

                                imgCancelar.Tag = "EA";
                            }
                            else
                            {
                                TipTilCancelar.Text = "Apagar um registro\r\n";
                                TipDetalheCalcelar.Text =
                                    "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";

                                imgCancelar.Tag = "ED";
                            }

                            edtSituacao.Text = "Com Erro";
                            break;
                        // A transmitted note gets edit and send tagged "D", email tagged "A" and
                        // cancel tagged "CD".
                        case "T":
                            edtSituacao.Text = "Transmitida";

                            imgEditar.Tag = "D";
                            imgEmail.Tag = "A";
                            imgEnv.Tag = "D";
                            imgCancelar.Tag = "CD";
                            break;
                        case "C":
                            // A cancelled note gets the same tags as a transmitted one; only the
                            // status text differs.
                            imgCancelar.Tag = "CD";
                            edtSituacao.Text = "Cancelada";
                            imgEditar.Tag = "D";
                            imgEmail.Tag = "A";
                            imgEnv.Tag = "D";
                            break;
                    }



                    // Total De Produtos (Total de ICMS)
                    new Thread(delegate () { CFOP(p_gridNFe.id); }).Start();

                    // Total de ICMS
                    edtBCICMS.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vbc);
                    // Currency amounts are formatted with the form's cultura; with a pt-BR
                    // culture, 1234.5 is shown as R$ 1.234,50.
                    edtValICMS.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vicms);
                    edtICMS_ST.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vbcst);
                    edtValICMS_ST.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vst);

                    edtValTotProd.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vprod);
                    edtFrete.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vfrete);
                    edtSeguro.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vseg);
                    // The discount and exempted-ICMS boxes take the numeric value itself rather
                    // than formatted text.
                    edtTDesconto.Value = p_gridNFe.tot_vdesc;
                    edtValTotII.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vii);
                    edtValTotPIS.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vpis);
                    edtValIPI.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vipi);
                    edtValIPIDevol.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vipidevol);
                    edtValTotCOFINS.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vcofins);
                    edtOutrasDesp.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_voutros);
                    edtValorICMSDeson.Value = p_gridNFe.tot_vicms_deson;
                    edtValTotNota.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vnf);
                    edtValTotTributos.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vtot_trib);

                    edtvFCPUFDest.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vfcp_ufdest); ;
                    edtICMS_UF_Dest.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vicms_ufdest); ;
                    edtICMS_UF_Remet.Text = string.Format(cultura, "{0:C2}", p_gridNFe.tot_vicms_ufremet); ;

                    //Frete
                    edtQtdVolume.Text = p_gridNFe.transp_qvol.ToString();
                    // Weights use N2, which has grouping and two decimals but no currency symbol.
                    edtPesoLiquido.Text = string.Format(cultura, "{0:N2}", p_gridNFe.transp_pesol);
                    edtPesoBruto.Text = string.Format(cultura, "{0:N2}", p_gridNFe.transp_pesob);
                    edtRNTRC.Text = p_gridNFe.transp_rntc;


                    //Cobranca
                    edtValorOrignal.Text = string.Format(cultura, "{0:C2}", p_gridNFe.cobr_vorig);
                    edtValLiq.Text = string.Format(cultura, "{0:C2}", p_gridNFe.cobr_vliq);
                    edtDescTitulo.Text = string.Format(cultura, "{0:C2}", p_gridNFe.cobr_vdesc);

                    //Informaçoes Adicionais
                    edtInfoComple.Text = p_gridNFe.infcpl;
                    edtInfoFisco.Text = p_gridNFe.infadfisco;

                    //Referenciada
                    edtPesqChave.Text = p_gridNFe.ref_nfe;


                    // The referenced-note search also runs on its own thread without being
                    // awaited, after edtPesqChave has been set from ref_nfe.
                    new Thread(delegate () { PesquisarRefNFe(); }).Start();

                    // The add-product image is tagged "D" whenever a note has been loaded.
                    imgAddProd.Tag = "D";

                }

                //Cabecalho

            }

            // These closing steps run whether or not a note was loaded: the title grid is
            // refreshed, user permissions are reapplied and the progress indicator is turned off.
            GridTitulo.Items.Refresh();
            PermissoesUsuarios();
            this.Progress(false);


            stopwatch.Stop();
            long time = stopwatch.ElapsedMilliseconds;

            // The method has no path that returns false; it either returns true or ends with an
            // exception.
            return true;
        }
    }
}
