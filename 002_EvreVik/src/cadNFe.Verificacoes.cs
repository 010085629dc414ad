/*
 * Deletes an NF-e together with its dependent rows, reloads the NF-e list, checks the form before
 * emission, and turns form values into text that is pasted straight into SQL statements. The
 * delete and refresh handlers act on the grid's selected header, run SQL through Update.ExcSql and
 * then bring the in-memory list and the grid back in line with the database. Verificacoes runs its
 * checks in a fixed order and stops at the first failure, though some checks fill in missing data
 * along the way. PreparaVariaveis sets window fields to quoted literals or the bare word null, and
 * rewrites the complementary information text before quoting it. All of these methods share state
 * through the window's fields, such as id_nfe, ind_ie_dest, transp_cnpj, emi_im and the s_* view
 * models.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Npgsql;
using EvreVik.ViewModel;
using System.Threading.Tasks;
using Microsoft.Reporting.WinForms;
using System.Xml.Linq;
using System.Windows.Threading;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using BarcodeLib;
using Microsoft.Win32;
using System.Net.Mail;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit.Primitives;

namespace EvreVik
{
    public partial class cadNFe : Window
    {
        /// <summary>
        /// The button works in two stages. If editing is on (Habilit), a click only leaves edit
        /// mode, points the cancel tooltip and tag "EA" at deletion and reloads the grid. A click
        /// with editing already off deletes the selected header.
        /// </summary>
        private async void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            // The key list popup is hidden in both branches so it does not stay open over the
            // grid.
            if (OpenListaChave.IsVisible)
                OpenListaChave.Visibility = Visibility.Hidden;

            if (Habilit)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro\r\n";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Tag = "EA";
                // Reloading from the database drops unsaved edits from view before the transport
                // fields are locked.
                await DadosGridNFe();
                HabiltCamposTransport(false, false);
            }
            else
            {
                // Nothing happens if no row is selected or the selected item is not a header
                // object.
                classNFeCabecalho NfC = GridNFe.SelectedItem as classNFeCabecalho;
                if (NfC == null)
                    return;

                // While the cancel image carries tag "ED" or "CD", a click with editing off is
                // ignored.
                if (imgCancelar.Tag.Equals("ED") || imgCancelar.Tag.Equals("CD"))
                    return;


                Habilit = false;
                Habilitado(false);

                // Only headers with status "D" or "E" are deleted. Any other status leaves the
                // method without a message, though editing has already been switched off.
                if (NfC.status.Equals("D") || NfC.status.Equals("E"))
                {
                    try
                    {
                        // Only Yes runs the deletion. The dialog has no Cancel button, so No ends
                        // up in the default case.
                        MessageBoxResult result = MessageBox.Show("Deseja realmente deletar essa NFe?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        switch (result)
                        {
                            case MessageBoxResult.Yes:
                                Progress(true);
                                // Child rows are removed before the header in a chain. Each later
                                // delete runs only if the previous ExcSql call returned true. If a
                                // step fails, the chain stops: the header and the rows not yet
                                // reached stay, and rows deleted earlier stay deleted.
                                bool Executa_1 = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_end_entrega where id_nfe ='" + NfC.id.ToString() + "';");
                                if (Executa_1)
                                {
                                    // The saved XML and the bank movements are deleted without
                                    // checking the results. The movement loop covers only the
                                    // duplicates currently loaded in s_Duplicata.
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_xml_saida where id_nf ='" + NfC.id.ToString() + "';");

                                    foreach (ClassDuplicataNFe d in s_Duplicata.ListDuplicataNFe)
                                        await Update.ExcSql(SharedVariables.apps.StrConn, "delete from banco_movimentos where id_titulo ='" + d.id.ToString() + "';");

                                    // Duplicates are deleted by the window's id_nfe field, not the
                                    // selected row's id, together with the selected row's
                                    // recipient.
                                    bool Executa_2 = await s_Duplicata.DeletarDuplicataNFe(StrConn, id_nfe, NfC.id_destinatario);
                                    if (Executa_2)
                                    {
                                        // Products come from the list loaded in s_NfeProduto. When
                                        // the NF type index is 1, each product gets two stock
                                        // movements: "S" with code 4 and "E" with its ax_padrao,
                                        // both labelled with the note id and the current user.
                                        foreach (classNFeProduto p in s_NfeProduto.ListProduto)
                                        {
                                            if (cbxTipoNf.SelectedIndex == 1)
                                            {
                                                await eIEstoq.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", p.id_prod, p.qtd, 4, "ID NFe " + p.id_nfe.ToString() + " MOV. DE ESTOQUE EXCLUSAO NFE",
                                                    SharedVariables.apps.id_user, "NFE", p.id_nfe);
                                                await eIEstoq.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", p.id_prod, p.qtd, p.ax_padrao, "ID NFe " + p.id_nfe.ToString() + " MOV. DE ESTOQUE EXCLUSAO NFE",
                                                     SharedVariables.apps.id_user, "NFE", p.id_nfe);
                                            }
                                        }

                                        // Reserved stock tied to id_nfe is zeroed rather than
                                        // deleted, and the result is not checked.
                                        await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + id_nfe.ToString() + "';");

                                        bool Executa_3 = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_produtos where id_nfe ='" + NfC.id.ToString() + "';");
                                        if (Executa_3)
                                        {
                                            bool Executa_4 = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pedido_tab_nfe where id_nfe ='" + NfC.id.ToString() + "';");
                                            if (Executa_4)
                                            {
                                                bool Executa_5 = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_volume where id_nfe ='" + NfC.id.ToString() + "';");
                                                if (Executa_5)
                                                {
                                                    bool Executa_6 = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_referenciada where id_nfe ='" + NfC.id.ToString() + "';");
                                                    if (Executa_6)
                                                    {
                                                        // The header goes last, after every table that
                                                        // refers to it by id_nfe has been cleared.
                                                        bool Executa_7 = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_cabecalho where id ='" + NfC.id.ToString() + "';");
                                                        if (Executa_7)
                                                        {
                                                            var itens = NfC;
                                                            // On success the row is removed from the in-memory
                                                            // list, and Refresh redraws the grid from its source
                                                            // so the row disappears without a reload.
                                                            s_NfeCab.ListNFeCab.Remove(NfC);
                                                            GridNFe.Items.Refresh();
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                                // This runs after the chain whether or not every step succeeded.
                                Progress(false);
                                break;
                            case MessageBoxResult.Cancel:
                                break;
                            default:
                                break;
                        }

                    }
                    catch (Exception ex) { MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk); }

                }
            }
        }

        /// <summary>
        /// Reloads all headers and then selects again the row that was selected before, matching it
        /// by id.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {

            // Configuration is reloaded even when no row is selected. The list reload below
            // happens only if a row is selected.
            BuscaConfiguracao();

            classNFeCabecalho NF = GridNFe.SelectedItem as classNFeCabecalho;
            if (NF == null)
                return;
            // The id is kept so the same row can be found after the list reload.
            int OldId = NF.id;

            await s_NfeCab.ListaNFeCab(StrConn, "", "");

            foreach (classNFeCabecalho c in s_NfeCab.ListNFeCab)
            {
                // When the window's tpamb is 1 and a row has tpamb 2 with status "T" or "D", the
                // row is reset in memory to status "D" with number 0 and an empty key. The UPDATE
                // has no id filter, so it resets every tpamb 2 row in the table, and it runs once
                // per matching row; three such rows run the same statement three times.
                if (tpamb == 1 && c.tpamb == 2 && (c.status == "T" || c.status == "D"))
                {
                    c.status = "D";
                    c.num_nfe = 0;
                    c.chave_nfe = "";
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set num_nfe = null, chave_nfe = NULL, status = 'D' WHERE tpamb = 2");
                }

            }

            // Reassigning ItemsSource binds the grid to the reloaded list.
            GridNFe.ItemsSource = s_NfeCab.ListNFeCab;
            // If the old id is no longer in the list, no row is selected.
            foreach (var drv in GridNFe.ItemsSource)
            {
                if (((classNFeCabecalho)drv).id == OldId)
                {
                    GridNFe.SelectedItem = drv;
                    GridNFe.ScrollIntoView(drv);
                    GridNFe.Focus();
                }
            }
            // Totals are recalculated after the grid is rebuilt.
            await rTotais();
        }

        private void cbxEmisão_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared picker gives default(DateTime), so the date is never null here.
            DateTime dEmi = cbxDtEmisao.SelectedDate.GetValueOrDefault().Date;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first one that fails shows a message and returns
        /// false. Some checks also change data: ind_ie_dest may be fetched, a recipient phone may
        /// be added through a dialog, and commission and volume quantity get "0" when blank. True
        /// means every check passed.
        /// </summary>
        private async Task<Boolean> Verificacoes()
        {

            if (edtCliente.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Cliente é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return false;
            }

            if (edtNatOper.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Natureza da Operação é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtNatOper.SelectAll();
                edtNatOper.Focus();
                return false;
            }

            // When ind_ie_dest is -1 or 0, it is fetched for id_destinatario. Only a fetched value
            // of 0 blocks; any other result, -1 included, passes.
            if ((ind_ie_dest == -1) || (ind_ie_dest == 0))
            {
                ind_ie_dest = await sAuxNFe.BuscaCRT(SharedVariables.apps.StrConn, id_destinatario);

                if (ind_ie_dest == 0)
                {
                    MessageBox.Show("Cliente sem códido de situação tributária!\r\n\r\n O Campo \"Contribuinte do ICMS\" em Dados Complementar no cadastro do Cliente é de preenchimento Obrigatório!\r\n", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return false;
                }
            }

            // NF type is checked by its text, while finality, presence and final consumer are
            // checked by SelectedIndex.
            if (cbxTipoNf.Text.Equals(""))
            {
                MessageBox.Show("O Campo Tipo NFe é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxTipoNf.IsDropDownOpen = true;

                return false;
            }

            if (cbxTipoFinalidade.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Finalidade Emissão é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxTipoFinalidade.IsDropDownOpen = true;

                return false;
            }

            // A CFOP of "0" counts as missing, and the field is cleared before the message.
            if (edtCFOPCod.Text.Equals("") || edtCFOPCod.Text.Equals("0"))
            {
                edtCFOPCod.Text = "";
                MessageBox.Show("O Campo CFOP é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return false;
            }

            if (cbxIndPresenca.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Tipo de Operação é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Switches to tab 3 so the combo is visible before its dropdown opens.
                TabControlPoduto.SelectedIndex = 3;
                cbxIndPresenca.IsDropDownOpen = true;
                return false;
            }

            if (string.IsNullOrEmpty(emi_fone))
            {
                MessageBox.Show("É necessário que seu cadastro tenha telefone para que seja possível a emissão de nota fiscal!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // With no recipient phone, the phone dialog opens for the recipient, handed over
            // through SharedVariables.apps.id_clifor. Closing it without confirming fails
            // validation. Confirming reloads the phones and puts only the first one in the field
            // as DDD plus number without dots or dashes; for example "11" and "3456-7890" become
            // "1134567890".
            if (string.IsNullOrEmpty(edtDestFone.Text))
            {
                MessageBox.Show("É necessário que o cliente tenha pelo menos um telefone cadastrado para que seja possível a emissão de nota fiscal!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                SharedVariables.apps.id_clifor = id_destinatario;
                cad_Fone CadFone = new cad_Fone
                {
                    Owner = Owner
                };
                if (CadFone.ShowDialog() != true)
                    return false;
                else
                {
                    await s_Fone.ListaFone(StrConn, id_destinatario, -1);
                    foreach (global::ViewModel.classFone f in s_Fone.ListFone)
                    {
                        edtDestFone.Text = f.ddd + f.numerofone.Replace(".", "").Replace("-", "");
                        break;
                    }
                }

            }

            // Freight indexes below 5, including -1 for no selection, require transp_cnpj.
            if (cbxTipFrete.SelectedIndex < 5)
            {
                if (string.IsNullOrEmpty(transp_cnpj))
                {
                    MessageBox.Show("É necessário selecionar uma transportadora!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabControlPoduto.SelectedIndex = 1;
                    return false;
                }
            }

            // Issuer data is reloaded here, and the emi_ie check right after reads the result.
            BuscaMeuCadastro();

            if (string.IsNullOrEmpty(emi_ie))
            {
                MessageBox.Show("É necessário que sua empresa tenha uma inscricão estadual cadastrada!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            if (string.IsNullOrEmpty(edtEmailDest.Text.Trim()))//cad de email do cliente foi preenchido??
            {
                MessageBox.Show("É necessário um endereço de email para o envio da NFe!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TabControlPoduto.SelectedIndex = 3;
                return false;
            }

            if (cbxIndFinal.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo \"Consumidor Final\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TabControlPoduto.SelectedIndex = 3;
                cbxIndFinal.IsDropDownOpen = true;
                cbxIndFinal.Focus();
                return false;
            }

            // Blank commission becomes "0" here even if a later check fails.
            if (edtComissao.Text.Trim().Equals(""))
                edtComissao.Text = "0";

            // Presence index 1 sets id_dest to 1; any other index leaves id_dest as it was.
            if (cbxIndPresenca.SelectedIndex == 1)//Operação presencial
            {
                id_dest = 1;
            }

            // Volume quantity may be blank, but if filled in it must pass Aux.IsNumeric. A blank
            // value is then stored as "0".
            if ((!edtQtdVolume.Text.Trim().Equals("")) && (!Aux.IsNumeric(edtQtdVolume.Text)))
            {
                MessageBox.Show("O valor de Quantidade informado na aba transportador não é válido!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TabControlPoduto.SelectedIndex = 1;
                edtQtdVolume.Focus();
                edtQtdVolume.SelectAll();
                return false;
            }

            if(edtQtdVolume.Text.Equals(""))
            {
                edtQtdVolume.Text = "0";
            }

            return true;
        }

        /// <summary>
        /// Builds SQL-ready text from the form. Filled values become single-quoted literals and
        /// missing ones become the bare word null, so they can be concatenated into statements as
        /// they are. The complementary information text is rewritten before it is quoted. An
        /// exception shows a message, and every field set before it keeps its new value.
        /// </summary>
        private void PreparaVariaveis()
        {
            try
            {

                // Defaults come first: the transport fields with an underscore, ref_nfe, ind_pres
                // and cfop_nf start as null, and weights and volume start as "0". The checks below
                // override only the controls that have a value.
                infcpl = "";
                infadfisco = "";
                transp_pesol = "0";
                transp_pesob = "0";

                _transp_cnpj = "null";
                _transp_xname = "null";
                _transp_ie = "null";
                _transp_ender = ("null");
                _transp_xmun = ("null");
                _transp_uf = ("null");
                _transp_placa_uf = "null";
                _transp_especie_sigla = "null";
                ref_nfe = "null";
                _transp_placa = "null";
                _transp_rntc = "null";
                _transp_qvol = "0";
                ind_pres = "null";
                cfop_nf = "null";
                string str = "";

                // The complementary text is rewritten for credit and returned IPI only when
                // SharedVariables.apps.CRT is 1 or 4.
                if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                {
                    // Empty text is seeded with InformCpl.
                    if (edtInfoComple.Text.Trim().Equals(""))
                        edtInfoComple.Text = InformCpl;


                    infcpl = "'" + edtInfoComple.Text.Replace("'", " ").Trim() + "'";
                    bool TemCreditoSN = false;
                    bool TemCreditoSNAproveitar = false;
                    decimal totalCred = 0;
                    // Products with icms_cst 201, 900 or 102 only set TemCreditoSN. A 101 product
                    // sets both flags and adds its vcredicmssn to totalCred, so two 101 items with
                    // 12.50 and 7.50 give 20.00.
                    if (s_NfeProduto.ListProduto != null)
                        foreach (classNFeProduto p in s_NfeProduto.ListProduto)
                        {
                            if (p.icms_cst.Equals("201") || p.icms_cst.Equals("900") || p.icms_cst.Equals("102"))
                            {
                                TemCreditoSN = true;
                            }

                            if (p.icms_cst.Equals("101"))
                            {
                                TemCreditoSN = true;
                                TemCreditoSNAproveitar = true;
                                totalCred += p.vcredicmssn;
                            }
                        }

                    // pt-BR currency format gives the "R$" prefix and a decimal comma, so 20.00
                    // becomes "R$ 20,00".
                    string sTot = String.Format(new CultureInfo("pt-BR", false), "{0:C}", totalCred);
                    if (TemCreditoSN)
                    {
                        // The credit sentence is appended only if it is absent and some product
                        // has code 101. Otherwise the amount already in the text is replaced. When
                        // the sentence is absent and no 101 exists, the markers below are not
                        // found and nothing changes.
                        if ((!edtInfoComple.Text.Contains("PERMITE O APROVEITAMENTO DO")) && TemCreditoSNAproveitar)
                        {
                            edtInfoComple.Text = edtInfoComple.Text + "PERMITE O APROVEITAMENTO DO CREDITO DE ICMS NO VALOR DE " + sTot + " NOS TERMOS DO ART. 23 DA LEI COMPLEMENTAR NUM. 123, DE 2006;";
                        }
                        else
                        {
                            int PosIni = edtInfoComple.Text.IndexOf("R$");
                            int PosFim = edtInfoComple.Text.IndexOf("NOS TERMOS DO ART. 23");
                            if (PosIni > 0 && PosFim > -1)
                            {
                                try
                                {
                                    // Keeps the text up to "R$", inserts sTot, and resumes one
                                    // character before "NOS TERMOS DO ART. 23" so the space is
                                    // kept. For example "VALOR DE R$ 5,00 NOS TERMOS…" becomes
                                    // "VALOR DE R$ 20,00 NOS TERMOS…".
                                    str = edtInfoComple.Text.Substring(0, PosIni) + sTot +
                                    edtInfoComple.Text.Substring(PosFim - 1, edtInfoComple.Text.Length - PosFim + 1);

                                    edtInfoComple.Text = str.Replace(Environment.NewLine, "").Replace("'", " ").Trim();
                                }
                                catch (Exception ex)
                                {
                                    // The error is written to the console and emailed with the
                                    // text, the total and the partial result, and the text keeps
                                    // its old value.
                                    Console.WriteLine(ex.ToString());
                                    email.EnviaErro("NFE - PreparaVariaveis() PERMITE O APROVEITAMENTO", ex.ToString() + "\r\n" +
                                        edtInfoComple.Text + "\r\n\r\n" + sTot + "\r\n\r\n" + str);
                                }

                            }

                        }
                        // InformCpl is appended unless "OPTANTE PELO SIMPLES NACIONAL" is already
                        // present. It follows a space if the text ends in ";" and "; " otherwise.
                        if (!edtInfoComple.Text.Contains("OPTANTE PELO SIMPLES NACIONAL"))
                        {
                            string UltCharInfo = edtInfoComple.Text.Substring(edtInfoComple.Text.Length - 1, 1);
                            if (UltCharInfo.Equals(";"))
                            {
                                edtInfoComple.Text += " " + InformCpl;
                            }
                            else
                            {
                                edtInfoComple.Text += "; " + InformCpl;
                            }

                        }

                    }

                    string str2 = "";
                    // A nonzero returned-IPI value adds the IPI sentence once and afterwards only
                    // updates its amount.
                    if ((!edtValIPIDevol.Text.Trim().Equals("")) && (Aux.ConverterParaDecimal(edtValIPIDevol.Text) != 0))
                    {
                        string sIpi = String.Format(new CultureInfo("pt-BR", false), "{0:C}", Aux.ConverterParaDecimal(edtValIPIDevol.Text.Trim()));
                        if (!edtInfoComple.Text.Contains("IPI DEVOLVIDO NO VALOR DE"))
                        {
                            edtInfoComple.Text = edtInfoComple.Text + "IPI DEVOLVIDO NO VALOR DE (" + sIpi + ");";
                        }
                        else
                        {
                            int PosIni = edtInfoComple.Text.IndexOf("(R$");
                            int PosFim = edtInfoComple.Text.IndexOf(");");
                            if (PosIni > 0 && PosFim > -1)
                            {
                                try
                                {
                                    // Keeps the text through "(", inserts sIpi, and resumes at
                                    // ");". For example "(R$ 3,00);" becomes "(R$ 4,50);" when
                                    // sIpi is "R$ 4,50".
                                    string sNumeros = edtInfoComple.Text.Substring(PosFim, (edtInfoComple.Text.Length) - (PosFim));
                                    str2 = edtInfoComple.Text.Substring(0, PosIni + 1) + sIpi + sNumeros;


                                    edtInfoComple.Text = str2.Replace(Environment.NewLine, "").Replace("'", " ").Trim();
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.ToString());
                                    email.EnviaErro("NFE - PreparaVariaveis() IPI DEVOLVIDO", ex.ToString() + "\r\n" +
                                            edtInfoComple.Text + "\r\n\r\n" + sIpi + "\r\n\r\n" + str2);
                                }



                            }
                        }
                        // Removes the no-IPI-credit phrase and turns the ";;" left behind into ";
                        // ". This runs only when a nonzero returned IPI was entered.
                        edtInfoComple.Text = edtInfoComple.Text.Replace("NAO GERA DIREITO A CREDITO FISCAL DE IPI", "").Replace(";;", "; ");
                    }
                }
                // The finality code is the combo text before the first "-". Code "1.3" with
                // ListChaveRef set rebuilds the receipt reference sentence.
                string sCodSefaz = cbxTipoFinalidade.Text.Split('-')[0].Trim();
                if ((sAuxNFe.ListChaveRef != null) && (sCodSefaz.Equals("1.3")))
                {
                    int PosCF = 0;
                    // The old reference sentence, and everything after it, is cut first, so
                    // repeated calls do not add the numbers twice. For example, NFC-e numbers 10
                    // and 12 give " REFERENTE AO(S) CUPOM(NS) Nº 10, 12;".
                    if (edtInfoComple.Text.Contains("REFERENTE AO(S) CUPOM(NS) Nº"))
                    {
                        PosCF = edtInfoComple.Text.IndexOf("REFERENTE AO(S) CUPOM(NS) Nº");
                        edtInfoComple.Text = edtInfoComple.Text.Substring(0, PosCF);
                    }

                    foreach (ClassChaveReferenciada r in sAuxNFe.ListChaveRef)
                    {
                        if (!edtInfoComple.Text.Contains("REFERENTE AO(S) CUPOM(NS) Nº"))
                        {
                            edtInfoComple.Text = edtInfoComple.Text.Trim() + " REFERENTE AO(S) CUPOM(NS) Nº " + r.num_nfce.ToString() + "";
                        }
                        else
                        {
                            edtInfoComple.Text += ", " + r.num_nfce.ToString() + "";
                        }
                    }
                    edtInfoComple.Text += ";";
                }

                // infcpl is built again from the final text: single quotes become spaces inside
                // the literal, and empty text gives null.
                infcpl = infcpl.Replace("'", "");
                if (!edtInfoComple.Text.Trim().Equals(""))
                {
                    infcpl = "'" + edtInfoComple.Text.Replace("'", " ").Trim() + "'";
                }
                else
                {
                    infcpl = "null";
                }

                string infFisco = edtInfoFisco.Text.Trim().Replace("'", "");
                // Fiscal info is quoted with quotes turned into spaces and line breaks removed.
                // Empty text gives null.
                if (!edtInfoFisco.Text.Equals(""))
                {
                    infadfisco = "'" + edtInfoFisco.Text.Replace("'", " ").Trim().Replace(Environment.NewLine, "") + "'";
                }
                else
                {
                    infadfisco = "null";
                }

                // Quotes are stripped first, so a value already quoted by an earlier call is not
                // quoted twice: "'123'" becomes "123" and then "'123'" again. Empty text or "null"
                // gives null.
                emi_im = emi_im.Replace("'", "");
                if (emi_im.Equals("") || emi_im.Equals("null"))
                {
                    emi_im = emi_im.Replace("'", "");
                    emi_im = "null";
                }
                else
                {
                    emi_im = "'" + emi_im + "'";
                }

                // Same pattern for the recipient's municipal registration.
                dest_im = dest_im.Replace("'", "");
                if (dest_im.Equals("") || dest_im.Equals("null"))
                {
                    dest_im = dest_im.Replace("'", "");
                    dest_im = "null";
                }
                else
                {
                    dest_im = "'" + dest_im + "'";
                }

                // Freight mode is the first character of the combo text, quoted. With no selection
                // it is null.
                if (cbxTipFrete.SelectedIndex > -1 && !cbxTipFrete.Text.Equals(""))
                {
                    transp_modfrete = transp_modfrete.Replace("'", "");
                    transp_modfrete = "'" + cbxTipFrete.Text.Substring(0, 1) + "'";

                }
                else
                {
                    transp_modfrete = ("null");
                }

                // The issuer's complement and email follow the strip-then-quote pattern. Only the
                // email also treats the text "null" as missing.
                emi_complemento = emi_complemento.Replace("'", "");
                if (!emi_complemento.Equals(""))
                {
                    emi_complemento = emi_complemento.Replace("'", "");
                    emi_complemento = ("'" + emi_complemento + "'");

                }
                else
                {
                    emi_complemento = ("null");
                }
                emi_email = emi_email.Replace("'", "");
                if (!emi_email.Equals("") && !emi_email.Equals("null"))
                {
                    emi_email = emi_email.Replace("'", "");
                    emi_email = ("'" + emi_email + "'");

                }
                else
                {
                    emi_email = ("null");
                }

                // transp_rntc comes from RNTRC with quotes removed. _transp_rntc is set separately
                // below.
                transp_rntc = edtRNTRC.Text.Trim().Replace("'", "");
                if (!edtRNTRC.Text.Trim().Equals(""))
                {
                    transp_rntc = ("'" + transp_rntc + "'");

                }
                else
                { transp_rntc = ("null"); }

                transp_id = transp_id.Replace("'", "");
                // transp_id is the quoted id_Trans_Padrao, or null when that id is 0.
                if (id_Trans_Padrao != 0)
                {
                    transp_id = transp_id.Replace("'", "");
                    transp_id = ("'" + id_Trans_Padrao.ToString() + "'");
                }
                else
                { transp_id = ("null"); }
                // From here on, each transport field replaces its null default only when its
                // control has a value. Inner quotes are doubled here, where the fields above turn
                // them into spaces or remove them.
                if (cbxUF.SelectedIndex != -1)
                {
                    _transp_placa_uf = ("'" + cbxUF.Text.Replace("'", "''") + "'");
                }
                if (!edtCPFCNPJ_TR.Text.Trim().Equals(""))
                {
                    _transp_cnpj = ("'" + edtCPFCNPJ_TR.Text.Trim().Replace("'", "''") + "'");
                }
                if (cbxTrans.SelectedIndex != -1)
                {
                    _transp_xname = ("'" + cbxTrans.Text.Replace("'", "''").Trim() + "'");
                }
                if (!edtTransIE.Text.Trim().Equals(""))
                {
                    _transp_ie = ("'" + edtTransIE.Text.Trim().Replace("'", "''") + "'");
                }
                if (!edtxEnder.Text.Trim().Equals(""))
                {
                    _transp_ender = ("'" + edtxEnder.Text.Replace("'", "''").Trim() + "'");
                }
                if (!edtCidade_TR.Text.Trim().Equals(""))
                {
                    _transp_xmun = ("'" + edtCidade_TR.Text.Trim().Replace("'", "''") + "'");
                }
                if (!edtUF_TR.Text.Trim().Equals(""))
                {
                    _transp_uf = ("'" + edtUF_TR.Text.Trim().Replace("'", "''") + "'");
                }
                // Volume, plate, RNTRC and the reference key go through Aux.ReplaceVirgula before
                // quoting.
                if (!edtQtdVolume.Text.Trim().Equals(""))
                {
                    _transp_qvol = ("'" + Aux.ReplaceVirgula(edtQtdVolume.Text).Replace("'", "''") + "'");
                }
                if (!edtPlaca.Text.Trim().Equals(""))
                {
                    _transp_placa = ("'" + Aux.ReplaceVirgula(edtPlaca.Text).Replace("'", "''") + "'");
                }
                if (!edtRNTRC.Text.Trim().Equals(""))
                {
                    _transp_rntc = ("'" + Aux.ReplaceVirgula(edtRNTRC.Text).Replace("'", "''") + "'");
                }
                // Weights stay unquoted numeric text and keep "0" when blank.
                if (!edtPesoLiquido.Text.Trim().Equals(""))
                {
                    transp_pesol = Aux.ReplaceVirgula(edtPesoLiquido.Text);
                }
                if (!edtPesoBruto.Text.Trim().Equals(""))
                {
                    transp_pesob = Aux.ReplaceVirgula(edtPesoBruto.Text);
                }
                if (!string.IsNullOrEmpty(transp_especie))
                {
                    _transp_especie_sigla = ("'" + transp_especie.Replace("'", "''") + "'");
                }
                if (!edtPesqChave.Text.Trim().Equals(""))
                {
                    ref_nfe = ("'" + Aux.ReplaceVirgula(edtPesqChave.Text).Replace("'", "''") + "'");
                }
                // ind_pres is the first character of the presence combo text.
                if (cbxIndPresenca.SelectedIndex > -1)
                {
                    ind_pres = ("'" + cbxIndPresenca.Text.Substring(0, 1).Replace("'", "''") + "'");
                }
                if (!edtCFOPCod.Text.Trim().Equals(""))
                {
                    cfop_nf = ("'" + edtCFOPCod.Text.Trim().Replace("'", "''") + "'");
                }

                  tot_vdesc = Aux.ReplaceVirgula(edtTDesconto.Value.ToString());

                // Blank commission and the three destination ICMS boxes are set to "0" in the
                // controls themselves.
                if (edtComissao.Text.Trim().Equals(""))
                    edtComissao.Text = "0";


                if (edtvFCPUFDest.Text.Trim().Equals(""))
                    edtvFCPUFDest.Text = "0";
                if (edtICMS_UF_Dest.Text.Trim().Equals(""))
                    edtICMS_UF_Dest.Text = "0";
                if (edtICMS_UF_Remet.Text.Trim().Equals(""))
                    edtICMS_UF_Remet.Text = "0";

            }
            catch (Exception ex)
            {
                // Shows the full exception text.
                MessageBox.Show(ex.ToString());
            }

        }
    }

}
